using System;

namespace Ixdavel.Acad;

// Texts the checks of the sample-pole self-test (Commands.SamplePoleSelfTest.cs, through the
// delegates of Commands.TableUpdateStates.cs) compare table rows with: they are hidden texts with
// no accessor in App.Text.StringTable. Like StringTable's missing entries (and the catalogues in
// TextCatalogs.CommandTexts.cs, TextCatalogs.MarkerTexts.cs and TextCatalogs.RestMarkers.cs), no
// text stands in for them: each reads as the empty string.

/// <summary>Row and note texts the sample-pole self-test looks for in the calculation tables.</summary>
public static class PoleTestMarkers
{
    /// <summary>The start of the head row of a line's block in the substation load table.</summary>
    public static string LineHeadStart => string.Empty;

    /// <summary>The end of the head row of a line's block in the substation load table.</summary>
    public static string LineHeadEnd => string.Empty;

    /// <summary>The marker of a row the pole's consumers are counted in.</summary>
    public static string PoleRowMarker => string.Empty;

    /// <summary>The name (first cell) of the existing-load row of the substation table.</summary>
    public static string ExistingLoadRow => string.Empty;

    /// <summary>The code the bus total row of the substation table starts with.</summary>
    public static string BusRowCode => string.Empty;

    /// <summary>The tag of a row carrying the existing-load remark.</summary>
    public static string ExistingTag => string.Empty;

    /// <summary>The name (first cell) of the section row of the pole's line in the calculation report.</summary>
    public static string SectionTitleRow => string.Empty;

    /// <summary>The start of the calculation report's note on the service line.</summary>
    public static string ServiceNotePrefix => string.Empty;
}

/// <summary>Names the walk-through diagnostic (NZ_WALK_STATE) runs on, beside the lines it walks.</summary>
public static class WalkMarkers
{
    /// <summary>The name of the substation the walk-through diagnostic runs on.</summary>
    public static string KtpName => string.Empty;
}
