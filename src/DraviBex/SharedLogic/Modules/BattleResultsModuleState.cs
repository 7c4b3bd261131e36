/*
 * Serialized state for the battle results module, plus the per-level revenue row that rewards are
 * read from. The MessagePack Key numbers fix each field's position in saved data.
 */
namespace DraviBex.SharedLogic.Modules
{
    using System;
    using System.Collections.Generic;
    using MessagePack;
    using S;

    [MessagePackObject]
    public class BattleResultsModuleState
    {
        [Key(0)]
        public BattleResult BattleResult;

        /// <summary>
        /// Ticks marking the start of the current twelve-hour first-battles window; with zero, the
        /// first qualifying battle opens a window.
        /// </summary>
        [Key(1)]
        public long FirstBattlesBonusTimestamp;

        [Key(2)]
        public int FirstBattlesBonusCounter;

        [Key(3)]
        public int PremiumChestStars;

        /// <summary>
        /// Newest result last, capped at ten entries by RegisterResult.
        /// </summary>
        [Key(4)]
        public List<bool> LastTenMatchesResults = new List<bool>();

        [Key(5)] 
        public int HonorPoints;

        [Key(6)] 
        public int League;

        [Key(7)]
        public bool GotChest;
    }
    
    [Serializable]
    public class BattleRevenueDef
    {
        public string Id;
        public int PlayerLevel;
        public int VictoryIngame;
        public int VictoryReal;
        public int VictoryChestMoney;
        public int VictoryExp;
        public int DefeatExp;
    }
}
