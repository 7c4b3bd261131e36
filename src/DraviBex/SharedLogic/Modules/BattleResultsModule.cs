/*
 * Turns one finished battle into player progress. RegisterResult stores the result in module state
 * and pays money, experience and chest stars through GiveRewards. It then pushes counters into
 * quests, game statistics and the leaderboard, and finally records the win or loss in a ten-match
 * history. Reward amounts come from per-level BattleRevenueDef rows chosen by GetBattleRewardDef,
 * and the getters apply premium doubling and defeat quartering. GivePremiumAccountBonus and the
 * chest getter read the stored State.BattleResult, so they rely on RegisterResult having run and
 * CleanResult not yet having cleared it.
 */
namespace DraviBex.SharedLogic.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MessagePack;
    using S;
    using SharedLogicBase;
    using Serialization;
    using UnityDI;

    public class BattleResultsModule : SharedLogicModule<BattleResultsModuleState>
    {
        /// <summary>
        /// Revenue rows keyed by player level, searched by GetBattleRewardDef.
        /// </summary>
        [GooglePageRef("BattleRevenues")]
        [Dependency]
        private List<BattleRevenueDef> _battleRevenueDefs;

        [Dependency]
        private MoneyModule _moneyModule;

        [Dependency]
        private ExperienceModule _experienceModule;

        [Dependency]
        private PremiumModule _premiumModule;

        [Dependency]
        private ChestSlotsModule _chestSlotsModule;

        [Dependency]
        private KingChestModule _kingChestModule;

        [Dependency]
        private DesertWarsQuestsModule _questModule;

        [Dependency]
        private TutorialModule _tutorialModule;

        [Dependency]
        private DesertWarsChestModule _chestModule;

        [Dependency]
        private DesertWarsLeaderboardModule _desertWarsLeaderboardModule;

        [Dependency]
        private GameStatisticsModule _gameStatisticsModule;

        [Dependency]
        private BattleResultsModule _battleResultsModule;

        [Dependency]
        private CarsModule _carsModule;

        private const float PremiumAccountCoeff = 2.0f;

        /// <summary>
        /// Returns Copy() of the stored result, or null when nothing is stored, for example after
        /// CleanResult.
        /// </summary>
        public BattleResult Results => State.BattleResult?.Copy();
        public int PremiumChestStars => State.PremiumChestStars;
        /// <summary>
        /// Always divides by ten, not by the number of stored entries: four entries with three wins
        /// give 0.3.
        /// </summary>
        public float RecentWinRate => State.LastTenMatchesResults.Count(r => r) / 10.0f;
        public const string ChestTag = "chest_premium";

        [SharedCommand]
        internal void RegisterResult(BattleResult battleResult, bool isPremium)
        {
            // Stored before GiveRewards because GiveRewards and GetBattleChestMoneyReward read
            // State.BattleResult, not the argument.
            State.BattleResult = battleResult;

            GiveRewards(isPremium);

            // Most kills, most pickups and MVP each add one king chest star, on top of the star
            // GiveRewards adds in its win branch.
            if (battleResult.MostKills)
            {
                _kingChestModule.AddStar();
                _questModule.IncrementQuestByType("BattleMostKills", 1);
            }

            if (battleResult.MostPickups)
            {
                _kingChestModule.AddStar();
            }

            if (battleResult.MVP)
            {
                _kingChestModule.AddStar();
                _questModule.IncrementQuestByType("BattleMVP", 1);
            }

            // Counts whenever the current main weapon is anything other than Vulcan; the car check
            // below does the same against Sedan.
            if (_carsModule.CurrentMainWeapon.Id != "Vulcan")
            {
                _questModule.IncrementQuestByType("ChangeWeapon", 1);
            }

            if (_carsModule.CurrentCarUpgrade.ItemId != "Sedan")
            {
                _questModule.IncrementQuestByType("ChangeCar", 1);
            }

            // Car and weapon parameters are read from CarsModule when the command runs, so they
            // follow the loadout selected at that moment.
            _questModule.IncrementQuestByType("TryBattle", 1);
            _questModule.IncrementQuestByTypeAndParam("TryCar", _carsModule.CurrentCarUpgrade.ItemId, 1);
            _questModule.IncrementQuestByTypeAndParam("TryGun", _carsModule.CurrentMainWeapon.Id, 1);
            _questModule.IncrementQuestByType("KillUnderBonus", battleResult.KillUnderBonus);
            _questModule.IncrementQuestByType("BattleKills", battleResult.Destroyed);
            _questModule.IncrementQuestByTypeAndParam("DependsOnCar", _carsModule.ActiveCarId, battleResult.Destroyed);
            _questModule.IncrementQuestByTypeAndParam("DependsOnGun", _carsModule.CurrentMainWeapon.Id, battleResult.Destroyed);
            _questModule.IncrementQuestByTypeAndParam("KillWithGun", _carsModule.CurrentMainWeapon.Id, battleResult.Destroyed);
            _questModule.IncrementQuestByType("RamKill", battleResult.RamKills);
            _questModule.IncrementQuestByType("FlightDamage", battleResult.FlightDamages);

            _questModule.IncrementQuestByTypeAndParam("RamKillOnCar", _carsModule.ActiveCarId, battleResult.RamKills);
            _questModule.IncrementQuestByTypeAndParam("FlightDamageOnCar", _carsModule.ActiveCarId, battleResult.FlightDamages);

            // Collected feeds exactly one quest type, chosen by game mode.
            if (battleResult.GameMode == "GrabPoints")
            {
                _questModule.IncrementQuestByType("BattleCollectCubes", battleResult.Collected);
            }
            else
            {
                _questModule.IncrementQuestByType("BattleCollectBonus", battleResult.Collected);
            }

            switch (battleResult.GameMode)
            {
                case "TeamDeathmatch":
                    if (battleResult.Victory && battleResult.EnemyTeamKills == 0)
                    {
                        _questModule.IncrementQuestByType("BattleTdmFlawlessVictory", 1);
                    }
                    break;
                case "GrabPoints":
                    _questModule.IncrementQuestByType("BattleBoxesSmashed", battleResult.BoxesSmashed);
                    _questModule.IncrementQuestByType("TryCubes", 1);
                    break;
            }

            // A loss resets the win-streak quest instead of incrementing it.
            if (battleResult.Victory)
            {
                _questModule.IncrementQuestByType("BattleVictory", 1);
                if (battleResult.Deaths == 0)
                {
                    _questModule.IncrementQuestByType("BattleVictoryNoDeath", 1);
                }
                _questModule.IncrementQuestByType("BattleWinStreak", 1);
            }
            else
            {
                _questModule.ResetQuestByType("BattleWinStreak");
            }

            // Statistics take one call per kill or death, so zero or negative counts make no
            // calls.
            for (var i = 0; i < battleResult.Destroyed; i++)
            {
                _gameStatisticsModule.AddKill();
            }

            for (var i = 0; i < battleResult.Deaths; i++)
            {
                _gameStatisticsModule.AddDeath();
            }

            _desertWarsLeaderboardModule.ProcessResults(battleResult.Victory, battleResult.Destroyed);

            // Appends the newest result and drops the oldest once the list passes ten entries, so
            // it never holds more than ten.
            State.LastTenMatchesResults.Add(battleResult.Victory);
            if (State.LastTenMatchesResults.Count > 10)
            {
                State.LastTenMatchesResults.RemoveAt(0);
            }
        }

        /// <summary>
        /// Pays rewards for State.BattleResult. The win branch also runs on a loss while the player
        /// has no wins yet, so such a player still gets a king star, victory experience and in-game
        /// money. Chest money there is still quartered because GetBattleChestMoneyReward checks
        /// Victory itself.
        /// </summary>
        private void GiveRewards(bool isPremium)
        {
            var battleResult = State.BattleResult;

            // Premium counts only when both the caller's flag and the subscription check agree.
            isPremium = _premiumModule.SubscriptionCheck() && isPremium;

            if (battleResult.Victory || _experienceModule.MatchesWon == 0)
            {
                var lastBonusTimestamp = new DateTime(State.FirstBattlesBonusTimestamp);
                var timeSinceLastBonus = CommandTimestamp - lastBonusTimestamp;

                // If more than twelve hours have passed since the window started, a new window
                // opens and FirstVictory is set. Otherwise the counter climbs: after a reset, the
                // next qualifying battles make it 1 and 2, both true, and 3 gives false. That
                // flags three battles per window.
                if (timeSinceLastBonus > TimeSpan.FromHours(12))
                {
                    State.FirstBattlesBonusCounter = 0;
                    State.FirstBattlesBonusTimestamp = CommandTimestamp.Ticks;

                    battleResult.FirstVictory = true;
                }
                else
                {
                    battleResult.FirstVictory = ++State.FirstBattlesBonusCounter < 3;
                }

                _kingChestModule.AddStar();

                _experienceModule.IncrementVictories();
                _experienceModule.AddExperience(GetBattleRewardDef().VictoryExp);
                _tutorialModule.SetFirstBattleFinished();

                _gameStatisticsModule.ContinueWinStreak();

                var ingameRevenue = GetBattleRevenueIngame(isPremium);
                _moneyModule.AddIngame(ingameRevenue);

                var earnedChestMoney = GetBattleChestMoneyReward(isPremium);
                _moneyModule.AddChestCoins(earnedChestMoney);

                // Real currency is paid only on premium wins.
                if (isPremium)
                {
                    var realRevenue = GetBattleRevenueReal();
                    _moneyModule.AddReal(realRevenue);
                }

                _questModule.IncrementQuestByTypeAndParam("WinOnCar", _carsModule.CurrentCarUpgrade.ItemId, 1);
            }
            else
            {
                _experienceModule.IncrementLosses();
                _experienceModule.AddExperience(GetBattleRewardDef().DefeatExp);

                _gameStatisticsModule.ResetWinStreak();
                var earnedChestMoney = GetBattleChestMoneyReward(isPremium);
                _moneyModule.AddChestCoins(earnedChestMoney);
            }
        }

        /// <summary>
        /// Pays an extra in-game, real and chest-money reward, without doubling, when both the flag
        /// and the subscription check hold. The chest amount still reads State.BattleResult, so it
        /// is quartered if the stored battle was lost.
        /// </summary>
        [SharedCommand]
        internal void GivePremiumAccountBonus(bool isPremium)
        {
            if (isPremium && _premiumModule.SubscriptionCheck())
            {
                var ingameRevenue = GetBattleRevenueIngame(false);
                _moneyModule.AddIngame(ingameRevenue);

                var realRevenue = GetBattleRevenueReal();
                _moneyModule.AddReal(realRevenue);

                var earnedChestMoney = GetBattleChestMoneyReward(false);
                _moneyModule.AddChestCoins(earnedChestMoney);
            }
        }

        /// <summary>
        /// Picks the row whose PlayerLevel equals the current level exactly, otherwise the last
        /// row. For example, with rows for levels 1 to 3, level 7 gets the last row. The list must
        /// not be empty, since the last element is read first.
        /// </summary>
        public BattleRevenueDef GetBattleRewardDef()
        {
            var playerLevel = _experienceModule.Level;

            var battleRevenueDef = _battleRevenueDefs[_battleRevenueDefs.Count - 1];
            for (var i = 0; i < _battleRevenueDefs.Count; i++)
            {
                var revenueDef = _battleRevenueDefs[i];
                if (revenueDef.PlayerLevel == playerLevel)
                {
                    battleRevenueDef = revenueDef;
                    break;
                }
            }

            return battleRevenueDef;
        }

        /// <summary>
        /// Doubles VictoryIngame for premium players; a loss does not reduce this amount.
        /// </summary>
        public int GetBattleRevenueIngame(bool isPremium)
        {
            var rewardDef = GetBattleRewardDef();

            var result = rewardDef.VictoryIngame;

            if (isPremium)
            {
                result *= 2;
            }

            return result;
        }

        /// <summary>
        /// Example: VictoryChestMoney 30 gives 60 on a premium win and 15 on a premium loss. A
        /// plain loss gives 7, because the division is integer.
        /// </summary>
        public int GetBattleChestMoneyReward(bool isPremium)
        {
            var battleRevenueDef = GetBattleRewardDef();
            var battleResult = State.BattleResult;

            var result = battleRevenueDef.VictoryChestMoney;

            if (isPremium)
            {
                result *= 2;
            }
            if (!battleResult.Victory)
            {
                result /= 4;
            }

            return result;
        }

        public int GetBattleRevenueReal()
        {
            return GetBattleRewardDef().VictoryReal;
        }

        /// <summary>
        /// Clears the stored result; afterwards Results returns null.
        /// </summary>
        [SharedCommand]
        internal void CleanResult()
        {
            State.BattleResult = null;
        }

        /// <summary>
        /// Only reads the flag; nothing in this module sets it.
        /// </summary>
        public bool GotChest()
        {
            return State.GotChest;
        }
    }
}
