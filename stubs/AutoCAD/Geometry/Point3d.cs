// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what the plug-in calls.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d : IEquatable<Point3d>, IFormattable
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) { X = xyz[0]; Y = xyz[1]; Z = xyz.Length > 2 ? xyz[2] : 0; }
        /// <summary>The point of the plane with plane coordinates (pnt.X, pnt.Y).</summary>
        public Point3d(Plane plane, Point2d pnt)
        {
            var cs = plane.GetCoordinateSystem();
            this = cs.Origin + cs.Xaxis * pnt.X + cs.Yaxis * pnt.Y;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double this[int i] => i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException();

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Matrix3d m, Point3d p) => p.TransformBy(m);
        public static Point3d operator *(double f, Point3d p) => new Point3d(p.X * f, p.Y * f, p.Z * f);
        public static Point3d operator *(Point3d p, double f) => new Point3d(p.X * f, p.Y * f, p.Z * f);
        public static Point3d operator /(Point3d p, double f) => new Point3d(p.X / f, p.Y / f, p.Z / f);
        public static bool operator ==(Point3d a, Point3d b) => a.IsEqualTo(b);
        public static bool operator !=(Point3d a, Point3d b) => !a.IsEqualTo(b);

        public Point3d Add(Vector3d v) => this + v;
        public Vector3d GetVectorTo(Point3d p) => p - this;
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public double DistanceTo(Point3d p) => (p - this).Length;
        public double[] ToArray() => new[] { X, Y, Z };

        public Point3d TransformBy(Matrix3d m) => m.Apply(this);
        public Point3d RotateBy(double angle, Vector3d axis, Point3d center) => TransformBy(Matrix3d.Rotation(angle, axis, center));

        /// <summary>Projection onto the plane along the given direction.</summary>
        public Point3d Project(Plane plane, Vector3d direction)
        {
            var n = plane.Normal;
            double d = direction.DotProduct(n);
            if (Math.Abs(d) < 1e-12) throw new ArgumentException("Direction parallel to the plane.");
            double t = (plane.PointOnPlane - this).DotProduct(n) / d;
            return this + direction * t;
        }

        /// <summary>The point's coordinates in the plane's own coordinate system (projected onto it).</summary>
        public Point2d Convert2d(Plane plane)
        {
            var cs = plane.GetCoordinateSystem();
            var v = this - cs.Origin;
            return new Point2d(v.DotProduct(cs.Xaxis), v.DotProduct(cs.Yaxis));
        }

        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);
        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;
        public bool Equals(Point3d p) => X == p.X && Y == p.Y && Z == p.Z;
        public override bool Equals(object obj) => obj is Point3d p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => ToString(null, CultureInfo.CurrentCulture);
        public string ToString(IFormatProvider provider) => ToString(null, provider);
        public string ToString(string format, IFormatProvider provider) =>
            "(" + X.ToString(format, provider) + "," + Y.ToString(format, provider) + "," + Z.ToString(format, provider) + ")";
    }
}
