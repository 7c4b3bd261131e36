/*
 * MessagePack payload of a shop claim: a SKU id and its receipt.
 */
using MessagePack;

namespace S
{
    [MessagePackObject(false)]
    public class DesertWarsPremiumShopModule_ClaimItem
    {
        [Key(1)]
        public string skuId { get; set; }

        [Key(2)]
        public string receipt { get; set; }
    }
}
