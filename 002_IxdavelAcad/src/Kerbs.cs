/*
 * Reads, creates and tags kerb-ribbon polylines in model space, and turns drawing curves into
 * point lists for them. Each ribbon carries a key/value dictionary kept through NzStore: `Write`
 * fills it with place, build, curb and the parent object's handle, and `All` reads it back with
 * vertices scaled to metres. `TakenWhole` gathers the parent handles of ribbons not marked
 * partial, and `LayerLines` uses them to drop source lines that already have a whole ribbon.
 * `IsOpenLine` decides which curves count as open, and `PointsOf` and `Part` sample curves, whole
 * or between two parameters, into 2D points.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Placement;

namespace Ixdavel.Acad;

/// <summary>Ленточки кромки.</summary>
public static class Kerbs
{
    public const string Layer = "NZ_КРОМКИ";

    /// <summary>Все ленточки кромки из пространства модели, координаты в метрах.</summary>
    public static List<KerbRecord> All(Database db, Transaction tr, ProjectSettings s)
    {
        // Scales drawing units to metres, with units taken as metres when MetersPerUnit is unset.
        // For example, MetersPerUnit 0.001 turns vertex (12000, 5000) into (12, 5).
        double k = s.MetersPerUnit ?? 1.0;
        var res = new List<KerbRecord>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            // The DXF class name is checked on the ObjectId itself, so only candidate polylines
            // are opened.
            if (id.ObjectClass.DxfName != StringTable.PolylineDxfName()) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Polyline pl) continue;
            // Plain user polylines carry no kerb kind and are skipped; only tagged ribbons become
            // records.
            if (NzStore.Kind(tr, pl) != StringTable.KerbKind()) continue;
            Dictionary<string, string> m = NzStore.Read(tr, pl);
            // Keys missing from the stored dictionary are replaced by the StringTable defaults.
            var r = new KerbRecord
            {
                Id = id,
                Place = m.GetValueOrDefault(StringTable.PlaceKey()) ?? StringTable.DefaultPlace(),
                Build = m.GetValueOrDefault(StringTable.GetString303()) ?? StringTable.DefaultBuild(),
                Curb = m.GetValueOrDefault(StringTable.CurbKey()) ?? StringTable.DefaultCurb(),
            };
            // Only vertex positions are copied and bulges are dropped, so arc segments appear as
            // straight chords in the record.
            for (int i = 0; i < pl.NumberOfVertices; i++)
            {
                Point2d p = pl.GetPoint2dAt(i);
                r.Points.Add(new Pt(p.X * k, p.Y * k));
            }
            res.Add(r);
        }
        return res;
    }

    /// <summary>
    /// Нанести ленточку кромки на отдельный непечатаемый слой и записать её параметры.
    /// </summary>
    public static ObjectId Add(Database db, Transaction tr,
        IReadOnlyList<Point2d> pts, ObjectId src, string place, string build, string curb)
    {
        // The layer is set non-plottable on every call, which also reverts a manual change to
        // plottable.
        ObjectId layer = Drawing.EnsureLayer(db, tr, StringTable.KerbLayerName(), 40);
        ((LayerTableRecord)tr.GetObject(layer, OpenMode.ForWrite)).IsPlottable = false;
        var pl = new Polyline { LayerId = layer };
        // Zero bulge and widths make every segment straight.
        for (int i = 0; i < pts.Count; i++) pl.AddVertexAt(i, pts[i], 0, 0, 0);
        ObjectId id = ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite)).AppendEntity(pl);
        // Registers the new polyline with the transaction so it is committed or disposed with it.
        tr.AddNewlyCreatedDBObject(pl, true);
        // Write runs only after the polyline is appended and registered, so the data goes onto a
        // database-resident object.
        Write(tr, pl, src, place, build, curb);
        return id;
    }

    /// <summary>Объект по шестнадцатеричному handle; <c>ObjectId.Null</c>, если найти не удалось.</summary>
    public static ObjectId Source(Database db, string handle)
    {
        if (string.IsNullOrEmpty(handle)) return ObjectId.Null;
        // The handle is parsed as hexadecimal, so "1A3" becomes 419. A bad string or a handle not
        // in the database throws, and the catch turns that into ObjectId.Null.
        try { return db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0); }
        catch { return ObjectId.Null; }
    }

    /// <summary>Задать параметры ленточки кромки: привязка к участку и зона/здание/поребрик.</summary>
    public static void Write(Transaction tr, Polyline pl, ObjectId src,
        string place, string build, string curb, bool? part = null)
    {
        // The existing dictionary is reused, so keys other than those set below are kept.
        var m = NzStore.Read(tr, pl) ?? new();
        m.Remove(StringTable.StaleKey1()); m.Remove(StringTable.StaleKey2());
        m[StringTable.PlaceKey()] = place;
        m[StringTable.GetString303()] = build;
        m[StringTable.CurbKey()] = curb;
        // Handle.ToString gives the hex form that Source parses and TakenWhole collects.
        m[StringTable.ParentKey()] = src.IsNull ? StringTable.GetString30() : src.Handle.ToString();
        // part is three-state: true sets the marker, false removes it, and null leaves any stored
        // marker untouched.
        if (part == true) m[StringTable.PartKey()] = StringTable.GetString13(); else if (part == false) m.Remove(StringTable.PartKey());
        NzStore.Write(tr, pl, StringTable.KerbKind(), m, ObjectId.Null);
    }

    /// <summary>
    /// Handle-ы участков, к которым привязаны ленточки кромки, не помеченные как частичные.
    /// </summary>
    public static HashSet<string> TakenWhole(Database db, Transaction tr)
    {
        var res = new HashSet<string>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != StringTable.PolylineDxfName()) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Polyline pl) continue;
            if (NzStore.Kind(tr, pl) != StringTable.KerbKind()) continue;
            var m = NzStore.Read(tr, pl);
            // Partial ribbons are skipped, so their parent line stays available to LayerLines.
            if (m.GetValueOrDefault(StringTable.PartKey()) == StringTable.GetString13()) continue;
            string h = m.GetValueOrDefault(StringTable.ParentKey());
            // Missing or empty parent values are not added.
            if (h is { Length: > 0 }) res.Add(h);
        }
        return res;
    }

    /// <summary>Незамкнутая линия: полилиния с несовпадающими концами, отрезок, дуга или иная незамкнутая кривая.</summary>
    public static bool IsOpenLine(Entity e) => e switch
    {
        Polyline p => !p.Closed && p.NumberOfVertices >= 2
                      && p.GetPoint2dAt(0).GetDistanceTo(p.GetPoint2dAt(p.NumberOfVertices - 1)) > 1e-9,
        Line or Arc => true,
        Circle or Ellipse => false,
        Curve c => !c.Closed,
        _ => false,
    };

    /// <summary>
    /// Незамкнутые линии слоя <paramref name="layer"/> в пространстве модели, кроме объектов
    /// программы и участков из <see cref="TakenWhole"/>; в <paramref name="why"/> — что на слое пропущено.
    /// </summary>
    public static List<(ObjectId Id, List<Point2d> Pts)> LayerLines(Database db, Transaction tr,
        string layer, out string why)
    {
        // Keeps this value when nothing on the layer is skipped.
        why = StringTable.GetString30();
        var res = new List<(ObjectId, List<Point2d>)>();
        // Reserved and service layers return an empty list at once with a reason, and the prefix
        // checks ignore case.
        if (layer == StringTable.GetString342()) { why = StringTable.ReasonReservedLayer(); return res; }
        if (layer.StartsWith(StringTable.ServiceLayerPrefix(), StringComparison.OrdinalIgnoreCase)
            || layer.StartsWith(StringTable.GetString50(), StringComparison.OrdinalIgnoreCase)) { why = StringTable.ReasonServiceLayer(); return res; }
        // Computed once before the scan rather than per entity.
        var taken = TakenWhole(db, tr);
        int closed = 0, hatches = 0, blocks = 0, ann = 0;
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (tr.GetObject(id, OpenMode.ForRead) is not Entity e
                || !string.Equals(e.Layer, layer, StringComparison.OrdinalIgnoreCase)) continue;
            // Objects tagged with any NzStore kind belong to the program and are skipped without
            // being counted.
            if (NzStore.Kind(tr, e) != null) continue;
            // Only hatches, block references, text and curves are handled; other entity types are
            // skipped without a count.
            switch (e)
            {
                case Hatch: hatches++; continue;
                case BlockReference: blocks++; continue;
                case DBText or MText: ann++; continue;
                case Curve c:
                    // Closed curves are counted. Curves already taken whole are skipped silently
                    // and do not appear in the reason.
                    if (!IsOpenLine(c)) { closed++; continue; }
                    if (taken.Contains(c.Handle.ToString())) continue;
                    // Curves that PointsOf cannot turn into at least two points are dropped
                    // silently.
                    if (PointsOf(c) is { } pts) res.Add((id, pts));
                    continue;
            }
        }
        var list = new List<string>();
        if (closed > 0)  list.Add(StringTable.ClosedCountLabel() + closed);
        if (hatches > 0) list.Add(StringTable.HatchCountLabel() + hatches);
        if (blocks > 0)  list.Add(StringTable.BlockCountLabel() + blocks);
        if (ann > 0)     list.Add(StringTable.TextCountLabel() + ann);
        // With 2 closed curves and 1 hatch, the reason is the prefix, the closed label with 2, the
        // separator, the hatch label with 1, then the suffix.
        if (list.Count > 0) why = StringTable.ReasonPrefix() + string.Join(StringTable.GetString223(), list) + StringTable.ReasonSuffix();
        return res;
    }

    /// <summary>
    /// Точки кривой между параметрами <paramref name="a"/> и <paramref name="b"/>;
    /// дуговые сегменты полилинии и прочие кривые дискретизируются.
    /// </summary>
    public static List<Point2d> Part(Curve c, double a, double b)
    {
        var res = new List<Point2d>();
        void Add(double u)
        {
            Point3d p = c.GetPointAtParameter(u);
            var q = new Point2d(p.X, p.Y);
            // A point within 1e-9 of the last one is dropped, so shared segment ends are not
            // duplicated.
            if (res.Count == 0 || res[^1].GetDistanceTo(q) > 1e-9) res.Add(q);
        }
        Add(a);
        if (c is Polyline pl)
        {
            // On a polyline, parameter i is vertex index i, so the loop walks segments clamped to
            // [a, b]. With a=0.5 and b=2.25 it visits [0.5,1], [1,2] and [2,2.25].
            for (int i = (int)Math.Floor(a); i < Math.Ceiling(b); i++)
            {
                double u = Math.Max(a, i), v = Math.Min(b, i + 1);
                // Bulged segments get 11 interior points at twelfths of the span. Straight
                // segments add only their end point.
                if (i < pl.NumberOfVertices - 1 && Math.Abs(pl.GetBulgeAt(i)) > 1e-9)
                    for (int j = 1; j < 12; j++) Add(u + (v - u) * j / 12);
                Add(v);
            }
        }
        else
        {
            // Other curves are split into 24 equal parameter steps, not equal lengths, and a line
            // needs just its end point.
            int n = c is Line ? 1 : 24;
            for (int j = 1; j <= n; j++) Add(a + (b - a) * j / n);
        }
        return res;
    }

    /// <summary>Вершины линии‑участка: полилиния как есть, отрезок — два конца, дуга/сплайн — дискретизация.</summary>
    public static List<Point2d>? PointsOf(Entity e)
    {
        var pts = new List<Point2d>();
        switch (e)
        {
            case Polyline pl:
                for (int i = 0; i < pl.NumberOfVertices; i++) pts.Add(pl.GetPoint2dAt(i));
                // A closed polyline with more than two vertices repeats the first point to close
                // the ring. Bulges are ignored here.
                if (pl.Closed && pts.Count > 2) pts.Add(pts[0]);
                break;
            case Line li:
                pts.Add(new Point2d(li.StartPoint.X, li.StartPoint.Y));
                pts.Add(new Point2d(li.EndPoint.X, li.EndPoint.Y));
                break;
            case Arc a:
                // 12 equal parameter steps give 13 points, including both ends of the arc.
                for (int i = 0; i <= 12; i++)
                {
                    Point3d p = a.GetPointAtParameter(a.StartParam + (a.EndParam - a.StartParam) * i / 12);
                    pts.Add(new Point2d(p.X, p.Y));
                }
                break;
            case Curve c:
                try
                {
                    // The step is at least 1.0, or 1/32 of the range if that is larger. A range of
                    // 0 to 64 steps by 2 for 33 samples, and 0 to 1 gives only both ends.
                    for (double u = c.StartParam; u <= c.EndParam + 1e-9;
                        u += Math.Max(1.0, (c.EndParam - c.StartParam) / 32))
                    {
                        Point3d p = c.GetPointAtParameter(Math.Min(u, c.EndParam));
                        pts.Add(new Point2d(p.X, p.Y));
                    }
                    Point3d end = c.GetPointAtParameter(c.EndParam);
                    var endPt = new Point2d(end.X, end.Y);
                    // Appends the exact end point if the stepping stopped short of it.
                    if (pts[^1].GetDistanceTo(endPt) > 1e-9) pts.Add(endPt);
                }
                catch { return null; }
                break;
            default:
                return null;
        }
        // Results with fewer than two points, such as a one-vertex polyline, return null.
        return pts.Count >= 2 ? pts : null;
    }
}
