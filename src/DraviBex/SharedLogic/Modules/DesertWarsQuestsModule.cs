/*
 * Counts quest progress per type and per optional param, creating a type's inner map on first use
 * and dropping the whole type on reset.
 */
using System.Collections.Generic;
using MessagePack;
using DraviBex.SharedLogicBase;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class DesertWarsQuestsModuleState
    {
        /// <summary>
        /// Quest type to param to progress; the param is "" for a quest counted without one.
        /// </summary>
        [Key(0)]
        public Dictionary<string, Dictionary<string, int>> Progress = new Dictionary<string, Dictionary<string, int>>();
    }

    public class DesertWarsQuestsModule : SharedLogicModule<DesertWarsQuestsModuleState>
    {
        internal void IncrementQuestByType(string type, int amount)
        {
            // Progress counted without a param lives under the empty-string key of the same type.
            IncrementQuestByTypeAndParam(type, string.Empty, amount);
        }

        internal void IncrementQuestByTypeAndParam(string type, string param, int amount)
        {
            if (!State.Progress.ContainsKey(type))
                State.Progress[type] = new Dictionary<string, int>();

            // TryGetValue leaves 0 for an unseen param, so a first increment of 3 stores 3 and a
            // second of 2 stores 5.
            int progress;
            State.Progress[type].TryGetValue(param, out progress);
            State.Progress[type][param] = progress + amount;
        }

        internal void ResetQuestByType(string type)
        {
            State.Progress.Remove(type);
        }
    }
}
