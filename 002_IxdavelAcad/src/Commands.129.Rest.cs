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
    private static void CollectLiveEntries(Database localDb, Transaction tr, ProjectSettings projectSettings,
        List<CalcResult> results, DrawingSheets sheets, List<ReportItem> items) {
        StaleUpdater updater = new StaleUpdater();
        Dictionary<string, (Point3d Origin, List<ObjectId> Frames)> spots = ScanPlacedTables(localDb, tr);
        // When no tables are placed, no report item is added at all.
        if (spots.Count == 0) return;
        List<((string, string, DocTable), string, string)> parts = AttachPlacements(
            Documents.CalcParts(results, projectSettings, false), spots)
            .Where(DelegateCache.Instance.DescribeCountedItem).ToList();
        if (parts.Count == 0) return;
        updater.stale = new List<string>();
        List<string> handTitles = new List<string>();
        ReportItem item = new ReportItem { Key = StringTable.GetString10688(), Group = StringTable.bXc() };
        updater.NamesById = new Dictionary<ObjectId, string>();
        foreach (((string, string, DocTable), string, string) part in parts) {
            DocGroup group = CollectGroup(tr, spots[part.Item3].Frames, part.Item2);
            List<Table> tables = group.ReadTables(tr);
            // A group with no readable tables adds no ids and no stale entry, but it is still
            // counted in parts.Count in the title and status.
            if (tables.Count == 0) continue;
            foreach (ObjectId id in group.Parts.Concat(group.Frames)) {
                item.Ids.Add(id);
                updater.NamesById[id] = part.Item3;
            }
            DocTable doc = part.Item1.Item3;
            // This runs before the staleness check, so the check sees the document without its
            // notes.
            if (NeedsNoteUpdate(group, doc)) ClearNotes(doc);
            // A stored signature is compared with the hash of the freshly calculated document.
            // Without one, the rows of the placed tables are compared with a table built from that
            // document instead.
            if (group.Signature.Length > 0 ? ComputeTableHash(doc) != group.Signature : !SignaturesMatch(localDb, tables, doc)) {
                updater.stale.Add(part.Item3);
                // A stale table that still has live parts is reported as hand-edited rather than
                // just stale.
                if (group.ReadLiveParts(tr).Count > 0) handTitles.Add(doc.Title);
            }
        }
        List<string> names = parts.Select(DelegateCache.Instance.FirstItemIsBql).Distinct().ToList();
        item.Title = $"{StringTable.GetString10689()}{parts.Count}{StringTable.vd()}"
            + string.Join(StringTable.GetString223(), names.Select(DelegateCache.Instance.WrapName));
        item.Where = sheets.DescribeFrames(GetPolePoints(tr, item.Ids));
        item.How = StringTable.GetString10690();
        // Precedence is Fresh when nothing is stale, then Hand when any stale table has live
        // parts, otherwise Stale.
        if (updater.stale.Count == 0) {
            item.State = UpdateState.Fresh;
            item.Status = StringTable.GetString10691();
        } else if (handTitles.Count > 0) {
            item.State = UpdateState.Hand;
            item.Status = $"{StringTable.GetString10692()}{updater.stale.Count}{StringTable.Ft()}{parts.Count}{StringTable.GetString10693()}{handTitles.Count}{StringTable.GetString10672()}";
            // The warning names at most three hand-edited titles.
            item.HandWarn = StringTable.GetString10694()
                + string.Join(StringTable.GetString223(), handTitles.Take(3).Select(DelegateCache.Instance.WrapLabel))
                + StringTable.GetString10695();
        } else {
            item.State = UpdateState.Stale;
            item.Status = $"{StringTable.GetString10692()}{updater.stale.Count}{StringTable.Ft()}{parts.Count}";
        }
        // Both delegates share this updater, so they act on the stale list and NamesById filled
        // above.
        item.Apply = updater.UpdateStale;
        item.ApplyOne = updater.UpdateById;
        items.Add(item);
    }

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

    private static List<string> FilterMovedNotes(List<string> own, List<string[]> movedOut) {
        MovedFilter filter = new MovedFilter();
        filter.moved = movedOut;
        return own.Where(filter.NotMoved).ToList();
    }
}
