using System.Linq;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

public partial class Commands
{
    // A pen of a scheme: a wire that is neither the sheet's frame or border nor a bus or power line.
    private static bool IsOtherWire(OneLineWire w) => w.Style is not ("frame" or "border" or "bus" or "power");

    // A capacitor (reactive power) feeder: it carries current but no active power.
    private static bool IsCapacitorFeeder(OneLineFeeder f) => f.Kw is double kw && kw == 0 && f.CurrentA is > 0;

    // The value of the table row whose first cell is the key (its second cell); empty when the
    // drawing has no table or the table no such row.
    private static string LookupRowText(string key, ref OneLineTableHolder holder) =>
        holder.Table?.Rows.FirstOrDefault(r => r.Length > 1 && r[0] == key)?[1] ?? "";
}
