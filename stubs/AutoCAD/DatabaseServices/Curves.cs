// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }

        public override Point3d StartPoint { get => Get(Point3d.Origin); set => Set(value); }
        public override Point3d EndPoint { get => Get(Point3d.Origin); set => Set(value); }
        public Vector3d Delta => EndPoint - StartPoint;
        public double Angle => Seg.Norm(Math.Atan2(Delta.Y, Delta.X));
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public double Thickness { get => Get(0.0); set => Set(value); }
        public override bool Closed { get => false; set { } }
        public override double Area => 0;

        internal override List<Seg> Segs() { var l = StartPoint.DistanceTo(EndPoint); return new List<Seg> { Seg.Line(StartPoint, EndPoint, 0, l) }; }
        /// <summary>
        /// Only the two endpoints are transformed in this stub. Normal and Thickness keep their old
        /// values, whereas AutoCAD transforms the whole line, normal included.
        /// </summary>
        public override void TransformBy(Matrix3d m) { StartPoint = StartPoint.TransformBy(m); EndPoint = EndPoint.TransformBy(m); }
        public override void ReverseCurve() { var s = StartPoint; StartPoint = EndPoint; EndPoint = s; }
        internal override IEnumerable<Entity> ExplodeParts() => new[] { (Entity)Clone() };
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var d = Delta; var len = d.Length;
            var right = new Vector3d(d.Y / len, -d.X / len, 0) * offsetDist;
            var copy = (Line)Clone();
            copy.StartPoint = StartPoint + right; copy.EndPoint = EndPoint + right;
            return new DBObjectCollection { copy };
        }
    }

    public class Circle : Curve
    {
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }

        public Point3d Center { get => Get(Point3d.Origin); set => Set(value); }
        public double Radius { get => Get(0.0); set => Set(value); }
        public double Diameter { get => 2 * Radius; set => Radius = value / 2; }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public double Thickness { get => Get(0.0); set => Set(value); }
        public override bool Closed { get => true; set { } }
        public override double Area => Math.PI * Radius * Radius;

        internal override List<Seg> Segs() => new List<Seg> { Seg.Arc(Center, Radius, 0, 2 * Math.PI, 0, 2 * Math.PI) };
        /// <summary>
        /// Only the centre and radius follow the matrix, and Normal stays as it was. The radius
        /// comes from a single rim point along the X direction, so a non-uniform scale still yields
        /// a circle in this stub, where AutoCAD throws eCannotScaleNonUniformly.
        /// </summary>
        public override void TransformBy(Matrix3d m)
        {
            var rim = (Center + Vector3d.XAxis * Radius).TransformBy(m);
            Center = Center.TransformBy(m);
            Radius = Center.DistanceTo(rim);
        }
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            if (Radius + offsetDist <= 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            var c = (Circle)Clone(); c.Radius = Radius + offsetDist;
            return new DBObjectCollection { c };
        }
    }

    /// <summary>A counter-clockwise arc; its parameter is the angle.</summary>
    public class Arc : Curve
    {
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle) { Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; }
        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle) : this(center, radius, startAngle, endAngle) { Normal = normal; }

        public Point3d Center { get => Get(Point3d.Origin); set => Set(value); }
        public double Radius { get => Get(0.0); set => Set(value); }
        public double StartAngle { get => Get(0.0); set => Set(Seg.Norm(value)); }
        public double EndAngle { get => Get(0.0); set => Set(Seg.Norm(value)); }
        public double TotalAngle { get { var a = Seg.Norm(EndAngle - StartAngle); return a == 0 ? 2 * Math.PI : a; } }
        public double Thickness { get => Get(0.0); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public override bool Closed { get => false; set { } }

        internal override List<Seg> Segs() => new List<Seg> { Seg.Arc(Center, Radius, StartAngle, TotalAngle, StartAngle, TotalAngle) };
        public override void TransformBy(Matrix3d m)
        {
            var s = StartPoint.TransformBy(m); var e = EndPoint.TransformBy(m);
            var c = Center.TransformBy(m);
            bool mirrored = m.CoordinateSystem3d.Xaxis.CrossProduct(m.CoordinateSystem3d.Yaxis).Z < 0;
            if (mirrored) (s, e) = (e, s);
            Center = c; Radius = c.DistanceTo(s);
            StartAngle = Math.Atan2(s.Y - c.Y, s.X - c.X); EndAngle = Math.Atan2(e.Y - c.Y, e.X - c.X);
        }
        internal override IEnumerable<Entity> ExplodeParts() => new[] { (Entity)Clone() };
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            if (Radius + offsetDist <= 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            var a = (Arc)Clone(); a.Radius = Radius + offsetDist;
            return new DBObjectCollection { a };
        }
    }

    public class Ellipse : Curve
    {
        public Ellipse() { }
        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        { Center = center; Normal = unitNormal; MajorAxis = majorAxis; RadiusRatio = radiusRatio; StartAngle = startAngle; EndAngle = endAngle; }
        public Point3d Center { get => Get(Point3d.Origin); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public Vector3d MajorAxis { get => Get(Vector3d.XAxis); set => Set(value); }
        public double RadiusRatio { get => Get(1.0); set => Set(value); }
        public double StartAngle { get => Get(0.0); set => Set(value); }
        public double EndAngle { get => Get(2 * Math.PI); set => Set(value); }
        /// <summary>
        /// This stub builds the minor axis by turning the major axis a quarter turn in the XY plane
        /// and ignores Normal. AutoCAD takes it perpendicular to the major axis within the
        /// ellipse's own plane.
        /// </summary>
        public Vector3d MinorAxis => new Vector3d(-MajorAxis.Y, MajorAxis.X, 0) * RadiusRatio;

        /// <summary>The ellipse as 64 straight pieces per turn (parameter: the ellipse's angle parameter).</summary>
        internal override List<Seg> Segs()
        {
            var list = new List<Seg>();
            double a0 = StartAngle, sweep = EndAngle - StartAngle; if (sweep <= 0) sweep += 2 * Math.PI;
            int n = Math.Max(4, (int)Math.Ceiling(64 * sweep / (2 * Math.PI)));
            Point3d P(double t) => Center + MajorAxis * Math.Cos(t) + MinorAxis * Math.Sin(t);
            for (int i = 0; i < n; i++)
                list.Add(Seg.Line(P(a0 + sweep * i / n), P(a0 + sweep * (i + 1) / n), a0 + sweep * i / n, sweep / n));
            return list;
        }
        /// <summary>
        /// Only the centre and major axis are transformed here. Normal keeps its value, unlike
        /// AutoCAD, where the ellipse's plane moves with the matrix.
        /// </summary>
        public override void TransformBy(Matrix3d m)
        {
            var c = Center.TransformBy(m);
            MajorAxis = (Center + MajorAxis).TransformBy(m) - c;
            Center = c;
        }
    }

    public struct PolylineVertex
    {
        public Point2d Point; public double Bulge, StartWidth, EndWidth;
        public PolylineVertex(Point2d point, double bulge, double startWidth, double endWidth) { Point = point; Bulge = bulge; StartWidth = startWidth; EndWidth = endWidth; }
    }


    /// <summary>A lightweight polyline: 2D vertices with bulges and widths at an elevation; its parameter is the vertex index.</summary>
    public class Polyline : Curve
    {
        public Polyline() { }
        public Polyline(int vertices) { }

        Items<PolylineVertex> V => List<PolylineVertex>("Vertices");
        PolylineVertex At(int index) => index >= 0 && index < V.Count ? V[index] : throw new Runtime.Exception(ErrorStatus.InvalidIndex, "eInvalidIndex");

        public int NumberOfVertices => V.Count;
        public override bool Closed { get => Get<bool>(); set => Set(value); }
        public double Elevation { get => Get(0.0); set => Set(value); }
        public Vector3d Normal { get => Get(Vector3d.ZAxis); set => Set(value); }
        public double Thickness { get => Get(0.0); set => Set(value); }
        public bool Plinegen { get => Get<bool>(); set => Set(value); }
        public bool HasBulges => V.Any(v => v.Bulge != 0);
        public double ConstantWidth
        {
            get => V.Count == 0 ? 0 : V[0].StartWidth;
            set { WillChange(); for (int i = 0; i < V.Count; i++) V[i] = new PolylineVertex(V[i].Point, V[i].Bulge, value, value); }
        }

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            WillChange();
            V.Insert(Math.Min(index, V.Count), new PolylineVertex(pt, bulge, startWidth, endWidth));
        }
        public void RemoveVertexAt(int index) { At(index); WillChange(); V.RemoveAt(index); }
        public Point2d GetPoint2dAt(int index) => At(index).Point;
        /// <summary>
        /// This stub puts the 2D vertex at Z = Elevation and ignores Normal. AutoCAD converts the
        /// vertex from the polyline's own coordinate system to world coordinates, so results differ
        /// once Normal is not the Z axis.
        /// </summary>
        public Point3d GetPoint3dAt(int index) { var p = At(index).Point; return new Point3d(p.X, p.Y, Elevation); }
        public void SetPointAt(int index, Point2d pt) { var v = At(index); WillChange(); v.Point = pt; V[index] = v; }
        public double GetBulgeAt(int index) => At(index).Bulge;
        public void SetBulgeAt(int index, double bulge) { var v = At(index); WillChange(); v.Bulge = bulge; V[index] = v; }
        public double GetStartWidthAt(int index) => At(index).StartWidth;
        public double GetEndWidthAt(int index) => At(index).EndWidth;
        public void SetStartWidthAt(int index, double w) { var v = At(index); WillChange(); v.StartWidth = w; V[index] = v; }
        public void SetEndWidthAt(int index, double w) { var v = At(index); WillChange(); v.EndWidth = w; V[index] = v; }
        public void Reset(bool reuse, int vertices) { WillChange(); if (!reuse) V.Clear(); else if (vertices < V.Count) V.RemoveRange(vertices, V.Count - vertices); }

        internal override List<Seg> Segs()
        {
            var list = new List<Seg>();
            int n = V.Count;
            if (n == 0) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eDegenerateGeometry");
            int count = Closed ? n : n - 1;
            for (int i = 0; i < count; i++)
                list.Add(Seg.Bulge(GetPoint3dAt(i), GetPoint3dAt((i + 1) % n), V[i].Bulge, i));
            if (list.Count == 0) list.Add(Seg.Line(GetPoint3dAt(0), GetPoint3dAt(0), 0, 0));
            return list;
        }
        public override Point3d StartPoint { get => GetPoint3dAt(0); set => SetPointAt(0, new Point2d(value.X, value.Y)); }
        public override Point3d EndPoint
        {
            get => Closed ? GetPoint3dAt(0) : GetPoint3dAt(V.Count - 1);
            set => SetPointAt(Closed ? 0 : V.Count - 1, new Point2d(value.X, value.Y));
        }
        public override Extents3d? Bounds => V.Count == 0 ? null : base.Bounds;

        public override void TransformBy(Matrix3d m)
        {
            WillChange();
            var cs = m.CoordinateSystem3d;
            bool mirrored = cs.Xaxis.CrossProduct(cs.Yaxis).Z < 0;
            double scale = cs.Xaxis.Length;
            double z = Elevation;
            for (int i = 0; i < V.Count; i++)
            {
                var p = new Point3d(V[i].Point.X, V[i].Point.Y, z).TransformBy(m);
                V[i] = new PolylineVertex(new Point2d(p.X, p.Y), mirrored ? -V[i].Bulge : V[i].Bulge, V[i].StartWidth * scale, V[i].EndWidth * scale);
                if (i == 0) Bag["Elevation"] = p.Z;
            }
        }

        public override void ReverseCurve()
        {
            WillChange();
            int n = V.Count;
            var old = V.ToList();
            int segs = Closed ? n : n - 1;
            for (int i = 0; i < n; i++)
            {
                var src = old[(n - 1 - i + n) % n];
                int segFrom = Closed ? ((n - 2 - i) % n + n) % n : n - 2 - i;
                double bulge = segFrom >= 0 && segFrom < segs ? -old[segFrom].Bulge : 0;
                double sw = segFrom >= 0 && segFrom < segs ? old[segFrom].EndWidth : 0, ew = segFrom >= 0 && segFrom < segs ? old[segFrom].StartWidth : 0;
                V[i] = new PolylineVertex(src.Point, bulge, sw, ew);
            }
        }

        internal override IEnumerable<Entity> ExplodeParts() =>
            Segs().Select(s => s.IsArc
                ? (Entity)(s.Sweep > 0 ? new Arc(s.C, s.R, s.A0, s.A0 + s.Sweep) : new Arc(s.C, s.R, s.A0 + s.Sweep, s.A0))
                : new Line(s.A, s.B)).Select(e => { e.SetPropertiesFrom(this); return e; }).ToList();

        /// <summary>Each piece moved to its right by the distance; neighbouring pieces joined where their extensions cross.</summary>
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var segs = Segs();
            var off = new List<Seg>();
            foreach (var s in segs)
            {
                if (s.IsArc)
                {
                    double r = s.R + (s.Sweep > 0 ? offsetDist : -offsetDist);
                    if (r <= 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                    off.Add(Seg.Arc(s.C, r, s.A0, s.Sweep, s.Param0, 1));
                }
                else
                {
                    var d = s.B - s.A; var len = d.Length;
                    var right = len == 0 ? new Vector3d(0, 0, 0) : new Vector3d(d.Y / len, -d.X / len, 0) * offsetDist;
                    off.Add(Seg.Line(s.A + right, s.B + right, s.Param0, 1));
                }
            }
            int n = off.Count;
            var pts = new Point3d[n + 1];
            pts[0] = off[0].A; pts[n] = off[n - 1].B;
            for (int i = 0; i <= n; i++)
            {
                if (!Closed && (i == 0 || i == n)) continue;
                var a = off[(i - 1 + n) % n]; var b = off[i % n];
                pts[i] = Join(a, b, segs[i % n].A);
            }
            if (Closed) pts[n] = pts[0];
            var pl = new Polyline();
            for (int i = 0; i < n; i++)
            {
                double bulge = 0;
                if (off[i].IsArc)
                {
                    var s = off[i];
                    double a0 = Math.Atan2(pts[i].Y - s.C.Y, pts[i].X - s.C.X), a1 = Math.Atan2(pts[i + 1].Y - s.C.Y, pts[i + 1].X - s.C.X);
                    double sweep = s.Sweep > 0 ? Seg.Norm(a1 - a0) : -Seg.Norm(a0 - a1);
                    bulge = Math.Tan(sweep / 4);
                }
                pl.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), bulge, V[i].StartWidth, V[i].EndWidth);
            }
            if (!Closed) pl.AddVertexAt(n, new Point2d(pts[n].X, pts[n].Y), 0, 0, 0);
            pl.Closed = Closed; pl.Elevation = Elevation; pl.SetPropertiesFrom(this);
            return new DBObjectCollection { pl };
        }

        static Point3d Join(Seg a, Seg b, Point3d near)
        {
            if (a.B.IsEqualTo(b.A)) return a.B;
            var probeA = new Line(a.IsArc ? a.B : a.A, a.IsArc ? a.B + (a.Derivative(1)) : a.B);
            var probeB = new Line(b.IsArc ? b.A : b.A, b.IsArc ? b.A + b.Derivative(0) : b.B);
            var pts = new Point3dCollection();
            Curve ca = a.IsArc ? new Arc(a.C, a.R, Math.Min(a.A0, a.A0 + a.Sweep), Math.Max(a.A0, a.A0 + a.Sweep)) : probeA;
            Curve cb = b.IsArc ? new Arc(b.C, b.R, Math.Min(b.A0, b.A0 + b.Sweep), Math.Max(b.A0, b.A0 + b.Sweep)) : probeB;
            ca.IntersectWith(cb, Intersect.ExtendBoth, pts, IntPtr.Zero, IntPtr.Zero);
            if (pts.Count == 0) return b.A;
            return pts.Cast<Point3d>().OrderBy(p => p.DistanceTo(near)).First();
        }
    }
}
