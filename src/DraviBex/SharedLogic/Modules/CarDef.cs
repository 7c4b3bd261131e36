/*
 * Plain serializable definitions for items and cars. CarDef adds default and in-game flags, a
 * default weapon, a model name and physics tuning values to the shared id, name, icon, description
 * and rarity fields.
 */
namespace DraviBex.SharedLogic.Modules
{
    using System;
    using DesertWars;

    [Serializable]
    public class BaseItem
    {
        public string Id;
        public string Name;
        public string Icon;
        public string Description;
        public int Rarity;
    }

    [Serializable]
    public class CarDef : BaseItem
    {
        public bool IsDefault;
        public bool IsInGame;

        public string DefaultMainWeapon;

        public string ModelName;
        public string SkillDescription;

        public bool ApplyRotationToWheelVisuals;
        public float WheelRadiusOverride;
        public float HandlingBiasOffset;
        public float TireFriction;
        public float MassCenterOffset;

        public CarHullType CarHullType;
    }
}
