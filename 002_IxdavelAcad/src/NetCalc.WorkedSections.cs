using System.Collections.Generic;
using System.Linq;
using App.Text;

namespace Ixdavel.Acad;

public static partial class NetCalc {
  /// <summary>
  /// The sections of the calculation tables the last calculation worked on: the heading of each
  /// line it calculated (as Documents.CalcParts names a line's section) and the per-source table
  /// of each substation it summed.
  /// </summary>
  public static HashSet<string> Works =>
    new(LastAll.Values.SelectMany(v => v).Select(x => StringTable.Rr() + x.LineName)
      .Concat(Substations.Select(sub => StringTable.CjB() + sub.Name)));
}
