/*
 * Nested helper classes of Drawing hold the state that predicates, selectors and label-placement
 * steps need when querying pole, span, route and text records. The caller fills each object's
 * public fields first, and its methods then read those fields. Several classes test candidate
 * label squares against the shared _spanTexts list of placed text boxes. RouteDimensionWriter also
 * adds angle dimensions to the drawing and appends each new text box to that list.
 */
using App.Text;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Geo;
using Ixdavel.Core.Placement;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Acad;

public static partial class Drawing
{
    private sealed partial class PoleReadFilter
    {
        /// <summary>
        /// True when FeedChecks.Read finds data for the tuple's third element through this object's
        /// Transaction; the first two elements are ignored.
        /// </summary>
        internal bool HasPoleRecord((KlLineRecord, PoleRecord, ObjectId) f)
        {
            return FeedChecks.Read(Transaction, f.Item3) != null;
        }
    }

    private sealed class PoleMatchFilter
    {
        public PoleRecord data;
        public Func<VruRecord, bool> VruPredicate;
        public Func<KlLineRecord, bool> KlLinePredicate;

        internal bool MatchesVru(VruRecord x)
        {
            // A VRU record matches when this pole is either its pole or its meter pole.
            return x.PoleId == data.Id || x.MeterPoleId == data.Id;
        }

        internal bool MatchesKlLine(KlLineRecord x)
        {
            // A line matches when this pole is at either of its ends.
            return x.StartId == data.Id || x.EndId == data.Id;
        }
    }

    private sealed class RouteFilter
    {
        public ObjectId start;
        public Polyline RoutePolyline;

        /// <summary>
        /// The start pole always gives false. Any other pole gives true when its RouteId is this
        /// polyline, is null, or refers to an erased object.
        /// </summary>
        internal bool IsOffRouteOrErased((PoleRecord, double) x)
        {
            if (x.Item1.Id == start) return false;
            return x.Item1.RouteId == RoutePolyline.ObjectId
                || x.Item1.RouteId.IsNull
                || x.Item1.RouteId.IsErased;
        }
    }

    private sealed class RouteNoteContext
    {
        public RouteInfo route;
        public ProjectSettings Settings;
        public Func<SpanRecord, bool> SpanPredicate;

        internal bool IsSmallTrunk(SpanRecord x)
        {
            // Passes the span's section to SmallTrunk along with this route and the settings.
            return SmallTrunk(route, x.Section, Settings);
        }
    }

    private sealed class LongSpanFilter
    {
        public double MinLength;

        internal bool IsLongSpan(SpanRecord x)
        {
            // Lengths exceeding MinLength by 0.005 or less do not count; with MinLength 50, a span
            // of 50.004 is rejected and one of 50.006 is accepted.
            return x.LengthM > MinLength + 0.005;
        }
    }

    private sealed class LinePoleContext
    {
        public ObjectId start;
        public Polyline RoutePolyline;

        internal bool IsCandidatePole((PoleRecord, double) x)
        {
            // Accepts the start pole unconditionally, plus any pole on this polyline, with a null
            // route, or with an erased route.
            return x.Item1.Id == start
                || x.Item1.RouteId == RoutePolyline.ObjectId
                || x.Item1.RouteId.IsNull
                || x.Item1.RouteId.IsErased;
        }

        internal double DistanceOf((PoleRecord, double) x)
        {
            // The start pole gets -1, so ordering ascending by this key places it before every
            // pole whose distance is zero or more.
            return x.Item1.Id == start ? -1.0 : x.Item2;
        }
    }

    private sealed class PoleSectionMapper
    {
        public ObjectId start;
        public Polyline RoutePolyline;

        internal bool HasSectionAfter((PoleRecord, double) x)
        {
            // DistanceAndSection reads SectionAfter.Value, which throws when there is no value, so
            // it depends on this filter running first.
            return x.Item1.Id != start && x.Item1.SectionAfter.HasValue;
        }

        internal (double, int) DistanceAndSection((PoleRecord, double) x)
        {
            // The pole is flattened to the polyline's elevation, and the closest point is taken
            // without extending the polyline. GetDistAtPoint then measures from the polyline
            // start; a pole 3 units beside a straight route at 40 along it yields 40.
            Point3d onRoute = RoutePolyline.GetClosestPointTo(
                new Point3d(x.Item1.Position.X, x.Item1.Position.Y, RoutePolyline.Elevation), false);
            return (RoutePolyline.GetDistAtPoint(onRoute), x.Item1.SectionAfter.Value);
        }

        internal void AddVertsText(Dictionary<string, string> x)
        {
            x[StringTable.CKq()] = VertsText(RoutePolyline);
        }
    }

    private sealed class RouteDimensionWriter
    {
        public HashSet<string> hidden;
        public string routeHandle;
        public ProjectSettings Settings;
        public double ArmLength;
        public ObjectId dimStyle;
        public Database Database;
        public ObjectId layer;
        public BlockTableRecord space;
        public Transaction Transaction;
        public int count;
        public PoleRecord head;
        public List<(PoleRecord, double)> PoleOffsets;
        public RouteInfo routeR;
        public double signedOffset;

        internal bool IsHiddenKey(string x, string y)
        {
            return hidden.Contains(x + StringTable.GetString150() + routeHandle + StringTable.GetString150() + y);
        }

        /// <summary>
        /// Adds no dimension when the pole's key is hidden, either direction has zero length, or
        /// the turn is nearly straight or nearly reversed. Otherwise the text radius comes from
        /// probing along the angle bisector.
        /// </summary>
        internal void AddAngularDimension(Point3d vertex, Vector3d dirIn, Vector3d dirOut, PoleRecord pole)
        {
            var heightHolder = new TextHeightHolder();
            string number = pole.Number;
            if (IsHiddenKey(StringTable.cIB(), pole.Id.Handle.ToString())) return;
            // A zero-length vector has no normal, so these are rejected before GetNormal.
            if (dirIn.Length < 1e-9 || dirOut.Length < 1e-9) return;

            dirIn = dirIn.GetNormal();
            dirOut = dirOut.GetNormal();
            double angleDeg = dirIn.GetAngleTo(dirOut) * 180.0 / Math.PI;
            // For example, a 0.5° or 179.5° turn produces no dimension.
            if (angleDeg < 1.0 || angleDeg > 179.0) return;

            // The sum of two unit vectors points along the bisector; it only vanishes for opposite
            // directions.
            Vector3d bisector = dirIn + dirOut;
            if (bisector.Length < 1e-9) return;
            bisector = bisector.GetNormal();

            heightHolder.Height = Settings.ToUnits(Settings.TextHeightM);
            double radius = ArmLength;
            bool found = false;
            // Probes run from ArmLength to twice ArmLength in steps of half the text height. With
            // ArmLength 10 and height 2 that is 10, 11, …, 20. When _spanTexts is null the loop is
            // skipped and radius stays ArmLength.
            for (double probe = ArmLength; probe <= 2.0 * ArmLength + 1e-9 && _spanTexts != null; probe += heightHolder.Height / 2.0)
            {
                var filter = new LabelBoxFilter
                {
                    TextSizeHolder = heightHolder,
                    box = GetSquareCorners(vertex + bisector * probe, heightHolder.Height)
                };
                // A probe is chosen only when no placed text satisfies the filter against the
                // square at that probe.
                if (!_spanTexts.Any(filter.IsFreeOverlapping))
                {
                    radius = probe;
                    found = true;
                    break;
                }
            }
            // The dimension is still placed at ArmLength, but a note naming the pole number is
            // recorded.
            if (!found)
                SpanLabelNotes.Add(StringTable.DuW() + number + StringTable.Duw());

            Point3d textPoint = vertex + bisector * radius;
            // Both arms end at radius, so the arc passes through textPoint on the bisector.
            var dim = new LineAngularDimension2(vertex, vertex + dirIn * radius, vertex, vertex + dirOut * radius,
                                                textPoint, StringTable.GetString30(), dimStyle);
            dim.SetDatabaseDefaults(Database);
            dim.DimensionStyle = dimStyle;
            dim.LayerId = layer;
            dim.TextPosition = textPoint;
            dim.UsingDefaultTextPosition = false;
            double viewAngle = DrawingMath.GetViewAngle(Database);
            // Rotates the text to match a non-zero view angle so it reads upright in the view.
            if (viewAngle != 0.0) dim.TextRotation = viewAngle;

            space.AppendEntity(dim);
            Transaction.AddNewlyCreatedDBObject(dim, true);
            // Records the route and pole handles on the new dimension.
            NzStore.Write(Transaction, dim, StringTable.ph(), new Dictionary<string, string>
            {
                [StringTable.Text1033()] = routeHandle,
                [StringTable.chY()] = pole.Id.Handle.ToString()
            }, ObjectId.Null);
            // Registering the text square makes later probes treat this dimension's text as
            // occupied.
            _spanTexts?.Add((dim.ObjectId, GetSquareCorners(textPoint, heightHolder.Height)));
            count++;
        }

        internal bool IsNotHead((PoleRecord, double) x)
        {
            return x.Item1.Id != head.Id;
        }

        internal void AddSignedOffsetTag(Dictionary<string, string> x)
        {
            // The invariant culture keeps the decimal separator independent of the machine's
            // locale.
            x[StringTable.amk()] = signedOffset.ToString(StringTable.Qm(), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Held by reference, so the writer and every LabelBoxFilter it creates see the same height.
    /// </summary>
    private sealed class TextHeightHolder
    {
        public double Height;
    }

    private sealed class LabelBoxFilter
    {
        public Point2d[] box;
        public TextHeightHolder TextSizeHolder;

        internal bool IsFreeOverlapping((ObjectId, Point2d[]) o)
        {
            // Erased entries never count. The margin is 0.3 of the text height, e.g. 0.75 for a
            // height of 2.5.
            return !o.Item1.IsErased && AreSeparated(box, o.Item2, 0.3 * TextSizeHolder.Height);
        }
    }

    private sealed class BranchAngleSelector
    {
        public Vector3d branchDir;

        internal double AngleToBranch(Vector3d x)
        {
            // GetAngleTo returns an unsigned angle between 0 and π.
            return x.GetAngleTo(branchDir);
        }
    }

    private sealed class SpanLabelSet
    {
        public List<SpanRecord> recs;
        public RouteDimensionWriter DimensionWriter;

        internal string WireTextAt(int index)
        {
            // Returns the fallback string when the index is past the span list, or when that span
            // does not start at the pole at the same index in PoleOffsets.
            if (index >= recs.Count || recs[index].From.Id != DimensionWriter.PoleOffsets[index].Item1.Id)
                return StringTable.GetString30();
            return recs[index].WireText.Replace(StringTable.Fc(), StringTable.aAL());
        }
    }

    private sealed class CircuitLabelSelector
    {
        public int Index;
        public SpanLabelSet Parent;

        internal string CircuitLabel(RouteCircuit x)
        {
            RouteDimensionWriter writer = Parent.DimensionWriter;
            // Circuit 1 uses the section of the span at Index when that span exists; other
            // circuits use their own section. Trim removes surrounding whitespace from the joined
            // text.
            return (writer.routeR.Line(x.Number).LineName + StringTable.GetString53()
                + CircuitWireText(writer.routeR, x.Number,
                    x.Number == 1 && Index < Parent.recs.Count ? Parent.recs[Index].Section : x.Section,
                    writer.Settings)).Trim();
        }
    }

    private sealed class LabelPlacement
    {
        public MText text;

        internal bool IsOwnText((ObjectId, Point2d[]) o)
        {
            return o.Item1 == text.ObjectId;
        }

        internal bool IsOwnTextId((ObjectId, Point2d[]) o)
        {
            return o.Item1 == text.ObjectId;
        }
    }

    private sealed class RouteScan
    {
        public ObjectId routeId;
        public Transaction Transaction;

        internal bool IsNotRoute(ObjectId x)
        {
            return x != routeId;
        }

        internal ObjectId ResolveStartPole(ObjectId x)
        {
            // The cast throws when the object is not a Polyline.
            return StartPoleOf(Transaction, (Polyline)Transaction.GetObject(x, OpenMode.ForRead));
        }

        internal bool IsOtherRoute(ObjectId x)
        {
            return x != routeId;
        }

        internal Polyline GetRoutePolyline(ObjectId x)
        {
            return (Polyline)Transaction.GetObject(x, OpenMode.ForRead);
        }
    }

    private sealed class OutsideSegmentFilter
    {
        public Point3d StartPoint;
        public Point3d EndPoint;
        public Func<Point3d, bool> Predicate;

        internal bool IsOutsideSegment(Point3d x)
        {
            var point = new Point2d(x.X, x.Y);
            // True only when the point is more than 1e-6 from both ends in plan; Z is ignored.
            return point.GetDistanceTo(new Point2d(StartPoint.X, StartPoint.Y)) > 1e-6
                && point.GetDistanceTo(new Point2d(EndPoint.X, EndPoint.Y)) > 1e-6;
        }
    }

    private sealed class HalfHeightHolder
    {
        public double Height;
    }

    private sealed class LabelOverlapFilter
    {
        public Point2d[] Box;
        public HalfHeightHolder HeightHolder;

        internal bool IsOverlapping((ObjectId, Point2d[]) o)
        {
            // Same test as LabelBoxFilter, but with a half-height margin.
            return !o.Item1.IsErased && AreSeparated(Box, o.Item2, 0.5 * HeightHolder.Height);
        }
    }

    private sealed class NearPointFilter
    {
        public Point3d Location;
        public double Tolerance;

        internal bool IsWithinTolerance(Point3d x)
        {
            // The tolerance is inclusive and Z is ignored.
            return new Point2d(x.X, x.Y).GetDistanceTo(new Point2d(Location.X, Location.Y)) <= Tolerance;
        }
    }

    private sealed class TextHolder
    {
        public MText text;
        public double Height;
    }

    private sealed class ProbeAttempt
    {
        public Point2d[] Box;
        public Point2d[] along;
        public TextHolder TextHolder;

        internal bool IsCollidingText((ObjectId, Point2d[]) o)
        {
            // A text collides when it is not this text and not erased, and it either fails the box
            // test with a half-height margin, or is nearly aligned with this text and fails the
            // along-box test with zero margin.
            return o.Item1 != TextHolder.text.ObjectId
                && !o.Item1.IsErased
                && (AreSeparated(Box, o.Item2, 0.5 * TextHolder.Height)
                    || IsNearlyAligned(DrawingMath.GetTextAngle(TextHolder.text), o.Item2) && AreSeparated(along, o.Item2, 0.0));
        }
    }

    private sealed class AxisProjection
    {
        public Vector2d axis;

        internal double AxisCoordinate(Point2d x)
        {
            // Dot product with the point's position vector; with axis (1,0), point (3,4) gives 3.
            // The four methods compute the same value.
            return axis.DotProduct(x.GetAsVector());
        }

        internal double AxisOffset(Point2d x)
        {
            return axis.DotProduct(x.GetAsVector());
        }

        internal double AxisPosition(Point2d x)
        {
            return axis.DotProduct(x.GetAsVector());
        }

        internal double AxisDistance(Point2d x)
        {
            return axis.DotProduct(x.GetAsVector());
        }
    }

    private sealed class RotationMapper
    {
        public Matrix2d rot;

        internal Point2d Rotate(Point2d x)
        {
            return x.TransformBy(rot);
        }
    }

    private sealed class SpanLabelWindow
    {
        public Transaction Transaction;
        public Func<ObjectId, bool> Predicate;

        internal bool IsUnlabeled(ObjectId x)
        {
            // Only MText with stored data can count; it counts when the data lacks the key. Other
            // objects, or MText without data, give false.
            if (Transaction.GetObject(x, OpenMode.ForRead) is MText text)
            {
                Dictionary<string, string> data = NzStore.Read(Transaction, text);
                if (data != null)
                    return !data.ContainsKey(StringTable.Ckv());
            }
            return false;
        }
    }

    private struct PlacementHolder
    {
        public PlacementResult result;
    }

    private struct BlockBuildContext
    {
        public BlockTableRecord BlockRecord;
        public Transaction Transaction;
    }

    private struct Bounds
    {
        public double Left;
        public double Right;
        public double Bottom;
        public double Top;
    }

    private static class DistanceNormSource
    {
        /// <summary>
        /// Static field shared by every caller, so a resolver assigned once applies everywhere.
        /// </summary>
        public static Func<GeoKind, DistanceNorm> NormResolver;
    }

    private struct AttributeBag
    {
        public Dictionary<string, string> Tags;
    }

    private struct OverlapContext
    {
        public List<Polyline> SeenRoutes;
        public double Tolerance;
    }
}
