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
    private static List<string> CollectTableLines(Database localDb, List<Table> tables, DocTable doc) {
        if (doc == null || doc.Composite != null || tables.Count == 0) return new List<string>();
        using Table fresh = Tables.FromDoc(localDb, doc);
        // Up to 1000 lines are kept for the diff. A single-document update keeps only 40.
        List<Ui.UpdateLine> lines = TableDiffReporter.BuildUpdateReport(StringTable.GetString30(), StringTable.GetString30(),
            TableDiffReporter.BuildTableRows(tables), TableDiffReporter.BuildTableRows(new List<Table> { fresh }), 1000).Lines;
        return lines.Where(DelegateCache.Instance.HasUpdatePrefix).Select(DelegateCache.Instance.StripUpdatePrefix).ToList();
    }

    private static string DescribeIdList(List<string> moved) {
        if (moved.Count == 0) return StringTable.GetString30();
        // Only the first entry is shown. One over 70 characters is cut to 67 plus a marker, so a
        // 100-character entry shows 67.
        string first = moved[0].Length > 70 ? moved[0][..67] + StringTable.mt() : moved[0];
        return $"{StringTable.GetString10696()}{moved.Count}{StringTable.GetString10697()}{first}{StringTable.GK()}";
    }

    /// <summary>
    /// Composite or multi-part documents never match here, so they always count as stale. Rows are
    /// compared as sets, so reordered or duplicated rows do not count as a change.
    /// </summary>
    private static bool SignaturesMatch(Database localDb, List<Table> tables, DocTable doc) {
        if (doc.Composite != null || doc.Parts().Count > 1) return false;
        using Table fresh = Tables.FromDoc(localDb, doc);
        HashSet<string> fromWord = new HashSet<string>(TableDiffReporter.BuildTableRows(tables).Select(JoinParts));
        HashSet<string> fromModel = new HashSet<string>(TableDiffReporter.BuildTableRows(new List<Table> { fresh }).Select(JoinParts));
        return fromWord.SetEquals(fromModel);
    }

}
