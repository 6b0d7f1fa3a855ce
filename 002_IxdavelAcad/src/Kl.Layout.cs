/*
 * Trench and cable-line helpers for an AutoCAD drawing. Trenches are polylines whose attached
 * key-value data names their member lines and pins. ReadTrench parses that data into a
 * TrenchRecord. RemoveMembers either rewrites the record or erases the emptied trench through
 * EraseTrench, and RebuildTrenches chains these with a plan computed before and after the edits.
 * Other helpers place and rotate TK labels beside a route, snap points onto shared trench axes,
 * resolve handles and build cable occupancy spans. Every method except SnapToCorridor works inside
 * the transaction the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    public const string LayerTrench = "NZ_ТРАНШЕЯ";
    public const string LayerLine = "NZ_КЛ";
    public const string OwnPrefix = "own:";
    public const string TagPrefix = "kl:";
    /// <summary>
    /// Distances with an M suffix are in metres; SnapToCorridor, for example, converts
    /// CorridorSnapM with ProjectSettings.ToUnits before comparing drawing distances.
    /// </summary>
    public const double HintGapM = 1d;
    public const double HintMinLengthM = 5d;
    public const double TogetherGapM = 1d;
    public const double TogetherMinM = 5d;
    public const double CorridorSnapM = 0.5;
    public const double ReserveSkipEndsM = 5d;
    public const double LeaveGapM = 2d;
    public const double AxisTolM = 0.1;
    internal static bool P177Off;
    internal static bool P178Off;
    public const double NodeTolM = 0.6;
    public const double AxisEndSnapM = 1d;
    public const double JoinGapM = 5d;
    public const string LayerLabels = "NZ_КЛ_ПОДПИСИ";
    /// <summary>
    /// Backing field for Reference, filled on first access and reused afterwards.
    /// </summary>
    private static Ixdavel.Core.Kl.KlReference? _reference;
    public const double OverhangM = 0.2;
    internal static bool FollowTrenchEdits;
    internal const string LineSnapPrefix = "lv.";
    internal static List<string>? FollowLog;
    private static Dictionary<string, (double, int, string)>? _rises;
    internal static KlPlan? SessionPlan;
    internal static Database? SessionDb;
    public const string LayerTk = "NZ_ТРАНШЕЯ_НОМЕРА";
    public const string LayerTkBounds = "NZ_ТРАНШЕЯ_ГРАНИЦЫ_ТК";
    private const string TkSignDict = "IXDAVEL_TK_SIGN";
    internal static List<string>? TkLog;
    private const string OrderDict = "IXDAVEL_ORDER";
    public const double SnapMergeM = 0.01;
    public const string LayerPipes = "NZ_КЛ_ТРУБЫ";
    public const int NamesPerRow = 4;
    public const string HeadTagPrefix = "klhead:";
    private const double JointPitHalfM = 1d;
    internal const string LayoutNote = "Общая траншея на плане — ось коридора: кабели разложены по траншеям (у каждой свой номер ТК и тип; пары резерва — в разных траншеях, в траншее не больше 6 кабелей — ПЗ п. 3.13 1.105.03тм; расстояния — на разрезах). Длина кабелей принята по оси коридора одинаковой во всех траншеях раскладки (допущение: расхождение — порядка 1 м на линию).";
    public const int MaxParallel = 3;
    public const string TkOwnDict = "IXDAVEL_TK_OWN";
    public const double ByPlaceM = 0.5;

    /// <summary>Настройки траншеи участка: общей — из записи траншеи, собственной — из линии.</summary>
    public static TrenchSettings? SettingsOf(KlPlan plan, Ixdavel.Core.Kl.TrenchSegment seg)
    {
        // A line's own trench is identified by the own-trench prefix plus the line's handle, so
        // its settings come from that line's Own record; any other id is matched against trench
        // handles, and null is returned when nothing matches.
        if (!seg.TrenchId.StartsWith(StringTable.OwnTrenchPrefix(), StringComparison.Ordinal))
            return plan.Trenches.FirstOrDefault(t => HandleOf(t.Id) == seg.TrenchId)?.Settings;
        return plan.Lines.FirstOrDefault(l => StringTable.OwnTrenchPrefix() + HandleOf(l.Id) == seg.TrenchId)?.Own;
    }

    /// <summary>
    /// A missing partner line counts as not category I, so the result depends on a alone.
    /// </summary>
    public static bool PairCatI(KlLineRecord a, KlLineRecord? b)
        => a.CategoryI || (b?.CategoryI ?? false);

    public static string ReserveBasis(bool catI)
        => catI ? Ixdavel.Core.Reference.Norms385.Pick(StringTable.ReserveBasisCatI(), StringTable.ReserveBasisCatIAlt())
                : Ixdavel.Core.Reference.Norms385.Pick(StringTable.ReserveBasisNorm(), StringTable.ReserveBasisNormAlt());

    /// <summary>Точка ярлыка ТК: наружу от оси трассы, с учётом размеров повёрнутого текста.</summary>
    public static Point3d TkPlace(Polyline pl, Point3d at, string name, double th, ProjectSettings s, double h, double? textAng = null)
    {
        // The label is pushed along the route normal, flipped to the side of the text's up vector
        // so it always lands on the reading-upper side of the axis.
        var along = CurveDirection(pl, at, th);
        var outward = new Vector3d(-along.Y, along.X, 0).GetNormal();
        var up = DrawingMath.RotateOffset(0, 1, th);
        if (outward.DotProduct(up) < 0) outward = -outward;
        var ang = textAng ?? th;
        var ax = new Vector3d(Math.Cos(ang), Math.Sin(ang), 0);
        var ay = new Vector3d(-Math.Sin(ang), Math.Cos(ang), 0);
        // Text extent is estimated from the character count: with h = 2 and a four-character name,
        // half = 6; when the text runs perpendicular to the outward direction, proj = 2/2 = 1, and
        // when parallel, proj = 6/2 = 3.
        var half = 0.75 * h * Math.Max(1, name.Length);
        var proj = Math.Abs(outward.DotProduct(ax)) * half / 2 + Math.Abs(outward.DotProduct(ay)) * h / 2;
        // The total offset is half the line width (at least 0.15 m in drawing units), plus a 0.3·h
        // margin, plus the projected half-extent of the text.
        return at + outward * (Math.Max(s.ToUnits(0.15), LineWidth(s) / 2) + 0.3 * h + proj);
    }

    /// <summary>Направление оси трассы в точке; если его не получить — ось по углу знака.</summary>
    private static Vector3d CurveDirection(Polyline pl, Point3d at, double th)
    {
        Vector3d d;
        // Any failure in projecting the point onto the curve, and a near-zero derivative, both
        // fall back to the unit x axis rotated by th.
        try { d = pl.GetFirstDerivative(pl.GetParameterAtPoint(pl.GetClosestPointTo(at, false))); }
        catch { d = DrawingMath.RotateOffset(1, 0, th); }
        return d.Length < 1e-12 ? DrawingMath.RotateOffset(1, 0, th) : d;
    }

    /// <summary>Угол знака ТК по оси трассы; перевёрнутый текст поворачивается на 180°.</summary>
    public static double TkAngle(Polyline pl, Point3d at, double th, ProjectSettings s)
    {
        // With TkAlong off, the label keeps the given angle unchanged.
        if (!s.TkAlong) return th;
        var a = DrawingMath.AlignAngleToVector(CurveDirection(pl, at, th), th);
        // The difference is wrapped into (−π, π]; if it is more negative than the fixed threshold,
        // the aligned angle is turned by π so that text keeps roughly the original reading
        // direction.
        var diff = a - th;
        while (diff > Math.PI) diff -= 2 * Math.PI;
        while (diff <= -Math.PI) diff += 2 * Math.PI;
        if (diff < -1.5533430342749532) a += Math.PI;
        return DrawingMath.NormalizeAngle(a);
    }

    /// <summary>Ближайшая точка на оси общей траншеи в пределах допуска привязки.</summary>
    public static Point3d? SnapToCorridor(Database db, ProjectSettings s, Point3d p)
    {
        // This method opens and commits its own transaction instead of taking one from the caller.
        using var tr = db.TransactionManager.StartTransaction();
        Point3d? best = null;
        double bestD = s.ToUnits(CorridorSnapM);
        // Only trenches with more than one member count as corridors; the point is flattened to
        // each polyline's elevation and distances are measured in plan, ignoring Z.
        foreach (var tr0 in AllTrenches(db, tr, s).Where(t => t.Members.Count > 1))
        {
            var pl = (Polyline)tr.GetObject(tr0.Id, OpenMode.ForRead);
            var flat = new Point3d(p.X, p.Y, pl.Elevation);
            var c = pl.GetClosestPointTo(flat, false);
            var d = new Point2d(c.X, c.Y).GetDistanceTo(new Point2d(p.X, p.Y));
            // bestD starts at the snap tolerance and shrinks with each hit, so the nearest axis
            // within tolerance wins; the result keeps the input Z, and null means no axis lay
            // within tolerance.
            if (d <= bestD) { bestD = d; best = new Point3d(c.X, c.Y, p.Z); }
        }
        tr.Commit();
        return best;
    }

    public static Ixdavel.Core.Kl.KlReference Reference => _reference ??= Ixdavel.Core.Kl.KlReference.Load(Path.Combine(App.RootDir, StringTable.GetString190()));

    public static string HandleOf(ObjectId id) => id.IsNull ? StringTable.GetString30() : id.Handle.ToString();
    public static string H(ObjectId id) => HandleOf(id);

    /// <summary>Маркер жив, если у него нет пересечений или хотя бы одно из них ещё есть в чертеже.</summary>
    public static bool MarkAlive(Database db, LayingMark m)
    {
        var crossings = KlPlanEdits.CrossingsOf(m.Tag).ToList();
        return crossings.Count == 0
            || crossings.Any(id => HandleToId(db, id) is var o && !o.IsNull && !o.IsErased);
    }

    /// <summary>
    /// Handles are parsed as hexadecimal; an empty string, a malformed value, a lookup failure or
    /// an erased object all yield ObjectId.Null.
    /// </summary>
    internal static ObjectId HandleToId(Database d, string handle)
    {
        if (string.IsNullOrEmpty(handle)) return ObjectId.Null;
        try
        {
            var id = d.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0);
            return id.IsNull || id.IsErased ? ObjectId.Null : id;
        }
        catch { return ObjectId.Null; }
    }

    internal static List<ObjectId> StoreMembers(Dictionary<string, string> data, ObjectId trench, IEnumerable<ObjectId> sheets)
    {
        // Null ids are dropped and duplicates removed before the trench and member handles are
        // written into data; the filtered list is returned.
        var link = sheets.Where(s => !s.IsNull).Distinct().ToList();
        data[StringTable.TrenchLinkKey()] = HandleOf(trench);
        data[StringTable.MemberLinksKey()] = string.Join(StringTable.GetString149(), link.Select(HandleOf));
        return link;
    }

    public static TrenchRecord? ReadTrench(Transaction tr, ObjectId id)
    {
        // Returns null for a null, erased or non-polyline id, for missing data, and for data whose
        // kind is not a trench.
        if (id.IsNull || id.IsErased || tr.GetObject(id, OpenMode.ForRead) is not Polyline pl) return null;
        var data = NzStore.Read(tr, pl);
        if (data == null || data.GetValueOrDefault(StringTable.KindKey()) != StringTable.TrenchKind()) return null;
        var ctx = new CopiedEntityMap(tr, pl, data);
        var t = new TrenchRecord
        {
            Id = id,
            Name = data.GetValueOrDefault(StringTable.NameKey()) ?? StringTable.GetString30(),
            Settings = TrenchSettings.Load(data, StringTable.GetString30()),
            Copied = ctx.Copied,
            Drawn = data.GetValueOrDefault(StringTable.DrawnKey()) == StringTable.GetString13(),
            Work = data.GetValueOrDefault(StringTable.WorkKey()) == StringTable.GetString13(),
        };
        foreach (var h in (data.GetValueOrDefault(StringTable.MembersKey()) ?? StringTable.GetString30()).Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            // Recorded counts every stored entry, including ones that no longer resolve or are
            // duplicates, so comparing it with Members.Count shows how many entries were lost.
            t.Recorded++;
            var line = ctx.ResolveHandle(h);
            if (!line.IsNull && !t.Members.Contains(line)) t.Members.Add(line);
        }
        t.OneTrench = data.GetValueOrDefault(StringTable.OneTrenchKey()) == StringTable.GetString13();
        foreach (var p in (data.GetValueOrDefault(StringTable.PinsKey()) ?? StringTable.GetString30()).Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            // Pins are stored as handle:number; entries with no handle before the colon, or with a
            // number that has a sign, spaces or other non-digits, are skipped, and a later pin for
            // the same line overwrites an earlier one.
            var i = p.IndexOf(':');
            if (i > 0 && int.TryParse(p[(i + 1)..], NumberStyles.None, Inv, out var r))
            {
                var line = ctx.ResolveHandle(p[..i]);
                if (!line.IsNull) t.Pins[line] = r;
            }
        }
        return t;
    }

    /// <summary>Удаление траншеи вместе с бирками, ссылающимися на неё.</summary>
    internal static void EraseTrench(Database d, Transaction tr, TrenchRecord t)
    {
        // Every layout block is scanned for link objects of either link kind whose stored links
        // include this trench, and each is erased before the trench itself.
        foreach (ObjectId btrId in (BlockTable)tr.GetObject(d.BlockTableId, OpenMode.ForRead))
        {
            var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
            if (!btr.IsLayout) continue;
            foreach (ObjectId oid in btr)
            {
                if (oid.IsErased || oid == t.Id) continue;
                var o = tr.GetObject(oid, OpenMode.ForRead);
                if (o.ExtensionDictionary.IsNull) continue;
                var kind = NzStore.Kind(tr, o);
                if (kind != StringTable.LinkKind() && kind != StringTable.PenLinkKind()) continue;
                if (!NzStore.ReadLinks(tr, o).Contains(t.Id)) continue;
                o.UpgradeOpen();
                o.Erase();
            }
        }
        // The trench is opened with erased objects allowed and erased only if still live, so a
        // trench already erased earlier in the transaction is not erased twice.
        var p = tr.GetObject(t.Id, OpenMode.ForWrite, true);
        if (!p.IsErased) p.Erase();
        OpenDatabases.Dbs.Add(d);
    }

    /// <summary>Снимает линии с траншеи; опустевшая траншея удаляется с записью в журнал.</summary>
    internal static bool RemoveMembers(Database db, Transaction tr, TrenchRecord t, ICollection<ObjectId> lines, List<string> log, string? shown = null)
    {
        var before = t.Members.Count;
        t.Members.RemoveAll(lines.Contains);
        // Returns true only when the trench became empty and was erased; if nothing was removed,
        // nothing is written.
        if (t.Members.Count == before) return false;
        if (t.Members.Count > 0)
        {
            WriteTrench(tr, t, false);
            return false;
        }
        EraseTrench(db, tr, t);
        // Without shown, the log names every passed line, not only those that were members.
        log.Add(StringTable.TrenchLogPrefix() + (shown ?? ResolveObjectNames(tr, lines)) + StringTable.TrenchRemovedSuffix());
        return true;
    }

    /// <summary>Притягивает концы маркеров прокладки к линии; возвращает число сдвинутых маркеров.</summary>
    internal static int SnapLineEnds(Transaction tr, ObjectId id)
    {
        var l = ReadLine(tr, id);
        if (l == null) return 0;
        LineGeometry geometry = default;
        geometry.polyline = tr.GetObject(id, OpenMode.ForRead) as Polyline;
        if (geometry.polyline == null || geometry.polyline.Length <= 0) return 0;
        var moved = 0;
        foreach (var m0 in l.Laying)
        {
            var a = ProjectToCurve(m0.Start, ref geometry);
            var b = ProjectToCurve(m0.End, ref geometry);
            // A marker counts as moved when either end lies more than 1e-7 drawing units off the
            // curve, and the line is written back once, after all markers are checked.
            if (a.GetDistanceTo(m0.Start) > 10e-8 || b.GetDistanceTo(m0.End) > 10e-8)
            {
                m0.Start = a; m0.End = b; moved++;
            }
        }
        if (moved > 0) WriteLine(tr, l);
        return moved;
    }

    internal static void ResetTrenchWork(Database db, Transaction tr, ProjectSettings s, ICollection<ObjectId> lines)
    {
        foreach (var t in AllTrenches(db, tr, s).Where(t => t.Work && t.Members.Any(lines.Contains)))
        {
            // Each matching trench is re-read by id and written back with Work cleared; ids that
            // no longer read as trenches are skipped.
            var fresh = ReadTrench(tr, t.Id);
            if (fresh == null) continue;
            fresh.Work = false;
            WriteTrench(tr, fresh, false);
        }
    }

    internal static List<string> RebuildTrenches(Database db, Transaction tr, ProjectSettings s, ICollection<ObjectId> lines)
    {
        var log = new List<string>();
        var plan = Plan(db, tr, s);
        foreach (var group in plan.Unused.Where(u => lines.Contains(u.Line)).GroupBy(u => u.Trench))
        {
            var old = ReadTrench(tr, group.Key);
            if (old == null) continue;
            var konsine = plan.Trenches.FirstOrDefault(t => t.Id == old.Id);
            // The trench's display name is captured before removal, because RemoveMembers may
            // erase the trench.
            var orig = konsine != null ? TrenchShown(plan, konsine) : ResolveObjectNames(tr, old.Members);
            RemoveMembers(db, tr, old, new HashSet<ObjectId>(group.Select(u => u.Line)), log, orig);
        }

        // Every Work trench in the first plan is erased, whether or not it contains the given
        // lines; a trench already erased above is not erased again, because EraseTrench checks
        // IsErased.
        foreach (var t in plan.Trenches.Where(t => t.Work))
        {
            log.Add(StringTable.TrenchLogPrefix() + TrenchShown(plan, t) + StringTable.TrenchErasedSuffix());
            EraseTrench(db, tr, t);
        }

        // The plan is rebuilt because the steps above changed the drawing; gaps are split only in
        // trenches holding one of the given lines, and each split adds one log entry.
        var after = Plan(db, tr, s);
        foreach (var gap in PlanTrenchGaps(after).Where(x => x.Item1.Members.Any(lines.Contains)))
            log.Add(SplitTrench(db, tr, after, gap.Item1, gap.Item2));
        return log;
    }

    internal static Ixdavel.Core.Kl.CableOccupancy MakeOccupancy(KlLineRecord line, double from, double to, bool inPipe)
    {
        var reference = Reference;
        var mark = reference.Cable(line.Mark);
        return new Ixdavel.Core.Kl.CableOccupancy
        {
            LineId = HandleOf(line.Id),
            LineName = line.Name,
            CableText = line.CableText(reference),
            FromM = Math.Min(from, to),
            ToM = Math.Max(from, to),
            DiameterMm = mark?.Size(line.Section, line.Cores)?.DiameterMm,
            VoltageKv = mark?.VoltageKv ?? 1,
            CategoryI = line.CategoryI,
            Count = line.Cables(reference),
            Armoured = mark?.Armoured ?? true,
            InPipe = inPipe,
            ReserveOfLineId = HandleOf(line.ReserveId),
        };
    }
}
