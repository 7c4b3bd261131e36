/*
 * Tracks which weapons are unlocked and which upgrade each one has installed. A null UpgradeId
 * means the weapon is locked; otherwise it names an upgrade def, and defs are chained per weapon
 * by ItemId and Level. Unlocking buys the weapon's first upgrade through the money module, grants
 * experience, then installs the upgrade. Installing notifies quests, schedules OnWeaponsChanged
 * and has the cars module recompute weapon parameters. The query methods compare token balances
 * from the money module against upgrade TokenPrice values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using DraviBex.SharedLogic.Commands;
using DraviBex.SharedLogicBase;
using DraviBex.Utils;
using UnityDI;
using DraviBex.Serialization;
using UnityEngine;

namespace DraviBex.SharedLogic.Modules
{
	public class WeaponsModule : SharedLogicModule<WeaponsModuleState>
	{
		[GooglePageRef("Weapons"), Dependency] private List<WeaponDef> _weaponDefs;
		[GooglePageRef("WeaponUpgrades"), Dependency] private List<WeaponUpgradeDef> _weaponUpgradeDefs;
		
		[Dependency] private Dictionary<string, WeaponUpgradeDef> _weaponUpgradeDefsDict;
		[Dependency] private Dictionary<string, WeaponDef> _weaponDefsDict;
		[Dependency] private Dictionary<string, CarDef> _carDefsDict;
		
		[Dependency] private CarsModule _carsModule;
		[Dependency] private MoneyModule _moneyModule;
		[Dependency] private ExperienceModule _experienceModule;
		[Dependency] private DesertWarsQuestsModule _questModule;
		[Dependency] private TutorialModule _tutorialModule;
		
		public ScheduledAction OnWeaponsChanged;
		public ScheduledAction OnFailedToUnlock;
		public ScheduledAction OnUnlock;

		public WeaponsModule()
		{
			OnWeaponsChanged = new ScheduledAction(ScheduledActionCaller);
			OnUnlock = new ScheduledAction(ScheduledActionCaller);
			OnFailedToUnlock = new ScheduledAction(ScheduledActionCaller);
		}

		/// <summary>
		/// Default weapons start with their first upgrade installed, so they count as unlocked; all
		/// others start locked. With no weapon defs the list stays empty, and a default weapon
		/// without any upgrade def makes GetFirstUpgrade throw.
		/// </summary>
		public override void MakeDefaultState()
		{
			State = new WeaponsModuleState
			{
				WeaponStates = new List<WeaponState>()
			};
			if(_weaponDefs == null) return;
			foreach (var weaponDef in _weaponDefs)
			{
				State.WeaponStates.Add(new WeaponState
				{
					UpgradeId = weaponDef.IsDefault ? GetFirstUpgrade(weaponDef.Id).Id : null,
					WeaponId = weaponDef.Id
				});
			}
		}

		public override int MakeDefaultStatePriority => 2;

		internal void TryToInstallUpgrade(string weaponId, string upgradeId)
		{
			// SingleOrDefault throws if two states share an id; an unknown id skips the
			// assignment, but the quest and notification steps below still run.
			var state = State.WeaponStates.SingleOrDefault(x => x.WeaponId == weaponId);
			if(state != null) state.UpgradeId = upgradeId;
			// Only installs above level 0 count toward the "UpgradeAny" quest, so the first unlock
			// install is excluded.
			if (_weaponUpgradeDefsDict[upgradeId].Level > 0)
			{
				_questModule.IncrementQuestByType("UpgradeAny", 1);
			}
			OnWeaponsChanged.Schedule();
			_carsModule.UpdateWeaponsParams();
		}
		
		/// <summary>
		/// Level 0 picks the locked weapon of the given rarity with the most tokens. Otherwise it
		/// picks the weapon sitting exactly at that level with the smallest token gap to its next
		/// upgrade, e.g. price 50 with 30 held (gap 20) beats price 40 with 10 held (gap 30).
		/// Returns null when nothing matches.
		/// </summary>
		public string GetClosestToUpgrade(int rarity, int upgradeLevel)
		{
			string weaponId = null;
			if (upgradeLevel == 0)
			{
				var state = State.WeaponStates
					.Where(c => c.UpgradeId == null && _weaponDefsDict[c.WeaponId].Rarity == rarity)
					.OrderByDescending(c => _moneyModule.Tokens(c.WeaponId))
					.FirstOrDefault();
				if (state != null) weaponId = state.WeaponId;
			}
			else
			{
				var state = State.WeaponStates
					.Where(c => _weaponDefsDict[c.WeaponId].Rarity == rarity && c.UpgradeId != null && _weaponUpgradeDefsDict[c.UpgradeId].Level == upgradeLevel)
					.OrderBy(c => GetNextOrLastUpgrade(c.WeaponId).TokenPrice - _moneyModule.Tokens(c.WeaponId))
					.FirstOrDefault();
				if (state != null) weaponId = state.WeaponId;
			}

			return weaponId;
		}
		
		/// <summary>
		/// Counts held tokens plus the token prices of every upgrade of this weapon up to the
		/// installed level. With levels 0, 1 and 2 priced 10, 20 and 40, level 1 installed and 5
		/// held, the result is 5+10+20=35.
		/// </summary>
		public int TotalTokens(string weaponId)
		{
			var tokens = _moneyModule.Tokens(weaponId);
			var state = State.WeaponStates.First(w => w.WeaponId == weaponId);
			if (state.UpgradeId != null)
			{
				var upgrade = _weaponUpgradeDefsDict[state.UpgradeId];
				var upgrades = _weaponUpgradeDefs.Where(u => u.Level <= upgrade.Level && u.ItemId == weaponId);
				foreach (var u in upgrades) tokens += u.TokenPrice;
			}

			return tokens;
		}

		public WeaponUpgradeDef GetUpgrade(string weaponId)
		{
			var state = State.WeaponStates.FirstOrDefault(x => x.WeaponId == weaponId);
			return state.UpgradeId == null ? null : _weaponUpgradeDefsDict[state.UpgradeId];
		}

		/// <summary>
		/// Returns the same weapon's def one level higher, falls back to the current def at max
		/// level, and for a locked weapon returns the first upgrade, i.e. its unlock price.
		/// </summary>
		public WeaponUpgradeDef GetNextOrLastUpgrade(string weaponId)
		{
			var currentUpgrade = GetUpgrade(weaponId);
			if (currentUpgrade != null)
			{
				var nextUpgrade = _weaponUpgradeDefs.FirstOrDefault(x=>x.ItemId == currentUpgrade.ItemId && x.Level == currentUpgrade.Level + 1);
				return nextUpgrade ?? currentUpgrade;
			}
			return GetFirstUpgrade(weaponId);
		}

		public bool IsLastUpgradeInstalled(string weaponId)
		{
			// This compares references: it is true only when the next-level lookup fell back to
			// the current def, and false for a locked weapon (null versus the first upgrade).
			return GetUpgrade(weaponId) == GetNextOrLastUpgrade(weaponId);
		}

		public List<WeaponState> GetCurrentWeapons()
		{
			return State.WeaponStates;
		}

		[SharedCommand]
		internal void UnlockWeapon(string weaponId)
		{
			var state = GetWeaponStateByWeaponId(weaponId);
			// An already unlocked weapon returns here, so repeating the command cannot charge
			// twice.
			if (state.UpgradeId != null) return;
			var firstUpgradeDef = GetFirstUpgrade(weaponId);
			// If Buy fails, nothing after this line runs and the state stays locked.
			if (!_moneyModule.Buy(weaponId, firstUpgradeDef.IngamePrice, firstUpgradeDef.RealPrice, new KeyValuePair<string, int>(weaponId, firstUpgradeDef.TokenPrice), OnFailedToUnlock)) return;
			_experienceModule.AddExperience(firstUpgradeDef.ExpGain);
			TryToInstallUpgrade(weaponId, firstUpgradeDef.Id);
			// The tutorial flag is set only for the id "ShotGun".
			if (weaponId == "ShotGun")
			{
				_tutorialModule.SetShotgunUnlocked();
			}
			_questModule.IncrementQuestByTypeAndParam("UnlockGun", weaponId, 1);
			OnUnlock.Schedule();
		}
		
		public WeaponUpgradeDef GetFirstUpgrade(string weaponId)
		{
			// The first matching def in list order counts as the first upgrade, so the order of
			// the upgrade list matters.
			var upgrade = _weaponUpgradeDefs.FirstOrDefault(x=>x.ItemId == weaponId);
			if (upgrade == null)
			{
				throw new Exception($"Weapon with id {weaponId} has no any upgrades");
			}
			return upgrade;
		}
		
		public bool IsWeaponUnlocked(string weaponId)
		{
			return State.WeaponStates.First(c => c.WeaponId == weaponId).UpgradeId != null;
		}
		
		/// <summary>
		/// Returns false for an unknown id or an unlocked weapon; true when held tokens cover the
		/// first upgrade's TokenPrice.
		/// </summary>
		public bool IsReadyToUnlock(string weaponId)
		{
			for (int i = 0; i < State.WeaponStates.Count; i++)
			{
				if (State.WeaponStates[i].WeaponId != weaponId) continue;

				return State.WeaponStates[i].UpgradeId == null && _moneyModule.Tokens(weaponId) >= GetFirstUpgrade(weaponId).TokenPrice;
			}

			return false;
		}
		
		private WeaponState GetWeaponStateByWeaponId(string weaponId)
		{
			return State.WeaponStates.First(c => c.WeaponId == weaponId);
		}
		
		public WeaponDef GetDefById(string weaponId)
		{
			return _weaponDefs.First(c => c.Id == weaponId);
		}

		public string GetDefaultWeaponId()
		{
			return _weaponDefs.First(c=>c.IsDefault).Id;
		}
		
		public string[] GetAllAvailiableWeapons(bool excludeCurrent)
		{
			// The two sets never overlap, because one requires a null UpgradeId and the other a
			// non-null one, so no id appears twice.
			var result = HasWeaponReadyForUnlock().Concat(GetBoughtWeapons()).ToList();
			if (excludeCurrent && result.Contains(_carsModule.CurrentMainWeapon.Id))
			{
				result.Remove(_carsModule.CurrentMainWeapon.Id);
			}

			return result.ToArray();
		}
		
		public string[] GetBoughtWeapons()
		{
			var states = State.WeaponStates.Where(c => c.UpgradeId != null).ToArray();
			var result = new string[states.Length];
			for (int i = 0; i < states.Length; i++)
			{
				result[i] = states[i].WeaponId;
			}

			return result;
		}
		
		public string[] HasWeaponReadyForUnlock()
		{
			var states = State.WeaponStates.Where(c => c.UpgradeId == null && _moneyModule.Tokens(c.WeaponId) >= GetFirstUpgrade(c.WeaponId).TokenPrice)
				.ToArray();
			var result = new string[states.Length];
			for (int i = 0; i < states.Length; i++)
			{
				result[i] = states[i].WeaponId;
			}

			return result;
		}
		
		public bool HasWeaponReadyForUpgrade()
		{
			// Locked weapons are compared against their unlock price, and maxed weapons against
			// their current upgrade's price.
			return State.WeaponStates.Any(w => _moneyModule.Tokens(w.WeaponId) >= GetNextOrLastUpgrade(w.WeaponId).TokenPrice);
		}

		/// <summary>
		/// Returns the highest installed level plus one, e.g. levels 0 and 2 installed give 3. It
		/// returns 0 when no weapon is unlocked.
		/// </summary>
		public int GetMaxUpgradeLevel()
		{
			var maxLvl = -1;
			foreach (var state in State.WeaponStates)
			{
				if(state.UpgradeId == null) continue;
				var lvl = _weaponUpgradeDefsDict[state.UpgradeId].Level;
				if(lvl > maxLvl) maxLvl = lvl;
			}

			return maxLvl + 1;
		}
	}
}
