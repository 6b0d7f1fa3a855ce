/*
 * Checks three helpers: ErrorLog.Run records a thrown exception in the error journal without
 * throwing, UpdateCheck.IsNewer compares versions by their numeric parts, and App.Qty formats
 * quantities by unit.
 */
using System;
using System.IO;
using Ixdavel.Acad;
using Obvovio.Core.Support;
using Xunit;

namespace Ixdavel.Tests.Plugin;

/// <summary>
/// The collection stops these tests from running in parallel with the other console tests.
/// </summary>
[Collection(nameof(ConsoleCollection))]
public class ServicesTests
{
    [Fact]
    public void ErrorLogRun_ReportsFailingCommandToJournal_InsteadOfThrowing()
    {
        // A Guid makes the message unique, so a match in the journal can only come from this run.
        var mark = "boom-" + Guid.NewGuid();
        ErrorLog.Run("TEST", () => throw new InvalidOperationException(mark));

        Assert.Contains(mark, File.ReadAllText(ErrorJournal.LogPath));
    }

    [Theory]
    [InlineData("1.10.0", "1.9.3", true)]    // numeric parts, not text order
    [InlineData("2.0", "2.0", false)]
    [InlineData("1.2", "1.3", false)]
    [InlineData("next", "1.0", false)]       // an unreadable offer is never newer
    [InlineData("1.0.1", "", true)]          // an unreadable own version takes any offer
    public void UpdateCheck_OffersOnlyNewerVersions(string offered, string current, bool newer)
        => Assert.Equal(newer, UpdateCheck.IsNewer(offered, current));

    /// <summary>
    /// Pieces ("шт.", "компл") round up to whole numbers; other units keep two decimals, so 2.256 m
    /// is printed as "2,26".
    /// </summary>
    [Theory]
    [InlineData(2.2, "шт.", "3")]            // pieces round up to whole ones
    [InlineData(4.0, "компл", "4")]
    [InlineData(2.256, "м", "2,26")]
    [InlineData(3.0, "м", "3")]
    public void Qty_WholePiecesAndTwoDecimalsOtherwise(double qty, string unit, string text)
        => Assert.Equal(text, Ixdavel.Acad.App.Qty(qty, unit));
}
