using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public partial class Commands
{
    // The substation's number: the part of its name after the last hyphen ("ТП-1" gives "1").
    private static string TpNumber(TpRecord tp) => tp.Name.Split('-').Last().Trim();

    // The design (permitted) power of a works item's board, kW; null when the board has none.
    private static double? WorkDesignKw(Database db, AcadTools.CableBalancer.WorkItem work)
    {
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        var kw = DistributionBoard.Read(tr, work.VruId)?.TuKw;
        tr.Commit();
        return kw;
    }
}
