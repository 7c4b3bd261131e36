/*
 * Serializable offer row linking a car id to a bank id with a discount.
 */
namespace DraviBex.SharedLogic.Modules
{
    using System;

    [Serializable]
    public class CarOfferDef
    {
        public string Id;
        public string CarId;
        public string BankId;
        public int Discount;
    }
}
