/*
 * Hands out free chests, hard currency (MoneyModule.AddReal) and soft currency (AddIngame), each
 * under two cooldowns. A daily cooldown stores the tick at which the next claim opens. An ads
 * cooldown stores the tick of the last claim and adds a fixed 4-hour span. Each Give command
 * checks its cooldown against CommandTimestamp, grants, and records the new timestamp; ads claims
 * also schedule OnAdsStuffClaimed with their CooldownTypes value. The Is, Has and
 * RemainingToOpenTime queries read the same state for any given time, and all timestamps are
 * DateTime ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using DraviBex.ServerShared;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    /// <summary>
    /// Daily fields hold the tick at which the next claim opens, and ads fields hold the tick of
    /// the last claim. A value of 0 in either means claimable now: the daily check compares against
    /// 0, and an ads claim at tick 0 is long past its cooldown.
    /// </summary>
    [MessagePackObject]
    public class FreeStuffModuleState
    {
        [Key(0)] public long AllowedDailyChestTimestamp;
        [Key(1)] public long AllowedDailyHardTimestamp;
        [Key(2)] public long LastAdsChestTimestamp;
        [Key(3)] public long LastAdsHardMoneyTimestamp;

        [Key(4)] public long AllowedDailySoftTimestamp;
        [Key(5)] public long LastAdsSoftMoneyTimestamp;
    }

    public class FreeStuffModule : SharedLogicModule<FreeStuffModuleState>
    {
        public enum CooldownTypes
        {
            Chest = 0,
            Hard = 1,
            Soft = 2
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FreeStuffModule));

        private readonly TimeSpan DailyChestCooldownDuration = TimeSpan.FromDays(1);
        private readonly TimeSpan DailyHardCooldownDuration = TimeSpan.FromDays(1);

        /// <summary>
        /// These lengths are returned by GetCooldown and measured from the matching LastAds
        /// timestamp.
        /// </summary>
        private readonly TimeSpan AdsChestCooldownDuration = TimeSpan.FromHours(4);
        private readonly TimeSpan AdsHardCooldownDuration = TimeSpan.FromHours(4);
        private readonly TimeSpan AdsSoftCooldownDuration = TimeSpan.FromHours(4);

        /// <summary>
        /// Scheduled with the claimed type after each ads grant, never after a daily one.
        /// </summary>
        public ScheduledAction<CooldownTypes> OnAdsStuffClaimed;

        [Dependency] private DesertWarsChestModule _desertWarsChestModule;
        [Dependency] private List<BankCardsDef> _bankCardsDefs;
        [Dependency] private List<SoftMoneyShopItemDef> _softMoneyItemDefs;
        [Dependency] private MoneyModule _moneyModule;
        [Dependency] private PlayerIdentity _playerIdentity;

        public FreeStuffModule()
        {
            OnAdsStuffClaimed = new ScheduledAction<CooldownTypes>(ScheduledActionCaller);
        }


        public override void MakeDefaultState()
        {
            base.MakeDefaultState();

            State.AllowedDailyChestTimestamp = 0;
            State.AllowedDailyHardTimestamp = 0;

            State.AllowedDailySoftTimestamp = 0;

            State.LastAdsChestTimestamp = 0;
            State.LastAdsHardMoneyTimestamp = 0;

            State.LastAdsSoftMoneyTimestamp = 0;
        }

        [SharedCommand]
        internal List<ChestsRewardDef> GiveDailyChestToPlayer(string chestTag)
        {
            // Blocked while the stored opening tick is still ahead of the command time; equal
            // ticks already count as claimable.
            if (State.AllowedDailyChestTimestamp - CommandTimestamp.Ticks > 0)
                return null;


            // The cooldown is stored before the chest is granted; the next opening is the command
            // tick plus _playerIdentity.TimeUntilDayEnds, added as a tick count.
            State.AllowedDailyChestTimestamp = CommandTimestamp.Ticks + _playerIdentity.TimeUntilDayEnds;
            return _desertWarsChestModule.GiveChestByTag(chestTag);
        }

        [SharedCommand]
        internal List<ChestsRewardDef> GiveAdsChestToPlayer(string chestTag)
        {
            // Ads claims are gated by the time elapsed since the last claim, not by a stored
            // opening tick as the daily ones are.
            if (IsOnAdsCooldown(CooldownTypes.Chest, CommandTimestamp))
                return null;


            State.LastAdsChestTimestamp = CommandTimestamp.Ticks;
            OnAdsStuffClaimed.Schedule(CooldownTypes.Chest);
            return _desertWarsChestModule.GiveChestByTag(chestTag);
        }

        [SharedCommand]
        internal void GiveDailyHardToPlayer(string id)
        {
            if (State.AllowedDailyHardTimestamp - CommandTimestamp.Ticks > 0)
                return;


            // The lookup runs before any grant or state change, so an unknown id throws with
            // nothing given and no cooldown started.
            BankCardsDef def = GetBankCardsDefByID(id);

            // The grant is the card's Amount plus its FreeAmount.
            _moneyModule.AddReal(def.Amount + def.FreeAmount);
            State.AllowedDailyHardTimestamp = CommandTimestamp.Ticks + _playerIdentity.TimeUntilDayEnds;
        }

        [SharedCommand]
        internal void GiveAdsHardToPlayer(string id)
        {
            if (IsOnAdsCooldown(CooldownTypes.Hard, CommandTimestamp))
                return;

            BankCardsDef def = GetBankCardsDefByID(id);

            _moneyModule.AddReal(def.Amount + def.FreeAmount);
            State.LastAdsHardMoneyTimestamp = CommandTimestamp.Ticks;
            OnAdsStuffClaimed.Schedule(CooldownTypes.Hard);
        }

        [SharedCommand]
        internal void GiveDailySoftToPlayer(string id)
        {
            if (State.AllowedDailySoftTimestamp - CommandTimestamp.Ticks > 0)
                return;


            var def = GetSoftMoneyDefById(id);
            _moneyModule.AddIngame(def.Amount + def.FreeAmount);

            State.AllowedDailySoftTimestamp = CommandTimestamp.Ticks + _playerIdentity.TimeUntilDayEnds;
        }

        [SharedCommand]
        internal void GiveAdsSoftToPlayer(string id)
        {
            if (IsOnAdsCooldown(CooldownTypes.Soft, CommandTimestamp))
                return;

            var def = GetSoftMoneyDefById(id);

            _moneyModule.AddIngame(def.Amount + def.FreeAmount);
            State.LastAdsSoftMoneyTimestamp = CommandTimestamp.Ticks;
            OnAdsStuffClaimed.Schedule(CooldownTypes.Soft);
        }


        /// <summary>
        /// Still on cooldown while less than one full cooldown has elapsed; e.g. a Chest claim 3
        /// hours ago gives 10800 / 14400 = 0.75 and stays blocked, and at 4 hours the ratio reaches
        /// 1 and the reward opens.
        /// </summary>
        public bool IsOnAdsCooldown(CooldownTypes type, DateTime currentTime)
        {
            return NormalizedCooldown(type, currentTime) < 1;
        }

        /// <summary>
        /// Reports true while the stored daily opening tick for the type is later than now; a value
        /// matched by no case keeps 0 and is never on cooldown.
        /// </summary>
        public bool IsOnDailyCooldown(CooldownTypes type, DateTime now)
        {
            long endCooldownTime = 0;
            switch (type)
            {
                case CooldownTypes.Chest:
                    endCooldownTime = State.AllowedDailyChestTimestamp;
                    break;
                case CooldownTypes.Hard:
                    endCooldownTime = State.AllowedDailyHardTimestamp;
                    break;
                case CooldownTypes.Soft:
                    endCooldownTime = State.AllowedDailySoftTimestamp;
                    break;
            }

            DateTime dtEnd = new DateTime(endCooldownTime);
            return (dtEnd - now).TotalSeconds > 0;
        }

        /// <summary>
        /// True when any of the six daily or ads rewards can be claimed at now.
        /// </summary>
        public bool HasAnyFreeStuff(DateTime now)
        {
            return !IsOnDailyCooldown(CooldownTypes.Chest, now) || !IsOnDailyCooldown(CooldownTypes.Hard, now) ||
                   !IsOnDailyCooldown(CooldownTypes.Soft, now) || !IsOnAdsCooldown(CooldownTypes.Chest, now) ||
                   !IsOnAdsCooldown(CooldownTypes.Soft, now) || !IsOnAdsCooldown(CooldownTypes.Hard, now);
        }

        public bool HasFreeCrate(DateTime now)
        {
            return !IsOnDailyCooldown(CooldownTypes.Chest, now) || !IsOnAdsCooldown(CooldownTypes.Chest, now);
        }

        public bool HasFreeMoney(DateTime now)
        {
            return !IsOnDailyCooldown(CooldownTypes.Hard, now) || !IsOnAdsCooldown(CooldownTypes.Hard, now);
        }

        public bool HasFreeSoftMoney(DateTime now)
        {
            return !IsOnDailyCooldown(CooldownTypes.Soft, now) || !IsOnAdsCooldown(CooldownTypes.Soft, now);
        }

        /// <summary>
        /// Uses the ads timestamps only, returning last claim plus cooldown minus currentTime; the
        /// result goes negative once the reward is available, e.g. a Hard claim at 10:00 gives 4
        /// hours at 10:00 and -1 hour at 15:00.
        /// </summary>
        public TimeSpan RemainingToOpenTime(CooldownTypes type, DateTime currentTime)
        {
            DateTime start = new DateTime(GetLastTimeStamp(type) + GetCooldownInTicks(type));
            return start - currentTime;
        }

        private BankCardsDef GetBankCardsDefByID(string id)
        {
            BankCardsDef def = _bankCardsDefs.FirstOrDefault(c => c.Id == id);

            if (def == null)
            {
                throw new Exception(string.Format("Item def with id '{0}' not found", id));
            }

            return def;
        }

        private SoftMoneyShopItemDef GetSoftMoneyDefById(string id)
        {
            SoftMoneyShopItemDef def = _softMoneyItemDefs.FirstOrDefault(c => c.Id == id);

            if (def == null)
            {
                throw new Exception(string.Format("Item def with id '{0}' not found", id));
            }

            return def;
        }

        /// <summary>
        /// Divides the seconds elapsed since the last ads claim by that type's cooldown in seconds;
        /// IsOnAdsCooldown compares the result to 1.
        /// </summary>
        private float NormalizedCooldown(CooldownTypes type, DateTime currentTime)
        {
            return (float) GetTimeSinceStartCooldown(type, currentTime).TotalSeconds / GetCooldownInSeconds(type);
        }

        /// <summary>
        /// A last-claim tick of 0 measures from DateTime.MinValue, a span far beyond any cooldown.
        /// </summary>
        private TimeSpan GetTimeSinceStartCooldown(CooldownTypes type, DateTime currentTime)
        {
            DateTime startCooldown;

            switch (type)
            {
                case CooldownTypes.Chest:
                    startCooldown = new DateTime(State.LastAdsChestTimestamp);
                    break;
                case CooldownTypes.Hard:
                    startCooldown = new DateTime(State.LastAdsHardMoneyTimestamp);
                    break;
                case CooldownTypes.Soft:
                    startCooldown = new DateTime(State.LastAdsSoftMoneyTimestamp);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            return currentTime - startCooldown;
        }

        private TimeSpan GetCooldown(CooldownTypes type)
        {
            switch (type)
            {
                case CooldownTypes.Chest:
                    return AdsChestCooldownDuration;
                case CooldownTypes.Hard:
                    return AdsHardCooldownDuration;
                case CooldownTypes.Soft:
                    return AdsSoftCooldownDuration;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        public long GetCooldownInTicks(CooldownTypes type)
        {
            return GetCooldown(type).Ticks;
        }

        public float GetCooldownInSeconds(CooldownTypes type)
        {
            return (float) GetCooldown(type).TotalSeconds;
        }

        /// <summary>
        /// Uses the same mapping as GetTimeSinceStartCooldown, but returns the raw tick count that
        /// RemainingToOpenTime adds the cooldown to.
        /// </summary>
        private long GetLastTimeStamp(CooldownTypes type)
        {
            switch (type)
            {
                case CooldownTypes.Chest:
                    return State.LastAdsChestTimestamp;
                case CooldownTypes.Hard:
                    return State.LastAdsHardMoneyTimestamp;
                case CooldownTypes.Soft:
                    return State.LastAdsSoftMoneyTimestamp;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }


        /// <summary>
        /// Zeroing every timestamp makes all six rewards claimable at once, by the same zero rule
        /// as the defaults; ignored when SharedLogicSettings.IsDebug is off.
        /// </summary>
        [SharedCommand]
        internal void DebugResetCooldown()
        {
            if (!SharedLogicSettings.IsDebug)
                return;

            State.LastAdsChestTimestamp = 0;
            State.LastAdsHardMoneyTimestamp = 0;
            State.LastAdsSoftMoneyTimestamp = 0;

            State.AllowedDailyChestTimestamp = 0;
            State.AllowedDailyHardTimestamp = 0;
            State.AllowedDailySoftTimestamp = 0;
        }
    }
}
