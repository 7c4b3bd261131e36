/*
 * MessagePack payload of a command that carries one promo code.
 */
using MessagePack;

namespace S
{
    [MessagePackObject(false)]
    public class DesertWarsPromoCodeModule_UsePromoCode
    {
        [Key(1)]
        public string promoCode { get; set; }
    }
}
