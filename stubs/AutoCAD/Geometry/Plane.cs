// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what the plug-in calls.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>An unbounded plane; its own axes follow the arbitrary axis algorithm unless given.</summary>
    public class Plane
    {
        private Point3d origin;
        private Vector3d xAxis, yAxis, normal;

        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }
        public Plane(Point3d origin, Vector3d normal) { Set(origin, normal); }
        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis) { Set(origin, uAxis, vAxis); }

        public void Set(Point3d origin, Vector3d normal)
        {
            this.origin = origin;
            this.normal = normal.GetNormal();
            xAxis = this.normal.GetPerpendicularVector();
            yAxis = this.normal.CrossProduct(xAxis).GetNormal();
        }
        public void Set(Point3d origin, Vector3d uAxis, Vector3d vAxis)
        {
            this.origin = origin;
            xAxis = uAxis.GetNormal();
            normal = uAxis.CrossProduct(vAxis).GetNormal();
            yAxis = normal.CrossProduct(xAxis).GetNormal();
        }

        public Vector3d Normal => normal;
        public Point3d PointOnPlane => origin;
        public CoordinateSystem3d GetCoordinateSystem() => new CoordinateSystem3d(origin, xAxis, yAxis);
        /// <summary>Unsigned distance from the point to the plane.</summary>
        public double DistanceTo(Point3d point) => Math.Abs((point - origin).DotProduct(normal));
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
        {
            Origin = origin; Xaxis = xAxis; Yaxis = yAxis;
        }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis => Xaxis.CrossProduct(Yaxis).GetNormal();
    }
}
