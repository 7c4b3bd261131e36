using System;
using System.Collections.Generic;
using MessagePack;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class PremiumModuleState
    {
        /// <summary>
        /// Ticks at which the subscription ends.
        /// </summary>
        [Key(0)]
        public long SubscriptionEndTimestamp;
    }

    [Serializable]
    public class PremiumPackDef
    {
        public string Id;
        public int Days;
    }

    public class PremiumModule : SharedLogicModule<PremiumModuleState>
    {
        [Dependency]
        private Dictionary<string, PremiumPackDef> _premiumPackDefsDict;

        public bool SubscriptionCheck()
        {
            return State.SubscriptionEndTimestamp > CommandTimestamp.Ticks;
        }

        /// <summary>
        /// Extends the subscription from its end, or from now when it has already ended.
        /// </summary>
        internal void OnBuyPremiumPackage(string packId)
        {
            var start = Math.Max(State.SubscriptionEndTimestamp, CommandTimestamp.Ticks);
            State.SubscriptionEndTimestamp = start + TimeSpan.FromDays(_premiumPackDefsDict[packId].Days).Ticks;
        }
    }
}
