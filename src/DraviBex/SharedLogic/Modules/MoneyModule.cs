/*
 * Holds the player's currencies and per-item tokens; Buy checks every price before taking any, and
 * ProceedPack credits a bank pack's paid and free amounts as Real.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class MoneyModuleState
    {
        [Key(0)]
        public int Ingame;

        [Key(1)]
        public int Real;

        [Key(2)]
        public int ChestCoins;

        /// <summary>
        /// Item id to the count of its tokens.
        /// </summary>
        [Key(3)]
        public Dictionary<string, int> Tokens = new Dictionary<string, int>();
    }

    public enum MoneyType
    {
        Ingame,
        Real
    }

    [Serializable]
    public class BankCardsDef
    {
        public string Id;
        public int Amount;
        public int FreeAmount;
    }

    public class MoneyModule : SharedLogicModule<MoneyModuleState>
    {
        [Dependency]
        private Dictionary<string, BankCardsDef> _bankCardsDefsDict;

        internal void AddIngame(int amount)
        {
            State.Ingame += amount;
        }

        internal void AddReal(int amount)
        {
            State.Real += amount;
        }

        internal void AddChestCoins(int amount)
        {
            State.ChestCoins += amount;
        }

        internal void AddTokens(string itemId, int amount)
        {
            // Reads through Tokens so an unseen item starts at 0; Buy passes a negative amount
            // here to take tokens off.
            State.Tokens[itemId] = Tokens(itemId) + amount;
        }

        public int Tokens(string itemId)
        {
            int tokens;
            return State.Tokens.TryGetValue(itemId, out tokens) ? tokens : 0;
        }

        /// <summary>
        /// Spends all the prices only when each is covered; otherwise spends nothing and schedules
        /// onFailed.
        /// </summary>
        internal bool Buy(string itemId, int ingamePrice, int realPrice, KeyValuePair<string, int>? tokenPrice = null, ScheduledAction onFailed = null)
        {
            // Every check runs before any subtraction: with Ingame 100 and Real 3, prices of 50
            // and 5 fail on Real and Ingame stays 100.
            if (State.Ingame < ingamePrice || State.Real < realPrice ||
                (tokenPrice.HasValue && Tokens(tokenPrice.Value.Key) < tokenPrice.Value.Value))
            {
                // Only queued; its listeners run after the command returns.
                if (onFailed != null)
                    onFailed.Schedule();
                return false;
            }

            State.Ingame -= ingamePrice;
            State.Real -= realPrice;
            if (tokenPrice.HasValue)
                AddTokens(tokenPrice.Value.Key, -tokenPrice.Value.Value);
            return true;
        }

        internal void ProceedPack(string packId)
        {
            var def = _bankCardsDefsDict[packId];
            // A pack with Amount 100 and FreeAmount 20 adds 120 Real; an unknown pack id throws
            // KeyNotFoundException from the dictionary.
            AddReal(def.Amount + def.FreeAmount);
        }
    }
}
