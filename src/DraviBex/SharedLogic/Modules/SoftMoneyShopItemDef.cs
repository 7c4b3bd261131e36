/*
 * A bank card entry with an in-game price, its currency type and a free flag.
 */
using System;

namespace DraviBex.SharedLogic.Modules
{
    [Serializable]
    public class SoftMoneyShopItemDef : BankCardsDef
    {
        public int PriceCost;
        public MoneyType PriceType;
        public bool IsFree;
    }
}
