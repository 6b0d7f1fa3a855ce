using System.Collections.Generic;
using System.Linq;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Lengths of the pieces of one laying kind (EditLineSettings, Commands.KlLineSettings.cs), listed
    /// in order.</summary>
    internal static string JoinRanges(IEnumerable<double> lengths) =>
        string.Join(StringTable.ListSeparator(), lengths.Select(m => App.Num(m)));
}
