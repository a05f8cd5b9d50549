// Stand-in for the game, not the game itself: a plain forge with the fields and the two
// InventoryGui methods that the mod patches, and two methods that do what a player does there.
using System;
using System.Runtime.CompilerServices;
using TMPro;

public class CraftingStation
{
    public bool m_upgrader;
}

public class Player
{
    public static Player m_localPlayer;

    /// <summary>The station the player stands at, or null.</summary>
    public CraftingStation m_currentStation;

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
}

public class ItemDrop
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public int m_quality = 1;
        public SharedData m_shared = new SharedData();

        /// <summary>Shared by every copy of an item.</summary>
        public class SharedData
        {
            public string m_name = "";
            public float m_upgradeChance;
            public float m_breakChance;
        }
    }
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public bool m_upgraderResource;
    }
}

public class Recipe
{
    public string m_name = "";
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class InventoryGui
{
    public struct RecipeSelection
    {
        public RecipeSelection(Recipe recipe, ItemDrop.ItemData itemData)
        {
            Recipe = recipe;
            ItemData = itemData;
        }

        public Recipe Recipe { get; }
        public ItemDrop.ItemData ItemData { get; }
    }

    private static readonly Random s_random = new Random();

    public TextMeshProUGUI m_recipeDecription = new TextMeshProUGUI();
    private RecipeSelection m_selectedRecipe;
    private Recipe m_craftRecipe;
    private ItemDrop.ItemData m_craftUpgradeItem;

    /// <summary>The player picks a recipe and the item to upgrade with it; the panel refreshes.</summary>
    public void SelectRecipe(Recipe recipe, ItemDrop.ItemData item)
    {
        m_selectedRecipe = new RecipeSelection(recipe, item);
        UpdateRecipe(Player.m_localPlayer, 0f);
    }

    /// <summary>The player presses craft on the selected recipe.</summary>
    public void PressCraft()
    {
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        DoCrafting(Player.m_localPlayer);
    }

    /// <summary>Sets the description anew from the selected recipe, as every frame does.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateRecipe(Player player, float dt)
    {
        ItemDrop.ItemData item = m_selectedRecipe.ItemData;
        m_recipeDecription.text = m_selectedRecipe.Recipe?.m_name + (item == null ? "" : $": {item.m_quality} → {item.m_quality + 1}");
    }

    /// <summary>
    /// Upgrades the item: rolls against the upgrader resource's chance; on failure the item breaks
    /// (by the break chance) or loses a level.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoCrafting(Player player)
    {
        ItemDrop.ItemData item = m_craftUpgradeItem;
        ItemDrop.ItemData.SharedData resource =
            Array.Find(m_craftRecipe.m_resources, r => r.m_upgraderResource)?.m_resItem.m_itemData.m_shared;
        if (resource == null || s_random.NextDouble() < resource.m_upgradeChance)
            Console.WriteLine($"Upgrade succeeded: {item.m_shared.m_name} is now level {++item.m_quality}");
        else if (s_random.NextDouble() < resource.m_breakChance)
            Console.WriteLine($"Upgrade failed: {item.m_shared.m_name} broke");
        else
            Console.WriteLine($"Upgrade failed: {item.m_shared.m_name} dropped to level {--item.m_quality}");
    }
}
