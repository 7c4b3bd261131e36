/*
 * MessagePack state holding one record per weapon, pairing the weapon id with its installed
 * upgrade id, which stays null while locked.
 */
using System.Collections.Generic;
using MessagePack;

namespace DraviBex.SharedLogic.Modules
{
    [MessagePackObject(false)]
    public class WeaponsModuleState
    {
        [Key(0)] public List<WeaponState> WeaponStates = new List<WeaponState>();
    }

    [MessagePackObject(false)]
    public class WeaponState
    {
        [Key(1)] public string WeaponId;
        [Key(2)] public string UpgradeId;
    }
}
