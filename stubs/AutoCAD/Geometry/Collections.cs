// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what the plug-in calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// Built on Collection&lt;Point3d&gt;, so in this stub it has no Dispose method and holds no
    /// native memory. AutoCAD's Point3dCollection is a DisposableWrapper and is usually disposed
    /// after use.
    /// </summary>
    public class Point3dCollection : Collection<Point3d>
    {
        public Point3dCollection() { }
        public Point3dCollection(IEnumerable<Point3d> points) { foreach (var p in points) Add(p); }
        public Point3d[] ToArray() { var a = new Point3d[Count]; CopyTo(a, 0); return a; }
    }

    public class Point2dCollection : Collection<Point2d>
    {
        public Point2dCollection() { }
        public Point2dCollection(IEnumerable<Point2d> points) { foreach (var p in points) Add(p); }
        public Point2d[] ToArray() { var a = new Point2d[Count]; CopyTo(a, 0); return a; }
    }

    public class DoubleCollection : Collection<double>
    {
        public DoubleCollection() { }
        public DoubleCollection(IEnumerable<double> values) { foreach (var v in values) Add(v); }
    }

    public class IntegerCollection : Collection<int>
    {
        public IntegerCollection() { }
        public IntegerCollection(IEnumerable<int> values) { foreach (var v in values) Add(v); }
    }
}
