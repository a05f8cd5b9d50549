using HarmonyLib;
using ForgeOdds.Core;

namespace ForgeOdds.Patches
{
    /// <summary>
    /// Подставляет посчитанный шанс успеха в share data ресурса-улучшителя на время ванильного
    /// InventoryGui.DoCrafting. Share data общий у префаба, поэтому после крафта значение
    /// возвращается обратно.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    internal static class UpgraderRollPatch
    {
        /// <summary>
        /// Carries the shared data and its original chance from Prefix to Finalizer through
        /// Harmony's __state.
        /// </summary>
        internal sealed class Saved
        {
            public ItemDrop.ItemData.SharedData Shared;
            public float Chance;
        }

        private static void Prefix(Recipe ___m_craftRecipe, ItemDrop.ItemData ___m_craftUpgradeItem, out Saved __state)
        {
            // Null state tells Finalizer nothing was changed and nothing must be restored.
            __state = null;
            if (!PluginConfig.Enabled || ___m_craftUpgradeItem == null || !ForgeStation.IsActive())
                return;

            ItemDrop.ItemData.SharedData resource = ForgeStation.UpgraderResource(___m_craftRecipe);
            if (resource == null)
                return;

            // Уровень после улучшения — текущее качество предмета плюс один.
            int targetLevel = ___m_craftUpgradeItem.m_quality + 1;
            // The original value is saved before overwriting, because the shared data is common to
            // every copy of the resource item.
            __state = new Saved { Shared = resource, Chance = resource.m_upgradeChance };
            resource.m_upgradeChance = PluginConfig.Curve.Chance(targetLevel);

            Plugin.Log.LogDebug($"Forge Odds: {___m_craftUpgradeItem.m_shared.m_name} → {targetLevel}, шанс {resource.m_upgradeChance:0.###}");
        }

        /// <summary>
        /// Finalizer выполняется даже если DoCrafting кинул исключение, так что общий для префаба
        /// share data всегда возвращается к прежнему значению.
        /// </summary>
        private static void Finalizer(Saved __state)
        {
            // Restores only when Prefix actually swapped the chance, so vanilla crafts stay
            // untouched.
            if (__state != null)
                __state.Shared.m_upgradeChance = __state.Chance;
        }
    }
}
