/*
 * Adds hard currency for promo codes whose function is add_hard, after the base handling, which
 * runs for every function.
 */
using DraviBex.SharedLogic.Modules;
using UnityDI;
using DraviBex.Serialization;
using DraviBex.SharedLogicBase;
using MessagePack;
using UnityEngine;
using System;

namespace DraviBex.SharedLogic.Modules
{
    public class DesertWarsPromoCodeModule : PromoModule
    {

        [Dependency] private MoneyModule _moneyModule;

        protected override void GivePromoBonusToPlayer(string function, string parameter)
        {
            base.GivePromoBonusToPlayer(function, parameter);
            if (function == "add_hard")
            {
                // Int32.Parse throws on a non-numeric parameter, after the base handling has
                // already run.
                var hardMoney = Int32.Parse(parameter);
                _moneyModule.AddReal(hardMoney);
            }
        }
    }
}
