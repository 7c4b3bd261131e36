/*
 * MessagePack payload carrying one weapon id string, serialized under key 1.
 */
using MessagePack;
namespace S
{
    [MessagePackObject(false)]
    public class WeaponsModule_UnlockWeapon
    {
        public WeaponsModule_UnlockWeapon()
        {
        }

        [Key(1)]
        public string weaponId { get; set; }
    }
}
