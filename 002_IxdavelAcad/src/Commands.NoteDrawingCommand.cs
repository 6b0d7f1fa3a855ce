/*
 * Helper objects that draw and check cable routes, kerbs, trenches and poles in a CAD database.
 * The builders turn meter-style coordinates into drawing points offset by OriginX, add polylines
 * on ensured layers and read back counts, lengths and pole lists. ClearanceContext creates cable
 * lines, finds the trench and segment for a line and reports expected-versus-actual rows through
 * its row callback. PlacementContext creates routes with poles, finds and edits poles, and can
 * extend a route before placing poles. Read-only methods use open-close transactions that are
 * never committed, and write methods commit their own transaction, except where the caller
 * supplies one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using CoreLabels = Ixdavel.Core.Kl;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed class RouteGeometryBuilder
    {
        public double OriginX;
        public ProjectSettings Settings;
        public Database Database;
        public ObjectId poly;

        internal Point2d ToPoint(double x, double y)
        {
            // Only x is shifted by OriginX, and only after unit conversion, so (2, 3) becomes
            // (OriginX + ToUnits(2), ToUnits(3)).
            return new Point2d(OriginX + Settings.ToUnits(x), Settings.ToUnits(y));
        }

        internal ObjectId EnsureLayerId(string layer, ref SketchTransactionHolder holder)
        {
            return Drawing.EnsureLayer(Database, holder.tr, layer, 7);
        }

        internal ObjectId AppendPolyline(string layer, bool closed, Point2d[] points, ref SketchTransactionHolder holder, ref ModelSpaceHolderMf space)
        {
            // Vertices are added in array order, and Closed joins the last vertex back to the
            // first.
            var pl = new Polyline { LayerId = EnsureLayerId(layer, ref holder), Closed = closed };
            for (int i = 0; i < points.Length; i++)
                pl.AddVertexAt(i, points[i], 0, 0, 0);
            var id = space.ModelSpace.AppendEntity(pl);
            // This uses the caller's transaction, so the polyline persists only if the caller
            // commits.
            holder.tr.AddNewlyCreatedDBObject(pl, true);
            return id;
        }

        internal string DescribeLayerLines(string layer)
        {
            using var tr = Database.TransactionManager.StartOpenCloseTransaction();
            var lines = Kerbs.LayerLines(Database, tr, layer, out string errors);
            // The error text follows the separator only when it is non-empty; otherwise
            // GetString30 is appended after the count.
            return $"{StringTable.KerbLinesLabel()}{lines.Count}" + (errors.Length > 0 ? " · " + errors : StringTable.GetString30());
        }

        internal string DescribePart(double from, double to)
        {
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                // The poly field must already hold a curve id, because the points between from and
                // to are cut from that curve.
                List<Point2d> part = Kerbs.Part((Curve)tr.GetObject(poly, OpenMode.ForRead), from, to);
                return string.Join("\n", part.Select(FormatDistance));
            }
        }

        internal string FormatDistance(Point2d p)
        {
            // Distance is measured from OriginX and scaled by MetersPerUnit, which defaults to 1
            // when null. For example, X = OriginX + 250 with MetersPerUnit 0.001 formats 0.25.
            return App.Num((p.X - OriginX) * Settings.MetersPerUnit.GetValueOrDefault(1d), StringTable.MeterFormat());
        }

        internal int CountLines()
        {
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                return Kerbs.All(Database, tr, Settings).Count;
            }
        }
    }

    private sealed class QuantityContext
    {
        public DocTable all;

        internal string ReadSecondColumn(int row)
        {
            // Column index 1 is read, so a row or column outside the table throws.
            return all.Rows[row][1];
        }
    }

    private sealed class SegmentContext2
    {
        public CoreLabels.TrenchSegment Segment;

        internal bool IsInSegmentTrench(KlLineRecord line)
        {
            // The handle is joined to the prefix and compared with the segment's TrenchId by exact
            // string equality.
            return StringTable.TrenchIdPrefix() + CableLayout.HandleOf(line.Id) == Segment.TrenchId;
        }
    }

    private sealed class ClearanceContext
    {
        public double OriginX;
        public ProjectSettings Settings;
        public Database Database;
        public CoreLabels.KlNorms Norms;
        public Action<string, string, string, string> row;
        public KlLineRecord Line34;

        internal Point2d ToPoint(double x, double y)
        {
            return new Point2d(OriginX + Settings.ToUnits(x), Settings.ToUnits(y));
        }

        internal KlLineRecord CreateLine(Transaction tr, BlockTableRecord space, Point2d from, Point2d to)
        {
            var pl = new Polyline { LayerId = Drawing.EnsureLayer(Database, tr, StringTable.CableLayerName(), 6) };
            pl.AddVertexAt(0, from, 0, 0, 0);
            pl.AddVertexAt(1, to, 0, 0, 0);
            pl.ConstantWidth = CableLayout.LineWidth(Settings);
            // The name comes from NextLineName on the same transaction. The mark, 4 cores and
            // section 95 are fixed values, not taken from settings.
            var line = new KlLineRecord { Name = CableLayout.NextLineName(Database, tr), Mark = StringTable.DefaultCableMark(), Cores = 4, Section = 95 };
            // Id must be set from AppendEntity before BindEnds and WriteLine, which use the
            // record.
            line.Id = space.AppendEntity(pl);
            tr.AddNewlyCreatedDBObject(pl, true);
            CableLayout.BindEnds(Database, tr, pl, line, Settings, false);
            CableLayout.WriteLine(tr, line);
            return line;
        }

        internal (TrenchRecord, CoreLabels.TrenchSegment, string) ReadTrenchSection(ObjectId lineId)
        {
            var finder = new TrenchFinder2 { lineId = lineId };
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                KlPlan plan = CableLayout.Plan(Database, tr, Settings);
                // This takes the first trench whose members include the line, or null when none
                // does.
                finder.Trench14 = plan.Trenches.FirstOrDefault(finder.ContainsLine);
                // Only segments of that trench with at least two cables count, and the longest one
                // wins. With no trench or no such segment the result is null.
                CoreLabels.TrenchSegment segment = finder.Trench14 == null
                    ? null
                    : plan.Segments.Where(finder.IsSegmentOfTrench).OrderByDescending(s => DelegateCache.Instance.GetTrenchLength(s)).FirstOrDefault();
                // The default text is kept whenever there is no segment or no matching dimension.
                string dimText = StringTable.GetString30();
                if (segment is not null && finder.Trench14 != null)
                {
                    var dimFilter = new SectionDimFilter
                    {
                        sec = CoreLabels.TrenchSectionBuilder.Build(segment, Norms, KlSection.Rules(finder.Trench14.Settings), null, null, null)
                    };
                    // This picks the first non-vertical dimension at LineAtMm 0, and only if the
                    // section has more than one cable.
                    dimText = dimFilter.sec.Dims.FirstOrDefault(dimFilter.IsVerticalCableDim)?.Text ?? StringTable.GetString30();
                }
                return (finder.Trench14, segment, dimText);
            }
        }

        internal void WriteTrenchRows(string label, ObjectId lineId, int gapMm, bool expectWarning)
        {
            var (trench, segment, dimText) = ReadTrenchSection(lineId);
            // If the trench or segment is missing, a single trench row is written and every other
            // check is skipped.
            if (trench == null || segment is null)
            {
                row(label, StringTable.TrenchRowLabel(), StringTable.YesText(), StringTable.NoText());
                return;
            }
            row(label, StringTable.ClearanceRowLabel(), gapMm.ToString(CultureInfo.InvariantCulture), trench.Settings.ClearMm.ToString(CultureInfo.InvariantCulture));
            row(label, StringTable.DimRowLabel(), gapMm.ToString(CultureInfo.InvariantCulture), dimText);
            // Needed width is the cable occupancy plus one gap between each pair of cables. For
            // example, three cables of 40 with gapMm 70 give 120 + 2 × 70 = 260.
            double needed = segment.Cables.Sum(c => DelegateCache.Instance.GetOccupancyArea(c)) + (segment.CableCount - 1) * gapMm;
            string widthText;
            // The 0.5 tolerance lets WidthMm 259.5 pass against 260. A too-narrow width is still
            // reported as OK when the segment has no Type and a warning matches marker S.
            if (!(segment.WidthMm + 0.5 >= needed)
                && (segment.Type is not null || !segment.Warnings.Any(DelegateCache.Instance.ContainsMarkerS)))
                widthText = $"{StringTable.WidthPrefix()}{segment.WidthMm}{StringTable.WidthSeparator()}{App.Num(needed, StringTable.GetString342())}";
            else
                widthText = StringTable.OkText();
            row(label, StringTable.WidthRowLabel(), StringTable.OkText(), widthText);
            // The cable count is capped at 6 for the factor lookup, and a null factor falls back
            // to 1.
            double factor = Norms.AmpacityFactor(Math.Min(segment.CableCount, 6), gapMm, out _).GetValueOrDefault(1d);
            row(label, StringTable.AmpacityRowLabel(), App.Num(factor, StringTable.FactorFormat()), App.Num(segment.AmpacityK.GetValueOrDefault(1d), StringTable.FactorFormat()));
            // The expected flag is compared with whether any segment warning matches marker W.
            row(label, StringTable.WarningRowLabel(), expectWarning ? StringTable.YesText() : StringTable.NoText(),
                segment.Warnings.Any(DelegateCache.Instance.ContainsMarkerW) ? StringTable.YesText() : StringTable.NoText());
        }

        internal double MeasureLength(KlLineRecord line)
        {
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                return ((Polyline)tr.GetObject(line.Id, OpenMode.ForRead)).Length;
            }
        }

        internal bool ContainsLine(TrenchRecord trench)
        {
            // This checks Line34, not the lineId held by TrenchFinder2.
            return trench.Members.Contains(Line34.Id);
        }
    }

    private sealed class TrenchFinder2
    {
        public ObjectId lineId;
        public TrenchRecord Trench14;

        internal bool ContainsLine(TrenchRecord trench)
        {
            return trench.Members.Contains(lineId);
        }

        internal bool IsSegmentOfTrench(CoreLabels.TrenchSegment segment)
        {
            // Trench14 must be set first. ReadTrenchSection only calls this after checking that it
            // is non-null.
            return segment.TrenchId == CableLayout.HandleOf(Trench14.Id) && !(segment.CableCount < 2);
        }
    }

    private sealed class SectionDimFilter
    {
        public CoreLabels.TrenchSection sec;

        internal bool IsVerticalCableDim(CoreLabels.SectionDim dim)
        {
            // This is true only for non-vertical dimensions at LineAtMm 0, and only when the
            // section holds more than one cable.
            return !dim.Vertical && dim.LineAtMm == 0d && sec.Cables.Count > 1;
        }
    }

    private sealed class PoleReader2
    {
        public OpenCloseTransaction Transaction;

        internal PoleRecord ReadPole(ObjectId id)
        {
            // Transaction must be set and still open when this is called.
            return Drawing.ReadPole(Transaction, id);
        }
    }

    private sealed class PoleRouteBuilder
    {
        public double OriginX;
        public ProjectSettings Settings;
        public Database Database;
        public PoleRecord mid;

        internal Point3d ToPoint3d(double x, double y)
        {
            // Z is always 0, and only x gets the OriginX offset.
            return new Point3d(OriginX + Settings.ToUnits(x), Settings.ToUnits(y), 0d);
        }

        internal ObjectId CreateRouteFromPoints(Point3d[] points)
        {
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForWrite);
                var pl = new Polyline { LayerId = Drawing.EnsureLayer(Database, tr, StringTable.RouteLayerName(), 5) };
                for (int i = 0; i < points.Length; i++)
                    pl.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
                ObjectId routeId = space.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                Drawing.MarkRoute(tr, pl, 50, false, default, 4);
                // Poles are placed after the route is marked. If anything throws before Commit,
                // disposing the transaction abandons the route and its poles.
                Drawing.PlacePoles(Database, tr, routeId, Settings, true, 1, out _, out _, false, null, null, null, null, null);
                tr.Commit();
                return routeId;
            }
        }

        internal List<PoleRecord> RoutePoles(ObjectId routeId)
        {
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                // Poles are sorted by the tuple's value before the records are taken out.
                return Drawing.OwnPolesOnRoute(Database, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), Settings)
                    .OrderBy(DelegateCache.Instance.GetTupleValue)
                    .Select(DelegateCache.Instance.GetTuplePoleRecord)
                    .ToList();
            }
        }

        internal int CountRoutes()
        {
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                return Drawing.AllRoutes(Database, tr).Count();
            }
        }

        internal List<string> FindMatchingSlack(string prefix, string suffix)
        {
            var matcher = new PrefixMatcher2 { Prefix = prefix, Suffix = suffix };
            using (var tr = Database.TransactionManager.StartOpenCloseTransaction())
            {
                // This keeps only the slack messages that start with the prefix-and-suffix key.
                return Slack.Check(Database, tr, Settings).Where(matcher.StartsWithKey).ToList();
            }
        }

        internal Point3d AlignToMidX(Point3d p)
        {
            // X comes from the mid pole while Y is kept, so mid must be set first.
            return new Point3d(mid.Position.X, p.Y, 0d);
        }

        internal bool IsMidPoleRemark(Remark remark)
        {
            // A remark matches only when it contains both the quoted mid pole number and the
            // lookup string.
            return remark.Text.Contains(StringTable.PoleQuotePrefix() + mid.Number + StringTable.PoleQuoteSuffix())
                && remark.Text.Contains(StringTable.LookupString16443());
        }
    }

    private sealed class PrefixMatcher2
    {
        public string Prefix;
        public string Suffix;

        internal bool StartsWithKey(string text)
        {
            // The key is pole-quote prefix, Prefix, separator and Suffix, matched at the start
            // with ordinal comparison.
            return text.StartsWith(StringTable.PoleQuotePrefix() + Prefix + StringTable.SlackSeparator() + Suffix, StringComparison.Ordinal);
        }
    }

    private sealed class BranchContext2
    {
        public PoleRecord ReferencePole;
        public string lenText;
        public PoleRouteBuilder Owner;

        internal bool IsNearReference(PoleRecord pole)
        {
            // A pole counts as near when it lies closer than ToUnits(0.05) to the reference pole's
            // position.
            return pole.Position.DistanceTo(ReferencePole.Position) < Owner.Settings.ToUnits(0.05);
        }

        internal bool ContainsLengthText(string text)
        {
            // ContainsLengthText needs the length suffix after lenText, whereas ContainsLength
            // accepts bare lenText.
            return text.Contains(lenText + StringTable.LengthSuffix());
        }

        internal bool ContainsLength(string text)
        {
            return text.Contains(lenText);
        }
    }

    private sealed partial class PlacementContext
    {
        public double OriginX;
        public ProjectSettings Settings;
        public Database CadDatabase;
        public string otherMark;
        public ObjectId FirstRoute;
        public ObjectId SecondRoute;
        public PoleRecord FirstPole;
        public PoleRecord SecondPole;
        public Action<PoleRecord> PoleUpdater;

        internal Point2d ToPoint2d(double x, double y)
        {
            return new Point2d(OriginX + Settings.ToUnits(x), Settings.ToUnits(y));
        }

        internal ObjectId CreateRoute(Point2d[] points)
        {
            using (var tr = CadDatabase.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(CadDatabase), OpenMode.ForWrite);
                var pl = new Polyline { LayerId = Drawing.EnsureLayer(CadDatabase, tr, StringTable.RouteLayerName(), 5) };
                for (int i = 0; i < points.Length; i++)
                    pl.AddVertexAt(i, points[i], 0, 0, 0);
                ObjectId routeId = space.AppendEntity(pl);
                tr.AddNewlyCreatedDBObject(pl, true);
                Drawing.MarkRoute(tr, pl, 50, false, default, 4);
                Drawing.PlacePoles(CadDatabase, tr, routeId, Settings, true, 1, out _, out _, false, null, null, null, null, null);
                tr.Commit();
                return routeId;
            }
        }

        internal PoleRecord FindPoleByNumber(ObjectId routeId, string number)
        {
            var matcher = new PoleNumberMatcher2 { routeId = routeId, number = number };
            using (var tr = CadDatabase.TransactionManager.StartOpenCloseTransaction())
            {
                // All poles are read and the first one matching routeId and number is returned.
                // First throws when none matches.
                return Drawing.ReadPoles(CadDatabase, tr, null).First(matcher.Matches);
            }
        }

        internal void UpdatePole(ObjectId poleId, Action<PoleRecord> change)
        {
            using (var tr = CadDatabase.TransactionManager.StartTransaction())
            {
                PoleRecord pole = Drawing.ReadPole(tr, poleId);
                // The caller's change edits the pole read in this transaction, and then UpdatePole
                // writes it back before Commit.
                change(pole);
                Drawing.UpdatePole(CadDatabase, tr, pole, Settings);
                tr.Commit();
            }
        }

        internal (List<string>, List<string>) PlacePolesAlongRoute(ObjectId routeId, double extend)
        {
            using (var tr = CadDatabase.TransactionManager.StartTransaction())
            {
                // When extend is positive, only the last vertex moves, by ToUnits(extend) along X
                // with Y kept. For example, an end at (10, 4) with ToUnits(extend) = 5 becomes
                // (15, 4). Zero or negative values leave the route unchanged.
                if (extend > 0d)
                {
                    var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
                    Point2d end = pl.GetPoint2dAt(pl.NumberOfVertices - 1);
                    pl.SetPointAt(pl.NumberOfVertices - 1, new Point2d(end.X + Settings.ToUnits(extend), end.Y));
                }
                var warnings = new List<string>();
                var messages = new List<string>();
                // PlacePoles fills the two local lists, which are returned as warnings first and
                // then messages.
                Drawing.PlacePoles(CadDatabase, tr, routeId, Settings, true, 1, out _, out _, false, null, messages, null, warnings, null);
                tr.Commit();
                return (warnings, messages);
            }
        }

        internal PoleRecord ReadPoleIfPresent(ObjectId poleId)
        {
            using (var tr = CadDatabase.TransactionManager.StartOpenCloseTransaction())
            {
                // An erased id returns null instead of being read.
                return poleId.IsErased ? null : Drawing.ReadPole(tr, poleId);
            }
        }
    }
}
