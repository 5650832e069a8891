/*
 * Each fact builds its own Host and drives it with the commands a console user would type. It then
 * checks the back objects of the local and remote views, the hand and hidden slots, or the
 * equip-effect count. Most facts first equip Sword and then Axe, so the Sword has just left the
 * right hand. The menu flag that one fact sets is put back in a finally block.
 */
using UnityEngine;
using WiresWeaponMaster.Example;
using Xunit;

namespace WiresWeaponMaster.Tests
{
    /// <summary>
    /// Jobs 3 to 6 and the rules they rest on, through the example's host.
    /// </summary>
    public sealed class GameTests
    {
        /// <summary>
        /// The name AttachBackItem gives a copy: prefab name, hand, variant and quality.
        /// </summary>
        private const string SwordOnBack = "Sword (right, variant 0, quality 1)";

        [Fact]
        public void AnotherClientSeesThePublishedLanes()
        {
            using (Host host = new Host())
            {
                // The expected remote name carries variant 1 and quality 3, so these must reach
                // the other client through the shared ZDO.
                host.Items["Sword"].m_variant = 1;
                host.Items["Sword"].m_quality = 3;
                host.Run("equip Sword");
                host.Run("equip Axe");
                Assert.Equal("Sword (right, variant 1, quality 3)", Host.Back(host.RemoteView));
            }
        }

        [Fact]
        public void ArmorStandsAndItemsTheGameShowsGetNoLane()
        {
            using (Host host = new Host())
            {
                GameObject standObject = new GameObject("Armor stand");
                // Shares the player's ZDO without owning it and is flagged as an armor stand, and
                // it is expected to get no back object.
                standObject.AddComponent<ZNetView>().SetZDO(host.Player.gameObject.GetComponent<ZNetView>().GetZDO(), false);
                VisEquipment stand = standObject.AddComponent<VisEquipment>();
                stand.m_isPlayer = true;
                stand.m_isArmorStand = true;
                host.Run("equip Sword");
                host.Run("equip Axe");
                standObject.SendMessage("Update");
                Assert.Equal("-", Host.Back(stand));

                // Writes the game's own right back-item key with the Sword's hash; the remote view
                // is expected to ignore it.
                host.Player.gameObject.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_rightBackItem, "Sword".GetStableHashCode(), false);
                host.Frame();
                Assert.Equal("-", Host.Back(host.RemoteView));
            }
        }

        [Fact]
        public void HoldingHideClearsHistoryAndPutsAwayWhatThePressHid()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                // A long press is expected to empty the hands, the hidden slots and both backs,
                // with one equip effect.
                host.Run("hold");
                Assert.Equal("hands: left -, right -\nhidden: left -, right -\nlocal back: -\nremote back: -", host.Describe());
                Assert.Equal(1, host.Player.m_equipEffectCount);
                host.Run("equip Axe");
                Assert.Equal("-", Host.Back(host.LocalView));
            }
        }

        [Fact]
        public void TapOnlyTogglesAndKeepsHistory()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                // The first tap moves Axe to the hidden right slot. The second takes it out, and
                // only then does the Sword show, with no equip effect.
                host.Run("hide");
                Assert.Same(host.Items["Axe"], host.Slot("m_hiddenRightItem"));
                Assert.Equal("-", Host.Back(host.LocalView));
                host.Run("hide");
                Assert.Equal(SwordOnBack, Host.Back(host.LocalView));
                Assert.Equal(0, host.Player.m_equipEffectCount);
            }
        }

        [Fact]
        public void HoldThatShowsHiddenItemsKeepsThemInHandAndHistory()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                host.Run("hide");
                // Holding while items are hidden brings the Axe back to hand. Equipping Sword
                // afterwards is expected to put the Axe on the back.
                host.Run("hold");
                Assert.Same(host.Items["Axe"], host.Slot("m_rightItem"));
                Assert.Equal("-", Host.Back(host.LocalView));
                host.Run("equip Sword");
                Assert.Equal("Axe (right, variant 0, quality 1)", Host.Back(host.LocalView));
            }
        }

        [Fact]
        public void GamepadHoldHidesAndClears()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                // Presses JoyHide with the gamepad flag set, and the same result as a keyboard
                // hold is expected.
                host.Run("hold pad");
                Assert.Equal("hands: left -, right -\nhidden: left -, right -\nlocal back: -\nremote back: -", host.Describe());
            }
        }

        [Fact]
        public void NothingIsTrackedWhileAMenuIsOpen()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                Menu.s_visible = true;
                try
                {
                    // The stub player's hide toggle ignores menus, so Axe still ends hidden, but
                    // no equip effect is expected.
                    host.Run("hold");
                }
                finally
                {
                    Menu.s_visible = false;
                }

                Assert.Same(host.Items["Axe"], host.Slot("m_hiddenRightItem"));
                Assert.Equal(0, host.Player.m_equipEffectCount);
            }
        }

        [Fact]
        public void DroppingAnItemTakesItOffTheBack()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                host.Run("drop Sword");
                Assert.Equal("-", Host.Back(host.LocalView));
                Assert.Equal("-", Host.Back(host.RemoteView));
            }
        }

        [Fact]
        public void StartResetsHistoryAndSeedsItFromHandsAndHiddenItems()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                // The new player keeps Axe in hand with an empty back, and a later Sword equip is
                // expected to show the Axe.
                host.Run("respawn");
                Assert.Equal("-", Host.Back(host.LocalView));
                host.Run("equip Sword");
                Assert.Equal("Axe (right, variant 0, quality 1)", Host.Back(host.LocalView));

                host.Run("hide");
                // Sends Start to the running player without respawning.
                host.Player.gameObject.SendMessage("Start");
                host.Run("hide");
                host.Run("equip Axe");
                Assert.Equal(SwordOnBack, Host.Back(host.LocalView));
            }
        }

        [Fact]
        public void DestroyingThePlayerOrAViewRemovesItsBackObjects()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                // OnDisable alone clears the remote view's back objects but not the local view's.
                host.RemoteView.gameObject.SendMessage("OnDisable");
                Assert.Equal("-", Host.Back(host.RemoteView));
                Assert.Equal(SwordOnBack, Host.Back(host.LocalView));

                host.Frame();
                Object.Destroy(host.Player.gameObject);
                Assert.Equal("-", Host.Back(host.RemoteView));
                // A later Update must not rebuild the remote back after the owner is gone.
                host.RemoteView.gameObject.SendMessage("Update");
                Assert.Equal("-", Host.Back(host.RemoteView));
            }
        }

        [Fact]
        public void AnItemIsListedOnceAtTheFrontOfItsLane()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                host.Run("equip Sword");
                host.Run("equip Club");
                Assert.Equal(SwordOnBack, Host.Back(host.LocalView));

                // Called directly before Torch is equipped, and the Torch is then expected on the
                // back after Sword.
                WeaponMasterController.NoteUsed(host.Player, host.Items["Torch"]);
                host.Run("equip Torch");
                host.Run("equip Sword");
                Assert.Equal("Torch (right, variant 0, quality 1)", Host.Back(host.LocalView));
            }
        }

        [Fact]
        public void LaneRules()
        {
            using (Host host = new Host())
            {
                // For a torch the second argument picks the lane: Melee when true, Tool when
                // false.
                Assert.Equal(HolsterLane.Melee, ItemClassifier.ResolveLane(host.Items["Torch"], true));
                Assert.Equal(HolsterLane.Tool, ItemClassifier.ResolveLane(host.Items["Torch"], false));
                Assert.Equal(HolsterLane.Atgeir, ItemClassifier.ResolveLane(host.Items["Atgeir"], true));
                host.Run("equip Atgeir");
                host.Run("equip Torch");
                host.Run("equip Sword");
                // Atgeir and Torch sit in different lanes, so both are expected at once.
                Assert.Equal("Atgeir (left, variant 0, quality 1), Torch (right, variant 0, quality 1)", Host.Back(host.LocalView));
            }
        }

        [Fact]
        public void PackedMetaRoundTripsAndAZeroHashIsAnEmptyLane()
        {
            HolsterSelection selection = HolsterSelection.FromPacked(7, new HolsterSelection(7, 1, 3).PackedMeta);
            Assert.Equal(1, selection.Variant);
            Assert.Equal(3, selection.Quality);
            // A zero hash reads as an empty lane, so quality is 0 despite a nonzero packed value.
            Assert.Equal(0, HolsterSelection.FromPacked(0, 0x30001).Quality);
        }
    }
}
