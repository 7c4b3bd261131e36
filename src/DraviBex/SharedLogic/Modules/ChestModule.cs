/*
 * Declares the chest data: the saved per-pool weight changes, the rows for chests, pool lists,
 * pools and rewards, and an abstract module that receives those rows as lists and leaves granting
 * a reward to a concrete subclass.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class ChestModuleState
    {
        /// <summary>
        /// Pool id to reward id to the weight added to that reward's weight in the pool.
        /// </summary>
        [Key(0)]
        public Dictionary<string, Dictionary<string, int>> PoolWeightMods;
    }

    /// <summary>
    /// Has Tag rather than Id, so the core registers only the list of these and no dictionary; the
    /// pool list and pool rows are the same.
    /// </summary>
    [Serializable]
    public class ChestDef
    {
        public string Tag;
        public int Level;
        public string PoolListId;
        public int ImmediatelyOpenCost;
    }

    [Serializable]
    public class ChestsRewardPoolListDef
    {
        public string Tag;
        public string RewardPoolId;
    }

    [Serializable]
    public class ChestsRewardPoolDef
    {
        public string Tag;
        public string RewardId;
        public int RewardWeight;
    }

    [Serializable]
    public class ChestsRewardDef
    {
        public string Id;
        public string ItemType;
        public string ItemId;
        public int Amount;
        public int MaxAmount;
        public int Rarity;
        public int Tier;

        /// <summary>
        /// A shallow copy suffices because every field is a string or an int, so changing Amount on
        /// the copy leaves the shared row in the injected list and dictionary untouched.
        /// </summary>
        public ChestsRewardDef Copy()
        {
            return this.MemberwiseClone() as ChestsRewardDef;
        }
    }

    [Serializable]
    public class ChestOrderDef
    {
        public string ChestTag;
        public bool IsOneTime;
    }

    /// <summary>
    /// Abstract, so the core never creates it; only a concrete subclass is built and injected.
    /// </summary>
    public abstract class ChestModule : SharedLogicModule<ChestModuleState>
    {
        [Dependency] protected List<ChestsRewardPoolListDef> RewardPoolListDefs;
        [Dependency] protected List<ChestsRewardPoolDef> RewardPoolDefs;
        [Dependency] protected List<ChestsRewardDef> RewardDefs;

        public abstract ChestsRewardDef GiveRewardToPlayer(ChestsRewardDef rewardDef);
    }
}
