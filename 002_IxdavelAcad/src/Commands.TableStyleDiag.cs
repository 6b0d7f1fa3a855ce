/*
 * Writes a diagnostic text report on table styles and spec-table generation. Environment variables
 * can first override the drawing units and create a table style. The report then records the
 * project unit settings and each table style's margins and data-row text height. Sample specs are
 * inserted into model space inside transactions that are aborted, and the new tables and block
 * references are logged. Synthetic specs are then paginated against the current sheet rules. An
 * exception is appended to the report instead of propagating, so the file is still written after a
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Drawing;

namespace Ixdavel.Acad;

public partial class Commands
{
    private static void WriteReport3()
    {
        var db = Doc.Database;
        var sb = new System.Text.StringBuilder();
        try
        {
            var u = Environment.GetEnvironmentVariable(StringTable.UnitsOverrideVar());
            // int.Parse throws on a non-numeric value; the catch below records it, and the report
            // ends after the project line is skipped.
            if (!string.IsNullOrEmpty(u)) db.Insunits = (UnitsValue)int.Parse(u);
            if (Environment.GetEnvironmentVariable(StringTable.SetupFlagVar()) == StringTable.GetString13())
            {
                // This transaction is committed, so the created style stays in the drawing, unlike
                // the later transactions, which are aborted.
                using var setup = db.TransactionManager.StartTransaction();
                DrawingStyle.EnsureTableStyle(db, Labels.EnsureTextStyle(setup, db), 90, new[] { StringTable.SetupStyleName() });
                setup.Commit();
            }
            var proj = ProjectSettings.Load(db);
            sb.AppendLine(StringTable.UnitsLabel() + db.Insunits + StringTable.MetersPerUnitLabel() + proj.MetersPerUnit + StringTable.TextHeightLabel() + proj.TextHeightM + StringTable.UnitsPerMmLabel() + proj.UnitsPerPaperMm);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Entries in the table style dictionary that are not TableStyle objects are
                // skipped silently.
                foreach (DBDictionaryEntry e in (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead))
                    if (tr.GetObject(e.Value, OpenMode.ForRead) is TableStyle ts)
                        sb.AppendLine(StringTable.StyleLabel() + e.Key + StringTable.HorizontalMarginLabel() + ts.HorizontalCellMargin.ToString(StringTable.MarginFormat()) + StringTable.VerticalMarginLabel() + ts.VerticalCellMargin.ToString(StringTable.MarginFormat()) + StringTable.TextHeightLabel2() + ts.TextHeight(RowType.DataRow).ToString(StringTable.MarginFormat()));
                tr.Commit();
            }
            // The synthetic spec is one level-1 root row plus 20 rows whose quantities run from 1
            // to 20.
            var rows = new List<Ixdavel.Core.Spec.BomRow> { new Ixdavel.Core.Spec.BomRow { Level = 1, Number = StringTable.GetString13(), Name = StringTable.RootRowName() } };
            for (var i = 1; i <= 20; i++) rows.Add(new Ixdavel.Core.Spec.BomRow { Number = StringTable.RowNumberPrefix() + i, Name = StringTable.RowNamePrefix() + i, Designation = StringTable.RowDesignation(), Unit = StringTable.RowUnit(), Qty = i });
            var docs = new List<(string Label, DocTable Doc)> { (StringTable.ShortDocLabel(), Tables.SpecDoc(rows, StringTable.ShortDocTitle())) };
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var poles = Drawing.ReadPoles(db, tr, null);
                // CollectBomRows can return null, and then only the synthetic spec is tested.
                var rows2 = CollectBomRows(db, tr, poles, proj, out _, out var barTitle);
                if (rows2 != null) docs.Add((StringTable.PoleSpecLabel() + poles.Count + StringTable.CountSeparator() + rows2.Count, Tables.SpecDoc(rows2, barTitle)));
                tr.Commit();
            }
            foreach (var (label, d) in docs)
            {
                using var tr = db.TransactionManager.StartTransaction();
                // Model space is snapshotted before insertion, so the set difference below
                // isolates exactly what InsertDoc added.
                var before = Tables.Snapshot(db, tr);
                // The far-off insertion point keeps the test output away from existing geometry
                // during the short-lived transaction.
                Tables.InsertDoc(db, tr, d, new Point3d(-100000, -100000, 0), proj, out _, StringTable.InsertDocKey(), 0);
                var added = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Where(id => !before.Contains(id)).ToList();
                var tbls = added.Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().ToList();
                var refs = added.Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>().ToList();
                var t0 = tbls.FirstOrDefault();
                // The first table's column-0 text from up to its first four rows is joined to show
                // how the header rendered.
                var head = t0 == null ? StringTable.GetString30() : string.Join(StringTable.HeadSeparator(), Enumerable.Range(0, Math.Min(4, t0.Rows.Count)).Select(r => t0.Cells[r, 0].TextString));
                // This sums the first table's real column widths so it can be compared with the
                // expected 8 paper mm and with the doc's own width sum. For example,
                // UnitsPerPaperMm 2.5 gives an expected 20.
                var wfirst = t0 == null ? 0 : Enumerable.Range(0, t0.Columns.Count).Sum(c => t0.Columns[c].Width);
                sb.AppendLine(StringTable.LinePrefix() + label + StringTable.TablesLabel() + tbls.Count + StringTable.BlocksLabel() + refs.Count + StringTable.ScaleLabel() + refs.FirstOrDefault()?.ScaleFactors.X.ToString(StringTable.ScaleFormat()) + StringTable.HeadLabel() + head + StringTable.WidthLabel() + wfirst.ToString(StringTable.WidthFormat()) + StringTable.WidthSuffix() + StringTable.ExpectedLabel() + (8 * proj.UnitsPerPaperMm).ToString(StringTable.ExpectedFormat()) + StringTable.DocWidthLabel() + (d.Widths.Sum() * proj.UnitsPerPaperMm).ToString(StringTable.WidthFormat())
                    + StringTable.RowsLabel() + string.Join(StringTable.GetString223(), tbls.Select(t => t.Rows.Count)));
                // Aborting rolls back the insertion, so each doc is measured on an unchanged
                // drawing.
                tr.Abort();
            }
            // 스펙 연속 분할 가드 (필요 행 3~120 → 페이지 수·헤더 행수)
            var spec = Tables.ResolveSheetRules(SheetRules.Current, StringTable.SpecRulesKey());
            if (spec != null)
            {
                using var tr = db.TransactionManager.StartTransaction();
                var maxPg = 0; var tested = 0; var multi = 0; var bad = new List<string>();
                for (var need = 3; need <= 120; need++)
                {
                    var pageRows = new List<Ixdavel.Core.Spec.BomRow> { new Ixdavel.Core.Spec.BomRow { Level = 1, Number = StringTable.GetString13(), Name = StringTable.RootRowName() } };
                    for (var i = 1; i <= need; i++) pageRows.Add(new Ixdavel.Core.Spec.BomRow { Number = StringTable.RowNumberPrefix() + i, Name = StringTable.PageRowNamePrefix() + i, Unit = StringTable.RowUnit(), Qty = i });
                    var pages = Tables.Paginate(db, tr, Tables.FromDoc(db, Tables.SpecDoc(pageRows, StringTable.PageTestTitle())), spec);
                    tested++; maxPg = Math.Max(maxPg, pages.Count);
                    // The count subtracts two non-data rows on the first page and one on each
                    // later page. For example, a 10-row first page counts as 8.
                    var hdrs = pages.Select((t, idx) => t.Rows.Count - (idx == 0 ? 2 : 1)).ToList();
                    // Only multi-page results are checked. A case is flagged when any page keeps
                    // fewer than two rows after that subtraction, and the row count needed is
                    // recorded with the per-page counts.
                    if (pages.Count > 1) { if (hdrs.Any(h => h < 2)) { multi++; bad.Add(need + StringTable.PageListSeparator() + string.Join(StringTable.Text775(), hdrs)); } }
                    // Each page table is disposed after it is measured.
                    foreach (var p in pages) p.Dispose();
                }
                // Only the first eight flagged cases are listed, which keeps the line short over
                // the 118 tested sizes.
                sb.AppendLine(StringTable.PagesTestedLabel() + tested + StringTable.MaxPagesLabel() + maxPg + StringTable.MultiPageLabel() + multi + (bad.Count > 0 ? StringTable.PageListSeparator() + string.Join(StringTable.HeadSeparator(), bad.Take(8)) : StringTable.GetString30()));
                tr.Abort();
            }
        }
        catch (System.Exception ex)
        {
            // The full exception text, including the stack trace, goes into the report.
            sb.AppendLine(StringTable.ErrorLabel() + ex);
        }
        // Output goes to the directory named by the environment variable, falling back to the temp
        // folder. It is written as UTF-8 with a byte-order mark.
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable(StringTable.OutputDirVar()) ?? Path.GetTempPath(), StringTable.ReportFileName()), sb.ToString(), new System.Text.UTF8Encoding(true));
    }
}
