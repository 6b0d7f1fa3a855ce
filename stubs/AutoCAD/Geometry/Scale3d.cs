// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what the plug-in calls.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Scale3d : IEquatable<Scale3d>
    {
        public Scale3d(double factor) { X = Y = Z = factor; }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Scale3d(double[] xyz) { X = xyz[0]; Y = xyz[1]; Z = xyz[2]; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Scale3d Identity => new Scale3d(1);
        public double this[int i] => i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException();

        public static Scale3d operator *(Scale3d a, double f) => new Scale3d(a.X * f, a.Y * f, a.Z * f);
        public static Scale3d operator *(double f, Scale3d a) => a * f;
        public static Scale3d operator *(Scale3d a, Scale3d b) => new Scale3d(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static bool operator ==(Scale3d a, Scale3d b) => a.IsEqualTo(b);
        public static bool operator !=(Scale3d a, Scale3d b) => !a.IsEqualTo(b);

        public double[] ToArray() => new[] { X, Y, Z };
        public bool IsEqualTo(Scale3d s) => Math.Abs(X - s.X) <= Tolerance.Global.EqualPoint && Math.Abs(Y - s.Y) <= Tolerance.Global.EqualPoint
            && Math.Abs(Z - s.Z) <= Tolerance.Global.EqualPoint;
        public bool Equals(Scale3d s) => X == s.X && Y == s.Y && Z == s.Z;
        public override bool Equals(object obj) => obj is Scale3d s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() =>
            "(" + X.ToString(CultureInfo.CurrentCulture) + "," + Y.ToString(CultureInfo.CurrentCulture) + "," + Z.ToString(CultureInfo.CurrentCulture) + ")";
    }
}
