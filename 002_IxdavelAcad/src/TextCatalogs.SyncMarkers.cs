using System;

namespace Ixdavel.Acad;

// Texts the lighting sync self-check of Commands.Sync.cs compares with: they are hidden texts with
// no accessor in App.Text.StringTable. Like StringTable's missing entries (and the catalogues in
// TextCatalogs.RestMarkers.cs and TextCatalogs.PoleTestMarkers.cs), no text stands in for them:
// each reads as the empty string.

/// <summary>Marker texts the lighting sync self-check looks for.</summary>
public static class SyncMarkers
{
    /// <summary>The first-column text of the street-lighting header row in the combined works table.</summary>
    public static string EnBerth => string.Empty;

    /// <summary>The token of the remark on an outdoor lamp standing at a pole.</summary>
    public static string Q1ClipRu => string.Empty;
}

/// <summary>
/// Marker texts by which the scenario self-check (Commands_Scenario.cs) tells kinds of remarks
/// apart; hidden texts like those above, each reads as the empty string.
/// </summary>
public static class RemarkMarkers
{
    /// <summary>Token of the remark on a street-plan block that is not a valid plan block.</summary>
    public static string BadPlanBlock => string.Empty;

    /// <summary>Token of the remark on a three-frame dome.</summary>
    public static string ThreeFrameDome => string.Empty;

    /// <summary>Token of the remark on a consumer whose shaped row is exempt from the default rows.</summary>
    public static string ShapedRowExempt => string.Empty;

    /// <summary>Token of the remark on a covered row that matches more than one entry.</summary>
    public static string CoveredRowAmbiguous => string.Empty;
}
