/*
 * Keeps a three-slot shop of token packs that each slot can sell once per refresh. RefreshShop, or
 * its debug twin, fills every slot by a weighted random pick from the defs for that slot whose
 * MinLevel the player's level has reached. It clears the bought flags and moves
 * NextRefreshTimestamp forward. BuyCardInSlot charges through the money module, grants the tokens
 * and notifies the experience and quest modules. Both paths schedule OnTokenShopRefreshed. The
 * classes in namespace S carry each shared command's parameters under MessagePack keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using UnityEngine;
using DraviBex.Serialization;
using UnityDI;
using DraviBex.SharedLogicBase;

namespace DraviBex.SharedLogic.Modules
{
    #region State

    /// <summary>
    /// The Key numbers fix each field's MessagePack position, so renumbering them stops saved state
    /// from reading back correctly.
    /// </summary>
    [MessagePackObject(false)]
    public class TokenShopState
    {
        [Key(0)]
        public TokenShopSlot[] TokenShopSlots;

        [Key(1)]
        public long NextRefreshTimestamp;
    }

    #endregion

    #region Module
    public class TokenShopModule : SharedLogicModule<TokenShopState>
    {
        [GooglePageRef("TokenShopPool")]
        [Dependency]
        List<TokenShopItemDef> _tokenShopDefs;
        [Dependency]
        Dictionary<string, TokenShopItemDef> _tokenShopDefDict;
        [Dependency]
        RandomModule _randomModule;
        [Dependency]
        PlayerIdentity _playerIdentity;
        [Dependency]
        MoneyModule _moneyModule;
        [Dependency]
        ExperienceModule _expModule;
        [Dependency]
        DesertWarsQuestsModule _questModule;

        public ScheduledAction OnTokenShopRefreshed;
        public ScheduledAction OnNotEnoughMoney;

        /// <summary>
        /// Sets the array length only; the refresh commands write indices 0, 1 and 2 by hand, so a
        /// larger value would leave the extra slots unfilled.
        /// </summary>
        public const byte MaxSlotsCount = 3;

        public TokenShopModule()
        {
            OnTokenShopRefreshed = new ScheduledAction(ScheduledActionCaller);
        }

        public override void MakeDefaultState()
        {
            State = new TokenShopState()
            {
                TokenShopSlots = new TokenShopSlot[MaxSlotsCount]
            };
        }

        public TokenShopSlot GetItemInSlot(int i)
        {
            return State.TokenShopSlots[i];
        }

        public bool CanRefresh(DateTime currentTime)
        {
            return State.NextRefreshTimestamp <= currentTime.Ticks;
        }

        public TimeSpan RemainingTime(DateTime currentTime)
        {
            // Goes negative once the refresh time has passed; for example, a timestamp ten minutes
            // in the past gives minus ten minutes.
            return new DateTime(State.NextRefreshTimestamp) - currentTime;
        }

        [SharedCommand]
        internal void BuyCardInSlot(int slotId)
        {
            // A slot already bought is ignored with no charge and no event, so repeating the
            // command cannot grant the tokens twice.
            if (State.TokenShopSlots[slotId].IsBought)
                return;

            // The Dictionary indexer throws KeyNotFoundException if the slot holds an id missing
            // from the table.
            var itemDef = _tokenShopDefDict[State.TokenShopSlots[slotId].ItemDefId];
            // Money items pass Price as Buy's second argument; any other currency passes it as the
            // third. The grant steps that follow are the same in both branches.
            if (itemDef.Currency == ShopCurrency.Money)
            {
                // The slot is marked bought and tokens are granted only when Buy returns true; on
                // false nothing here changes and no action is scheduled.
                if (_moneyModule.Buy(itemDef.Id, itemDef.Price, 0))
                {
                    State.TokenShopSlots[slotId].IsBought = true;
                    _moneyModule.AddTokens(itemDef.ItemId, itemDef.Amount);
                    _expModule.OnPurchaseItem(itemDef.ItemId);
                    _questModule.IncrementQuestByType("BuyInCardsShop", 1);
                    OnTokenShopRefreshed.Schedule();
                }
            }
            else
            {
                if(_moneyModule.Buy(itemDef.Id, 0, itemDef.Price))
                {
                    State.TokenShopSlots[slotId].IsBought = true;
                    _moneyModule.AddTokens(itemDef.ItemId, itemDef.Amount);
                    _expModule.OnPurchaseItem(itemDef.ItemId);
                    _questModule.IncrementQuestByType("BuyInCardsShop", 1);
                    OnTokenShopRefreshed.Schedule();
                }
            }
        }

        [SharedCommand]
        internal void RefreshShop()
        {
            // A refresh sent before NextRefreshTimestamp does nothing, so the slots cannot be
            // rerolled early.
            if (!CanRefresh(CommandTimestamp))
                return;

            // The filter !(Level < MinLevel) keeps defs with MinLevel at or below the player's
            // level; at level 3, defs with MinLevel 3 stay and MinLevel 4 drop out. Weight is the
            // selector handed to ChooseByRandom.
            State.TokenShopSlots[0].ItemDefId = _randomModule.ChooseByRandom(_tokenShopDefs.Where(t => t.Slot == TokenShopSlotId.First && !(_expModule.Level < t.MinLevel)), d => d.Weight).Id;
            State.TokenShopSlots[0].IsBought = false;

            State.TokenShopSlots[1].ItemDefId = _randomModule.ChooseByRandom(_tokenShopDefs.Where(t => t.Slot == TokenShopSlotId.Second && !(_expModule.Level < t.MinLevel)), d => d.Weight).Id;
            State.TokenShopSlots[1].IsBought = false;

            State.TokenShopSlots[2].ItemDefId = _randomModule.ChooseByRandom(_tokenShopDefs.Where(t => t.Slot == TokenShopSlotId.Third && !(_expModule.Level < t.MinLevel)), d => d.Weight).Id;
            State.TokenShopSlots[2].IsBought = false;

            // TimeUntilDayEnds is added straight onto the tick count, so it is treated as a tick
            // amount.
            State.NextRefreshTimestamp = CommandTimestamp.Ticks + _playerIdentity.TimeUntilDayEnds;

            OnTokenShopRefreshed.Schedule();
        }

        [SharedCommand]
        internal void DebugRefreshShop()
        {
            // Same filling as RefreshShop, but it skips the CanRefresh check and is gated only by
            // the debug setting.
            if (!SharedLogicSettings.IsDebug)
                return;

            State.TokenShopSlots[0].ItemDefId = _randomModule.ChooseByRandom(_tokenShopDefs.Where(t => t.Slot == TokenShopSlotId.First && !(_expModule.Level < t.MinLevel)), d => d.Weight).Id;
            State.TokenShopSlots[0].IsBought = false;

            State.TokenShopSlots[1].ItemDefId = _randomModule.ChooseByRandom(_tokenShopDefs.Where(t => t.Slot == TokenShopSlotId.Second && !(_expModule.Level < t.MinLevel)), d => d.Weight).Id;
            State.TokenShopSlots[1].IsBought = false;

            State.TokenShopSlots[2].ItemDefId = _randomModule.ChooseByRandom(_tokenShopDefs.Where(t => t.Slot == TokenShopSlotId.Third && !(_expModule.Level < t.MinLevel)), d => d.Weight).Id;
            State.TokenShopSlots[2].IsBought = false;

            State.NextRefreshTimestamp = CommandTimestamp.Ticks + _playerIdentity.TimeUntilDayEnds;

            OnTokenShopRefreshed.Schedule();
        }

        [SharedCommand]
        internal void DebugSpeedupRefresh()
        {
            if (!SharedLogicSettings.IsDebug)
                return;

            // 100000000 ticks at 100 ns each is 10 seconds after the command time.
            State.NextRefreshTimestamp = CommandTimestamp.Ticks + 100000000;
        }
    }
    #endregion
}

namespace S
{
    [MessagePack.MessagePackObject(false)]
    public class TokenShopModule_BuyCardInSlot
    {
        [MessagePack.Key(1)]
        public int slotId { get; set; }
    }

    [MessagePack.MessagePackObject(false)]
    public class TokenShopModule_RefreshShop
    {
    }

    [MessagePack.MessagePackObject(false)]
    public class TokenShopModule_DebugRefreshShop
    {
    }

    [MessagePack.MessagePackObject(false)]
    public class TokenShopModule_DebugSpeedupRefresh
    {
    }
}
