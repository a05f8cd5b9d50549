/*
 * Runs the plug-in end to end on the stubbed loader and game. The static constructor writes a
 * config file, creates the plug-in and calls its Awake once. Each test then changes settings
 * through the shared ConfigFile and checks either the forge description or the item's level after
 * crafting. All tests share the plug-in, the config and the local player, so each one first sets
 * every setting it needs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using ForgeOdds;
using HarmonyLib;
using Xunit;

/// <summary>The plug-in is loaded once, as BepInEx does, from a config file written beforehand.</summary>
public class PluginTests
{
    private static readonly ConfigFile Config;
    private static readonly string LoadLog;

    /// <summary>
    /// The file has to exist before new Plugin(), because the BaseUnityPlugin stub builds the
    /// ConfigFile, which reads the file, in its constructor.
    /// </summary>
    static PluginTests()
    {
        Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
        // FlatUpToLevel 5000 lies above its range and shows up as 1000 in the load log; 12.5
        // checks that a decimal is read with the invariant culture.
        File.WriteAllText(Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg"),
            "[Odds (server)]\nFlatUpToLevel = 5000\nMinChancePercent = 12.5\n");
        var plugin = new Plugin();
        Config = plugin.Config;
        // Awake is non-public, so it is invoked by reflection; the stub logger writes to the
        // console, so its output is captured here.
        LoadLog = Capture(() => typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null));
    }

    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var captured = new StringWriter();
        Console.SetOut(captured);
        try { action(); }
        finally { Console.SetOut(console); }
        return captured.ToString();
    }

    /// <summary>
    /// Bind returns the entry the plug-in already bound for this key, so default(T) goes unused,
    /// and T must match the type the plug-in bound it with.
    /// </summary>
    private static ConfigEntry<T> Entry<T>(string key) => Config.Bind("Odds (server)", key, default(T));

    private static void UseCurve(float basePercent, bool enabled = true)
    {
        // A value equal to the current one saves nothing and raises no SettingChanged, so only
        // real changes produce a log line.
        Entry<bool>("Enabled").Value = enabled;
        Entry<float>("BaseChancePercent").Value = basePercent;
        Entry<int>("FlatUpToLevel").Value = 10;
        Entry<float>("DropPerLevelPercent").Value = 10f;
        // The floor is never above the base: UseCurve(0f) sets both to 0, which the roll test
        // relies on to force a failure.
        Entry<float>("MinChancePercent").Value = Math.Min(20f, basePercent);
    }

    /// <summary>The local player at a station with an item of the given level selected for upgrade.</summary>
    private static (InventoryGui Gui, ItemDrop.ItemData Item, ItemDrop.ItemData.SharedData Idol) Forge(
        int level, bool upgrader = true, bool upgraderResource = true, bool selectItem = true, float gameChance = 0.65f, float breakChance = 0f)
    {
        Player.m_localPlayer = new Player { m_currentStation = new CraftingStation { m_upgrader = upgrader } };
        var idol = new ItemDrop();
        idol.m_itemData.m_shared.m_upgradeChance = gameChance;
        idol.m_itemData.m_shared.m_breakChance = breakChance;
        var recipe = new Recipe { m_name = "Upgrade", m_resources = new[] { new Piece.Requirement { m_resItem = idol, m_upgraderResource = upgraderResource } } };
        var item = new ItemDrop.ItemData { m_quality = level };
        var gui = new InventoryGui();
        gui.SelectRecipe(recipe, selectItem ? item : null);
        return (gui, item, idol.m_itemData.m_shared);
    }

    [Fact]
    public void AwakePatchesTheForgeAndLogsTheCurve()
    {
        Assert.Contains("[Info: Forge Odds] Forge Odds 0.1.0 loaded: ", LoadLog);
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.Name).ToList();
        Assert.Contains("UpdateRecipe", patched);
        Assert.Contains("DoCrafting", patched);
    }

    [Fact]
    public void SettingsComeFromTheFileWithinTheirRange()
        => Assert.Contains("loaded: до 1000 ур. 90 %, дальше −10 за уровень, не ниже 12,5 %", LoadLog);

    [Fact]
    public void ChangedSettingRebuildsTheCurveAndAppliesAtOnce()
    {
        UseCurve(90f);
        // Going from 90 to 50 is a real change, so the curve is logged at once; level 3 lies
        // within the flat part and shows 50 %.
        Assert.Contains("Forge Odds: до 10 ур. 50 %", Capture(() => Entry<float>("BaseChancePercent").Value = 50f));
        Assert.Contains("Шанс успеха: 50 %", Forge(3).Gui.m_recipeDecription.text);

        Assert.Contains("Forge Odds: выключено, ванильный шанс", Capture(() => Entry<bool>("Enabled").Value = false));
        Assert.DoesNotContain("Шанс успеха", Forge(3).Gui.m_recipeDecription.text);
    }

    [Fact]
    public void DisplayAppendsTheChanceOfTheNextLevelAndTheFailureOutcome()
    {
        UseCurve(90f);
        // Level 11 upgrades to 12, which is two past the flat level 10, so 90 − 2·10 = 70 %.
        Assert.Equal("Upgrade: 11 → 12\n\n<color=orange>Шанс успеха: 70 %. При неудаче предмет может сломаться или потерять уровень.</color>",
            Forge(11).Gui.m_recipeDecription.text);
        Assert.EndsWith("При неудаче предмет ломается.</color>", Forge(11, breakChance: 1f).Gui.m_recipeDecription.text);
    }

    [Fact]
    public void DisplayAppendsNothingOutsideAnEnabledUpgradeAtAnUpgrader()
    {
        UseCurve(90f);
        Assert.Equal("Upgrade: 11 → 12", Forge(11, upgrader: false).Gui.m_recipeDecription.text);
        Assert.Equal("Upgrade: 11 → 12", Forge(11, upgraderResource: false).Gui.m_recipeDecription.text);
        Assert.Equal("Upgrade", Forge(11, selectItem: false).Gui.m_recipeDecription.text);
        UseCurve(90f, enabled: false);
        Assert.Equal("Upgrade: 11 → 12", Forge(11).Gui.m_recipeDecription.text);
    }

    [Fact]
    public void RollUsesTheCurveAndRestoresTheResourceChance()
    {
        UseCurve(100f);
        var (gui, item, idol) = Forge(5);
        gui.PressCraft();
        Assert.Equal(6, item.m_quality);
        Assert.Equal(0.65f, idol.m_upgradeChance);

        UseCurve(0f);
        (gui, item, idol) = Forge(5);
        gui.PressCraft();
        // With a 0 % chance and no break chance, the failed upgrade drops the item from level 5 to
        // 4; the idol's 0.65 is restored in both cases.
        Assert.Equal(4, item.m_quality);
        Assert.Equal(0.65f, idol.m_upgradeChance);
    }

    [Fact]
    public void RollUsesTheGameChanceWhenDisabledOrAtAnotherStation()
    {
        UseCurve(0f, enabled: false);
        var (gui, item, _) = Forge(15, gameChance: 1f);
        gui.PressCraft();
        Assert.Equal(16, item.m_quality);

        UseCurve(0f);
        (gui, item, _) = Forge(15, upgrader: false, gameChance: 1f);
        gui.PressCraft();
        Assert.Equal(16, item.m_quality);
    }
}
