// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices): not AutoCAD, only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }

    /// <summary>
    /// One piece of a curve: a straight segment A-B, or an arc around C (radius R) from angle A0 over
    /// Sweep (signed, counter-clockwise positive) in a plane parallel to XY. Param0/ParamSpan map the
    /// piece's 0..1 onto the curve's own parameter.
    /// </summary>
    internal struct Seg
    {
        public Point3d A, B, C;
        public bool IsArc;
        public double R, A0, Sweep, Param0, ParamSpan;

        public static Seg Line(Point3d a, Point3d b, double p0, double span) => new Seg { A = a, B = b, Param0 = p0, ParamSpan = span };
        public static Seg Arc(Point3d c, double r, double a0, double sweep, double p0, double span)
        {
            var s = new Seg { IsArc = true, C = c, R = r, A0 = a0, Sweep = sweep, Param0 = p0, ParamSpan = span };
            s.A = s.At(0); s.B = s.At(1);
            return s;
        }
        /// <summary>The arc of a polyline segment with the given bulge (tan of a quarter of the included angle).</summary>
        public static Seg Bulge(Point3d a, Point3d b, double bulge, double p0)
        {
            if (Math.Abs(bulge) < 1e-12 || a.DistanceTo(b) < 1e-12) return Line(a, b, p0, 1);
            double sweep = 4 * Math.Atan(bulge), chord = a.DistanceTo(b);
            double r = chord / (2 * Math.Sin(Math.Abs(sweep) / 2));
            var mid = new Point3d((a.X + b.X) / 2, (a.Y + b.Y) / 2, a.Z);
            var dir = new Vector3d((b.X - a.X) / chord, (b.Y - a.Y) / chord, 0);
            var left = new Vector3d(-dir.Y, dir.X, 0);
            double h = r * Math.Cos(sweep / 2) * Math.Sign(sweep);
            var c = mid + left * h;
            var s = Arc(c, r, Math.Atan2(a.Y - c.Y, a.X - c.X), sweep, p0, 1);
            s.A = a; s.B = b;
            return s;
        }

        public double Length => IsArc ? R * Math.Abs(Sweep) : A.DistanceTo(B);
        public Point3d At(double t) => IsArc
            ? new Point3d(C.X + R * Math.Cos(A0 + Sweep * t), C.Y + R * Math.Sin(A0 + Sweep * t), C.Z)
            : A + (B - A) * t;
        /// <summary>Direction of travel per unit of the curve's parameter.</summary>
        public Vector3d Derivative(double t)
        {
            if (!IsArc) return (B - A) / (ParamSpan == 0 ? 1 : ParamSpan);
            double a = A0 + Sweep * t, k = R * Sweep / (ParamSpan == 0 ? 1 : ParamSpan);
            return new Vector3d(-Math.Sin(a) * k, Math.Cos(a) * k, 0);
        }
        /// <summary>The 0..1 position nearest to p (outside 0..1 only when extend).</summary>
        public double Closest(Point3d p, bool extend)
        {
            if (!IsArc)
            {
                var d = B - A; double len2 = d.DotProduct(d);
                double t = len2 == 0 ? 0 : (p - A).DotProduct(d) / len2;
                return extend ? t : Math.Max(0, Math.Min(1, t));
            }
            double ang = Math.Atan2(p.Y - C.Y, p.X - C.X);
            double tt = Norm((ang - A0) * Math.Sign(Sweep)) / Math.Abs(Sweep);
            if (tt <= 1 || extend) return tt;
            return p.DistanceTo(At(0)) <= p.DistanceTo(At(1)) ? 0 : 1;
        }
        /// <summary>Where on this piece the point lies (0..1), by the nearest position.</summary>
        public double T(Point3d p) => Closest(p, false);
        public double LengthTo(double t) => Length * t;
        public static double Norm(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }

        public Seg Reversed(double p0) => IsArc ? new Seg { IsArc = true, C = C, R = R, A0 = A0 + Sweep, Sweep = -Sweep, A = B, B = A, Param0 = p0, ParamSpan = ParamSpan } : Line(B, A, p0, ParamSpan);
        public Point3d Mid => At(0.5);
    }

    /// <summary>A curve: the parameter, distance and point functions work on its pieces (Seg).</summary>
    public abstract class Curve : Entity
    {
        internal abstract List<Seg> Segs();

        public virtual Point3d StartPoint { get => Segs()[0].A; set => throw new Runtime.Exception(ErrorStatus.NotApplicable); }
        public virtual Point3d EndPoint { get => Segs()[^1].B; set => throw new Runtime.Exception(ErrorStatus.NotApplicable); }
        public virtual double StartParam => Segs()[0].Param0;
        public virtual double EndParam { get { var s = Segs()[^1]; return s.Param0 + s.ParamSpan; } }
        public virtual bool Closed { get => StartPoint.IsEqualTo(EndPoint); set { } }
        public double Length => Segs().Sum(s => s.Length);

        /// <summary>The piece holding the parameter and the 0..1 position in it.</summary>
        (int index, double t) AtParam(double param)
        {
            var segs = Segs();
            if (param < StartParam - 1e-9 || param > EndParam + 1e-9) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            for (int i = 0; i < segs.Count; i++)
            {
                var s = segs[i];
                if (param <= s.Param0 + s.ParamSpan + 1e-12 || i == segs.Count - 1)
                    return (i, s.ParamSpan == 0 ? 0 : Math.Max(0, Math.Min(1, (param - s.Param0) / s.ParamSpan)));
            }
            return (segs.Count - 1, 1);
        }

        /// <summary>The piece nearest to the point and the 0..1 position on it.</summary>
        (int index, double t, Point3d at) Nearest(Point3d p, bool extend)
        {
            var segs = Segs();
            int best = 0; double bestT = 0, bestD = double.MaxValue; Point3d bestP = default;
            for (int i = 0; i < segs.Count; i++)
            {
                bool ext = extend && !Closed && ((i == 0) || (i == segs.Count - 1));
                double t = segs[i].Closest(p, ext);
                if (ext && segs.Count > 1 && ((i == 0 && t > 1) || (i == segs.Count - 1 && t < 0))) t = Math.Max(0, Math.Min(1, t));
                var q = segs[i].At(t);
                double d = q.DistanceTo(p);
                if (d < bestD - 1e-12) { best = i; bestT = t; bestD = d; bestP = q; }
            }
            return (best, bestT, bestP);
        }

        public Point3d GetPointAtParameter(double value) { var (i, t) = AtParam(value); return Segs()[i].At(t); }
        public double GetParameterAtPoint(Point3d point)
        {
            var (i, t, q) = Nearest(point, false);
            if (q.DistanceTo(point) > 1e-6 * Math.Max(1, Length)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            var s = Segs()[i];
            return s.Param0 + t * s.ParamSpan;
        }
        public double GetDistanceAtParameter(double value)
        {
            var (i, t) = AtParam(value);
            var segs = Segs();
            double d = 0;
            for (int k = 0; k < i; k++) d += segs[k].Length;
            return d + segs[i].LengthTo(t);
        }
        public double GetParameterAtDistance(double dist)
        {
            var segs = Segs();
            if (dist < -1e-9 || dist > Length + 1e-9) throw new Runtime.Exception(ErrorStatus.InvalidInput, "eInvalidInput");
            for (int i = 0; i < segs.Count; i++)
            {
                double len = segs[i].Length;
                if (dist <= len + 1e-12 || i == segs.Count - 1)
                    return segs[i].Param0 + (len == 0 ? 0 : Math.Min(1, dist / len)) * segs[i].ParamSpan;
                dist -= len;
            }
            return EndParam;
        }
        public double GetDistAtPoint(Point3d point) => GetDistanceAtParameter(GetParameterAtPoint(point));
        public Point3d GetPointAtDist(double value) => GetPointAtParameter(GetParameterAtDistance(value));
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend) => Nearest(givenPoint, extend).at;
        public Point3d GetClosestPointTo(Point3d givenPoint, Vector3d direction, bool extend) =>
            GetClosestPointTo(givenPoint.Project(new Plane(StartPoint, direction), direction), extend);
        public Vector3d GetFirstDerivative(double value) { var (i, t) = AtParam(value); return Segs()[i].Derivative(t); }
        public Vector3d GetFirstDerivative(Point3d point) => GetFirstDerivative(GetParameterAtPoint(point));

        /// <summary>The enclosed area (shoelace over the pieces, with the arc segments' part).</summary>
        public virtual double Area
        {
            get
            {
                double a = 0;
                foreach (var s in Segs())
                {
                    a += (s.A.X * s.B.Y - s.B.X * s.A.Y) / 2;
                    if (s.IsArc) a += s.R * s.R * (s.Sweep - Math.Sin(s.Sweep)) / 2;
                }
                return Math.Abs(a);
            }
        }

        public virtual void ReverseCurve() => throw new Runtime.Exception(ErrorStatus.NotApplicable);

        /// <summary>Curves at the distance (positive: to the right of the direction of travel, outward for a counter-clockwise circle or arc).</summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist) => throw new Runtime.Exception(ErrorStatus.NotApplicable);





        /// <summary>Points where the two entities' pieces cross (extended as asked: lines to infinity, arcs to circles).</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker) =>
            IntersectWith(entityPointer, intersectType, points, thisGraphicSystemMarker.ToInt64(), otherGraphicSystemMarker.ToInt64());
        /// <summary>With a projection plane: the pieces are taken in the XY plane anyway (the stand-in's curves are planar in XY).</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker) =>
            IntersectWith(entityPointer, intersectType, points, thisGraphicSystemMarker.ToInt64(), otherGraphicSystemMarker.ToInt64());
        /// <summary>
        /// An entity that is not a curve gives no points in this stub, unlike AutoCAD, which also
        /// intersects block references, text and other entities. Both graphic system markers are
        /// ignored here, whereas AutoCAD uses them to narrow the test to subentities.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
        {
            if (entityPointer is not Curve other) return;
            bool extThis = intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth;
            bool extOther = intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth;
            foreach (var a in Segs())
                foreach (var b in other.Segs())
                    foreach (var p in Crossings(a, extThis, b, extOther))
                        if (!points.Cast<Point3d>().Any(q => q.IsEqualTo(p))) points.Add(p);
        }

        static IEnumerable<Point3d> Crossings(Seg a, bool extA, Seg b, bool extB)
        {
            var found = new List<(Point3d p, double ta, double tb)>();
            if (!a.IsArc && !b.IsArc)
            {
                double dx1 = a.B.X - a.A.X, dy1 = a.B.Y - a.A.Y, dx2 = b.B.X - b.A.X, dy2 = b.B.Y - b.A.Y;
                double den = dx1 * dy2 - dy1 * dx2;
                if (Math.Abs(den) < 1e-12) yield break;
                double ta = ((b.A.X - a.A.X) * dy2 - (b.A.Y - a.A.Y) * dx2) / den;
                double tb = ((b.A.X - a.A.X) * dy1 - (b.A.Y - a.A.Y) * dx1) / den;
                found.Add((a.At(ta), ta, tb));
            }
            else if (a.IsArc && b.IsArc)
            {
                double d = new Vector3d(b.C.X - a.C.X, b.C.Y - a.C.Y, 0).Length;
                if (d < 1e-12 || d > a.R + b.R + 1e-9 || d < Math.Abs(a.R - b.R) - 1e-9) yield break;
                double x = (d * d + a.R * a.R - b.R * b.R) / (2 * d), h = Math.Sqrt(Math.Max(0, a.R * a.R - x * x));
                double ux = (b.C.X - a.C.X) / d, uy = (b.C.Y - a.C.Y) / d;
                foreach (var sgn in h < 1e-12 ? new[] { 1.0 } : new[] { 1.0, -1.0 })
                {
                    var p = new Point3d(a.C.X + ux * x - uy * h * sgn, a.C.Y + uy * x + ux * h * sgn, a.C.Z);
                    found.Add((p, ArcT(a, p), ArcT(b, p)));
                }
            }
            else
            {
                var line = a.IsArc ? b : a; var arc = a.IsArc ? a : b;
                double dx = line.B.X - line.A.X, dy = line.B.Y - line.A.Y, fx = line.A.X - arc.C.X, fy = line.A.Y - arc.C.Y;
                double qa = dx * dx + dy * dy, qb = 2 * (fx * dx + fy * dy), qc = fx * fx + fy * fy - arc.R * arc.R;
                double disc = qb * qb - 4 * qa * qc;
                if (qa == 0 || disc < -1e-12) yield break;
                disc = Math.Sqrt(Math.Max(0, disc));
                foreach (var t in disc < 1e-12 ? new[] { -qb / (2 * qa) } : new[] { (-qb - disc) / (2 * qa), (-qb + disc) / (2 * qa) })
                {
                    var p = line.At(t);
                    found.Add(a.IsArc ? (p, ArcT(arc, p), t) : (p, t, ArcT(arc, p)));
                }
            }
            const double eps = 1e-9;
            foreach (var f in found)
                if ((extA || (f.ta >= -eps && f.ta <= 1 + eps)) && (extB || (f.tb >= -eps && f.tb <= 1 + eps))) yield return f.p;
        }

        static double ArcT(Seg s, Point3d p)
        {
            double t = Seg.Norm((Math.Atan2(p.Y - s.C.Y, p.X - s.C.X) - s.A0) * Math.Sign(s.Sweep)) / Math.Abs(s.Sweep);
            return t > 1 + 1e-9 && Seg.Norm(2 * Math.PI - t * Math.Abs(s.Sweep)) < 1e-9 ? 0 : t;
        }

        public override Extents3d? Bounds
        {
            get
            {
                var pts = new List<Point3d>();
                foreach (var s in Segs())
                {
                    pts.Add(s.A); pts.Add(s.B);
                    if (!s.IsArc) continue;
                    for (int q = 0; q < 4; q++)
                    {
                        double ang = q * Math.PI / 2, t = Seg.Norm((ang - s.A0) * Math.Sign(s.Sweep)) / Math.Abs(s.Sweep);
                        if (t <= 1) pts.Add(s.At(t));
                    }
                }
                return BoxOf(pts);
            }
        }
    }
}
