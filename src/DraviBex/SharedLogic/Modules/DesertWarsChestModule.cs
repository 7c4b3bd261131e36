/*
 * Grants chest contents. GetChestByTag picks a chest definition by tag and player level. GiveChest
 * draws one weighted random reward from each of the chest's reward pools, and GiveRewardToPlayer
 * turns each draw into money or tokens through MoneyModule. Per-pool weight modifiers are kept in
 * State.PoolWeightMods, so a reward that keeps missing grows more likely to be drawn. Placeholder
 * reward types such as weapon_tokens_min are resolved into a concrete weapon or car at grant time.
 * BuyChestByTag charges the chest's ImmediatelyOpenCost before granting, while GiveChestByTag
 * grants for free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using DraviBex.ServerShared;
using DraviBex.SharedLogicBase;
using UnityDI;
using UnityEngine;
using Random = System.Random;

namespace DraviBex.SharedLogic.Modules
{
    public class DesertWarsChestModule : ChestModule
    {
        [Dependency] private RandomModule _randomModule;
        [Dependency] private PropertyModule _propertyModule;
        [Dependency] private MoneyModule _moneyModule;
        [Dependency] private Dictionary<string, WeaponDef> _weaponDefsDict;
        [Dependency] private List<ChestDef> _chestDefs;
        [Dependency] protected List<ChestsRewardDef> _rewardDefs;
        [Dependency] private ChestSlotsModule _chestSlotsModule;
        [Dependency] private WeaponsModule _weaponsModule;
        [Dependency] private CarsModule _carsModule;
        [Dependency] private ExperienceModule _experienceModule;

        /// <summary>
        /// The order of these lists decides ties in the min and max token cases: the comparisons
        /// are strict, so the first qualifying definition wins.
        /// </summary>
        [Dependency] private List<WeaponDef> _weaponDefs;
        [Dependency] private List<CarDef> _carDefs;

        public override void MakeDefaultState()
        {
            base.MakeDefaultState();

            // Starts empty; GiveChest adds each pool's entries at 0 the first time that pool is
            // drawn from, so rewards added to a pool later also begin at 0.
            State.PoolWeightMods = new Dictionary<string, Dictionary<string, int>>();
        }

        /// <summary>
        /// Returns a copy describing what was actually granted, with random and placeholder types
        /// rewritten to a plain "tokens" reward that names the chosen item and amount. An ItemType
        /// matched by no case grants nothing and the copy comes back unchanged.
        /// </summary>
        public override ChestsRewardDef GiveRewardToPlayer(ChestsRewardDef rewardDef)
        {
            // The copy keeps the shared definition intact, since several cases below overwrite
            // Amount, ItemType and ItemId.
            rewardDef = rewardDef.Copy();
            switch (rewardDef.ItemType)
            {
                case "ingame":
                    _moneyModule.AddIngame(rewardDef.Amount);
                    break;
                case "real":
                    _moneyModule.AddReal(rewardDef.Amount);
                    break;
                case "tokens":
                    _moneyModule.AddTokens(rewardDef.ItemId, rewardDef.Amount);
                    break;
                case "tokens_rand":
                    // Both bounds go through integer division by 5 and the roll is multiplied
                    // back, so the grant is always a multiple of 5; e.g. Amount 12 and MaxAmount
                    // 33 give min 2 and max 6, and a roll of 4 grants 20 tokens.
                    int min = rewardDef.Amount / 5;
                    int max = rewardDef.MaxAmount / 5;
                    int rnd = _randomModule.RandomInt(min, max + 1) * 5;
                    _moneyModule.AddTokens(rewardDef.ItemId, rnd);
                    // The rolled amount is written back so the returned copy reports the real
                    // grant instead of the range.
                    rewardDef.Amount = rnd;
                    rewardDef.ItemType = "tokens";
                    break;
                // Picks the weapon of the reward's rarity with the lowest TotalTokens; a tie keeps
                // the earlier weapon.
                case "weapon_tokens_min":
                {
                    string weaponId = null;
                    int minTokens = Int32.MaxValue;
                    for (int i = 0; i < _weaponDefs.Count; i++)
                    {
                        if (_weaponDefs[i].Rarity != rewardDef.Rarity)
                            continue;

                        int tokens = _weaponsModule.TotalTokens(_weaponDefs[i].Id);
                        if (tokens < minTokens)
                        {
                            minTokens = tokens;
                            weaponId = _weaponDefs[i].Id;
                        }
                    }
                    rewardDef.ItemId = weaponId;
                    rewardDef.ItemType = "tokens";
                    _moneyModule.AddTokens(weaponId, rewardDef.Amount);
                    break;
                }
                // Mirrors the min case, choosing the matching weapon with the most tokens.
                case "weapon_tokens_max":
                {
                    string weaponId = null;
                    int maxTokens = Int32.MinValue;
                    for (int i = 0; i < _weaponDefs.Count; i++)
                    {
                        if (_weaponDefs[i].Rarity != rewardDef.Rarity)
                            continue;

                        int tokens = _weaponsModule.TotalTokens(_weaponDefs[i].Id);
                        if (tokens > maxTokens)
                        {
                            maxTokens = tokens;
                            weaponId = _weaponDefs[i].Id;
                        }
                    }
                    rewardDef.ItemId = weaponId;
                    rewardDef.ItemType = "tokens";
                    _moneyModule.AddTokens(weaponId, rewardDef.Amount);
                    break;
                }
                // Prefers the weapon WeaponsModule reports for this rarity and tier; when that is
                // null, the goto reuses the lowest-token selection.
                case "weapon_tokens_min_to_upgrade":
                {
                    string weaponId = _weaponsModule.GetClosestToUpgrade(rewardDef.Rarity, rewardDef.Tier);
                    if (weaponId == null)
                        goto case "weapon_tokens_min";

                    rewardDef.ItemId = weaponId;
                    rewardDef.ItemType = "tokens";
                    _moneyModule.AddTokens(weaponId, rewardDef.Amount);
                    break;
                }
                case "car_tokens_min":
                {
                    string carId = null;
                    int minTokens = Int32.MaxValue;
                    for (int i = 0; i < _carDefs.Count; i++)
                    {
                        // Unlike weapons, cars must also be flagged IsInGame to be candidates.
                        if (_carDefs[i].Rarity != rewardDef.Rarity || !_carDefs[i].IsInGame)
                            continue;

                        int tokens = _carsModule.TotalTokens(_carDefs[i].Id);
                        if (tokens < minTokens)
                        {
                            minTokens = tokens;
                            carId = _carDefs[i].Id;
                        }
                    }
                    rewardDef.ItemId = carId;
                    rewardDef.ItemType = "tokens";
                    _moneyModule.AddTokens(carId, rewardDef.Amount);
                    break;
                }
                case "car_tokens_max":
                {
                    string carId = null;
                    int maxTokens = Int32.MinValue;
                    for (int i = 0; i < _carDefs.Count; i++)
                    {
                        if (_carDefs[i].Rarity != rewardDef.Rarity || !_carDefs[i].IsInGame)
                            continue;

                        int tokens = _carsModule.TotalTokens(_carDefs[i].Id);
                        if (tokens > maxTokens)
                        {
                            maxTokens = tokens;
                            carId = _carDefs[i].Id;
                        }
                    }
                    rewardDef.ItemId = carId;
                    rewardDef.ItemType = "tokens";
                    _moneyModule.AddTokens(carId, rewardDef.Amount);
                    break;
                }
                case "car_tokens_min_to_upgrade":
                {
                    string carId = _carsModule.GetClosestToUpgrade(rewardDef.Rarity, rewardDef.Tier);
                    if (carId == null)
                        goto case "car_tokens_min";

                    rewardDef.ItemId = carId;
                    rewardDef.ItemType = "tokens";
                    _moneyModule.AddTokens(carId, rewardDef.Amount);
                    break;
                }
            }

            return rewardDef;
        }

        /// <summary>
        /// Returns null without granting anything when MoneyModule.Buy fails.
        /// </summary>
        [SharedCommand]
        internal List<ChestsRewardDef> BuyChestByTag(string chestTag)
        {
            ChestDef chestDef = GetChestByTag(chestTag);
            if (!_moneyModule.Buy(String.Empty, 0, chestDef.ImmediatelyOpenCost))
                return null;

            return GiveChest(chestDef);
        }

        internal List<ChestsRewardDef> GiveChestByTag(string chestTag)
        {
            ChestDef chestDef = GetChestByTag(chestTag);
            return GiveChest(chestDef);
        }

        /// <summary>
        /// Draws one reward for each pool-list entry whose Tag equals the chest's PoolListId, and
        /// returns the granted rewards merged by item with "ingame" ones first.
        /// </summary>
        internal List<ChestsRewardDef> GiveChest(ChestDef chestDef)
        {
            IEnumerable<ChestsRewardPoolListDef> chestPools = RewardPoolListDefs.Where((x) => x.Tag == chestDef.PoolListId);
            List<ChestsRewardDef> givenRewards = new List<ChestsRewardDef>();
            foreach (ChestsRewardPoolListDef poolDef in chestPools)
            {
                string poolId = poolDef.RewardPoolId;
                // pool is a lazy query that is re-filtered on each of its three enumerations:
                // modifier setup, the draw and the increment.
                IEnumerable<ChestsRewardPoolDef> pool = RewardPoolDefs.Where((x) => x.Tag == poolId);

                // ensure weight mod matching
                if (!State.PoolWeightMods.ContainsKey(poolId))
                    State.PoolWeightMods[poolId] = new Dictionary<string, int>();
                foreach (var rewardDef in pool)
                {
                    if (!State.PoolWeightMods[poolId].ContainsKey(rewardDef.RewardId))
                        State.PoolWeightMods[poolId][rewardDef.RewardId] = 0;
                }

                // select random reward from the pool
                string rewardId = pool.ChooseByPredefinedRandom(x => x.RewardWeight + State.PoolWeightMods[poolId][x.RewardId], _randomModule.Random()).RewardId;
                ChestsRewardDef requestedReward = RewardDefs.FirstOrDefault((x) => x.Id == rewardId);

                // increase all weight mods
                foreach (ChestsRewardPoolDef rewardDef in pool)
                {
                    State.PoolWeightMods[poolId][rewardDef.RewardId] += 1;
                }
                // The increment comes before this reset, so the drawn reward ends at 0 while every
                // other reward has gained one; e.g. with A at weight 10 and B at weight 1, three
                // draws of A leave B's modifier at 3 and its effective weight at 4.
                State.PoolWeightMods[poolId][rewardId] = 0;

                // giving reward
                ChestsRewardDef givenReward = GiveRewardToPlayer(requestedReward);

                if (givenReward != null)
                {
                    // Merging uses the resolved ItemId and ItemType, so placeholder rewards from
                    // different pools that land on the same weapon collapse into one "tokens"
                    // entry with a summed Amount.
                    ChestsRewardDef r = givenRewards.FirstOrDefault(x => x.ItemId == givenReward.ItemId && x.ItemType == givenReward.ItemType);
                    if (r != null)
                        r.Amount += givenReward.Amount;
                    else
                        givenRewards.Add(givenReward);
                }
            }
            // OrderBy is stable, so "ingame" rewards move to the front and the rest keep their
            // draw order.
            return givenRewards.OrderBy(r => r.ItemType == "ingame" ? 0 : 1).ToList();
        }

        /// <summary>
        /// Returns the variant with the highest Level not above the player's level; e.g. with
        /// variants at 1, 5 and 10 and a player at 7, the loop stops at i = 2 and returns the
        /// level-5 def, while a player at 12 falls through to the level-10 def.
        /// </summary>
        public ChestDef GetChestByTag(string chestTag)
        {
            List<ChestDef> defs = _chestDefs.Where(c => c.Tag == chestTag).OrderBy(c => c.Level).ToList();
            if (!defs.Any())
                throw new Exception(String.Format("Chest def with tag '{0}' not found", chestTag));
            int playerLvl = _experienceModule.Level;
            for (int i = 0; i < defs.Count; i++)
            {
                if (playerLvl >= defs[i].Level)
                    continue;
                // Stopping at i == 0 means the player is below even the lowest variant, which is
                // treated as an error rather than a fallback.
                if (i == 0)
                    throw new Exception(String.Format("Chest def with tag '{0}' has no variants for player lvl '{1}'", chestTag, _experienceModule.Level));
                return defs[i - 1];
            }
            return defs[defs.Count - 1];
        }

        /// <summary>
        /// Ignored when SharedLogicSettings.IsDebug is off; First throws when no reward has the id,
        /// and the returned copy is discarded.
        /// </summary>
        [SharedCommand]
        internal void DebugGiveReward(string rewardId)
        {
            if (!SharedLogicSettings.IsDebug)
                return;

            GiveRewardToPlayer(_rewardDefs.First(r => r.Id == rewardId));
        }
    }
}
