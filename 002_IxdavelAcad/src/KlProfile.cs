/*
 * Stores bore profiles for closed crossings as key-value Xrecords in the drawing's named objects
 * dictionary. It binds a group of cable lines to a profile by rewriting the Bore laying marks on
 * those lines, and turns a profile plus a group into a calculated bore result and a drawn block.
 * Load and Save round-trip the profile data, while Input, Bundle and Calc feed the core bore
 * calculation. Datum, Stations, Scales and Notes give the numbers Insert uses to build a new block
 * definition with graph, five-row table and notes, inserted into model space and tagged with the
 * profile id. Existing finds those insertions by that tag, Drawn reads lengths back from one, and
 * DocLength caches per-plan profile lengths using the database's top transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;

namespace Ixdavel.Acad;

/// <summary>
/// Профиль бурения закрытого перехода. Профили лежат в словаре документа
/// (IXDAVEL_KL_PROFILE_{Id}), вставки — блоки NZ_KL_PROFIL_{n} с записанным id профиля;
/// привязка группы к профилю — в метках прокладки её линий.
/// </summary>
public static class KlProfile
{
    /// <summary>
    /// Layer of each inserted block reference. Entities inside the block are put on layer 0, so
    /// they display with the reference's layer.
    /// </summary>
    public const string Layer = "NZ_КЛ_ПРОФИЛЬ";
    /// <summary>
    /// Block names are this prefix plus the first free positive integer, which Insert searches for.
    /// </summary>
    public const string BlockPrefix = "NZ_KL_PROFIL_";
    /// <summary>
    /// The dictionary key is this prefix plus the profile id. Load, Save and Copy all build the key
    /// the same way.
    /// </summary>
    private const string KeyPrefix = "IXDAVEL_KL_PROFILE_";
    /// <summary>
    /// Separator between obstacle fields in one stored value. SanitizeText replaces it in free
    /// text, so a name cannot split into extra fields.
    /// </summary>
    private const string Sep = "¦";
    /// <summary>
    /// Width of the table's header column, in text heights. Insert places the table's left edge at
    /// -30 text heights to match it.
    /// </summary>
    private const double HeadW = 30;

    /// <summary>
    /// Invariant culture keeps stored and parsed numbers on '.' whatever the user's locale is.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Table row heights in text heights, in RowTitles order. Their sum of 36 is used by Extents
    /// for the table height.
    /// </summary>
    private static readonly double[] RowH = [9, 9, 7, 4, 7];
    private static readonly string[] RowTitles =
        ["Отметка земли, м", "Отметка оси трубы, м", "Глубина оси, м", "Расстояние, м", "Пикет"];

    // ───── данные ─────

    private static string ToStored(double d) => d.ToString("R0", Inv);

    /// <summary>
    /// A missing or unparsable value reads as 0, so absent numeric keys never fail. Optional fields
    /// are checked for an empty string before this is called.
    /// </summary>
    private static double FromStored(string? d) =>
        double.TryParse(d, NumberStyles.Float, Inv, out double v) ? v : 0;

    /// <summary>
    /// Takes the first 10 hex characters of a new GUID without hyphens.
    /// </summary>
    public static string NewId() => Guid.NewGuid().ToString("N")[..10];

    /// <summary>Прочитать профиль по id; null — такого профиля нет (сломанная привязка).</summary>
    public static ProfileData? Load(Database db, Transaction tr, string id)
    {
        // An empty id means the group is not bound to any profile.
        if (id.Length == 0) return null;
        // Profiles are direct entries of the named objects dictionary, not of a sub-dictionary.
        var dict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (!dict.Contains(KeyPrefix + id)) return null;
        // An entry that is not an Xrecord, or has no data, is treated the same as a missing
        // profile.
        if (tr.GetObject(dict.GetAt(KeyPrefix + id), OpenMode.ForRead) is not Xrecord xr || xr.Data == null)
            return null;
        // The short keys read below are the same ones Save writes.
        var kv = NzStore.Parse(xr);
        // Scales fall back to 500 and 100 when they are missing, zero or not plain digits, because
        // NumberStyles.None rejects signs and separators. Transport falls back to "ПП".
        // UseProfileLength is true unless the stored value is exactly "0". Optional numbers become
        // null when their key is absent or empty.
        var p = new ProfileData
        {
            Id = id,
            Shape = Ixdavel.Core.Kl.BoreShapes.Normalize(kv.GetValueOrDefault("sh")),
            EntryDepthM = FromStored(kv.GetValueOrDefault("ain")),
            ExitDepthM = FromStored(kv.GetValueOrDefault("aout")),
            EntryAngleDeg = FromStored(kv.GetValueOrDefault("alin")),
            ExitAngleDeg = FromStored(kv.GetValueOrDefault("alout")),
            RadiusM = FromStored(kv.GetValueOrDefault("rad")),
            BottomElevM = kv.TryGetValue("belev", out string? be) && be.Length > 0 ? FromStored(be) : null,
            BottomByDepth = kv.GetValueOrDefault("bdep") == "1",
            BottomDepthM = kv.TryGetValue("bdepm", out string? bd) && bd.Length > 0 ? FromStored(bd) : null,
            ScaleH = int.TryParse(kv.GetValueOrDefault("sh1"), NumberStyles.None, Inv, out int sh)
                     && sh > 0 ? sh : 500,
            ScaleV = int.TryParse(kv.GetValueOrDefault("sv"), NumberStyles.None, Inv, out int sv)
                     && sv > 0 ? sv : 100,
            Soil = kv.GetValueOrDefault("soil") ?? "",
            Transport = kv.GetValueOrDefault("trans") is { Length: > 0 } trans ? trans : "ПП",
            MinDepthM = kv.TryGetValue("mind", out string? md) && md.Length > 0 ? FromStored(md) : null,
            UseProfileLength = kv.GetValueOrDefault("uselen") != "0",
            PipeEndsM = FromStored(kv.GetValueOrDefault("ends"))
        };
        // Ground points are read as g0, g1, … up to the first missing index, so a gap in numbering
        // ends the list. A value without exactly one ';' is skipped, but the loop goes on to the
        // next index.
        for (int i = 0; kv.TryGetValue("g" + i.ToString(Inv), out string? g); i++)
        {
            string[] w = g.Split(';');
            if (w.Length == 2)
                p.Ground.Add(new Ixdavel.Core.Kl.GroundPoint { StationM = FromStored(w[0]), ElevM = FromStored(w[1]) });
        }
        // Obstacle values need at least 11 separated fields. Shorter ones are skipped and extra
        // fields are ignored. The field order matches the array built in Save.
        for (int i = 0; kv.TryGetValue("o" + i.ToString(Inv), out string? o); i++)
        {
            string[] w = o.Split(Sep, StringSplitOptions.None);
            if (w.Length >= 11)
                p.Obstacles.Add(new Ixdavel.Core.Kl.ProfileObstacle
                {
                    Name = w[0],
                    Kind = w[1],
                    StationM = FromStored(w[2]),
                    Surface = w[3] == "1",
                    Known = w[4] == "1",
                    ByDepth = w[5] == "1",
                    Value = FromStored(w[6]),
                    Ref = Ixdavel.Core.Kl.ObstacleRefs.Normalize(w[7]),
                    SizeMm = FromStored(w[8]),
                    ClearanceM = w[9].Length > 0 ? FromStored(w[9]) : null,
                    ClearanceSource = w[10]
                });
        }
        // The caller gets a fresh object each time, so changes reach the drawing only through
        // Save.
        return p;
    }

    /// <summary>
    /// A profile without an id gets a new one here. Because p itself is mutated, the caller sees
    /// the assigned id.
    /// </summary>
    public static void Save(Database db, Transaction tr, ProfileData p)
    {
        if (p.Id.Length == 0) p.Id = NewId();
        // Every key is written on each save. Nullable values are written as an empty string, which
        // Load reads back as null. Pipe ends are clamped to zero or more.
        var kv = new Dictionary<string, string>
        {
            ["sh"] = Ixdavel.Core.Kl.BoreShapes.Normalize(p.Shape),
            ["ain"] = ToStored(p.EntryDepthM),
            ["aout"] = ToStored(p.ExitDepthM),
            ["alin"] = ToStored(p.EntryAngleDeg),
            ["alout"] = ToStored(p.ExitAngleDeg),
            ["rad"] = ToStored(p.RadiusM),
            ["belev"] = p.BottomElevM is { } be ? ToStored(be) : "",
            ["bdep"] = p.BottomByDepth ? "1" : "0",
            ["bdepm"] = p.BottomDepthM is { } bd ? ToStored(bd) : "",
            ["sh1"] = p.ScaleH.ToString(CultureInfo.InvariantCulture),
            ["sv"] = p.ScaleV.ToString(CultureInfo.InvariantCulture),
            ["soil"] = p.Soil,
            ["trans"] = p.Transport,
            ["mind"] = p.MinDepthM is { } md ? ToStored(md) : "",
            ["uselen"] = p.UseProfileLength ? "1" : "0",
            ["ends"] = ToStored(Math.Max(0, p.PipeEndsM))
        };
        // Ground points are written sorted by station and renumbered from 0. This gives Load the
        // gap-free keys its loop needs.
        int n = 0;
        foreach (Ixdavel.Core.Kl.GroundPoint gp in p.Ground.OrderBy(x => x.StationM))
            kv["g" + n++] = ToStored(gp.StationM) + ";" + ToStored(gp.ElevM);
        n = 0;
        // Obstacles are sorted by station before writing. Their free-text fields are sanitized so
        // the separator cannot appear inside a field.
        foreach (Ixdavel.Core.Kl.ProfileObstacle o in p.Obstacles.OrderBy(x => x.StationM))
            kv["o" + n++] = string.Join(Sep,
                new[] { SanitizeText(o.Name), SanitizeText(o.Kind), ToStored(o.StationM), o.Surface ? "1" : "0",
                    o.Known ? "1" : "0", o.ByDepth ? "1" : "0", ToStored(o.Value),
                    Ixdavel.Core.Kl.ObstacleRefs.Normalize(o.Ref), ToStored(o.SizeMm),
                    o.ClearanceM is { } c ? ToStored(c) : "", SanitizeText(o.ClearanceSource) });
        // The dictionary is opened for write because a new entry may be added.
        var dict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
        string key = KeyPrefix + p.Id;
        // An existing record is overwritten in place, so its ObjectId stays the same. Otherwise a
        // new Xrecord is added and registered with the transaction.
        if (dict.Contains(key))
            ((Xrecord)tr.GetObject(dict.GetAt(key), OpenMode.ForWrite)).Data =
                NzStore.Build("PROFILE", kv, default);
        else
        {
            var xr = new Xrecord { Data = NzStore.Build("PROFILE", kv, default) };
            dict.SetAt(key, xr);
            tr.AddNewlyCreatedDBObject(xr, true);
        }
    }

    /// <summary>
    /// «Скопировать профиль»: новый профиль с тем же содержимым под новым id.
    /// </summary>
    public static string Copy(Database db, Transaction tr, string id)
    {
        // Returns "" when the source profile does not load, and callers must check for that.
        ProfileData? p = Load(db, tr, id);
        if (p == null) return "";
        // The new id is set before Save, so Save writes a new key instead of overwriting the
        // source.
        p.Id = NewId();
        Save(db, tr, p);
        return p.Id;
    }

    // ───── привязка группы к профилю ─────

    /// <summary>Записать глубину в метки прокладки всех линий группы.</summary>
    public static void SetDepth(Transaction tr, ClosedGroup g, double depthM)
    {
        // Marks are matched by the group's serialized crossing data. The "before" text must
        // therefore be taken before DepthM changes, or no mark would match. Marks holding any
        // other serialized text, such as another group's, are left alone.
        string before = g.Data.Serialize();
        g.Data.DepthM = depthM;
        string after = g.Data.Serialize();
        // A line that carries several runs of the group is processed only once.
        foreach (ObjectId id in g.Runs.Select(r => r.Line.Id).Distinct())
        {
            KlLineRecord? kl = CableLayout.ReadLine(tr, id);
            // Lines without a readable record are skipped.
            if (kl == null) continue;
            bool touched = false;
            foreach (LayingMark m in kl.Laying.Where(x => x.Kind == "Bore" && x.Closed == before))
            {
                m.Closed = after;
                touched = true;
            }
            // Only lines whose marks actually changed are written back.
            if (touched) CableLayout.WriteLine(tr, kl);
        }
    }

    /// <summary>Записать id профиля в метки прокладки всех линий группы.</summary>
    public static void Bind(Transaction tr, ClosedGroup g, string id)
    {
        // Works the same way as SetDepth. The profile id is part of the serialized group data, so
        // binding rewrites the Closed text of the matching Bore marks. g.Data keeps the new id
        // even when no line matched.
        string before = g.Data.Serialize();
        g.Data.ProfileId = id;
        string after = g.Data.Serialize();
        foreach (ObjectId lineId in g.Runs.Select(r => r.Line.Id).Distinct())
        {
            KlLineRecord? kl = CableLayout.ReadLine(tr, lineId);
            if (kl == null) continue;
            bool touched = false;
            foreach (LayingMark m in kl.Laying.Where(x => x.Kind == "Bore" && x.Closed == before))
            {
                m.Closed = after;
                touched = true;
            }
            if (touched) CableLayout.WriteLine(tr, kl);
        }
    }

    // ───── связка труб ─────

    /// <summary>
    /// Наибольший наружный Ø трубы и Ø связки труб, мм; why — почему размер связки
    /// взят приближённо (или что труб нет).
    /// </summary>
    public static (double OuterMm, double BundleMm) Bundle(ClosedGroup g, out string why)
    {
        why = "";
        // Takes the largest outer diameter over all runs. Runs without a pipe count as 0, and a
        // group with no runs gives 0.
        double outer = g.Runs.Select(r => r.Choice.Pipe?.OuterMm ?? 0).DefaultIfEmpty(0).Max();
        if (outer <= 0)
        {
            why = "нет труб: нечего рассверливать";
            return (0, 0);
        }
        // A null from BundleSizeMm means no size was computed. The code then falls back to three
        // outer diameters and explains this in why. For example, an outer diameter of 110 gives a
        // bundle of 330 mm.
        double? bundle = Ixdavel.Core.Kl.BoreProfile.BundleSizeMm(g.Pipes, outer);
        if (bundle is double b) return (outer, b);
        why = $"свя́зка из {g.Pipes} труб, скреплённая через " +
              $"0,1 м, длинее круга 3·наружный Ø = {App.Num(3 * outer, "0")} мм — форму " +
              "связки задают вручную: поле «Ø связки, мм» в диалоге профиля";
        return (outer, 3 * outer);
    }

    // ───── расчёт ─────

    public static Ixdavel.Core.Kl.BoreInput Input(ProfileData p, ClosedGroup g) =>
        Input(p, g.LengthM, Bundle(g, out _).BundleMm);

    /// <summary>
    /// A missing bottom elevation is passed as 0. Ground points and obstacles are added to the
    /// input's own lists.
    /// </summary>
    private static Ixdavel.Core.Kl.BoreInput Input(ProfileData p, double lengthM, double bundleMm)
    {
        var input = new Ixdavel.Core.Kl.BoreInput
        {
            Shape = p.Shape,
            LengthM = lengthM,
            EntryDepthM = p.EntryDepthM,
            ExitDepthM = p.ExitDepthM,
            EntryAngleDeg = p.EntryAngleDeg,
            ExitAngleDeg = p.ExitAngleDeg,
            RadiusM = p.RadiusM,
            BottomElevM = KlProfileNumbers.BottomElev(p, lengthM) ?? 0,
            BundleMm = bundleMm
        };
        input.Ground.AddRange(p.Ground);
        input.Obstacles.AddRange(p.Obstacles);
        return input;
    }

    /// <summary>
    /// Длина по профилю бурения для таблицы; null — профиль не задан, не строится
    /// или длина по нему не берётся (uselen=0).
    /// </summary>
    public static (double? LengthM, double PipeEndsM) DocLength(
        KlPlan plan, Ixdavel.Core.Kl.ClosedCrossing closed, double lengthM)
    {
        // With no bound profile or no database, the result is (null, 0), and it is not cached.
        if (closed.ProfileId.Length == 0 || plan.Db == null)
            return (null, 0);
        // The cache key is the profile id plus the round-trip length text, for example
        // "ab12|37.5". A different channel length is therefore computed again.
        string key = closed.ProfileId + "|" + lengthM.ToString("R", CultureInfo.InvariantCulture);
        // Cached failures are returned too, so a profile that does not build is not reloaded on
        // every call.
        if (plan.ProfileLengths.TryGetValue(key, out var cached)) return cached;
        (double? LengthM, double PipeEndsM) value = (null, 0);
        try
        {
            // Without a top transaction the value stays (null, 0) and is still cached below.
            Transaction? tr = plan.Db.TransactionManager.TopTransaction;
            if (tr != null)
            {
                // A profile with UseProfileLength off gives no length, even when it would build.
                ProfileData? p = Load(plan.Db, tr, closed.ProfileId);
                // у сложного профиля без всех отметок длины нет
                if (p is { UseProfileLength: true }
                    && (Ixdavel.Core.Kl.BoreShapes.Normalize(p.Shape) != Ixdavel.Core.Kl.BoreShapes.Complex
                        || KlProfileNumbers.BottomElev(p, lengthM) != null))
                {
                    // The profile is built without a group, with a bundle size of 0. Only Built
                    // and LengthM are taken from the result.
                    Ixdavel.Core.Kl.BoreResult r = Ixdavel.Core.Kl.BoreProfile.Build(Input(p, lengthM, 0));
                    if (r.Built) value = (r.LengthM, Math.Max(0, p.PipeEndsM));
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and leaves the value as "no length".
            ErrorLog.Note(ex, "profile grid length");
        }
        // The outcome is stored whatever it was, including null.
        plan.ProfileLengths[key] = value;
        return value;
    }

    // ───── проверка трубы ─────

    /// <summary>
    /// Гнб-проверка трубы по таблице плана. null — «Гнб»
    /// не выбран, таблица не загружена или профиль не построен.
    /// </summary>
    public static Ixdavel.Core.Kl.GnbPipeResult? PipeCheck(
        ProfileData p, ClosedGroup g, Ixdavel.Core.Kl.BoreResult r)
    {
        // Returns null unless the method is "Б", the GnbPipe rules are loaded and the profile has
        // been built.
        if (g.Data.Method != "Б" || CableLayout.Reference.GnbPipe is not { } rules || !r.Built)
            return null;
        // Picks the pipe with the largest outer diameter. When no run has a pipe, every pipe
        // figure below becomes 0.
        Ixdavel.Core.Kl.PipeInfo? pipe = g.Runs.Select(x => x.Choice.Pipe)
            .Where(x => x != null).OrderByDescending(x => x!.OuterMm).FirstOrDefault();
        // LengthM is the bore length from the result, not the group's channel length.
        var input = new Ixdavel.Core.Kl.GnbPipeInput
        {
            PipeOuterMm = pipe?.OuterMm ?? 0,
            PipeInnerMm = pipe?.InnerMm ?? 0,
            PipePullForceKn = pipe?.PullForceKn ?? 0,
            PipeSn = pipe?.StiffnessKn ?? 0,
            Pipes = g.Pipes,
            LengthM = r.LengthM,
            Soil = p.Soil,
            Transport = p.Transport,
            // глубина: заданная, иначе под ближайшим поверхностным препятствием,
            // иначе для ПП — наибольшая глубина профиля
            MinDepthM = p.MinDepthM ?? RoadDepth(p, r) ?? (p.Transport == "ПП" ? r.MaxDepthM : 0),
            MaxDepthM = r.MaxDepthM
        };
        // The calculation and its rule table live in the core library; this method only assembles
        // the input.
        return Ixdavel.Core.Kl.GnbPipeCalc.Calc(rules, input);
    }

    /// <summary>
    /// Наименьшее превышение низа поверхностных препятствий над трубой, м;
    /// null — таких препятствий нет.
    /// </summary>
    public static double? RoadDepth(ProfileData p, Ixdavel.Core.Kl.BoreResult r)
    {
        // For each surface obstacle with a known elevation, this is the height of its bottom above
        // the pipe. Heights of 1 cm or less are dropped. For example, a bottom at 98.40 over a
        // pipe at 96.90 gives 1.50.
        List<double> depths = [.. r.Checks.Where(c => c.Obstacle.Surface && c.ElevM.HasValue)
            .Select(c => c.ElevM!.Value - c.PipeElevM).Where(h => h > 0.01)];
        // The smallest remaining height is the governing one. An empty list gives null, which
        // PipeCheck passes on to its next fallback.
        return depths.Count > 0 ? depths.Min() : null;
    }

    public static string PipeText(ProfileData p, ClosedGroup g, Ixdavel.Core.Kl.BoreResult r)
    {
        // No check means no line in the notes at all.
        Ixdavel.Core.Kl.GnbPipeResult? res = PipeCheck(p, g, r);
        if (res == null) return "";
        // Without errors the result text is shown. Otherwise the rule source is shown, followed by
        // the errors joined with "; ".
        return res.Errors.Count == 0
            ? "Проверка трубы: " + res.Text
            : "Проверка трубы: " + res.Source + " — " + string.Join("; ", res.Errors);
    }

    public static Ixdavel.Core.Kl.BoreResult Calc(ProfileData p, ClosedGroup g)
    {
        // A complex profile without a resolvable bottom elevation is not built at all. An unbuilt
        // result carrying one error is returned instead.
        if (Ixdavel.Core.Kl.BoreShapes.Normalize(p.Shape) == Ixdavel.Core.Kl.BoreShapes.Complex
            && KlProfileNumbers.BottomElev(p, g.LengthM) == null)
            return new Ixdavel.Core.Kl.BoreResult
            { Errors = { "в исходных данных заполнены не все отметки" } };
        Ixdavel.Core.Kl.BoreResult r = Ixdavel.Core.Kl.BoreProfile.Build(Input(p, g));
        // Bundle is called again only to get the fallback explanation, which is added as a
        // warning.
        Bundle(g, out string why);
        if (why.Length > 0)
            r.Warnings.Add(why);
        return r;
    }

    /// <summary>Отметка нуля графика: целый метр не менее чем на 0,5 м ниже труб и препятствий.</summary>
    public static double Datum(ProfileData p, ClosedGroup g, Ixdavel.Core.Kl.BoreResult r)
    {
        // Half the bundle size in metres (mm / 2000). r.Axis must not be empty, because Min throws
        // on an empty sequence.
        double hs = Bundle(g, out _).BundleMm / 2000.0;
        // top tracks the lowest point to draw. It starts at the lowest axis point minus half the
        // bundle, and each obstacle with a known elevation then lowers it by half its size.
        double top = r.Axis.Min(a => a.ElevM) - hs;
        foreach (Ixdavel.Core.Kl.ObstacleCheck c in r.Checks.Where(c => c.ElevM != null))
            top = Math.Min(top, c.ElevM!.Value - Math.Max(0, c.Obstacle.SizeMm) / 2000.0);
        // Example: axis minimum 95.30 with a 400 mm bundle gives 95.10. An obstacle at 95.60 with
        // size 600 gives 95.30. The minimum is 95.10, and floor(94.60) = 94.
        return Math.Floor(top - 0.5);
    }

    /// <summary>Станции таблицы: концы, рельеф, границы участков и препятствия;
    /// точки ближе minGapM к предыдущей отбрасываются.</summary>
    public static List<double> Stations(
        ProfileData p, ClosedGroup g, Ixdavel.Core.Kl.BoreResult r, double minGapM = 0.05)
    {
        // Candidate stations are the ends, ground points, segment bounds and obstacle stations.
        double L = g.LengthM;
        var all = new List<double> { 0, L };
        all.AddRange(p.Ground.Select(x => x.StationM));
        all.AddRange(r.Segments.SelectMany(s => new[] { s.FromM, s.ToM }));
        all.AddRange(p.Obstacles.Select(x => x.StationM));
        var sorted = new List<double>();
        // The gap is never below 0.05 m, even when a smaller minGapM is passed.
        double gap = Math.Max(0.05, minGapM);
        // Points within 5 mm outside [0, L] are kept and clamped into range. A point is added only
        // if it lies more than gap past the last kept one. With a gap of 0.5, the stations 0, 0.3,
        // 0.8, 1.1 keep 0 and 0.8.
        foreach (double st in all.Where(s => s >= -0.005 && s <= L + 0.005).OrderBy(s => s))
        {
            if (sorted.Count == 0 || st - sorted[^1] > gap)
                sorted.Add(Math.Max(0, Math.Min(L, st)));
        }
        // конец профиля всегда последней станцией: близкую к нему точку заменяет, иначе добавляется
        if (sorted.Count > 1 && L - sorted[^1] > 0.005)
        {
            // Example with L = 40 and gap 0.5: a last station of 39.8 is replaced by 40, while a
            // last station of 38 gets 40 appended. If only station 0 was kept, nothing is added.
            if (L - sorted[^1] <= gap && sorted.Count > 1) sorted[^1] = L;
            else sorted.Add(L);
        }
        // The list is ascending, starting at 0. Insert uses it for the table's station columns.
        return sorted;
    }

    /// <summary>
    /// Габарит чертежа в единицах чертежа: (ширина шапки таблицы, ширина графика,
    /// высота над нулём графика, высота таблицы с примечаниями).
    /// </summary>
    public static (double, double, double, double) Extents(
        ProfileData p, ClosedGroup g, Ixdavel.Core.Kl.BoreResult r, ProjectSettings s, int notesLines)
    {
        (double kx, double ky) = Scales(p, s);
        // Every size below is a multiple of the text height converted to drawing units.
        double h = s.ToUnits(s.TextHeightM);
        // Takes the higher of the ground at station 0 and the highest ground point, measured above
        // the datum. With no ground points, the maximum over an empty list is 0.
        double headY = Math.Max(Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, 0),
            (p.Ground.Select(x => x.ElevM).DefaultIfEmpty(0)).Max()) - Datum(p, g, r);
        // The header is HeadW + 1 text heights wide, and the graph is at least 62 wide. The height
        // above the datum adds the leader zone plus 5. The table takes 36 row heights, plus 3,
        // plus 1.9 per note line.
        return (HeadW * h + h,
            Math.Max(g.LengthM * kx + 3 * h, 62 * h),
            headY * ky + (Notes(r.Checks.Count) + 5) * h,
            (RowH.Sum() + 3 + 1.9 * notesLines) * h);
    }

    /// <summary>Коэффициенты графика, единиц чертежа на метр.</summary>
    public static (double Kx, double Ky) Scales(ProfileData p, ProjectSettings s)
    {
        // Each factor is drawing units per metre times the plan scale, divided by the profile's
        // own scale. Max(1, …) keeps a zero scale from dividing by zero.
        double plan = KlSection.PlanScale(s);
        return (s.ToUnits(1.0) * plan / Math.Max(1, p.ScaleH),
                s.ToUnits(1.0) * plan / Math.Max(1, p.ScaleV));
    }

    /// <summary>Высота зоны выносок над графиком, в высотах текста.</summary>
    private static double Notes(int n) => n == 0 ? 4 : 3.5 + 3.2 * Math.Min(3, n) + 3;

    /// <summary>Примечания под таблицей профиля: трубы, длины, участки, проверки, предупреждения.</summary>
    public static List<string> Notes(ProfileData p, ClosedGroup g, Ixdavel.Core.Kl.BoreResult r, double datum)
    {
        // The first note lists the pipe count, the pipe text, the reserve (only when above zero)
        // and the lines.
        var notes = new List<string>
        {
            "Труб: " + g.Pipes + ". " + g.PipeText +
            (g.Data.Reserve > 0 ? ". Запас " + g.Data.Reserve : "") +
            ". " + g.Lines + "."
        };
        notes.Add($"Длина канала {App.Num(g.LengthM)} м, профиль бурения {App.Num(r.LengthM)} м, " +
                  $"максимальная глубина {App.Num(r.MaxDepthM)} м.");
        notes.Add("Виды канала: " + string.Join("; ", r.Segments.Select(s => s.Text)) + ".");
        // An empty pipe text, meaning no check, adds no note.
        string tubeText = PipeText(p, g, r);
        if (tubeText.Length > 0) notes.Add(tubeText + ".");
        // Pipe length is the bore length plus the ends on both sides. For example, 52.3 + 2 × 1
        // gives 54.30.
        if (p.PipeEndsM > 0)
            notes.Add($"Концы труб выходят за прокалываемый участок на " +
                      $"{App.Num(p.PipeEndsM, "0.#")} м с каждой стороны: труба от {App.Num(r.LengthM + 2 * p.PipeEndsM, "0.00")} м.");
        if (p.Ground.Count == 0) notes.Add("Рельеф местности профилем не задан.");
        // Each check text is capitalised, so it must not be empty.
        foreach (Ixdavel.Core.Kl.ObstacleCheck c in r.Checks)
            notes.Add(char.ToUpper(c.Text[0]) + c.Text[1..] + ".");
        notes.AddRange(r.Warnings.Select(w => "внимание: " + w + "."));
        notes.Add("Отметка 0 м = " + App.Num(datum) + " м с шагом 1 м.");
        return notes;
    }

    // ───── сборка блока ─────

    /// <summary>Вставки этого профиля в модели: обновлять только их, соседние профили не трогать.</summary>
    public static List<ObjectId> Existing(Database db, Transaction tr, string id)
    {
        // An empty id returns nothing, so unbound profile blocks never match.
        var result = new List<ObjectId>();
        if (id.Length == 0) return result;
        var ms = (BlockTableRecord)tr.GetObject(
            SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId ent in ms)
        {
            // Checking the DXF name first means only block references get opened.
            if (ent.ObjectClass.DxfName != "INSERT") continue;
            Dictionary<string, string>? kv = NzStore.Read(tr, tr.GetObject(ent, OpenMode.ForRead));
            if (kv != null && kv.GetValueOrDefault(NzStore.FieldKind) == "PROFILE"
                && kv.GetValueOrDefault("pid") == id) result.Add(ent);
        }
        return result;
    }

    /// <summary>
    /// Вставить профиль блоком: график, таблица под ним (строки 9 / 9 / 7 / 4 / 7 высот текста)
    /// и примечания под таблицей.
    /// </summary>
    public static ObjectId Insert(
        Database db, Transaction tr, ProjectSettings s, ProfileData p, ClosedGroup g,
        Ixdavel.Core.Kl.BoreResult r, Point3d at, double stationM)
    {
        (double kx, double ky) = Scales(p, s);
        // All offsets and text sizes in the block are multiples of this text height.
        double h = s.ToUnits(s.TextHeightM);
        double datum = Datum(p, g, r);
        double hs = Bundle(g, out _).BundleMm / 2000.0;
        double L = g.LengthM;
        // The layer is created with color 7 if it is missing.
        ObjectId style = Labels.EnsureTextStyle(tr, db);
        ObjectId layer = Drawing.EnsureLayer(db, tr, Layer, 7);
        var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
        int n = 1;
        string name;
        // Takes the first unused number. Every Insert makes a new definition, so earlier
        // insertions keep their own geometry.
        while (bt.Has(name = BlockPrefix + (n++).ToString(CultureInfo.InvariantCulture))) { }
        var btr = new BlockTableRecord { Name = name, Origin = Point3d.Origin };
        // The new record is added to the block table before it is registered with the transaction.
        ObjectId defId = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);

        // Maps station and elevation to block coordinates, with the datum at y = 0. For example,
        // datum 94, elevation 96.5 and ky = 10 give y = 25.
        Point3d Pt(double sta, double elev) =>
            new(sta * kx, (elev - datum) * ky, 0);

        // A color of 256 means ByLayer, which together with layer 0 makes the entity follow the
        // insertion's layer.
        void Put(Entity e, short color = 256)
        {
            e.Layer = "0";
            e.ColorIndex = color;
            btr.AppendEntity(e);
            tr.AddNewlyCreatedDBObject(e, true);
        }

        // The text is passed through FontSafe.Clean. A width is applied only when it is positive,
        // otherwise the MText has no wrapping width.
        void Text(Point3d pos, string text, double height, AttachmentPoint att,
                  double rot = 0, double width = 0)
        {
            var mt = DrawingMath.WithTextAngle(new MText { Contents = FontSafe.Clean(text), TextHeight = height,
                TextStyleId = style, Attachment = att, Location = pos }, rot);
            if (width > 0) mt.Width = width;
            Put(mt);
        }

        // поверхность земли и штрихи под ней
        var floor = new List<double> { 0, L };
        // Interior ground stations are added, leaving out those within 5 mm of an end, which are
        // already in the list.
        floor.AddRange(p.Ground.Select(x => x.StationM).Where(s => s > 0.005 && s < L - 0.005));
        // Duplicates are removed and the stations sorted, so the ground line runs from left to
        // right.
        List<double> floorX = [.. floor.Distinct().OrderBy(s => s)];
        // The ground line is drawn 0.25 text heights wide.
        Put(CreatePolyline(0.25 * h, floorX.Select(st => Pt(st, Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, st)))));

        // Hatch ticks start 1.2 text heights in and repeat every 1.6. Each one goes 0.8 down and
        // to the left from the ground, and x is turned back into a station with x / kx.
        double step = 0.8 * h;
        for (double x = 1.2 * h; x < L * kx; x += 1.6 * h)
        {
            Point3d pt = new(x, (Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, x / kx) - datum) * ky, 0);
            Put(new Line(pt, pt + new Vector3d(-step, -step, 0)), 8);
        }
        // The axis is drawn in color 1, 0.35 text heights wide. When the bundle size is known, two
        // thin outlines are added at plus and minus half the bundle.
        Put(CreatePolyline(0.35 * h, r.Axis.Select(a => Pt(a.StationM, a.ElevM))), 1);
        if (hs > 0)
        {
            Put(CreatePolyline(0, r.Axis.Select(a => Pt(a.StationM, a.ElevM + hs))), 1);
            Put(CreatePolyline(0, r.Axis.Select(a => Pt(a.StationM, a.ElevM - hs))), 1);
        }
        // Pits of 5 mm depth or less are not drawn. Without a set size, the length is 1.5 m. The
        // bottom lies below ground by the larger of depth plus half bundle and the set pit depth.
        // For example, ground 100, depth 2, half bundle 0.2 and set depth 1.5 give 97.8.
        void Pit(double station, double elev, Ixdavel.Core.Kl.PitSize size, int side)
        {
            if (elev <= 0.005) return;
            double len = size.Set ? size.LengthM : 1.5;
            double ground = Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, station);
            double bottom = ground - Math.Max(elev + hs, size.Set ? size.DepthM : 0);
            Point3d a = Pt(station, ground);
            Point3d ld = Pt(station, bottom);
            Point3d lt = Pt(station + side * len, bottom);
            Point3d b = Pt(station + side * len, ground);
            Put(CreatePolyline(0, [a, ld, lt, b]), 8);
        }

        // A side of -1 draws the entry pit left of station 0, and +1 draws the exit pit right of
        // L.
        Pit(0, p.EntryDepthM, g.Data.PitStart, -1);
        Pit(L, p.ExitDepthM, g.Data.PitEnd, 1);

        // препятствия с выносками; полки выносок чередуются по трём уровням
        int noteRow = 0;
        // Only obstacles within 1 cm of [0, L] are drawn.
        foreach (Ixdavel.Core.Kl.ObstacleCheck c in r.Checks.Where(c =>
            c.Obstacle.StationM >= -0.01 && c.Obstacle.StationM <= L + 0.01))
        {
            Ixdavel.Core.Kl.ProfileObstacle o = c.Obstacle;
            double groundElev = Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, o.StationM);
            // The label uses the name, else the kind, else a default word. A diameter is appended
            // only for sized obstacles that are not surface ones.
            string text = (o.Name.Length > 0 ? o.Name :
                o.Kind.Length > 0 ? o.Kind : "Препятствие") +
                (o.SizeMm > 0 && !o.Surface ? " Ø" + App.Num(o.SizeMm, "0") : "");
            Point3d od;
            // Unknown elevation: a circle holding "?" is drawn 1.2 text heights below the ground
            // point.
            if (c.ElevM == null)
            {
                od = Pt(o.StationM, groundElev);
                Put(new Circle(od + new Vector3d(0, -1.2 * h, 0), Vector3d.ZAxis, 0.6 * h), 8);
                Text(od + new Vector3d(0, -1.2 * h, 0), "?", 0.8 * h, AttachmentPoint.MiddleCenter);
                text += " — отметка неизвестна";
            }
            else if (o.Surface)
            {
                // A surface obstacle is drawn as a bar 3 text heights wide at the elevation of its
                // bottom.
                od = Pt(o.StationM, c.ElevM.Value);
                Put(CreatePolyline(0.3 * h, [od + new Vector3d(-1.5 * h, 0, 0),
                                             od + new Vector3d(1.5 * h, 0, 0)]), 3);
                text += $" — РЕЖИМ, отметка низа {FormatLength(c.ElevM.Value)} м, зазор до трубы " +
                        $"{FormatLength(c.ClearM ?? 0)} м";
            }
            else
            {
                od = Pt(o.StationM, c.ElevM.Value);
                // The radii are half the size in metres times each scale, each at least 0.25 text
                // heights. Unequal scales turn a pipe into an ellipse. Its major axis lies along
                // the larger radius, because the radius ratio must not exceed 1.
                double rx = Math.Max(o.SizeMm / 2000.0 * kx, 0.25 * h);
                double ry = Math.Max(o.SizeMm / 2000.0 * ky, 0.25 * h);
                if (Math.Abs(rx - ry) < 1e-9)
                    Put(new Circle(od, Vector3d.ZAxis, rx), 3);
                else if (ry > rx)
                    Put(new Ellipse(od, Vector3d.ZAxis, new Vector3d(0, ry, 0), rx / ry, 0, 2 * Math.PI), 3);
                else
                    Put(new Ellipse(od, Vector3d.ZAxis, new Vector3d(rx, 0, 0), ry / rx, 0, 2 * Math.PI), 3);
                // Depth is the ground elevation minus the obstacle's centre elevation.
                text += $" — на глубине {FormatLength(groundElev - c.ElevM.Value)} м, зазор {FormatLength(c.ClearM ?? 0)} м";
            }
            // Only an explicit false adds the clash mark; a null Ok adds nothing.
            if (c.Ok == false) text += " — ЗАДЕВАНИЕ";
            // The shelf sits above the higher of ground and obstacle, at 3.5, 6.7 or 9.9 text
            // heights in turn. This matches the three levels reserved by Notes(int).
            Point3d shelf0 = new(o.StationM * kx,
                (Math.Max(groundElev, c.ElevM ?? groundElev) - datum) * ky + (3.5 + 3.2 * (noteRow++ % 3)) * h, 0);
            Put(new Line(od, shelf0), 8);
            Text(shelf0 + new Vector3d(0.4 * h, 0, 0), text, 0.85 * h, AttachmentPoint.BottomLeft);
        }

        // углы входа и выхода — только у сложного профиля
        if (Ixdavel.Core.Kl.BoreShapes.Normalize(p.Shape) == Ixdavel.Core.Kl.BoreShapes.Complex)
        {
            // Angles are labelled only above 0.05°. Axis[0] and Axis[^1] need a non-empty axis.
            if (r.EntryAngleDeg > 0.05)
                Text(Pt(0, r.Axis[0].ElevM) + new Vector3d(1.5 * h, -1.4 * h, 0),
                    App.Num(r.EntryAngleDeg, "0.#") + "°", 0.85 * h, AttachmentPoint.TopLeft);
            if (r.ExitAngleDeg > 0.05)
                Text(Pt(L, r.Axis[^1].ElevM) + new Vector3d(-1.5 * h, -1.4 * h, 0),
                    App.Num(r.ExitAngleDeg, "0.#") + "°", 0.85 * h, AttachmentPoint.TopRight);
        }

        // A gap of 1.5 text heights is converted into metres, so neighbouring rotated labels do
        // not overlap.
        var stations = Stations(p, g, r, 1.5 * h / kx);

        double rightX = L * kx;
        // topY is used as the x of the table's left edge, 30 text heights left of station 0.
        // bottomY starts at the datum line and moves down row by row.
        double topY = -30 * h, bottomY = 0;
        // The datum line, y = 0, runs across the header and the graph.
        Put(new Line(new Point3d(topY, 0, 0), new Point3d(rightX, 0, 0)));
        Text(new Point3d(topY + 0.6 * h, bottomY + 0.4 * h, 0), "Отметка 0 м = " + FormatLength(datum),
             0.8 * h, AttachmentPoint.BottomLeft);
        for (int i = 0; i < RowH.Length; i++)
        {
            double y = bottomY - RowH[i] * h;
            Put(new Line(new Point3d(topY, y, 0), new Point3d(rightX, y, 0)));
            Text(new Point3d(topY + 0.6 * h, (bottomY + y) / 2, 0), RowTitles[i],
                 0.9 * h, AttachmentPoint.MiddleLeft);
            bottomY = y;
        }
        // Vertical borders are drawn at the header's left edge, at station 0 and at the end.
        Put(new Line(new Point3d(topY, 0, 0), new Point3d(topY, bottomY, 0)));
        Put(new Line(new Point3d(0, 0, 0), new Point3d(0, bottomY, 0)));
        Put(new Line(new Point3d(rightX, 0, 0), new Point3d(rightX, bottomY, 0)));

        // Row tops are 0, -9, -18, -25 and -29 text heights.
        var rowTop = new double[RowH.Length];
        for (int i = 0; i < RowH.Length; i++)
            rowTop[i] = i == 0 ? 0 : rowTop[i - 1] - RowH[i - 1] * h;

        // Text is rotated 90° and centred in the row, 0.35 text heights left of the station line.
        void Cell(int row, double sta, string t) =>
            Text(new Point3d(sta * kx - 0.35 * h, rowTop[row] - RowH[row] * h / 2, 0), t,
                 0.85 * h, AttachmentPoint.BottomCenter, 90 * Math.PI / 180);

        for (int i = 0; i < stations.Count; i++)
        {
            double sta = stations[i];
            double groundElev = Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, sta);
            double axisElev = Ixdavel.Core.Kl.BoreProfile.AxisAt(r.Axis, sta);
            // Each station line runs from the ground down to the top of the distance row, then
            // continues from the top of the station row to the bottom. The distance row itself
            // only gets ticks between stations.
            Put(new Line(Pt(sta, groundElev), new Point3d(sta * kx, rowTop[3], 0)), 8);
            Put(new Line(new Point3d(sta * kx, rowTop[4], 0), new Point3d(sta * kx, bottomY, 0)), 8);
            // At station 0, values move right by 1.3 text heights so they sit inside the table,
            // not on its left border.
            Cell(0, sta == 0 ? 1.3 * h / kx : sta, FormatLength(groundElev));
            Cell(1, sta == 0 ? 1.3 * h / kx : sta, FormatLength(axisElev));
            Cell(2, sta == 0 ? 1.3 * h / kx : sta, FormatLength(groundElev - axisElev));
            // The station number adds the group's starting station, shown with two decimals.
            Cell(4, sta == 0 ? 1.3 * h / kx : sta, App.Num(stationM + sta, "0.00"));
            if (i > 0)
            {
                // The distance is labelled at the midpoint, and turned vertical when the interval
                // is narrower than 3.4 text heights.
                double x = (stations[i - 1] + sta) / 2 * kx;
                Put(new Line(new Point3d(sta * kx, rowTop[3], 0), new Point3d(sta * kx, rowTop[4], 0)), 8);
                bool vertical = (sta - stations[i - 1]) * kx < 3.4 * h; // узкий интервал — подпись вертикально
                Text(new Point3d(x, rowTop[3] - RowH[3] * h / 2, 0),
                     App.Num(sta - stations[i - 1], "0.#"),
                     0.8 * h, AttachmentPoint.MiddleCenter,
                     vertical ? Math.PI / 2 : 0);
            }
        }
        // заголовок над графиком, примечания под таблицей
        List<string> texts = Notes(p, g, r, datum);
        // This is the same height Extents computes.
        double headY = Math.Max(Ixdavel.Core.Kl.BoreProfile.GroundAt(p.Ground, 0),
            p.Ground.Select(x => x.ElevM).DefaultIfEmpty(0).Max()) - datum;
        // The title sits above the leader zone reserved for up to three shelf levels.
        Text(new Point3d(rightX / 2, headY * ky + Notes(r.Checks.Count) * h, 0),
             g.Title + "   масштаб " + p.ScaleH + "/" + p.ScaleV, 1.2 * h,
             AttachmentPoint.BottomCenter);
        // \P is the MText paragraph break. The notes are at least 90 text heights wide.
        Text(new Point3d(topY, bottomY - 1.5 * h, 0),
             string.Join("\\P", texts), 0.9 * h, AttachmentPoint.TopLeft,
             0, Math.Max(rightX + HeadW * h, 90 * h));

        var ms = (BlockTableRecord)tr.GetObject(
            SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        // The reference is rotated to the current view angle.
        var br = new BlockReference(at, defId) { LayerId = layer, Rotation = DrawingMath.GetViewAngle(db) };
        ObjectId id = ms.AppendEntity(br);
        tr.AddNewlyCreatedDBObject(br, true);
        // pid lets Existing find this insertion, and km and gna give Drawn the channel and bore
        // lengths.
        NzStore.Write(tr, br, "PROFILE", new()
        {
            ["pid"] = p.Id,
            ["Title"] = g.Title,
            ["km"] = L.ToString("R", CultureInfo.InvariantCulture),
            ["gna"] = r.LengthM.ToString("R", CultureInfo.InvariantCulture)
        });
        return id;
    }


    /// <summary>
    /// Длины уже вставленного профиля: из данных вставки (длина канала и длина бурения),
    /// иначе из текста блока.
    /// </summary>
    public static (double? LengthM, double? PipeEndsM) Drawn(
        Transaction tr, ObjectId profileRef)
    {
        // Anything other than a block reference yields no lengths.
        if (tr.GetObject(profileRef, OpenMode.ForRead) is not BlockReference br)
            return (null, null);
        // When the insertion carries km, its data wins, and gna may still be null.
        Dictionary<string, string> own = NzStore.Read(tr, br) ?? [];
        if (ParseOptionalDouble(own.GetValueOrDefault("km")) is { } km)
            return (km, ParseOptionalDouble(own.GetValueOrDefault("gna")));
        // Otherwise the block's MText is searched for the two values, with trailing dots trimmed
        // before parsing.
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead))
        {
            if (tr.GetObject(id, OpenMode.ForRead) is not MText text) continue;
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex
                .Match(text.Text, @"Kстанции\s*=\s*([0-9.]+)\s*,\s*Kвыемка?\s*=\s*([0-9.]+)");
            if (m.Success)
                return (ParseOptionalDouble(m.Groups[1].Value.TrimEnd('.')),
                        ParseOptionalDouble(m.Groups[2].Value.TrimEnd('.')));
        }
        // Both values are null when no text matches.
        return (null, null);
    }

    /// <summary>
    /// Replaces the separator with '|', then applies two more replacements taken from
    /// App.Text.StringTable, and trims the result.
    /// </summary>
    internal static string SanitizeText(string d) =>
        d.Replace(Sep, "|")
            .Replace(global::App.Text.StringTable.GetString159(), global::App.Text.StringTable.GetString53())
            .Replace(global::App.Text.StringTable.GetString63(), global::App.Text.StringTable.GetString53())
            .Trim();

    /// <summary>
    /// Builds an open lightweight polyline in point order. z is dropped, width is constant and
    /// every segment is straight.
    /// </summary>
    internal static Polyline CreatePolyline(double width, IEnumerable<Point3d> points)
    {
        var pl = new Polyline();
        int i = 0;
        foreach (Point3d pt in points)
            pl.AddVertexAt(i++, new Point2d(pt.X, pt.Y), 0, width, width);
        return pl;
    }

    /// <summary>
    /// Lengths use the application's App.Num formatting, so drawn values match the rest of the
    /// output.
    /// </summary>
    internal static string FormatLength(double d) => App.Num(d);

    /// <summary>
    /// A comma is accepted as the decimal separator, so "12,5" parses as 12.5. Null or unparsable
    /// text gives null.
    /// </summary>
    internal static double? ParseOptionalDouble(string? d) =>
        double.TryParse((d ?? "").Replace(',', '.'), NumberStyles.Float, Inv, out double v) ? v : null;
}
