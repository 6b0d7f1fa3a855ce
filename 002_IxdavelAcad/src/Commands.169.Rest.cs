using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BomRow = Ixdavel.Core.Spec.BomRow;
using Consumer = Ixdavel.Core.Loads.Consumer;
using OneLineTable = Ixdavel.Core.Scheme.OneLineTable;
using SubstationResult = Ixdavel.Core.Calc.SubstationResult;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

        private sealed partial class DelegateCache
        {
            internal void ExportSpecTables()
            {
                Database db = Doc.Database;
                var report = new StringBuilder();
                try
                {
                    var describer = new BlockDescriber();
                    ProjectSettings settings = ProjectSettings.Load(db);
                    using (describer.OpenTransaction = db.TransactionManager.StartTransaction())
                    {
                        // A null result becomes an exception, and its text goes into the report
                        // instead of stopping the command.
                        List<BomRow> rows = CollectBomRows(db, describer.OpenTransaction,
                                Drawing.ReadPoles(db, describer.OpenTransaction, null), settings,
                                out _, out string source)
                            ?? throw new InvalidOperationException(StringTable.LoadString11008());
                        List<ObjectId> ids = InsertDocument(db, describer.OpenTransaction, settings,
                            Tables.SpecDoc(rows, source), StringTable.kv(), new Point3d(2000, -1000, 0), 0.0,
                            StringTable.PK(), 0, DescribeIdList((List<PoleRecord>)null), StringTable.aaP());
                        // ToList runs inside the using block because Select is lazy. The
                        // describer's lookups need its open transaction.
                        List<Table> tables = ids.Select(describer.GetDBObject).OfType<Table>().ToList();
                        List<BlockReference> blocks = ids.Select(describer.OpenDBObject).OfType<BlockReference>().ToList();
                        // References whose BlockTableRecord is null are not dropped. They are
                        // reported as the count blocks.Count - defined.Count.
                        List<BlockReference> defined = blocks
                            .Where(HasBlockDefinitionPredicate ??= Instance.HasBlockDefinition).ToList();

                        report.AppendLine(StringTable.GetString205() + source
                            + StringTable.DKi() + rows.Count
                            + StringTable.LoadString11014() + tables.Count
                            + StringTable.DKJ()
                            + string.Join(StringTable.GetString223(), tables.Select(TableRowCountSelector ??= Instance.RowCount))
                            + StringTable.DKj() + defined.Count
                            + StringTable.DKK() + (blocks.Count - defined.Count)
                            + StringTable.vd()
                            + string.Join(StringTable.Fc(), defined.Select(describer.DescribeBlock)));
                        report.AppendLine(StringTable.DKk()
                            + string.Join(StringTable.Fc(), defined.Select(BlockExtentsTextSelector ??= Instance.ExtentsText)));
                        // Unlike the layout check, this commit keeps the inserted spec document in
                        // the drawing.
                        describer.OpenTransaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    report.AppendLine(StringTable.DKL() + ex);
                }
                // The report is written even after a failure, and each run overwrites it. The
                // folder comes from the environment variable, or the temp path when that is unset.
                // UTF8Encoding(true) writes a byte-order mark.
                File.WriteAllText(
                    Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.DKl()),
                    report.ToString(), new UTF8Encoding(true));
            }
            internal void RunLayoutChecks()
            {
                Database db = Doc.Database;
                var report = new StringBuilder();
                var problems = new List<string>();
                try
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        var styles = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead);
                        ObjectId styleId = styles.Contains(StringTable.GetString50())
                            ? styles.GetAt(StringTable.GetString50())
                            : Obvovio.Acad.Drawing.DrawingStyle.EnsureTableStyle(db, Labels.EnsureTextStyle(tr, db), 90, Array.Empty<string>());
                        var style = (TableStyle)tr.GetObject(styleId, OpenMode.ForWrite);
                        style.HorizontalCellMargin = 90;
                        style.VerticalCellMargin = 60;
                        // This commit keeps the 90 and 60 margins in the drawing, even though the
                        // test table below is aborted. The margins are overwritten whether the
                        // style already existed or was just created.
                        tr.Commit();
                    }

                    ProjectSettings settings = ProjectSettings.Load(db);
                    double unitsPerMm = settings.UnitsPerPaperMm;
                    var rows = new List<BomRow>
                    {
                        new BomRow { Level = 1, Number = StringTable.GetString13(), Name = StringTable.DKm() }
                    };
                    for (int i = 1; i <= 20; i++)
                    {
                        rows.Add(new BomRow
                        {
                            Number = StringTable.BJM() + i,
                            Name = StringTable.DKN() + i,
                            Designation = StringTable.DKn(),
                            Unit = StringTable.abr(),
                            Qty = i
                        });
                    }

                    var reader = new DBObjectReader();
                    using (reader.OpenTransaction = db.TransactionManager.StartTransaction())
                    {
                        // The snapshot is taken before the insert, so IsNew picks out only objects
                        // added by this insert.
                        var columns = new TableColumnReader { before = Tables.Snapshot(db, reader.OpenTransaction) };
                        Tables.InsertDoc(db, reader.OpenTransaction, Tables.SpecDoc(rows, StringTable.DKO()),
                            new Point3d(-100000, -100000, 0), settings, out _, StringTable.PK(), 0);
                        var modelSpace = (BlockTableRecord)reader.OpenTransaction.GetObject(
                            SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                        List<Table> tables = modelSpace.Cast<ObjectId>()
                            .Where(columns.IsNew)
                            .Select(reader.GetDBObject)
                            .OfType<Table>()
                            .ToList();
                        // Throws when no new table was found. The catch then records that failure
                        // as a problem.
                        columns.Table = tables[0];
                        double lastRowHeight = columns.Table.Rows[columns.Table.Rows.Count - 1].Height;
                        double width = Enumerable.Range(0, columns.Table.Columns.Count).Sum(columns.GetColumnWidth);
                        report.AppendLine(StringTable.DKo() + tables.Count
                            + StringTable.DKP() + (lastRowHeight / unitsPerMm).ToString(StringTable.eW())
                            + StringTable.DKp() + (width / unitsPerMm).ToString(StringTable.eX())
                            + StringTable.DKQ());
                        // Values are compared in paper millimetres, with a 0.01 mm tolerance. With
                        // UnitsPerPaperMm = 100, a last row of 800 units reads as 8 mm.
                        if (tables.Count != 1
                            || Math.Abs(lastRowHeight / unitsPerMm - 8) > 0.01
                            || Math.Abs(width / unitsPerMm - 395) > 0.01)
                            problems.Add(StringTable.DKq());
                        // Aborting discards the inserted test table. Only the style change from
                        // the first transaction remains.
                        reader.OpenTransaction.Abort();
                    }

                    SheetRules rules = Tables.ResolveSheetRules(SheetRules.Current, StringTable.bbf())
                        ?? throw new InvalidOperationException(StringTable.GetString16916());
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        var bad = new List<string>();
                        int maxPages = 0;
                        // Every row count from 3 to 120 is paginated under one transaction, and
                        // that transaction is aborted at the end. Nothing from the sweep stays in
                        // the drawing.
                        for (int count = 3; count <= 120; count++)
                        {
                            var pageRows = new List<BomRow>
                            {
                                new BomRow { Level = 1, Number = StringTable.GetString13(), Name = StringTable.DKm() }
                            };
                            for (int i = 1; i <= count; i++)
                            {
                                pageRows.Add(new BomRow
                                {
                                    Number = StringTable.BJM() + i,
                                    Name = StringTable.abq() + i,
                                    Unit = StringTable.abr(),
                                    Qty = i
                                });
                            }
                            List<Table> pages = Tables.Paginate(db, tr,
                                Tables.FromDoc(db, Tables.SpecDoc(pageRows, StringTable.DKR())), rules);
                            maxPages = Math.Max(maxPages, pages.Count);
                            List<int> usable = pages.Select(UsableRowCountSelector ??= Instance.UsableRowCount).ToList();
                            // A page with fewer than two usable rows counts as bad only when the
                            // table was split. A single short page is never reported.
                            if (pages.Count > 1 && usable.Any(IsLessThanTwoPredicate ??= Instance.IsLessThanTwo))
                                bad.Add(count + StringTable.mV() + string.Join(StringTable.Text775(), usable));
                            // Each count's page tables are disposed before the next count is
                            // built.
                            foreach (Table page in pages)
                                page.Dispose();
                        }
                        report.AppendLine(StringTable.DKr() + maxPages + StringTable.DKS() + bad.Count
                            + (bad.Count > 0
                                ? StringTable.mV() + string.Join(StringTable.Fc(), bad.Take(6))
                                : StringTable.GetString30()));
                        // The sweep must reach at least three pages at some row count. Otherwise
                        // the split across middle pages was never exercised, and this is reported
                        // as a problem.
                        if (bad.Count > 0 || maxPages < 3)
                            problems.Add(StringTable.DKs());
                        tr.Abort();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception adds a problem, so the final status line cannot pass after a
                    // failure.
                    problems.Add(StringTable.LoadString16929() + ex);
                }
                report.AppendLine(problems.Count == 0
                    ? StringTable.Ur()
                    : StringTable.US() + string.Join(StringTable.Nm(), problems));
                File.WriteAllText(
                    Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.DKT()),
                    report.ToString(), new UTF8Encoding(true));
            }
        }
    }
}
