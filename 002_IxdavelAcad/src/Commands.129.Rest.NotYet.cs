// Members of Commands.129.Rest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad
{
public partial class Commands
{

    private static DocTable ResolveDoc(Database localDb, Transaction tr, ProjectSettings projectSettings, string key, Dictionary<string, string> data) {
        // The hash suffix is stripped so that every variant of a key uses the same builder.
        // LiveDocs takes precedence over ButtonDocs.
        string root = StripHashSuffix(key);
        if (LiveDocs.TryGetValue(root, out Func<Database, Transaction, ProjectSettings, DocTable> live))
            return live(localDb, tr, projectSettings);
        if (ButtonDocs.TryGetValue(root, out var square))
            return square.Item2(localDb, tr, projectSettings, data);
        return null;
    }
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    private static void BuildDocEntries(Database localDb, Transaction tr, ProjectSettings projectSettings, DrawingSheets sheets, List<ReportItem> items) {
        // Ordinal ordering keeps the list in the same order on every run.
        foreach (DocGroup group in GroupModelSpaceByKey(localDb, tr).Values.OrderBy(DelegateCache.Instance.GetSigKey, StringComparer.Ordinal)) {
            DocUpdateContext context = new DocUpdateContext();
            string root = StripHashSuffix(group.Key);
            // The key is open only when it is a live document whose key carries no hash suffix.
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
            // && binds tighter than ||. A null document, or one with no rows that is not
            // composite, becomes an info row.
            if (doc == null || doc.Rows.Count == 0 && doc.Composite == null) {
                Table firstTable = group.ReadTables(tr).FirstOrDefault();
                string heading = firstTable != null ? EntityTextHashing.StripFormatCodes(firstTable.Cells[0, 0].TextString).Trim() : null;
                if (heading is { Length: > 0 }) row.Title = heading;
                else row.Title = LiveNames.TryGetValue(root, out string nm) ? nm : ButtonDocs.TryGetValue(root, out var sq) ? sq.Item1 : root;
                row.State = UpdateState.Info; row.Status = StringTable.GetString10699();
                items.Add(row); continue;
            }
            row.Title = doc.FrameTitle ?? doc.Title;
            if (root == StringTable.kv() || root == StringTable.Zu()) row.How = StringTable.GetString10700() + DescribeChunkState(group.Data) + StringTable.GetString10701();
            if (NeedsNoteUpdate(group, doc)) ClearNotes(doc);
            bool stale = ComputeTableHash(doc) != group.Signature;
            if (!stale) {
                // An open document is marked Hand even when it is up to date.
                row.State = open ? UpdateState.Hand : UpdateState.Fresh;
                row.Status = open ? StringTable.GetString10702() : StringTable.GetString10667();
            } else {
                row.State = UpdateState.Stale;
                row.Status = open ? StringTable.GetString10704() : StringTable.GetString10703();
            }
            List<string[]> movedOut = root == StringTable.kv() ? CollectSpecRows(localDb, tr, group.ReadTables(tr), doc) : new List<string[]>();
            if (group.ReadLiveParts(tr).Count > 0) {
                string countLine = $"{StringTable.GetString10705()}{group.ReadLiveParts(tr).Count}";
                // Lines already listed as moved out are dropped before the shared description is
                // built.
                string shared = DescribeIdList(FilterMovedNotes(CollectTableLines(localDb, group.ReadTables(tr), doc), movedOut));
                if (stale) {
                    row.State = UpdateState.Hand;
                    row.Status = countLine + StringTable.GetString10672();
                    row.HandWarn = countLine + StringTable.GetString10671() + (shared.Length > 0 ? StringTable.Fc() + shared : StringTable.GetString30())
                        + (movedOut.Count > 0 ? StringTable.GetString10706() : StringTable.GetString30());
                } else row.Status += StringTable.Fc() + countLine;
            }
            context.key = group.Key;
            row.Apply = context.RunKeyUpdate;
            // The moved-out item is added before its row, and it uses the key set just above.
            if (movedOut.Count > 0) items.Add(BuildReportItem(context.key, movedOut));
            items.Add(row);
        }
    }
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    private static void UpdateSingleDoc(Database localDb, ProjectSettings projectSettings, string key,
        List<Ui.UpdateReport> reports, List<string> skipped) {
        ObjectGetter getter = new ObjectGetter();
        using Transaction mergeTr = getter.Transaction = localDb.TransactionManager.StartTransaction();
        // A key that no longer exists commits and returns without adding a report.
        if (!GroupModelSpaceByKey(localDb, mergeTr).TryGetValue(key, out DocGroup group)) { mergeTr.Commit(); return; }
        string root = StripHashSuffix(key);
        DocTable doc = LiveDocs.TryGetValue(root, out var live) ? live(localDb, mergeTr, projectSettings)
            : ButtonDocs.TryGetValue(root, out var square) ? square.Item2(localDb, mergeTr, projectSettings, group.Data) : null;
        if (doc == null || doc.Rows.Count == 0 && doc.Composite == null) { mergeTr.Commit(); return; }
        // The old rows are read before PlaceFrames rebuilds the tables, so the report can diff
        // before against after.
        List<string[]> updated = TableDiffReporter.BuildTableRows(group.ReadTables(mergeTr));
        // This is checked before ClearNotes changes the document.
        bool titleChanged = NeedsNoteUpdate(group, doc);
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
        if (root == StringTable.kv()) {
            List<string[]> extraWorks = LoadExtraWorks(localDb, mergeTr);
            if (extraWorks is { Count: > 0 }) rep.Lines.Add(new Ui.UpdateLine {
                Text = $"{StringTable.GetString10707()}{StringTable.bXB()}{StringTable.GetString10708()}{extraWorks.Count}{StringTable.vd()}"
                    + string.Join(StringTable.Fc(), extraWorks.Take(3).Select(DelegateCache.Instance.GetFirstColumn))
                    + (extraWorks.Count > 3 ? StringTable.mt() : StringTable.GetString30())
            });
        }
        reports.Add(rep);
        // Skipped rows appear both as warnings in the report and in the caller's skipped list.
        skipped.AddRange(skippedRows);
        mergeTr.Commit();
    }
}
}

