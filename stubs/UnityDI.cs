// Stand-in for the UnityDI dependency-injection library that the modules are written against, which
// no registry serves. It holds instances by type and fills the [Dependency] fields of an object.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityDI
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DependencyAttribute : Attribute
    {
    }

    public class Container
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public void RegisterInstance(Type type, object instance)
        {
            _instances[type] = instance;
        }

        /// <summary>
        /// Resolves by exact type; null when nothing is registered under it.
        /// </summary>
        public object Resolve(Type type)
        {
            object instance;
            _instances.TryGetValue(type, out instance);
            return instance;
        }

        /// <summary>
        /// Fills every [Dependency] field of the object, private ones of its base classes included.
        /// </summary>
        public void BuildUp(object target)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(DependencyAttribute)))
                        field.SetValue(target, Resolve(field.FieldType));
                }
            }
        }
    }
}
