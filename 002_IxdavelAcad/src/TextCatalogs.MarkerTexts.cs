using System;

namespace Ixdavel.Acad;

// Marker and key texts the checks of the diagnostic and self-test commands compare with, through
// the DelegateCache members of Commands.ClosureStates.cs (called from Commands.EraseWatchTest.cs,
// Commands.SpanLabelSearch.cs, Commands.TrenchCheckRunner.cs, Commands.PolePlacementSelfTest.cs and
// others): they are hidden texts with no accessor in App.Text.StringTable. Like StringTable's
// missing entries (and the catalogues in MessageCatalogs.cs and TextCatalogs.CommandTexts.cs), no
// text stands in for them: each reads as the empty string.

/// <summary>Marker, prefix and key texts the checks of the diagnostic commands look for.</summary>
public static class MarkerTexts
{
    public static string GroundTwinNote => string.Empty;
    public static string LampTwinNote => string.Empty;
    public static string GroundRestoreNote => string.Empty;
    public static string LampRestoreNote => string.Empty;
    public static string RouteHiddenNote => string.Empty;
    public static string RouteStyleNote => string.Empty;
    public static string SpanShortNote => string.Empty;
    public static string SpanLongNote => string.Empty;
    public static string WorksTag => string.Empty;
    public static string SpecKind => string.Empty;
    public static string StackFrame => string.Empty;
    public static string PlacementKeyword => string.Empty;
    public static string VruToken => string.Empty;
    public static string FirstWarnToken => string.Empty;
    public static string SupportKey => string.Empty;
    public static string FlagKey => string.Empty;
    public static string RouteKey => string.Empty;
}

/// <summary>Titles of general commands.</summary>
public static class GenLang
{
    public static string Command => string.Empty;
}
