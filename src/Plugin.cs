using BepInEx;
using HarmonyLib;
using Jotunn.Utils;

namespace ForgeOdds
{
    /// <summary>
    /// Forge Odds — мод на шанс успеха улучшения в Кузнице потенциала.
    /// Мод перезаписывает шанс в памяти на время улучшения: по умолчанию 90 % до 10-го уровня и дальше
    /// на 10 п.п. меньше за каждый уровень, но не ниже 20 %.
    /// Параметры правятся в конфиге, менять их может только админ.
    /// </summary>
    [BepInPlugin(Guid, "Forge Odds", Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.VersionCheckOnly, VersionStrictness.Minor)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "elralix.ForgeOdds";
        public const string Version = "0.1.0";

        internal static BepInEx.Logging.ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            // Bind must run before PatchAll so PluginConfig.Curve exists before any patched
            // crafting or recipe update reads it.
            PluginConfig.Bind(Config);

            var harmony = new Harmony(Guid);
            // Applies every [HarmonyPatch] class in this assembly, including the roll and display
            // patches, under this plugin's Guid.
            harmony.PatchAll(typeof(Plugin).Assembly);

            // Describe reads the curve built in Bind, so this line must stay after it.
            Log.LogInfo($"Forge Odds {Version} loaded: {PluginConfig.Describe()}");
        }
    }
}
