/*
 * Manages leader labels, which are inserts of a one-line block carrying a top and a bottom
 * attribute, along with the labels tied to poles. It creates the text style, the dimension style
 * and the leader block when they are missing. Leader geometry is kept as extended data on the
 * insert: tip length and angle from the insertion point, shelf length in text heights, and a flip
 * flag. WriteLeaderData writes these four values and ReadLeaderData reads them, and the setters
 * and placement methods go through that pair. CreateLeader searches for a free shelf spot, records
 * each candidate in PlaceLog and sets LastPlacementClean. Sync uses Map, UpdateLeader and
 * CreateLeader to bring the pole labels into line with the poles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

/// <summary>
/// Выноски (вставки блока выноски с двумя атрибутами: надпись над полкой и под ней) и надписи опор.
/// Геометрия выноски — в расширенных данных вставки (<see cref="LeaderApp"/>): длина и угол до
/// острия от точки вставки, длина полки, признак «полка влево».
/// </summary>
public static partial class Labels
{
    /// <summary>
    /// Name of the leader block definition that EnsureBlock creates and that BlockAvailable checks
    /// for.
    /// </summary>
    public const string LeaderBlockName = "NZ_ВЫНОСКА";
    public const string MeterBlockName = "NZ_СЧЁТЧИК";
    /// <summary>
    /// Text styles and dimension styles live in separate tables, so this name and DimStyleName can
    /// share a value without clashing.
    /// </summary>
    public const string TextStyleName = "NZ_ГОСТ";
    public const string DimStyleName = "NZ_ГОСТ";
    /// <summary>
    /// Tags of the two attributes in the leader block: the text above the shelf and the text below
    /// it.
    /// </summary>
    public const string AttTop = "ПОДПИСЬ";
    public const string AttBottom = "ПОДПИСЬ2";
    /// <summary>
    /// Registered application name under which each leader keeps its geometry in extended data.
    /// </summary>
    const string LeaderApp = "NZ_LEADER";

    /// <summary>Журнал подбора мест (пишется, пока не null).</summary>
    public static List<string> PlaceLog;

    /// <summary>Последняя выноска встала без наложений на другие.</summary>
    public static bool LastPlacementClean { get; private set; } = true;

    // ══════  Стили и блоки  ══════

    public static ObjectId EnsureTextStyle(Transaction tr, Database db)
    {
        var tt = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
        // An existing style is returned as it is, so its font is left alone.
        if (tt.Has(TextStyleName)) return tt[TextStyleName];
        tt.UpgradeOpen();
        var st = new TextStyleTableRecord { Name = TextStyleName, FileName = "isocpeur.ttf" };
        var id = tt.Add(st);
        tr.AddNewlyCreatedDBObject(st, true);
        return id;
    }

    /// <summary>
    /// Creates the dimension style when it is missing and sets the text style from EnsureTextStyle
    /// as its text style; an existing style is returned unchanged.
    /// </summary>
    public static ObjectId EnsureDimStyle(Transaction tr, Database db, ProjectSettings s)
    {
        var dt = (DimStyleTable)tr.GetObject(db.DimStyleTableId, OpenMode.ForRead);
        if (dt.Has(DimStyleName)) return dt[DimStyleName];
        dt.UpgradeOpen();
        var ds = new DimStyleTableRecord { Name = DimStyleName, Dimtxsty = EnsureTextStyle(tr, db) };
        var id = dt.Add(ds);
        tr.AddNewlyCreatedDBObject(ds, true);
        return id;
    }

    public static bool BlockAvailable(Database db, Transaction tr) =>
        ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead)).Has(LeaderBlockName);

    public static bool MeterBlockAvailable(Database db, Transaction tr) =>
        ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead)).Has(MeterBlockName);

    /// <summary>Определение блока выноски: полка единичной длины и два атрибута высотой 1 (масштаб вставки — высота текста).</summary>
    public static void EnsureBlock(Database db)
    {
        // This overload opens and commits its own transaction, so it must not be called while the
        // caller's transaction needs to see the new block before committing.
        using var tr = db.TransactionManager.StartTransaction();
        EnsureBlock(db, tr);
        tr.Commit();
    }

    static ObjectId EnsureBlock(Database db, Transaction tr)
    {
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        // The definition is built only once; later calls return the existing record unchanged.
        if (bt.Has(LeaderBlockName)) return bt[LeaderBlockName];
        bt.UpgradeOpen();
        var btr = new BlockTableRecord { Name = LeaderBlockName, Origin = Point3d.Origin };
        var id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);
        var style = EnsureTextStyle(tr, db);
        // Layer "0" and colour index 0 (ByBlock) let each insert's own layer and colour show
        // through on the shelf and the texts.
        void Add(Entity e) { e.Layer = "0"; e.ColorIndex = 0; btr.AppendEntity(e); tr.AddNewlyCreatedDBObject(e, true); }
        // The shelf is one unit long, and both attributes are one unit high. The insert's scale
        // factor therefore equals the text height, and the shelf in drawing units is the stored
        // shelf value times that scale.
        Add(new Line(Point3d.Origin, new Point3d(1, 0, 0)));
        Add(new AttributeDefinition(new Point3d(0.2, 0.3, 0), "", AttTop, AttTop, style) { Height = 1.0 });
        // The bottom text sits 1.3 units below the shelf, so its 1-unit height ends 0.3 below the
        // line, mirroring the top text.
        Add(new AttributeDefinition(new Point3d(0.2, -1.3, 0), "", AttBottom, AttBottom, style) { Height = 1.0 });
        return id;
    }

    // ══════  Геометрия выноски  ══════

    static TypedValue[] LeaderData(BlockReference br) =>
        br.GetXDataForApplication(LeaderApp)?.AsArray();

    public static bool IsLeader(Transaction tr, BlockReference br) => LeaderData(br) != null;

    /// <summary>
    /// Same test as IsLeader: the insert counts as a leader only when it carries the leader
    /// extended data.
    /// </summary>
    public static bool A(Transaction tr, BlockReference br) => IsLeader(tr, br);

    static void WriteLeaderData(BlockReference br, double length, double angle, double shelf, bool flipped)
    {
        // Extended data can only be set on an object open for write.
        if (!br.IsWriteEnabled) br.UpgradeOpen();
        // The layout is the application name, then three reals (code 1040: tip length, tip angle
        // in radians, shelf length in text heights), then a 16-bit integer (code 1070) for the
        // flip flag. ReadLeaderData relies on this exact order.
        br.XData = new ResultBuffer(
            new TypedValue((int)DxfCode.ExtendedDataRegAppName, LeaderApp),
            new TypedValue(1040, length), new TypedValue(1040, angle),
            new TypedValue(1040, shelf), new TypedValue(1070, (short)(flipped ? 1 : 0)));
    }

    static (double Length, double Angle, double Shelf, bool Flipped)? ReadLeaderData(BlockReference br)
    {
        var v = LeaderData(br);
        // Data shorter than the application name plus four values is treated as missing, so
        // callers fall back to their defaults.
        if (v == null || v.Length < 5) return null;
        return (Convert.ToDouble(v[1].Value, CultureInfo.InvariantCulture), Convert.ToDouble(v[2].Value, CultureInfo.InvariantCulture),
            Convert.ToDouble(v[3].Value, CultureInfo.InvariantCulture), Convert.ToInt32(v[4].Value, CultureInfo.InvariantCulture) != 0);
    }

    /// <summary>Остриё выноски относительно точки вставки: длина и угол; null — не выноска.</summary>
    public static (double Length, double Angle)? GetTipPolar(BlockReference br) =>
        ReadLeaderData(br) is { } d ? (d.Length, d.Angle) : null;

    /// <summary>
    /// Converts the stored polar tip to a point. For example, length 5 and angle π/2 give Position
    /// + (0, 5).
    /// </summary>
    public static Point3d? GetTipPoint(BlockReference br) =>
        GetTipPolar(br) is { } p ? br.Position + new Vector3d(p.Length * Math.Cos(p.Angle), p.Length * Math.Sin(p.Angle), 0) : null;

    /// <summary>
    /// Переносит остриё к точке <paramref name="tip"/> (вставка остаётся на месте), не доводя его на
    /// <paramref name="gap"/> (например, радиус знака опоры).
    /// </summary>
    public static void A(Transaction tr, BlockReference br, Point3d tip, double gap)
    {
        // A non-leader gets defaults of a zero tip, a shelf of one text height and no flip, so it
        // becomes a leader once the data is written.
        var d = ReadLeaderData(br) ?? (0.0, 0.0, 1.0, false);
        var v = tip - br.Position;
        // Only the plan-view distance counts; any difference in Z is ignored.
        double len = Math.Sqrt(v.X * v.X + v.Y * v.Y);
        // The gap is clamped at zero, and so is the result. For example, a tip 10 units away with
        // gap 1 stores length 9, and a gap larger than the distance stores 0.
        WriteLeaderData(br, Math.Max(0, len - Math.Max(0, gap)), Math.Atan2(v.Y, v.X), d.Shelf, d.Flipped);
    }

    /// <summary>
    /// Ставит надпись серединой полки в <paramref name="center"/> с полкой длиной <paramref name="width"/>
    /// (в единицах чертежа) и стороной <paramref name="flipped"/>; остриё остаётся на месте.
    /// </summary>
    public static void A(Transaction tr, BlockReference br, Point3d center, double width, bool flipped)
    {
        // The tip is taken before the insertion point moves, so recomputing the polar values below
        // keeps the tip fixed on the drawing.
        var tip = GetTipPoint(br);
        // The scale factor is the text height. A near-zero scale falls back to 1 to avoid dividing
        // by zero.
        double h = Math.Abs(br.ScaleFactors.X) > 1e-12 ? Math.Abs(br.ScaleFactors.X) : 1.0;
        if (!br.IsWriteEnabled) br.UpgradeOpen();
        // The insertion point is the left end of the shelf. For example, centre (20, 10) with
        // width 11 gives Position (14.5, 10).
        br.Position = center - new Vector3d(width / 2, 0, 0);
        // With no tip (not a leader), the vector is zero, so length 0 and angle Atan2(0, 0) = 0
        // are stored.
        var v = (tip ?? br.Position) - br.Position;
        // The shelf is stored in text heights. For example, width 11 at text height 2.5 stores
        // 4.4.
        WriteLeaderData(br, Math.Sqrt(v.X * v.X + v.Y * v.Y), Math.Atan2(v.Y, v.X), width / h, flipped);
    }

    public static double? GetShelfLength(BlockReference br) => ReadLeaderData(br)?.Shelf;

    /// <summary>
    /// Length is in text heights, the unit the block's one-unit shelf is scaled by; the tip and
    /// flip flag are kept.
    /// </summary>
    public static void SetShelfLength(BlockReference br, double length)
    {
        var d = ReadLeaderData(br) ?? (0.0, 0.0, 1.0, false);
        WriteLeaderData(br, d.Length, d.Angle, length, d.Flipped);
    }

    public static bool IsFlippedFlagSet(BlockReference br) => ReadLeaderData(br)?.Flipped ?? false;

    public static void SetFlipped(BlockReference br, bool flipped)
    {
        var d = ReadLeaderData(br) ?? (0.0, 0.0, 1.0, false);
        WriteLeaderData(br, d.Length, d.Angle, d.Shelf, flipped);
    }

    /// <summary>
    /// Alias that forwards straight to SetFlipped.
    /// </summary>
    public static void SetFlip(BlockReference br, bool flipped) => SetFlipped(br, flipped);

    // ══════  Тексты выноски  ══════

    static IEnumerable<AttributeReference> Attributes(Transaction tr, BlockReference br) =>
        br.AttributeCollection.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<AttributeReference>();

    static bool SetText(Transaction tr, BlockReference br, string tag, string text)
    {
        foreach (var a in Attributes(tr, br))
        {
            if (a.Tag != tag) continue;
            // A null text compares and writes as empty. An unchanged text returns false without
            // opening the attribute for write, which keeps the object unmodified.
            if (a.TextString == (text ?? "")) return false;
            a.UpgradeOpen();
            a.TextString = text ?? "";
            // Only the first attribute with the tag is changed. If no attribute has the tag, the
            // method returns false.
            return true;
        }
        return false;
    }

    /// <summary>Верхняя надпись выноски — группы через перенос строки; true, если текст сменился.</summary>
    public static bool A(Database db, Transaction tr, BlockReference br, IEnumerable<string> groups) =>
        SetText(tr, br, AttTop, string.Join("\n", groups));

    /// <summary>Номер на надписи опоры — её верхний текст; пусто, если это не выноска.</summary>
    public static string NumberOnLabel(Transaction tr, ObjectId labelId)
    {
        // A null, erased or non-block id yields an empty string rather than an exception.
        if (labelId.IsNull || labelId.IsErased || tr.GetObject(labelId, OpenMode.ForRead) is not BlockReference br) return "";
        return Attributes(tr, br).FirstOrDefault(a => a.Tag == AttTop)?.TextString ?? "";
    }

    /// <summary>
    /// Потребители, присоединённые к опоре, одной строкой: имя (или вид) и число наборов, если их
    /// больше одного. Стиль подписей домов здесь не меняет текста.
    /// </summary>
    public static string ConnectedText(Transaction tr, PoleRecord pole, string style) =>
        string.Join(", ", pole.Consumers.Select(c =>
            (c.Name.Length > 0 ? c.Name : Ixdavel.Core.Loads.ConsumerText.KindName(c.Kind))
            + (c.Count > 1 ? " ×" + c.Count.ToString(CultureInfo.InvariantCulture) : "")));

    /// <summary>Новое остриё и тексты; true, если что-то изменилось.</summary>
    public static bool UpdateLeader(Database db, Transaction tr, BlockReference br, Point3d tip, string top, string bottom)
    {
        // The non-short-circuit | makes sure both attributes are written even when the top one
        // already changed.
        bool changed = SetText(tr, br, AttTop, top) | SetText(tr, br, AttBottom, bottom);
        // The tip is rewritten when there is no tip yet or when it has moved by more than 1e-9
        // units; a gap of 0 puts the tip exactly on the target point.
        if (GetTipPoint(br) is not { } old || old.DistanceTo(tip) > 1e-9)
        {
            A(tr, br, tip, 0);
            changed = true;
        }
        return changed;
    }

    // ══════  Создание  ══════

    /// <summary>
    /// Новая выноска к точке <paramref name="tip"/>: место полки выбирается среди четырёх сторон и отступов
    /// <paramref name="shelves"/> (в высотах текста) так, чтобы не задеть <paramref name="boxes"/> (габариты
    /// занятых мест; новая выноска добавляется к ним) и отрезки трасс <paramref name="segments"/>.
    /// </summary>
    public static BlockReference CreateLeader(Database db, Transaction tr, BlockTableRecord space, Point3d tip, string top, string bottom,
        ProjectSettings s, bool flipped, string layer, int color, double heightMm, List<Extents3d> boxes, bool manual,
        double[] shelves, List<(double X0, double Y0, double X1, double Y1)> segments, string style)
    {
        var blockId = EnsureBlock(db, tr);
        // Text height in drawing units is the project's text height scaled by heightMm/2.5. A
        // non-positive result falls back to heightMm itself.
        double h = s.ToUnits(s.TextHeightM) * heightMm / 2.5;
        if (h <= 0) h = heightMm;
        // The shelf length is sized from the longer text at 0.8 h per character plus 0.4 h. For
        // example, top "12" and bottom "СИП-4" give 5·0.8h + 0.4h = 4.4h, which is 11 units at h =
        // 2.5.
        double shelf = Math.Max((top ?? "").Length, (bottom ?? "").Length) * 0.8 * h + 0.4 * h;
        // The insert starts at the tip; it is moved to the chosen shelf spot only after the search
        // below.
        var br = new BlockReference(tip, blockId) { ScaleFactors = new Scale3d(h), ColorIndex = (short)color };
        if (!string.IsNullOrEmpty(layer)) br.LayerId = Drawing.EnsureLayer(db, tr, layer, (short)color);
        space.AppendEntity(br);
        tr.AddNewlyCreatedDBObject(br, true);
        var def = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
        // Attribute references are created from the definition's attribute definitions,
        // transformed by this insert's transform. The top tag receives the top text, and every
        // other tag receives the bottom text.
        foreach (ObjectId id in def)
        {
            if (tr.GetObject(id, OpenMode.ForRead) is not AttributeDefinition ad) continue;
            var ar = new AttributeReference();
            ar.SetAttributeFromBlock(ad, br.BlockTransform);
            ar.TextString = ad.Tag == AttTop ? top ?? "" : bottom ?? "";
            br.AttributeCollection.AppendAttribute(ar);
            tr.AddNewlyCreatedDBObject(ar, true);
        }
        // Кандидаты мест: вверх-вправо, вверх-влево, вниз-вправо, вниз-влево от острия, на каждом отступе.
        var offsets = new[] { (1.0, 1.0, false), (-1.0, 1.0, true), (1.0, -1.0, false), (-1.0, -1.0, true) };
        // With no offsets given, a single step of 0 is tried, which means a distance of 2 text
        // heights.
        var steps = shelves is { Length: > 0 } ? shelves : new[] { 0.0 };
        // The flag is reset here and set to true only when a free candidate is found. If none is
        // free, the fallback spot below is used and the flag stays false.
        LastPlacementClean = false;
        Point3d chosen = tip + new Vector3d(2 * h, 2 * h, 0);
        bool chosenFlip = flipped;
        // Manual placement tries only the first step and the first side (up-right), so it never
        // moves the shelf to another side.
        foreach (double step in manual ? steps.Take(1) : steps)
        {
            foreach (var (dx, dy, flip) in manual ? offsets.Take(1) : offsets)
            {
                // A left-hand candidate is shifted left by the full shelf length so the shelf ends
                // near the tip. For example, at step 0 the up-left spot is tip + (−2h − shelf,
                // 2h).
                var at = tip + new Vector3d(dx * (2 + step) * h + (flip ? -shelf : 0), dy * (2 + step) * h, 0);
                // The test box is the shelf length wide and 1.5 h above and below the shelf line,
                // enough to cover both texts.
                var box = new Extents3d(new Point3d(at.X, at.Y - 1.5 * h, 0), new Point3d(at.X + shelf, at.Y + 1.5 * h, 0));
                bool free = (boxes == null || !boxes.Any(b => Overlap(b, box)))
                    && (segments == null || !segments.Any(g => Crosses(box, g.X0, g.Y0, g.X1, g.Y1)));
                PlaceLog?.Add($"{at.X:0.##},{at.Y:0.##}: {(free ? "free" : "busy")}");
                if (!free) continue;
                // XOR with the candidate's side. For example, a caller flag of true and a
                // left-hand candidate give false.
                chosen = at; chosenFlip = flipped ^ flip; LastPlacementClean = true;
                break;
            }
            // Stops the outer loop over steps once a side on the current step is free; the break
            // above leaves only the inner loop.
            if (LastPlacementClean) break;
        }
        var shift = chosen - br.Position;
        // The whole insert, attributes included, is moved by the displacement from the tip to the
        // chosen spot.
        br.TransformBy(Matrix3d.Displacement(shift));
        var v = tip - chosen;
        // The tip vector runs from the chosen insertion point back to the original tip, and the
        // shelf is stored in text heights.
        WriteLeaderData(br, Math.Sqrt(v.X * v.X + v.Y * v.Y), Math.Atan2(v.Y, v.X), shelf / h, chosenFlip);
        // Adding the new box lets later calls with the same list (as in Sync) avoid this label.
        if (boxes != null && br.Bounds is Extents3d e) boxes.Add(e);
        return br;
    }

    /// <summary>Отрезок задевает прямоугольник (отсечение по Лянгу — Барски).</summary>
    static bool Crosses(Extents3d box, double x0, double y0, double x1, double y1)
    {
        // Liang–Barsky clipping: the segment's parameter range [t0, t1] is narrowed against each
        // of the four box edges.
        double t0 = 0, t1 = 1, dx = x1 - x0, dy = y1 - y0;
        foreach (var (p, q) in new[] { (-dx, x0 - box.MinPoint.X), (dx, box.MaxPoint.X - x0), (-dy, y0 - box.MinPoint.Y), (dy, box.MaxPoint.Y - y0) })
        {
            // A segment parallel to an edge misses the box when it lies outside that edge. For
            // example, a horizontal segment at y = 5 against a box with top 1 has q < 0.
            if (Math.Abs(p) < 1e-15) { if (q < 0) return false; continue; }
            double r = q / p;
            // Entering edges raise t0 and leaving edges lower t1. For example, (0,0)–(10,0)
            // against x 4..6, y −1..1 gives t0 = 0.4 and t1 = 0.6, so the segment crosses.
            if (p < 0) { if (r > t1) return false; if (r > t0) t0 = r; }
            else { if (r < t0) return false; if (r < t1) t1 = r; }
        }
        return true;
    }

    /// <summary>
    /// Touching edges count as overlap because the comparisons are inclusive.
    /// </summary>
    static bool Overlap(Extents3d a, Extents3d b) =>
        a.MinPoint.X <= b.MaxPoint.X && b.MinPoint.X <= a.MaxPoint.X && a.MinPoint.Y <= b.MaxPoint.Y && b.MinPoint.Y <= a.MaxPoint.Y;

    // ══════  Поиск  ══════

    /// <summary>Габариты всех выносок пространства модели.</summary>
    public static List<Extents3d> LeaderBoxes(Database db, Transaction tr)
    {
        var list = new List<Extents3d>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            if (!id.IsErased && tr.GetObject(id, OpenMode.ForRead) is BlockReference br && IsLeader(tr, br) && br.Bounds is Extents3d e) list.Add(e);
        return list;
    }

    /// <summary>
    /// Returns null when the insert is null or has no extents.
    /// </summary>
    public static Extents3d? BlockExtents(Transaction tr, BlockReference br) => br?.Bounds;

    /// <summary>Контур выноски (габарит, расширенный на <paramref name="margin"/>) — четыре угла против часовой стрелки; null — габарита нет.</summary>
    public static Point2d[] b(Transaction tr, BlockReference br, double margin)
    {
        if (br?.Bounds is not Extents3d e) return null;
        double x0 = e.MinPoint.X - margin, y0 = e.MinPoint.Y - margin, x1 = e.MaxPoint.X + margin, y1 = e.MaxPoint.Y + margin;
        // Corners run from the lower left, counter-clockwise. For example, extents (0,0)–(4,2)
        // with margin 1 give (−1,−1), (5,−1), (5,3), (−1,3).
        return new[] { new Point2d(x0, y0), new Point2d(x1, y0), new Point2d(x1, y1), new Point2d(x0, y1) };
    }

    /// <summary>
    /// Same result as BlockExtents: the insert's bounds, or null.
    /// </summary>
    public static Extents3d? C(Transaction tr, BlockReference br) => br?.Bounds;

    /// <summary>Опора, к которой привязана надпись, иначе Null.</summary>
    public static ObjectId PoleOf(Transaction tr, ObjectId labelId)
    {
        if (labelId.IsNull || labelId.IsErased) return ObjectId.Null;
        var link = NzStore.ReadLink(tr, tr.GetObject(labelId, OpenMode.ForRead));
        // The link counts only when it points to a live object that reads as a pole.
        return !link.IsNull && !link.IsErased && Drawing.ReadPole(tr, link) != null ? link : ObjectId.Null;
    }

    static bool IsPoleLabel(Transaction tr, DBObject o) =>
        o is BlockReference && NzStore.Kind(tr, o) == NzStore.LabelKind;

    /// <summary>Надписи опор по опоре; надписи без живой опоры — в <paramref name="unlinked"/>.</summary>
    public static Dictionary<ObjectId, List<ObjectId>> Map(Database db, Transaction tr, out List<ObjectId> unlinked)
    {
        var map = new Dictionary<ObjectId, List<ObjectId>>();
        unlinked = new List<ObjectId>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            // The DXF class name is checked before opening, so only inserts are opened and
            // inspected.
            if (id.IsErased || id.ObjectClass.DxfName != NzStore.DxfInsert) continue;
            var o = tr.GetObject(id, OpenMode.ForRead);
            if (!IsPoleLabel(tr, o)) continue;
            var pole = PoleOf(tr, id);
            // Labels whose link is missing, erased or not a pole go to the unlinked list instead
            // of the map.
            if (pole.IsNull) { unlinked.Add(id); continue; }
            // A pole with several labels collects all of them in insertion order; Sync keeps the
            // first and erases the rest.
            if (!map.TryGetValue(pole, out var list)) map[pole] = list = new List<ObjectId>();
            list.Add(id);
        }
        return map;
    }

    /// <summary>
    /// This overload opens and commits its own transaction and discards the unlinked list.
    /// </summary>
    public static Dictionary<ObjectId, List<ObjectId>> Map(Database db)
    {
        using var tr = db.TransactionManager.StartTransaction();
        var map = Map(db, tr, out _);
        tr.Commit();
        return map;
    }

    /// <summary>Надписи опоры <paramref name="from"/> переходят к опоре <paramref name="to"/>.</summary>
    public static void Relink(Database db, Transaction tr, ObjectId from, ObjectId to)
    {
        // A pole with no labels leaves the method with nothing changed.
        if (!Map(db, tr, out _).TryGetValue(from, out var ids)) return;
        foreach (var id in ids)
        {
            var o = tr.GetObject(id, OpenMode.ForWrite);
            var d = NzStore.Read(tr, o) ?? new Dictionary<string, string>();
            // The kind is read out first and passed to Write separately; the kind and link-count
            // fields are dropped from the dictionary handed over with it.
            string kind = d.GetValueOrDefault(NzStore.FieldKind);
            d.Remove(NzStore.FieldKind); d.Remove(NzStore.FieldLinkCount);
            NzStore.Write(tr, o, kind, d, to);
        }
    }

    // ══════  Надписи опор  ══════

    /// <summary>
    /// Приводит надписи опор к опорам: у каждой опоры — выноска «номер / марка» с остриём в опоре;
    /// надписи без опоры удаляются. Возвращает число созданных, изменённых и удалённых надписей.
    /// </summary>
    public static int Sync(Database db, Transaction tr, ProjectSettings s)
    {
        int count = 0;
        var map = Map(db, tr, out var unlinked);
        // Labels without a live pole are erased first, and each erasure adds one to the count.
        foreach (var id in unlinked) { tr.GetObject(id, OpenMode.ForWrite).Erase(); count++; }
        var poles = Drawing.ReadPoles(db, tr);
        // The occupied boxes and model space are fetched lazily, only when a new label has to be
        // created. They are fetched once and then shared by every creation, so each new label
        // avoids the earlier ones.
        List<Extents3d> boxes = null;
        BlockTableRecord ms = null;
        foreach (var p in poles)
        {
            string top = p.Number ?? "", bottom = p.Mark ?? "";
            if (map.TryGetValue(p.Id, out var ids))
            {
                var br = (BlockReference)tr.GetObject(ids[0], OpenMode.ForRead);
                // An existing label only counts when its text or tip actually changed.
                if (UpdateLeader(db, tr, br, p.Position, top, bottom)) count++;
                // Extra labels on the same pole are erased and counted.
                foreach (var extra in ids.Skip(1)) { tr.GetObject(extra, OpenMode.ForWrite).Erase(); count++; }
                continue;
            }
            boxes ??= LeaderBoxes(db, tr);
            ms ??= (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // New pole labels use the poles' layer, colour 7, a 2.5 mm text height and automatic
            // placement over the four sides, with no route segments checked.
            var label = CreateLeader(db, tr, ms, p.Position, top, bottom, s, false, Drawing.LayerPoles, 7, 2.5, boxes, false, null, null, TextStyleName);
            // The new label is stamped as a pole label linked to its pole, so Map finds it on the
            // next run.
            NzStore.Write(tr, label, NzStore.LabelKind, new Dictionary<string, string>(), p.Id);
            count++;
        }
        return count;
    }
}
