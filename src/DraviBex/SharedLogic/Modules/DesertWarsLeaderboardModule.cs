/*
 * Extends the league leaderboard with currency rewards and match-based honor points. GiveReward
 * adds a revenue row's ingame and real money after the base reward. ProcessResults scales match
 * results by the current league.
 */
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using DraviBex.Serialization;
using DraviBex.SharedLogicBase;
using DraviBex.SharedLogic.Modules;
using DraviBex.SharedLogicBase.Converters;
using UnityDI;


namespace DraviBex.SharedLogic.Modules
{
    public class DesertWarsLeaderboardModule : LeaderboardLeagueModule
    {
        [GooglePageRef("Revenues")]
        [Dependency]
        private List<RevenueDef> _revenueDefs;
        [Dependency]
        private Dictionary<string, RevenueDef> _revenueDefsDict;

        [Dependency]
        private MoneyModule _moneyModule;

        protected override void GiveReward(string revenueId)
        {
            base.GiveReward(revenueId);
            // The dictionary indexer throws if revenueId has no entry, and by then the base reward
            // has already been given.
            var revenueDef = _revenueDefsDict[revenueId];
            _moneyModule.AddIngame(revenueDef.Ingame);
            _moneyModule.AddReal(revenueDef.Real);
        }

        internal void ProcessResults(bool victory, int kills)
        {
            int victoryPoints = victory ? 5 : 0;
            // Kills are capped at 10 and a win adds 5. For example, a win with 12 kills and Coeff
            // 2 gives (10 + 5) * 2 = 30 points added.
            float honorPoints = (LordaraMathf.Min(kills, 10) + victoryPoints) * League.Coeff;

            SetHonorPoints(HonorPoints + LordaraMathf.RoundToInt(honorPoints));
        }

        [SharedCommand]
        internal void DebugSetHonorPoints(int points)
        {
            if (!SharedLogicSettings.IsDebug) return;

            SetHonorPoints(points);
        }
    }
}
