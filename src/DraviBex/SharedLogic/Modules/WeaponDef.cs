/*
 * A serializable weapon definition that extends BaseItem with an effect type, crosshair type,
 * script name, tier, lock time and a default flag.
 */
using DesertWars;
using DesertWars.GameSparksIntergration;
using MessagePack;
using DraviBex.SharedLogicBase;
using DraviBex.Utils;
using System;

namespace DraviBex.SharedLogic.Modules
{
    #region Bag item defs
    [Serializable]
    public class WeaponDef : BaseItem
    {
        public F3DFXType WeaponType;
        public CrosshairType CrosshairType;
        public string Script;
        public int Tier;
        public float LockTime;
        public bool IsDefault;
    }
    #endregion
}
