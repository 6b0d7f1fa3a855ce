namespace Ixdavel.Acad;

// Cable marks the self-test NZ_SELFTEST_KL2 (Commands.SelfTestLineCopy.cs) finds its two fixture
// lines by. They are hidden texts the test calls by name: like the catalogues in
// TextCatalogs.CommandTexts.cs and TextCatalogs.RestMarkers.cs, no text stands in for them and each
// reads as the empty string.

/// <summary>Marks of the self-test's fixture cable lines.</summary>
public static class ExcelGkmMatcher
{
    /// <summary>The cable mark of the fixture's first line (the one ending at the board).</summary>
    public static string TestL1Lk1 => string.Empty;

    /// <summary>The cable mark of the fixture's second line from the same substation.</summary>
    public static string TestL1Lg3 => string.Empty;
}
