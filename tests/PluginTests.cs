/*
 * Drives the plug-in through the example's Host, which loads it when constructed, then sends text
 * commands with Run and checks what the local and remote views show on the back. Test
 * parallelization is off for the assembly because Harmony patches and Console output are
 * process-wide state that every Host shares.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using WiresWeaponMaster.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WiresWeaponMaster.Tests
{
    /// <summary>
    /// Jobs 1, 2 and 7: the plug-in loaded by the example's host, used through its commands.
    /// </summary>
    public sealed class PluginTests
    {
        [Fact]
        public void LoadAppliesEveryPatchAndLogs()
        {
            // Console output is redirected to capture the load message, and the finally block puts
            // the original writer back so later tests still write to the real console.
            TextWriter original = System.Console.Out;
            StringWriter output = new StringWriter();
            System.Console.SetOut(output);
            try
            {
                using (Host host = new Host())
                {
                    Assert.Contains(Plugin.Name + " " + Plugin.Version + " loaded.", output.ToString());
                    // Only methods whose patch info lists the plug-in's Guid among its owners are
                    // counted, so patches from other owners don't change the expected nine.
                    Assert.Equal(9, Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.Guid)));
                }
            }
            finally
            {
                System.Console.SetOut(original);
            }
        }

        [Fact]
        public void EquipShowsTheLastItemOfALaneOnTheBack()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                // With one item equipped the back is still empty; equipping a second item moves
                // the first one onto the back.
                Assert.Equal("-", Host.Back(host.LocalView));
                host.Run("equip Axe");
                Assert.Equal("Sword (right, variant 0, quality 1)", Host.Back(host.LocalView));

                // A new ItemData built from the Shield's drop prefab is refused, and neither the
                // back nor the right-hand slot changes.
                Assert.False(host.Player.EquipItem(new ItemDrop.ItemData { m_dropPrefab = host.Items["Shield"].m_dropPrefab }, true));
                Assert.Equal("Sword (right, variant 0, quality 1)", Host.Back(host.LocalView));
                Assert.Same(host.Items["Axe"], host.Slot("m_rightItem"));
            }
        }

        [Fact]
        public void ItemWithoutAttachChildNeverGoesOnTheBack()
        {
            using (Host host = new Host())
            {
                host.Run("equip Club");
                host.Run("equip Axe");
                Assert.Equal("-", Host.Back(host.LocalView));
            }
        }

        [Fact]
        public void UnloadClearsTheBackAndStopsNoting()
        {
            using (Host host = new Host())
            {
                host.Run("equip Sword");
                host.Run("equip Axe");
                host.Run("quit");
                Assert.Equal("-", Host.Back(host.LocalView));
                Assert.Equal("-", Host.Back(host.RemoteView));
                // After quit, both views show an empty back and the melee lane's synced hash reads
                // zero.
                Assert.Equal(0, MultiplayerSync.Read(host.RemoteView, HolsterLane.Melee).Hash);

                // Equipping again after unloading must leave the back empty and the synced hash at
                // zero.
                host.Run("equip Sword");
                host.Run("equip Axe");
                Assert.Equal("-", Host.Back(host.LocalView));
                Assert.Equal(0, MultiplayerSync.Read(host.RemoteView, HolsterLane.Melee).Hash);
            }
        }
    }
}
