/*
 * Reads coordinate-grid crosses from the drawing, turns drawing coordinates into geodetic ones,
 * and builds a coordinate table and vertex labels for polyline points. Lines picks the polylines.
 * Table walks their vertices through Of and hands the named points back through its out list.
 * Label takes that list and replaces the point labels in model space. ReadCross stands apart: it
 * finds a cross near a pick point and reads its two values from nearby text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

namespace Ixdavel.Acad;

/// <summary>Крест координатной сетки: точка и значения координат с подписей рядом.</summary>
public sealed class GeoCross
{
    public Point3d Point { get; set; }      // точка креста
    /// <summary>
    /// Both X and Y stay null when ReadCross finds no numeric label of that orientation near the
    /// cross.
    /// </summary>
    public double? X { get; set; }          // значение с горизонтальной подписи
    public double? Y { get; set; }
}

/// <summary>Координатная привязка: кресты сетки, таблица координат и подписи точек:
/// x_geo = y·k + dX, y_geo = x·k + dY.</summary>
public static class Geo
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public const string Layer = "NZ_КООРДИНАТЫ";
    /// <summary>
    /// Every point label carries this kind tag, and Label erases tagged MText before placing new
    /// labels.
    /// </summary>
    const string KindPoint = "geopt";  // подпись точки
    public const double ControlTolM = 0.05;

    /// <summary>Число из подписи: не меньше трёх цифр, кроме цифр допускаются только точка и минус.</summary>
    static double? ParseNumber(string text)
    {
        // Two strings from StringTable are stripped and a decimal comma becomes a point, so
        // "-12,50" turns into "-12.50" and parses as -12.5.
        string t = (text ?? "").Trim()
            .Replace(StringTable.GetString53(), "")
            .Replace(StringTable.CoC(), "")
            .Replace(',', '.');
        // "12,5" has fewer than three digits and is rejected, and any other character rejects the
        // whole text. "1.2.3" or "5-3" passes this check but fails TryParse, so it also gives
        // null.
        if (t.Count(char.IsDigit) < 3 || t.Any(c => !char.IsDigit(c) && c != '.' && c != '-')) return null;
        return double.TryParse(t, NumberStyles.Float, Inv, out double v) ? v : null;
    }

    /// <summary>Крест у точки выбора: ближайший блок без словаря расширения и числовые подписи рядом
    /// (горизонтальная → X, вертикальная → Y).</summary>
    public static GeoCross ReadCross(Database db, Transaction tr, ProjectSettings s, Point3d pick)
    {
        double looseTol = s.U(1.0);
        double snap = s.U(6.0);
        var cross = new GeoCross { Point = new Point3d(pick.X, pick.Y, 0) };
        var btr0 = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        var texts = new List<(Point3d at, double rot, string s)>();
        // Starting at looseTol means only a block reference strictly closer than that to the pick
        // can move the cross. Otherwise the pick point, flattened to z = 0, is kept.
        double best = looseTol;
        foreach (ObjectId id in btr0)
        {
            string dx = id.ObjectClass.DxfName;
            if (dx != DxfNames.Insert && dx != DxfNames.Mtext && dx != DxfNames.Text) continue;
            var ent = tr.GetObject(id, OpenMode.ForRead);
            if (ent is BlockReference br)
            {
                double dd = Dist(br.Position, pick);
                // Block references with an extension dictionary are skipped, so only plain inserts
                // count as crosses.
                if (dd < best && ent.ExtensionDictionary.IsNull)
                { best = dd; cross.Point = new Point3d(br.Position.X, br.Position.Y, 0); }
                continue;
            }
            // Texts are gathered by distance to the pick point, but the choice below measures
            // distance to the snapped cross point.
            if (ent is DBText tt && Dist(tt.Position, pick) <= snap) { texts.Add((tt.Position, tt.Rotation, tt.TextString)); continue; }
            if (ent is MText mt && Dist(mt.Location, pick) <= snap) texts.Add((mt.Location, DrawingMath.GetTextAngle(mt), mt.Text));
        }
        double bV = double.MaxValue, bH = double.MaxValue;
        foreach (var (at, rot, raw) in texts)
        {
            double? v = ParseNumber(raw);
            if (v == null) continue;
            double val = v.Value;
            // |sin| below 0.2 means within about 11.5° of horizontal, and above 0.98 means within
            // about 11.5° of vertical. Texts at angles in between are ignored. For each
            // orientation only the closest numeric text is kept.
            double sn = Math.Abs(Math.Sin(rot));
            double d = Dist(at, cross.Point);
            if (sn < 0.2 && d < bV) { bV = d; cross.X = val; }       // текст горизонтальный → X
            else if (sn > 0.98 && d < bH) { bH = d; cross.Y = val; } // вертикальный → Y
        }
        return cross;
    }

    static double Dist(Point3d a, Point3d b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    /// <summary>Координаты чертежа → геодезические: оси меняются местами, масштаб и сдвиг из настроек.</summary>
    public static (double gx, double gy) Of(ProjectSettings s, double drawingX, double drawingY)
    {
        // A missing scale falls back to 1. Example: drawing point (10, 20) with scale 0.5, GeoDx
        // 1000 and GeoDy 2000 gives gx = 20·0.5 + 1000 = 1010 and gy = 10·0.5 + 2000 = 2005.
        double m = s.MetersPerUnit ?? 1.0;
        return (drawingY * m + s.GeoDx, drawingX * m + s.GeoDy);
    }

    public static string BindingText(ProjectSettings s)
    {
        string name = s.GeoName.Length > 0 ? "№ " + s.GeoName + " — " : "";
        // The shift clause appears only when at least one offset is 1e-6 or larger in magnitude.
        string shift = Math.Abs(s.GeoDx) < 1e-6 && Math.Abs(s.GeoDy) < 1e-6
            ? ""
            : $" (перенос на карте: {App.Num(s.GeoDx)}, {App.Num(s.GeoDy)} м)";
        return $"Привязка к системе ДТГ — {name}вертикальная Z2{shift}: выбор — {(s.GeoChecked ? "с доучётом" : "без доучёта")}; субьекта, улицы.";
    }

    /// <summary>Таблица координат угловых точек полилиний (Y[м], X[м]).</summary>
    public static DocTable Table(Database db, Transaction tr, ProjectSettings s,
        IEnumerable<ObjectId> lineIds, out List<(ObjectId line, string name, Point3d pos)> points)
    {
        double k = s.MetersPerUnit ?? 1.0;
        var t = new DocTable
        {
            Title = "Координаты характерных точек",
            Head = ["Линия", "Название", "Y, м", "X, м", "Угол, °", "Длина, м"],
            Widths = [40, 18, 30, 30, 22, 26],
            Left = new int[1], HeaderHeight = 12,
        };
        // Filled in row order, each entry holding the vertex at the polyline's elevation, ready to
        // pass to Label.
        points = [];
        // Numbering runs on across all lines, so point names are unique within one table and do
        // not restart per line.
        int n = 0;
        foreach (var id in lineIds)
        {
            // Anything that is not a polyline with at least two vertices gets no rows.
            if (tr.GetObject(id, OpenMode.ForRead) is not Polyline pl || pl.NumberOfVertices < 2) continue;
            string lname = LineName(tr, pl);
            int cnt = pl.NumberOfVertices;
            for (int i = 0; i < cnt; i++)
            {
                Point2d p = pl.GetPoint2dAt(i);
                string pointName = StringTable.aMd() + (++n).ToString(Inv);
                var (gx, gy) = Of(s, p.X, p.Y);
                // угол поворота (°) при вершине; у концов линии пусто
                string angle = "";
                // The angle is between the incoming and outgoing segment directions, so a straight
                // run gives 0. Vertices (0,0), (10,0), (10,10) give a = (10,0) and b = (0,10), so
                // the angle is 90. A zero-length neighbouring segment leaves the cell blank.
                if (i > 0 && i < cnt - 1)
                {
                    var a = p - pl.GetPoint2dAt(i - 1);
                    var b = pl.GetPoint2dAt(i + 1) - p;
                    if (a.Length > 1e-9 && b.Length > 1e-9)
                        angle = App.Num(a.GetAngleTo(b) * 180 / Math.PI, "0.##");
                }
                // Straight distance from this vertex to the next one by index, scaled by k; the
                // last vertex has no length.
                string len = i < cnt - 1
                    ? App.Num(pl.GetPoint2dAt(i + 1).GetDistanceTo(p) * k)
                    : "";
                // название линии — в строке её первой точки
                t.Rows.Add([i == 0 ? lname : "", pointName, App.Num(gy), App.Num(gx), angle, len]);
                points.Add((id, pointName, new Point3d(p.X, p.Y, pl.Elevation)));
            }
        }

        t.Notes.Add(BindingText(s));
        t.Notes.Add("Данные получены с цифрового топографического плана местности. Точность— 0,5 м.");
        return t;
    }

    /// <summary>Название линии: запись линии → сохранённое имя → тип («Профиль»/«Разрез»).</summary>
    static string LineName(Transaction tr, Polyline pl)
    {
        // Priority order: the record from Kl.ReadLine for kind "line", then the stored name, then
        // a generic word by kind.
        string kind = NzStore.Kind(tr, pl) ?? "";
        if (kind == "line")
        {
            var rec = Kl.ReadLine(tr, pl.ObjectId);
            if (rec != null) return rec.Name;
        }
        string name = NzStore.Read(tr, pl)?.GetValueOrDefault(NzStore.K_Name) ?? "";
        if (name.Length > 0) return name;
        return kind switch { "profline" => "Профиль", "csecline" => "Разрез", _ => "Линия" };
    }

    /// <summary>Линии для точек — из выбора, иначе все линии трасс, профилей и разрезов чертежа.</summary>
    public static List<ObjectId> Lines(Database db, Transaction tr, IEnumerable<ObjectId>? selected)
    {
        // The DXF name is checked first, so only polylines are opened to read their kind.
        bool IsTrackedLine(ObjectId id) =>
            id.ObjectClass.DxfName == DxfNames.Polyline
            && NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) is "line" or "profline" or "csecline";
        var sel = selected?.Where(IsTrackedLine).ToList() ?? [];
        // With no selection, or nothing in it that qualifies, every tracked line in model space is
        // used.
        if (sel.Count > 0) return sel;
        var btr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        return btr.Cast<ObjectId>().Where(IsTrackedLine).ToList();
    }

    /// <summary>Подписи имён точек у вершин: прежние подписи этих линий и подписи без линии удаляются,
    /// новые ставятся со смещением от точки.</summary>
    public static int Label(Database db, Transaction tr, ProjectSettings s,
        IReadOnlyList<(ObjectId line, string no, Point3d pos)> points)
    {
        var keep = new HashSet<ObjectId>(points.Select(p => p.line));
        var btr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        foreach (ObjectId id in btr)
            if (id.ObjectClass.DxfName == DxfNames.Mtext
                && NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == KindPoint)
            {
                var e = tr.GetObject(id, OpenMode.ForRead);
                ObjectId link = NzStore.ReadLink(tr, e);
                // Labels whose link is null or erased are orphans, and labels of lines being
                // relabelled are replaced. Labels linked to other live lines stay.
                if (link.IsNull || link.IsErased || keep.Contains(link))
                { e.UpgradeOpen(); e.Erase(); }
            }
        double h = s.U(s.TextHeightM);
        ObjectId layer = Drawing.EnsureLayer(db, tr, Layer, 7);
        ObjectId style = Labels.EnsureTextStyle(tr, db);
        foreach (var (line, name, pos) in points)
        {
            // The 0.6·h offset along both axes is rotated by this angle, and the same angle is
            // applied to the text.
            double o = DrawingMath.GetViewAngle(db);
            var mtx = DrawingMath.WithTextAngle(new MText
            {
                Contents = FontSafe.Clean(name), TextHeight = h, TextStyleId = style,
                Attachment = AttachmentPoint.BottomLeft,
                Location = pos + DrawingMath.RotateOffset(0.6 * h, 0.6 * h, o),
                LayerId = layer,
            }, o);
            btr.AppendEntity(mtx);
            tr.AddNewlyCreatedDBObject(mtx, true);
            // Storing the kind and the link to the line lets the next Label call find and erase
            // this label.
            NzStore.Write(tr, mtx, KindPoint, new() { [NzStore.K_No] = name }, line);
        }
        // Returns the number of labels placed, not the number erased.
        return points.Count;
    }
}
