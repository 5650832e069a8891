/*
 * Holster slots whose numeric values index the per-lane arrays; None (0) is unused.
 */
namespace WiresWeaponMaster
{
    internal enum HolsterLane
    {
        None = 0,
        Shield = 1,
        Tool = 2,
        Melee = 3,
        TwoHandedMelee = 4,
        Bow = 5,
        Atgeir = 6
    }
}
