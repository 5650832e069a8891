/*
 * Harmony hooks that tie the holster logic to game events. Starting the local player resets and
 * seeds history, and destroying it clears published data, hold tracking and spawned visuals.
 * Player Update is bracketed by the hold controller's before and after steps. Successful equips,
 * hand hide and show, and changes to the local inventory refresh the local holsters. Every
 * VisEquipment visual update redraws from network data, and disabling a VisEquipment releases its
 * spawned objects.
 */
using HarmonyLib;

namespace WiresWeaponMaster
{
    internal static class Patches
    {
        [HarmonyPatch(typeof(Player), "Start")]
        private static class PlayerStartPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance)
            {
                // Only the local player's start resets history; remote players spawning leave it
                // untouched.
                if (__instance != Player.m_localPlayer)
                {
                    return;
                }

                // Reset runs first so seeding starts from empty lane lists.
                WeaponMasterController.Reset();
                WeaponMasterController.SeedCurrentState(__instance);
            }
        }

        [HarmonyPatch(typeof(Player), "OnDestroy")]
        private static class PlayerDestroyPatch
        {
            [HarmonyPrefix]
            private static void Prefix(Player __instance)
            {
                if (__instance != Player.m_localPlayer)
                {
                    return;
                }

                // As a prefix this runs before the original OnDestroy, so the player's net view
                // can still be reached to publish empty lanes.
                MultiplayerSync.ClearLocal();
                HideHoldController.ResetTracking();
                WeaponVisuals.Cleanup();
            }
        }

        [HarmonyPatch(typeof(Player), "Update")]
        private static class PlayerUpdatePatch
        {
            [HarmonyPrefix]
            private static void Prefix(Player __instance)
            {
                // Prefix and postfix bracket the same Update call, letting the hold controller
                // compare hand state from before and after the original method runs.
                HideHoldController.BeforePlayerUpdate(__instance);
            }

            [HarmonyPostfix]
            private static void Postfix(Player __instance)
            {
                HideHoldController.AfterPlayerUpdate(__instance);
            }
        }

        [HarmonyPatch(typeof(Humanoid), "EquipItem", new System.Type[] { typeof(ItemDrop.ItemData), typeof(bool) })]
        private static class EquipItemPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
            {
                // __result is the original method's return value; failed equips and other
                // humanoids are ignored.
                if (!__result || __instance != Player.m_localPlayer)
                {
                    return;
                }

                // Moves the equipped item to the front of its lane history before visuals are
                // rebuilt.
                WeaponMasterController.NoteUsed(__instance, item);
                WeaponVisuals.RefreshLocal();
            }
        }

        [HarmonyPatch(typeof(Humanoid), "HideHandItems", new System.Type[] { typeof(bool), typeof(bool) })]
        private static class HideHandItemsPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Humanoid __instance)
            {
                if (__instance == Player.m_localPlayer)
                {
                    WeaponVisuals.RefreshLocal();
                }
            }
        }

        [HarmonyPatch(typeof(Humanoid), "ShowHandItems", new System.Type[] { typeof(bool), typeof(bool) })]
        private static class ShowHandItemsPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Humanoid __instance)
            {
                if (__instance == Player.m_localPlayer)
                {
                    WeaponVisuals.RefreshLocal();
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "Changed", new System.Type[] { typeof(bool), typeof(bool) })]
        private static class InventoryChangedPatch
        {
            [HarmonyPostfix]
            private static void Postfix(Inventory __instance)
            {
                Player player = Player.m_localPlayer;
                // The patch applies to every inventory instance, so only the local player's own
                // inventory triggers a refresh.
                if (player != null && player.GetInventory() == __instance)
                {
                    WeaponVisuals.RefreshLocal();
                }
            }
        }

        [HarmonyPatch(typeof(VisEquipment), "UpdateEquipmentVisuals")]
        private static class VisEquipmentUpdatePatch
        {
            [HarmonyPostfix]
            private static void Postfix(VisEquipment __instance)
            {
                // Runs for every VisEquipment; SyncNetwork itself skips non-players and armor
                // stands.
                WeaponVisuals.SyncNetwork(__instance);
            }
        }

        [HarmonyPatch(typeof(VisEquipment), "OnDisable")]
        private static class VisEquipmentDisablePatch
        {
            [HarmonyPrefix]
            private static void Prefix(VisEquipment __instance)
            {
                // Destroys the spawned holster objects and drops this VisEquipment's state entry
                // as it is disabled.
                WeaponVisuals.Unregister(__instance);
            }
        }
    }
}
