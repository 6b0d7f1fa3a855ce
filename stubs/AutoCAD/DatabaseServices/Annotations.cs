// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>An entity given by a list of points (solids, wipeouts, hatch boundaries, leaders): extents and transforms work on them.</summary>
    public abstract class PointEntity : Entity
    {
        /// <summary>
        /// Entities keep their geometry as a point list or as named values held by the Entity base,
        /// and extents and transforms work on those points. Curves are approximated by straight
        /// segments, so several results are simpler here than in AutoCAD.
        /// </summary>
        internal Items<Point3d> Pts => List<Point3d>("Points");
        public override Extents3d? Bounds => BoxOf(Pts);
        public override void TransformBy(Matrix3d m) { WillChange(); for (int i = 0; i < Pts.Count; i++) Pts[i] = Pts[i].TransformBy(m); }
    }

    public class DBPoint : Entity
    {
        public DBPoint() { }
        public DBPoint(Point3d position) { Position = position; }
        public Point3d Position { get => Get(Point3d.Origin); set => Set(value); }
        public double Thickness { get => Get(0.0); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public override Extents3d? Bounds => new Extents3d(Position, Position);
        public override void TransformBy(Matrix3d m) => Position = Position.TransformBy(m);
    }

    /// <summary>A filled triangle or quadrilateral (AutoCAD's corner order: 0,1,3,2 around).</summary>
    public class Solid : PointEntity
    {
        public Solid() { }
        public Solid(Point3d pointer1, Point3d pointer2, Point3d pointer3) : this(pointer1, pointer2, pointer3, pointer3) { }
        public Solid(Point3d pointer1, Point3d pointer2, Point3d pointer3, Point3d pointer4) { Pts.AddRange(new[] { pointer1, pointer2, pointer3, pointer4 }); }
        public Point3d GetPointAt(short index) => Pts[index];
        public void SetPointAt(short index, Point3d value) { WillChange(); Pts[index] = value; }
        public double Thickness { get => Get(0.0); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
    }

    /// <summary>A masking polygon (the frame's vertices, first repeated at the end).</summary>
    public class Wipeout : PointEntity
    {
        /// <summary>
        /// The normal is ignored and every vertex gets Z 0 in this stub, while AutoCAD places the
        /// frame in the plane of the given normal.
        /// </summary>
        public void SetFrom(Point2dCollection pointSet, Vector3d normal)
        {
            WillChange(); Pts.Clear();
            foreach (Point2d p in pointSet) Pts.Add(new Point3d(p.X, p.Y, 0));
        }
        public bool Frame { get => Get<bool>(); set => Set(value); }
    }

    public class Viewport : Entity
    {
        public Point3d CenterPoint { get => Get(Point3d.Origin); set => Set(value); }
        public double Width { get => Get(100.0); set => Set(value); }
        public double Height { get => Get(100.0); set => Set(value); }
        public Point2d ViewCenter { get => Get(Point2d.Origin); set => Set(value); }
        public double ViewHeight { get => Get(100.0); set => Set(value); }
        public Point3d ViewTarget { get => Get(Point3d.Origin); set => Set(value); }
        public Vector3d ViewDirection { get => Get(Vector3d.ZAxis); set => Set(value); }
        public double TwistAngle { get => Get(0.0); set => Set(value); }
        public double CustomScale { get => ViewHeight == 0 ? 1 : Height / ViewHeight; set => ViewHeight = Height / value; }
        public bool On { get => Get(true); set => Set(value); }
        public bool Locked { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// This is always 2 here, whatever the viewport, while in AutoCAD each viewport has its own
        /// number.
        /// </summary>
        public int Number => 2;
        public override Extents3d? Bounds => new Extents3d(CenterPoint - new Vector3d(Width / 2, Height / 2, 0), CenterPoint + new Vector3d(Width / 2, Height / 2, 0));
        /// <summary>
        /// Only the center moves here; in AutoCAD a scaling transform also changes the viewport's
        /// width and height.
        /// </summary>
        public override void TransformBy(Matrix3d m) => CenterPoint = CenterPoint.TransformBy(m);
    }

    public class Xline : Curve
    {
        public Point3d BasePoint { get => Get(Point3d.Origin); set => Set(value); }
        public Vector3d UnitDir { get => Get(Vector3d.XAxis); set => Set(value.GetNormal()); }
        /// <summary>Taken as a long line through the base point (1e8 each way) for the curve functions.</summary>
        internal override List<Seg> Segs() => new List<Seg> { Seg.Line(BasePoint - UnitDir * 1e8, BasePoint + UnitDir * 1e8, -1e8, 2e8) };
        public override Extents3d? Bounds => null;
        public override void TransformBy(Matrix3d m) { var b = BasePoint.TransformBy(m); UnitDir = (BasePoint + UnitDir).TransformBy(m) - b; BasePoint = b; }
    }

    public class Ray : Curve
    {
        public Point3d BasePoint { get => Get(Point3d.Origin); set => Set(value); }
        public Vector3d UnitDir { get => Get(Vector3d.XAxis); set => Set(value.GetNormal()); }
        internal override List<Seg> Segs() => new List<Seg> { Seg.Line(BasePoint, BasePoint + UnitDir * 1e8, 0, 1e8) };
        public override Extents3d? Bounds => null;
        public override void TransformBy(Matrix3d m) { var b = BasePoint.TransformBy(m); UnitDir = (BasePoint + UnitDir).TransformBy(m) - b; BasePoint = b; }
    }

    /// <summary>A spline through its fit points, taken as the polyline through them.</summary>
    public class Spline : Curve
    {
        public Spline() { }
        /// <summary>
        /// The order and the fit tolerance are ignored in this stub, while AutoCAD uses them to
        /// shape the curve.
        /// </summary>
        public Spline(Point3dCollection fitPoints, int order, double fitTolerance) { foreach (Point3d p in fitPoints) List<Point3d>("FitPoints").Add(p); }
        internal override List<Seg> Segs()
        {
            var p = List<Point3d>("FitPoints");
            return Enumerable.Range(0, Math.Max(1, p.Count - 1)).Select(i => Seg.Line(p[i], p[Math.Min(i + 1, p.Count - 1)], i, 1)).ToList();
        }
        public override void TransformBy(Matrix3d m) { var p = List<Point3d>("FitPoints"); WillChange(); for (int i = 0; i < p.Count; i++) p[i] = p[i].TransformBy(m); }
    }

    public enum HatchPatternType { UserDefined = 0, PreDefined = 1, CustomDefined = 2 }
    [Flags] public enum HatchLoopTypes { Default = 0, External = 1, Polyline = 2, Derived = 4, Textbox = 8, Outermost = 16, NotClosed = 32, SelfIntersecting = 64, TextIsland = 128, Duplicate = 256 }

    /// <summary>A hatch: pattern settings and boundary loops (each the outline of a boundary object or a polyline's vertices).</summary>
    public class Hatch : PointEntity
    {
        public string PatternName { get => Get("SOLID"); }
        public void SetHatchPattern(HatchPatternType patternType, string patternName) { Set(patternType, "PatternType"); Set(patternName, nameof(PatternName)); }
        public double PatternScale { get => Get(1.0); set => Set(value); }
        public bool Associative { get => Get<bool>(); set => Set(value); }
        public double Elevation { get => Get(0.0); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public int NumberOfLoops => Get(0);

        /// <summary>Adds a loop from boundary objects: the outline of curves (arcs in 16 steps), the box of other entities.</summary>
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjectIds)
        {
            WillChange();
            List<int>("LoopStarts").Add(Pts.Count);
            foreach (ObjectId id in dbObjectIds)
            {
                if (id.Slot?.Obj is Curve c)
                    foreach (var s in c.Segs())
                        for (int k = 0; k < (s.IsArc ? 16 : 1); k++) Pts.Add(s.At(k / (s.IsArc ? 16.0 : 1.0)));
                else if (id.Slot?.Obj is Entity e && e.Bounds is Extents3d x)
                    Pts.AddRange(new[] { x.MinPoint, new Point3d(x.MaxPoint.X, x.MinPoint.Y, x.MinPoint.Z), x.MaxPoint, new Point3d(x.MinPoint.X, x.MaxPoint.Y, x.MinPoint.Z) });
            }
            Set(NumberOfLoops + 1, nameof(NumberOfLoops));
        }
        /// <summary>
        /// The bulges and the loop type are ignored, so bulged edges become straight here, while
        /// AutoCAD draws them as arcs.
        /// </summary>
        public void AppendLoop(HatchLoopTypes loopType, Point2dCollection vertices, DoubleCollection bulges)
        {
            WillChange();
            List<int>("LoopStarts").Add(Pts.Count);
            foreach (Point2d p in vertices) Pts.Add(new Point3d(p.X, p.Y, Elevation));
            Set(NumberOfLoops + 1, nameof(NumberOfLoops));
        }
        /// <summary>
        /// This does nothing in this stub; AutoCAD computes the hatch's pattern lines or fill from
        /// its loops.
        /// </summary>
        public void EvaluateHatch(bool underEstimateNumLines) { }
        public HatchLoop GetBoundaryLoop(int loopIndex)
        {
            var starts = List<int>("LoopStarts");
            int from = starts[loopIndex], to = loopIndex + 1 < starts.Count ? starts[loopIndex + 1] : Pts.Count;
            return new HatchLoop(Pts.Skip(from).Take(to - from).ToList());
        }
        /// <summary>
        /// This is one shoelace sum over the points of all loops taken as a single polygon, so for
        /// a hatch with islands it differs from AutoCAD, which subtracts them.
        /// </summary>
        public double Area
        {
            get { double a = 0; var p = Pts; for (int i = 0; i < p.Count; i++) { var q = p[(i + 1) % p.Count]; a += p[i].X * q.Y - q.X * p[i].Y; } return Math.Abs(a) / 2; }
        }
    }

    /// <summary>One boundary loop of a hatch (its outline points).</summary>
    public class HatchLoop
    {
        readonly List<Point3d> points;
        internal HatchLoop(List<Point3d> points) { this.points = points; }
        public LoopBounds BoundingBox => new LoopBounds(Entity.BoxOf(points) ?? new Extents3d(Point3d.Origin, Point3d.Origin));
    }

    /// <summary>The box around a hatch loop.</summary>
    public struct LoopBounds
    {
        internal LoopBounds(Extents3d box) { MinPoint = box.MinPoint; MaxPoint = box.MaxPoint; }
        public Point3d MinPoint { get; }
        public Point3d MaxPoint { get; }
        public Point3d CenterPoint => MinPoint + (MaxPoint - MinPoint) / 2;
    }

    /// <summary>A dimension: its text (override or the measurement), style and the points of the derived kinds.</summary>
    public abstract class Dimension : PointEntity
    {
        public string DimensionText { get => Get(""); set => Set(value ?? ""); }
        public ObjectId DimensionStyle { get => Get<ObjectId>(); set => Set(value); }
        public Point3d TextPosition { get => Get(Point3d.Origin); set => Set(value); }
        public double TextRotation { get => Get(0.0); set => Set(value); }
        public bool UsingDefaultTextPosition { get => Get(true); set => Set(value); }
        public ObjectId TextStyleId { get => Get<ObjectId>(); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public double Elevation { get => Get(0.0); set => Set(value); }
        public abstract double Measurement { get; }
        public ObjectId Dimtxsty { get => Get<ObjectId>(); set => Set(value); }
        public int Dimtfill { get => Get(0); set => Set(value); }
        public double HorizontalRotation { get => Get(0.0); set => Set(value); }
        /// <summary>
        /// This does nothing here; AutoCAD rebuilds the dimension's block of lines, arrows and
        /// text.
        /// </summary>
        public void RecomputeDimensionBlock(bool forceUpdate) { }
        public string Prefix { get => Get(""); set => Set(value); }
        public string Suffix { get => Get(""); set => Set(value); }
        public override Extents3d? Bounds { get { var b = BoxOf(Pts.Append(TextPosition)); return b; } }
        public override void TransformBy(Matrix3d m) { base.TransformBy(m); TextPosition = TextPosition.TransformBy(m); }
    }

    /// <summary>Points: XLine1Point, XLine2Point, DimLinePoint.</summary>
    public class AlignedDimension : Dimension
    {
        public AlignedDimension() { Pts.AddRange(new[] { Point3d.Origin, Point3d.Origin, Point3d.Origin }); }
        public AlignedDimension(Point3d xLine1Point, Point3d xLine2Point, Point3d dimLinePoint, string dimText, ObjectId dimStyle)
        { Pts.AddRange(new[] { xLine1Point, xLine2Point, dimLinePoint }); DimensionText = dimText; DimensionStyle = dimStyle; TextPosition = dimLinePoint; }
        public Point3d XLine1Point { get => Pts[0]; set { WillChange(); Pts[0] = value; } }
        public Point3d XLine2Point { get => Pts[1]; set { WillChange(); Pts[1] = value; } }
        public Point3d DimLinePoint { get => Pts[2]; set { WillChange(); Pts[2] = value; } }
        public double Oblique { get => Get(0.0); set => Set(value); }
        public override double Measurement => XLine1Point.DistanceTo(XLine2Point);
    }

    /// <summary>Measures along the Rotation direction.</summary>
    public class RotatedDimension : AlignedDimension
    {
        public RotatedDimension() { }
        public RotatedDimension(double rotation, Point3d line1Point, Point3d line2Point, Point3d dimLinePoint, string dimensionText, ObjectId dimensionStyle)
            : base(line1Point, line2Point, dimLinePoint, dimensionText, dimensionStyle) { Rotation = rotation; }
        public double Rotation { get => Get(0.0); set => Set(value); }
        public override double Measurement => Math.Abs((XLine2Point - XLine1Point).DotProduct(new Vector3d(Math.Cos(Rotation), Math.Sin(Rotation), 0)));
    }

    /// <summary>The angle between two lines (XLine1Start-XLine1End, XLine2Start-XLine2End).</summary>
    public class LineAngularDimension2 : Dimension
    {
        public LineAngularDimension2() { Pts.AddRange(new Point3d[5]); }
        public LineAngularDimension2(Point3d xLine1Start, Point3d xLine1End, Point3d xLine2Start, Point3d xLine2End, Point3d arcPoint, string dimensionText, ObjectId dimensionStyle)
        { Pts.AddRange(new[] { xLine1Start, xLine1End, xLine2Start, xLine2End, arcPoint }); DimensionText = dimensionText; DimensionStyle = dimensionStyle; TextPosition = arcPoint; }
        public Point3d XLine1Start { get => Pts[0]; set { WillChange(); Pts[0] = value; } }
        public Point3d XLine1End { get => Pts[1]; set { WillChange(); Pts[1] = value; } }
        public Point3d XLine2Start { get => Pts[2]; set { WillChange(); Pts[2] = value; } }
        public Point3d XLine2End { get => Pts[3]; set { WillChange(); Pts[3] = value; } }
        public override double Measurement => (XLine1End - XLine1Start).GetAngleTo(XLine2End - XLine2Start);
    }

    /// <summary>A leader: its vertices, arrow at the first.</summary>
    public class Leader : PointEntity
    {
        public Point3d VertexAt(int index) => Pts[index];
        public Point3d StartPoint => Pts[0];
        public Point3d EndPoint => Pts[^1];
        public ObjectId Annotation { get => Get<ObjectId>(); set => Set(value); }
        public ObjectId DimensionStyle { get => Get<ObjectId>(); set => Set(value); }
    }

    public enum ContentType { NoneContent = 0, BlockContent = 1, MTextContent = 2, ToleranceContent = 3 }
    public enum LeaderDirectionType { UnknownLeader = 0, LeftLeader = 1, RightLeader = 2, TopLeader = 3, BottomLeader = 4 }
    public enum TextAttachmentType { AttachmentTopOfTop = 0, AttachmentMiddleOfTop = 1, AttachmentBottomOfTop = 2, AttachmentBottomOfTopLine = 3, AttachmentMiddle = 4, AttachmentMiddleOfBottom = 5, AttachmentBottomOfBottom = 6, AttachmentBottomLine = 7, AttachmentAllLine = 8, AttachmentCenter = 9, AttachmentLinedCenter = 10 }
    public enum TextAngleType { ParallelToBlock = 0, InsertAngle = 1, HorizontalAngle = 2, AlwaysRightReadingAngle = 3 }

    /// <summary>A multileader: leader lines (each a list of vertices, the last at the landing) and an MText content.</summary>
    public class MLeader : Entity
    {
        Items<Items<Point3d>> Lines => List<Items<Point3d>>("LeaderLines");

        public ContentType ContentType { get => Get(ContentType.MTextContent); set => Set(value); }
        public MText MText { get => Get<MText>()?.Clone() as MText; set => Set(value == null ? null : (MText)value.Clone()); }
        public Point3d TextLocation { get => MText?.Location ?? Point3d.Origin; set { var t = MText ?? new MText(); t.Location = value; MText = t; } }
        public double TextHeight { get => Get(2.5); set => Set(value); }
        public ObjectId TextStyleId { get => Get<ObjectId>(); set => Set(value); }
        public double ArrowSize { get => Get(2.5); set => Set(value); }
        public double LandingGap { get => Get(0.5); set => Set(value); }
        public bool EnableDogleg { get => Get(true); set => Set(value); }
        public bool EnableLanding { get => Get(true); set => Set(value); }
        public TextAngleType TextAngleType { get => Get(TextAngleType.HorizontalAngle); set => Set(value); }
        public TextAttachmentType TextAttachmentType { get => Get(TextAttachmentType.AttachmentMiddle); set => Set(value); }
        /// <summary>
        /// The direction is ignored and one attachment serves all sides here, while AutoCAD keeps
        /// separate ones for left and right leaders.
        /// </summary>
        public void SetTextAttachmentType(TextAttachmentType type, LeaderDirectionType direction) => TextAttachmentType = type;
        public double Scale { get => Get(1.0); set => Set(value); }

        /// <summary>
        /// The leader index is ignored, so every line goes into one list here, while AutoCAD adds
        /// the line to the given leader.
        /// </summary>
        public int AddLeaderLine(int leaderIndex) { WillChange(); Lines.Add(new Items<Point3d>()); return Lines.Count - 1; }
        public int AddLeaderLine(Point3d point) { int i = AddLeaderLine(0); Lines[i].Add(point); return i; }
        public Point3d GetFirstVertex(int leaderLineIndex) => Lines[leaderLineIndex][0];
        public void SetFirstVertex(int leaderLineIndex, Point3d point) { WillChange(); Lines[leaderLineIndex][0] = point; }
        public Point3d GetVertex(int leaderLineIndex, int index) => Lines[leaderLineIndex][index];

        public override Extents3d? Bounds
        {
            get
            {
                var pts = Lines.SelectMany(l => l).ToList();
                if (ContentType == ContentType.MTextContent && MText?.Bounds is Extents3d t) { pts.Add(t.MinPoint); pts.Add(t.MaxPoint); }
                return BoxOf(pts);
            }
        }
        public override void TransformBy(Matrix3d m)
        {
            WillChange();
            foreach (var l in Lines) for (int i = 0; i < l.Count; i++) l[i] = l[i].TransformBy(m);
            var t = MText; if (t != null) { t.TransformBy(m); MText = t; }
        }
        internal override IEnumerable<Entity> ExplodeParts()
        {
            var list = new List<Entity>();
            foreach (var l in Lines) for (int i = 0; i + 1 < l.Count; i++) list.Add(new Line(l[i], l[i + 1]));
            if (ContentType == ContentType.MTextContent && MText != null) list.Add(MText);
            foreach (var e in list) e.SetPropertiesFrom(this);
            return list;
        }
    }

    /// <summary>The order entities of a block are drawn in (last on top); entities it does not list follow in the block's order.</summary>
    public class DrawOrderTable : DBObject
    {
        Items<ObjectId> Order => List<ObjectId>("Order");
        internal BlockTableRecord Block => (BlockTableRecord)OwnerId.Slot.Obj;

        /// <summary>
        /// The SORTENTS mask is ignored in this stub.
        /// </summary>
        public ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask)
        {
            var live = Block.ToList();
            var set = new HashSet<ObjectId>(live);
            var result = Order.Where(set.Contains).ToList();
            var listed = new HashSet<ObjectId>(result);
            result.AddRange(live.Where(id => !listed.Contains(id)));
            return new ObjectIdCollection(result);
        }
        void Reorder(Func<List<ObjectId>, List<ObjectId>> change)
        {
            var full = GetFullDrawOrder(0).ToList();
            WillChange(); Order.Clear(); Order.AddRange(change(full));
        }
        public void MoveToTop(ObjectIdCollection objectIds) => Reorder(l => l.Where(id => !objectIds.Contains(id)).Concat(l.Where(objectIds.Contains)).ToList());
        public void MoveToBottom(ObjectIdCollection objectIds) => Reorder(l => l.Where(objectIds.Contains).Concat(l.Where(id => !objectIds.Contains(id))).ToList());
        public void MoveBelow(ObjectIdCollection objectIds, ObjectId target) => Reorder(l =>
        {
            var rest = l.Where(id => !objectIds.Contains(id)).ToList();
            rest.InsertRange(Math.Max(0, rest.IndexOf(target)), l.Where(objectIds.Contains));
            return rest;
        });
    }

}
