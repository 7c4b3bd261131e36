/*
 * Grants a fixed in-game money bonus at most once per three-minute cooldown. Timing uses the
 * command timestamp and the last grant time stored in state.
 */
namespace DraviBex.SharedLogic.Modules
{
    using System;
    using MessagePack;
    using S;
    using SharedLogicBase;
    using UnityDI;

    public class BonusModuleLogic : SharedLogicModule<BonusModuleState>
    {
        public const int BonusAmount = 10;
        public readonly TimeSpan CooldownDuration = TimeSpan.FromMinutes(3);

        [Dependency]
        MoneyModule _moneyModule;

        /// <summary>
        /// A call during cooldown returns silently, without paying and without moving the stored
        /// timestamp.
        /// </summary>
        [SharedCommand]
        internal void GiveBonusToPlayer()
        {
            if (IsInCooldown(CommandTimestamp))
            {
                return;
            }

            _moneyModule.AddIngame(BonusAmount);
            State.LastBonusTimestamp = CommandTimestamp.Ticks;
        }

        public bool IsInCooldown(DateTime currentTime)
        {
            return NormalizedCooldown(currentTime) < 1;
        }

        /// <summary>
        /// Elapsed seconds divided by 180: 90 seconds gives 0.5 and counts as cooldown, while 180
        /// or more does not. A zero stored timestamp measures from DateTime's minimum, so the first
        /// call pays.
        /// </summary>
        public float NormalizedCooldown(DateTime currentTime)
        {
            return (float) GetTimeSinceStartCooldown(currentTime).TotalSeconds / (float) CooldownDuration.TotalSeconds;
        }

        public TimeSpan GetTimeSinceStartCooldown(DateTime currentTime)
        {
            return currentTime - new DateTime(State.LastBonusTimestamp);
        }
    }

    [MessagePackObject]
    public class BonusModuleState
    {
        [Key(1)] 
        public long LastBonusTimestamp;
    }
}
