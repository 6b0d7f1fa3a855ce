// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what the plug-in calls.
using System;
using System.Globalization;
using System.Text;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>4x4 transformation, row-major, translation in the last column; points are column vectors (M * p).</summary>
    public struct Matrix3d : IEquatable<Matrix3d>
    {
        private readonly double[] m; // null stands for the identity (the default value)

        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16) throw new ArgumentException("16 values expected.");
            m = (double[])data.Clone();
        }

        private static readonly double[] Id = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        private double[] M => m ?? Id;
        public static Matrix3d Identity => new Matrix3d(Id);

        public double this[int row, int column] => M[row * 4 + column];
        public double[] ToArray() => (double[])M.Clone();
        public CoordinateSystem3d CoordinateSystem3d =>
            new CoordinateSystem3d(new Point3d(M[3], M[7], M[11]), new Vector3d(M[0], M[4], M[8]),
                new Vector3d(M[1], M[5], M[9]));

        internal Point3d Apply(Point3d p)
        {
            var a = M;
            double x = a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3];
            double y = a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7];
            double z = a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11];
            double w = a[12] * p.X + a[13] * p.Y + a[14] * p.Z + a[15];
            return w == 1 || w == 0 ? new Point3d(x, y, z) : new Point3d(x / w, y / w, z / w);
        }

        internal Vector3d Apply(Vector3d v)
        {
            var a = M;
            return new Vector3d(a[0] * v.X + a[1] * v.Y + a[2] * v.Z,
                a[4] * v.X + a[5] * v.Y + a[6] * v.Z,
                a[8] * v.X + a[9] * v.Y + a[10] * v.Z);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var x = a.M; var y = b.M; var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += x[i * 4 + k] * y[k * 4 + j];
                    r[i * 4 + j] = s;
                }
            return new Matrix3d(r);
        }
        public static bool operator ==(Matrix3d a, Matrix3d b) => a.IsEqualTo(b);
        public static bool operator !=(Matrix3d a, Matrix3d b) => !a.IsEqualTo(b);

        public Matrix3d Inverse()
        {
            var a = (double[])M.Clone();
            var r = (double[])Id.Clone();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i * 4 + c]) > Math.Abs(a[p * 4 + c])) p = i;
                if (Math.Abs(a[p * 4 + c]) < 1e-300) throw new InvalidOperationException("Matrix is singular.");
                if (p != c)
                    for (int j = 0; j < 4; j++)
                    {
                        (a[c * 4 + j], a[p * 4 + j]) = (a[p * 4 + j], a[c * 4 + j]);
                        (r[c * 4 + j], r[p * 4 + j]) = (r[p * 4 + j], r[c * 4 + j]);
                    }
                double d = a[c * 4 + c];
                for (int j = 0; j < 4; j++) { a[c * 4 + j] /= d; r[c * 4 + j] /= d; }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c) continue;
                    double f = a[i * 4 + c];
                    if (f == 0) continue;
                    for (int j = 0; j < 4; j++) { a[i * 4 + j] -= f * a[c * 4 + j]; r[i * 4 + j] -= f * r[c * 4 + j]; }
                }
            }
            return new Matrix3d(r);
        }

        /// <summary>The uniform scale factor (length of the transformed X axis).</summary>
        public double GetScale() => new Vector3d(M[0], M[4], M[8]).Length;

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        /// <summary>Rotation by angle (radians, counter-clockwise seen from the tip of axis) about the axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            double r00 = t * x * x + c, r01 = t * x * y - s * z, r02 = t * x * z + s * y;
            double r10 = t * x * y + s * z, r11 = t * y * y + c, r12 = t * y * z - s * x;
            double r20 = t * x * z - s * y, r21 = t * y * z + s * x, r22 = t * z * z + c;
            double px = center.X, py = center.Y, pz = center.Z;
            return new Matrix3d(new[]
            {
                r00, r01, r02, px - (r00 * px + r01 * py + r02 * pz),
                r10, r11, r12, py - (r10 * px + r11 * py + r12 * pz),
                r20, r21, r22, pz - (r20 * px + r21 * py + r22 * pz),
                0, 0, 0, 1
            });
        }

        public static Matrix3d Scaling(double factor, Point3d center) =>
            new Matrix3d(new[]
            {
                factor, 0, 0, center.X * (1 - factor),
                0, factor, 0, center.Y * (1 - factor),
                0, 0, factor, center.Z * (1 - factor),
                0, 0, 0, 1
            });

        /// <summary>Reflection in the plane.</summary>
        public static Matrix3d Mirroring(Plane plane)
        {
            var n = plane.Normal.GetNormal();
            var p = plane.PointOnPlane;
            double d = n.X * p.X + n.Y * p.Y + n.Z * p.Z;
            return new Matrix3d(new[]
            {
                1 - 2 * n.X * n.X, -2 * n.X * n.Y, -2 * n.X * n.Z, 2 * d * n.X,
                -2 * n.Y * n.X, 1 - 2 * n.Y * n.Y, -2 * n.Y * n.Z, 2 * d * n.Y,
                -2 * n.Z * n.X, -2 * n.Z * n.Y, 1 - 2 * n.Z * n.Z, 2 * d * n.Z,
                0, 0, 0, 1
            });
        }

        /// <summary>Maps the coordinate system "from" onto the coordinate system "to".</summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis) =>
            FromAxes(toOrigin, toXAxis, toYAxis, toZAxis) * FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();

        internal static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });

        /// <summary>From the coordinates of the plane through the origin with this normal (arbitrary axis algorithm) to world.</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal) => PlaneToWorld(new Plane(Point3d.Origin, normal));
        public static Matrix3d PlaneToWorld(Plane plane)
        {
            var cs = plane.GetCoordinateSystem();
            return FromAxes(cs.Origin, cs.Xaxis, cs.Yaxis, cs.Zaxis);
        }
        public static Matrix3d WorldToPlane(Vector3d normal) => PlaneToWorld(normal).Inverse();
        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();

        public bool IsEqualTo(Matrix3d other) => IsEqualTo(other, Tolerance.Global);
        public bool IsEqualTo(Matrix3d other, Tolerance tol)
        {
            var a = M; var b = other.M;
            for (int i = 0; i < 16; i++) if (Math.Abs(a[i] - b[i]) > tol.EqualPoint) return false;
            return true;
        }
        public bool Equals(Matrix3d other)
        {
            var a = M; var b = other.M;
            for (int i = 0; i < 16; i++) if (a[i] != b[i]) return false;
            return true;
        }
        public override bool Equals(object obj) => obj is Matrix3d o && Equals(o);
        public override int GetHashCode()
        {
            var h = new HashCode();
            foreach (var d in M) h.Add(d);
            return h.ToHashCode();
        }
        public override string ToString()
        {
            var sb = new StringBuilder("(");
            for (int i = 0; i < 4; i++)
            {
                sb.Append(i == 0 ? "(" : ",(");
                for (int j = 0; j < 4; j++) sb.Append(j == 0 ? "" : ",").Append(M[i * 4 + j].ToString(CultureInfo.CurrentCulture));
                sb.Append(')');
            }
            return sb.Append(')').ToString();
        }
    }

    /// <summary>3x3 transformation of the plane, row-major, translation in the last column.</summary>
    public struct Matrix2d
    {
        private readonly double[] m; // null stands for the identity
        /// <summary>
        /// This constructor is private in this stub, and it keeps the given array as is instead of
        /// copying it. AutoCAD's Matrix2d has a public constructor that takes an array of nine
        /// values.
        /// </summary>
        private Matrix2d(double[] data) { m = data; }
        private static readonly double[] Id = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
        private double[] M => m ?? Id;
        public static Matrix2d Identity => new Matrix2d(Id);

        internal Point2d Apply(Point2d p) => new Point2d(M[0] * p.X + M[1] * p.Y + M[2], M[3] * p.X + M[4] * p.Y + M[5]);
        internal Vector2d Apply(Vector2d v) => new Vector2d(M[0] * v.X + M[1] * v.Y, M[3] * v.X + M[4] * v.Y);

        /// <summary>Counter-clockwise rotation by angle (radians) about center.</summary>
        public static Matrix2d Rotation(double angle, Point2d center)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix2d(new[] { c, -s, center.X - (c * center.X - s * center.Y), s, c, center.Y - (s * center.X + c * center.Y), 0, 0, 1 });
        }
    }
}
