/*
 * Pins down the rules the job tests rest on: the core refuses methods without the shared command
 * attribute and runs scheduled actions only after a command returns, and each module's limits are
 * checked at the exact values where behaviour changes, such as cooldown edges, level lookups,
 * weighted draws and league jumps. Each test builds its own core through Game.Start, sometimes
 * with changed definitions, and sets up cases by writing module state before sending commands at
 * offsets from T0. The payload class in S names a tutorial method that exists but lacks the
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesertWars.GameSparksIntergration;
using DraviBex.SharedLogic.Modules;
using DraviBex.SharedLogicBase;
using S;
using Xunit;

namespace S
{
    // A payload for a method that exists but is not a shared command.
    public class TutorialModule_SetChestOpened
    {
    }
}

namespace DesertWars.SharedLogic.Tests
{
    /// <summary>
    /// The rules the jobs rest on, by part.
    /// </summary>
    public class RuleTests
    {
        private static readonly DateTime T0 = Game.T0;

        [Fact]
        public void Core_MethodWithoutSharedCommandThrowsAndChangesNothing()
        {
            var core = Game.Start();
            var before = core.SerializedState;
            // Both payloads name existing methods without the shared command attribute, so Process
            // throws InvalidOperationException for each.
            Assert.Throws<InvalidOperationException>(() => core.Process(new TutorialModule_SetChestOpened(), T0));
            Assert.Throws<InvalidOperationException>(() => core.Process(new ChestSlotsModule_RollForChest(), T0));
            Assert.False(core.GetModule<TutorialModule>().ChestOpened);
            // Equal serialized bytes before and after show that the refused calls wrote nothing.
            Assert.Equal(before, core.SerializedState);
        }

        [Fact]
        public void Core_ScheduledActionRunsAfterTheCommandReturns()
        {
            var core = Game.Start();
            core.Money().Ingame = 300;
            core.Money().Tokens["ShotGun"] = 10;
            var shotgunUnlockedWhenRun = new List<bool>();
            // Scheduled before UnlockWeapon sets the tutorial flag.
            core.GetModule<WeaponsModule>().OnWeaponsChanged.Action += () => shotgunUnlockedWhenRun.Add(core.GetModule<TutorialModule>().ShotgunUnlocked);

            core.Process(new WeaponsModule_UnlockWeapon { weaponId = "ShotGun" }, T0);
            // The handler saw the flag already set, so the weapons-changed event ran only after
            // UnlockWeapon had finished, tutorial update included.
            Assert.Equal(new[] { true }, shotgunUnlockedWhenRun);
        }

        [Fact]
        public void Money_BuyRefusesWhenTheTokensAloneFallShort()
        {
            var core = Game.Start();
            var failures = 0;
            core.GetModule<WeaponsModule>().OnFailedToUnlock.Action += () => failures++;
            core.Money().Ingame = 300;
            // 9 tokens, one short of the 10 the shotgun needs, while the 300 soft would be enough.
            core.Money().Tokens["ShotGun"] = 9;

            core.Process(new WeaponsModule_UnlockWeapon { weaponId = "ShotGun" }, T0);
            // The refusal raises one failure event and takes neither soft currency nor tokens.
            Assert.Equal((1, 300, 9), (failures, core.Money().Ingame, core.Money().Tokens["ShotGun"]));
            Assert.False(core.GetModule<WeaponsModule>().IsWeaponUnlocked("ShotGun"));
        }

        [Fact]
        public void BattleResults_FirstVictoryWithinTwelveHours()
        {
            var core = Game.Start();
            var results = core.GetModule<BattleResultsModule>();
            var firstVictories = new List<bool>();
            // Wins at 0, 1, 2 and 3 hours after the first, then one at twelve hours and a minute.
            foreach (var time in new[] { T0, T0.AddHours(1), T0.AddHours(2), T0.AddHours(3), T0.AddHours(12).AddMinutes(1) })
            {
                core.Battle(time, true);
                firstVictories.Add(results.Results.FirstVictory);
            }
            // The window opens with a victory that resets the counter, so three victories count.
            Assert.Equal(new[] { true, true, true, false, true }, firstVictories);
        }

        [Fact]
        public void BattleResults_FirstMatchCountsAsVictoryEvenWhenLost()
        {
            var core = Game.Start();
            // A lost first match still pays a win's 100 soft and counts in MatchesWon, while chest
            // coins stay at a loss's 10.
            core.Battle(T0, false);
            Assert.Equal((100, 10), (core.Money().Ingame, core.Money().ChestCoins));
            Assert.Equal(1, core.GetModule<ExperienceModule>().MatchesWon);
        }

        [Fact]
        public void BattleResults_LastTenMatchesResultsKeepsTen()
        {
            var core = Game.Start();
            core.Battle(T0, true);
            // One win then ten losses: the win falls out of the list, which holds only the latest
            // ten.
            for (var i = 1; i <= 10; i++)
                core.Battle(T0.AddMinutes(i), false);
            Assert.Equal(Enumerable.Repeat(false, 10), core.GetModule<BattleResultsModule>().State.LastTenMatchesResults);
        }

        [Fact]
        public void BattleResults_ExperienceComesFromTheRowOfThePlayersLevel()
        {
            // A level past the last revenue row takes the last row, as the money does.
            var core = Game.Start(change: d => d.Levels.Add(new LevelDef { Level = 3, Experience = 600 }));
            // 600 experience places the player on the added level 3; the win adds 70 experience,
            // 670 in all, and 200 soft, both from the last revenue row.
            core.GetModule<ExperienceModule>().State.Experience = 600;
            core.Battle(T0, true);
            Assert.Equal((670, 200), (core.GetModule<ExperienceModule>().State.Experience, core.Money().Ingame));
        }

        [Fact]
        public void Chests_ChosenRewardWeightModGoesBackToZeroAndTheOthersRise()
        {
            var core = Game.Start();
            core.Money().Real = 40;
            core.Process(new DesertWarsChestModule_BuyChestByTag { chestTag = "chest_common" }, T0);
            // Copied so the weights from before the second purchase survive it.
            var before = new Dictionary<string, int>(core.GetModule<DesertWarsChestModule>().State.PoolWeightMods["pool_weapon"]);
            var rewards = (List<ChestsRewardDef>)core.Process(new DesertWarsChestModule_BuyChestByTag { chestTag = "chest_common" }, T0);

            // Exactly one reward of the second chest comes from pool_weapon; its id is the key
            // whose weight changes differently.
            var chosen = rewards.Single(r => before.ContainsKey(r.Id)).Id;
            var after = core.GetModule<DesertWarsChestModule>().State.PoolWeightMods["pool_weapon"];
            // The chosen reward's mod goes to 0 and every other rises by 1: mods 0 and 1 with the
            // first chosen become 0 and 2.
            Assert.All(before, m => Assert.Equal(m.Key == chosen ? 0 : m.Value + 1, after[m.Key]));
        }

        [Fact]
        public void Chests_RandomAmountRewardReturnsTheTokensGiven()
        {
            var core = Game.Start();
            // A fixed seed makes the twenty draws repeatable, so the strict check below gives the
            // same result on every run.
            core.GetModule<RandomModule>().State.Seed = 1;
            core.Money().Real = 1000;
            var rocketRewards = new List<ChestsRewardDef>();
            for (var i = 0; i < 20; i++)
                rocketRewards.AddRange(((List<ChestsRewardDef>)core.Process(new DesertWarsChestModule_BuyChestByTag { chestTag = "chest_common" }, T0)).Where(r => r.ItemId == "Rocket"));

            // Some draw lands above the minimum of 5.
            Assert.True(core.Money().Tokens["Rocket"] > 5 * rocketRewards.Count);
            // Tokens given equal the sum of the returned amounts, so each reward reports the
            // amount actually drawn.
            Assert.Equal(core.Money().Tokens["Rocket"], rocketRewards.Sum(r => r.Amount));
        }

        [Fact]
        public void Chests_PlayerBelowEveryLevelVariantGetsAnException()
        {
            var core = Game.Start();
            core.Money().Real = 100;
            // chest_elite has no variant at a new player's level, so buying throws with a
            // no-variants message and charges nothing: the 100 hard stays.
            var e = Assert.Throws<Exception>(() => core.Process(new DesertWarsChestModule_BuyChestByTag { chestTag = "chest_elite" }, T0));
            Assert.Contains("no variants", e.Message);
            Assert.Equal(100, core.Money().Real);
        }

        [Fact]
        public void Chests_MinToUpgradeWithNoCandidateFallsBackToMin()
        {
            SharedLogicSettings.IsDebug = true;
            var core = Game.Start();
            // Gives ShotGun 10 tokens first, so Vulcan, with none, is the weapon with the fewest
            // and gets the 5.
            core.Process(new DesertWarsChestModule_DebugGiveReward { rewardId = "reward_shotgun_tokens" }, T0);
            // No weapon of rarity 0 stands at level 1, so the weapon with the fewest tokens gets them.
            core.Process(new DesertWarsChestModule_DebugGiveReward { rewardId = "reward_weapon_min_to_upgrade" }, T0);
            Assert.Equal((5, 10), (core.Money().Tokens["Vulcan"], core.Money().Tokens["ShotGun"]));
        }

        [Fact]
        public void Chests_MaxTokensRewardSkipsCarsNotInGame()
        {
            SharedLogicSettings.IsDebug = true;
            // Puts a rarity-0 car that is not in game at the front; the max reward passes over it
            // and gives its 5 tokens to Sedan.
            var core = Game.Start(change: d => d.Cars.Insert(0, new CarDef { Id = "Tank", Rarity = 0, IsInGame = false }));
            core.Process(new DesertWarsChestModule_DebugGiveReward { rewardId = "reward_car_max" }, T0);
            Assert.Equal((0, 5), (core.Money().Tokens.GetValueOrDefault("Tank"), core.Money().Tokens["Sedan"]));
        }

        [Fact]
        public void FreeStuff_DailyCooldownEndsAtMidnight()
        {
            var core = Game.Start();
            // 23:00 on T0's day: a claim 59 minutes later is still the same day and is refused,
            // one an hour later falls on the next day and pays.
            var lateEvening = new DateTime(2026, 12, 14, 23, 0, 0);
            core.Process(new FreeStuffModule_GiveDailyHardToPlayer { id = "hard_small" }, lateEvening);
            core.Process(new FreeStuffModule_GiveDailyHardToPlayer { id = "hard_small" }, lateEvening.AddMinutes(59));
            Assert.Equal(60, core.Money().Real);
            core.Process(new FreeStuffModule_GiveDailyHardToPlayer { id = "hard_small" }, lateEvening.AddHours(1));
            Assert.Equal(120, core.Money().Real);
        }

        [Fact]
        public void FreeStuff_AdsClaimIsGivenAtFourHours()
        {
            var core = Game.Start();
            core.Process(new FreeStuffModule_GiveAdsSoftToPlayer { id = "soft_small" }, T0);
            // One second before four hours is refused and exactly four hours pays, so the bound is
            // inclusive.
            core.Process(new FreeStuffModule_GiveAdsSoftToPlayer { id = "soft_small" }, T0.AddHours(4).AddSeconds(-1));
            Assert.Equal(500, core.Money().Ingame);
            core.Process(new FreeStuffModule_GiveAdsSoftToPlayer { id = "soft_small" }, T0.AddHours(4));
            Assert.Equal(1000, core.Money().Ingame);
        }

        [Fact]
        public void KingChest_OneTimeEntriesAreSkippedOnceTheOrderWraps()
        {
            var core = Game.Start();
            var kingChest = core.GetModule<KingChestModule>();
            var rewardCounts = new List<int>();
            for (var day = 0; day < 3; day++)
            {
                // Stars are filled directly so that each day's open succeeds.
                kingChest.State.Stars = KingChestModule.MaxStars;
                rewardCounts.Add(((List<ChestsRewardDef>)core.Process(new KingChestModule_TryOpenChest(), T0.AddDays(day))).Count);
            }
            // chest_crown, one-time, draws from three pools; chest_common from two.
            Assert.Equal(new[] { 3, 2, 2 }, rewardCounts);
            // Three opens end at order index 2, with the lap counter showing one wrap of the
            // order.
            Assert.Equal((2, 1), (kingChest.State.CurrentChestOrderIndex, kingChest.State.CurrentLapInChestMap));
        }

        [Fact]
        public void KingChest_StarsAddedDuringTheBlockAreIgnored()
        {
            var core = Game.Start();
            var kingChest = core.GetModule<KingChestModule>();
            kingChest.State.Stars = KingChestModule.MaxStars;
            core.Process(new KingChestModule_TryOpenChest(), T0);
            // A win an hour after opening adds no star while stars are blocked; at fourteen hours,
            // midnight, a win adds one again.
            core.Battle(T0.AddHours(1), true);
            Assert.Equal(0, kingChest.Stars);
            core.Battle(T0.AddHours(14), true);
            Assert.Equal(1, kingChest.Stars);
        }

        [Fact]
        public void TokenShop_ItemAboveThePlayersLevelIsNeverOffered()
        {
            SharedLogicSettings.IsDebug = true;
            var core = Game.Start();
            for (var i = 0; i < 10; i++)
            {
                // Ten random refreshes give other items ten chances; slot 2 must show shop_buggy
                // every time.
                core.Process(new TokenShopModule_DebugRefreshShop(), T0);
                Assert.Equal("shop_buggy", core.GetModule<TokenShopModule>().GetItemInSlot(2).ItemDefId);
            }
        }

        [Fact]
        public void Upgrades_SpeedUpPriceIsProportionalToTheTimeLeftAndAtLeastOne()
        {
            var core = Game.Start();
            var upgrades = core.GetModule<UpgradesModule>();
            core.Money().Ingame = 200;
            core.Money().Tokens["Vulcan"] = 10;
            core.Process(new UpgradesModule_BuyUpgrade { upgradeInfo = "Vulcan_1" }, T0);

            // The upgrade ends between 59 and 61 minutes; at 15 minutes the price is 15, while a
            // minute before the end it stays at the minimum of 1.
            Assert.Equal(15, upgrades.GetPriceForReducingByMoney(T0.AddMinutes(15)));
            Assert.Equal(1, upgrades.GetPriceForReducingByMoney(T0.AddMinutes(59)));
        }

        [Fact]
        public void Leaderboard_HonorPointsRoundTheCoeffProduct()
        {
            SharedLogicSettings.IsDebug = true;
            var core = Game.Start();
            core.Process(new DesertWarsLeaderboardModule_DebugSetHonorPoints { points = 10 }, T0);
            // From 10 points, a lost battle with 3 kills adds 4, the rounded coefficient product.
            core.Battle(T0, false, 3);
            Assert.Equal(14, core.GetModule<DesertWarsLeaderboardModule>().HonorPoints);
        }

        [Fact]
        public void Leaderboard_RisingTwoLeaguesAtOncePaysTheNewLeaguesRevenue()
        {
            SharedLogicSettings.IsDebug = true;
            var core = Game.Start();
            // 35 points passes silver on the way to gold, yet only gold's revenue is paid: 300
            // soft and 30 hard, not 400 and 40 with silver's added.
            core.Process(new DesertWarsLeaderboardModule_DebugSetHonorPoints { points = 35 }, T0);
            Assert.Equal("gold", core.GetModule<DesertWarsLeaderboardModule>().League.Id);
            Assert.Equal((300, 30), (core.Money().Ingame, core.Money().Real));
        }

        [Fact]
        public void Purchases_UnpaidGroupBAndUnknownSkus()
        {
            var validator = new GameSparksIapValidator();
            var core = Game.Start(validator: validator);
            // An unpaid receipt grants nothing, neither hard currency nor ad removal.
            core.Process(new DesertWarsPremiumShopModule_ClaimItem { skuId = "hard_small", receipt = "unpaid" }, T0);
            Assert.Equal(0, core.Money().Real);
            Assert.False(core.GetModule<PlayerIdentity>().State.AdsDisabled);

            validator.MarkPaid("paid");
            // A group_b SKU pays the same 60 as the plain hard_small SKU.
            core.Process(new DesertWarsPremiumShopModule_ClaimItem { skuId = "group_b_hard_small", receipt = "paid" }, T0);
            Assert.Equal(60, core.Money().Real);

            // A paid receipt does not cover an unknown SKU: it throws NotImplementedException
            // rather than being ignored.
            Assert.Throws<NotImplementedException>(() => core.Process(new DesertWarsPremiumShopModule_ClaimItem { skuId = "unknown", receipt = "paid" }, T0));
        }
    }
}
