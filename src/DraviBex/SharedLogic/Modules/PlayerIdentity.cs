/*
 * Stores a MessagePack-saved flag for disabled ads and counts the ticks from the command's
 * timestamp to the next midnight, so a 10:00 timestamp leaves 14 hours.
 */
using MessagePack;
using DraviBex.SharedLogicBase;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class PlayerIdentityState
    {
        /// <summary>
        /// Key 0 fixes where this flag sits in the saved bytes.
        /// </summary>
        [Key(0)]
        public bool AdsDisabled;
    }

    public class PlayerIdentity : SharedLogicModule<PlayerIdentityState>
    {
        /// <summary>
        /// Ticks from the command's timestamp to the next midnight.
        /// </summary>
        public long TimeUntilDayEnds => CommandTimestamp.Date.AddDays(1).Ticks - CommandTimestamp.Ticks;

        internal void DisableAds()
        {
            State.AdsDisabled = true;
        }
    }
}
