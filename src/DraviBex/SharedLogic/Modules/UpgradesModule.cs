/*
 * Runs a single timed upgrade at a time for a car or a weapon. BuyUpgrade resolves the id in the
 * car table, then the weapon table, and rejects it with OnUpgradeConflict while another upgrade is
 * stored. Otherwise it charges the ingame, real and token prices through the money module and
 * records the id and start tick. The end time is the start plus Def.Duration seconds.
 * SpeedUpUpgrade charges a real price scaled by the time left and zeroes the start.
 * UseReadyUpgrade installs the finished upgrade, clears it, grants experience, updates quests and
 * schedules OnUpgradeFinished.
 */
using UnityDI;
using DraviBex.SharedLogicBase;
using MessagePack;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DraviBex.SharedLogic.Modules
{
    #region Upgrade defs
    /// <summary>
    /// UpgradeType decides which subclass CurrentUpgrade casts to, so a def in the car table must
    /// have type Car or the cast throws InvalidCastException. Duration is in seconds.
    /// </summary>
    [Serializable]
    public class UpgradeDef
    {
        public string Id;
        public int Level;
        public UpgradeType UpgradeType;
        public string ItemId;
        public int Duration;
        public int IngamePrice;
        public int TokenPrice;
        public int RealPrice;
        public int SpeedUpRealPrice;
        public int ExpGain;
        public int MigrationFactor;
    }

    [Serializable]
    public class CarUpgradeDef : UpgradeDef
    {
        public int Speed;
        public int HitPoints;
        public int RegenPerSecond;
        public int RegenCooldown;
        public float MaxSpeedForward;
        public float MaxSpeedReverse;
        public float MaxSteerAngle;
        public float MaxDriveForce;
        public float DriveForceToMaxSlip;
        public float MaxDriveSlip;
        public float DamageKoeff;
        public float RamDamageCoeff;
        public float Dynamic;
        public float Braking;
        public float Handling;
        public int UI_Weight;
        public int UI_MobilityRating;
        /// <summary>
        /// These two fields are the only ones given starting values here; every other field starts
        /// at zero.
        /// </summary>
        public float Gravity = 1;
        public float DriftingWheelForceCoeff = 0.33f;
    }

    [Serializable]
    public class WeaponUpgradeDef : UpgradeDef
    {
        public float UIDamage;
        public float UI_FireRate;
        public float UI_Special;
        public float Damage;
        public float ShootingPeriod;
        public float PhysImpulse;
        public int MinDistance;
        public int MaxDistance;

        public int Ammo;
        public float ReloadTime;
    }
    #endregion

    #region Module state
    /// <summary>
    /// A null CurrentUpgrade means no upgrade is running; keys start at 1.
    /// </summary>
    [MessagePackObject(false)]
    public class UpgradesModuleState
    {
        #region Upgrades
        [Key(1)]
        public string CurrentUpgrade;

        [Key(2)]
        public long UpgradeBeginTimestamp;
        #endregion
    }
    #endregion

    #region Module
    /// <summary>
    /// The two constructors only accept car or weapon defs; default(UpgradeInfo) has a null Def,
    /// which InstallUpgradeNow skips.
    /// </summary>
    public struct UpgradeInfo
    {
        public UpgradeDef Def;

        public UpgradeInfo(CarUpgradeDef def)
        {
            Def = def;
        }

        public UpgradeInfo(WeaponUpgradeDef def)
        {
            Def = def;
        }
    }

    public class UpgradesModule : SharedLogicModule<UpgradesModuleState>
    {
        [Dependency]
        CarsModule _carsModule;
        [Dependency]
        WeaponsModule _weaponsModule;
        [Dependency]
        MoneyModule _moneyModule;
        [Dependency]
        Dictionary<string, CarDef> _carDefsDict;
        [Dependency]
        Dictionary<string, WeaponDef> _weaponDefsDict;
        [Dependency]
        Dictionary<string, CarUpgradeDef> _carUpgradeDefsDict;
        [Dependency]
        Dictionary<string, WeaponUpgradeDef> _weaponUpgradeDefsDict;
        [Dependency]
        DesertWarsQuestsModule _questModule;
        [Dependency]
        ExperienceModule _experienceModule;

        public ScheduledAction OnFailedToBuy;
        public ScheduledAction<UpgradeInfo> OnUpgradeConflict;
        public ScheduledAction<UpgradeInfo> OnUpgradeStarted;
        public ScheduledAction<UpgradeInfo> OnUpgradeFinished;

        public UpgradesModule()
        {
            OnFailedToBuy = new ScheduledAction(ScheduledActionCaller);
            OnUpgradeConflict = new ScheduledAction<UpgradeInfo>(ScheduledActionCaller);
            OnUpgradeStarted = new ScheduledAction<UpgradeInfo>(ScheduledActionCaller);
            OnUpgradeFinished = new ScheduledAction<UpgradeInfo>(ScheduledActionCaller);
        }

        [SharedCommand]
        internal void BuyUpgrade(string upgradeInfo)
        {
            // Throws before any other check if the id is in neither table.
            var upgradeDef = GetUpgradeDefById(upgradeInfo);

            // The conflict payload wraps the newly requested def, not the running one; an
            // UpgradeType that is neither Car nor Weapon leaves it with a null Def.
            if (ModuleState.CurrentUpgrade != null)
            {
                var info = new UpgradeInfo();
                switch (upgradeDef.UpgradeType)
                {
                    case UpgradeType.Car:
                        info = new UpgradeInfo((CarUpgradeDef)upgradeDef);
                        break;
                    case UpgradeType.Weapon:
                        info = new UpgradeInfo((WeaponUpgradeDef)upgradeDef);
                        break;
                }
                OnUpgradeConflict.Schedule(info);
                return;
            }

            // The token price is charged in the tokens keyed by the upgraded item's ItemId.
            var additionalPricePair = new KeyValuePair<string, int>(upgradeDef.ItemId, upgradeDef.TokenPrice);

            // OnFailedToBuy is handed to Buy; on false the module state is left untouched.
            if (!_moneyModule.Buy(upgradeInfo, upgradeDef.IngamePrice, upgradeDef.RealPrice, additionalPricePair, OnFailedToBuy))
                return;

            ModuleState.CurrentUpgrade = upgradeDef.Id;
            ModuleState.UpgradeBeginTimestamp = CommandTimestamp.Ticks;
            // CurrentUpgrade rebuilds the info from the id just stored.
            OnUpgradeStarted.Schedule(CurrentUpgrade.Value);
        }

        [SharedCommand]
        internal void SpeedUpUpgrade()
        {
            if (!CurrentUpgrade.HasValue)
                return;

            // The price is computed at the command time and charged as real currency, with zero
            // ingame price and no token pair.
            if (!_moneyModule.Buy(CurrentUpgrade.Value.Def.Id, 0, GetPriceForReducingByMoney(CommandTimestamp), null, OnFailedToBuy))
                return;

            // A zero start makes IsUpgradeCompleted true at once; the upgrade still waits for
            // UseReadyUpgrade to install it.
            ModuleState.UpgradeBeginTimestamp = 0;
        }

        [SharedCommand]
        internal void UseReadyUpgrade()
        {
            if (!CurrentUpgrade.HasValue)
                return;

            UpgradeInfo info = CurrentUpgrade.Value;
            // IsUpgradeCompleted uses a strict comparison, so a command at exactly the end tick is
            // still too early.
            if (!IsUpgradeCompleted(CommandTimestamp))
                return;
            InstallUpgradeNow(info);
            // Cleared after installing; the local info still holds the def for the experience and
            // quest steps below.
            ModuleState.CurrentUpgrade = null;
            _experienceModule.AddExperience(info.Def.ExpGain);

            if (info.Def.UpgradeType == UpgradeType.Car)
            {
                _questModule.IncrementQuestByType("UpgradeCar", 1);


                // Resetting before incrementing by the current maximum level sets the counter from
                // that level instead of adding to the old value.
                _questModule.ResetQuestByType("UpgradeAnyCarToLevel");
                _questModule.IncrementQuestByType("UpgradeAnyCarToLevel", _carsModule.GetMaxUpgradeLevel());

                _questModule.ResetQuestByType("UpgradeCarToLevel");
                // Passes the def's Level plus one; a def with Level 2 reports 3.
                _questModule.IncrementQuestByTypeAndParam("UpgradeCarToLevel", info.Def.ItemId, info.Def.Level + 1);
            }
            if (info.Def.UpgradeType == UpgradeType.Weapon)
            {
                _questModule.IncrementQuestByType("UpgradeGun", 1);

                _questModule.ResetQuestByType("UpgradeAnyWeaponToLevel");
                _questModule.IncrementQuestByType("UpgradeAnyWeaponToLevel", _weaponsModule.GetMaxUpgradeLevel());

                _questModule.ResetQuestByType("UpgradeWeaponToLevel");
                _questModule.IncrementQuestByTypeAndParam("UpgradeWeaponToLevel", info.Def.ItemId, info.Def.Level + 1);
            }

            OnFinishUpgrade(info);
        }

        void InstallUpgradeNow(UpgradeInfo info)
        {
            var usedUpgradeDef = info.Def;

            // A null Def is skipped without error; an unknown UpgradeType throws.
            if (usedUpgradeDef != null)
            {
                switch (usedUpgradeDef.UpgradeType)
                {
                    case UpgradeType.Car:
                        _carsModule.TryToInstallUpgrade(usedUpgradeDef.ItemId, usedUpgradeDef.Id);
                        break;
                    case UpgradeType.Weapon:
                        _weaponsModule.TryToInstallUpgrade(usedUpgradeDef.ItemId, usedUpgradeDef.Id);
                        break;
                    default:
                        throw new NotImplementedException("Upgrade not implemented for " + usedUpgradeDef.UpgradeType);
                }
            }
        }

        void OnFinishUpgrade(UpgradeInfo info)
        {
            OnUpgradeFinished.Schedule(info);
        }

        /// <summary>
        /// Rebuilt on every read by looking up the stored id, so it throws if that id has left both
        /// tables.
        /// </summary>
        public UpgradeInfo? CurrentUpgrade
        {
            get
            {
                if (ModuleState.CurrentUpgrade == null)
                    return null;

                var def = GetUpgradeDefById(ModuleState.CurrentUpgrade);
                switch (def.UpgradeType)
                {
                    case UpgradeType.Car:
                        return new UpgradeInfo((CarUpgradeDef)def);
                    case UpgradeType.Weapon:
                        return new UpgradeInfo((WeaponUpgradeDef)def);
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        public bool IsUpgradeCompleted(DateTime time)
        {
            // This and the other timer members read CurrentUpgrade.Value, which throws
            // InvalidOperationException when no upgrade is stored; check HasValue first.
            return UpgradeEndTimestamp < time;
        }

        public DateTime UpgradeEndTimestamp
        {
            get { return UpgradeBeginTimestamp + TimeSpan.FromSeconds(CurrentUpgrade.Value.Def.Duration); }
        }

        public DateTime UpgradeBeginTimestamp
        {
            get { return new DateTime(ModuleState.UpgradeBeginTimestamp); }
        }

        public TimeSpan RemainUpgradeTime(DateTime time)
        {
            return UpgradeEndTimestamp - time;
        }

        public TimeSpan UpgradeDuration
        {
            get { return TimeSpan.FromSeconds(CurrentUpgrade.Value.Def.Duration); }
        }

        public TimeSpan GetTimeSinceUpgradeBegin(DateTime time)
        {
            return time - UpgradeBeginTimestamp;
        }

        public float GetNormalizedUpgradeTime(DateTime time)
        {
            // Not clamped: with a Duration of 600 s and 150 s elapsed it gives 0.25, and it goes
            // above 1 after the end.
            return (float)GetTimeSinceUpgradeBegin(time).TotalSeconds / (float)UpgradeDuration.TotalSeconds;
        }

        UpgradesModuleState ModuleState
        {
            get { return State; }
        }

        /// <summary>
        /// The car table is checked first, so an id present in both tables resolves to the car def.
        /// </summary>
        UpgradeDef GetUpgradeDefById(string id)
        {
            if (_carUpgradeDefsDict.ContainsKey(id))
                return _carUpgradeDefsDict[id];

            if (_weaponUpgradeDefsDict.ContainsKey(id))
                return _weaponUpgradeDefsDict[id];

            throw new Exception("Upgrade '" + id + "' not found");
        }

        public int GetPriceForReducingByMoney(DateTime now)
        {
            if (!CurrentUpgrade.HasValue)
                return -1;

            var def = CurrentUpgrade.Value.Def;
            // Time left over Duration is clamped to 0..1, scaled and truncated, with a floor of 1.
            // SpeedUpRealPrice 99, Duration 600 and 150 s left give 99 × 0.25 = 24.75, so 24; past
            // the end it gives 1. It returns -1 when no upgrade is running.
            return LordaraMathf.Max((int)(def.SpeedUpRealPrice * LordaraMathf.Clamp((float)RemainUpgradeTime(now).TotalSeconds / def.Duration, 0f, 1f)), 1);
        }
    }
    #endregion
}

namespace S
{
    /// <summary>
    /// The property and Key mirror BuyUpgrade's parameter; the parameterless commands have empty
    /// classes.
    /// </summary>
    [MessagePack.MessagePackObject(false)]
    public class UpgradesModule_BuyUpgrade
    {
        [MessagePack.Key(1)]
        public string upgradeInfo { get; set; }
    }

    [MessagePack.MessagePackObject(false)]
    public class UpgradesModule_SpeedUpUpgrade
    {
    }

    [MessagePack.MessagePackObject(false)]
    public class UpgradesModule_UseReadyUpgrade
    {
    }
}
