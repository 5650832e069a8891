/*
 * Keeps, for the local player only, a most-recent-first history of items for each holster lane,
 * and picks the item each lane should display. Equips and startup seeding promote an item to the
 * front of its lane after removing it from every lane, so an item sits in at most one list.
 * GetVisibleForLane prunes items no longer in the inventory, then returns the newest item that is
 * in neither hand slot nor hidden slot and has a back-attach point, unless a hidden item already
 * resolves to that lane. Hand slots are read through reflected Humanoid fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace WiresWeaponMaster
{
    internal static class WeaponMasterController
    {
        private const int LaneCount = 7;

        /// <summary>
        /// Indexed by HolsterLane; slot 0 is null because None never gets a history, so every loop
        /// starts at 1.
        /// </summary>
        private static readonly List<ItemDrop.ItemData>[] History =
        {
            null,
            new List<ItemDrop.ItemData>(8),
            new List<ItemDrop.ItemData>(8),
            new List<ItemDrop.ItemData>(8),
            new List<ItemDrop.ItemData>(8),
            new List<ItemDrop.ItemData>(8),
            new List<ItemDrop.ItemData>(8)
        };

        private static readonly FieldInfo LeftItemField = AccessTools.Field(typeof(Humanoid), "m_leftItem");
        private static readonly FieldInfo RightItemField = AccessTools.Field(typeof(Humanoid), "m_rightItem");
        private static readonly FieldInfo HiddenLeftItemField = AccessTools.Field(typeof(Humanoid), "m_hiddenLeftItem");
        private static readonly FieldInfo HiddenRightItemField = AccessTools.Field(typeof(Humanoid), "m_hiddenRightItem");
        private static readonly MethodInfo TriggerEquipEffectMethod = AccessTools.Method(typeof(Humanoid), "TriggerEquipEffect");

        internal static void Reset()
        {
            for (int lane = 1; lane < LaneCount; lane++)
            {
                History[lane].Clear();
            }

            // Rebuilds the visuals so holsters drawn from the old history disappear at once.
            WeaponVisuals.RefreshLocal();
        }

        internal static void SeedCurrentState(Player player)
        {
            if (player == null)
            {
                return;
            }

            NoteUsed(player, GetLeft(player));
            NoteUsed(player, GetRight(player));

            // NoteUsed picks the hand by comparing with the current right item, so hidden items
            // are classified here with an explicit hand flag instead.
            ItemDrop.ItemData hiddenLeft = GetHiddenLeft(player);
            ItemDrop.ItemData hiddenRight = GetHiddenRight(player);
            // Promoting hidden items after the held ones puts them at the front when they share a
            // lane with a held item.
            Promote(hiddenLeft, ItemClassifier.ResolveLane(hiddenLeft, false));
            Promote(hiddenRight, ItemClassifier.ResolveLane(hiddenRight, true));
            WeaponVisuals.RefreshLocal();
        }

        internal static void NoteUsed(Humanoid humanoid, ItemDrop.ItemData item)
        {
            if (humanoid == null || humanoid != Player.m_localPlayer || item == null)
            {
                return;
            }

            // Equipping a torch that ends up as the right item files it under Melee; a torch
            // equipped into any other slot goes under Tool.
            bool rightHand = GetRight(humanoid) == item;
            HolsterLane lane = ItemClassifier.ResolveLane(item, rightHand);
            Promote(item, lane);
        }

        private static void Promote(ItemDrop.ItemData item, HolsterLane lane)
        {
            if (item == null || lane == HolsterLane.None)
            {
                return;
            }

            for (int i = 1; i < LaneCount; i++)
            {
                List<ItemDrop.ItemData> history = History[i];
                // The loop runs backward so RemoveAt does not skip entries; removing from every
                // lane keeps one entry even when the lane changes, e.g. a torch moving from Tool
                // to Melee.
                for (int j = history.Count - 1; j >= 0; j--)
                {
                    if (history[j] == item)
                    {
                        history.RemoveAt(j);
                    }
                }
            }

            // Newest first: using A and then B in the same lane gives [B, A].
            History[(int)lane].Insert(0, item);
        }

        internal static ItemDrop.ItemData GetVisibleForLane(HolsterLane lane)
        {
            Player player = Player.m_localPlayer;
            if (player == null || lane == HolsterLane.None)
            {
                return null;
            }

            Inventory inventory = player.GetInventory();
            if (inventory == null)
            {
                return null;
            }

            // Reading has a side effect: history entries not in the inventory are removed before
            // the search.
            PruneMissing(inventory);

            ItemDrop.ItemData left = GetLeft(player);
            ItemDrop.ItemData right = GetRight(player);
            ItemDrop.ItemData hiddenLeft = GetHiddenLeft(player);
            ItemDrop.ItemData hiddenRight = GetHiddenRight(player);

            // If a hidden item already resolves to this lane, the lane draws nothing of its own.
            if (OccupiesLane(hiddenLeft, false, lane) || OccupiesLane(hiddenRight, true, lane))
            {
                return null;
            }

            List<ItemDrop.ItemData> history = History[(int)lane];
            for (int i = 0; i < history.Count; i++)
            {
                ItemDrop.ItemData item = history[i];
                // Items in a hand or hidden slot are skipped and the search falls through to older
                // entries; e.g. with history [A, B] and A held, B is shown.
                if (item == left || item == right || item == hiddenLeft || item == hiddenRight)
                {
                    continue;
                }

                // An item without an attach point is passed over, and the search continues with
                // the next entry.
                if (ItemClassifier.HasHolsterVisual(item))
                {
                    return item;
                }
            }

            return null;
        }

        private static bool OccupiesLane(ItemDrop.ItemData item, bool rightHand, HolsterLane lane)
        {
            return item != null && ItemClassifier.ResolveLane(item, rightHand) == lane;
        }

        private static void PruneMissing(Inventory inventory)
        {
            for (int i = 1; i < LaneCount; i++)
            {
                List<ItemDrop.ItemData> history = History[i];
                for (int j = history.Count - 1; j >= 0; j--)
                {
                    ItemDrop.ItemData item = history[j];
                    // Null entries and items the inventory no longer contains are dropped.
                    if (item == null || !inventory.ContainsItem(item))
                    {
                        history.RemoveAt(j);
                    }
                }
            }
        }

        internal static void ClearHistoryPreserveCurrentHands(Player player)
        {
            if (player == null)
            {
                return;
            }

            // Hands are read before clearing and noted again after, so only currently held items
            // survive; hidden items lose their history.
            ItemDrop.ItemData left = GetLeft(player);
            ItemDrop.ItemData right = GetRight(player);

            for (int i = 1; i < LaneCount; i++)
            {
                History[i].Clear();
            }

            NoteUsed(player, left);
            NoteUsed(player, right);
            WeaponVisuals.RefreshLocal();
        }

        internal static void ClearHiddenHandItems(Player player)
        {
            if (player == null)
            {
                return;
            }

            ItemDrop.ItemData left = GetHiddenLeft(player);
            ItemDrop.ItemData right = GetHiddenRight(player);
            if (left != null)
            {
                player.UnequipItem(left, false);
            }

            // When both hidden slots refer to the same item, it is unequipped only once.
            if (right != null && right != left)
            {
                player.UnequipItem(right, false);
            }
        }

        internal static bool HasHandItems(Humanoid humanoid)
        {
            return humanoid != null && (GetLeft(humanoid) != null || GetRight(humanoid) != null);
        }

        internal static bool HasHiddenHandItems(Humanoid humanoid)
        {
            return humanoid != null && (GetHiddenLeft(humanoid) != null || GetHiddenRight(humanoid) != null);
        }

        internal static void PlayClearFeedback(Player player)
        {
            if (player == null || TriggerEquipEffectMethod == null)
            {
                return;
            }

            try
            {
                // Invoked with a single null argument; a failure is logged by type name and the
                // clear still completes.
                TriggerEquipEffectMethod.Invoke(player, new object[] { null });
            }
            catch (Exception exception)
            {
                Plugin.LogWarning("Clear feedback failed: " + exception.GetType().Name);
            }
        }

        internal static ItemDrop.ItemData GetLeft(Humanoid humanoid)
        {
            // A field value that is not an ItemData yields null through the as cast.
            return humanoid == null ? null : LeftItemField.GetValue(humanoid) as ItemDrop.ItemData;
        }

        internal static ItemDrop.ItemData GetRight(Humanoid humanoid)
        {
            return humanoid == null ? null : RightItemField.GetValue(humanoid) as ItemDrop.ItemData;
        }

        internal static ItemDrop.ItemData GetHiddenLeft(Humanoid humanoid)
        {
            return humanoid == null ? null : HiddenLeftItemField.GetValue(humanoid) as ItemDrop.ItemData;
        }

        internal static ItemDrop.ItemData GetHiddenRight(Humanoid humanoid)
        {
            return humanoid == null ? null : HiddenRightItemField.GetValue(humanoid) as ItemDrop.ItemData;
        }
    }
}
