// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what the plug-in calls.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d : IEquatable<Point2d>, IFormattable
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public Point2d(double[] xy) { X = xy[0]; Y = xy[1]; }

        public double X { get; }
        public double Y { get; }
        public static Point2d Origin => new Point2d(0, 0);
        public double this[int i] => i == 0 ? X : i == 1 ? Y : throw new IndexOutOfRangeException();

        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator *(Matrix2d m, Point2d p) => p.TransformBy(m);
        public static Point2d operator *(double f, Point2d p) => new Point2d(p.X * f, p.Y * f);
        public static Point2d operator *(Point2d p, double f) => new Point2d(p.X * f, p.Y * f);
        public static Point2d operator /(Point2d p, double f) => new Point2d(p.X / f, p.Y / f);
        public static bool operator ==(Point2d a, Point2d b) => a.IsEqualTo(b);
        public static bool operator !=(Point2d a, Point2d b) => !a.IsEqualTo(b);

        public Point2d Add(Vector2d v) => this + v;
        public Vector2d GetVectorTo(Point2d p) => p - this;
        public Vector2d GetAsVector() => new Vector2d(X, Y);
        public double GetDistanceTo(Point2d p) => (p - this).Length;
        public double DistanceTo(Point2d p) => (p - this).Length;
        public double[] ToArray() => new[] { X, Y };
        public Point2d TransformBy(Matrix2d m) => m.Apply(this);
        public Point2d RotateBy(double angle, Point2d center) => center + (this - center).RotateBy(angle);

        public bool IsEqualTo(Point2d p) => IsEqualTo(p, Tolerance.Global);
        public bool IsEqualTo(Point2d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;
        public bool Equals(Point2d p) => X == p.X && Y == p.Y;
        public override bool Equals(object obj) => obj is Point2d p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => ToString(null, CultureInfo.CurrentCulture);
        public string ToString(IFormatProvider provider) => ToString(null, provider);
        public string ToString(string format, IFormatProvider provider) =>
            "(" + X.ToString(format, provider) + "," + Y.ToString(format, provider) + ")";
    }
}
