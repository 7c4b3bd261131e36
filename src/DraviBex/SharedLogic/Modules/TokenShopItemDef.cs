using System;
using MessagePack;

namespace DraviBex.SharedLogic.Modules
{
    public enum ShopCurrency
    {
        Money,
        Real
    }

    public enum TokenShopSlotId
    {
        First,
        Second,
        Third
    }

    [Serializable]
    public class TokenShopItemDef
    {
        public string Id;
        public string ItemId;
        public int Amount;
        public int Price;
        public ShopCurrency Currency;
        public TokenShopSlotId Slot;
        public int MinLevel;
        public int Weight;
    }

    /// <summary>
    /// A struct, so that a new slot array holds empty slots ready to be filled.
    /// </summary>
    [MessagePackObject]
    public struct TokenShopSlot
    {
        [Key(0)]
        public string ItemDefId;

        [Key(1)]
        public bool IsBought;
    }
}
