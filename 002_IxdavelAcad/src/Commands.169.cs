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
            /// The delegates are static and are filled lazily with ??= from Instance methods. They
            /// are shared by every caller after the first assignment.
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
            /// Fixed 20 and 15 kW loads are set here. The total and Ku are cleared rather than kept
            /// from earlier input.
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
                return consumer.PowerKw.GetValueOrDefault();
            }

            internal bool HasSpecialCode(string[] row)
            {
                // Assumes at least four cells and throws IndexOutOfRangeException on shorter rows.
                // The kind checks below guard against empty rows instead.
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
                line.ReserveId = ObjectId.Null;
            }

            internal IEnumerable<string[]> RowsOf(OneLineTable table)
            {
                return table.Rows;
            }

            internal bool IsPrimaryRowKind(string[] row)
            {
                // An empty row is never treated as this kind. Without the length check row[0]
                // would throw.
                return row.Length != 0 && row[0] == StringTable.bCT();
            }

            internal bool IsSecondaryRowKind(string[] row)
            {
                return row.Length != 0 && row[0] == StringTable.bCS();
            }

            /// <summary>
            /// Leaves EmTotalKw and EmKu as they are, unlike ResetInputAndEm, which clears all five
            /// and zeroes WorkInput.
            /// </summary>
            internal void ClearEmLoads(VruRecord record)
            {
                record.Em1Kw = record.Em2Kw = record.EmCos = null;
            }

            internal bool HasDkiAndBzl(string[] row)
            {
                return row[3].Contains(StringTable.DKI()) && row[3].Contains(StringTable.BZl());
            }

            /// <summary>
            /// Clears every EM field and zeroes WorkInput, besides resetting the input mode.
            /// </summary>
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
                // Only pieces strictly longer than 8.0 m count. A piece of exactly 8.0 m is
                // excluded. Length is ToM minus FromM.
                return Ixdavel.Core.Kl.LayingKinds.InEarth(piece.Laying.Kind) && piece.ToM - piece.FromM > 8.0;
            }

            internal double HasSpans((string, double) pair)
            {
                return pair.Item2;
            }

            internal string LabelText((string, double) pair)
            {
                return pair.Item1 + StringTable.GetString53() + pair.Item2.ToString(StringTable.PH()) + StringTable.SU();
            }

            internal bool HasCxrPrefix(string[] row)
            {
                // The ordinal comparison keeps the prefix match independent of the current
                // culture.
                return row[1].StartsWith(StringTable.CXr(), StringComparison.Ordinal);
            }

            internal bool HasPipeChoice(CableLayout.PipeRun run)
            {
                return run.Choice.Pipe is not null;
            }

            internal double TotalPipeLength(CableLayout.PipeRun run)
            {
                // The per-run length times the number of pipes: 12.5 m × 3 gives 37.5 m.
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


            internal bool HasBlockDefinition(BlockReference block)
            {
                return !block.BlockTableRecord.IsNull;
            }

            internal int RowCount(Table table)
            {
                return table.Rows.Count;
            }

            internal string ExtentsText(BlockReference block)
            {
                Extents3d extents = block.GeometricExtents;
                return StringTable.afK()
                    + extents.MinPoint.X.ToString(StringTable.eX()) + StringTable.Fc()
                    + extents.MinPoint.Y.ToString(StringTable.eX()) + StringTable.DKM()
                    + extents.MaxPoint.X.ToString(StringTable.eX()) + StringTable.Fc()
                    + extents.MaxPoint.Y.ToString(StringTable.eX()) + StringTable.dd();
            }


            internal int UsableRowCount(Table table, int index)
            {
                // The first page gives up two rows that hold no data and every later page gives up
                // one. A 10-row first page leaves 8 usable rows and a 10-row later page leaves 9.
                // The index comes from the indexed Select overload, so it is the page's position
                // in the list.
                return table.Rows.Count - (index == 0 ? 2 : 1);
            }

            internal bool IsLessThanTwo(int value)
            {
                return value < 2;
            }

            internal void ExportRouteReport()
            {
                Database db = Doc.Database;
                var report = new StringBuilder();
                try
                {
                    ProjectSettings settings = ProjectSettings.Load(db);
                    // Sections are reassigned and committed only when the variable parses as an
                    // integer. This runs before the BOM is collected, so the quantities below
                    // reflect the new sections.
                    if (int.TryParse(Environment.GetEnvironmentVariable(StringTable.DKt()), out int section))
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId routeId in Drawing.AllRoutes(db, tr))
                            {
                                RouteInfo route = Drawing.ReadRoute(tr, routeId, settings);
                                if (route != null && !route.ServiceBranch)
                                {
                                    int spanCount = Drawing.Spans(db, tr, routeId, settings).Count;
                                    // Routes with no spans are skipped, because the range
                                    // 0..spanCount-1 would be empty.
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
                        int lines = CableLayout.AllLines(db, tr).Sum(ParallelCountSelector ??= Instance.ParallelCount);
                        report.AppendLine(StringTable.GetString205() + source
                            + StringTable.DKV() + lines
                            + StringTable.DKv() + cableEnds);

                        // Rows that come before the first level-1 row are labelled with this
                        // initial text.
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

                        foreach (string note in notes.Where(RouteKeywordPredicate ??= Instance.ContainsRouteKeyword))
                            report.AppendLine(StringTable.DKx() + note);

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
                        // The check passes only when the top-level total is zero and the prefixed
                        // rows sum to two per line within 1e-9. For parallel counts 1, 2 and 0,
                        // lines = 1 + 2 + 1 = 4, so prefixed must be 8.
                        report.AppendLine(total == 0 && Math.Abs(prefixed - 2 * lines) < 1e-09
                            ? StringTable.Ur()
                            : StringTable.DKz());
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
                // A zero or negative parallel count still counts as one line.
                return Math.Max(1, line.Parallel);
            }

            internal bool ContainsRouteKeyword(string text)
            {
                return text.Contains(StringTable.LoadString17222())
                    || text.Contains(StringTable.Dka())
                    || text.Contains(StringTable.DkB());
            }

            internal bool IsTopLevelTotal(BomRow row)
            {
                return row.Level == 0 && row.Name == StringTable.aMY();
            }

            internal double QuantityOf(BomRow row)
            {
                return row.Qty;
            }

            internal bool IsTopLevelPrefixed(BomRow row)
            {
                // The ordinal prefix match covers only level-0 rows, so nested rows with the same
                // prefix are left out of the sum.
                return row.Level == 0 && row.Name.StartsWith(StringTable.bhu(), StringComparison.Ordinal);
            }

            internal double RowQuantity(BomRow row)
            {
                return row.Qty;
            }
        }
    }
}
