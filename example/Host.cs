/*
 * Drives the plug-in the way a game would, from typed command lines. The constructor adds each
 * plug-in type it finds as a component of one object, registers the item prefabs and spawns a
 * player holding every item. Run turns a line into changes to the hands or inventory, or into
 * button presses. Each change ends in Frame, which updates the local player and then the remote
 * view. Describe reads Humanoid's protected slots by reflection and lists each view's child
 * objects. Player and RemoteView are replaced on respawn, so callers should read them afresh.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace WiresWeaponMaster.Example
{
    /// <summary>
    /// Does the host's part, as BepInEx and the game would: loads the plug-in, registers the item
    /// prefabs, spawns the local player and another client's view of it, and runs typed commands as
    /// frames.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// Keyed by prefab name without regard to case, so "equip sword" finds Sword; adding a name
        /// twice makes Add throw.
        /// </summary>
        internal readonly Dictionary<string, ItemDrop.ItemData> Items = new Dictionary<string, ItemDrop.ItemData>(StringComparer.OrdinalIgnoreCase);
        internal Player Player;
        internal VisEquipment RemoteView;
        private readonly GameObject _pluginObject = new GameObject("BepInEx_Manager");
        private bool _pluginLoaded;

        internal Host()
        {
            // A type needs both the BaseUnityPlugin base and the BepInPlugin attribute; each match
            // becomes a component whose Awake runs inside AddComponent.
            foreach (Type type in typeof(Plugin).Assembly.GetTypes())
            {
                if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && Attribute.IsDefined(type, typeof(BepInPlugin)))
                {
                    _pluginObject.AddComponent(type);
                    _pluginLoaded = true;
                }
            }

            AddItem("Sword", ItemDrop.ItemData.ItemType.OneHandedWeapon, ItemDrop.ItemData.ItemType.None, true);
            AddItem("Axe", ItemDrop.ItemData.ItemType.OneHandedWeapon, ItemDrop.ItemData.ItemType.None, true);
            AddItem("Shield", ItemDrop.ItemData.ItemType.Shield, ItemDrop.ItemData.ItemType.None, true);
            AddItem("Hammer", ItemDrop.ItemData.ItemType.Tool, ItemDrop.ItemData.ItemType.None, true);
            AddItem("Bow", ItemDrop.ItemData.ItemType.Bow, ItemDrop.ItemData.ItemType.None, true);
            AddItem("Atgeir", ItemDrop.ItemData.ItemType.TwoHandedWeapon, ItemDrop.ItemData.ItemType.Attach_Atgeir, true);
            AddItem("Greatsword", ItemDrop.ItemData.ItemType.TwoHandedWeapon, ItemDrop.ItemData.ItemType.None, true);
            AddItem("Torch", ItemDrop.ItemData.ItemType.Torch, ItemDrop.ItemData.ItemType.None, true);
            AddItem("Club", ItemDrop.ItemData.ItemType.OneHandedWeapon, ItemDrop.ItemData.ItemType.None, false);
            // With no old inventory every registered item goes in, and both hands stay empty
            // because EquipItem returns false on null.
            Spawn(null, null, null);
        }

        internal VisEquipment LocalView
        {
            get { return Player.gameObject.GetComponent<VisEquipment>(); }
        }

        /// <summary>
        /// Runs one command line and returns what it printed: the state, or one line saying what
        /// was not understood.
        /// </summary>
        internal string Run(string line)
        {
            // Splits into at most two parts; a blank line gives command "", which falls to the
            // default case.
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            string argument = words.Length > 1 ? words[1].Trim() : "";
            ItemDrop.ItemData item;
            // The lookup runs for every command, but only equip and drop reject a miss; "hold pad"
            // looks up pad, misses and goes on.
            if (!Items.TryGetValue(argument, out item) && (command == "equip" || command == "drop"))
            {
                return "unknown item: " + argument;
            }

            switch (command)
            {
                case "equip":
                    Player.EquipItem(item, true);
                    Frame();
                    break;
                case "drop":
                    Player.UnequipItem(item, false);
                    Player.GetInventory().RemoveItem(item);
                    Frame();
                    break;
                case "hide":
                    // A tap: with zero seconds Hold's loop never runs, so the press lasts one
                    // frame and the release comes in the next.
                    Hold("Hide", 0f);
                    break;
                case "hold":
                    // An argument of pad uses the gamepad button for 0.7 seconds; the flag is
                    // reset afterwards so later commands use the keyboard.
                    ZInput.s_gamepadActive = argument == "pad";
                    Hold(ZInput.s_gamepadActive ? "JoyHide" : "Hide", 0.7f);
                    ZInput.s_gamepadActive = false;
                    break;
                case "respawn":
                    // Hands are read before the player is destroyed; hidden slots are not carried
                    // over, only the hands and what the inventory still holds.
                    ItemDrop.ItemData left = Slot("m_leftItem");
                    ItemDrop.ItemData right = Slot("m_rightItem");
                    Inventory inventory = Player.GetInventory();
                    DestroyPlayer();
                    Spawn(left, right, inventory);
                    Frame();
                    break;
                case "quit":
                    UnityEngine.Object.Destroy(_pluginObject);
                    _pluginLoaded = false;
                    break;
                default:
                    return "unknown command: " + line.Trim();
            }

            return Describe();
        }

        internal void Frame()
        {
            // The player goes first so its hide toggle has changed the slots before the remote
            // view updates; EndFrame then clears press and release edges so each lasts one frame.
            Player.gameObject.SendMessage("Update");
            RemoteView.gameObject.SendMessage("Update");
            ZInput.EndFrame();
        }

        /// <summary>
        /// Presses the button, runs frames until it has been held that long on the real clock, then
        /// releases it.
        /// </summary>
        internal void Hold(string button, float seconds)
        {
            ZInput.Press(button);
            Frame();
            float start = Time.realtimeSinceStartup;
            // Measured on the real clock with 20 ms sleeps, so 0.7 seconds gives at most about 35
            // more frames, each seeing the button held but not newly pressed.
            while (Time.realtimeSinceStartup - start < seconds)
            {
                Thread.Sleep(20);
                Frame();
            }

            ZInput.Release(button);
            Frame();
        }

        internal ItemDrop.ItemData Slot(string field)
        {
            // A misspelled field name gives null from AccessTools.Field, and the call then throws.
            return (ItemDrop.ItemData)AccessTools.Field(typeof(Humanoid), field).GetValue(Player);
        }

        internal static string Back(VisEquipment view)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < view.transform.childCount; i++)
            {
                names.Add(view.transform.GetChild(i).name);
            }

            return names.Count == 0 ? "-" : string.Join(", ", names);
        }

        internal string Describe()
        {
            return "hands: left " + Name(Slot("m_leftItem")) + ", right " + Name(Slot("m_rightItem")) + "\n" +
                "hidden: left " + Name(Slot("m_hiddenLeftItem")) + ", right " + Name(Slot("m_hiddenRightItem")) + "\n" +
                "local back: " + Back(LocalView) + "\n" +
                "remote back: " + Back(RemoteView);
        }

        public void Dispose()
        {
            DestroyPlayer();
            if (_pluginLoaded)
            {
                UnityEngine.Object.Destroy(_pluginObject);
            }
        }

        private static string Name(ItemDrop.ItemData item)
        {
            return item == null ? "-" : item.m_dropPrefab.name;
        }

        private void AddItem(string name, ItemDrop.ItemData.ItemType type, ItemDrop.ItemData.ItemType attachOverride, bool hasAttach)
        {
            GameObject prefab = new GameObject(name);
            new GameObject(hasAttach ? "attach" : "model").transform.SetParent(prefab.transform);

            // Registered under the stable hash of its name, the same hash the back-item keys
            // carry.
            VisEquipment.RegisterItemPrefab(prefab);
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_dropPrefab = prefab;
            item.m_shared.m_itemType = type;
            item.m_shared.m_attachOverride = attachOverride;
            Items.Add(name, item);
        }

        /// <summary>
        /// Spawns the local player on a new owned ZDO, with the items still in the old inventory (all
        /// at first) and the given hands, then starts it; and another client's view of the same ZDO.
        /// </summary>
        private void Spawn(ItemDrop.ItemData left, ItemDrop.ItemData right, Inventory oldInventory)
        {
            // Both objects share this ZDO, the local one as owner; only the owner's Humanoid
            // writes the back-item keys, and the remote view reads the same values.
            ZDO zdo = new ZDO();
            GameObject playerObject = new GameObject("Player");
            playerObject.AddComponent<ZNetView>().SetZDO(zdo, true);
            // Added before Player so Humanoid's Awake, run inside AddComponent, finds it.
            playerObject.AddComponent<VisEquipment>().m_isPlayer = true;
            Player = playerObject.AddComponent<Player>();
            foreach (ItemDrop.ItemData item in Items.Values)
            {
                // On respawn only items still held come back, so a Sword dropped earlier stays
                // gone.
                if (oldInventory == null || oldInventory.ContainsItem(item))
                {
                    Player.GetInventory().AddItem(item);
                }
            }

            Player.EquipItem(left, false);
            Player.EquipItem(right, false);
            // Set before Start is sent, so Start handlers find it set.
            Player.m_localPlayer = Player;
            playerObject.SendMessage("Start");

            GameObject remoteObject = new GameObject("Player (remote)");
            remoteObject.AddComponent<ZNetView>().SetZDO(zdo, false);
            RemoteView = remoteObject.AddComponent<VisEquipment>();
            RemoteView.m_isPlayer = true;
        }

        private void DestroyPlayer()
        {
            UnityEngine.Object.Destroy(Player.gameObject);
            UnityEngine.Object.Destroy(RemoteView.gameObject);
        }
    }
}
