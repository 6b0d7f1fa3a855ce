using System;

namespace Ixdavel.Acad;

// Texts CrossingMarks.cs (Msg) and Slack.cs (LS) look up by key ("P.8", "Slack.Make.H-1795", ...)
// from message catalogues whose texts are hidden. Like the hidden string tables
// (App.Text.StringTable) and Ixdavel.Core.Text.StringPool, no text stands in for them: every key
// reads as the empty string.

/// <summary>Texts of the crossing marks and crossing table, by key.</summary>
public static class Msg
{
    public static string Get(string key) => string.Empty;
}

/// <summary>Texts of the slack (jumper) commands, by key; F formats the text with its arguments.</summary>
public static class LS
{
    public static string Get(string key) => string.Empty;

    public static string F(string key, params object[] args) => string.Format(Get(key), args);
}
