/*
 * Nested helper classes for a self-test drawing of trenches and cable lines. Most of them are
 * small closure-style holders that carry one value (a transaction, a trench key, a row or a
 * station) so a method can act as a LINQ predicate or lookup over CableLayout plan data.
 * DrawingContext2 keeps the ids of an axis polyline (axisT), four cable lines and the trench
 * lines, along with base Y values, and its methods that touch the database each open and commit
 * their own transaction on Owner's database. Its check methods edit one polyline in a committed
 * transaction, run SyncDrawingLayers with the static CableLayout.FollowTrenchEdits set only for
 * that call, then measure each cable's Y offset against the axis at given stations and pass the
 * result to Require together with a text report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using StringTable = global::App.Text.StringTable;


namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Opens objects for read through ActiveTransaction, which must be assigned before either
    /// method is called; the returned DBObject is usable only while that transaction is open. Both
    /// methods do the same thing.
    /// </summary>
    private sealed class TrenchObjectReader
    {
        public Autodesk.AutoCAD.DatabaseServices.Transaction ActiveTransaction;

        internal Autodesk.AutoCAD.DatabaseServices.DBObject GetDbObject(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }

        internal Autodesk.AutoCAD.DatabaseServices.DBObject ReadDbObject(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }
    }
    /// <summary>
    /// Predicates for BuildSectionReport, which must set TrenchKey before MatchesTrench or
    /// MatchesSection is called, and mine before IsMatchingRow is called.
    /// </summary>
    private sealed class TrenchSegmentFilter2
    {
        public string TrenchKey;
        public string[] mine;

        /// <summary>
        /// A segment matches only if it has this trench id and also carries at least one cable;
        /// empty segments are ignored.
        /// </summary>
        internal bool MatchesTrench(Ixdavel.Core.Kl.TrenchSegment seg)
        {
            return seg.TrenchId == TrenchKey && seg.CableCount > 0;
        }

        /// <summary>
        /// A row matches when column 2 is exactly "В" and column 1 contains any string in mine as a
        /// substring. For example, with mine {"/2","/2pn","/4","/4pn"}, a column 1 of "A/4pn"
        /// matches on both "/4" and "/4pn". The row must have at least three columns.
        /// </summary>
        internal bool IsMatchingRow(string[] row)
        {
            // A new RowColumnFilter is made for each row so that its ColumnContains can see this
            // row while Any walks mine.
            Commands.RowColumnFilter filter = new Commands.RowColumnFilter();
            filter.Row2 = row;
            return filter.Row2[2] == "В" && Enumerable.Any(this.mine, new Func<string, bool>(filter.ColumnContains));
        }

        internal bool MatchesSection(Ixdavel.Core.Kl.TkSection section)
        {
            return section.TrenchId == this.TrenchKey;
        }
    }
    /// <summary>
    /// ColumnContains does an ordinal substring test on column 1 of Row2, so Row2 must be set first
    /// and must have at least two columns.
    /// </summary>
    private sealed class RowColumnFilter
    {
        public string[] Row2;

        internal bool ColumnContains(string suffix)
        {
            return Row2[1].Contains(suffix);
        }
    }
    /// <summary>
    /// RowLength sums column 10 of a row through SumLineValues, but returns 0 for the ReferenceRow
    /// array itself. The test is reference equality on arrays, so a different array with the same
    /// contents is still summed.
    /// </summary>
    private sealed class RowValueSelector
    {
        public string[] ReferenceRow;

        internal double RowLength(string[] row)
        {
            if (row != this.ReferenceRow)
            {
                return Commands.SumLineValues(row[10]);
            }

            return 0d;
        }
    }
    /// <summary>
    /// Same pattern as TrenchObjectReader: ActiveTransaction must be set and open when ReadObject
    /// runs.
    /// </summary>
    private sealed class TransactionObjectReader
    {
        public Autodesk.AutoCAD.DatabaseServices.Transaction ActiveTransaction;

        internal Autodesk.AutoCAD.DatabaseServices.DBObject ReadObject(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }
    }

    /// <summary>
    /// Same pattern as TransactionObjectReader, with ReadObject opening for read through
    /// ActiveTransaction.
    /// </summary>
    private sealed class ObjectLoader
    {
        public Autodesk.AutoCAD.DatabaseServices.Transaction ActiveTransaction;

        internal Autodesk.AutoCAD.DatabaseServices.DBObject ReadObject(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            return ActiveTransaction.GetObject(id, OpenMode.ForRead);
        }
    }


    private sealed partial class LabelFilter
    {
        public string TrenchKey;
        public List<string> names5;
        public ObjectLoader Owner;

        /// <summary>
        /// Ordinal string equality between the section's TrenchId and TrenchKey; a null TrenchKey
        /// matches only sections whose TrenchId is null.
        /// </summary>
        internal bool MatchesTrench(Ixdavel.Core.Kl.TkSection section)
        {
            return section.TrenchId == TrenchKey;
        }
    }

    private sealed partial class LineLayingContext
    {
        /// <summary>
        /// Returns the drawing-X extent of the first laying mark on the line that satisfies f. The
        /// result is X coordinates, not distance along the curve. Both ends are projected onto the
        /// polyline and ordered, so a start that projects to X=40 and an end that projects to X=10
        /// give (10, 40). It returns null when no mark matches.
        /// </summary>
        internal (double, double)? FindLayingRange(Autodesk.AutoCAD.DatabaseServices.ObjectId lineId, System.Func<LayingMark, bool> f)
        {
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline = (Autodesk.AutoCAD.DatabaseServices.Polyline)ActiveTransaction.GetObject(lineId, OpenMode.ForRead);
            // CableLayout.ReadLine and GetObject both use ActiveTransaction, so the record and the
            // polyline are read from the same transaction.
            LayingMark layingMark = Enumerable.FirstOrDefault<LayingMark>(CableLayout.ReadLine(ActiveTransaction, lineId).Laying, f);
            if (layingMark == null)
            {
                return null;
            }
            Autodesk.AutoCAD.Geometry.Point3d closest = polyline.GetClosestPointTo(new Autodesk.AutoCAD.Geometry.Point3d(layingMark.Start.X, layingMark.Start.Y, 0.0), false);
            double startX = closest.X;
            closest = polyline.GetClosestPointTo(new Autodesk.AutoCAD.Geometry.Point3d(layingMark.End.X, layingMark.End.Y, 0.0), false);
            double endX = closest.X;
            // closest now holds the end projection, so the start is projected again for the
            // on-curve test below.
            closest = polyline.GetClosestPointTo(new Autodesk.AutoCAD.Geometry.Point3d(layingMark.Start.X, layingMark.Start.Y, 0.0), false);
            // The range is kept only when the mark's start lies on the polyline to within 1e-6
            // drawing units. A start that is off the line gives null, even if a nearest point
            // exists.
            if (closest.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(layingMark.Start.X, layingMark.Start.Y, 0.0)) < 1E-06)
            {
                return (System.Math.Min(startX, endX), System.Math.Max(startX, endX));
            }
            return null;
        }

        /// <summary>
        /// Joins the plan's line name and DescribePoleStation with "|". The Name of plan.Line is
        /// read directly, so lineId is expected to be a line known to plan.
        /// </summary>
        internal string DescribeLine(Autodesk.AutoCAD.DatabaseServices.ObjectId lineId)
        {
            return $"{plan.Line(lineId).Name}|{this.DescribePoleStation(lineId)}";
        }
    }

    private sealed class StationFilter
    {
        public double StationValue;

        /// <summary>
        /// Inclusive range test with 1e-6 slack at both ends. For example, with FromM=10 and
        /// ToM=20, a StationValue of 20.0000005 is inside and 20.001 is not.
        /// </summary>
        internal bool IsWithinPiece(LinePiece piece)
        {
            if (piece.FromM - 1E-06 <= StationValue)
            {
                return StationValue <= piece.ToM + 1E-06;
            }

            return false;
        }
    }

    private sealed class LineNameLookup2
    {
        public KlPlan plan;

        /// <summary>
        /// Gives null instead of throwing when plan has no line for lineId.
        /// </summary>
        internal string LineNameOf(Autodesk.AutoCAD.DatabaseServices.ObjectId lineId)
        {
            return plan.Line(lineId)?.Name;
        }
    }

    /// <summary>
    /// Shared state for the self-test. BaseY positions the marker polylines, BaseElevation is the
    /// zero for MeasureOffset, OffsetReference is the axis offset that CheckSpacedOffsets compares
    /// against, and axisT is the axis polyline that CheckOffsets and NudgeAxisVertices edit.
    /// </summary>
    private sealed class DrawingContext2
    {
        public double BaseY;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId PolylineId;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId MainTrenchId;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId PairTrenchId;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId CableLineOne;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId CableLineTwo;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId CableLineThree;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId CableLineFour;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId SideTrenchId;
        public double BaseElevation;
        public Autodesk.AutoCAD.DatabaseServices.ObjectId axisT;
        public double OffsetReference;
        public Commands.CommandContext Owner;

        /// <summary>
        /// Creates a three-vertex polyline in model space on the layer returned by
        /// Drawing.EnsureLayer, writes a KlLineRecord for it with the given name, 4 cores and
        /// section 95, commits, and returns the new id.
        /// </summary>
        internal Autodesk.AutoCAD.DatabaseServices.ObjectId CreateMarkerPolyline(string name, double yOffset, double xExtra)
        {
            using Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction();
            BlockTableRecord blockTableRecord = (BlockTableRecord)transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Owner.Parent.Context.Context.db), OpenMode.ForWrite);
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline = new Autodesk.AutoCAD.DatabaseServices.Polyline
            {
                LayerId = Drawing.EnsureLayer(Owner.Parent.Context.Context.db, transaction, StringTable.qJ(), 6)
            };
            // The marker runs horizontally at BaseY + yOffset to X = 60 + xExtra, then turns to a fixed
            // BaseY + 25. For example, yOffset = 10 and xExtra = 5 give (0, BaseY+10), (65, BaseY+10), (65,
            // BaseY+25).
            polyline.AddVertexAt(0, new Autodesk.AutoCAD.Geometry.Point2d(0.0, BaseY + yOffset), 0.0, 0.0, 0.0);
            polyline.AddVertexAt(1, new Autodesk.AutoCAD.Geometry.Point2d(60.0 + xExtra, BaseY + yOffset), 0.0, 0.0, 0.0);
            polyline.AddVertexAt(2, new Autodesk.AutoCAD.Geometry.Point2d(60.0 + xExtra, BaseY + 25.0), 0.0, 0.0, 0.0);
            // AppendEntity must run first, because it assigns the ObjectId that the KlLineRecord
            // below stores; AddNewlyCreatedDBObject then registers the entity with the
            // transaction.
            Autodesk.AutoCAD.DatabaseServices.ObjectId result = blockTableRecord.AppendEntity(polyline);
            transaction.AddNewlyCreatedDBObject(polyline, true);
            // The line record is written in the same transaction as the polyline, so Commit saves
            // both together.
            CableLayout.WriteLine(transaction, new KlLineRecord
            {
                Id = result,
                Name = name,
                Mark = StringTable.aeQ(),
                Cores = 4,
                Section = 95
            });
            transaction.Commit();
            return result;
        }

        /// <summary>
        /// Reports the polyline length in metres, the members of the trench that holds
        /// MainTrenchId, and the names of check rows. lengthM is the drawing length times
        /// MetersPerUnit, or times 1 when that setting is null; for example, 120 units at 0.5 gives
        /// 60.
        /// </summary>
        internal string BuildSummary(out double lengthM, out int rowCount, out bool sharedTrench)
        {
            using Autodesk.AutoCAD.DatabaseServices.Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(Owner.Parent.Context.Context.db, transaction, Owner.Parent.Context.Settings);
            lengthM = ((Autodesk.AutoCAD.DatabaseServices.Polyline)transaction.GetObject(PolylineId, OpenMode.ForRead)).Length * (Owner.Parent.Context.Settings.MetersPerUnit ?? 1.0);
            TrenchRecord trenchRecord = Enumerable.FirstOrDefault<TrenchRecord>(plan.Trenches, ContainsMainTrench);
            // sharedTrench is true only when the trench that contains MainTrenchId also lists
            // PairTrenchId; it is false when no trench contains MainTrenchId.
            sharedTrench = trenchRecord != null && trenchRecord.Members.Contains(PairTrenchId);
            // Takes column 0 of every check row whose column 2 is "В", keeping their order;
            // rowCount is the size of this list.
            List<string> rowNames = Enumerable.ToList<string>(Enumerable.Select<string[], string>(Enumerable.Where(CableLayout.Checks(Owner.Parent.Context.Context.db, transaction, Owner.Parent.Context.Settings).Rows, (string[] row) => row[2] == "В" || row[2] == "В"), (string[] row) => row[0]));
            rowCount = rowNames.Count;
            // The first line is the length in F format. The second line is the trench member names
            // joined by "|", or "Т-" when no trench holds MainTrenchId. The row names follow, one
            // per line. string.Join writes a member with no plan line as an empty entry.
            string summary = $"К={lengthM:F}{Environment.NewLine}" + (trenchRecord == null ? "Т-" : string.Join("|", Enumerable.Select<Autodesk.AutoCAD.DatabaseServices.ObjectId, string>(trenchRecord.Members, (Autodesk.AutoCAD.DatabaseServices.ObjectId id) => plan.Line(id)?.Name))) + $"{Environment.NewLine}" + string.Join(Environment.NewLine, rowNames);
            transaction.Commit();
            return summary;
        }

        internal bool ContainsMainTrench(TrenchRecord trench)
        {
            return trench.Members.Contains(MainTrenchId);
        }

        /// <summary>
        /// Builds a one-line report about the trench that holds CableLineOne. Settings come from
        /// ProjectSettings.Load on the database, while the other methods here use Owner's Settings.
        /// Enumerable.First throws if no trench contains CableLineOne.
        /// </summary>
        internal string BuildSectionReport(out int layoutCount, out int axisCount, out int rowCount, out bool pairedTest, out string segmentText)
        {
            Commands.TrenchSegmentFilter2 filter = new Commands.TrenchSegmentFilter2();
            using (Autodesk.AutoCAD.DatabaseServices.Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                ProjectSettings projectSettings = ProjectSettings.Load(Owner.Parent.Context.Context.db);
                KlPlan plan = CableLayout.Plan(Owner.Parent.Context.Context.db, transaction, projectSettings);
                TrenchRecord trenchRecord = Enumerable.First(plan.Trenches, HasLineOne);
                filter.TrenchKey = CableLayout.HandleOf(trenchRecord.Id);
                // layoutCount defaults to 1 when the plan has no layout under this trench's handle
                // key.
                layoutCount = (plan.Layouts.TryGetValue(filter.TrenchKey, out Ixdavel.Core.Kl.LayoutResult layout) ? layout.Count : 1);
                // axisCount counts the distinct AxisOffsetMm values among this trench's segments
                // that carry cables. For example, offsets 0, 0 and 150 give 2.
                axisCount = Enumerable.Count(Enumerable.Distinct(Enumerable.Select(Enumerable.Where(plan.Segments, filter.MatchesTrench), (Ixdavel.Core.Kl.TrenchSegment seg) => seg.AxisOffsetMm)));
                // mine must be filled before the row count below, because IsMatchingRow reads it.
                filter.mine = new string[4] { "/2", "/2pn", "/4", "/4pn" };
                rowCount = Enumerable.Count(CableLayout.Checks(Owner.Parent.Context.Context.db, transaction, projectSettings).Rows, filter.IsMatchingRow);
                // pairedTest is true if any id from CollectPairedLineIds is one of the four cable
                // lines.
                pairedTest = Enumerable.Any(Commands.CollectPairedLineIds(Owner.Parent.Context.Context.db, transaction, projectSettings), this.IsCableLine);
                Ixdavel.Core.Kl.TrenchSegment trenchSegment = KlSection.SegmentAt(plan, CableLineOne, 50.0, out TrenchSettings trenchSettings, out string error);
                // Slot is shown one-based, so Slot 0 of 2 prints as "1/2". When SegmentAt finds no
                // segment at station 50 on CableLineOne, the text is "-".
                segmentText = ((trenchSegment != null) ? $"{trenchSegment.Title} {trenchSegment.Slot + 1}/{trenchSegment.Slots} ос={trenchSegment.AxisOffsetMm:F1} {trenchSegment.CableCount}" : "-");
                // The report ends with the names of the plan sections that belong to the same
                // trench key, one per line.
                string result = $"Z-12_В_2слоя={layoutCount}  фрагментов={axisCount}  планИК/анал={rowCount} планИК_ос50_споростомС={pairedTest}  сечEdit={segmentText} {string.Join(Environment.NewLine, Enumerable.Select(Enumerable.Where(plan.Sections, filter.MatchesSection), (Ixdavel.Core.Kl.TkSection sec) => sec.Name))}";
                transaction.Commit();
                return result;
            }
        }

        /// <summary>
        /// Predicate for the trench whose members include CableLineOne. IncludesLineOne,
        /// ListsLineOne and ContainsLineOne below do the same test.
        /// </summary>
        internal bool HasLineOne(TrenchRecord trench)
        {
            return trench.Members.Contains(this.CableLineOne);
        }

        /// <summary>
        /// True when id equals any of CableLineOne through CableLineFour.
        /// </summary>
        internal bool IsCableLine(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            if (!(id == this.CableLineOne) && !(id == this.CableLineTwo) && !(id == this.CableLineThree))
            {
                return id == this.CableLineFour;
            }

            return true;
        }

        internal bool IncludesLineOne(TrenchRecord trench)
        {
            return trench.Members.Contains(this.CableLineOne);
        }

        internal bool ListsLineOne(TrenchRecord trench)
        {
            return trench.Members.Contains(this.CableLineOne);
        }

        /// <summary>
        /// Picks the trench whose members include SideTrenchId.
        /// </summary>
        internal bool ContainsSideTrench(TrenchRecord trench)
        {
            return trench.Members.Contains(this.SideTrenchId);
        }

        internal bool ContainsLineOne(TrenchRecord trench)
        {
            return trench.Members.Contains(this.CableLineOne);
        }

        /// <summary>
        /// Uses its own transaction, so it reads the state that earlier transactions committed. For
        /// example, if the curve is at Y = BaseElevation + 12.5 at X = 30, then station 30 returns
        /// 12.5.
        /// </summary>
        internal double MeasureOffset(Autodesk.AutoCAD.DatabaseServices.ObjectId lineId, double station)
        {
            using Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction();
            // Projecting along Y from a point at X = station reads the curve's height at that X. The
            // result is that height minus BaseElevation.
            Autodesk.AutoCAD.Geometry.Point3d closest = ((Autodesk.AutoCAD.DatabaseServices.Polyline)transaction.GetObject(lineId, OpenMode.ForRead)).GetClosestPointTo(new Autodesk.AutoCAD.Geometry.Point3d(station, this.BaseElevation + 50.0, 0.0), new Autodesk.AutoCAD.Geometry.Vector3d(0.0, 1.0, 0.0), false);
            double result = closest.Y - this.BaseElevation;
            transaction.Commit();
            return result;
        }

        /// <summary>
        /// Moves every axis vertex whose X is within 0.5 of 50 by dy in Y. For example, vertices at
        /// X 49.7 and 50.4 move and a vertex at 50.6 does not. If no vertex is that close, nothing
        /// changes.
        /// </summary>
        internal void NudgeAxisVertices(double dy)
        {
            using Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction();
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline = (Autodesk.AutoCAD.DatabaseServices.Polyline)transaction.GetObject(axisT, OpenMode.ForWrite);
            for (int i = 0; i < polyline.NumberOfVertices; i++)
            {
                Autodesk.AutoCAD.Geometry.Point2d point2dAt = polyline.GetPoint2dAt(i);
                if (Math.Abs(point2dAt.X - 50.0) < 0.5)
                {
                    polyline.SetPointAt(i, new Autodesk.AutoCAD.Geometry.Point2d(point2dAt.X, point2dAt.Y + dy));
                }
            }
            transaction.Commit();
        }

        /// <summary>
        /// Edits the axis, re-runs the layout following trench edits, then requires every cable to
        /// follow the axis at each station in stations.
        /// </summary>
        internal string CheckOffsets(string label, Action<Autodesk.AutoCAD.DatabaseServices.Polyline> edit, double[] stations)
        {
            // The edit is committed in its own transaction before the sync, so SyncDrawingLayers
            // sees the changed axis.
            using (Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                edit((Autodesk.AutoCAD.DatabaseServices.Polyline)transaction.GetObject(axisT, OpenMode.ForWrite));
                transaction.Commit();
            }
            // FollowTrenchEdits is a static flag on CableLayout. The finally block clears it even
            // when the sync throws, so later plan reads run with it off.
            CableLayout.FollowTrenchEdits = true;
            try
            {
                Commands.SyncDrawingLayers(Owner.Parent.Context.Context.db, Owner.Parent.Context.Settings);
            }
            finally
            {
                CableLayout.FollowTrenchEdits = false;
            }
            List<string> failures = new List<string>();
            double axisOffset;
            ObjectId lineId;
            string lineName;
            // For each station, the axis offset is measured once, and each of the four cables must
            // be within 0.05 of it. The failure text measures the cable again to show its value.
            foreach (double station in stations)
            {
                axisOffset = this.MeasureOffset(axisT, station);
                string name = "Z-12аСтСвлой";
                lineId = this.CableLineOne;
                lineName = name;
                if (Math.Abs(this.MeasureOffset(lineId, station) - axisOffset) > 0.05)
                {
                    failures.Add($"{lineName}@{station}={this.MeasureOffset(lineId, station):F1} (ось {axisOffset:F1})");
                }
                name = "Z-12аВнСн2";
                lineId = this.CableLineTwo;
                lineName = name;
                if (Math.Abs(this.MeasureOffset(lineId, station) - axisOffset) > 0.05)
                {
                    failures.Add($"{lineName}@{station}={this.MeasureOffset(lineId, station):F1} (ось {axisOffset:F1})");
                }
                name = "Z-12бСтСвлой";
                lineId = this.CableLineThree;
                lineName = name;
                if (Math.Abs(this.MeasureOffset(lineId, station) - axisOffset) > 0.05)
                {
                    failures.Add($"{lineName}@{station}={this.MeasureOffset(lineId, station):F1} (ось {axisOffset:F1})");
                }
                name = "Z-12бВнСн2";
                lineId = this.CableLineFour;
                lineName = name;
                if (Math.Abs(this.MeasureOffset(lineId, station) - axisOffset) > 0.05)
                {
                    failures.Add($"{lineName}@{station}={this.MeasureOffset(lineId, station):F1} (ось {axisOffset:F1})");
                }
            }
            // ListUnusedItems must return an empty string for the run to count as clean.
            string analytics = Commands.ListUnusedItems(Owner.Parent.Context.Context.db, Owner.Parent.Context.Settings);
            int fragmentCount;
            bool reserveConflict;
            using (Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                KlPlan plan = CableLayout.Plan(Owner.Parent.Context.Context.db, transaction, Owner.Parent.Context.Settings);
                // The axis layout is looked up by the axis handle; a missing entry counts as 1
                // fragment, and the check expects exactly 2.
                fragmentCount = ((!plan.Layouts.TryGetValue(CableLayout.HandleOf(axisT), out Ixdavel.Core.Kl.LayoutResult layout)) ? 1 : layout.Count);
                // reserveConflict is true when any plan warning contains both "конфликт" and
                // "дальше".
                reserveConflict = plan.Warnings.Any((string w) => w.Contains("конфликт") && w.Contains("дальше"));
                transaction.Commit();
            }
            string report = $"{label}: {((failures.Count == 0) ? "OK" : string.Join("; ", failures))} аналитика={analytics} фрагментов={fragmentCount} (норма=2) осталось=не_вписывается_в_запас:{reserveConflict}";
            // One combined condition covers offsets, analytics, fragment count and reserve
            // conflict, and the full report is passed to Require as its message.
            Commands.Require(failures.Count == 0 && analytics.Length == 0 && fragmentCount == 2 && !reserveConflict, "ждал чистый прогон: " + report);
            return report;
        }

        /// <summary>
        /// Opens no transaction of its own: pl must already be open for write, as it is in the edit
        /// delegates that CheckOffsets and CheckSpacedOffsets pass in.
        /// </summary>
        internal void AddVertexAtOffset(Autodesk.AutoCAD.DatabaseServices.Polyline pl, double x, double dy)
        {
            Autodesk.AutoCAD.Geometry.Point3d onCurve = pl.GetClosestPointTo(new Autodesk.AutoCAD.Geometry.Point3d(x, BaseElevation + 50.0, 0.0), new Autodesk.AutoCAD.Geometry.Vector3d(0.0, 1.0, 0.0), false);
            // GetClosestPointTo with a Y direction finds the curve at drawing X = x. Taking the
            // floor of its parameter plus one inserts the vertex after the segment holding that
            // point. For example, parameter 1.4 gives index 2, between vertices 1 and 2.
            int index = (int)Math.Floor(pl.GetParameterAtPoint(onCurve)) + 1;
            // The new vertex is shifted dy in Y from the curve, so it puts a kink of that height
            // into the polyline.
            pl.AddVertexAt(index, new Autodesk.AutoCAD.Geometry.Point2d(onCurve.X, onCurve.Y + dy), 0.0, 0.0, 0.0);
        }

        /// <summary>
        /// Edit delegate that adds a +3 kink at X=75.
        /// </summary>
        internal void AddStandardVertex(Autodesk.AutoCAD.DatabaseServices.Polyline pl)
        {
            AddVertexAtOffset(pl, 75.0, 3.0);
        }

        /// <summary>
        /// Adds a -2 kink at X=88, then a +2 kink at X=25. Each call works out its insertion index
        /// from the current curve, so adding the first vertex does not throw off the index of the
        /// second.
        /// </summary>
        internal void AddPairedVertices(Autodesk.AutoCAD.DatabaseServices.Polyline pl)
        {
            AddVertexAtOffset(pl, 88.0, -2.0);
            AddVertexAtOffset(pl, 25.0, 2.0);
        }

        /// <summary>
        /// Edits CableLineFour rather than the axis, re-runs the layout, then checks the axis shift
        /// at station and cable-to-axis alignment around it.
        /// </summary>
        internal string CheckSpacedOffsets(string label, Action<Autodesk.AutoCAD.DatabaseServices.Polyline> edit, double station, double shift)
        {
            // Unlike CheckOffsets, this edits CableLineFour rather than axisT, and commits before
            // the sync.
            using (Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction())
            {
                edit((Autodesk.AutoCAD.DatabaseServices.Polyline)transaction.GetObject(CableLineFour, OpenMode.ForWrite));
                transaction.Commit();
            }
            // A new FollowLog is set before the sync, then taken and reset to null after it, so
            // the log holds only the entries from this sync.
            CableLayout.FollowLog = new List<string>();
            CableLayout.FollowTrenchEdits = true;
            try
            {
                Commands.SyncDrawingLayers(Owner.Parent.Context.Context.db, Owner.Parent.Context.Settings);
            }
            finally
            {
                CableLayout.FollowTrenchEdits = false;
            }
            List<string> followLog = CableLayout.FollowLog;
            CableLayout.FollowLog = null;
            List<string> failures = new List<string>();
            double axisOffset = MeasureOffset(axisT, station);
            // The axis at station must have moved by shift from OffsetReference, within 0.05.
            if (Math.Abs(axisOffset - OffsetReference - shift) > 0.05)
            {
                failures.Add($"осьНиз@{station}={axisOffset - OffsetReference:F1} (отдаю {shift:F1}");
            }
            // Checks 5 units on each side of station as well as station itself; station 80 gives
            // 75, 80 and 85. The axis is measured again at each check station, not taken from one
            // reading.
            double[] checkStations = new[] { station - 5.0, station, station + 5.0 };
            foreach (double checkStation in checkStations)
            {
                string name = "Z-12аСтСвлой";
                ObjectId lineId = CableLineOne;
                string lineName = name;
                if (Math.Abs(MeasureOffset(lineId, checkStation) - MeasureOffset(axisT, checkStation)) > 0.05)
                {
                    failures.Add($"{lineName}@{checkStation}={MeasureOffset(lineId, checkStation):F1} (ось {MeasureOffset(axisT, checkStation):F1})");
                }
                name = "Z-12аВнСн2";
                lineId = CableLineTwo;
                lineName = name;
                if (Math.Abs(MeasureOffset(lineId, checkStation) - MeasureOffset(axisT, checkStation)) > 0.05)
                {
                    failures.Add($"{lineName}@{checkStation}={MeasureOffset(lineId, checkStation):F1} (ось {MeasureOffset(axisT, checkStation):F1})");
                }
                name = "Z-12бСтСвлой";
                lineId = CableLineThree;
                lineName = name;
                if (Math.Abs(MeasureOffset(lineId, checkStation) - MeasureOffset(axisT, checkStation)) > 0.05)
                {
                    failures.Add($"{lineName}@{checkStation}={MeasureOffset(lineId, checkStation):F1} (ось {MeasureOffset(axisT, checkStation):F1})");
                }
                name = "Z-12бВнСн2";
                lineId = CableLineFour;
                lineName = name;
                if (Math.Abs(MeasureOffset(lineId, checkStation) - MeasureOffset(axisT, checkStation)) > 0.05)
                {
                    failures.Add($"{lineName}@{checkStation}={MeasureOffset(lineId, checkStation):F1} (ось {MeasureOffset(axisT, checkStation):F1})");
                }
            }
            // As in CheckOffsets, a non-empty ListUnusedItems result counts as a failure.
            string analytics = Commands.ListUnusedItems(Owner.Parent.Context.Context.db, Owner.Parent.Context.Settings);
            string report = $"{label}: {((failures.Count == 0) ? "полка=В_осемьИзмен /2" : string.Join("; ", failures))} аналитика={analytics}";
            // The Require message adds vertex dumps of CableLineFour and the axis, plus the
            // FollowLog entries that contain "инсты".
            Commands.Require(failures.Count == 0 && analytics.Length == 0, "полка≈4 см ждалась при спуске конца осьНиз+5: " + report + $" журнал={this.DescribeVertices(CableLineFour)};{this.DescribeVertices(axisT)} журнал=" + string.Join("|", Enumerable.Where(followLog, (string s) => s.Contains("инсты"))));
            return report;
        }


        /// <summary>
        /// Lists every vertex as "(x,y)" with one decimal place, separated by spaces, for example
        /// "(0.0,10.0) (65.0,10.0)".
        /// </summary>
        internal string DescribeVertices(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            using Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction();
            Autodesk.AutoCAD.DatabaseServices.Polyline p = (Autodesk.AutoCAD.DatabaseServices.Polyline)transaction.GetObject(id, OpenMode.ForRead);
            string result = string.Join(" ", Enumerable.Select(Enumerable.Range(0, p.NumberOfVertices), (int i) => $"({p.GetPoint2dAt(i).X:F1},{p.GetPoint2dAt(i).Y:F1})"));
            transaction.Commit();
            return result;
        }

        /// <summary>
        /// Edit delegate that adds a +1.5 kink at X=60.
        /// </summary>
        internal void AddSixtyVertex(Autodesk.AutoCAD.DatabaseServices.Polyline pl)
        {
            AddVertexAtOffset(pl, 60.0, 1.5);
        }

        /// <summary>
        /// Moves only the last vertex of CableLineFour by dy in Y, in its own committed
        /// transaction. For example, (120, 30) with dy -2 becomes (120, 28).
        /// </summary>
        internal void OffsetLastVertex(double dy)
        {
            using Transaction transaction = Owner.Parent.Context.Context.db.TransactionManager.StartTransaction();
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline = (Autodesk.AutoCAD.DatabaseServices.Polyline)transaction.GetObject(CableLineFour, OpenMode.ForWrite);
            int index = polyline.NumberOfVertices - 1;
            Autodesk.AutoCAD.Geometry.Point2d point2dAt = polyline.GetPoint2dAt(index);
            polyline.SetPointAt(index, new Autodesk.AutoCAD.Geometry.Point2d(point2dAt.X, point2dAt.Y + dy));
            transaction.Commit();
        }
    }
}
