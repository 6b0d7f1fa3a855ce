/*
 * Builds and applies update entries for documentation tables already placed in the drawing.
 * CollectLiveEntries and BuildDocEntries compare each placed table group against a freshly built
 * DocTable, by stored signature hash or by row set. Each result becomes a ReportItem whose state
 * is Fresh, Stale, Hand or Info, with delegates that perform the update later. RunUpdateAll and
 * UpdateSingleDoc each open their own transaction, regenerate tables, gather diff reports and
 * skipped rows, and commit at the end. The remaining helpers resolve a key to its document, list
 * changed lines and compare table contents.
 */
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
    /// <summary>
    /// Gathers every calculation part that has a placed table into one aggregate ReportItem. It
    /// returns without adding anything when no placed tables exist or no part survives the filter.
    /// The StaleUpdater carries the stale list and the id-to-key map that the Apply and ApplyOne
    /// delegates use after this method returns.
    /// </summary>
    private static void CollectLiveEntries(Database localDb, Transaction tr, ProjectSettings projectSettings,
        List<CalcResult> results, DrawingSheets sheets, List<ReportItem> items) {
        StaleUpdater updater = new StaleUpdater();
        // Each placement key maps to an origin point and its frame ids; part.Item3 is used below
        // as the key into this dictionary.
        Dictionary<string, (Point3d Origin, List<ObjectId> Frames)> spots = ScanPlacedTables(localDb, tr);
        if (spots.Count == 0) return;
        List<((string, string, DocTable), string, string)> parts = AttachPlacements(
            Documents.CalcParts(results, projectSettings, false), spots)
            .Where(DelegateCache.Instance.DescribeCountedItem).ToList();
        if (parts.Count == 0) return;
        // These collections are created on the updater, not locally, so the delegates assigned at
        // the end can read what this loop fills in.
        updater.stale = new List<string>();
        List<string> handTitles = new List<string>();
        ReportItem item = new ReportItem { Key = StringTable.GetString10688(), Group = StringTable.bXc() };
        updater.NamesById = new Dictionary<ObjectId, string>();
        foreach (((string, string, DocTable), string, string) part in parts) {
            DocGroup group = CollectGroup(tr, spots[part.Item3].Frames, part.Item2);
            List<Table> tables = group.ReadTables(tr);
            // A part whose group has no tables adds no ids and is never marked stale, but it still
            // counts in parts.Count for the title and status.
            if (tables.Count == 0) continue;
            foreach (ObjectId id in group.Parts.Concat(group.Frames)) {
                item.Ids.Add(id);
                // Records the placement key for each part and frame object, so the updater can map
                // a single object back to its placement.
                updater.NamesById[id] = part.Item3;
            }
            DocTable doc = part.Item1.Item3;
            // Notes are cleared before the comparison below, so the hash or row set is computed on
            // the cleared document.
            if (NeedsNoteUpdate(group, doc)) ClearNotes(doc);
            // With a stored signature, staleness is a hash mismatch. Without one, it falls back to
            // a row-set comparison, which always reports a mismatch for composite or multi-part
            // documents, so those count as stale.
            if (group.Signature.Length > 0 ? ComputeTableHash(doc) != group.Signature : !SignaturesMatch(localDb, tables, doc)) {
                updater.stale.Add(part.Item3);
                // A stale placement whose group still has live parts adds its title to handTitles,
                // and any such title makes the whole item Hand.
                if (group.ReadLiveParts(tr).Count > 0) handTitles.Add(doc.Title);
            }
        }
        List<string> names = parts.Select(DelegateCache.Instance.FirstItemIsBql).Distinct().ToList();
        item.Title = $"{StringTable.GetString10689()}{parts.Count}{StringTable.vd()}"
            + string.Join(StringTable.GetString223(), names.Select(DelegateCache.Instance.WrapName));
        item.Where = sheets.DescribeFrames(GetPolePoints(tr, item.Ids));
        item.How = StringTable.GetString10690();
        // The state is picked from the counts. For example, with 5 parts, 2 stale and 1 of those
        // with live parts, the item becomes Hand with status counts 2, 5 and 1, and the warning
        // lists at most the first three hand titles. With no stale part the item is Fresh; with
        // stale parts but no hand titles it is Stale.
        if (updater.stale.Count == 0) {
            item.State = UpdateState.Fresh;
            item.Status = StringTable.GetString10691();
        } else if (handTitles.Count > 0) {
            item.State = UpdateState.Hand;
            item.Status = $"{StringTable.GetString10692()}{updater.stale.Count}{StringTable.Ft()}{parts.Count}{StringTable.GetString10693()}{handTitles.Count}{StringTable.GetString10672()}";
            item.HandWarn = StringTable.GetString10694()
                + string.Join(StringTable.GetString223(), handTitles.Take(3).Select(DelegateCache.Instance.WrapLabel))
                + StringTable.GetString10695();
        } else {
            item.State = UpdateState.Stale;
            item.Status = $"{StringTable.GetString10692()}{updater.stale.Count}{StringTable.Ft()}{parts.Count}";
        }
        // Both delegates are bound to the same updater instance that holds the state collected
        // above.
        item.Apply = updater.UpdateStale;
        item.ApplyOne = updater.UpdateById;
        items.Add(item);
    }

    /// <summary>
    /// Recalculates all results inside one transaction, attaches them to existing placements and
    /// hands everything to PlaceTables, which fills reports and skipped. If an exception occurs
    /// before Commit, the transaction is disposed uncommitted and AutoCAD aborts its changes.
    /// </summary>
    private static void RunUpdateAll(Database localDb, ProjectSettings projectSettings,
        ICollection<string> keys, List<Ui.UpdateReport> reports, List<string> skipped) {
        using Transaction tr = localDb.TransactionManager.StartTransaction();
        Dictionary<string, (Point3d Origin, List<ObjectId> Frames)> spots = ScanPlacedTables(localDb, tr);
        List<((string, string, DocTable), string, string)> parts = AttachPlacements(
            Documents.CalcParts(NetCalc.CalculateAll(localDb, tr, projectSettings), projectSettings, false), spots);
        PlaceTables(localDb, tr, projectSettings, parts, spots, new List<((string, string, DocTable), string, string)>(),
            Point3d.Origin, keys, reports, skipped);
        tr.Commit();
    }

    /// <summary>
    /// Live document builders take precedence over button documents for the same root. Only button
    /// documents receive the data dictionary, and null is returned when the root is in neither.
    /// </summary>
    private static DocTable ResolveDoc(Database localDb, Transaction tr, ProjectSettings projectSettings, string key, Dictionary<string, string> data) {
        string root = StripHashSuffix(key);
        if (LiveDocs.TryGetValue(root, out Func<Database, Transaction, ProjectSettings, DocTable> live))
            return live(localDb, tr, projectSettings);
        if (ButtonDocs.TryGetValue(root, out var square))
            return square.Item2(localDb, tr, projectSettings, data);
        return null;
    }

    /// <summary>
    /// Returns an empty list for a null or composite document or when no tables are given.
    /// Otherwise it diffs the placed tables against a freshly built table, with a line limit of
    /// 1000, and keeps only the lines carrying the update prefix, with that prefix stripped.
    /// </summary>
    private static List<string> CollectTableLines(Database localDb, List<Table> tables, DocTable doc) {
        if (doc == null || doc.Composite != null || tables.Count == 0) return new List<string>();
        using Table fresh = Tables.FromDoc(localDb, doc);
        List<Ui.UpdateLine> lines = TableDiffReporter.BuildUpdateReport(StringTable.GetString30(), StringTable.GetString30(),
            TableDiffReporter.BuildTableRows(tables), TableDiffReporter.BuildTableRows(new List<Table> { fresh }), 1000).Lines;
        return lines.Where(DelegateCache.Instance.HasUpdatePrefix).Select(DelegateCache.Instance.StripUpdatePrefix).ToList();
    }

    /// <summary>
    /// An entry longer than 70 characters is cut to its first 67 plus a marker; a 100-character
    /// entry therefore shows 67 characters.
    /// </summary>
    private static string DescribeIdList(List<string> moved) {
        if (moved.Count == 0) return StringTable.GetString30();
        string first = moved[0].Length > 70 ? moved[0][..67] + StringTable.mt() : moved[0];
        return $"{StringTable.GetString10696()}{moved.Count}{StringTable.GetString10697()}{first}{StringTable.GK()}";
    }

    /// <summary>
    /// Rows are compared as sets, so row order and duplicate rows are ignored: rows A, B and rows
    /// B, A, A match. Composite or multi-part documents never match.
    /// </summary>
    private static bool SignaturesMatch(Database localDb, List<Table> tables, DocTable doc) {
        if (doc.Composite != null || doc.Parts().Count > 1) return false;
        using Table fresh = Tables.FromDoc(localDb, doc);
        HashSet<string> fromWord = new HashSet<string>(TableDiffReporter.BuildTableRows(tables).Select(JoinParts));
        HashSet<string> fromModel = new HashSet<string>(TableDiffReporter.BuildTableRows(new List<Table> { fresh }).Select(JoinParts));
        return fromWord.SetEquals(fromModel);
    }

    /// <summary>
    /// Adds one ReportItem per model-space group, in ordinal order of the signature key. Groups
    /// whose root is in neither document dictionary, or that have no tables, are skipped.
    /// </summary>
    private static void BuildDocEntries(Database localDb, Transaction tr, ProjectSettings projectSettings, DrawingSheets sheets, List<ReportItem> items) {
        foreach (DocGroup group in GroupModelSpaceByKey(localDb, tr).Values.OrderBy(DelegateCache.Instance.GetSigKey, StringComparer.Ordinal)) {
            DocUpdateContext context = new DocUpdateContext();
            string root = StripHashSuffix(group.Key);
            // True only for a live document whose key carries no suffix, because root then equals
            // the key. An up-to-date open group is shown as Hand rather than Fresh.
            bool open = LiveDocs.ContainsKey(root) && root == group.Key;
            DocTable doc;
            if (LiveDocs.TryGetValue(root, out var live)) {
                doc = live(localDb, tr, projectSettings);
            } else if (ButtonDocs.TryGetValue(root, out var square)) {
                doc = square.Item2(localDb, tr, projectSettings, group.Data);
            } else continue;
            if (group.ReadTables(tr).Count == 0) continue;
            List<ObjectId> ids = group.Parts.Concat(group.Frames).ToList();
            ReportItem row = new ReportItem {
                Key = StringTable.GetString10698() + group.Key, Group = StringTable.bXc(),
                Where = sheets.DescribeFrames(GetPolePoints(tr, group.Parts))
            };
            row.Ids.AddRange(ids);
            // A missing document, or one with no rows and no composite, yields an Info row. Its
            // title is the first cell of the first table without format codes, or else the live
            // name, the button name or the root.
            if (doc == null || doc.Rows.Count == 0 && doc.Composite == null) {
                Table firstTable = group.ReadTables(tr).FirstOrDefault();
                string heading = firstTable != null ? EntityTextHashing.StripFormatCodes(firstTable.Cells[0, 0].TextString).Trim() : null;
                if (heading is { Length: > 0 }) row.Title = heading;
                else row.Title = LiveNames.TryGetValue(root, out string liveName) ? liveName : ButtonDocs.TryGetValue(root, out var sq) ? sq.Item1 : root;
                row.State = UpdateState.Info; row.Status = StringTable.GetString10699();
                items.Add(row); continue;
            }
            row.Title = doc.FrameTitle ?? doc.Title;
            if (root == StringTable.kv() || root == StringTable.Zu()) row.How = StringTable.GetString10700() + DescribeChunkState(group.Data) + StringTable.GetString10701();
            if (NeedsNoteUpdate(group, doc)) ClearNotes(doc);
            // Unlike CollectLiveEntries, this check uses only the stored signature, with no
            // row-set fallback.
            bool stale = ComputeTableHash(doc) != group.Signature;
            if (!stale) {
                row.State = open ? UpdateState.Hand : UpdateState.Fresh;
                row.Status = open ? StringTable.GetString10702() : StringTable.GetString10667();
            } else {
                row.State = UpdateState.Stale;
                row.Status = open ? StringTable.GetString10704() : StringTable.GetString10703();
            }
            // Moved-out spec rows are collected only for this one root; for every other root the
            // list is empty.
            List<string[]> movedOut = root == StringTable.kv() ? CollectSpecRows(localDb, tr, group.ReadTables(tr), doc) : new List<string[]>();
            // When live parts exist, a stale group is escalated to Hand. Its warning combines the
            // changed lines, minus moved ones, and a note when rows moved out. A group that is not
            // stale only gets the count appended to its status.
            if (group.ReadLiveParts(tr).Count > 0) {
                string countLine = $"{StringTable.GetString10705()}{group.ReadLiveParts(tr).Count}";
                string shared = DescribeIdList(FilterMovedNotes(CollectTableLines(localDb, group.ReadTables(tr), doc), movedOut));
                if (stale) {
                    row.State = UpdateState.Hand;
                    row.Status = countLine + StringTable.GetString10672();
                    row.HandWarn = countLine + StringTable.GetString10671() + (shared.Length > 0 ? StringTable.Fc() + shared : StringTable.GetString30())
                        + (movedOut.Count > 0 ? StringTable.GetString10706() : StringTable.GetString30());
                } else row.Status += StringTable.Fc() + countLine;
            }
            // The context captures this group's key so that RunKeyUpdate later updates just this
            // group.
            context.key = group.Key;
            row.Apply = context.RunKeyUpdate;
            // The moved-out item is added before the group's own row.
            if (movedOut.Count > 0) items.Add(BuildReportItem(context.key, movedOut));
            items.Add(row);
        }
    }

    /// <summary>
    /// Updates one group found by its exact key. A missing group or an empty document commits and
    /// returns with no report. The existing rows are read before PlaceFrames rewrites the group, so
    /// the report diffs old content against new, capped at 40 lines.
    /// </summary>
    private static void UpdateSingleDoc(Database localDb, ProjectSettings projectSettings, string key,
        List<Ui.UpdateReport> reports, List<string> skipped) {
        // The getter shares the transaction, so GetObject2 opens the newly placed tables within
        // it.
        ObjectGetter getter = new ObjectGetter();
        using Transaction mergeTr = getter.Transaction = localDb.TransactionManager.StartTransaction();
        if (!GroupModelSpaceByKey(localDb, mergeTr).TryGetValue(key, out DocGroup group)) { mergeTr.Commit(); return; }
        string root = StripHashSuffix(key);
        DocTable doc = LiveDocs.TryGetValue(root, out var live) ? live(localDb, mergeTr, projectSettings)
            : ButtonDocs.TryGetValue(root, out var square) ? square.Item2(localDb, mergeTr, projectSettings, group.Data) : null;
        if (doc == null || doc.Rows.Count == 0 && doc.Composite == null) { mergeTr.Commit(); return; }
        List<string[]> updated = TableDiffReporter.BuildTableRows(group.ReadTables(mergeTr));
        bool titleChanged = NeedsNoteUpdate(group, doc);
        // A notes line is added to the report only when the title changed and the group had notes.
        bool suppressAux = titleChanged && !group.NoNotes;
        bool activePresent = group.ReadLiveParts(mergeTr).Count > 0;
        if (titleChanged) ClearNotes(doc);
        List<string> skippedRows = new List<string>();
        List<ObjectId> used = PlaceFrames(localDb, mergeTr, projectSettings, group, doc, skippedRows, titleChanged, StringTable.aaP());
        Ui.UpdateReport rep = TableDiffReporter.BuildUpdateReport(doc.FrameTitle ?? doc.Title, StringTable.GetString30(), updated,
            TableDiffReporter.BuildTableRows(used.Where(DelegateCache.Instance.IsLiveObject2)
                .Select<ObjectId, DBObject>(getter.GetObject2).OfType<Table>().ToList()), 40);
        foreach (string warn in skippedRows) rep.Lines.Add(new Ui.UpdateLine { Text = warn, Warn = true });
        if (suppressAux) rep.Lines.Add(new Ui.UpdateLine { Text = StringTable.zk() });
        if (activePresent) rep.Lines.Add(new Ui.UpdateLine { Text = StringTable.zL(), Warn = true });
        // For this root the report also summarises extra works: their count and the first column
        // of up to three, with a marker when there are more than three.
        if (root == StringTable.kv()) {
            List<string[]> extraWorks = LoadExtraWorks(localDb, mergeTr);
            if (extraWorks is { Count: > 0 }) rep.Lines.Add(new Ui.UpdateLine {
                Text = $"{StringTable.GetString10707()}{StringTable.bXB()}{StringTable.GetString10708()}{extraWorks.Count}{StringTable.vd()}"
                    + string.Join(StringTable.Fc(), extraWorks.Take(3).Select(DelegateCache.Instance.GetFirstColumn))
                    + (extraWorks.Count > 3 ? StringTable.mt() : StringTable.GetString30())
            });
        }
        reports.Add(rep);
        // Skipped rows appear both as warning lines in the report and in the caller's skipped
        // list.
        skipped.AddRange(skippedRows);
        mergeTr.Commit();
    }

    /// <summary>
    /// Keeps only the lines for which NotMoved returns true against the moved-out rows, which are
    /// set on the filter before the query runs.
    /// </summary>
    private static List<string> FilterMovedNotes(List<string> own, List<string[]> movedOut) {
        MovedFilter filter = new MovedFilter();
        filter.moved = movedOut;
        return own.Where(filter.NotMoved).ToList();
    }
}
