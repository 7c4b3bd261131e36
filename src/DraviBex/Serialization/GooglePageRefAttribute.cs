using System;

namespace DraviBex.Serialization
{
    /// <summary>
    /// Names the sheet page that a definitions field comes from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class GooglePageRefAttribute : Attribute
    {
        public string PageName;

        public GooglePageRefAttribute(string pageName)
        {
            PageName = pageName;
        }
    }
}
