/*
 * Gathers the on-screen footprints of texts, dimension texts and visible block attributes lying
 * near a route. It also redraws span dimension labels at most once per drawing database, and turns
 * the poles found on a route into span segments. The set of checked databases is static, so it is
 * shared by every call in the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadTools;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using AcGe = Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public static partial class Drawing
{
    /// <summary>
    /// A drawing is recorded here on its first check; HashSet.Add returns false for a database
    /// already present, which makes later calls skip it.
    /// </summary>
    static readonly HashSet<Database> SpanLabelsChecked = new();

    static List<(ObjectId Id, Point2d[] Bounds)> CollectLabelAnchors(Database db, Transaction tr, double scale, Polyline route)
    {
        var anchors = new List<(ObjectId, Point2d[])>();
        try
        {
            // Окно обзора, чуть шире геометрии маршрута.
            // scale - масштаб обозначений: отступ растёт вместе с текстом.
            Extents3d extents;
            // A route whose extents cannot be computed yields an empty list rather than an
            // exception.
            try { extents = route.GeometricExtents; } catch { return anchors; }
            // For example, scale 1 and a 100-unit route give a margin of 20 + 35 = 55 units on
            // every side of the extents.
            double margin = 20.0 * scale + 0.35 * route.Length;
            Bounds area;
            area.Left = extents.MinPoint.X - margin;
            area.Bottom = extents.MinPoint.Y - margin;
            area.Right = extents.MaxPoint.X + margin;
            area.Top = extents.MaxPoint.Y + margin;

            var space = (BlockTableRecord)tr.GetObject(
                SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            foreach (ObjectId id in space)
            {
                if (id.IsErased) continue;
                string dxf = id.ObjectClass.DxfName;
                // A failure while reading one object skips only that object; a failure outside the
                // loop is logged, and whatever was collected so far is returned.
                try
                {
                    // Each branch ends in continue, so an object is matched by at most one kind;
                    // blank or out-of-window texts fall through to the remaining checks.
                    if (dxf == Const.T.MText
                        && tr.GetObject(id, OpenMode.ForRead) is MText mtx
                        && IsPointInBounds(mtx.Location, ref area) && !string.IsNullOrWhiteSpace(mtx.Text))
                    {
                        // Обозначение пролёта лежит не посередине между опорами:
                        // при выравнивании по центру и через границу, иначе проверка
                        // ловила соседний пролёт и обезличивала обозначение.
                        Point2d[] corners = mtx.Attachment == AttachmentPoint.MiddleCenter
                            && NzStore.Kind(tr, mtx) == Kind.Pole
                            ? GetTextCorners(mtx, 0)
                            : GetRotatedCorners(mtx, mtx.Location, DrawingMath.GetTextAngle(mtx));
                        anchors.Add((id, corners));
                        continue;
                    }
                    if (dxf == Const.T.DBText
                        && tr.GetObject(id, OpenMode.ForRead) is DBText text
                        && IsPointInBounds(text.Position, ref area) && !string.IsNullOrWhiteSpace(text.TextString))
                    {
                        anchors.Add((id, GetRotatedCorners(text, text.Position, text.Rotation)));
                        continue;
                    }
                    if (dxf == Const.T.Dimension
                        && tr.GetObject(id, OpenMode.ForRead) is Dimension dim
                        && IsPointInBounds(dim.TextPosition, ref area))
                    {
                        // No text box is used for dimensions; a square around the text position,
                        // sized by scale, stands in for the label.
                        anchors.Add((id, GetSquareCorners(dim.TextPosition, scale)));
                        continue;
                    }
                    // Подпись опоры - видимый атрибут внутри блока опоры:
                    // сами атрибуты координатами опоры не числятся.
                    if (dxf == Const.T.Insert
                        && tr.GetObject(id, OpenMode.ForRead) is BlockReference block
                        && IsPointInBounds(block.Position, ref area))
                    {
                        // Each visible, non-blank attribute adds its own entry under the block's
                        // id, so one block can contribute several outlines.
                        foreach (ObjectId attId in block.AttributeCollection)
                        {
                            if (tr.GetObject(attId, OpenMode.ForRead) is AttributeReference att
                                && !att.Invisible && !string.IsNullOrWhiteSpace(att.TextString))
                                anchors.Add((id, GetRotatedCorners(att, att.Position, att.Rotation)));
                        }
                    }
                }
                catch { }
            }
        }
        catch (System.Exception ex) { ErrorLog.Note(ex, Const.L.MapReader, Const.L.OccupiedSearch); }
        return anchors;
    }
    /// <summary>
    /// Обозначения пролётов проверить один раз на рисунок, не на каждую опору.
    /// У сети без подписей это экономит проход по всем объектам на все опоры.
    /// </summary>
    public static int RefreshSpanLabelsOnce(Database db, Transaction tr, ProjectSettings s)
    {
        // Returns 0 when span labels are off or this database was already handled.
        if (!s.SpanLabels || !SpanLabelsChecked.Add(db))
            return 0;
        int n = 0;
        foreach (ObjectId routeId in AllRoutes(db, tr))
        {
            var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
            Dictionary<string, string> d = NzStore.Read(tr, pl);
            // Routes without a step value parsable with the invariant culture are skipped; the
            // parsed value is passed on to DrawSpanDimensions.
            if (!double.TryParse(d?.GetValueOrDefault(NextK.StepM),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out double half))
                continue;
            // Only routes with at least one span mark for which Typed returns non-null are
            // redrawn.
            if (!SpanMarks(tr, pl.OwnerId, pl.Handle.ToString()).Any(id => Typed(db, tr, id) != null)) continue;
            // Routes on locked layers are left untouched.
            if (((LayerTableRecord)tr.GetObject(
                    pl.LayerId, OpenMode.ForRead)).IsLocked) continue;
            DrawSpanDimensions(db, tr, routeId, s, half);
            n++;
        }
        // The count is the number of routes whose dimensions were redrawn.
        return n;
    }
    public static List<(Point3d From, Point3d To)> SpanSegments(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        List<(PoleRecord Pole, double At)> poles = PolesOnRoute(db, tr, pl, s);
        var segs = new List<(Point3d, Point3d)>();
        // Consecutive poles in PolesOnRoute order form the segments, so n poles give n-1 segments,
        // and zero or one pole gives an empty list.
        for (int i = 0; i < poles.Count - 1; i++)
            segs.Add((poles[i].Pole.Position, poles[i + 1].Pole.Position));
        return segs;
    }
}
