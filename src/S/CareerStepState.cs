/*
 * Serialized claim state of one career step.
 */
using MessagePack;
using DraviBex.SharedLogicBase;
using S;

namespace S
{
    [MessagePackObject(false)]
    public class CareerStepState
    {
        [Key(0)]
        public string Id;
        [Key(1)]
        public bool Claimed;

        public CareerStepState Copy()
        {
            // This is a shallow copy, but the string and bool fields make it independent.
            return this.MemberwiseClone() as CareerStepState;
        }
    }
}
