/*
 * Tests SheetStamps and StampFields on frames whose title-block values are tag-to-value maps. Role
 * maps a signer caption to a role, and Order sorts frames and numbers them. Values computes the
 * tags to write into one frame, and Read votes project data out of many frames. Merge combines the
 * project card with that vote, and ToDict and FromDict carry the result as a dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Obvovio.Core.Sheets;
using Xunit;

namespace Ixdavel.Tests;

public class SheetStampTests
{
    /// <summary>
    /// Builds a 420 × 297 frame at (x, y) with a title, a sheet number (empty when none), a tab
    /// order and any extra tag values.
    /// </summary>
    static SheetFrame Frame(string title, string number = null, int tab = 0, double x = 0, double y = 0,
        params (string Tag, string Value)[] more)
    {
        var f = new SheetFrame(x, y, x + 420, y + 297) { TabOrder = tab };
        f.Values[StampTags.SheetTitle] = title;
        f.Values[StampTags.Sheet] = number ?? "";
        foreach (var (t, v) in more) f.Values[t] = v;
        return f;
    }

    [Theory]
    [InlineData("ГИП", StampRole.ChiefEngineer)]
    [InlineData("Разраб.", StampRole.Designer)]
    [InlineData("Пров.", StampRole.Checker)]
    [InlineData("Н. контр.", StampRole.NormController)]
    [InlineData("Нормоконтр.", StampRole.NormController)]
    [InlineData("Утв.", StampRole.Approver)]
    [InlineData("Изм.", StampRole.None)]
    [InlineData("", StampRole.None)]
    public void Role_ReadsTheCaptionsLettersOnly(string caption, StampRole role) =>
        Assert.Equal(role, SheetStamps.Role(caption));

    [Fact]
    public void Order_GeneralDataFirstThenNumbersThenTabsThenTopToBottom()
    {
        var frames = new[]
        {
            Frame("План", "3"), Frame("Общие данные"), Frame("Схема", tab: 2),
            Frame("Разрез", tab: 1, y: 0), Frame("Узлы", "1"), Frame("Разрез 2", tab: 1, y: 500),
        };
        // The general-data sheet comes first, then numbered sheets by number (1, then 3), then the
        // rest by tab. Within tab 1 the frame at y 500 comes before the one at y 0. The sheets are
        // then numbered 1 to 6.
        var order = SheetStamps.Order(frames);
        Assert.Equal(new[] { "Общие данные", "Узлы", "План", "Разрез 2", "Разрез", "Схема" }, order.Select(e => e.Title));
        Assert.Equal(Enumerable.Range(1, 6), order.Select(e => e.Number));
    }

    [Fact]
    public void Values_WriteOnlyTheFramesTagsAndSignedRows()
    {
        var s = StampTags.Signer;
        var f = Frame("old", "9", more: new[]
        {
            (StampTags.Sheets, "5"), ("1", "Разраб."), ("1" + s + "1", ""), (StampTags.Date + "1", ""),
            ("2", "Пров."), ("2" + s + "2", "Петров"), (StampTags.Date + "2", "01.24"),
            ("3", "Изм."), ("3" + s + "3", "keep"),
        });
        // The designer has spaces to trim, and the checker is empty.
        var data = new StampData { Designer = " Иванов ", Checker = "", Date = "02.25", Object = "Объект" };

        // As sheet 1 of 12 the frame gets the total and a trimmed title. Row 1, captioned Разраб.,
        // takes the designer and the data's date.
        var first = SheetStamps.Values(f, 1, 12, " План ", data);
        Assert.Equal("План", first[StampTags.SheetTitle]);
        Assert.Equal("12", first[StampTags.Sheets]);
        Assert.Equal("Иванов", first["1" + s + "1"]);
        Assert.Equal("02.25", first[StampTags.Date + "1"]);
        // A cleared signer clears its date; a row without a role and a tag the frame lacks stay out.
        Assert.Equal("", first["2" + s + "2"]);
        Assert.Equal("", first[StampTags.Date + "2"]);
        Assert.False(first.ContainsKey("3" + s + "3"));
        Assert.False(first.ContainsKey(StampTags.Object));
        // Sheet 2 gets an empty total.
        Assert.Equal("", SheetStamps.Values(f, 2, 12, "x", data)[StampTags.Sheets]);
    }

    [Fact]
    public void Read_VotesEachFieldOverTheFrames()
    {
        var s = StampTags.Signer;
        SheetFrame F(string obj, string designer) => Frame("t", more: new[]
            { (StampTags.Object, obj), ("1", "Разраб."), ("1" + s + "1", designer), (StampTags.Date + "1", "03.25") });
        // After trimming, A has two votes against one for B, and the designer with two votes beats
        // the one with one.
        var read = SheetStamps.Read(new[] { F("A", "Иванов"), F(" A", ""), F("B", "Сидоров"), F("", "Иванов") });
        Assert.Equal("A", read.Object);
        Assert.Equal("Иванов", read.Designer);
        Assert.Equal("03.25", read.Date);
        // No frame has a checker row, so Checker is empty.
        Assert.Equal("", read.Checker);
    }

    [Fact]
    public void Merge_CardWinsBlankFieldsTakeTheStamps()
    {
        var card = new StampData { Object = "Card", Designer = "", Stage = "П" };
        var stamps = new StampData { Object = "Stamp", Designer = "Петров", Stage = "П" };
        // Object differs and the card wins, which is counted in differs. The card's empty Designer
        // takes the stamps' value, which is counted in taken. Stage agrees and is in neither list.
        var m = StampFields.Merge(card, stamps, out var taken, out var differs);
        Assert.Equal(("Card", "Петров", "П"), (m.Object, m.Designer, m.Stage));
        Assert.Single(taken);
        Assert.Single(differs);
        // The merged fields survive a round trip through ToDict and FromDict.
        var back = StampFields.FromDict(StampFields.ToDict(m));
        Assert.Equal(("Card", "Петров"), (back.Object, back.Designer));
    }
}
