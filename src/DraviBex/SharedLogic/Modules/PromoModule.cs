/*
 * Redeems promo codes: a code must equal a row's Id exactly and not be in the used list; it is
 * then recorded and its row's function and parameter go to a subclass hook.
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
    public class PromoModuleState
    {
        [Key(0)]
        public List<string> UsedPromoCodes = new List<string>();
    }

    [Serializable]
    public class PromoCodeDef
    {
        /// <summary>
        /// The code itself.
        /// </summary>
        public string Id;
        public string Function;
        public string Parameter;
    }

    public abstract class PromoModule : SharedLogicModule<PromoModuleState>
    {
        [GooglePageRef("PromoCodes")]
        [Dependency]
        private List<PromoCodeDef> _promoCodeDefs;

        /// <summary>
        /// An unknown or already used code does nothing.
        /// </summary>
        [SharedCommand]
        internal void UsePromoCode(string promoCode)
        {
            var def = _promoCodeDefs.FirstOrDefault(p => p.Id == promoCode);
            if (def == null || State.UsedPromoCodes.Contains(promoCode))
                return;

            // Recorded before the bonus is given, so the same code cannot pay twice; the
            // comparison is case-sensitive.
            State.UsedPromoCodes.Add(promoCode);
            GivePromoBonusToPlayer(def.Function, def.Parameter);
        }

        /// <summary>
        /// Does nothing by default, so a subclass that leaves it alone still marks codes as used.
        /// </summary>
        protected virtual void GivePromoBonusToPlayer(string function, string parameter)
        {
        }
    }
}
