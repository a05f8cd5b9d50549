/*
 * Binds the admin-only config entries for the odds curve and the master switch, and keeps in Curve
 * an immutable OddsCurve built from them. Bind must run before Enabled, Curve or Describe are
 * read, because those use the entries and the curve it creates; Plugin.Awake calls it before
 * patching. When a curve entry changes, its SettingChanged handler builds a new OddsCurve and logs
 * the summary. Toggling Enabled only logs, because Enabled reads its entry on every call.
 */
using BepInEx.Configuration;
using ForgeOdds.Core;
using Jotunn.Configs;

namespace ForgeOdds
{
    /// <summary>
    /// Конфиг: параметры кривой шанса и главный выключатель.
    /// IsAdminOnly пускает менять их только админу.
    /// </summary>
    internal static class PluginConfig
    {
        private static ConfigEntry<bool> _enabled;
        private static ConfigEntry<float> _basePercent;
        private static ConfigEntry<int> _flatUpToLevel;
        private static ConfigEntry<float> _dropPerLevelPercent;
        private static ConfigEntry<float> _minPercent;

        /// <summary>
        /// Replaced as a whole on each change instead of being mutated, so each reader sees one set
        /// of values.
        /// </summary>
        public static OddsCurve Curve { get; private set; }

        public static bool Enabled => _enabled.Value;

        public static void Bind(ConfigFile cfg)
        {
            _enabled = cfg.Bind("Odds (server)", "Enabled", true,
                Description("Шанс улучшения в Кузнице потенциала по кривой ниже. false — ванильный шанс идола (65 %)."));
            _basePercent = cfg.Bind("Odds (server)", "BaseChancePercent", 90f,
                Description("Шанс успеха до уровня FlatUpToLevel включительно (уровень — качество предмета после улучшения), %.",
                    new AcceptableValueRange<float>(0f, 100f)));
            _flatUpToLevel = cfg.Bind("Odds (server)", "FlatUpToLevel", 10,
                Description("До какого уровня (включительно) действует BaseChancePercent.",
                    new AcceptableValueRange<int>(0, 1000)));
            _dropPerLevelPercent = cfg.Bind("Odds (server)", "DropPerLevelPercent", 10f,
                Description("На сколько процентных пунктов шанс падает за каждый уровень выше FlatUpToLevel.",
                    new AcceptableValueRange<float>(0f, 100f)));
            _minPercent = cfg.Bind("Odds (server)", "MinChancePercent", 20f,
                Description("Нижний предел шанса, %. Не выше BaseChancePercent.",
                    new AcceptableValueRange<float>(0f, 100f)));

            // Builds the first curve without logging, before any handlers are attached.
            Rebuild();

            _basePercent.SettingChanged += (_, _) => Rebuild(log: true);
            _flatUpToLevel.SettingChanged += (_, _) => Rebuild(log: true);
            _dropPerLevelPercent.SettingChanged += (_, _) => Rebuild(log: true);
            _minPercent.SettingChanged += (_, _) => Rebuild(log: true);
            _enabled.SettingChanged += (_, _) => Plugin.Log?.LogInfo($"Forge Odds: {Describe()}");
        }

        public static string Describe()
        {
            if (!_enabled.Value)
                return "выключено, ванильный шанс";
            // The values come from the clamped curve and not from the raw entries, so a
            // MinChancePercent above BaseChancePercent is shown as the base value;
            // DropPerLevelPercent is printed unformatted.
            return $"до {Curve.FlatUpToLevel} ур. {OddsCurve.FormatPercent(Curve.BasePercent)}, " +
                   $"дальше −{Curve.DropPerLevelPercent} за уровень, " +
                   $"не ниже {OddsCurve.FormatPercent(Curve.MinPercent)}";
        }

        private static void Rebuild(bool log = false)
        {
            // OddsCurve clamps the values again. For example, base 30 and min 50 give MinPercent
            // 30, so the floor never rises above the base.
            Curve = new OddsCurve(_basePercent.Value, _flatUpToLevel.Value,
                _dropPerLevelPercent.Value, _minPercent.Value);
            if (log)
                Plugin.Log?.LogInfo($"Forge Odds: {Describe()}");
        }

        /// <summary>
        /// Every entry is marked IsAdminOnly; range stays null for Enabled, which has no bounds.
        /// </summary>
        private static ConfigDescription Description(string text, AcceptableValueBase range = null)
            => new(text, range, new ConfigurationManagerAttributes { IsAdminOnly = true });
    }
}
