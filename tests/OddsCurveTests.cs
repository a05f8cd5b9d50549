/*
 * Pins down OddsCurve by example: a base percent held up to a level, then lowered by a fixed step
 * per level down to a floor, with out-of-range arguments clamped and percents printed with a
 * comma.
 */
using System.Linq;
using ForgeOdds.Core;
using Xunit;

public class OddsCurveTests
{
    [Fact]
    public void ChanceIsFlatThenDropsPerLevelDownToTheFloor()
    {
        var curve = new OddsCurve(90f, 10, 10f, 20f);
        // Level 12 is two past level 10, so 90 − 2·10 = 70; level 19 gives 0, which is raised to
        // the floor of 20.
        Assert.Equal(new[] { 90f, 70f, 20f }, new[] { 10, 12, 19 }.Select(curve.ChancePercent));
        Assert.Equal(0.7f, curve.Chance(12), 4);
    }

    [Fact]
    public void FloorIsCutToTheBaseAndValuesAreClamped()
    {
        Assert.Equal(30f, new OddsCurve(30f, 10, 10f, 50f).ChancePercent(20));
        var clamped = new OddsCurve(150f, -3, 200f, -5f);
        Assert.Equal(100f, clamped.ChancePercent(0));
        Assert.Equal(0f, clamped.ChancePercent(1));
        Assert.Equal(0f, new OddsCurve(float.NaN, 0, 0f, 0f).ChancePercent(0));
    }

    [Theory]
    [InlineData(70f, "70 %")]
    [InlineData(12.5f, "12,5 %")]
    [InlineData(69.99999f, "70 %")]
    public void FormatPercentPrintsWholeNumbersOrOneDecimalWithAComma(float percent, string expected)
        => Assert.Equal(expected, OddsCurve.FormatPercent(percent));
}
