// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what the plug-in calls.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Vector2d : IEquatable<Vector2d>, IFormattable
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public Vector2d(double[] xy) { X = xy[0]; Y = xy[1]; }

        public double X { get; }
        public double Y { get; }
        public static Vector2d XAxis => new Vector2d(1, 0);
        public static Vector2d YAxis => new Vector2d(0, 1);
        public double this[int i] => i == 0 ? X : i == 1 ? Y : throw new IndexOutOfRangeException();

        public double Length => Math.Sqrt(X * X + Y * Y);
        /// <summary>Angle from the X axis, counter-clockwise, in [0, 2pi).</summary>
        public double Angle
        {
            get
            {
                double a = Math.Atan2(Y, X);
                if (a < 0) a += 2 * Math.PI;
                return a >= 2 * Math.PI ? 0 : a;
            }
        }

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator -(Vector2d a) => new Vector2d(-a.X, -a.Y);
        public static Vector2d operator *(Vector2d a, double f) => new Vector2d(a.X * f, a.Y * f);
        public static Vector2d operator *(double f, Vector2d a) => new Vector2d(a.X * f, a.Y * f);
        public static Vector2d operator /(Vector2d a, double f) => new Vector2d(a.X / f, a.Y / f);
        public static Vector2d operator *(Matrix2d m, Vector2d v) => v.TransformBy(m);
        public static bool operator ==(Vector2d a, Vector2d b) => a.IsEqualTo(b);
        public static bool operator !=(Vector2d a, Vector2d b) => !a.IsEqualTo(b);

        public Vector2d Add(Vector2d v) => this + v;
        public double DotProduct(Vector2d v) => X * v.X + Y * v.Y;
        public Vector2d GetNormal()
        {
            double l = Length;
            return l == 0 ? this : this / l;
        }
        /// <summary>The vector turned 90 degrees counter-clockwise.</summary>
        public Vector2d GetPerpendicularVector() => new Vector2d(-Y, X);
        /// <summary>Angle in [0, pi] between the two vectors.</summary>
        public double GetAngleTo(Vector2d v) => Length * v.Length == 0 ? 0 : Math.Abs(Math.Atan2(X * v.Y - Y * v.X, DotProduct(v)));
        public Vector2d RotateBy(double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Vector2d(X * c - Y * s, X * s + Y * c);
        }
        public Vector2d TransformBy(Matrix2d m) => m.Apply(this);
        public double[] ToArray() => new[] { X, Y };
        public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;

        public bool IsEqualTo(Vector2d v) => IsEqualTo(v, Tolerance.Global);
        public bool IsEqualTo(Vector2d v, Tolerance tol) => (this - v).Length <= tol.EqualVector;
        public bool Equals(Vector2d v) => X == v.X && Y == v.Y;
        public override bool Equals(object obj) => obj is Vector2d v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => ToString(null, CultureInfo.CurrentCulture);
        public string ToString(IFormatProvider provider) => ToString(null, provider);
        public string ToString(string format, IFormatProvider provider) =>
            "(" + X.ToString(format, provider) + "," + Y.ToString(format, provider) + ")";
    }
}
