/*
 * Finishes a validated in-app purchase by turning its SKU into a game reward. ClaimItemReward
 * strips an optional group prefix, classifies the SKU against three injected definition lists
 * through GetPurchaseType, and hands it to the money, premium or offers module. After that
 * dispatch the public OnPurchase action is scheduled.
 */
using System;
using System.Linq;
using DraviBex.ServerShared;
using DraviBex.SharedLogicBase;
using DraviBex.SharedLogic.Modules;
using DraviBex.Serialization;
using System.Collections.Generic;
using UnityDI;
using MessagePack;
using DraviBex.SharedLogicBase.Converters;
using System.Xml.Serialization;

namespace DesertWars
{
    public class DesertWarsPremiumShopModule : PremiumShopModule
    {
        private enum PurchaseType
        {
            Unknown,
            Pack,
            Premium,
            PackageOffer
        }

        [GooglePageRef("BankCardsDefs")]
        [Dependency]
        private List<BankCardsDef> _bankCards;

        [GooglePageRef("Premium")]
        [Dependency]
        private List<PremiumPackDef> _premiumPacks;

        [Dependency]
        private List<OfferDef> _offers;

        [Dependency]
        private MoneyModule _moneyModule;

        [Dependency]
        private PremiumModule _premiumModule;

        [Dependency]
        private DesertWarsOffersModule _offersModule;

        [Dependency]
        private ExperienceModule _expModule;

        [Dependency]
        private PlayerIdentity _playerIdentity;

        public ScheduledAction OnPurchase;

        public DesertWarsPremiumShopModule()
        {
            OnPurchase = new ScheduledAction(ScheduledActionCaller);
        }

        /// <summary>
        /// The lists are checked in a fixed order: bank cards, then premium packs, then offers
        /// matched by BankId rather than Id. An id present in more than one list resolves to the
        /// first match.
        /// </summary>
        PurchaseType GetPurchaseType(string id)
        {
            if (_bankCards.Any((x) => x.Id == id))
                return PurchaseType.Pack;
            else if (_premiumPacks.Any((x) => x.Id == id))
                return PurchaseType.Premium;
            else if (_offers.Any((x) => x.BankId == id))
                return PurchaseType.PackageOffer;

            return PurchaseType.Unknown;
        }

        protected override void ClaimItemReward(string skuId, IapValidateResult validatorResult)
        {
            // This runs before the SKU is classified, so ads are disabled even when the SKU turns
            // out unknown and the method throws.
            _playerIdentity.DisableAds();

            if (skuId.Contains("group_b_"))
            {
                // Replace removes every occurrence, so group_b_pack1 becomes pack1 and is then
                // looked up like the ungrouped SKU.
                skuId = skuId.Replace("group_b_", string.Empty);
            }

            switch (GetPurchaseType(skuId))
            {
                case PurchaseType.Pack:
                    _moneyModule.ProceedPack(skuId);
                    break;
                case PurchaseType.Premium:
                    _premiumModule.OnBuyPremiumPackage(skuId);
                    break;
                case PurchaseType.PackageOffer:
                    _offersModule.ClaimOffer(skuId);
                    break;
                default:
                    throw new NotImplementedException(GetPurchaseType(skuId).ToString());
            }

            // This is reached only after a dispatch succeeded, because the default branch throws
            // before it.
            OnPurchase.Schedule();
        }
    }
}
