using System.Collections.Generic;
using System.Linq;
using MessagePack;
using DraviBex.SharedLogicBase;
using UnityDI;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject]
    public class CarsModuleState
    {
        [Key(0)]
        public List<CarState> CarStates = new List<CarState>();

        [Key(1)]
        public string ActiveCarId;
    }

    [MessagePackObject]
    public class CarState
    {
        [Key(0)]
        public string CarId;

        /// <summary>
        /// Null means locked; otherwise an id of a car upgrade def.
        /// </summary>
        [Key(1)]
        public string UpgradeId;
    }

    /// <summary>
    /// Tracks one CarState per car, as WeaponsModule does for weapons, and the car the player drives.
    /// </summary>
    public class CarsModule : SharedLogicModule<CarsModuleState>
    {
        [Dependency] private List<CarDef> _carDefs;
        [Dependency] private List<CarUpgradeDef> _carUpgradeDefs;

        [Dependency] private Dictionary<string, CarDef> _carDefsDict;
        [Dependency] private Dictionary<string, CarUpgradeDef> _carUpgradeDefsDict;
        [Dependency] private Dictionary<string, WeaponDef> _weaponDefsDict;

        [Dependency] private MoneyModule _moneyModule;

        public ScheduledAction OnCarsChanged;

        public CarsModule()
        {
            OnCarsChanged = new ScheduledAction(ScheduledActionCaller);
        }

        /// <summary>
        /// Default cars start on their first upgrade, all others locked; the first default car is
        /// the active one.
        /// </summary>
        public override void MakeDefaultState()
        {
            State = new CarsModuleState();
            foreach (var carDef in _carDefs)
            {
                State.CarStates.Add(new CarState
                {
                    CarId = carDef.Id,
                    UpgradeId = carDef.IsDefault ? _carUpgradeDefs.First(u => u.ItemId == carDef.Id).Id : null
                });
            }
            State.ActiveCarId = _carDefs.First(c => c.IsDefault).Id;
        }

        public string ActiveCarId => State.ActiveCarId;

        public CarUpgradeDef CurrentCarUpgrade => GetUpgrade(State.ActiveCarId);

        public WeaponDef CurrentMainWeapon => _weaponDefsDict[_carDefsDict[State.ActiveCarId].DefaultMainWeapon];

        internal void TryToInstallUpgrade(string carId, string upgradeId)
        {
            GetCarState(carId).UpgradeId = upgradeId;
            OnCarsChanged.Schedule();
        }

        internal void UpdateWeaponsParams()
        {
            OnCarsChanged.Schedule();
        }

        /// <summary>
        /// Held tokens plus the token price of every installed level up to the current one.
        /// </summary>
        public int TotalTokens(string carId)
        {
            var tokens = _moneyModule.Tokens(carId);
            var upgrade = GetUpgrade(carId);
            if (upgrade != null)
            {
                foreach (var u in _carUpgradeDefs.Where(u => u.Level <= upgrade.Level && u.ItemId == carId))
                    tokens += u.TokenPrice;
            }

            return tokens;
        }

        /// <summary>
        /// Level 0 picks the locked car of that rarity with the most tokens; higher levels pick the
        /// one with the smallest token shortfall. Returns null when nothing matches.
        /// </summary>
        public string GetClosestToUpgrade(int rarity, int upgradeLevel)
        {
            IEnumerable<CarState> states;
            if (upgradeLevel == 0)
            {
                states = State.CarStates
                    .Where(c => c.UpgradeId == null && _carDefsDict[c.CarId].Rarity == rarity)
                    .OrderByDescending(c => _moneyModule.Tokens(c.CarId));
            }
            else
            {
                states = State.CarStates
                    .Where(c => _carDefsDict[c.CarId].Rarity == rarity && c.UpgradeId != null && _carUpgradeDefsDict[c.UpgradeId].Level == upgradeLevel)
                    .OrderBy(c => GetNextOrLastUpgrade(c.CarId).TokenPrice - _moneyModule.Tokens(c.CarId));
            }

            var state = states.FirstOrDefault();
            return state == null ? null : state.CarId;
        }

        /// <summary>
        /// Returns one past the highest installed level, so 0 when nothing is unlocked.
        /// </summary>
        public int GetMaxUpgradeLevel()
        {
            return State.CarStates.Where(c => c.UpgradeId != null).Select(c => _carUpgradeDefsDict[c.UpgradeId].Level).DefaultIfEmpty(-1).Max() + 1;
        }

        private CarUpgradeDef GetUpgrade(string carId)
        {
            var upgradeId = GetCarState(carId).UpgradeId;
            return upgradeId == null ? null : _carUpgradeDefsDict[upgradeId];
        }

        private CarUpgradeDef GetNextOrLastUpgrade(string carId)
        {
            var current = GetUpgrade(carId);
            return _carUpgradeDefs.FirstOrDefault(u => u.ItemId == carId && u.Level == current.Level + 1) ?? current;
        }

        private CarState GetCarState(string carId)
        {
            return State.CarStates.First(c => c.CarId == carId);
        }
    }
}
