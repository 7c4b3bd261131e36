/*
 * Keeps experience, match results and purchase counts, and derives the level from the level rows
 * on each read rather than storing it.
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
    public class ExperienceModuleState
    {
        [Key(0)]
        public int Experience;

        [Key(1)]
        public int MatchesWon;

        [Key(2)]
        public int MatchesLost;

        /// <summary>
        /// Item id to the number of its purchases.
        /// </summary>
        [Key(3)]
        public Dictionary<string, int> Purchases = new Dictionary<string, int>();
    }

    [Serializable]
    public class LevelDef
    {
        public int Level;
        public int Experience;
    }

    public class ExperienceModule : SharedLogicModule<ExperienceModuleState>
    {
        /// <summary>
        /// The rows arrive as an injected list; the attribute only names their sheet page.
        /// </summary>
        [GooglePageRef("Levels")]
        [Dependency]
        private List<LevelDef> _levelDefs;

        /// <summary>
        /// The highest level whose experience the player has reached.
        /// </summary>
        public int Level => _levelDefs.Where(l => State.Experience >= l.Experience).Max(l => l.Level);

        public int MatchesWon => State.MatchesWon;

        /// <summary>
        /// Level is recomputed from this on each read: with rows at 0, 100 and 250 experience,
        /// adding 120 to 0 gives level 2.
        /// </summary>
        internal void AddExperience(int amount)
        {
            State.Experience += amount;
        }

        internal void IncrementVictories()
        {
            State.MatchesWon++;
        }

        internal void IncrementLosses()
        {
            State.MatchesLost++;
        }

        internal void OnPurchaseItem(string itemId)
        {
            // An unseen item id reads as 0, so its first purchase stores 1.
            int purchases;
            State.Purchases.TryGetValue(itemId, out purchases);
            State.Purchases[itemId] = purchases + 1;
        }
    }
}
