// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.DatabaseServices, where AutoCAD keeps Extents2d/3d): not AutoCAD, only what the plug-in calls.
using System;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>Axis-aligned box. As in AutoCAD, the default value is the box (0,0,0)-(0,0,0), so adding to it takes in the origin.</summary>
    public struct Extents3d : IEquatable<Extents3d>
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        public void Set(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public void AddPoint(Point3d p)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y), Math.Min(MinPoint.Z, p.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y), Math.Max(MaxPoint.Z, p.Z));
        }
        public void AddExtents(Extents3d e) { AddPoint(e.MinPoint); AddPoint(e.MaxPoint); }
        /// <summary>The box around the transformed corners.</summary>
        public void TransformBy(Matrix3d m)
        {
            Point3d a = MinPoint, b = MaxPoint;
            var first = new Point3d(a.X, a.Y, a.Z).TransformBy(m);
            var r = new Extents3d(first, first);
            for (int i = 1; i < 8; i++)
                r.AddPoint(new Point3d((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z).TransformBy(m));
            this = r;
        }
        public bool IsEqualTo(Extents3d e) => MinPoint.IsEqualTo(e.MinPoint) && MaxPoint.IsEqualTo(e.MaxPoint);
        public bool IsEqualTo(Extents3d e, Tolerance tol) => MinPoint.IsEqualTo(e.MinPoint, tol) && MaxPoint.IsEqualTo(e.MaxPoint, tol);
        public bool Equals(Extents3d e) => MinPoint.Equals(e.MinPoint) && MaxPoint.Equals(e.MaxPoint);
        public override bool Equals(object obj) => obj is Extents3d e && Equals(e);
        public override int GetHashCode() => HashCode.Combine(MinPoint, MaxPoint);
        public static bool operator ==(Extents3d a, Extents3d b) => a.Equals(b);
        public static bool operator !=(Extents3d a, Extents3d b) => !a.Equals(b);
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }

    /// <summary>Axis-aligned rectangle; the default value is (0,0)-(0,0) as in AutoCAD.</summary>
    public struct Extents2d : IEquatable<Extents2d>
    {
        public Extents2d(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
        public Extents2d(double minX, double minY, double maxX, double maxY) : this(new Point2d(minX, minY), new Point2d(maxX, maxY)) { }

        public Point2d MinPoint { get; private set; }
        public Point2d MaxPoint { get; private set; }

        public void Set(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
        public void AddPoint(Point2d p)
        {
            MinPoint = new Point2d(Math.Min(MinPoint.X, p.X), Math.Min(MinPoint.Y, p.Y));
            MaxPoint = new Point2d(Math.Max(MaxPoint.X, p.X), Math.Max(MaxPoint.Y, p.Y));
        }
        public void AddExtents(Extents2d e) { AddPoint(e.MinPoint); AddPoint(e.MaxPoint); }
        public bool IsEqualTo(Extents2d e) => MinPoint.IsEqualTo(e.MinPoint) && MaxPoint.IsEqualTo(e.MaxPoint);
        public bool Equals(Extents2d e) => MinPoint.Equals(e.MinPoint) && MaxPoint.Equals(e.MaxPoint);
        public override bool Equals(object obj) => obj is Extents2d e && Equals(e);
        public override int GetHashCode() => HashCode.Combine(MinPoint, MaxPoint);
        public static bool operator ==(Extents2d a, Extents2d b) => a.Equals(b);
        public static bool operator !=(Extents2d a, Extents2d b) => !a.Equals(b);
        public override string ToString() => "(" + MinPoint + "," + MaxPoint + ")";
    }
}
