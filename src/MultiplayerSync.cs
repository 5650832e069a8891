/*
 * Stores each lane's holster selection as two ints on the owner's networked object data (ZDO) so
 * other clients can read and draw it. Publish writes lanes 1 through 6, but only values that
 * differ. Read unpacks one lane, and ClearLocal publishes an all-empty array to wipe the local
 * player's entries. The net view is read from VisEquipment's m_nview field by reflection.
 */
using System.Reflection;
using HarmonyLib;

namespace WiresWeaponMaster
{
    internal static class MultiplayerSync
    {
        /// <summary>
        /// Indices line up with HolsterLane values; index 0 (None) gets no key and is skipped by
        /// every loop.
        /// </summary>
        private const int LaneCount = 7;

        private static readonly FieldInfo NViewField = AccessTools.Field(typeof(VisEquipment), "m_nview");
        private static readonly int[] HashKeys = BuildKeys("hash");
        private static readonly int[] MetaKeys = BuildKeys("meta");

        private static int[] BuildKeys(string suffix)
        {
            int[] keys = new int[LaneCount];
            for (int i = 1; i < LaneCount; i++)
            {
                // Keys are stable hashes of names such as "wire.weaponmaster.v2.lane3.hash", so
                // every client computes the same key for a lane.
                keys[i] = StringExtensionMethods.GetStableHashCode("wire.weaponmaster.v2.lane" + i + "." + suffix);
            }

            return keys;
        }

        internal static ZNetView GetNetView(VisEquipment vis)
        {
            return vis == null || NViewField == null ? null : NViewField.GetValue(vis) as ZNetView;
        }

        internal static ZDO GetZdo(VisEquipment vis)
        {
            ZNetView view = GetNetView(vis);
            return view != null && view.IsValid() ? view.GetZDO() : null;
        }

        internal static void Publish(VisEquipment vis, HolsterSelection[] selections)
        {
            if (vis == null || selections == null)
            {
                return;
            }

            ZNetView view = GetNetView(vis);
            // Only the owner writes, so this client never writes to remote copies of other
            // players.
            if (view == null || !view.IsValid() || !view.IsOwner())
            {
                return;
            }

            ZDO zdo = view.GetZDO();
            if (zdo == null)
            {
                return;
            }

            // Expects selections to have at least LaneCount entries, since index 6 is read.
            for (int i = 1; i < LaneCount; i++)
            {
                HolsterSelection selection = selections[i];
                int hash = selection.Hash;
                // Empty lanes store meta 0, so a cleared lane reads back as all zeros.
                int meta = hash == 0 ? 0 : selection.PackedMeta;

                // Skips the write when the stored value already matches, so unchanged lanes are
                // not set again on every refresh.
                if (zdo.GetInt(HashKeys[i], 0) != hash)
                {
                    zdo.Set(HashKeys[i], hash, false);
                }

                if (zdo.GetInt(MetaKeys[i], 0) != meta)
                {
                    zdo.Set(MetaKeys[i], meta, false);
                }
            }
        }

        internal static HolsterSelection Read(VisEquipment vis, HolsterLane lane)
        {
            ZDO zdo = GetZdo(vis);
            // A missing ZDO or the None lane returns an empty selection.
            if (zdo == null || lane == HolsterLane.None)
            {
                return default(HolsterSelection);
            }

            int index = (int)lane;
            int hash = zdo.GetInt(HashKeys[index], 0);
            int meta = zdo.GetInt(MetaKeys[index], 0);
            return HolsterSelection.FromPacked(hash, meta);
        }

        internal static void ClearLocal()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            VisEquipment vis = WeaponVisuals.GetVisEquipment(player);
            if (vis == null)
            {
                return;
            }

            Publish(vis, new HolsterSelection[LaneCount]);
        }
    }
}
