/*
 * Keeps the plan's laying marks in step with edits to pipe and pit outlines. NoteErased runs on
 * erase events and records user-erased outlines in a static list shared by all databases. Apply
 * runs later in a caller's transaction. It first consumes that list through ApplyErasedPipes. It
 * then compares each pipe or pit protection outline in model space with its stored box and moves
 * the marks that sat on the old ends. Finally it offers to merge touching radial marks on the
 * changed lines and writes each changed line back once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad;

/// <summary>
/// Правила плана при редактировании:
///   1) удалён контур труб → знак не ставится, общий знак на этом месте снимается;
///   2) перемещён контур защиты трубы или ямы → скорректированная длина защиты;
///   3) слипшиеся общие знаки на линии сливаются с согласия пользователя.
/// Возвращает тексты изменений.
/// </summary>
public static class KlPlanEdits
{
    /// <summary>
    /// Tolerance in metres; Apply divides it by MetersPerUnit to get drawing units, e.g. 0.05 /
    /// 0.001 = 50 units in a millimetre drawing, and ApplyErasedPipes doubles that to 100.
    /// </summary>
    private const double TolM = 0.05;
    /// <summary>
    /// A protection whose new length (t - f) * mpu falls below this many metres is erased instead
    /// of being moved.
    /// </summary>
    private const double MinLengthM = 0.3;

    /// <summary>
    /// Static and shared by every open database; each entry keeps a copy of the vertices because
    /// the erased polyline can no longer be read. Once it holds more than 200 entries the oldest is
    /// dropped before adding, so it never exceeds 201. ApplyErasedPipes removes a database's
    /// entries when it handles them.
    /// </summary>
    private static readonly List<(Database Db, ObjectId Id, Point2d[] Pts)> Erased = new();
    /// <summary>
    /// Keys of the form "line handle|rounded ends" for merges the user refused. It lives for the
    /// whole process, so the same merge is not asked about again in later Apply calls.
    /// </summary>
    private static readonly HashSet<string> Declined = new(StringComparer.Ordinal);

    /// <summary>Удаления, сделанные самой программой, не считаются удалёнными контурами.</summary>
    internal static int ProgramErase;

    /// <summary>
    /// Returns the user's yes or no for a merge prompt; when it is null, Apply falls back to the
    /// console and environment check.
    /// </summary>
    public static Func<string, bool> AskUser;

    /// <summary>
    /// Records only closed polylines with at least four vertices, an extension dictionary and the
    /// overview layer (layer name compared case-insensitively); erases made by this class
    /// (ProgramErase &gt; 0) and unerase events (erased == false) are ignored.
    /// </summary>
    public static void NoteErased(Database db, DBObject obj, bool erased)
    {
        if (ProgramErase > 0 || !erased || obj is not Polyline p || !p.Closed) return;
        try
        {
            int n = p.NumberOfVertices;
            if (n < 4 || p.ExtensionDictionary.IsNull ||
                !string.Equals(p.Layer, KlOverview.LayerName, StringComparison.OrdinalIgnoreCase)) return;
            // The vertices are copied now because after the erase the outline is only reachable
            // through its id.
            var pts = new Point2d[n];
            for (int i = 0; i < n; i++) pts[i] = p.GetPoint2dAt(i);
            // Caps the list; any exception above is swallowed so the event handler never throws.
            if (Erased.Count > 200) Erased.RemoveAt(0);
            Erased.Add((db, p.ObjectId, pts));
        }
        catch { }
    }

    /// <summary>
    /// Концы трубы по контуру футляра: середина замыкающего ребра и середина ребра после стороны side
    /// (по умолчанию n/2); нечётное число вершин без side — null, меньше 4 вершин — нет трубы.
    /// </summary>
    public static (Point2d A, Point2d B)? PipeEnds(Polyline outline, int side = 0)
    {
        // Without an explicit side, the far end is the edge after vertex n/2: for n = 6, side 3
        // gives ends Mid(0,5) and Mid(2,3); an odd n gives null.
        int n = outline.NumberOfVertices;
        if (side <= 0)
            if (n % 2 != 0) return null;
            else side = n / 2;
        // At least two vertices must lie on each side of the far edge, e.g. n = 4 allows only side
        // 2, giving Mid(0,3) and Mid(1,2).
        if (n < 4 || side < 2 || side > n - 2) return null;
        return (Mid(0, n - 1), Mid(side - 1, side));

        Point2d Mid(int a, int b) =>
            new((outline.GetPoint2dAt(a).X + outline.GetPoint2dAt(b).X) / 2,
                (outline.GetPoint2dAt(a).Y + outline.GetPoint2dAt(b).Y) / 2);
    }

    /// <summary>Root.Side из зеркала данных осевой; нет/нечисло → 0.</summary>
    public static int Side(Dictionary<string, string> data) =>
        data != null && int.TryParse(data.GetValueOrDefault("Side"), NumberStyles.None,
            CultureInfo.InvariantCulture, out var v) ? v : 0;

    /// <summary>Середина замыкающего ребра ямы — её узкая сторона.</summary>
    public static Point2d? PitNear(Polyline pit)
    {
        // Only four-vertex pits qualify; the closing edge runs from vertex 3 back to vertex 0.
        if (pit.NumberOfVertices != 4) return null;
        var a = pit.GetPoint2dAt(0);
        var b = pit.GetPoint2dAt(3);
        return new((a.X + b.X) / 2, (a.Y + b.Y) / 2);
    }

    /// <summary>
    /// Expects "x1;y1;x2;y2" in invariant culture, and any fields after the fourth are ignored;
    /// fewer than four fields or any non-number yields null. Apply treats the values as metres.
    /// </summary>
    private static Point2d[] Parse(string t)
    {
        string[] s = t.Split(';');
        if (s.Length < 4) return null;
        var v = new double[4];
        for (int i = 0; i < 4; i++)
            if (!double.TryParse(s[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return null;
        return new[] { new Point2d(v[0], v[1]), new Point2d(v[2], v[3]) };
    }

    public const string MergedPrefix = "m:";

    /// <summary>
    /// Удалённые контуры труб: знаки на их месте больше не ставятся, общие знаки снимаются,
    /// а у их переходов снимается прокладка в трубе.
    /// </summary>
    private static void ApplyErasedPipes(Database db, Transaction tr, ProjectSettings s, List<KlLineRecord> lines,
        List<string> chg, HashSet<KlLineRecord> touched)
    {
        // This database's records are taken and removed before any processing, so each erase is
        // handled by at most one call even if a later step throws.
        var erased = Erased.Where(e => e.Db == db).ToList();
        if (erased.Count == 0) return;
        Erased.RemoveAll(e => e.Db == db);
        // Twice the tolerance Apply uses, e.g. 0.05 / 1 * 2 = 0.1 units when MetersPerUnit is
        // unset.
        double tol = TolM / (s.MetersPerUnit ?? 1) * 2;
        bool Same(Point2d p, Point2d q) => Math.Abs(p.X - q.X) <= tol && Math.Abs(p.Y - q.Y) <= tol;
        var pipes = new List<(Point2d A, Point2d B)>();
        // Ends of every pipe outline still in model space; a mark whose ends match one of them is
        // left alone later.
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != KlOverview.AcDbPolyline) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Polyline sym || sym.ExtensionDictionary.IsNull) continue;
            var d = NzStore.Read(tr, sym);
            if (d?.GetValueOrDefault(KlOverview.KindKey) != KlOverview.KindPipe) continue;
            if (PipeEnds(sym, Side(d)) is { } ends) pipes.Add((ends.A, ends.B));
        }
        var crossings = new HashSet<string>(StringComparer.Ordinal);
        foreach (var e in erased)
        {
            // A record whose object is no longer erased (the erase was undone) is skipped.
            if (!e.Id.IsErased) continue;
            // ca is the closing-edge midpoint, the A end in PipeEnds. others holds the far-end
            // candidates for every possible side: Mid(i-1,i) for i = 2..n-2. For n = 6 these are
            // Mid(1,2), Mid(2,3) and Mid(3,4).
            int n = e.Pts.Length;
            Point2d Mid(int a, int b) => new((e.Pts[a].X + e.Pts[b].X) / 2, (e.Pts[a].Y + e.Pts[b].Y) / 2);
            var ca = Mid(0, n - 1);
            var others = Enumerable.Range(2, Math.Max(0, n - 3)).Select(i => Mid(i - 1, i)).ToList();
            var pairs = new List<(KlLineRecord Line, LayingMark Mark)>();
            foreach (var l in lines)
            {
                var lp = tr.GetObject(l.Id, OpenMode.ForRead) as Polyline;
                if (lp == null || lp.Length <= 0) continue;
                // Only radial marks and overview marks that still show a sign are tested, and only
                // while CableLayout.MarkAlive accepts them.
                foreach (var m in l.Laying.Where(m =>
                    (m.Kind == KlOverview.KindRadial || m.Kind == KlOverview.KindOverview && !m.NoSign) &&
                    CableLayout.MarkAlive(db, m)))
                {
                    // pa and pb are the mark's ends re-read on the line at the smaller and larger
                    // distance, so pa is always the start along the line.
                    var pa = P(lp.GetPointAtDist(Clamp(
                        Math.Min(CableLayout.DistAt(lp, m.Start), CableLayout.DistAt(lp, m.End)), lp.Length)));
                    var pb = P(lp.GetPointAtDist(Clamp(
                        Math.Max(CableLayout.DistAt(lp, m.Start), CableLayout.DistAt(lp, m.End)), lp.Length)));
                    double f = CableLayout.DistAt(lp, pa);
                    double t = CableLayout.DistAt(lp, pb);
                    double s0 = CableLayout.DistAt(lp, ca);
                    // fits is true when the mark's range lies, within tol, between ca and at least
                    // one far-end candidate.
                    bool fits = others.Select(o => CableLayout.DistAt(lp, o))
                        .Any(o => f >= Math.Min(s0, o) - tol && t <= Math.Max(s0, o) + tol);
                    // Знак лежит внутри трубы и касается её торца или вершины,
                    // либо один конец метки на торце, а другой — на вершине контура.
                    if (m.Kind == KlOverview.KindOverview && fits &&
                        (Same(pa, ca) || Same(pb, ca) || others.Any(o => Same(pa, o) || Same(pb, o))) ||
                        Same(pa, ca) && others.Any(o => Same(pb, o)) ||
                        Same(pb, ca) && others.Any(o => Same(pa, o)))
                    {
                        // A radial mark qualifies only when one end is on ca and the other on a
                        // far-end candidate; an overview mark also qualifies when it fits and
                        // touches any of them. Either kind is spared when its ends match a
                        // remaining pipe.
                        if (!pipes.Any(p => Same(p.A, pa) && Same(p.B, pb) || Same(p.A, pb) && Same(p.B, pa)))
                            pairs.Add((l, m));
                    }
                }
            }
            if (pairs.Count == 0) continue;

            // Overview marks are kept but lose their sign.
            var signed = pairs.Where(p => p.Mark.Kind == KlOverview.KindOverview).ToList();
            foreach (var (line, m) in signed)
            {
                m.NoSign = true;
                touched.Add(line);
            }
            // Spreads the switch-off along each line until nothing changes: an overview mark
            // overlapping or touching, within tol, any sign-less one also loses its sign. Example:
            // with 0–10, 10–20 and 20–30 and the first off, all three end up off.
            foreach (var line in signed.Select(p => p.Line).Distinct())
            {
                var lp = tr.GetObject(line.Id, OpenMode.ForRead) as Polyline;
                if (lp == null) continue;
                bool again = true;
                while (again)
                {
                    again = false;
                    var off = line.Laying.Where(m => m.Kind == KlOverview.KindOverview && m.NoSign)
                        .Select(m => RangeOf(lp, m)).ToList();
                    foreach (var o in line.Laying.Where(m => m.Kind == KlOverview.KindOverview && !m.NoSign))
                    {
                        var r = RangeOf(lp, o);
                        if (!off.Any(x => r.From <= x.To + tol && r.To >= x.From - tol)) continue;
                        o.NoSign = true;
                        again = true;
                    }
                }
            }
            if (signed.Count > 0) chg.Add(
                $"Контур труб удалён — знак не ставится " +
                $"{(signed.Select(p => p.Line).Distinct().Count() == 1 ? "на линии" : "на линиях")} " +
                $"({string.Join(", ", signed.Select(p => p.Line.Name).Distinct())})");
            // What remains are radial common marks; they are removed outright, and the crossing
            // handles in their tags are collected.
            pairs.RemoveAll(p => p.Mark.Kind == KlOverview.KindOverview);
            if (pairs.Count == 0) continue;
            // общий знак на месте удалённой трубы снимается, его переходы теряют прокладку в трубе
            foreach (var (line, m) in pairs)
            {
                line.Laying.Remove(m);
                touched.Add(line);
                foreach (var c in CrossingsOf(m.Tag)) crossings.Add(c);
            }
            chg.Add(
                $"Контур труб удалён — общий знак снят " +
                $"{(pairs.Select(p => p.Line).Distinct().Count() == 1 ? "на линии" : "на линиях")} " +
                $"({string.Join(", ", pairs.Select(p => p.Line.Name).Distinct())})");
        }
        // Each collected crossing that still has pipe laying loses it and is rewritten, and its
        // own mark (tag MarkTag(id)) is removed from every line.
        foreach (var tag in crossings)
        {
            var id = CableLayout.HandleToId(db, tag);
            if (id.IsNull) continue;
            var x = CrossingMarks.Read(tr, id);
            if (x == null || !x.Pipe) continue;
            x.Pipe = false;
            CrossingMarks.Write(db, tr, x, s);
            foreach (var l in lines)
                if (l.Laying.RemoveAll(m => m.Tag == CrossingMarks.MarkTag(x.Id)) > 0) touched.Add(l);
            chg.Add($"Переход {x.Number}: прокладка в трубе снята — контур труб удалён");
        }
    }

    /// <param name="lines">все трассы чертежа</param>
    public static List<string> Apply(Database db, Transaction tr, ProjectSettings s, List<KlLineRecord> lines)
    {
        var chg = new List<string>();
        if (lines.Count == 0) return chg;
        // When MetersPerUnit is unset, one unit is taken as one metre; here tol is half the one
        // used for erased pipes.
        double mpu = s.MetersPerUnit ?? 1, tol = TolM / mpu;
        var touched = new HashSet<KlLineRecord>();
        // A failure in the erased-pipe step is logged and the protection and merge steps still
        // run.
        try { ApplyErasedPipes(db, tr, s, lines, chg, touched); }
        catch (System.Exception ex) { ErrorLog.Note(ex, "в чертеже стоит +, и я сверяюсь с ним: засечка осевой", "KlEdits"); }
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.ObjectClass.DxfName != KlOverview.AcDbPolyline) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Polyline sym || sym.ExtensionDictionary.IsNull) continue;
            var d = NzStore.Read(tr, sym);
            string root = d?.GetValueOrDefault(KlOverview.KindKey) ?? "";
            if (root != KlOverview.KindPipe && root != KlOverview.KindPit) continue;
            // Only the part before the first colon is parsed as the stored box; when there is no
            // colon, or the colon is the first character, the whole text is parsed.
            var text = d?.GetValueOrDefault(NzStore.RoadKey) ?? "";
            int q = text.IndexOf(':');
            var box = Parse(q > 0 ? text.Substring(0, q) : text);
            if (box == null) continue;
            // The link stored on the outline names its line; an outline whose line is not in
            // lines, or has zero length, is skipped.
            var owner = NzStore.ReadLink(tr, sym);
            // привязку ищем не по тэгу, а по ссылке защиты на её осевую
            var line = lines.FirstOrDefault(l => l.Id == owner);
            if (line == null || tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline lp || lp.Length <= 0) continue;
            // The box is stored in metres; e.g. 12.5 m with mpu 0.001 becomes 12500 units.
            var a = new Point2d(box[0].X / mpu, box[0].Y / mpu);
            var b = new Point2d(box[1].X / mpu, box[1].Y / mpu);
            // lo–hi is the old protection range along the line; f–t starts as a copy and gets the
            // new range.
            double dA = CableLayout.DistAt(lp, a), dB = CableLayout.DistAt(lp, b);
            double lo = Math.Min(dA, dB), hi = Math.Max(dA, dB);
            double f = lo, t = hi;
            if (root == KlOverview.KindPipe)
            {
                // горб при Side == 0 — старый футляр без вершинного запаса: его не трогаем
                if (Side(d) == 0 &&
                    Enumerable.Range(0, sym.NumberOfVertices).Any(i => Math.Abs(sym.GetBulgeAt(i)) > 1e-9))
                    continue;
                // The new range comes from the pipe's ends projected onto the line, in either
                // order.
                var ends = PipeEnds(sym, Side(d));
                if (ends == null) continue;
                // концы ТРУБЫ, а не коробка: у горбатого футляра коробка раздута горбом высоко
                // над стороной и её концы не совпадают с лежащей трассой.
                double fa = CableLayout.DistAt(lp, ends.Value.A), tb = CableLayout.DistAt(lp, ends.Value.B);
                f = Math.Min(fa, tb);
                t = Math.Max(fa, tb);
            }
            else
            {
                // торец ямы задаёт начало или конец защиты
                var pit = PitNear(sym);
                // The pit end replaces the start when the text carries PitFromMark, otherwise the
                // end: old 10–25 with the pit now at 12 gives 12–25.
                if (pit == null) continue;
                double pd = CableLayout.DistAt(lp, pit.Value);
                if (text.Contains(KlOverview.PitFromMark)) f = pd; else t = pd;
            }
            // Both ends unchanged within tol: nothing to do.
            if (Math.Abs(f - lo) <= tol && Math.Abs(t - hi) <= tol) continue;
            string what = root == KlOverview.KindPipe ? "Защита трубы" : "Защита ямы";
            // Example: mpu 0.001, f = 1000, t = 1200 gives 0.2 m, below 0.3, so the outline is
            // erased and reported.
            if ((t - f) * mpu < MinLengthM) // короче 30 см — защиту удаляем
            {
                chg.Add($"{what} {line.Name} короче {App.Num(MinLengthM, "ru")} м — не длиннее соседа; осталась с метками");
                Erase(tr, sym);
                continue;
            }
            int moved = 0;
            // метки, лежавшие на старых концах защиты, переносятся на новые
            foreach (var l in lines)
            {
                if (tr.GetObject(l.Id, OpenMode.ForRead) is not Polyline lp2 || lp2.Length <= 0) continue;
                foreach (var mk in l.Laying.Where(m =>
                    (Ixdavel.Core.Kl.LayingKinds.InPipe(m.Kind) || m.Kind == KlOverview.KindOverview) &&
                    CableLayout.MarkAlive(db, m)))
                {
                    double mlo = Math.Min(CableLayout.DistAt(lp2, mk.Start), CableLayout.DistAt(lp2, mk.End));
                    double mhi = Math.Max(CableLayout.DistAt(lp2, mk.Start), CableLayout.DistAt(lp2, mk.End));
                    var pa = lp2.GetPointAtDist(Math.Max(0, Math.Min(lp2.Length, mlo)));
                    var pb = lp2.GetPointAtDist(Math.Max(0, Math.Min(lp2.Length, mhi)));
                    if (!(Near(pa, a, tol * 2) && Near(pb, b, tol * 2) || Near(pa, b, tol * 2) && Near(pb, a, tol * 2) ||
                          ReferenceEquals(l, line) && Math.Abs(mlo - lo) <= tol * 2 && Math.Abs(mhi - hi) <= tol * 2))
                        continue;
                    // On the owner line the new distances are used directly; on another line the
                    // new points are taken on the owner line and projected onto that line.
                    double fa = ReferenceEquals(l, line)
                        ? f
                        : CableLayout.DistAt(lp2, P(lp.GetPointAtDist(Clamp(f, lp.Length))));
                    double ta = ReferenceEquals(l, line)
                        ? t
                        : CableLayout.DistAt(lp2, P(lp.GetPointAtDist(Clamp(t, lp.Length))));
                    var startPt = lp2.GetPointAtDist(Clamp(Math.Min(fa, ta), lp2.Length));
                    var endPt = lp2.GetPointAtDist(Clamp(Math.Max(fa, ta), lp2.Length));
                    mk.Start = P(startPt);
                    mk.End = P(endPt);
                    touched.Add(l);
                    moved++;
                }
            }
            // When no mark matched, the outline is erased without a message.
            if (moved == 0) { Erase(tr, sym); continue; } // ни одной своей метки — защита чужая

            chg.Add(root == KlOverview.KindPipe
                ? $"Защита трубы {line.Name} передвинута: {App.Num((t - f) * mpu, "ru")} м (не {App.Num((hi - lo) * mpu, "ru")} м)"
                : $"Защита ямы {line.Name} сокращена: {App.Num((t - f) * mpu, "ru")} м (не {App.Num((hi - lo) * mpu, "ru")} м)");
        }

        // Слипшиеся общие знаки на изменённых линиях сливаются в один, если пользователь согласен.
        var declined = new Dictionary<string, bool>(StringComparer.Ordinal);
        // Snapshot of touched; lines are only rewritten after all merging.
        foreach (var t in touched.ToList())
        {
            if (tr.GetObject(t.Id, OpenMode.ForRead) is not Polyline lp || lp.Length <= 0) continue;
            // Live radial marks are sorted by start, and the first neighbouring pair whose next
            // start lies within tol of the previous end is offered; after a merge the scan
            // restarts on the changed list.
            bool more = true;
            while (more)
            {
                more = false;
                var sorted = t.Laying.Where(m => m.Kind == KlOverview.KindRadial && CableLayout.MarkAlive(db, m))
                    .Select(m => (Mark: m, Range: RangeOf(lp, m)))
                    .OrderBy(o => o.Range.From).ToList();
                for (int i = 0; i + 1 < sorted.Count; i++)
                {
                    var x = sorted[i];
                    var y = sorted[i + 1];
                    if (y.Range.From > x.Range.To + tol) continue;
                    // Sorting makes x.From the merged start. Example: x 10–20 and y 19.98–30 with
                    // tol 0.05 merge into 10–30.
                    double f = x.Range.From;
                    double to = Math.Max(x.Range.To, y.Range.To);
                    var A = lp.GetPointAtDist(Clamp(f, lp.Length));
                    var B = lp.GetPointAtDist(Clamp(to, lp.Length));
                    // The key is the merged ends in metres rounded to whole numbers, e.g. A =
                    // (10.4, 5.6) with mpu 1 gives "10;6;…"; pairs whose merged ends round alike
                    // share one answer.
                    string key = string.Join(";", new[] { A.X, A.Y, B.X, B.Y }.Select(v => (v * mpu).ToString("F0", CultureInfo.InvariantCulture)));
                    if (Declined.Contains(CableLayout.HandleOf(t.Id) + "|" + key)) continue;
                    bool ok;
                    // Within one call each key is asked about once, even across lines.
                    if (!declined.TryGetValue(key, out ok))
                    {
                        // Only when AskUser is null: yes in a console run with NZ_TEST_ANSWER set
                        // to "1", otherwise no.
                        ok = AskUser?.Invoke($"Линия {t.Name}: знаки {App.Num(x.Range.From * mpu, "ru")}…{App.Num(x.Range.To * mpu, "ru")} м " +
                            $"и {App.Num(y.Range.From * mpu, "ru")}…{App.Num(y.Range.To * mpu, "ru")} м слипаются; " +
                            $"слить общий знак {App.Num(f * mpu, "ru")}…{App.Num(to * mpu, "ru")} м " +
                            $"({App.Num((to - f) * mpu, "ru")} м)?" +
                            (Math.Max(x.Mark.Reserve, y.Mark.Reserve) > 0 ? $" Под ним будет {Math.Max(x.Mark.Reserve, y.Mark.Reserve)} труб." : "") +
                            "\nСлипшиеся концы забирает приSk знак; каждый может боком обойти колодец по отдельности."
                        ) ?? (App.IsConsole && Environment.GetEnvironmentVariable("NZ_TEST_ANSWER") == "1");
                        declined[key] = ok;
                    }
                    // A refusal is stored with the line handle so the pair is not offered again in
                    // this process.
                    if (!ok) { Declined.Add(CableLayout.HandleOf(t.Id) + "|" + key); continue; }
                    // The merged tag lists the crossings of both marks, so CrossingsOf later
                    // yields all of them.
                    var from = new[] { x.Mark.Tag, y.Mark.Tag }.SelectMany(CrossingsOf).Distinct().ToList();
                    t.Laying.Remove(x.Mark);
                    t.Laying.Remove(y.Mark);
                    // The merged mark takes x's pipe when it is non-empty, otherwise y's, and the
                    // larger reserve.
                    t.Laying.Add(new LayingMark
                    {
                        Start = P(A), End = P(B), Kind = KlOverview.KindRadial,
                        Pipe = x.Mark.Pipe.Length > 0 ? x.Mark.Pipe : y.Mark.Pipe,
                        Tag = KlOverview.OverMarkPrefix + string.Join(KlOverview.OverMarkSep, from),
                        Reserve = Math.Max(x.Mark.Reserve, y.Mark.Reserve)
                    });
                    chg.Add($"Перекладка на линии {t.Name}: слит общий знак {App.Num(f * mpu, "ru")}…{App.Num(to * mpu, "ru")}, {App.Num((to - f) * mpu, "ru")} м");
                    // The list is stale after a merge, so the outer loop rebuilds it.
                    more = true;
                    break;
                }
            }
        }
        // Each changed line is written once, after all edits to its marks.
        foreach (var t in touched) CableLayout.WriteLine(tr, t);
        return chg;
    }

    /// <summary>Переходы под знаком: свой тэг, а у слитого — все.</summary>
    public static IEnumerable<string> CrossingsOf(string tag) =>
        tag.StartsWith(KlOverview.Mark, StringComparison.Ordinal) ? new[] { tag.Substring(KlOverview.Mark.Length) }
        : tag.StartsWith(KlOverview.OverMarkPrefix, StringComparison.Ordinal) ? tag.Substring(KlOverview.OverMarkPrefix.Length).Split(KlOverview.OverMarkSep[0], StringSplitOptions.RemoveEmptyEntries)
        : Array.Empty<string>();

    /// <summary>
    /// The order of a mark's Start and End does not matter; the range always runs from the smaller
    /// distance to the larger.
    /// </summary>
    private static (double From, double To) RangeOf(Polyline lp, LayingMark m) =>
        (Math.Min(CableLayout.DistAt(lp, m.Start), CableLayout.DistAt(lp, m.End)),
         Math.Max(CableLayout.DistAt(lp, m.Start), CableLayout.DistAt(lp, m.End)));

    /// <summary>
    /// Keeps a distance within 0..length before it is passed to GetPointAtDist.
    /// </summary>
    private static double Clamp(double v, double length) => Math.Max(0, Math.Min(length, v));
    private static Point2d P(Point3d p) => new(p.X, p.Y);
    /// <summary>
    /// Compares per axis, so the test region is a square of half-side tol rather than a circle.
    /// </summary>
    private static bool Near(Point3d a, Point2d b, double tol) =>
        Math.Abs(a.X - b.X) <= tol && Math.Abs(a.Y - b.Y) <= tol;

    /// <summary>
    /// Программное удаление контура защиты: NoteErased его не учитывает (ProgramErase).
    /// </summary>
    private static void Erase(Transaction tr, Polyline p)
    {
        // While the counter is positive, NoteErased ignores the erase event raised here; finally
        // restores the counter even when the erase fails, and that failure is swallowed.
        ProgramErase++;
        try { p.UpgradeOpen(); p.Erase(); }
        catch { }
        finally { ProgramErase--; }
    }
}
