using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public partial class Commands {
    private static void RunUpdateAll(Database localDb, ProjectSettings projectSettings,
        ICollection<string> keys, List<Ui.UpdateReport> reports, List<string> skipped) {
        using Transaction tr = localDb.TransactionManager.StartTransaction();
        Dictionary<string, (Point3d Origin, List<ObjectId> Frames)> spots = ScanPlacedTables(localDb, tr);
        List<((string, string, DocTable), string, string)> parts = AttachPlacements(
            Documents.CalcParts(NetCalc.CalculateAll(localDb, tr, projectSettings), projectSettings, false), spots);
        PlaceTables(localDb, tr, projectSettings, parts, spots, new List<((string, string, DocTable), string, string)>(),
            Point3d.Origin, keys, reports, skipped);
        // If anything above throws, the transaction is disposed without a commit and nothing is
        // changed.
        tr.Commit();
    }

    private static string DescribeIdList(List<string> moved) {
        if (moved.Count == 0) return StringTable.GetString30();
        // Only the first entry is shown. One over 70 characters is cut to 67 plus a marker, so a
        // 100-character entry shows 67.
        string first = moved[0].Length > 70 ? moved[0][..67] + StringTable.mt() : moved[0];
        return $"{StringTable.GetString10696()}{moved.Count}{StringTable.GetString10697()}{first}{StringTable.GK()}";
    }

}
