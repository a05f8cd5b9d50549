namespace ForgeOdds.Patches
{
    /// <summary>
    /// Общие проверки для патча на шанс и патча на показ шанса: открыта ли кузница-улучшитель
    /// и какой ресурс улучшения требует рецепт.
    /// </summary>
    internal static class ForgeStation
    {
        /// <summary>
        /// Стоит ли локальный игрок сейчас у крафт-станции с флагом m_upgrader.
        /// </summary>
        public static bool IsActive()
        {
            // There is no local player in menus or on a dedicated server, so this returns false
            // there.
            CraftingStation station = Player.m_localPlayer != null
                ? Player.m_localPlayer.GetCurrentCraftingStation()
                : null;
            return station != null && station.m_upgrader;
        }

        /// <summary>
        /// Общий для всех копий share data первого ресурса улучшения в рецепте или null, если такого нет.
        /// </summary>
        public static ItemDrop.ItemData.SharedData UpgraderResource(Recipe recipe)
        {
            if (recipe == null || recipe.m_resources == null)
                return null;

            // Only the first requirement flagged m_upgraderResource counts; later flagged ones are
            // ignored.
            foreach (Piece.Requirement requirement in recipe.m_resources)
            {
                if (requirement != null && requirement.m_upgraderResource && requirement.m_resItem != null)
                    return requirement.m_resItem.m_itemData?.m_shared;
            }
            return null;
        }
    }
}
