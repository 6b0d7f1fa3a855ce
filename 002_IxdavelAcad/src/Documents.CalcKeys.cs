using System;
using App.Text;

namespace Ixdavel.Acad;

public static partial class Documents
{
    /// <summary>
    /// Whether a placed-table key (Commands.ScanPlacedTables) belongs to a calculation table. Placed
    /// calculation tables are keyed heading + separator + section (Commands.JoinKeys); objects
    /// without a key share the empty key, and stored labels carry the label prefixes
    /// (ContextMenus.IsStoredLabel), so neither counts.
    /// </summary>
    public static bool IsCalc(string key) =>
        !string.IsNullOrEmpty(key)
        && key.Contains(StringTable.GetString150(), StringComparison.Ordinal)
        && !key.StartsWith(StringTable.sw(), StringComparison.Ordinal)
        && !key.StartsWith(StringTable.sX(), StringComparison.Ordinal);
}
