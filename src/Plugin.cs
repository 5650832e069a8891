/*
 * Plugin entry point: Awake stores a static instance for logging and applies all Harmony patches
 * in the assembly under the plugin id. OnDestroy clears published holster data and spawned visuals
 * before removing those patches.
 */
using BepInEx;
using HarmonyLib;

namespace WiresWeaponMaster
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInProcess("valheim.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "wire.valheim.weaponmaster";
        public const string Name = "Wire's Weapon Master";
        public const string Version = "0.2.0";
        internal static Plugin Instance;

        private Harmony _harmony;

        private void Awake()
        {
            Instance = this;
            _harmony = new Harmony(Guid);
            _harmony.PatchAll();
            Logger.LogInfo(Name + " " + Version + " loaded.");
        }

        internal static void LogInfo(string message)
        {
            // Before Awake or after OnDestroy, Instance is null and messages are dropped.
            if (Instance != null)
            {
                Instance.Logger.LogInfo(message);
            }
        }

        internal static void LogWarning(string message)
        {
            if (Instance != null)
            {
                Instance.Logger.LogWarning(message);
            }
        }

        private void OnDestroy()
        {
            MultiplayerSync.ClearLocal();
            WeaponVisuals.Cleanup();
            if (_harmony != null)
            {
                // Unpatching by id removes only patches registered under this plugin's id.
                _harmony.UnpatchAll(Guid);
            }

            Instance = null;
        }
    }
}
