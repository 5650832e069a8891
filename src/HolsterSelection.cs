/*
 * Immutable record of what one holster lane shows: an item prefab hash plus variant and quality,
 * which pack into a single int so each lane needs two networked ints.
 */
namespace WiresWeaponMaster
{
    internal readonly struct HolsterSelection
    {
        internal readonly int Hash;
        internal readonly int Variant;
        internal readonly int Quality;

        internal HolsterSelection(int hash, int variant, int quality)
        {
            Hash = hash;
            Variant = variant;
            Quality = quality;
        }

        internal int PackedMeta
        {
            // Quality goes in the high 16 bits and variant in the low 16; e.g. quality 3 and
            // variant 2 give (3 << 16) | 2 = 196610.
            get { return (Quality << 16) | (Variant & 0xFFFF); }
        }

        internal static HolsterSelection FromPacked(int hash, int meta)
        {
            // A zero hash means an empty lane, so meta is ignored and every field stays zero.
            if (hash == 0)
            {
                return default(HolsterSelection);
            }

            int variant = meta & 0xFFFF;
            int quality = (meta >> 16) & 0xFFFF;
            return new HolsterSelection(hash, variant, quality);
        }
    }
}
