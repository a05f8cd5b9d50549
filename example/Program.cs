// Does the host's part: loads the plug-in as BepInEx does, then upgrades items at the forge as the
// game does, one for each level given.
using System;
using System.Reflection;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <item levels...>");
    return 1;
}

var plugin = new ForgeOdds.Plugin();
typeof(ForgeOdds.Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

Player.m_localPlayer = new Player { m_currentStation = new CraftingStation { m_upgrader = true } };
var idol = new ItemDrop();
idol.m_itemData.m_shared.m_name = "Idol";
idol.m_itemData.m_shared.m_upgradeChance = 0.65f;
idol.m_itemData.m_shared.m_breakChance = 0.25f;
var recipe = new Recipe
{
    m_name = "Sword upgrade",
    m_resources = new[] { new Piece.Requirement { m_resItem = idol, m_upgraderResource = true } },
};
var gui = new InventoryGui();

foreach (string level in args)
{
    var item = new ItemDrop.ItemData { m_quality = int.Parse(level) };
    item.m_shared.m_name = "Sword";
    gui.SelectRecipe(recipe, item);
    Console.WriteLine(gui.m_recipeDecription.text);
    gui.PressCraft();
    Console.WriteLine($"Idol's chance after the craft: {idol.m_itemData.m_shared.m_upgradeChance}");
    Console.WriteLine();
}
return 0;
