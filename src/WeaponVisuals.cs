/*
 * Draws extra back-holster objects on player models, one per lane, and keeps them matched to the
 * lane selections. For the local player, RefreshLocal builds selections from the controller's
 * history, publishes them through MultiplayerSync and applies them at once. For every player
 * model, SyncNetwork re-reads the published values after each equipment visual update. A
 * per-VisEquipment state caches each lane's spawned object, hash and packed meta so unchanged
 * lanes are left alone. Unregister and Cleanup destroy whatever was spawned.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WiresWeaponMaster
{
    internal static class WeaponVisuals
    {
        private const int LaneCount = 7;
        private static readonly FieldInfo VisEquipmentField = AccessTools.Field(typeof(Humanoid), "m_visEquipment");
        /// <summary>
        /// Keyed by VisEquipment instance; entries are added on first apply and removed in
        /// Unregister or Cleanup.
        /// </summary>
        private static readonly Dictionary<VisEquipment, VisualState> States = new Dictionary<VisEquipment, VisualState>();

        private sealed class VisualState
        {
            /// <summary>
            /// Indexed by lane; Hashes and Metas record what the object in the same slot was built
            /// from, with 0 meaning empty.
            /// </summary>
            internal readonly GameObject[] Instances = new GameObject[LaneCount];
            internal readonly int[] Hashes = new int[LaneCount];
            internal readonly int[] Metas = new int[LaneCount];
        }

        internal static VisEquipment GetVisEquipment(Humanoid humanoid)
        {
            return humanoid == null || VisEquipmentField == null ? null : VisEquipmentField.GetValue(humanoid) as VisEquipment;
        }

        internal static void RefreshLocal()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            VisEquipment vis = GetVisEquipment(player);
            if (vis == null)
            {
                return;
            }

            HolsterSelection[] selections = BuildLocalSelections();
            MultiplayerSync.Publish(vis, selections);
            // Applying right after publishing updates the local model now instead of waiting for
            // the next SyncNetwork pass.
            ApplySelections(vis, selections);
        }

        private static HolsterSelection[] BuildLocalSelections()
        {
            HolsterSelection[] selections = new HolsterSelection[LaneCount];
            for (int i = 1; i < LaneCount; i++)
            {
                ItemDrop.ItemData item = WeaponMasterController.GetVisibleForLane((HolsterLane)i);
                // A lane with no visible item stays default with Hash 0, which later means destroy
                // or stay empty.
                if (item == null || item.m_dropPrefab == null)
                {
                    continue;
                }

                selections[i] = new HolsterSelection(
                    StringExtensionMethods.GetStableHashCode(item.m_dropPrefab.name),
                    item.m_variant,
                    item.m_quality);
            }

            return selections;
        }

        internal static void SyncNetwork(VisEquipment vis)
        {
            // Only player models are drawn; non-player and armor stand visuals are skipped.
            if (vis == null || !vis.m_isPlayer || vis.m_isArmorStand)
            {
                return;
            }

            VisualState state = GetOrCreateState(vis);
            ZDO zdo = MultiplayerSync.GetZdo(vis);
            // A lane whose hash equals either of these back-item values is treated as empty in
            // ApplySelection; without a ZDO both are 0, which filters nothing because hash 0 is
            // already empty.
            int vanillaLeftBack = zdo != null ? zdo.GetInt(ZDOVars.s_leftBackItem, 0) : 0;
            int vanillaRightBack = zdo != null ? zdo.GetInt(ZDOVars.s_rightBackItem, 0) : 0;

            for (int i = 1; i < LaneCount; i++)
            {
                HolsterLane lane = (HolsterLane)i;
                // Local and remote players alike are drawn from the ZDO here.
                HolsterSelection selection = MultiplayerSync.Read(vis, lane);
                ApplySelection(vis, state, lane, selection, vanillaLeftBack, vanillaRightBack);
            }
        }

        private static void ApplySelections(VisEquipment vis, HolsterSelection[] selections)
        {
            if (vis == null || selections == null)
            {
                return;
            }

            VisualState state = GetOrCreateState(vis);
            ZDO zdo = MultiplayerSync.GetZdo(vis);
            int vanillaLeftBack = zdo != null ? zdo.GetInt(ZDOVars.s_leftBackItem, 0) : 0;
            int vanillaRightBack = zdo != null ? zdo.GetInt(ZDOVars.s_rightBackItem, 0) : 0;

            for (int i = 1; i < LaneCount; i++)
            {
                ApplySelection(vis, state, (HolsterLane)i, selections[i], vanillaLeftBack, vanillaRightBack);
            }
        }

        private static VisualState GetOrCreateState(VisEquipment vis)
        {
            VisualState state;
            if (!States.TryGetValue(vis, out state))
            {
                state = new VisualState();
                States.Add(vis, state);
            }

            return state;
        }

        private static void ApplySelection(VisEquipment vis, VisualState state, HolsterLane lane, HolsterSelection selection, int vanillaLeftBack, int vanillaRightBack)
        {
            int index = (int)lane;
            int hash = selection.Hash;
            int meta = hash == 0 ? 0 : selection.PackedMeta;

            // Example: a lane hash of 1234 with vanillaRightBack 1234 turns the lane empty,
            // destroying any object spawned for it.
            if (hash != 0 && (hash == vanillaLeftBack || hash == vanillaRightBack))
            {
                hash = 0;
                meta = 0;
                selection = default(HolsterSelection);
            }

            // Unchanged hash and meta skip Replace, so the existing object is kept and nothing
            // respawns on each visual update.
            if (state.Hashes[index] == hash && state.Metas[index] == meta)
            {
                return;
            }

            Replace(vis, state, lane, selection, hash, meta);
        }

        private static void Replace(VisEquipment vis, VisualState state, HolsterLane lane, HolsterSelection selection, int hash, int meta)
        {
            int index = (int)lane;
            // The old object is destroyed before the state is rewritten, so a lane holds at most
            // one spawned object.
            DestroyInstance(state, index);
            state.Hashes[index] = hash;
            state.Metas[index] = meta;

            if (hash == 0)
            {
                return;
            }

            bool rightHand = ItemClassifier.UsesRightHandForBackAttach(lane);
            // If the attach returns null, the recorded hash and meta still match, so the attach is
            // not tried again until the selection changes.
            state.Instances[index] = VanillaAttachment.AttachBackItem(vis, hash, selection.Variant, rightHand, selection.Quality);
        }

        private static void DestroyInstance(VisualState state, int index)
        {
            if (state.Instances[index] != null)
            {
                // Object here is UnityEngine.Object; the slot fields are reset whether or not an
                // object was present.
                Object.Destroy(state.Instances[index]);
            }

            state.Instances[index] = null;
            state.Hashes[index] = 0;
            state.Metas[index] = 0;
        }

        internal static void Unregister(VisEquipment vis)
        {
            if (vis == null)
            {
                return;
            }

            VisualState state;
            if (!States.TryGetValue(vis, out state))
            {
                return;
            }

            for (int i = 1; i < LaneCount; i++)
            {
                DestroyInstance(state, i);
            }

            // A model enabled again gets a fresh state on its next visual update.
            States.Remove(vis);
        }

        internal static void Cleanup()
        {
            // The dictionary is only read during the loop and cleared afterwards, so it is not
            // changed while being enumerated.
            foreach (KeyValuePair<VisEquipment, VisualState> pair in States)
            {
                VisualState state = pair.Value;
                for (int i = 1; i < LaneCount; i++)
                {
                    DestroyInstance(state, i);
                }
            }

            States.Clear();
        }
    }
}
