/*
 * Holds every definitions page as a public list field, filled from one JSON file; SharedLogicCore
 * then registers each list, plus a by-Id dictionary for rows with an Id field, for the modules to
 * inject.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using DraviBex.SharedLogic.Modules;

namespace DesertWars
{
    /// <summary>
    /// The sheet rows that the modules are built from, one list a page.
    /// </summary>
    public class DesertWarsDefinitions
    {
        public List<BattleRevenueDef> BattleRevenues;
        public List<LevelDef> Levels;
        public List<WeaponDef> Weapons;
        public List<WeaponUpgradeDef> WeaponUpgrades;
        public List<CarDef> Cars;
        public List<CarUpgradeDef> CarUpgrades;
        public List<ChestDef> Chests;
        public List<ChestsRewardDef> ChestsRewards;
        public List<ChestsRewardPoolDef> ChestsRewardPools;
        public List<ChestsRewardPoolListDef> ChestsRewardPoolLists;
        public List<KingChestOrderDef> KingChestsOrder;
        public List<TokenShopItemDef> TokenShopPool;
        public List<BankCardsDef> BankCardsDefs;
        public List<SoftMoneyShopItemDef> SoftMoneyShopItems;
        public List<PremiumPackDef> Premium;
        public List<OfferDef> Offers;
        public List<RevenueDef> Revenues;
        public List<LeagueDef> Leagues;
        public List<PromoCodeDef> PromoCodes;

        /// <summary>
        /// A JSON property fills a field only under its exact name, since the options keep
        /// case-sensitive matching; a page absent from the file leaves its field null.
        /// </summary>
        public static DesertWarsDefinitions Load(string path)
        {
            // Needed because every member here is a public field, which the serializer otherwise
            // skips.
            var options = new JsonSerializerOptions { IncludeFields = true };
            // Lets enum values such as a shop item's Currency be written by name.
            options.Converters.Add(new JsonStringEnumConverter());
            return JsonSerializer.Deserialize<DesertWarsDefinitions>(File.ReadAllText(path), options);
        }
    }
}
