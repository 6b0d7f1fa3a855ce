using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcadTools;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

/// <summary>Подписи пролётов: ключи пролётов, имя линии, поиск свободного места для подписи.</summary>
public static partial class Drawing
{
    /// <summary>Ключ пролёта между двумя опорами: дескрипторы обеих по ходу маршрута.</summary>
    static string PolePairKey(PoleRecord a, PoleRecord b) => a.Handle + "-" + b.Handle;

    /// <summary>Число в данных подписи: без потерь и без настроек машины.</summary>
    static string FormatNumber(double v) => v.ToString("R", CultureInfo.InvariantCulture);

    static double? ParseNumber(Dictionary<string, string> d, string key) =>
        double.TryParse(d.GetValueOrDefault(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : null;

    /// <summary>Ширина однострочного текста данной высоты (по ширине знака надписей).</summary>
    static double MeasureTextWidth(string text, double height) => (text ?? "").Length * height * OutlineCharWidth;

    /// <summary>Имя линии для подписей пролётов; пусто, если у линии нет имени.</summary>
    static string ResolveLineName(Database db, Transaction tr, ObjectId routeId, ProjectSettings s, int depth)
    {
        var title = LineTitle(db, tr, routeId, s, out _, depth);
        return title == LineStatus.NoPower ? "" : title;
    }

    /// <summary>
    /// Где стоит прежняя подпись длины относительно середины своего пролёта: ключ пролёта, сдвиг
    /// вдоль пролёта и по нормали влево. Середина и направление — сохранённые при подписи, иначе
    /// нынешние; null, если ключа нет или пролёта с таким ключом больше нет.
    /// </summary>
    static (string, double, double)? ComputeSpanLabelPlacement(Transaction tr, MText t, List<(PoleRecord, double)> poles, ProjectSettings s, Polyline route)
    {
        var d = NzStore.Read(tr, t);
        var key = d?.GetValueOrDefault(StringTable.SpanKey());
        if (string.IsNullOrEmpty(key)) return null;
        int i = 0;
        while (i < poles.Count - 1 && PolePairKey(poles[i].Item1, poles[i + 1].Item1) != key) i++;
        if (i >= poles.Count - 1) return null;
        var a = poles[i].Item1.Position;
        var b = poles[i + 1].Item1.Position;
        if ((b - a).Length < 1e-9) return null;
        var mid = a + (b - a) * 0.5;
        var dir = (b - a).GetNormal();
        if (ParseNumber(d, StringTable.MidXKey()) is double midX && ParseNumber(d, StringTable.MidYKey()) is double midY)
            mid = new Point3d(midX, midY, mid.Z);
        if (ParseNumber(d, StringTable.DirXKey()) is double dx && ParseNumber(d, StringTable.DirYKey()) is double dy
            && new Vector3d(dx, dy, 0).Length > 1e-9)
            dir = new Vector3d(dx, dy, 0).GetNormal();
        var v = t.Location - mid;
        return (key, v.DotProduct(dir), v.DotProduct(LeftNormal(dir)));
    }

    /// <summary>Запомненные контуры подписей и размеров, которые новые подписи обходят.</summary>
    static List<(ObjectId, Point2d[])> GetSpanTexts(Database db, Transaction tr) => _spanTexts ??= new List<(ObjectId, Point2d[])>();

    /// <summary>
    /// Пролёты, на которых стоит имя линии: по умолчанию первый пролёт и пролёт после каждой опоры,
    /// от которой начинается другой маршрут; в ином режиме — каждый пролёт.
    /// </summary>
    static HashSet<int> FindLabelSlots(Database db, Transaction tr, Polyline route, List<(PoleRecord, double)> poles, ObjectId routeId, ProjectSettings s)
    {
        var slots = new HashSet<int>();
        if (poles.Count < 2) return slots;
        if (s.LineNameSpans != StringTable.LineNameSpansDefault())
        {
            for (int i = 0; i < poles.Count - 1; i++) slots.Add(i);
            return slots;
        }
        var scan = new RouteScan { routeId = routeId, Transaction = tr };
        var heads = new HashSet<ObjectId>(AllRoutes(db, tr).Where(scan.IsOtherRoute).Select(scan.ResolveStartPole).Where(id => !id.IsNull));
        slots.Add(0);
        for (int i = 1; i < poles.Count - 1; i++)
            if (heads.Contains(poles[i].Item1.Id)) slots.Add(i);
        return slots;
    }

    /// <summary>
    /// Свободное место для подписи вдоль пролёта: от <paramref name="at"/> со сдвигом
    /// <paramref name="side"/>, шагами в полвысоты текста вдоль <paramref name="dir"/> в пределах
    /// пролёта. Текст при поиске переставляется; null — места нет.
    /// </summary>
    static Point3d? SearchAlongSpan(MText text, Point3d at, Vector3d dir, Vector3d side, double spanLength)
    {
        var boxes = _spanTexts;
        var holder = new TextHolder { text = text, Height = text.TextHeight };
        var angle = DrawingMath.GetTextAngle(text);
        var reach = Math.Max(0, (spanLength - MeasureTextWidth(text.Contents, text.TextHeight)) / 2);
        var step = Math.Max(text.TextHeight / 2, 1e-6);
        var keep = text.Location;
        for (int k = 0; k * step <= reach + 1e-9; k++)
        {
            foreach (var sign in k == 0 ? new[] { 1 } : new[] { 1, -1 })
            {
                var cand = at + side + dir * (sign * k * step);
                text.Location = cand;
                var probe = new ProbeAttempt
                {
                    TextHolder = holder,
                    Box = GetTextCorners(text, 0),
                    along = Rect(cand, spanLength, text.TextHeight, angle, 0.5, 0.5),
                };
                if (boxes == null || !boxes.Any(probe.IsCollidingText)) { text.Location = keep; return cand; }
            }
        }
        text.Location = keep;
        return null;
    }

    /// <summary>Свободное место для подписи длины: сначала на своей стороне, потом на другой.</summary>
    static Point3d? FindFreeSpot(Database db, Transaction tr, MText text, Point3d mid, Vector3d dir, Vector3d side, double spanLength) =>
        SearchAlongSpan(text, mid, dir, side, spanLength) ?? SearchAlongSpan(text, mid, dir, -side, spanLength);

    /// <summary>
    /// Ставит имя линии у пролёта: текст под углом образца, в свободном месте вдоль пролёта на
    /// стороне <paramref name="side"/>; помечается как пометка пролёта маршрута. null — места нет.
    /// </summary>
    static ObjectId? PlaceSpanLabel(Database db, Transaction tr, BlockTableRecord space, ObjectId layer, MText template, string text,
        Point3d at, Vector3d dir, Vector3d side, double spanLength, string routeHandle, ProjectSettings s, string spanKey)
    {
        var mt = DrawingMath.WithTextAngle(new MText
        {
            Contents = FontSafe.Clean(text),
            TextHeight = s.ToUnits(s.TextHeightM),
            TextStyleId = Labels.EnsureTextStyle(tr, db),
            Attachment = AttachmentPoint.MiddleCenter,
            Location = at + side,
            LayerId = layer,
        }, DrawingMath.GetTextAngle(template));
        if (SearchAlongSpan(mt, at, dir, side, spanLength) is not Point3d spot) { mt.Dispose(); return null; }
        mt.Location = spot;
        mt.BackgroundFill = true;
        mt.UseBackgroundColor = true;
        mt.BackgroundScaleFactor = 1.2;
        space.AppendEntity(mt);
        tr.AddNewlyCreatedDBObject(mt, true);
        NzStore.Write(tr, mt, StringTable.SpanMarkType(), new Dictionary<string, string>
        {
            [StringTable.Text1033()] = routeHandle,
            [StringTable.SpanKey()] = spanKey,
            [StringTable.ManualKey()] = StringTable.GetString13(),
        });
        GetSpanTexts(db, tr).Add((mt.ObjectId, GetTextCorners(mt, 0)));
        return mt.ObjectId;
    }

    /// <summary>
    /// Имя линии, не уместившееся вдоль пролёта: выноска от середины пролёта в сторону
    /// <paramref name="side"/>, помеченная как пометка пролёта маршрута.
    /// </summary>
    static void AddLeaderNote(Database db, Transaction tr, BlockTableRecord space, ObjectId layer, string text, Point3d mid, Vector3d side,
        string routeHandle, ProjectSettings s, string spanKey)
    {
        var h = s.ToUnits(s.TextHeightM);
        var landing = mid + side.GetNormal() * (3 * h);
        var ml = new MLeader();
        ml.SetDatabaseDefaults(db);
        ml.ContentType = ContentType.MTextContent;
        ml.MText = new MText { Contents = FontSafe.Clean(text), TextHeight = h, TextStyleId = Labels.EnsureTextStyle(tr, db), Location = landing };
        ml.TextHeight = h;
        ml.ArrowSize = h / 2;
        ml.AddLeaderLine(mid);
        ml.TextLocation = landing;
        ml.LayerId = layer;
        space.AppendEntity(ml);
        tr.AddNewlyCreatedDBObject(ml, true);
        NzStore.Write(tr, ml, StringTable.SpanMarkType(), new Dictionary<string, string>
        {
            [StringTable.Text1033()] = routeHandle,
            [StringTable.SpanKey()] = spanKey,
        });
        var box = ml.Bounds is Extents3d e ? Rect(e.MinPoint, e.MaxPoint.X - e.MinPoint.X, e.MaxPoint.Y - e.MinPoint.Y, 0) : GetSquareCorners(landing, h);
        GetSpanTexts(db, tr).Add((ml.ObjectId, box));
    }
}
