/*
 * Runs one fresh core per test through Game.Start and checks, for each module's main job, the
 * state and money that its commands leave behind. Every command goes through Process with a
 * timestamp offset from T0, so cooldowns and timers are measured from that fixed moment, not from
 * the clock. Results are read back through GetModule and the Money extension; tests also write
 * that state directly to set up a case, and the next command sees the change. Tests that send
 * Debug commands set SharedLogicSettings.IsDebug first, and it stays set, being static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesertWars.GameSparksIntergration;
using DraviBex.SharedLogic.Modules;
using DraviBex.SharedLogicBase;
using MessagePack;
using S;
using Xunit;

namespace DesertWars.SharedLogic.Tests
{
    /// <summary>
    /// One test for each job the logic sets out to do: start and keep, then each module's job in turn.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Same start moment as Game.T0, so the timestamps here line up with the helpers' own.
        /// </summary>
        private static readonly DateTime T0 = Game.T0;

        /// <summary>
        /// Checks the defaults of a fresh core, that a save reloads to identical bytes, and that an
        /// old tutorial save is migrated on load.
        /// </summary>
        [Fact]
        public void StartSaveAndLoad()
        {
            var core = Game.Start();
            Assert.Equal("Vulcan_0", core.GetModule<WeaponsModule>().GetUpgrade("Vulcan").Id);
            Assert.Equal("Sedan_0", core.GetModule<CarsModule>().CurrentCarUpgrade.Id);
            // Changes the state with one command before saving, so the round trip covers more than
            // the defaults.
            core.Process(new BonusModuleLogic_GiveBonusToPlayer(), T0);

            var saved = core.SerializedState;
            // A core loaded from the saved bytes must serialize back to exactly the same bytes.
            Assert.Equal(saved, Game.Start(saved).SerializedState);

            var oldTutorial = new TutorialState { StepId = 13 };
            // Builds a save in the layout the core loads: a MessagePack map from module name to
            // that module's own MessagePack bytes, holding only a tutorial state at step 13 with
            // its other fields left at their defaults.
            var oldSave = MessagePackSerializer.Serialize(new Dictionary<string, byte[]> { ["TutorialModule"] = MessagePackSerializer.Serialize(oldTutorial) });
            var tutorial = Game.Start(oldSave).GetModule<TutorialModule>();
            // Loading runs the tutorial migration: step 13 is expected to set all four flags and
            // raise the version to 1.
            Assert.True(tutorial.ChestOpened && tutorial.ShotgunUnlocked && tutorial.WentToBattleWithShotgun && tutorial.LookedAtCareerGoals);
            Assert.Equal(1, tutorial.State.Version);
        }

        [Fact]
        public void BattleResults()
        {
            var core = Game.Start();
            // A win with 4 kills, 1 death and most kills; the checks below read its effect on
            // every module a battle result reaches.
            var battle = new BattleResult { GameMode = "TeamDeathmatch", Victory = true, Destroyed = 4, Deaths = 1, MostKills = true };
            core.Process(new BattleResultsModule_RegisterResult { battleResult = battle }, T0);

            // The live state object: the check after the next battle reads the updated values
            // through this same reference.
            var money = core.Money();
            Assert.Equal((100, 40, 0), (money.Ingame, money.ChestCoins, money.Real));
            Assert.Equal(50, core.GetModule<ExperienceModule>().State.Experience);
            Assert.Equal(2, core.GetModule<KingChestModule>().Stars);
            // Progress is keyed by quest type and then by a second key, which is the weapon for
            // UnlockGun and empty for this quest.
            Assert.Equal(1, core.GetModule<DesertWarsQuestsModule>().State.Progress["BattleVictory"][""]);
            Assert.Equal((4, 1), (core.GetModule<GameStatisticsModule>().State.Kills, core.GetModule<GameStatisticsModule>().State.Deaths));
            Assert.Equal(9, core.GetModule<DesertWarsLeaderboardModule>().HonorPoints);
            Assert.True(core.GetModule<BattleResultsModule>().Results.FirstVictory);

            // A loss ten minutes later adds 10 chest coins and no soft currency, and is recorded
            // after the win in the last-ten list.
            core.Battle(T0.AddMinutes(10), false);
            Assert.Equal((100, 50), (money.Ingame, money.ChestCoins));
            Assert.Equal(1, core.GetModule<ExperienceModule>().State.MatchesLost);
            Assert.Equal(new[] { true, false }, core.GetModule<BattleResultsModule>().State.LastTenMatchesResults);

            core.Process(new BattleResultsModule_CleanResult(), T0.AddMinutes(20));
            Assert.Null(core.GetModule<BattleResultsModule>().Results);
        }

        [Fact]
        public void PremiumSubscriptionDoublesBattleRewardsAndPaysTheBonus()
        {
            var core = Game.Start();
            // With no active subscription the premium bonus pays nothing, even though isPremium is
            // set.
            core.Process(new BattleResultsModule_GivePremiumAccountBonus { isPremium = true }, T0);
            Assert.Equal(0, core.Money().Ingame);

            // The subscription end is stored as ticks; a day after T0 keeps it active for every
            // command at T0.
            core.GetModule<PremiumModule>().State.SubscriptionEndTimestamp = T0.AddDays(1).Ticks;
            // A premium win pays double a plain win's 100 soft and 40 chest coins, plus 2 hard
            // currency.
            core.Battle(T0, true, isPremium: true);
            Assert.Equal((200, 80, 2), (core.Money().Ingame, core.Money().ChestCoins, core.Money().Real));

            // With the subscription active the bonus adds 100 soft, 40 chest coins and 2 hard: 200
            // + 100 = 300, 80 + 40 = 120, 2 + 2 = 4.
            core.Process(new BattleResultsModule_GivePremiumAccountBonus { isPremium = true }, T0);
            Assert.Equal((300, 120, 4), (core.Money().Ingame, core.Money().ChestCoins, core.Money().Real));
        }

        [Fact]
        public void Bonus()
        {
            var core = Game.Start();
            core.Process(new BonusModuleLogic_GiveBonusToPlayer(), T0);
            // Two minutes after the first claim the total is still the 10 of one claim, so the
            // second is refused.
            core.Process(new BonusModuleLogic_GiveBonusToPlayer(), T0.AddMinutes(2));
            Assert.Equal(10, core.Money().Ingame);

            // At three minutes the bonus can be claimed again and the total rises by another 10.
            core.Process(new BonusModuleLogic_GiveBonusToPlayer(), T0.AddMinutes(3));
            Assert.Equal(20, core.Money().Ingame);
        }

        [Fact]
        public void Chests()
        {
            var core = Game.Start();
            // Hard currency is written directly; at this level the chest costs 20, leaving 10
            // before the hard-currency rewards are added on top.
            core.Money().Real = 30;
            var rewards = (List<ChestsRewardDef>)core.Process(new DesertWarsChestModule_BuyChestByTag { chestTag = "chest_common" }, T0);
            Assert.Equal(2, rewards.Count);
            Assert.Equal(10 + rewards.Where(r => r.ItemType == "real").Sum(r => r.Amount), core.Money().Real);

            // At 300 experience the chest changes: 39 hard is refused with a null result and no
            // charge, 40 is enough, and the chest then gives three rewards instead of two.
            core.GetModule<ExperienceModule>().State.Experience = 300;
            core.Money().Real = 39;
            Assert.Null(core.Process(new DesertWarsChestModule_BuyChestByTag { chestTag = "chest_common" }, T0));
            Assert.Equal(39, core.Money().Real);

            core.Money().Real = 40;
            rewards = (List<ChestsRewardDef>)core.Process(new DesertWarsChestModule_BuyChestByTag { chestTag = "chest_common" }, T0);
            Assert.Equal(3, rewards.Count);

            // An unknown chest tag throws rather than returning null like a refused purchase.
            Assert.Throws<Exception>(() => core.Process(new DesertWarsChestModule_BuyChestByTag { chestTag = "chest_unknown" }, T0));
        }

        [Fact]
        public void FreeStuff()
        {
            // Set before Start so the debug reset below takes effect.
            SharedLogicSettings.IsDebug = true;
            var core = Game.Start();
            // Each claim is tried at T0 and again an hour later; the second round pays nothing,
            // since neither the daily nor the ad cooldown has ended.
            foreach (var time in new[] { T0, T0.AddHours(1) })
            {
                core.Process(new FreeStuffModule_GiveDailyHardToPlayer { id = "hard_small" }, time);
                core.Process(new FreeStuffModule_GiveAdsHardToPlayer { id = "hard_big" }, time);
                core.Process(new FreeStuffModule_GiveDailySoftToPlayer { id = "soft_small" }, time);
                core.Process(new FreeStuffModule_GiveAdsSoftToPlayer { id = "soft_small" }, time);
            }
            // One claim each: 60 from daily hard_small plus 250 from ad hard_big, and 500 from
            // each soft claim.
            Assert.Equal((60 + 250, 500 + 500), (core.Money().Real, core.Money().Ingame));

            // Chest claims follow the same cooldowns: a result at T0, null an hour later.
            Assert.NotNull(core.Process(new FreeStuffModule_GiveDailyChestToPlayer { chestTag = "chest_common" }, T0));
            Assert.Null(core.Process(new FreeStuffModule_GiveDailyChestToPlayer { chestTag = "chest_common" }, T0.AddHours(1)));
            Assert.NotNull(core.Process(new FreeStuffModule_GiveAdsChestToPlayer { chestTag = "chest_common" }, T0));
            Assert.Null(core.Process(new FreeStuffModule_GiveAdsChestToPlayer { chestTag = "chest_common" }, T0.AddHours(1)));

            // An unknown id throws; the time is four hours on, when an ad claim is allowed again.
            Assert.Throws<Exception>(() => core.Process(new FreeStuffModule_GiveAdsHardToPlayer { id = "unknown" }, T0.AddHours(4)));

            var real = core.Money().Real;
            // The debug reset clears the daily cooldown, so the claim an hour after T0, refused
            // above, now pays 60 again.
            core.Process(new FreeStuffModule_DebugResetCooldown(), T0.AddHours(1));
            core.Process(new FreeStuffModule_GiveDailyHardToPlayer { id = "hard_small" }, T0.AddHours(1));
            Assert.Equal(real + 60, core.Money().Real);
        }

        [Fact]
        public void KingChest()
        {
            SharedLogicSettings.IsDebug = true;
            var core = Game.Start();
            var kingChest = core.GetModule<KingChestModule>();
            // A win earns one star, too few to open: TryOpenChest returns null and the star is
            // kept.
            core.Battle(T0, true);
            Assert.Null(core.Process(new KingChestModule_TryOpenChest(), T0));
            Assert.Equal(1, kingChest.Stars);

            // The debug grant fills the stars so the chest can be opened.
            core.Process(new KingChestModule_DebugGetAllStars(), T0);
            var rewards = (List<ChestsRewardDef>)core.Process(new KingChestModule_TryOpenChest(), T0);
            Assert.Equal(3, rewards.Count);
            // Opening empties the stars, moves to the next entry in the chest order, and blocks
            // new stars until the midnight after T0, stored as ticks.
            Assert.Equal((0, 1), (kingChest.Stars, kingChest.State.CurrentChestOrderIndex));
            Assert.Equal(new DateTime(2026, 12, 15).Ticks, kingChest.State.AddStarsAllowedTimeStamp);
        }

        [Fact]
        public void TokenShop()
        {
            SharedLogicSettings.IsDebug = true;
            var core = Game.Start();
            var shop = core.GetModule<TokenShopModule>();
            // The first refresh fills every slot, with shop_rocket expected in slot 1.
            core.Process(new TokenShopModule_RefreshShop(), T0);
            Assert.All(shop.State.TokenShopSlots, s => Assert.NotNull(s.ItemDefId));
            Assert.Equal("shop_rocket", shop.GetItemInSlot(1).ItemDefId);

            // The first rocket buy costs 5 of the 10 hard and gives 10 tokens; the second changes
            // nothing, since the slot is already bought.
            core.Money().Real = 10;
            core.Process(new TokenShopModule_BuyCardInSlot { slotId = 1 }, T0);
            core.Process(new TokenShopModule_BuyCardInSlot { slotId = 1 }, T0);
            Assert.Equal((5, 10), (core.Money().Real, core.Money().Tokens["Rocket"]));

            // Slot 0 is paid in soft currency and holds either the shotgun or the Vulcan card, so
            // the token check picks its key from the item drawn.
            core.Money().Ingame = 100;
            core.Process(new TokenShopModule_BuyCardInSlot { slotId = 0 }, T0);
            Assert.True(shop.GetItemInSlot(0).IsBought);
            Assert.Equal(10, core.Money().Tokens[shop.GetItemInSlot(0).ItemDefId == "shop_shotgun" ? "ShotGun" : "Vulcan"]);

            // The bought state survives a refresh at 13 hours and is cleared by one at 14, so the
            // refresh interval lies between the two.
            core.Process(new TokenShopModule_RefreshShop(), T0.AddHours(13));
            Assert.True(shop.GetItemInSlot(1).IsBought);
            core.Process(new TokenShopModule_RefreshShop(), T0.AddHours(14));
            Assert.False(shop.GetItemInSlot(1).IsBought);

            // The debug refresh restocks at once, even right after a buy at the same moment.
            core.Process(new TokenShopModule_BuyCardInSlot { slotId = 1 }, T0.AddHours(14));
            core.Process(new TokenShopModule_DebugRefreshShop(), T0.AddHours(14));
            Assert.False(shop.GetItemInSlot(1).IsBought);

            // A speedup leaves a wait of no more than ten seconds: refreshing is refused at once
            // but allowed ten seconds later.
            core.Process(new TokenShopModule_DebugSpeedupRefresh(), T0.AddHours(14));
            Assert.False(shop.CanRefresh(T0.AddHours(14)));
            Assert.True(shop.CanRefresh(T0.AddHours(14).AddSeconds(10)));
        }

        [Fact]
        public void Tutorial()
        {
            var core = Game.Start();
            // Each setter command turns on its own tutorial flag.
            core.Process(new TutorialModule_SetTutorialMissionFinished(), T0);
            core.Process(new TutorialModule_SetWentToBattleWithShotgun(), T0);
            core.Process(new TutorialModule_SetLookedAtCareerGoals(), T0);
            var tutorial = core.GetModule<TutorialModule>();
            Assert.True(tutorial.TutorialMissionFinished && tutorial.WentToBattleWithShotgun && tutorial.LookedAtCareerGoals);
        }

        [Fact]
        public void Upgrades()
        {
            var core = Game.Start();
            var upgrades = core.GetModule<UpgradesModule>();
            var conflicts = 0;
            // Counts conflict events; the second purchase below raises one.
            upgrades.OnUpgradeConflict.Action += info => conflicts++;
            core.Money().Ingame = 500;
            core.Money().Tokens["Vulcan"] = 10;
            core.Money().Tokens["Sedan"] = 10;

            // Vulcan_1 costs 200 soft and all 10 Vulcan tokens: 500 falls to 300.
            core.Process(new UpgradesModule_BuyUpgrade { upgradeInfo = "Vulcan_1" }, T0);
            Assert.Equal((300, 0), (core.Money().Ingame, core.Money().Tokens["Vulcan"]));
            // A second purchase while Vulcan_1 is still building is refused with a conflict event
            // and costs neither soft currency nor Sedan tokens.
            core.Process(new UpgradesModule_BuyUpgrade { upgradeInfo = "Sedan_1" }, T0);
            Assert.Equal((1, 300, 10), (conflicts, core.Money().Ingame, core.Money().Tokens["Sedan"]));

            // At 59 minutes the upgrade is not ready and stays current; at 61 it is applied and
            // cleared, so the build time ends between the two.
            core.Process(new UpgradesModule_UseReadyUpgrade(), T0.AddMinutes(59));
            Assert.Equal("Vulcan_1", upgrades.State.CurrentUpgrade);

            // Applying the upgrade updates the weapon, pays 30 experience and adds one UpgradeGun
            // quest step.
            core.Process(new UpgradesModule_UseReadyUpgrade(), T0.AddMinutes(61));
            Assert.Null(upgrades.State.CurrentUpgrade);
            Assert.Equal("Vulcan_1", core.GetModule<WeaponsModule>().GetUpgrade("Vulcan").Id);
            Assert.Equal(30, core.GetModule<ExperienceModule>().State.Experience);
            Assert.Equal(1, core.GetModule<DesertWarsQuestsModule>().State.Progress["UpgradeGun"][""]);
            // A repeated request after the upgrade was applied does nothing.
            core.Process(new UpgradesModule_UseReadyUpgrade(), T0.AddMinutes(62));
            Assert.Equal(30, core.GetModule<ExperienceModule>().State.Experience);

            // With the slot free a Sedan_1 purchase now succeeds; the speedup at once takes
            // exactly the 30 hard set aside, and the upgrade is ready in the same moment.
            core.Process(new UpgradesModule_BuyUpgrade { upgradeInfo = "Sedan_1" }, T0.AddHours(2));
            core.Money().Real = 30;
            core.Process(new UpgradesModule_SpeedUpUpgrade(), T0.AddHours(2));
            Assert.Equal(0, core.Money().Real);
            core.Process(new UpgradesModule_UseReadyUpgrade(), T0.AddHours(2));
            Assert.Equal("Sedan_1", core.GetModule<CarsModule>().CurrentCarUpgrade.Id);
        }

        [Fact]
        public void Weapons()
        {
            var core = Game.Start();
            var weapons = core.GetModule<WeaponsModule>();
            core.Money().Ingame = 300;
            core.Money().Tokens["ShotGun"] = 10;
            // Ready to unlock with the price on hand: 300 soft and 10 ShotGun tokens, both spent
            // in full.
            Assert.True(weapons.IsReadyToUnlock("ShotGun"));

            core.Process(new WeaponsModule_UnlockWeapon { weaponId = "ShotGun" }, T0);
            Assert.Equal((0, 0), (core.Money().Ingame, core.Money().Tokens["ShotGun"]));
            // Vulcan is owned from the start; the bought list keeps it first and adds ShotGun
            // after it.
            Assert.Equal(new[] { "Vulcan", "ShotGun" }, weapons.GetBoughtWeapons());
            Assert.Equal(new[] { "ShotGun" }, weapons.GetAllAvailiableWeapons(true));
            // Unlocking also reaches other modules: 20 experience, an UnlockGun quest step keyed
            // by weapon, and the tutorial's shotgun flag.
            Assert.Equal(20, core.GetModule<ExperienceModule>().State.Experience);
            Assert.Equal(1, core.GetModule<DesertWarsQuestsModule>().State.Progress["UnlockGun"]["ShotGun"]);
            Assert.True(core.GetModule<TutorialModule>().ShotgunUnlocked);
        }

        [Fact]
        public void Leaderboard()
        {
            SharedLogicSettings.IsDebug = true;
            var core = Game.Start();
            var leaderboard = core.GetModule<DesertWarsLeaderboardModule>();
            // A win with 14 kills brings 15 honor points and silver; the win's 100 soft is joined
            // by silver's 100 soft and 10 hard.
            core.Battle(T0, true, 14);
            Assert.Equal(15, leaderboard.HonorPoints);
            Assert.Equal("silver", leaderboard.League.Id);
            Assert.Equal((100 + 100, 10), (core.Money().Ingame, core.Money().Real));

            // Setting 20 points reaches no new league, so the balances stay at 200 soft and 10
            // hard.
            core.Process(new DesertWarsLeaderboardModule_DebugSetHonorPoints { points = 20 }, T0);
            Assert.Equal((20, 200, 10), (leaderboard.HonorPoints, core.Money().Ingame, core.Money().Real));
        }

        [Fact]
        public void PromoCodes()
        {
            var core = Game.Start();
            // WELCOME pays 100 hard once; reusing it and an unknown code both add nothing and
            // throw nothing.
            core.Process(new DesertWarsPromoCodeModule_UsePromoCode { promoCode = "WELCOME" }, T0);
            core.Process(new DesertWarsPromoCodeModule_UsePromoCode { promoCode = "WELCOME" }, T0);
            core.Process(new DesertWarsPromoCodeModule_UsePromoCode { promoCode = "UNKNOWN" }, T0);
            Assert.Equal(100, core.Money().Real);
        }

        [Fact]
        public void Purchases()
        {
            var validator = new GameSparksIapValidator();
            var core = Game.Start(validator: validator);
            // Only receipts marked on the validator pass, and the core holds this same validator,
            // so marking after Start still counts.
            validator.MarkPaid("paid");

            // A hard-currency SKU pays 60 and also turns ads off.
            core.Process(new DesertWarsPremiumShopModule_ClaimItem { skuId = "hard_small", receipt = "paid" }, T0);
            Assert.Equal(60, core.Money().Real);
            Assert.True(core.GetModule<PlayerIdentity>().State.AdsDisabled);

            // A week of premium is stored as an end timestamp seven days after the claim time.
            core.Process(new DesertWarsPremiumShopModule_ClaimItem { skuId = "premium_week", receipt = "paid" }, T0);
            Assert.Equal(T0.AddDays(7).Ticks, core.GetModule<PremiumModule>().State.SubscriptionEndTimestamp);

            // The starter pack changes chest pool weights, adding an entry for pool_money.
            core.Process(new DesertWarsPremiumShopModule_ClaimItem { skuId = "offer_starter_pack", receipt = "paid" }, T0);
            Assert.Contains("pool_money", core.GetModule<DesertWarsChestModule>().State.PoolWeightMods.Keys);
        }
    }
}
