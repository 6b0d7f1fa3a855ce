using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;
using Ixdavel.Acad.Ui;
using static Ixdavel.Acad.Ui.Dialogs;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    private static string GetRotatedBoundsText(Transaction tr, IEnumerable<ObjectId> ids, double angle)
    {
        // Points are rotated by −angle into a frame aligned with the angle, bounded there, and
        // rotated back. The result is a box aligned with the angle, not with the world axes.
        Matrix3d rotation = Matrix3d.Rotation(-angle, Vector3d.ZAxis, Point3d.Origin);
        Matrix3d back = Matrix3d.Rotation(angle, Vector3d.ZAxis, Point3d.Origin);
        // Starts inverted so that, when no entity adds a point, x0 > x1 holds and the method
        // returns null.
        double x0 = double.MaxValue;
        double y0 = double.MaxValue;
        double x1 = double.MinValue;
        double y1 = double.MinValue;

        void ExpandBounds(Point3d point)
        {
            Point3d rotated = point.TransformBy(rotation);
            x0 = Math.Min(x0, rotated.X);
            y0 = Math.Min(y0, rotated.Y);
            x1 = Math.Max(x1, rotated.X);
            y1 = Math.Max(y1, rotated.Y);
        }

        foreach (ObjectId id in ids)
        {
            if (id.IsErased)
            {
                continue;
            }
            if (tr.GetObject(id, OpenMode.ForRead) is not Entity entity)
            {
                continue;
            }
            if (entity is Table table)
            {
                try
                {
                    // The table is regenerated so Width and Height are current. Failure to upgrade
                    // or lay out is ignored and the stored sizes are used.
                    table.UpgradeOpen();
                    table.GenerateLayout();
                }
                catch
                {
                }
                Vector3d along = table.Direction.GetNormal();
                Vector3d side = new Vector3d(-along.Y, along.X, 0);
                // Room reserved below the insertion point, on the −side direction, is at least 1.5
                // widths even when the table itself is shorter.
                double depth = Math.Max(table.Height, 1.5 * table.Width);
                foreach (Point3d corner in new[]
                {
                    table.Position,
                    table.Position + along * table.Width,
                    table.Position - side * depth,
                    table.Position + along * table.Width - side * depth
                })
                {
                    ExpandBounds(corner);
                }
            }
            else
            {
                // All four corners are fed in because the rotated min and max alone do not bound a
                // world-aligned box. Entities without extents throw and are skipped.
                try
                {
                    Extents3d extents = entity.GeometricExtents;
                    ExpandBounds(extents.MinPoint);
                    ExpandBounds(extents.MaxPoint);
                    ExpandBounds(new Point3d(extents.MinPoint.X, extents.MaxPoint.Y, 0));
                    ExpandBounds(new Point3d(extents.MaxPoint.X, extents.MinPoint.Y, 0));
                }
                catch
                {
                }
            }
        }
        if (x0 > x1)
        {
            return null;
        }
        // Margin is 2% of the longer side. Example: 100 × 40 → 2 on every side.
        double margin = 0.02 * Math.Max(x1 - x0, y1 - y0);
        Point3d lower = new Point3d(x0 - margin, y0 - margin, 0).TransformBy(back);
        Point3d upper = new Point3d(x1 + margin, y1 + margin, 0).TransformBy(back);
        string format = StringTable.GetString516();
        return StringTable.LoadString8110()
            + lower.X.ToString(format)
            + StringTable.GetString149()
            + lower.Y.ToString(format)
            + StringTable.GetString150()
            + upper.X.ToString(format)
            + StringTable.GetString149()
            + upper.Y.ToString(format);
    }

    /// <summary>
    /// Returns the union of the extents of all live entities, or null when none of them has
    /// extents.
    /// </summary>
    private static (Point3d, Point3d)? GetExtentsCorners(Transaction tr, List<ObjectId> ids)
    {
        Extents3d? bounds = null;
        foreach (ObjectId id in ids)
        {
            if (id.IsErased)
            {
                continue;
            }
            if (tr.GetObject(id, OpenMode.ForRead) is not Entity entity)
            {
                continue;
            }
            try
            {
                Extents3d extents = entity.GeometricExtents;
                if (bounds is Extents3d current)
                {
                    // Extents3d is a struct: AddExtents changes the local copy, which must be
                    // assigned back.
                    current.AddExtents(extents);
                    bounds = current;
                }
                else
                {
                    bounds = extents;
                }
            }
            catch
            {
            }
        }
        if (bounds is not Extents3d result)
        {
            return null;
        }
        return (result.MinPoint, result.MaxPoint);
    }

}
