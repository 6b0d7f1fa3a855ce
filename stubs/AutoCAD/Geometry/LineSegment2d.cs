// Stand-in for AutoCAD's managed API (Autodesk.AutoCAD.Geometry): not AutoCAD, only what the plug-in calls.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>Bounded straight segment of the plane.</summary>
    public class LineSegment2d
    {
        public LineSegment2d(Point2d point1, Point2d point2) { StartPoint = point1; EndPoint = point2; }
        public Point2d StartPoint { get; }
        public Point2d EndPoint { get; }
        public double Length => StartPoint.GetDistanceTo(EndPoint);
        public Vector2d Direction => (EndPoint - StartPoint).GetNormal();
        public Point2d GetClosestPointTo(Point2d point)
        {
            var d = EndPoint - StartPoint;
            double len2 = d.DotProduct(d);
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, (point - StartPoint).DotProduct(d) / len2));
            return StartPoint + d * t;
        }
        public double GetDistanceTo(Point2d point) => GetClosestPointTo(point).GetDistanceTo(point);
    }
}
