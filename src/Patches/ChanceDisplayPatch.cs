/*
 * Appends the success chance and the failure outcome to the recipe description each time
 * InventoryGui.UpdateRecipe runs at an upgrader station. Prepare builds two delegates that read
 * the Recipe and ItemData properties of the value-type field m_selectedRecipe. Harmony skips the
 * patch when Prepare returns false, so Postfix can call both delegates without null checks.
 * Postfix takes its numbers from PluginConfig.Curve for m_quality + 1, the same level
 * UpgraderRollPatch uses.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using TMPro;
using ForgeOdds.Core;

namespace ForgeOdds.Patches
{
    /// <summary>
    /// Дописывает шанс успеха в описание выбранного в кузнице рецепта, чтобы игрок до улучшения
    /// видел, с какой вероятностью оно пройдёт.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
    internal static class ChanceDisplayPatch
    {
        /// <summary>
        /// Set only in Prepare and called only from Postfix.
        /// </summary>
        private static Func<InventoryGui, Recipe> _selectedRecipe;
        private static Func<InventoryGui, ItemDrop.ItemData> _selectedItem;

        /// <summary>
        /// Строит геттеры для приватного поля m_selectedRecipe. Без них патч показа не ставится.
        /// </summary>
        private static bool Prepare()
        {
            try
            {
                _selectedRecipe = Getter<Recipe>("Recipe");
                _selectedItem = Getter<ItemDrop.ItemData>("ItemData");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Forge Odds: шанс в окне кузницы не показывается: " + e.Message);
                return false;
            }

            // Getter returns null instead of throwing when the field, property or return type does
            // not match, so both results are checked here.
            if (_selectedRecipe != null && _selectedItem != null)
                return true;

            Plugin.Log.LogWarning("Forge Odds: InventoryGui.m_selectedRecipe не найден, шанс в окне кузницы не показывается.");
            return false;
        }

        private static void Postfix(InventoryGui __instance)
        {
            if (!PluginConfig.Enabled || __instance.m_recipeDecription == null || !ForgeStation.IsActive())
                return;

            ItemDrop.ItemData item = _selectedItem(__instance);
            ItemDrop.ItemData.SharedData resource = item != null
                ? ForgeStation.UpgraderResource(_selectedRecipe(__instance))
                : null;
            if (resource == null)
                return;

            // For example, an item at quality 11 becomes level 12; with base 90, flat 10 and drop
            // 10 the chance is 90 − 10·2 = 70, shown as "70 %".
            float chance = PluginConfig.Curve.ChancePercent(item.m_quality + 1);
            // A break chance of 1 or more means a failure always breaks the item, so this wording
            // leaves out "may".
            string outcome = resource.m_breakChance >= 1f ? "предмет ломается" : "предмет может сломаться или потерять уровень";
            __instance.m_recipeDecription.text +=
                "\n\n<color=orange>Шанс успеха: " + OddsCurve.FormatPercent(chance) + ". При неудаче " + outcome + ".</color>";
        }

        private static Func<InventoryGui, T> Getter<T>(string property)
        {
            FieldInfo field = AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
            // The IL below passes the field's address from Ldflda as the getter's this, which
            // requires a value-type field.
            if (field == null || !field.FieldType.IsValueType)
                return null;

            MethodInfo getter = field.FieldType.GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetGetMethod(true);
            if (getter == null || getter.ReturnType != typeof(T))
                return null;

            // Owner type InventoryGui and skipVisibility true let the emitted method read the
            // non-public field and call a non-public getter.
            var method = new DynamicMethod("ForgeOdds_SelectedRecipe_" + property, typeof(T), new[] { typeof(InventoryGui) }, typeof(InventoryGui), true);
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, field);
            il.Emit(OpCodes.Call, getter);
            il.Emit(OpCodes.Ret);
            return (Func<InventoryGui, T>)method.CreateDelegate(typeof(Func<InventoryGui, T>));
        }
    }
}
