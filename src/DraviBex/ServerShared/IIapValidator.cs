namespace DraviBex.ServerShared
{
    /// <summary>
    /// The store's answer to a purchase receipt, as the game server obtains it.
    /// </summary>
    public class IapValidateResult
    {
        public bool IsValid;
    }

    public interface IIapValidator
    {
        IapValidateResult Validate(string skuId, string receipt);
    }
}
