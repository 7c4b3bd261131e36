/*
 * Holds one career step definition, keyed by Id: three quest ids, a name and two reward ids.
 */
using DraviBex.SharedLogicBase;
using DraviBex.SharedLogicBase.Converters;
using UnityDI;
using DraviBex.Serialization;
using DraviBex.SharedLogicBase.Tutorial;
using MessagePack;
using System;


namespace DraviBex.SharedLogic.Modules
{
    [Serializable]
    public class CareerStepDef
    {
        public string Id;
        public string Quest1;
        public string Quest2;
        public string Quest3;
        public string Name;
        public string RewardId;
        public string RewardId2;
    }
}
