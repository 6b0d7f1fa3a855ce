/*
 * Stores route polylines as string dictionaries through NzStore and reads them back into RouteInfo
 * records, builds layers and pole symbol blocks, and redraws poles. Writers (MarkRoute,
 * UpdateRouteData) and readers (ReadRoute, LinkOf and the link classifiers) share one dictionary
 * layout and a single stored link per polyline. FeedingTp and LineTitle walk from a route to the
 * route of its start pole, recursing through parents up to a depth of 20. EnsurePoleBlock makes or
 * reuses a block definition whose name encodes its geometry, InsertPole places it scaled by
 * PoleBlockScale, and RestylePoles reapplies scale, widths, feed checks and labels. Every method
 * works inside the caller's open Transaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

/// <summary>Чтение строк «линия» и их перерисовка по настройкам: ширина полосы (слои NZ_ТРАССА / NZ_ОПОРЫ),
/// условные знаки опор (блоки по основанию стойки из справочника).</summary>
public static partial class Drawing
{
    public const string LayerRoute = "NZ_ТРАССА";
    public const string LayerPoles = "NZ_ОПОРЫ";

    public const string LayerTables = "NZ_ТАБЛИЦЫ";
    public const string LayerDims = "NZ_РАЗМЕРЫ";
    public const string AttNum = "NZ_NUM";
    public const string AttMark = "NZ_MARK";

    /// <summary>Допуск «объект попал в полосу трассы», м.</summary>
    public const double OnRouteToleranceM = 0.2;

    public const string BranchNameKey = "bname";

    /// <summary>Штатная стрела в единицах блока опоры.</summary>
    public const double StrutConventional = 4.6;

    private static int _poleCacheDepth;
    private static (Database, List<PoleRecord>)? _poleCache;

    public const string OwnLookKey = "ltOwn";
    public const string LookSeenKey = "lkS";

    private static (int, string, Point3d, Vector3d, Vector3d, double)? pendingName;
    private static List<(ObjectId, Point2d[])> _spanTexts;

    public const string BranchLetters = "абвгдежиклмнпрстуфхцшщэюя";
    public const string BranchLetterKey = "brl";

    /// <summary>
    /// An existing layer is returned as is, keeping its color and weight; only a new layer takes
    /// its color from LayerColors.DefaultOf, which may replace the passed index, and gets a line
    /// weight only when WeightOf yields one.
    /// </summary>
    public static ObjectId EnsureLayer(Database db, Transaction tr, string name, short colorIndex)
    {
        var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
        if (lt.Has(name)) return lt[name];
        lt.UpgradeOpen();
        colorIndex = LayerColors.DefaultOf(name, colorIndex);
        var ltr = new LayerTableRecord { Name = name, Color = Color.FromColorIndex(ColorMethod.ByAci, colorIndex) };
        if (LayerColors.WeightOf(name) is int weight) ltr.LineWeight = (LineWeight)weight;
        var id = lt.Add(ltr);
        tr.AddNewlyCreatedDBObject(ltr, true);
        return id;
    }

    // ══════  Запись строк трассы  ══════

    /// <summary>Новая линия трассы: строка в словаре полилинии со ссылкой на стартовую опору.</summary>
    public static void MarkRoute(Transaction tr, Polyline pl, int section, bool lighting, ObjectId startPole = default, int cores = 4)
    {
        Dictionary<string, string> data = new()
        {
            [NzStore.KeySection]     = section.ToString(CultureInfo.InvariantCulture),
            [NzStore.KeyIsLine]      = "true",
            [NzStore.KeyIsLighting]  = lighting ? "true" : "false",
            [NzStore.KeyStatus]      = "true",
            [NzStore.KeyVerts]       = VertsText(pl),
        };
        // ReadRoute reads a missing cores key as 4 and turns any stored value other than 2 into 4,
        // so only 2 is worth storing.
        if (cores != 4) data[NzStore.KeyCores] = cores.ToString(CultureInfo.InvariantCulture);   // 4 — норма, вписывать незачем
        // A polyline whose handle value is 0 gets no primary handle key.
        if (pl.Handle.Value != 0) data[NzStore.KeyPrimaryHandle] = pl.Handle.ToString();
        NzStore.Write(tr, pl, NzStore.KindLine, data, startPole);
    }

    public static ObjectId LinkOf(Transaction tr, Polyline pl)
    {
        var id = NzStore.ReadLink(tr, pl);
        // Missing, erased, invalid and foreign-database links all come back as Null, so callers
        // only need to test IsNull.
        return id.IsNull || id.IsErased || !id.IsValid || id.Database != pl.Database ? ObjectId.Null : id;
    }

    /// <summary>Опора, которой начата трасса (строка в её словаре), иначе Null.</summary>
    public static ObjectId StartPoleOf(Transaction tr, Polyline pl)
    {
        var link = LinkOf(tr, pl);
        // StartPoleOf and SourceOf read the same single link and tell it apart by the linked
        // object's kind, so at most one of them is non-null for a route.
        return !link.IsNull && NzStore.Kind(tr, tr.GetObject(link, OpenMode.ForRead)) == NzStore.KindStartPole ? link : ObjectId.Null;
    }

    public static ObjectId SourceOf(Transaction tr, Polyline pl)
    {
        var link = LinkOf(tr, pl);
        return !link.IsNull && NzStore.Kind(tr, tr.GetObject(link, OpenMode.ForRead)) == NzStore.KindStrings ? link : ObjectId.Null;
    }

    public static string VertsText(Polyline pl)
    {
        List<string> vs = [];
        // Up to three decimals in invariant culture, so the comma inside a pair is never a decimal
        // mark; for example (12.5, 3.1254) becomes "12.5,3.125", and pairs are joined with ";".
        for (int i = 0; i < pl.NumberOfVertices; i++) { var p = pl.GetPoint2dAt(i); vs.Add(p.X.ToString("0.###", CultureInfo.InvariantCulture) + "," + p.Y.ToString("0.###", CultureInfo.InvariantCulture)); }
        return string.Join(";", vs);
    }

    public static void UpdateRouteData(Transaction tr, Polyline pl, Action<Dictionary<string, string>> change)
    {
        // Read-modify-write: with no stored data the change starts from an empty dictionary.
        var d = NzStore.Read(tr, pl) ?? [];
        // The kind and legacy marker are dropped because Write receives the kind separately; the
        // existing link is carried over.
        d.Remove(NzStore.Legacy34Marker); d.Remove(NzStore.KindKey);
        change(d);
        NzStore.Write(tr, pl, NzStore.KindLine, d, LinkOf(tr, pl));
    }

    public static double SpanLabelOffset(ProjectSettings s, double routeWidth)
        => s.U(s.TextHeightM) / 2 + routeWidth / 2 + s.UnitsPerPaperMm * 1;

    /// <summary>Удаляет вершины трассы, совпадающие с предыдущей, и обновляет записанный список вершин.</summary>
    public static int DropZeroSegments(Transaction tr, ObjectId routeId, ProjectSettings s)
    {
        var pl = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
        if (pl.NumberOfVertices < 3) return 0;
        var eps = s.U(0.001);
        var removed = 0;
        // Walks from the end, and the second condition keeps at least two vertices; vertex v-1 is
        // removed so the later point survives. For A, B, B′, C with B′ within eps of B, step v=2
        // removes B and leaves A, B′, C.
        for (int v = pl.NumberOfVertices - 1; v >= 1 && pl.NumberOfVertices > 2; v--)
            if (pl.GetPoint2dAt(v).GetDistanceTo(pl.GetPoint2dAt(v - 1)) <= eps)
            {
                if (!pl.IsWriteEnabled) pl.UpgradeOpen();
                pl.RemoveVertexAt(v - 1); removed++;
            }
        // The stored vertex text is left untouched when the geometry did not change.
        if (removed == 0) return 0;
        if (NzStore.Read(tr, pl)?.GetValueOrDefault(NzStore.KeyVerts) is { } text)
        {
            // Parts without a comma, such as empties, are dropped, and duplicates are removed only
            // when their text is exactly equal.
            var kept = text.Split(';').Where(part => part.Contains(',')).ToList();
            for (int i = kept.Count - 1; i >= 1; i--)
                if (kept[i] == kept[i - 1]) kept.RemoveAt(i);
            UpdateRouteData(tr, pl, d => d[NzStore.KeyVerts] = string.Join(";", kept));
        }
        return removed;
    }

    /// <summary>ПТ, от которого питается трасса: источник трассы, кабельный ввод или ПТ линии, от которой начата трасса.</summary>
    public static ObjectId FeedingTp(Database db, Transaction tr, ObjectId routeId, ProjectSettings s, int depth = 0)
    {
        var main = ReadRoute(tr, routeId, s);
        // depth — страховка от кольца цепочек при повреждённых данных.
        if (main == null || depth > 20) return ObjectId.Null;
        // Preference order is the route's own source with feed-check data, then a cable feed with
        // feed-check data, then the parent route reached through the start pole.
        if (main.SourceId is { IsNull: false } source && FeedChecks.Read(tr, source) != null) return source;
        foreach (var feed in Kl.CableFeeds(db, tr, routeId))
            if (FeedChecks.Read(tr, feed.Item3) != null) return feed.Item3;
        if (main.StartPoleId is { IsNull: false } startId && ReadPole(tr, startId) is { } poleRecord)
            if (poleRecord.RouteId is { IsNull: false } parent && parent != routeId)
                return FeedingTp(db, tr, parent, s, depth + 1);
        return ObjectId.Null;
    }

    /// <summary>Наименование линии для таблички.</summary>
    public static string LineTitle(Database db, Transaction tr, ObjectId routeId, ProjectSettings s, out bool branch, int depth = 0)
    {
        branch = false;
        if (ReadRoute(tr, routeId, s) is not { } main) return LineStatus.NoPower;
        if (!main.StartPoleId.IsNull && ReadPole(tr, main.StartPoleId) is { } start)
        {
            // Any route starting at a readable pole counts as a branch, even when its title ends
            // up coming from the pole number.
            branch = true;
            if (NzStore.Read(tr, tr.GetObject(routeId, OpenMode.ForRead))?.GetValueOrDefault(NzStore.KeyBranchName) is { Length: > 0 } strip)
                return strip;
            var down = !start.RouteId.IsNull && start.RouteId != routeId && depth < 20
                ? LineTitle(db, tr, start.RouteId, s, out _, depth + 1) : "";
            // An empty or unpowered parent title falls back to the start pole's number.
            if (down.Length <= 0 || down == LineStatus.NoPower)
                return "ПТ-" + start.Number;
            // The branch lead is added only once, so a parent title that already starts with it is
            // passed through unchanged.
            return down.StartsWith(TableRules.BranchLead, StringComparison.Ordinal) ? down : TableRules.BranchLead + down;
        }
        if (main.LineNames.Length > 0) return main.LineNames;
        // A route with no start pole uses its stored line names, then the first non-empty feeder
        // name among cable feeds that have feed-check data, otherwise NoPower.
        return Kl.CableFeeds(db, tr, routeId).Where(f => FeedChecks.Read(tr, f.Item3) != null)
                   .Select(f => f.Item1.Feeder?.Name).FirstOrDefault(f => !string.IsNullOrEmpty(f)) ?? LineStatus.NoPower;
    }

    public static RouteInfo ReadRoute(Transaction tr, ObjectId id, ProjectSettings s)
    {
        if (tr.GetObject(id, OpenMode.ForRead) is not Polyline pl) return null;
        var d = NzStore.Read(tr, pl);
        // Null for any object that is not a polyline stored with the line kind.
        if (d == null || d.GetValueOrDefault(NzStore.KindKey) != NzStore.KindLine) return null;
        var circuits = RouteCircuits.Read(d);
        var lightingCircuit = ReadIntOrDefault(NzStore.KeyLightingCircuit, 1);
        var fromCircuit = ReadIntOrDefault(NzStore.KeyFromCircuit, 1);
        var pickedCircuit = ReadIntOrDefault(NzStore.KeyPickedCircuit, 0);
        return new RouteInfo
        {
            LightingCircuit = lightingCircuit <= circuits.Count ? lightingCircuit : 1,
            FromCircuit = fromCircuit,
            PickedCircuit = pickedCircuit <= circuits.Count ? pickedCircuit : 0,
            Id = id, Section = int.Parse(d.GetValueOrDefault(NzStore.KeySection) ?? "0", CultureInfo.InvariantCulture),
            Cores = int.TryParse(d.GetValueOrDefault(NzStore.KeyCores), NumberStyles.None, CultureInfo.InvariantCulture, out var cores) && cores == 2 ? 2 : 4,
            ServiceBranch = d.GetValueOrDefault(NzStore.KeySplitFromOne) == NzStore.ValueTrue,
            SlackStart = d.GetValueOrDefault(NzStore.KeyStartSlack) == NzStore.ValueTrue && !StartPoleOf(tr, pl).IsNull,
            Lighting = d.GetValueOrDefault(NzStore.KeyIsLighting) == NzStore.ValueTrue,
            LengthM = pl.Length * (s.MetersPerUnit ?? 1.0),
            StartPoleId = StartPoleOf(tr, pl), SourceId = SourceOf(tr, pl),
            LineName = d.GetValueOrDefault(NzStore.KeyLineName) ?? "", SectionLocked = d.GetValueOrDefault("bkn") == NzStore.ValueTrue,
            Circuits = circuits, Status = LineStatus.Parse(d.GetValueOrDefault(NzStore.KeyStatus)),
        };

        int ReadIntOrDefault(string key, int fallback)
            => int.TryParse(d.GetValueOrDefault(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : fallback;
    }

    public static List<ObjectId> AllRoutes(Database db, Transaction tr)
    {
        List<ObjectId> list = [];
        // Model space only; the DXF class name is checked first, so only polylines are opened to
        // read their kind.
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            if (id.ObjectClass.DxfName == DxfNames.Polyline && NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == NzStore.KindLine) list.Add(id);
        return list;
    }

    // ══════  Геометрия опор  ══════

    public static List<Pt> VerticesM(Polyline pl, double metersPerUnit)
    {
        List<Pt> v = [];
        for (int i = 0; i < pl.NumberOfVertices; i++)
        {
            // Z is dropped; coordinates are multiplied straight into metres.
            var p = pl.GetPoint3dAt(i); v.Add(new Pt(p.X * metersPerUnit, p.Y * metersPerUnit));
        }
        return v;
    }

    // ══════  Условные знаки опор  ══════

    /// <summary>Длина стрелы знака в единицах блока: по основанию стойки из справочника, иначе штатная.</summary>
    public static double StrutDistance(SupportInfo support, ProjectSettings s)
    {
        // Converts millimetres to metres, then to drawing units, then divides by the block scale
        // to get block units. With 1 m per unit and a 0.5 m pole (scale 0.25), 1500 mm gives 1.5 /
        // 0.25 = 6. No support, or a non-positive value, gives the standard 4.6.
        return support?.StrutBaseMm is int mm and > 0
            ? s.U(mm / 1000.0) / PoleBlockScale(s)
            : StrutConventional;
    }

    public static ObjectId EnsurePoleBlock(Database db, Transaction tr, SupportInfo support, ProjectSettings s)
    {
        BlockTableRecord btr = null;
        // A null placement maps to "notOne" and any unrecognised value maps to "right".
        string placement = support?.StrutPlacement switch
        {
            "center" => "center",
            "RACV" => "RACV",
            "notOne" or null => "notOne",
            _ => "right",
        };
        // A null support also sets inner to false, so the name gains the "массторож" part and no
        // inner circle is drawn.
        bool inner = support is not null && support.TypeCode is not ("СЖДТ-1" or "СЖДТ-1с" or "Посылка");
        double strut = placement == "notOne" ? 0.0 : StrutDistance(support, s);
        // The name encodes placement, inner circle and a non-standard strut rounded to hundredths,
        // so reusing a block by name always gets matching geometry; a strut of 6 gives
        // "Опора_right_600".
        string name = "Опора_" + (inner ? "" : "массторож") + placement
            + (placement != "notOne" && Math.Abs(strut - StrutConventional) > 1e-9
                ? "_" + Math.Round(strut * 100).ToString(CultureInfo.InvariantCulture)
                : "");
        // Rounds the strut the same way as the name suffix, so the drawn length matches the name.
        strut = placement == "notOne" ? 0.0 : Math.Round(strut * 100) / 100;

        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
        if (bt.Has(name))
            return bt[name];

        bt.UpgradeOpen();
        btr = new BlockTableRecord { Name = name, Origin = Point3d.Origin };
        var id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);

        AddEntityToBlock(new Circle(Point3d.Origin, Vector3d.ZAxis, 1.0));
        if (inner) AddEntityToBlock(new Circle(Point3d.Origin, Vector3d.ZAxis, 0.55));
        // The strut is at least 1.6 so the end circle of radius 0.6 never overlaps the unit pole
        // circle; the connecting line is drawn only when the gap between them exceeds 1.
        double L = Math.Max(strut, 1.6);
        if (placement == "right" || placement == "center")
        {
            if (L - 0.6 > 1.0) AddEntityToBlock(new Line(new Point3d(1, 0, 0), new Point3d(L - 0.6, 0, 0)));
            AddEntityToBlock(new Circle(new Point3d(L, 0, 0), Vector3d.ZAxis, 0.6));
        }
        if (placement == "center")
        {
            if (L - 0.6 > 1.0) AddEntityToBlock(new Line(new Point3d(0, 1, 0), new Point3d(0, L - 0.6, 0)));
            AddEntityToBlock(new Circle(new Point3d(0, L, 0), Vector3d.ZAxis, 0.6));
        }
        if (placement == "RACV")
        {
            // The standard strut draws the bar at 5.0; any other strut is used with a floor of
            // 1.5, giving a line out from the pole circle and a 1.8-long crossbar at its end.
            double T = Math.Abs(strut - StrutConventional) < 1e-9 ? 5.0 : Math.Max(strut, 1.5);
            AddEntityToBlock(new Line(new Point3d(1, 0, 0), new Point3d(T, 0, 0)));
            AddEntityToBlock(new Line(new Point3d(T, -0.9, 0), new Point3d(T, 0.9, 0)));
        }
        return id;

        void AddEntityToBlock(Entity e)
        {
            btr.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
        }
    }

    /// <summary>Вставка опоры в пространство (слой NZ_ОПОРЫ) с реквизитами.</summary>
    public static ObjectId InsertPole(Database db, Transaction tr, BlockTableRecord space, Point3d position, double rotation, PoleRecord data, ProjectSettings s)
    {
        // An unknown mark leaves info null, which yields the "notOne" block with no inner circle.
        App.Reference.Supports.TryGetValue(data.Mark, out var info);
        var blockId = EnsurePoleBlock(db, tr, info, s);

        var br = new BlockReference(position, blockId)
        {
            Rotation = rotation, ScaleFactors = new Scale3d(PoleBlockScale(s)),
            LayerId = EnsureLayer(db, tr, LayerPoles, 4),
        };
        var id = space.AppendEntity(br); tr.AddNewlyCreatedDBObject(br, true);
        // Pole data is written after the reference has been appended to the space and the
        // transaction.
        WritePole(tr, br, data);
        return id;
    }

    /// <summary>Коэффициент масштабирования блока опоры: половина диаметра опоры в единицах чертежа.</summary>
    public static double PoleBlockScale(ProjectSettings s) => s.U(s.PoleDiameterM) / 2;

    /// <summary>Перечертить все опоры по новой схеме, ширины трасс, ПТ и группировки табличек.</summary>
    public static int RestylePoles(Database db, Transaction tr, ProjectSettings s)
    {
        var poles = ReadPoles(db, tr, null);
        foreach (var pole in poles)
        {
            // UpdatePole returns the id to rescale, so the scale is set on that id rather than on
            // the pole read earlier.
            var id = UpdatePole(db, tr, pole, s);
            ((BlockReference)tr.GetObject(id, OpenMode.ForWrite)).ScaleFactors = new Scale3d(PoleBlockScale(s));
        }
        foreach (var r in AllRoutes(db, tr)) ApplyWidths(db, tr, r, s);
        FeedChecks.RestyleAll(db, tr, s);
        Labels.Sync(db, tr, s);
        // Returns the number of poles read, whether or not each one changed.
        return poles.Count;
    }
}
