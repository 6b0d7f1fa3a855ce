using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

/// <summary>
/// Кабельные линии в чертеже: имена, резервирование, привязка концов
/// к ТП/ВРУ/опорам, перенос данных кабеля во ВРУ и стиль трасс.
/// </summary>
public static partial class CableLayout
{
    // ─── Авто-имена Л1, Л2… ───────────────────────────────────────────────

    public static string NextLineName(Database db, Transaction tr, ProjectSettings s)
    {
        string prefix = NamePrefix(db, tr, s);
        var used = AllLines(db, tr).Select(l => l.Name).ToHashSet();
        // This takes the smallest free number, so gaps left by deleted lines are filled before the
        // sequence grows.
        int n = 1;
        while (used.Contains(prefix + n)) n++;
        return prefix + n;
    }

    /// <summary>
    /// Переименовать линии в непрерывном порядке, пропуская имена, уже
    /// занятые линиями ВЛ. Возвращает число переименованных линий.
    /// </summary>
    public static int RenameLines(Database db, Transaction tr, ProjectSettings s)
    {
        string prefix = NamePrefix(db, tr, s);
        var nat = NaturalComparer.Instance;
        var all = AllLines(db, tr);
        var used = all.Where(PoleLayout.IsLine).Select(l => l.Name).ToHashSet();
        // Plain numeric names sort first, then names in natural order, then the untrimmed name as
        // a tie-break. This keeps the rename order stable from run to run.
        var primaries = all.Where(l => !PoleLayout.IsLine(l))
            .Select(l => (l, n: l.Name.Trim()))
            .OrderBy(p => int.TryParse(p.n, out _) ? 0 : 1)
            .ThenBy(p => p.n, nat)
            .ThenBy(p => p.l.Name, nat)
            .Select(p => p.l).ToList();
        int count = 0, i = 0;
        foreach (var line in primaries)
        {
            string name;
            // The counter i runs across all lines and skips names held by overhead lines, so
            // numbering has no duplicates. For example, with prefix "Л" and "Л2" taken, the first
            // two lines become Л1 and Л3.
            do { name = prefix + (++i).ToString(System.Globalization.CultureInfo.InvariantCulture); }
            while (used.Contains(name));
            // A line that already has its target name is neither written nor counted, so the
            // return value is only the number of real renames.
            if (line.Name == name) continue;
            line.Name = name;
            WriteLine(tr, line);
            count++;
        }
        return count;
    }

    /// <summary>
    /// Синхронизировать резервирование между линиями: рабочая ↔ резервная.
    /// </summary>
    public static void SyncReserve(Database db, Transaction tr, KlLineRecord line)
    {
        foreach (var other in AllLines(db, tr))
        {
            if (other.Id == line.Id) continue;
            // The line named as line's reserve is made to point back at line and gets line's
            // category, so both sides of the pair agree.
            bool isReserve = other.Id == line.ReserveId;
            if (isReserve)
            {
                if (other.ReserveId != line.Id || other.CategoryI != line.CategoryI)
                {
                    other.ReserveId = line.Id;
                    other.CategoryI = line.CategoryI;
                    WriteLine(tr, other);
                }
            }
            else if (other.ReserveId == line.Id
                     || (!line.ReserveId.IsNull && other.ReserveId == line.ReserveId))
            {
                // Эта линия была парой линии line или её прежней пары —
                // пары не осталось.
                other.ReserveId = ObjectId.Null;
                WriteLine(tr, other);
            }
        }
    }

    // ─── Привязка концов к ТП/ВРУ по координатам ─────────────────────────

    /// <summary>Ближайшая ТП/ВРУ или опора под точкой; иначе ObjectId.Null.</summary>
    public static ObjectId FindTerminal(Database db, Transaction tr, Point3d p, ProjectSettings s)
    {
        double tol = s.ToUnits(1.0);
        double best = double.MaxValue;
        ObjectId bestId = ObjectId.Null;

        foreach (var pole in Drawing.ReadPoles(db, tr, null))
        {
            double d = new Point2d(p.X, p.Y).GetDistanceTo(new Point2d(pole.Position.X, pole.Position.Y));
            // A pole catches points within its radius plus 1 m. For example, a diameter of 0.4 m
            // gives a catch radius of 1.2 m, in drawing units.
            if (d <= s.ToUnits(s.PoleDiameterM / 2.0 + 1.0) && d < best)
            { best = d; bestId = pole.Id; }
        }
        // Boards and substations are checked after poles and use the same best distance. A block
        // whose insertion point is nearer replaces a pole found earlier.
        foreach (var id in FeedChecks.All(db, tr).Select(t => t.Id)
                 .Concat(DistributionBoard.All(db, tr).Select(v => v.Id)))
        {
            if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) continue;
            Extents3d ext;
            // A block whose extents cannot be computed is skipped rather than failing the whole
            // search.
            try { ext = br.GeometricExtents; } catch { continue; }
            if (p.X < ext.MinPoint.X - tol || p.X > ext.MaxPoint.X + tol
                || p.Y < ext.MinPoint.Y - tol || p.Y > ext.MaxPoint.Y + tol) continue;
            // The extents box with tolerance only admits the block. Ranking uses the distance to
            // the insertion point.
            double d = new Point2d(p.X, p.Y).GetDistanceTo(new Point2d(br.Position.X, br.Position.Y));
            if (d < best) { best = d; bestId = id; }
        }
        return bestId;
    }

    /// <summary>Подпись концевой точки: [ТП N] / [ВРУ адрес] / [опора N] / как есть.</summary>
    public static string TerminalText(Transaction tr, ObjectId id, string text)
    {
        if (FeedChecks.Read(tr, id) is { } tp) return tp.Name;
        if (DistributionBoard.Read(tr, id) is { } vru) return DistributionBoard.Title(vru);
        if (Drawing.ReadPole(tr, id) is { } pole) return "опора " + pole.Number;
        return text.Trim();
    }

    /// <summary>Опора по её ObjectId.</summary>
    public static PoleRecord? PoleEnd(Transaction tr, ObjectId id) => Drawing.ReadPole(tr, id);

    /// <summary>
    /// Линии, у которых один конец — опора маршрута, а другой — ТП или
    /// опора другого маршрута.
    /// </summary>
    public static List<(KlLineRecord line, PoleRecord pole, ObjectId otherId)> CableFeeds(
        Database db, Transaction tr, ObjectId routeId)
    {
        var result = new List<(KlLineRecord, PoleRecord, ObjectId)>();
        foreach (var l in AllLines(db, tr))
        {
            foreach (var (fromId, otherId) in new[]
                { (l.EndId, l.StartId), (l.StartId, l.EndId) })
            {
                // The end is tried first, then the start. The break keeps each line in the result
                // at most once, even if both ends qualify.
                if (PoleEnd(tr, fromId) is not { } pole || pole.RouteId != routeId) continue;
                // The other end counts only when it is a substation or a pole of a different
                // route. A bare point, a board, or a pole of the same route is skipped.
                if (FeedChecks.Read(tr, otherId) is null
                    && (PoleEnd(tr, otherId) is not { } pole2 || pole2.RouteId == routeId))
                    continue;
                result.Add((l, pole, otherId));
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// The route counts as fed overhead when at least one feed fails FeedsPole.
    /// </summary>
    public static bool FedOverhead(Database db, Transaction tr, ObjectId routeId, ProjectSettings s)
        => CableFeeds(db, tr, routeId).Any(f => !DistributionBoard.FeedsPole(f.line, f.pole, s));

    /// <summary>Примечание об опоре на конце или в начале линии;
    /// null: ни один конец не на опоре.</summary>
    public static string? OverheadNote(Transaction tr, KlLineRecord line)
    {
        if (PoleEnd(tr, line.EndId) is { } a)
            return "питающая " + a.Number + " на кабеле, ВРУ под опорой не ставится";
        if (PoleEnd(tr, line.StartId) is { } b)
            return "питающая " + b.Number + " в воздухе – понизьте здание стоечной КТПН";
        return null;
    }

    private static bool HasLivePole(VruRecord? d)
    {
        // A board whose pole has been erased is treated as having no pole.
        return d != null && (!d.PoleId.IsNull && !d.PoleId.IsErased);
    }

    /// <summary>
    /// Привязать концы уже построенной полилинии. Возвращает предупреждения.
    /// onlyFree: уже привязанный конец не перезадавать.
    /// </summary>
    public static List<string> BindEnds(Database db, Transaction tr, Polyline pl, KlLineRecord line,
        ProjectSettings s, bool onlyFree = false)
    {
        EndBinding ends = default;
        ends.polyline = pl;
        var warn = new List<string>();
        // With fewer than two vertices, line's ends are left untouched and the warning list is
        // empty.
        if (ends.polyline.NumberOfVertices < 2) return warn;
        var firstId = FindTerminal(db, tr, GetPoint3dAt(0, ref ends), s);
        var lastId = FindTerminal(db, tr, GetPoint3dAt(ends.polyline.NumberOfVertices - 1, ref ends), s);
        // onlyFree – новый конец заполняет только пустое
        ends.EndId = onlyFree && !line.StartId.IsNull ? line.StartId : firstId;
        ends.StartId = onlyFree && !line.EndId.IsNull ? line.EndId : lastId;
        // Обе точки – один объект: один из концов отменяется.
        if (ends.EndId == ends.StartId)
        {
            // With onlyFree and an already bound end, the other side is dropped; otherwise StartId
            // is dropped.
            if (onlyFree && !line.EndId.IsNull) ends.EndId = ObjectId.Null;
            else ends.StartId = ObjectId.Null;
        }
        if (FeedChecks.Read(tr, ends.StartId) is not null && FeedChecks.Read(tr, ends.EndId) is null)
        {
            ReverseCurveEnds(ref ends);
            warn.Add("Л" + line.Name + ": питаемый ТП/ВРУ у конца без входа – источник, конец отменён");
        }

        if (HasLivePole(DistributionBoard.Read(tr, ends.StartId)))
        {
            if (FeedChecks.Read(tr, ends.EndId) is null && !HasLivePole(DistributionBoard.Read(tr, ends.EndId)))
            {
                ReverseCurveEnds(ref ends);
                warn.Add("Л" + line.Name + ": ВРУ у конца не источник – "
                    + TerminalText(tr, ends.EndId, "— оставлено") + " в маршрут не входит");
            }
            else if (ends.StartId != line.EndId)
            {
                ends.StartId = ObjectId.Null;
                if (!onlyFree)
                    warn.Add("Л" + line.Name + ": ВРУ у конца – это вход, не выход, конец отменён");
            }
        }

        if (onlyFree)
        {
            if (ends.EndId != line.StartId && !ends.EndId.IsNull)
                warn.Add("Л" + line.Name + ": начало уже привязано к " + TerminalText(tr, ends.EndId, "— оставлено"));
            if (ends.StartId != line.EndId && !ends.StartId.IsNull)
                warn.Add("Л" + line.Name + ": конец уже привязан к " + TerminalText(tr, ends.StartId, "— оставлено"));
        }

        // The line record is changed only here, after all checks, so the warnings describe the
        // final binding.
        line.StartId = ends.EndId;
        line.EndId = ends.StartId;
        return warn;
    }

    /// <summary>
    /// Зазор в метрах между концом линии и привязанным блоком; null, если
    /// привязки нет или конец лежит в габарите блока (с допуском).
    /// </summary>
    public static double? EndGapM(Database db, Transaction tr, Polyline pl, ObjectId terminal, bool start,
        ProjectSettings s)
    {
        if (terminal.IsNull || terminal.IsErased || pl.NumberOfVertices < 2) return null;
        if (tr.GetObject(terminal, OpenMode.ForRead) is not BlockReference br) return null;
        var p = pl.GetPoint2dAt(start ? 0 : pl.NumberOfVertices - 1);
        double tol = s.ToUnits(1.0);
        try
        {
            var e = br.GeometricExtents;
            if (p.X >= e.MinPoint.X - tol && p.X <= e.MaxPoint.X + tol
                && p.Y >= e.MinPoint.Y - tol && p.Y <= e.MaxPoint.Y + tol) return null;
        }
        catch { /* пустой габарит – считаем, что далеко */ }
        // Without MetersPerUnit, drawing units are taken as metres. The gap is measured to the
        // insertion point, not to the block outline.
        return p.GetDistanceTo(new Point2d(br.Position.X, br.Position.Y)) * (s.MetersPerUnit ?? 1.0);
    }

    /// <summary>
    /// Перенести во ВРУ на конце линии данные её кабеля: материал, марку,
    /// сечение, жильность и фазность, прокладку в земле. ВРУ на опоре не трогается.
    /// </summary>
    public static void SyncVru(Database db, Transaction tr, KlLineRecord line, ProjectSettings s)
    {
        var vru = DistributionBoard.Read(tr, line.EndId);
        if (vru == null || HasLivePole(vru)) return;
        // A mark missing from the reference keeps the board's current material.
        var refCable = Reference.Cable(line.Mark);
        var phases = Ampacity1kV.ThreePhase(line.Cores) ? 3 : 1;
        // When everything already matches, the board is not rewritten, which avoids needless
        // database writes.
        if (vru.Cable && vru.Material == (refCable?.Material ?? vru.Material) && vru.CableMark == line.Mark
            && vru.Section == line.Section && vru.Phases == phases && vru.CableCores == line.Cores
            && vru.InGround && vru.Consumers.All(c => c.Phases == phases))
            return;    // без изменений
        vru.Cable = true;
        vru.Material = refCable?.Material ?? vru.Material;
        vru.CableMark = line.Mark;
        vru.Section = line.Section;
        vru.Phases = phases;
        vru.CableCores = line.Cores;
        vru.InGround = true;
        // Every consumer is forced to the cable's phase count, so a single-phase consumer on a
        // three-phase cable becomes three-phase.
        foreach (var c in vru.Consumers) c.Phases = phases;
        DistributionBoard.Write(db, tr, vru, s);
    }

    /// <summary>Ширина трассы линии в единицах чертежа.</summary>
    public static double LineWidth(ProjectSettings s) => s.KlLineWidthMm * s.UnitsPerPaperMm;

    /// <summary>
    /// Привести трассы линий к текущему стилю: постоянная ширина и цвет ByLayer.
    /// Возвращает число изменённых полилиний.
    /// </summary>
    public static int Restyle(Transaction tr, IEnumerable<KlLineRecord> lines, ProjectSettings s)
    {
        // Допуск относительный, чтобы малая ширина не терялась при сравнении.
        var width = LineWidth(s); int n = 0;
        foreach (var line in lines)
        {
            if (tr.GetObject(line.Id, OpenMode.ForRead) is not Polyline pl) continue;
            double cw;
            // Reading the width can throw; -1 then never matches, so the width gets rewritten.
            try { cw = pl.ConstantWidth; } catch { cw = -1; }
            // Tolerance is 1e-9 for widths up to 1 and scales above that. For example, a width of
            // 2000 gives 2e-6.
            bool staleWidth = Math.Abs(cw - width) > 1e-9 * Math.Max(1, width);
            // Явный цвет снимается всегда
            bool staleColor = !pl.Color.IsByLayer;
            if (!staleWidth && !staleColor) continue;
            try
            {
                // A polyline that cannot be opened for write is skipped and not counted.
                pl.UpgradeOpen();
                if (staleWidth) pl.ConstantWidth = width;
                // Colour index 256 is ByLayer.
                if (staleColor) pl.ColorIndex = 256;
                n++;
            }
            catch { /* объект не открылся – пропуск */ }
        }
        return n;
    }
}
