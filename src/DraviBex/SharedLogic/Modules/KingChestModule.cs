/*
 * Tracks progress toward a crown chest. AddStar collects up to 25 stars, and TryOpenChest spends a
 * full set on the next chest in the configured order. It also starts a cooldown lasting until the
 * day ends, during which IsInCooldown blocks new stars. The order position and lap live in
 * KingChestState, so the sequence continues across openings.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using DraviBex.Serialization;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    public class KingChestModule : SharedLogicModule<KingChestState>
    {
        [GooglePageRef("KingChestsOrder")]
        [Dependency]
        private List<KingChestOrderDef> _chestOrder;

        [Dependency] private DesertWarsChestModule _chestModule;
        [Dependency] private PlayerIdentity _playerIdentity;

        public const string ChestTag = "chest_crown";
        public const int MaxStars = 25;

        /// <summary>
        /// IsInCooldown sets this as a side effect to the time remaining at its last call; the
        /// value is zero or negative when stars are allowed.
        /// </summary>
        public TimeSpan cooldown = TimeSpan.Zero;

        public override void MakeDefaultState()
        {
            base.MakeDefaultState();
            // A timestamp of 0 is DateTime.MinValue, so a new player is not in cooldown.
            State.AddStarsAllowedTimeStamp = 0;
        }

        public void AddStar()
        {
            if (IsInCooldown(CommandTimestamp)) return;
            if (State.Stars < MaxStars) State.Stars++;
        }

        public int Stars => State.Stars;

        public bool CanOpen()
        {
            return State.Stars == MaxStars;
        }

        private string GetNextChestTag()
        {
            int i = State.CurrentChestOrderIndex;
            // Walks the order from the saved index, wrapping to 0 and counting a new lap, and
            // skips one-time entries after lap 0. For example, with [A one-time, B, C] and index
            // 3: wrap, lap 1, skip A, return B, save index 2.
            while (true)
            {
                if (i >= _chestOrder.Count)
                {
                    i = 0;
                    State.CurrentLapInChestMap++;
                }
                var chestOrderDef = _chestOrder[i];

                if (chestOrderDef.IsOneTime && State.CurrentLapInChestMap != 0)
                {
                    i++;
                    continue;
                }

                State.CurrentChestOrderIndex = i + 1;
                return chestOrderDef.ChestTag;
            }
        }

        [SharedCommand]
        internal List<ChestsRewardDef> TryOpenChest()
        {
            if (State.Stars == MaxStars)
            {
                State.Stars = 0;
                // Stars reset before the chest is given. The cooldown end is the command time in
                // ticks plus TimeUntilDayEnds.
                State.AddStarsAllowedTimeStamp = CommandTimestamp.Ticks + _playerIdentity.TimeUntilDayEnds;
                var tag = GetNextChestTag();
                return _chestModule.GiveChestByTag(tag);
            }

            return null;
        }

        [SharedCommand]
        internal void DebugGetAllStars()
        {
            if (!SharedLogicSettings.IsDebug) return;

            State.Stars = MaxStars;
        }

        public bool IsInCooldown(DateTime now)
        {
            var allowedTime = new DateTime(State.AddStarsAllowedTimeStamp);
            cooldown = allowedTime - now;
            return cooldown.TotalSeconds > 0;
        }
    }

    [Serializable]
    public class KingChestOrderDef : ChestOrderDef
    {
    }

    [MessagePackObject]
    public class KingChestState
    {
        [Key(0)]
        public int Stars;
        [Key(1)]
        public int CurrentChestOrderIndex;
        [Key(2)]
        public int CurrentLapInChestMap;
        [Key(3)]
        public long AddStarsAllowedTimeStamp;
    }
}
