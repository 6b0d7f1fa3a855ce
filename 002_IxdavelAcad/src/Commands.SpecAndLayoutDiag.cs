/*
 * Gathers the small helpers and three diagnostic commands that run against the open drawing and
 * write plain-text reports. The helpers serve as LINQ predicates and selectors, or reset fields on
 * records. ExportSpecTables inserts the specification document into the drawing and reports what
 * it produced. RunLayoutChecks fixes the table style margins, measures a sample specification
 * table and tries pagination across many row counts. ExportRouteReport can first assign a section
 * to every main route, then reports cable-related specification rows against the counted lines.
 * Each command collects text in a StringBuilder, catches any exception into that text, and writes
 * a UTF-8 file with a byte-order mark.
 */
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
            /// <summary>
            /// The static delegate fields start empty and are filled on first use through ??= from
            /// the matching method on Instance. Later calls then reuse the same delegate instead of
            /// building a new one from the method group each time.
            /// </summary>
            public static Func<BlockReference, bool> HasBlockDefinitionPredicate;
            public static Func<Table, int> TableRowCountSelector;
            public static Func<BlockReference, string> BlockExtentsTextSelector;
            public static Func<Table, int, int> UsableRowCountSelector;
            public static Func<int, bool> IsLessThanTwoPredicate;
            public static Func<KlLineRecord, int> ParallelCountSelector;
            public static Func<string, bool> RouteKeywordPredicate;
            public static Func<BomRow, bool> TopLevelTotalPredicate;
            public static Func<BomRow, double> TopLevelTotalQuantitySelector;
            public static Func<BomRow, bool> TopLevelPrefixedPredicate;
            public static Func<BomRow, double> TopLevelPrefixedQuantitySelector;

            /// <summary>
            /// Puts a record back to its starting electrical-motor state: fixed ratings of 20 and
            /// 15 kW, a cos value taken from CoaxialDupShare, and no total or Ku. The total and Ku
            /// are left null so they can be derived or entered later.
            /// </summary>
            internal void ApplyDefaults(VruRecord record)
            {
                record.InputMode = StringTable.adt();
                record.Em1Kw = 20;
                record.Em2Kw = 15;
                record.EmTotalKw = null;
                record.EmCos = CoaxialDupShare;
                record.EmKu = null;
            }

            internal IEnumerable<Consumer> ConsumersOf(SubstationResult result)
            {
                return result.Consumers;
            }

            internal bool IsNoGrowth2(Consumer consumer)
            {
                return consumer.NoGrowth;
            }

            internal double PowerKwOrZero(Consumer consumer)
            {
                // A consumer with no power value counts as 0 kW, so sums over consumers skip
                // unknown loads instead of failing on them.
                return consumer.PowerKw.GetValueOrDefault();
            }

            internal bool HasSpecialCode(string[] row)
            {
                // Column 3 matches if it contains either marker, so one of the two is enough;
                // HasDkiAndBzl below needs both.
                return row[3].Contains(StringTable.LoadString17207()) || row[3].Contains(StringTable.BZG());
            }

            internal void SetCategoryI(KlLineRecord line)
            {
                line.CategoryI = true;
            }

            internal void ClearCategoryI(KlLineRecord line)
            {
                line.CategoryI = false;
            }

            internal void ClearReserveId(KlLineRecord line)
            {
                line.ReserveId = ObjectId.Null;
            }

            internal void ResetReserveId(KlLineRecord line)
            {
                // Has the same effect as ClearReserveId: the reserve link becomes ObjectId.Null.
                line.ReserveId = ObjectId.Null;
            }

            internal IEnumerable<string[]> RowsOf(OneLineTable table)
            {
                return table.Rows;
            }

            internal bool IsPrimaryRowKind(string[] row)
            {
                // The length check makes an empty row count as neither kind rather than throw on
                // row[0].
                return row.Length != 0 && row[0] == StringTable.bCT();
            }

            internal bool IsSecondaryRowKind(string[] row)
            {
                return row.Length != 0 && row[0] == StringTable.bCS();
            }

            internal void ClearEmLoads(VruRecord record)
            {
                // Only the two individual ratings and cos are cleared; the mode, total and Ku keep
                // their values. ResetInputAndEm clears all of them and also zeroes WorkInput.
                record.Em1Kw = record.Em2Kw = record.EmCos = null;
            }

            internal bool HasDkiAndBzl(string[] row)
            {
                return row[3].Contains(StringTable.DKI()) && row[3].Contains(StringTable.BZl());
            }

            internal void ResetInputAndEm(VruRecord record)
            {
                record.InputMode = StringTable.GetString30();
                record.WorkInput = 0;
                record.Em1Kw = record.Em2Kw = record.EmTotalKw = record.EmCos = record.EmKu = null;
            }

            internal string NameOf(KlLineRecord line)
            {
                return line.Name;
            }

            internal bool IsBuriedLongPiece(LinePiece piece)
            {
                // A piece counts only if its laying kind is in earth and it is strictly longer
                // than 8 m. For example, a piece from 2.0 to 12.0 m is 10 m long and passes, while
                // one from 2.0 to 10.0 m is exactly 8 m and does not.
                return Ixdavel.Core.Kl.LayingKinds.InEarth(piece.Laying.Kind) && piece.ToM - piece.FromM > 8.0;
            }

            internal double HasSpans((string, double) pair)
            {
                // Returns the numeric half of the (label, value) pair for use as a selector.
                return pair.Item2;
            }

            internal string LabelText((string, double) pair)
            {
                // Joins the label, a separator, the value formatted with a fixed format string,
                // and a suffix into one line of text.
                return pair.Item1 + StringTable.GetString53() + pair.Item2.ToString(StringTable.PH()) + StringTable.SU();
            }

            internal bool HasCxrPrefix(string[] row)
            {
                // Ordinal comparison keeps the prefix test independent of the current culture.
                return row[1].StartsWith(StringTable.CXr(), StringComparison.Ordinal);
            }

            internal bool HasPipeChoice(CableLayout.PipeRun run)
            {
                return run.Choice.Pipe is not null;
            }

            internal double TotalPipeLength(CableLayout.PipeRun run)
            {
                // Gives the total pipe length of a run as the length of one pipe times the pipe
                // count, so 12.5 m × 4 pipes gives 50 m.
                return run.PipeLengthM * run.Count;
            }

            internal bool HasReservePipe(CableLayout.ReservePipes reserve)
            {
                return reserve.Pipe is not null;
            }

            internal double ReserveLength(CableLayout.ReservePipes reserve)
            {
                return reserve.TotalM;
            }

            internal string TitleOf(ClosedGroup group)
            {
                return group.Title;
            }

            /// <summary>
            /// Builds the specification from the poles and routes read from the drawing, inserts it
            /// as a document, and records which tables and blocks came out. The BlockDescriber owns
            /// the transaction, so its GetDBObject, OpenDBObject and DescribeBlock all read within
            /// that one transaction.
            /// </summary>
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
                        // CollectBomRows returns null when it has nothing to build from. Throwing
                        // here sends a readable message into the report through the catch below.
                        List<BomRow> rows = CollectBomRows(db, describer.OpenTransaction,
                                Drawing.ReadPoles(db, describer.OpenTransaction, null), settings,
                                out _, out string source)
                            ?? throw new InvalidOperationException(StringTable.LoadString11008());
                        // The document is placed at a fixed point, (2000, -1000), with no pole
                        // list. The returned ids cover every entity that InsertDocument created.
                        List<ObjectId> ids = InsertDocument(db, describer.OpenTransaction, settings,
                            Tables.SpecDoc(rows, source), StringTable.kv(), new Point3d(2000, -1000, 0), 0.0,
                            StringTable.PK(), 0, DescribeIdList((List<PoleRecord>)null), StringTable.aaP());
                        // The same ids are split twice: once into tables, and once into block
                        // references that can be described and measured.
                        List<Table> tables = ids.Select(describer.GetDBObject).OfType<Table>().ToList();
                        List<BlockReference> blocks = ids.Select(describer.OpenDBObject).OfType<BlockReference>().ToList();
                        // Block references whose definition id is null are kept out of the
                        // description and extents lists. They are still reported, as the
                        // difference between the two counts.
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
                        // Committing keeps the inserted specification in the drawing. An exception
                        // before this point skips the commit, so the transaction is disposed
                        // uncommitted.
                        describer.OpenTransaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    report.AppendLine(StringTable.DKL() + ex);
                }
                // The output folder comes from an environment variable, with the system temp
                // folder as fallback. A new UTF8Encoding(true) writes a byte-order mark at the
                // start of the file.
                File.WriteAllText(
                    Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.DKl()),
                    report.ToString(), new UTF8Encoding(true));
            }

            internal bool HasBlockDefinition(BlockReference block)
            {
                // A null BlockTableRecord id marks a reference with no definition behind it.
                return !block.BlockTableRecord.IsNull;
            }

            internal int RowCount(Table table)
            {
                return table.Rows.Count;
            }

            internal string ExtentsText(BlockReference block)
            {
                // Reports only the X and Y of the lower-left and upper-right corners; Z is left
                // out.
                Extents3d extents = block.GeometricExtents;
                return StringTable.afK()
                    + extents.MinPoint.X.ToString(StringTable.eX()) + StringTable.Fc()
                    + extents.MinPoint.Y.ToString(StringTable.eX()) + StringTable.DKM()
                    + extents.MaxPoint.X.ToString(StringTable.eX()) + StringTable.Fc()
                    + extents.MaxPoint.Y.ToString(StringTable.eX()) + StringTable.dd();
            }

            /// <summary>
            /// Runs three checks in order and writes PASS-style text if none added a problem. The
            /// first check commits a table-style change to the drawing. The second and third work
            /// only in transactions that are aborted, so the drawing keeps nothing from them.
            /// </summary>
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
                        // Reuses the named table style when the dictionary already has it, and
                        // otherwise creates it through DrawingStyle.EnsureTableStyle with the
                        // project text style.
                        ObjectId styleId = styles.Contains(StringTable.GetString50())
                            ? styles.GetAt(StringTable.GetString50())
                            : Obvovio.Acad.Drawing.DrawingStyle.EnsureTableStyle(db, Labels.EnsureTextStyle(tr, db), 90, Array.Empty<string>());
                        var style = (TableStyle)tr.GetObject(styleId, OpenMode.ForWrite);
                        // These margins are written on every run, even to an existing style. The
                        // commit leaves them in the drawing before any measuring starts.
                        style.HorizontalCellMargin = 90;
                        style.VerticalCellMargin = 60;
                        tr.Commit();
                    }

                    ProjectSettings settings = ProjectSettings.Load(db);
                    double unitsPerMm = settings.UnitsPerPaperMm;
                    // The sample has one level-1 group row followed by 20 numbered items with
                    // quantities 1 to 20, so the same input is measured on every run.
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
                        // The model-space snapshot taken before insertion lets IsNew pick out only
                        // the entities that InsertDoc adds.
                        var columns = new TableColumnReader { before = Tables.Snapshot(db, reader.OpenTransaction) };
                        // A point far from the drawing, (-100000, -100000), keeps the sample away
                        // from real content while it briefly exists.
                        Tables.InsertDoc(db, reader.OpenTransaction, Tables.SpecDoc(rows, StringTable.DKO()),
                            new Point3d(-100000, -100000, 0), settings, out _, StringTable.PK(), 0);
                        var modelSpace = (BlockTableRecord)reader.OpenTransaction.GetObject(
                            SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                        List<Table> tables = modelSpace.Cast<ObjectId>()
                            .Where(columns.IsNew)
                            .Select(reader.GetDBObject)
                            .OfType<Table>()
                            .ToList();
                        // If no table was created, tables[0] throws. The outer catch then records
                        // that as a problem.
                        columns.Table = tables[0];
                        // Drawing units are converted to paper millimetres. For example, with
                        // UnitsPerPaperMm = 100, a height of 800 gives 8 mm and a total width of
                        // 39500 gives 395 mm.
                        double lastRowHeight = columns.Table.Rows[columns.Table.Rows.Count - 1].Height;
                        double width = Enumerable.Range(0, columns.Table.Columns.Count).Sum(columns.GetColumnWidth);
                        report.AppendLine(StringTable.DKo() + tables.Count
                            + StringTable.DKP() + (lastRowHeight / unitsPerMm).ToString(StringTable.eW())
                            + StringTable.DKp() + (width / unitsPerMm).ToString(StringTable.eX())
                            + StringTable.DKQ());
                        // The check fails unless exactly one table appeared, its last row is 8 mm
                        // high, and its columns add up to 395 mm, each within 0.01 mm.
                        if (tables.Count != 1
                            || Math.Abs(lastRowHeight / unitsPerMm - 8) > 0.01
                            || Math.Abs(width / unitsPerMm - 395) > 0.01)
                            problems.Add(StringTable.DKq());
                        // Aborting throws away the sample table, so the layout check never leaves
                        // content in model space.
                        reader.OpenTransaction.Abort();
                    }

                    // Pagination needs sheet rules for the current sheet. A missing rule set is
                    // turned into a problem entry through the catch.
                    SheetRules rules = Tables.ResolveSheetRules(SheetRules.Current, StringTable.bbf())
                        ?? throw new InvalidOperationException(StringTable.GetString16916());
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        var bad = new List<string>();
                        int maxPages = 0;
                        // Tries every item count from 3 to 120, plus the group row, so page breaks
                        // are hit at many positions.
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
                            // Paginate splits the table built from the document into page tables
                            // within this transaction. Each page is disposed after it is counted.
                            List<Table> pages = Tables.Paginate(db, tr,
                                Tables.FromDoc(db, Tables.SpecDoc(pageRows, StringTable.DKR())), rules);
                            maxPages = Math.Max(maxPages, pages.Count);
                            // The Select overload with an index passes each page's position, so
                            // UsableRowCount can treat the first page differently.
                            List<int> usable = pages.Select(UsableRowCountSelector ??= Instance.UsableRowCount).ToList();
                            // A count is flagged when the table spreads over more than one page
                            // and some page holds fewer than two usable rows, for example usable
                            // counts of 23 and 1.
                            if (pages.Count > 1 && usable.Any(IsLessThanTwoPredicate ??= Instance.IsLessThanTwo))
                                bad.Add(count + StringTable.mV() + string.Join(StringTable.Text775(), usable));
                            foreach (Table page in pages)
                                page.Dispose();
                        }
                        // Only the first six flagged counts are listed, to keep the line short;
                        // bad.Count still gives the full number.
                        report.AppendLine(StringTable.DKr() + maxPages + StringTable.DKS() + bad.Count
                            + (bad.Count > 0
                                ? StringTable.mV() + string.Join(StringTable.Fc(), bad.Take(6))
                                : StringTable.GetString30()));
                        // maxPages below 3 means that even 120 items never filled three pages, so
                        // that is reported as a problem too.
                        if (bad.Count > 0 || maxPages < 3)
                            problems.Add(StringTable.DKs());
                        tr.Abort();
                    }
                }
                catch (Exception ex)
                {
                    problems.Add(StringTable.LoadString16929() + ex);
                }
                report.AppendLine(problems.Count == 0
                    ? StringTable.Ur()
                    : StringTable.US() + string.Join(StringTable.Nm(), problems));
                File.WriteAllText(
                    Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.DKT()),
                    report.ToString(), new UTF8Encoding(true));
            }

            internal int UsableRowCount(Table table, int index)
            {
                // The first page gives up two rows and every later page one. For example, pages
                // with 25 and 12 rows give 23 and 11 usable rows.
                return table.Rows.Count - (index == 0 ? 2 : 1);
            }

            internal bool IsLessThanTwo(int value)
            {
                return value < 2;
            }

            /// <summary>
            /// If an environment variable holds an integer, every non-service route first gets that
            /// section over all of its spans, and that change is committed. The specification is
            /// then rebuilt, and its cable rows are checked against the number of lines.
            /// </summary>
            internal void ExportRouteReport()
            {
                Database db = Doc.Database;
                var report = new StringBuilder();
                try
                {
                    ProjectSettings settings = ProjectSettings.Load(db);
                    if (int.TryParse(Environment.GetEnvironmentVariable(StringTable.DKt()), out int section))
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId routeId in Drawing.AllRoutes(db, tr))
                            {
                                RouteInfo route = Drawing.ReadRoute(tr, routeId, settings);
                                // A route that cannot be read (null) or is a service branch is
                                // left alone.
                                if (route != null && !route.ServiceBranch)
                                {
                                    int spanCount = Drawing.Spans(db, tr, routeId, settings).Count;
                                    // Span indices run from 0 to spanCount - 1, so the call covers
                                    // the whole route. A route with no spans is skipped, because
                                    // that range would be empty.
                                    if (spanCount > 0)
                                        Network.AssignSection(db, tr, routeId, 0, spanCount - 1, section, settings, true);
                                }
                            }
                            tr.Commit();
                            report.AppendLine(StringTable.DKU() + section + StringTable.DKu());
                        }
                    }

                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        List<BomRow> rows = CollectBomRows(db, tr, Drawing.ReadPoles(db, tr, null), settings,
                                out List<string> notes, out string source)
                            ?? throw new InvalidOperationException(StringTable.LoadString11008());
                        int cableEnds = Documents.CableEnds(db, tr).Values.Sum();
                        // Each line counts at least once. A line with Parallel 3 adds 3, and one
                        // with 0 still adds 1.
                        int lines = CableLayout.AllLines(db, tr).Sum(ParallelCountSelector ??= Instance.ParallelCount);
                        report.AppendLine(StringTable.GetString205() + source
                            + StringTable.DKV() + lines
                            + StringTable.DKv() + cableEnds);

                        // group holds the heading of the most recent level-1 row, so each matching
                        // item row is reported under the group it follows. Rows before any heading
                        // get the empty-string value.
                        string group = StringTable.GetString30();
                        foreach (BomRow row in rows)
                        {
                            if (row.Level == 1)
                            {
                                group = row.Number + StringTable.GetString53() + row.Name;
                            }
                            else if (row.Name.Contains(StringTable.LookupString16349())
                                || row.Name.Contains(StringTable.CPS())
                                || row.Name.StartsWith(StringTable.DKW(), StringComparison.Ordinal)
                                || row.Name == StringTable.DKw())
                            {
                                report.AppendLine(StringTable.DKX() + group
                                    + StringTable.NM() + row.Number
                                    + StringTable.GetString53() + row.Name
                                    + StringTable.aCn() + row.Designation.Replace(StringTable.GetString63(), StringTable.aAL())
                                    + StringTable.LookupString16401() + GetBomQty(row)
                                    + StringTable.GetString53() + row.Unit);
                            }
                        }

                        // Only build notes that contain one of the three route keywords are copied
                        // into the report.
                        foreach (string note in notes.Where(RouteKeywordPredicate ??= Instance.ContainsRouteKeyword))
                            report.AppendLine(StringTable.DKx() + note);

                        // Two level-0 sums are taken: the rows named exactly with the total label,
                        // and the rows whose name starts with a given prefix.
                        double total = rows.Where(TopLevelTotalPredicate ??= Instance.IsTopLevelTotal)
                            .Sum(TopLevelTotalQuantitySelector ??= Instance.QuantityOf);
                        double prefixed = rows.Where(TopLevelPrefixedPredicate ??= Instance.IsTopLevelPrefixed)
                            .Sum(TopLevelPrefixedQuantitySelector ??= Instance.RowQuantity);
                        report.AppendLine(StringTable.GetString205() + StringTable.aMY()
                            + StringTable.DKY() + total
                            + StringTable.DKy() + prefixed
                            + StringTable.aMz() + lines
                            + StringTable.DKZ() + (2 * lines)
                            + StringTable.dd());
                        // The check passes only when the total rows add up to zero and the
                        // prefixed rows equal twice the line count. For example, 4 lines need a
                        // prefixed sum of 8; the 1e-09 tolerance absorbs floating-point error.
                        report.AppendLine(total == 0 && Math.Abs(prefixed - 2 * lines) < 1e-09
                            ? StringTable.Ur()
                            : StringTable.DKz());
                        // The commit ends the read-only report transaction normally.
                        tr.Commit();
                    }
                }
                catch (Exception ex)
                {
                    report.AppendLine(StringTable.US() + ex);
                }
                File.WriteAllText(
                    Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.DkA()),
                    report.ToString(), new UTF8Encoding(true));
            }

            internal int ParallelCount(KlLineRecord line)
            {
                // A Parallel value of 0 or below is treated as a single line, so every line counts
                // at least once in the sums above.
                return Math.Max(1, line.Parallel);
            }

            internal bool ContainsRouteKeyword(string text)
            {
                // Any one of the three substrings is enough; matching is case-sensitive and uses
                // the current culture.
                return text.Contains(StringTable.LoadString17222())
                    || text.Contains(StringTable.Dka())
                    || text.Contains(StringTable.DkB());
            }

            internal bool IsTopLevelTotal(BomRow row)
            {
                // Both conditions are needed: the row must be level 0 and its name must equal the
                // total label exactly.
                return row.Level == 0 && row.Name == StringTable.aMY();
            }

            internal double QuantityOf(BomRow row)
            {
                return row.Qty;
            }

            internal bool IsTopLevelPrefixed(BomRow row)
            {
                // Ordinal StartsWith makes the prefix match exact and independent of culture.
                return row.Level == 0 && row.Name.StartsWith(StringTable.bhu(), StringComparison.Ordinal);
            }

            internal double RowQuantity(BomRow row)
            {
                // Has the same effect as QuantityOf; each is cached in its own delegate field.
                return row.Qty;
            }
        }
    }
}
