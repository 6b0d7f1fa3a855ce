using System;

namespace Ixdavel.Acad;

// Texts the lighting sync self-check of Commands.Sync.cs compares with, which the first commit holds
// only as calls by name: they are hidden texts with no accessor in App.Text.StringTable. Like
// StringTable's missing entries (and the catalogues in TextCatalogs.W7.cs and TextCatalogs.W10.cs),
// no text stands in for them: each reads as the empty string.

/// <summary>Marker texts the lighting sync self-check looks for.</summary>
public static class SyncMarkers
{
    /// <summary>The first-column text of the street-lighting header row in the combined works table.</summary>
    public static string EnBerth => string.Empty;

    /// <summary>The token of the remark on an outdoor lamp standing at a pole.</summary>
    public static string Q1ClipRu => string.Empty;
}
