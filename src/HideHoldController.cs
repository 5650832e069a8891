/*
 * Turns a long press of the hide button into a clear of the holster history. A press is recorded
 * before the player's Update runs, along with whether the hands held items. After Update, a
 * keyboard press compares hand state to learn whether that same press holstered or unholstered
 * items. Once the button has been held 0.6 seconds, a gamepad hold first performs the hide or show
 * itself. Fire then clears history except held items, unequips items the press holstered, plays
 * feedback and refreshes visuals, and releasing the button resets all tracked state.
 */
using UnityEngine;
using HarmonyLib;
using System.Reflection;

namespace WiresWeaponMaster
{
    internal static class HideHoldController
    {
        /// <summary>
        /// Measured in real time since startup, so it does not depend on time scale; e.g. a press
        /// at 10.0 s fires on the first frame at or after 10.6 s.
        /// </summary>
        private const float HoldSeconds = 0.6f;
        private static readonly MethodInfo ShowHandItemsMethod = AccessTools.Method(typeof(Humanoid), "ShowHandItems", new System.Type[] { typeof(bool), typeof(bool) });

        /// <summary>
        /// State for one press at a time: a new press overwrites all of it, and ResetTracking
        /// zeroes it.
        /// </summary>
        private static bool _tracking;
        private static bool _fired;
        private static bool _gamepadHold;
        private static float _downTime;
        private static bool _hadHandsBeforePress;
        private static bool _pressHolsteredItems;
        private static bool _pressUnholsteredItems;

        internal static void BeforePlayerUpdate(Player player)
        {
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            // No press is tracked while the inventory, a menu, the console, text input, the store,
            // the map or the radial is open.
            if (InventoryGui.IsVisible() || Menu.IsVisible() || Console.IsVisible() || TextInput.IsVisible() ||
                StoreGui.IsVisible() || Minimap.IsOpen() || Hud.InRadial())
            {
                return;
            }

            bool keyDown = ZInput.GetButtonDown("Hide");
            bool gamepadDown = ZInput.IsGamepadActive() && ZInput.GetButtonDown("JoyHide") && !ZInput.GetButton("JoyAltKeys") && !player.InPlaceMode();
            if (!keyDown && !gamepadDown)
            {
                return;
            }

            _tracking = true;
            _fired = false;
            // When both inputs report a press in the same frame, keyboard wins and the hold is
            // timed on the Hide button.
            _gamepadHold = gamepadDown && !keyDown;
            _downTime = Time.realtimeSinceStartup;
            _hadHandsBeforePress = WeaponMasterController.HasHandItems(player);
            _pressHolsteredItems = false;
            _pressUnholsteredItems = false;
        }

        internal static void AfterPlayerUpdate(Player player)
        {
            if (player == null || player != Player.m_localPlayer || !_tracking)
            {
                return;
            }

            // Runs only on the press frame, after the original Update, so hand state already
            // reflects whatever that press did.
            if (!_gamepadHold && ZInput.GetButtonDown("Hide"))
            {
                CaptureVanillaToggleResult(player);
            }

            string name = _gamepadHold ? "JoyHide" : "Hide";
            // _fired limits each press to one clear, however long the button stays held.
            if (!_fired && ZInput.GetButton(name) && Time.realtimeSinceStartup - _downTime >= HoldSeconds)
            {
                if (_gamepadHold)
                {
                    PerformGamepadHoldToggle(player);
                }

                Fire(player);
            }

            // Ends tracking on release, or when the button is neither held nor just pressed, such
            // as when the release frame was not seen.
            if (ZInput.GetButtonUp(name) || (!ZInput.GetButton(name) && !ZInput.GetButtonDown(name)))
            {
                ResetTracking();
            }
        }

        private static void CaptureVanillaToggleResult(Player player)
        {
            bool hasHands = WeaponMasterController.HasHandItems(player);
            bool hiddenHands = WeaponMasterController.HasHiddenHandItems(player);
            // Holstered means the hands went from occupied to empty with hidden items present;
            // unholstered means they went from empty to occupied; with no change both stay false.
            _pressHolsteredItems = _hadHandsBeforePress && !hasHands && hiddenHands;
            _pressUnholsteredItems = !_hadHandsBeforePress && hasHands;
        }

        private static void PerformGamepadHoldToggle(Player player)
        {
            // Chooses hide or show from the hand state at press time, not the current one.
            if (_hadHandsBeforePress)
            {
                if (!player.InAttack() && !player.InDodge())
                {
                    player.HideHandItems(false, true);
                }
            }
            else
            {
                if (!player.IsSwimming() || player.IsOnGround())
                {
                    if (!player.InDodge() && ShowHandItemsMethod != null)
                    {
                        ShowHandItemsMethod.Invoke(player, new object[] { false, true });
                    }
                }
            }

            // Recaptures the result so Fire sees what this toggle did.
            CaptureVanillaToggleResult(player);
        }

        private static void Fire(Player player)
        {
            _fired = true;
            WeaponMasterController.ClearHistoryPreserveCurrentHands(player);
            // Hidden items are unequipped only when the press holstered them, so a hold that drew
            // weapons leaves them in hand.
            if (_pressHolsteredItems && !_pressUnholsteredItems)
            {
                WeaponMasterController.ClearHiddenHandItems(player);
            }

            WeaponMasterController.PlayClearFeedback(player);
            WeaponVisuals.RefreshLocal();
        }

        internal static void ResetTracking()
        {
            _tracking = false;
            _fired = false;
            _gamepadHold = false;
            _downTime = 0f;
            _hadHandsBeforePress = false;
            _pressHolsteredItems = false;
            _pressUnholsteredItems = false;
        }
    }
}
