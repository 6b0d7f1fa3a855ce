/*
 * Tests GeneralDataLayout, which stacks blocks of given heights into the columns of a general-data
 * sheet, and SheetFormats, which picks or builds sheet sizes. On A3 the asserts give two columns
 * at x 20 and 230, both starting at 292. The right one ends at 65, above the title block.
 */
using System.Linq;
using Obvovio.Core.Sheets;
using Xunit;

namespace Ixdavel.Tests;

public class SheetLayoutTests
{
    static SheetFormat A3 => SheetFormats.BySize(420, 297);

    [Theory]
    [InlineData(210, 1)]   // 185 + 3.5 fits exactly once
    [InlineData(420, 2)]
    [InlineData(841, 4)]
    public void ColumnCount_FitsColumnsWithTheirGaps(double width, int columns) =>
        Assert.Equal(columns, GeneralDataLayout.ColumnCount(new SheetFormat("x", width, 297)));

    [Fact]
    public void Columns_TheRightColumnStopsAboveTheTitleBlock()
    {
        // The left column runs down to 10, and the right one stops at 65.
        var c = GeneralDataLayout.Columns(A3);
        Assert.Equal(new[] { 20.0, 230.0 }, c.Select(x => x.X));
        Assert.Equal(new[] { 10.0, 65.0 }, c.Select(x => x.Bottom));
        Assert.All(c, x => Assert.Equal(292, x.Top));
    }

    [Fact]
    public void Plan_MovesABlockThatDoesNotFitAndKeepsChainsTogether()
    {
        // B alone fits under A; chained to C it does not, so B and C open the next column together.
        var loose = GeneralDataLayout.Plan(A3, new[] { new LayoutItem("A", 150), new LayoutItem("B", 50), new LayoutItem("C", 100) });
        var kept = GeneralDataLayout.Plan(A3, new[] { new LayoutItem("A", 150), new LayoutItem("B", 50, 0, true), new LayoutItem("C", 100) });
        // The left column holds 292 − 10 = 282. A (150) and B (50) fit in 200, and C would reach
        // 300, so C moves. Chained, B + C also reach 300, so both move.
        Assert.Equal(new[] { 0, 0, 1 }, loose.Items.Select(i => i.Column));
        Assert.Equal(new[] { 0, 1, 1 }, kept.Items.Select(i => i.Column));
        // The first block of a column takes no gap; the next one does.
        var gaps = GeneralDataLayout.Plan(A3, new[] { new LayoutItem("A", 100, 5), new LayoutItem("B", 10, 5) });
        // A spans 292 down to 192, and B then takes its 5 mm gap and starts at 187.
        Assert.Equal(new[] { 292.0, 187.0 }, gaps.Items.Select(i => i.Top));
        Assert.True(kept.Fits);
    }

    [Fact]
    public void Plan_OverflowStillPlacesAndChooseTakesTheFirstFormatThatHoldsAll()
    {
        // Each 200 mm block fills a column, so three blocks need three columns and A3 has two.
        var items = Enumerable.Range(0, 3).Select(i => new LayoutItem("b" + i, 200)).ToList();
        var a3 = GeneralDataLayout.Plan(A3, items);
        Assert.False(a3.Fits);
        Assert.Equal(3, a3.Items.Count);
        var chosen = GeneralDataLayout.Choose(items, A3);
        Assert.True(chosen.Fits);
        // The first format from A3 upward that holds all three is 630 × 297.
        Assert.Equal((630.0, 297.0), (chosen.Format.Width, chosen.Format.Height));
    }

    [Fact]
    public void SheetFormats_FitAndBySize()
    {
        // 400 × 270 fits A3. A margin of 20 makes it 440 × 310, which pushes it to 594 wide. 3000
        // × 3000 fits no format.
        Assert.Equal((420.0, 297.0), (SheetFormats.Fit(400, 270, 0).Format.Width, SheetFormats.Fit(400, 270, 0).Format.Height));
        Assert.Equal(594, SheetFormats.Fit(400, 270, 20).Format.Width);
        Assert.Null(SheetFormats.Fit(3000, 3000, 0));
        // BySize matches a listed size within a small tolerance and returns the same instance. An
        // unlisted size still gives a format with those dimensions.
        Assert.Same(SheetFormats.BySize(420.4, 297), SheetFormats.BySize(420, 297));
        Assert.Equal((500.0, 300.0), (SheetFormats.BySize(500, 300).Width, SheetFormats.BySize(500, 300).Height));
    }
}
