using System;

namespace Ixdavel.Acad;

// Texts the checks of the self-test commands (Commands.SelfTestPlacement.cs,
// Commands.VliSelfTestSpanLabels.cs, Commands.VliSelfTestSoilAndClearance.cs,
// Commands.VliSelfTestServiceBranch.cs and Commands.VliSelfTestConnections.cs, through their
// DelegateCache members) and the trench numbering window (Commands.KlTkNumbering.cs) compare with:
// they are hidden texts with no accessor in App.Text.StringTable. Like StringTable's missing entries
// (and the catalogues in TextCatalogs.CommandTexts.cs and TextCatalogs.MarkerTexts.cs), no text
// stands in for them: each reads as the empty string.

/// <summary>Marker and token texts the checks of the self-test commands look for.</summary>
public static class RestMarkers
{
    /// <summary>The note the span label draw leaves when both sides of the route are blocked.</summary>
    public static string SpanBlockedNote => string.Empty;

    /// <summary>The name of the first cable-works row in the combined works table.</summary>
    public static string CableWorksFirstRow => string.Empty;

    /// <summary>The name of the trench works row whose amount depends on the soil group.</summary>
    public static string TrenchWorkRow => string.Empty;

    /// <summary>The hint of the trench numbering window before the numbers that would be left as gaps.</summary>
    public static string FreedNumbersPrefix => string.Empty;

    /// <summary>The information remark the protocol gives for a board added north of a pole line.</summary>
    public static string NorthBoardRemark => string.Empty;

    /// <summary>The token of a remark that a board is fed from the wrong side of the line.</summary>
    public static string WrongSideToken => string.Empty;

    /// <summary>The remark about boards on both sides of a line at one pole.</summary>
    public static string BothSidesRemark => string.Empty;

    /// <summary>The sync warning that a support's mark was set by hand.</summary>
    public static string ManualMarkWarning => string.Empty;

    /// <summary>The token of the sync warning that pole numbers are out of date.</summary>
    public static string StaleNumbersToken => string.Empty;

    /// <summary>The start of the line name a route joined onto another line is calculated under.</summary>
    public static string JoinedLinePrefix => string.Empty;

    /// <summary>The route warning about the pole a cable was cut at.</summary>
    public static string CutPoleWarning => string.Empty;

    /// <summary>The tag of the sync warning about a crossing.</summary>
    public static string CrossingWarningTag => string.Empty;

    /// <summary>The start of the name of a line's protection check.</summary>
    public static string ProtectionCheckPrefix => string.Empty;

    /// <summary>The tag a crossing pole's mark carries in the specification.</summary>
    public static string CrossingMarkTag => string.Empty;

    /// <summary>The name of the scheme node that carries the street lamps.</summary>
    public static string LampNodeName => string.Empty;

    /// <summary>The pattern of a scheme text that shows a lamp load.</summary>
    public static string LampTextPattern => string.Empty;

    /// <summary>The end of a scheme node name of a service connection.</summary>
    public static string ServiceNodeSuffix => string.Empty;

    /// <summary>The title of a scheme's load table.</summary>
    public static string LoadTableTitle => string.Empty;



}
