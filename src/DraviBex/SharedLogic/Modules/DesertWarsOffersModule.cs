/*
 * Turns a bought bank offer into a chest: the offer row with that bank id names the chest tag the
 * chest module hands out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    [Serializable]
    public class OfferDef
    {
        public string Id;
        public string BankId;
        public string ChestTag;
    }

    public class DesertWarsOffersModule : SharedLogicModule
    {
        [Dependency] private List<OfferDef> _offers;
        [Dependency] private DesertWarsChestModule _chestModule;

        internal void ClaimOffer(string bankId)
        {
            // First throws when no offer has that bank id, so nothing is given.
            _chestModule.GiveChestByTag(_offers.First(o => o.BankId == bankId).ChestTag);
        }
    }
}
