/*
 * Gates store purchases: the receipt goes to the injected validator, and only a valid answer lets
 * the concrete subclass grant the item.
 */
using DraviBex.ServerShared;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    public abstract class PremiumShopModule : SharedLogicModule
    {
        [Dependency]
        private IIapValidator _iapValidator;

        /// <summary>
        /// Only a purchase that the store validates reaches ClaimItemReward.
        /// </summary>
        [SharedCommand]
        internal void ClaimItem(string skuId, string receipt)
        {
            var validatorResult = _iapValidator.Validate(skuId, receipt);
            // An invalid receipt just returns, granting nothing and throwing nothing.
            if (validatorResult.IsValid)
                ClaimItemReward(skuId, validatorResult);
        }

        protected abstract void ClaimItemReward(string skuId, IapValidateResult validatorResult);
    }
}
