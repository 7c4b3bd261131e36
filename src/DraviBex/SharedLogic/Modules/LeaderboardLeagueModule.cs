/*
 * Tracks honor points and maps them to a league row, the last one whose threshold they reach,
 * which relies on ascending rows; rising into a higher league schedules that league's revenue id
 * for listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using DraviBex.Serialization;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class LeaderboardLeagueModuleState
    {
        [Key(0)]
        public int HonorPoints;
    }

    /// <summary>
    /// Listed in ascending order of HonorPoints, the first at 0.
    /// </summary>
    [Serializable]
    public class LeagueDef
    {
        public string Id;
        public int HonorPoints;
        public float Coeff;
        public string RevenueId;
    }

    [Serializable]
    public class RevenueDef
    {
        public string Id;
        public int Ingame;
        public int Real;
    }

    public abstract class LeaderboardLeagueModule : SharedLogicModule<LeaderboardLeagueModuleState>
    {
        [GooglePageRef("Leagues")]
        [Dependency]
        private List<LeagueDef> _leagueDefs;

        public ScheduledAction<string> OnRewardGiven;

        protected LeaderboardLeagueModule()
        {
            OnRewardGiven = new ScheduledAction<string>(ScheduledActionCaller);
        }

        public int HonorPoints => State.HonorPoints;

        /// <summary>
        /// The last league whose honor points are reached.
        /// </summary>
        public LeagueDef League => _leagueDefs.Last(l => State.HonorPoints >= l.HonorPoints);

        /// <summary>
        /// Gives the reward of the new league when the league rises.
        /// </summary>
        internal void SetHonorPoints(int points)
        {
            // Reading the league before and after means only a higher threshold pays: with leagues
            // at 0, 100 and 300, going from 50 to 350 gives only the 300 league's reward, and
            // dropping gives nothing.
            var oldLeague = League;
            State.HonorPoints = points;
            var newLeague = League;
            if (newLeague.HonorPoints > oldLeague.HonorPoints)
                GiveReward(newLeague.RevenueId);
        }

        /// <summary>
        /// Virtual so a subclass can grant the revenue itself; the base only schedules
        /// OnRewardGiven.
        /// </summary>
        protected virtual void GiveReward(string revenueId)
        {
            OnRewardGiven.Schedule(revenueId);
        }
    }
}
