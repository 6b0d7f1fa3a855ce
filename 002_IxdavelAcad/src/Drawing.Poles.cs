/*
 * Stores pole records as key/value data on block references in model space, and finds poles along
 * route polylines. ReadPole rebuilds a PoleRecord from that data, parsing flags, numbers and the
 * ';'- and ':'-separated installation, off and lock lists. WritePole writes the record back,
 * keeping only values that differ from ReadPole's defaults; UpdatePole first brings the block,
 * position and rotation in line with the record. ReadPoles scans model space or given ids, and
 * reuses one list per database while a cache scope is open; WritePole drops that list.
 * PolesOnRoute, OwnPolesOnRoute and IsRouteEnd measure poles against a route within the on-route
 * tolerance, and RefreshPoleSymbolsOnce redraws mismatched pole blocks once per database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

/// <summary>
/// Опоры в чертеже: вставка блока на слое опор, реквизиты — в данных вставки (<see cref="NzStore"/>,
/// вид <see cref="KindPole"/>, связь — трасса опоры).
/// </summary>
public static partial class Drawing
{
    /// <summary>
    /// ReadPole accepts an insert only when its stored kind equals this value.
    /// </summary>
    public const string KindPole = "pole";

    /// <summary>Значение «не задано» для текстовых реквизитов.</summary>
    public const string Unset = "";

    /// <summary>Значение «да» в данных объектов.</summary>
    public const string DataYes = NzStore.ValueTrue;

    // ключи реквизитов опоры
    const string PNum = "num", PMark = "mark", PGroundManual = "gman", PGroundReason = "gwhy", PInst = "inst",
        POff = "ioff", PLocks = "locks", PShift = "shift", PStrut = "strut", PSlack = "slack", PFeed = "feed",
        PStatusOwn = "stown", PStatusAfter = "stafter", PLighting = "light", PNoBreak = "nobreak", PVariant = "var",
        PSynced = "synced", PSectionAfter = "secafter", PMarkBefore = "markbefore", PGroundCrossing = "gcross",
        PGrounded = "grounded", PLamp = "lamp", PLampDir = "lampdir", PGroundRemoved = "grem", PLampRemoved = "lrem",
        PConsumer = "c";

    /// <summary>
    /// Invariant culture makes numbers written by WritePole parse back the same way under any
    /// system locale.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Кэш опор чертежа на время сканирования: пока открыт хоть один, ReadPoles читает один раз.</summary>
    public static IDisposable BeginPoleCache()
    {
        // Each open scope raises the depth, and ReadPoles fills or uses the cache only while the
        // depth is above zero.
        _poleCacheDepth++;
        return new CacheScope();
    }

    /// <summary>
    /// With the list dropped, the next full ReadPoles scans model space again.
    /// </summary>
    public static void ClearPoleCache() => _poleCache = null;

    /// <summary>Опора по id, или null, если это не опора.</summary>
    public static PoleRecord ReadPole(Transaction tr, ObjectId id)
    {
        // Null, erased and invalid ids are turned away before any object is opened.
        if (id.IsNull || id.IsErased || !id.IsValid) return null;
        if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) return null;
        var d = NzStore.Read(tr, br);
        // An insert with no stored data, or with another kind, is not a pole.
        if (d == null || d.GetValueOrDefault(NzStore.FieldKind) != KindPole) return null;
        // Missing text keys become "" and missing flags false. StatusOwn, StatusAfter, MarkBefore,
        // GroundRemoved and LampRemoved stay null when absent, so "not set" differs from an empty
        // value. Variant defaults to 0, SectionAfter to null and LampDir to 0.
        var p = new PoleRecord
        {
            Id = id,
            Position = br.Position,
            Rotation = br.Rotation,
            RouteId = NzStore.ReadLink(tr, br),
            Number = d.GetValueOrDefault(PNum) ?? "",
            Mark = d.GetValueOrDefault(PMark) ?? "",
            GroundManual = d.GetValueOrDefault(PGroundManual) ?? "",
            GroundReason = d.GetValueOrDefault(PGroundReason) ?? "",
            Shift = d.GetValueOrDefault(PShift) ?? "",
            StrutManual = Dbl(d.GetValueOrDefault(PStrut)),
            SlackAfter = d.GetValueOrDefault(PSlack) == DataYes,
            FeedPoint = d.GetValueOrDefault(PFeed) == DataYes,
            StatusOwn = d.GetValueOrDefault(PStatusOwn),
            StatusAfter = d.GetValueOrDefault(PStatusAfter),
            Lighting = d.GetValueOrDefault(PLighting) == DataYes,
            NoBreak = d.GetValueOrDefault(PNoBreak) == DataYes,
            Variant = int.TryParse(d.GetValueOrDefault(PVariant), NumberStyles.Integer, Inv, out int v) ? v : 0,
            SectionAfter = int.TryParse(d.GetValueOrDefault(PSectionAfter), NumberStyles.Integer, Inv, out int sa) ? sa : null,
            MarkBefore = d.GetValueOrDefault(PMarkBefore),
            GroundCrossing = d.GetValueOrDefault(PGroundCrossing) == DataYes,
            Grounded = d.GetValueOrDefault(PGrounded) == DataYes,
            Lamp = d.GetValueOrDefault(PLamp) == DataYes,
            LampDir = Dbl(d.GetValueOrDefault(PLampDir)) ?? 0.0,
            GroundRemoved = d.GetValueOrDefault(PGroundRemoved),
            LampRemoved = d.GetValueOrDefault(PLampRemoved),
        };
        // Synced is stored as "x,y" and is set only when there are exactly two parts and both
        // parse: "12.5,3" gives (12.5, 3, 0). Any other text leaves it unset.
        if (d.GetValueOrDefault(PSynced) is { } sy && sy.Split(',') is { Length: 2 } xy
            && Dbl(xy[0]) is double sx && Dbl(xy[1]) is double syv)
            p.Synced = new Point3d(sx, syv, 0);
        // Each entry is key:qty:note:to. A missing, signed, unparsable or zero quantity becomes 1:
        // "A:0" gives Qty 1, while "A:3:x" gives Qty 3 and Note "x".
        foreach (string entry in (d.GetValueOrDefault(PInst) ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = entry.Split(':');
            p.Installations.Add(new PoleInstallation
            {
                Key = Unescape(parts[0]),
                Qty = parts.Length > 1 && int.TryParse(parts[1], NumberStyles.None, Inv, out int q) && q > 0 ? q : 1,
                Note = parts.Length > 2 ? Unescape(parts[2]) : "",
                To = parts.Length > 3 ? Unescape(parts[3]) : "",
            });
        }
        foreach (string k in (d.GetValueOrDefault(POff) ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)) p.InstallationsOff.Add(Unescape(k));
        foreach (string k in (d.GetValueOrDefault(PLocks) ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)) p.Locks.Add(Unescape(k));
        // Consumers are keyed c0, c1 and so on, and reading stops at the first missing index.
        for (int i = 0; d.TryGetValue(PConsumer + i.ToString(Inv), out string c); i++) p.Consumers.Add(Consumer.Parse(c));
        return p;
    }

    /// <summary>Записывает реквизиты опоры в данные её вставки (трасса — связью).</summary>
    public static void WritePole(Transaction tr, BlockReference br, PoleRecord p)
    {
        // Number and mark are always written, even when empty. Other values are written only when
        // they differ from ReadPole's defaults, so a round trip gives back the same record.
        var d = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [PNum] = p.Number ?? "",
            [PMark] = p.Mark ?? "",
        };
        // Text skips null and empty values, and Flag writes only true, so an absent key stands for
        // false.
        void Text(string key, string value) { if (!string.IsNullOrEmpty(value)) d[key] = value; }
        void Flag(string key, bool value) { if (value) d[key] = DataYes; }
        Text(PGroundManual, p.GroundManual);
        Text(PGroundReason, p.GroundReason);
        Text(PShift, p.Shift);
        // The "R" format writes a double that parses back to the same value.
        if (p.StrutManual is double st) d[PStrut] = st.ToString("R", Inv);
        Flag(PSlack, p.SlackAfter);
        Flag(PFeed, p.FeedPoint);
        // These strings are written whenever they are non-null, even when empty, which keeps the
        // null-versus-empty difference that ReadPole preserves.
        if (p.StatusOwn != null) d[PStatusOwn] = p.StatusOwn;
        if (p.StatusAfter != null) d[PStatusAfter] = p.StatusAfter;
        Flag(PLighting, p.Lighting);
        Flag(PNoBreak, p.NoBreak);
        if (p.Variant != 0) d[PVariant] = p.Variant.ToString(Inv);
        if (p.SectionAfter is int sa) d[PSectionAfter] = sa.ToString(Inv);
        if (p.MarkBefore != null) d[PMarkBefore] = p.MarkBefore;
        Flag(PGroundCrossing, p.GroundCrossing);
        Flag(PGrounded, p.Grounded);
        Flag(PLamp, p.Lamp);
        if (p.LampDir != 0) d[PLampDir] = p.LampDir.ToString("R", Inv);
        if (p.GroundRemoved != null) d[PGroundRemoved] = p.GroundRemoved;
        if (p.LampRemoved != null) d[PLampRemoved] = p.LampRemoved;
        if (p.Synced is Point3d sy) d[PSynced] = sy.X.ToString("R", Inv) + "," + sy.Y.ToString("R", Inv);
        // An empty To is left out, giving three fields, and ReadPole then reads To as "".
        if (p.Installations.Count > 0)
            d[PInst] = string.Join(";", p.Installations.Select(i => Escape(i.Key) + ":" + i.Qty.ToString(Inv) + ":" + Escape(i.Note) + (string.IsNullOrEmpty(i.To) ? "" : ":" + Escape(i.To))));
        if (p.InstallationsOff.Count > 0) d[POff] = string.Join(";", p.InstallationsOff.Select(Escape));
        if (p.Locks.Count > 0) d[PLocks] = string.Join(";", p.Locks.Select(Escape));
        // Consumer keys run from 0 with no gaps, which the sequential read loop needs.
        for (int i = 0; i < p.Consumers.Count; i++) d[PConsumer + i.ToString(Inv)] = p.Consumers[i].Serialize();
        NzStore.Write(tr, br, KindPole, d, p.RouteId);
        // The cached list is dropped so a later cached read cannot return the old values.
        _poleCache = null;
    }

    /// <summary>
    /// Переносит опору в чертёж: блок по марке, положение, поворот и реквизиты. Возвращает id вставки.
    /// </summary>
    public static ObjectId UpdatePole(Database db, Transaction tr, PoleRecord pole, ProjectSettings s)
    {
        // The cast throws if pole.Id is not a block reference.
        var br = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForWrite);
        // An unknown or null mark leaves info at its default, and that is what EnsurePoleBlock
        // receives.
        App.Reference.Supports.TryGetValue(pole.Mark ?? "", out var info);
        var blockId = EnsurePoleBlock(db, tr, info, s);
        // Each property is assigned only when it differs, so values that already match are not
        // reset.
        if (br.BlockTableRecord != blockId) br.BlockTableRecord = blockId;
        if (!br.Position.IsEqualTo(pole.Position)) br.Position = pole.Position;
        if (br.Rotation != pole.Rotation) br.Rotation = pole.Rotation;
        WritePole(tr, br, pole);
        return br.ObjectId;
    }

    /// <summary>Все опоры пространства модели, или только опоры из <paramref name="ids"/>.</summary>
    public static List<PoleRecord> ReadPoles(Database db, Transaction tr, IEnumerable<ObjectId> ids = null)
    {
        // The cache serves only full scans of the same database inside an open scope. Callers get
        // a copy, so changing the returned list leaves the cache as it was.
        if (ids == null && _poleCacheDepth > 0 && _poleCache is { } c && c.Item1 == db) return c.Item2.ToList();
        var list = new List<PoleRecord>();
        IEnumerable<ObjectId> scan = ids ?? ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>();
        foreach (ObjectId id in scan)
        {
            // The DXF class name is checked before any object is opened, so other entities are
            // skipped cheaply.
            if (id.IsNull || id.IsErased || id.ObjectClass.DxfName != NzStore.DxfInsert) continue;
            if (ReadPole(tr, id) is { } p) list.Add(p);
        }
        // A copy is stored, so the caller's list and the cache stay independent.
        if (ids == null && _poleCacheDepth > 0) _poleCache = (db, list.ToList());
        return list;
    }

    /// <summary>Опоры в полосе трассы (допуск <see cref="OnRouteToleranceM"/>) с расстоянием вдоль неё, м, по порядку.</summary>
    public static List<(PoleRecord rec, double along)> PolesOnRoute(Database db, Transaction tr, Polyline pl, ProjectSettings s)
    {
        // With no MetersPerUnit set, one drawing unit counts as one metre.
        double mpu = s.MetersPerUnit ?? 1.0;
        double tol = s.U(OnRouteToleranceM);
        var list = new List<(PoleRecord rec, double along)>();
        foreach (var p in ReadPoles(db, tr))
        {
            // The pole is moved to the polyline's elevation so only plan distance is measured.
            var at = new Point3d(p.Position.X, p.Position.Y, pl.Elevation);
            // false means the closest point is taken on the polyline itself, not on an extension
            // past its ends.
            Point3d on = pl.GetClosestPointTo(at, false);
            if (on.DistanceTo(at) > tol) continue;
            // The distance is converted to metres: 20 units along at 0.5 m per unit gives 10 m.
            list.Add((p, pl.GetDistAtPoint(on) * mpu));
        }
        return list.OrderBy(x => x.Item2).ToList();
    }

    public static List<(PoleRecord rec, double along)> PolesOnRoute(Database db, Transaction tr, ObjectId routeId, ProjectSettings s) =>
        PolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s);

    /// <summary>
    /// Опоры самой трассы: стартовая (первой), опоры с этой трассой и опоры без трассы, по расстоянию вдоль неё, м.
    /// </summary>
    public static List<(PoleRecord Po, double Dist)> OwnPolesOnRoute(Database db, Transaction tr, Polyline pl, ProjectSettings s)
    {
        // The context holds the route's start pole and polyline; its filter and ordering decide
        // which poles on the route count as the route's own.
        var ctx = new LinePoleContext { start = StartPoleOf(tr, pl), RoutePolyline = pl };
        return PolesOnRoute(db, tr, pl, s).Select(x => (x.rec, x.along)).Where(ctx.IsCandidatePole).OrderBy(ctx.DistanceOf)
            .Select(x => (Po: x.Item1, Dist: x.Item2)).ToList();
    }

    public static List<(PoleRecord Po, double Dist)> OwnPolesOnRoute(Database db, Transaction tr, ObjectId routeId, ProjectSettings s) =>
        OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(routeId, OpenMode.ForRead), s);

    /// <summary>
    /// Опора стоит в конце своей трассы (или трассы у неё нет): номера от неё идут дальше без префикса.
    /// </summary>
    public static bool IsRouteEnd(Transaction tr, PoleRecord pole, ProjectSettings s)
    {
        // A pole whose route link is null, erased or invalid counts as standing at a route end.
        if (pole.RouteId.IsNull || pole.RouteId.IsErased || !pole.RouteId.IsValid) return true;
        if (tr.GetObject(pole.RouteId, OpenMode.ForRead) is not Polyline pl) return true;
        var at = new Point3d(pole.Position.X, pole.Position.Y, pl.Elevation);
        // Only the polyline's end point is tested, in plan, within the on-route tolerance.
        return pl.EndPoint.DistanceTo(at) <= s.U(OnRouteToleranceM);
    }

    /// <summary>
    /// Знаки опор проверяются один раз на чертёж: вставка, чей блок не соответствует марке опоры
    /// (после смены марки или масштаба схемы), перерисовывается. Возвращает число перерисованных опор.
    /// </summary>
    public static int RefreshPoleSymbolsOnce(Database db, ProjectSettings s)
    {
        // For a database that is already recorded, the method returns 0 without scanning.
        if (!SymbolsChecked.Add(db)) return 0;
        int n = 0;
        using var tr = db.TransactionManager.StartTransaction();
        foreach (var pole in ReadPoles(db, tr))
        {
            App.Reference.Supports.TryGetValue(pole.Mark ?? "", out var info);
            var want = EnsurePoleBlock(db, tr, info, s);
            var br = (BlockReference)tr.GetObject(pole.Id, OpenMode.ForRead);
            if (br.BlockTableRecord == want) continue;
            // Poles on locked layers are skipped because they cannot be opened for write.
            if (((LayerTableRecord)tr.GetObject(br.LayerId, OpenMode.ForRead)).IsLocked) continue;
            UpdatePole(db, tr, pole, s);
            n++;
        }
        // All redrawn poles are committed together in a single transaction.
        tr.Commit();
        return n;
    }

    /// <summary>
    /// Null or unparsable text gives null.
    /// </summary>
    static double? Dbl(string text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : null;

    // ';' и ':' разделяют записи списков; в самих значениях они заменяются кодами.
    static string Escape(string v) => (v ?? "").Replace("%", "%25").Replace(";", "%3B").Replace(":", "%3A");

    /// <summary>
    /// Codes are replaced in the reverse order of Escape, with %25 last. An escaped literal "%3B"
    /// is stored as "%253B" and comes back as "%3B", not ";".
    /// </summary>
    static string Unescape(string v) => v.Replace("%3A", ":").Replace("%3B", ";").Replace("%25", "%");
}
