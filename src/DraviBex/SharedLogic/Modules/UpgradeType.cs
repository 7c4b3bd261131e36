/*
 * Tells car upgrades from weapon upgrades; Car has the underlying value 0 and Weapon 1.
 */
namespace DraviBex.SharedLogic.Modules
{
    public enum UpgradeType
    {
        Car,
        Weapon
    }
}
