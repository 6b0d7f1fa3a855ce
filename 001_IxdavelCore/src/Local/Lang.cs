namespace Ixdavel.Core.Local;

/// <summary>
/// Texts of the extra-works and span commands by key. Like the hidden string tables
/// (App.Text.StringTable, Ixdavel.Core.Text.CoreStringTable) and the other key catalogues
/// (Msg.Get, LS.Get), their texts are hidden and no text stands in for them:
/// every key reads as the empty string.
/// </summary>
public static class Lang
{
    public static string Get(string key) => string.Empty;
}
