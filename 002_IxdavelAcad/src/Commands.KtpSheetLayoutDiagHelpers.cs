using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        // A panel's mark on the one-line scheme: the transformer's symbol or the outgoing line's
        // cable designation, one per transformer and per feeder.
        private static bool IsPanelMark(OneLineElement e) => e.Role == "transformer" || e.Role == "cable";

        // Cable lines that start at a substation (feed point) of the drawing.
        private static int CountMatchingLines(Transaction tr, Database db)
        {
            var tps = FeedChecks.All(db, tr).Select(t => t.Id).ToHashSet();
            return CableLayout.AllLines(db, tr).Count(l => tps.Contains(l.StartId));
        }
    }
}
