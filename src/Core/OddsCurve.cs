using System;
using System.Globalization;

namespace ForgeOdds.Core
{
    /// <summary>
    /// Шанс успеха заточки в кузнице (0–100 %) в зависимости от уровня предмета после улучшения.
    /// Кривая: BasePercent до FlatUpToLevel включительно, дальше −DropPerLevelPercent за каждый уровень,
    /// но не ниже MinPercent (полка).
    /// </summary>
    public sealed class OddsCurve
    {
        /// <summary>Шанс (в процентах), действующий до уровня включительно.</summary>
        public float BasePercent { get; }
        /// <summary>Уровень, до которого включительно BasePercent не снижается.</summary>
        public int FlatUpToLevel { get; }
        /// <summary>На сколько процентных пунктов снижается шанс за каждый уровень выше FlatUpToLevel.</summary>
        public float DropPerLevelPercent { get; }
        /// <summary>Нижний предел шанса в процентах.</summary>
        public float MinPercent { get; }

        public OddsCurve(float basePercent, int flatUpToLevel, float dropPerLevelPercent, float minPercent)
        {
            BasePercent = Clamp(basePercent, 0f, 100f);
            FlatUpToLevel = Math.Max(0, flatUpToLevel);
            DropPerLevelPercent = Clamp(dropPerLevelPercent, 0f, 100f);
            // The floor is clamped to BasePercent, so the curve never rises; with base 30 and min
            // 50, min becomes 30.
            MinPercent = Clamp(minPercent, 0f, BasePercent);
        }

        /// <summary>Шанс успеха (0–100) для предмета, получившего уровень <paramref name="targetLevel"/>.</summary>
        public float ChancePercent(int targetLevel)
        {
            // Levels up to FlatUpToLevel give zero drop. With the defaults, level 12 gives over 2,
            // 90 − 20 = 70, and level 19 gives 0 but is floored at 20.
            int over = Math.Max(0, targetLevel - FlatUpToLevel);
            return Math.Max(MinPercent, BasePercent - DropPerLevelPercent * over);
        }

        /// <summary>То же, что ChancePercent, но в долях 0–1.</summary>
        public float Chance(int targetLevel) => ChancePercent(targetLevel) / 100f;

        public static string FormatPercent(float percent)
        {
            // Rounds to one decimal first so float noise like 69.99999 prints as 70 % rather than
            // 70,0 %.
            float rounded = (float)Math.Round(percent, 1);
            string number = rounded == Math.Round(rounded)
                ? ((int)Math.Round(rounded)).ToString(CultureInfo.InvariantCulture)
                : rounded.ToString("0.0", CultureInfo.InvariantCulture).Replace('.', ',');
            return number + " %";
        }

        private static float Clamp(float value, float min, float max)
            => float.IsNaN(value) ? min : value < min ? min : value > max ? max : value;
    }
}
