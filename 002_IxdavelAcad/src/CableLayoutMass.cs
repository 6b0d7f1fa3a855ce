/*
 * Picks a cable and protective device for each line without changing the drawing, writes accepted
 * picks back to the drawing, and keeps trench section number marks in an Xrecord in the named
 * objects dictionary. MassPick evaluates every line inside one transaction and always aborts it,
 * so any trial writes are discarded, while WriteMassPick uses its own transaction and commits. The
 * mark helpers read and write the stored records and bind them to trench polylines, using the
 * scale factor k to convert metres to drawing units.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Spec;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>Подбор кабеля и аппарата для каждой линии без записи в чертёж. Линия и её резерв
    /// сводятся к одному кабелю и аппарату: меньшая получает решение большей и пересчитывается.</summary>
    public static List<MassPickRow> MassPick(Database db, ProjectSettings s, ObjectId tpId, IReadOnlyCollection<ObjectId> lineIds, MassPickOptions o)
    {
        // Rows are keyed by line id and shared with the evaluator, which fills them as each line
        // is evaluated.
        var rows = new Dictionary<ObjectId, MassPickRow>();
        var evaluator = new MassPickEvaluator { TpId = tpId, Database = db, Settings = s, Options = o, rows = rows };
        using var tr = db.TransactionManager.StartTransaction();
        evaluator.Transaction = tr;
        try
        {
            var counter = new LineStepCounter { Evaluator = evaluator };
            // The plan is read once and shared with the step counter, so ordering and comparisons
            // use the drawing state from before any trial writes.
            var plan = counter.plan = Plan(db, tr, s);
            using (BeginSession(db, tr, s))
            {
                // Ids the plan does not know are dropped. Lines are ordered by step count to the
                // transformer point, with natural name order breaking ties.
                var order = counter.order = lineIds.Select(plan.Line).Where(l => l != null).Select(l => l!)
                    .OrderBy(counter.CountStepsToTp).ThenBy(l => l.Name, NaturalComparer.Instance).ToList();
                foreach (var l in order) rows[l.Id] = evaluator.EvaluateWithLockFix(l);
                // Lines followed by another line are evaluated a second time in reverse order,
                // after the first pass has filled rows for the lines after them.
                foreach (var l in order.Where(counter.IsFollowedByLine).Reverse().ToList()) rows[l.Id] = evaluator.EvaluateWithLockFix(l);
                ApplyMassPickPlan(db, tr, s, plan, tpId, order, rows, o);

                foreach (var l in order.Where(evaluator.HasEarlierReserve))
                {
                    var a = rows[l.Id]; var b = rows[l.ReserveId];
                    a.PairName = b.Name; b.PairName = a.Name;
                    // A pair is left as picked when either line fails or has a locked section or
                    // feeder.
                    if (!a.Passes || !b.Passes || a.SectionLocked || b.SectionLocked || a.FeederLocked || b.FeederLocked) continue;
                    // When both lines already share a cable and feeder, each row only records its
                    // partner.
                    if (a.Mark == b.Mark && a.Cores == b.Cores && a.Section == b.Section
                        && a.Parallel == b.Parallel && SameFeeder(a.Feeder, b.Feeder))
                    {
                        a.Why.Add(StringTable.CWW() + b.Name + StringTable.CWw());
                        b.Why.Add(StringTable.CWW() + a.Name + StringTable.CWw());
                        continue;
                    }

                    // меньшая линия получает кабель и аппарат большей и пересчитывается с ними
                    var big = a.Section * a.Parallel > b.Section * b.Parallel
                              || (a.Section * a.Parallel == b.Section * b.Parallel && (a.Feeder.NominalA ?? 0) >= (b.Feeder.NominalA ?? 0)) ? a : b;
                    var small = ReferenceEquals(big, a) ? b : a;
                    var li = ReadLine(tr, small.LineId);
                    var bi = ReadLine(tr, small.LineId);
                    li.Mark = big.Mark; li.Cores = big.Cores; li.Section = big.Section; li.Parallel = big.Parallel;
                    // The feeder is cloned so the shared row object is not changed, but the
                    // smaller line keeps its own feeder name and UnzA.
                    li.Feeder = big.Feeder.Clone();
                    li.Feeder.Name = bi.Feeder.Name; li.Feeder.UnzA = bi.Feeder.UnzA;
                    // The write is only needed so EvaluateLineChecks sees the new cable. The
                    // finally block aborts it along with the rest of the transaction.
                    WriteLine(tr, li);
                    var pair = EvaluateLineChecks(db, tr, s, small.LineId);
                    small.Section = big.Section; small.Parallel = big.Parallel; small.Mark = big.Mark; small.Cores = big.Cores;
                    small.Feeder = li.Feeder;
                    // The line passes only if there are no failed checks and no open items of its
                    // own.
                    small.Passes = pair.Fails.Count == 0 && pair.OwnOpen.Count == 0;
                    small.CurrentA = pair.CurrentA; small.DeltaU = pair.DeltaU; small.Ik1 = pair.Ik1; small.Need = pair.Need;
                    small.Proposed = li.CableText(Reference) + StringTable.aAL() + FeederText(li.Feeder);
                    var sm2 = plan.Line(small.LineId);
                    // Parallel is compared with at least 1, so a stored 0 counts the same as a
                    // single cable.
                    small.Changes = small.Mark != sm2.Mark || small.Cores != sm2.Cores || small.Section != sm2.Section
                                   || small.Parallel != Math.Max(1, sm2.Parallel) || !SameFeeder(small.Feeder, sm2.Feeder);
                    if (!small.Passes) small.Reason = StringTable.CWX() + TrimDisplayName(pair.Fails.Count > 0 ? pair.Fails[0] : StringTable.CWx() + pair.OwnOpen[0], small.Name);
                    var why = StringTable.BeZ() + a.Name + StringTable.Text775() + b.Name + StringTable.CWY() + small.Proposed;
                    a.Why.Add(why); b.Why.Add(why);
                }
                // Display text and Changes are rebuilt for every row here, so a row counts as
                // changed only if it passes and has a feeder.
                foreach (var r in rows.Values)
                {
                    var c = plan.Line(r.LineId);
                    r.To = TerminalText(tr, c.EndId, c.EndText);
                    r.Now = c.CableText(Reference) + StringTable.aAL() + (FeederText(c.Feeder) is { Length: > 0 } f ? f : StringTable.vE());
                    r.Changes = r.Passes && r.Feeder != null && (r.Mark != c.Mark || r.Cores != c.Cores || r.Section != c.Section
                                                                 || r.Parallel != Math.Max(1, c.Parallel) || !SameFeeder(r.Feeder, c.Feeder));
                    // A failing row that is not skipped and has no reason yet gets a generic
                    // reason.
                    if (!r.Passes && !r.Skipped && r.Reason.Length == 0) r.Reason = StringTable.CWy();
                }
            }
        }
        finally { tr.Abort(); }

        // Only requested ids that produced a row are returned, sorted by pole and then by natural
        // name.
        return lineIds.Where(rows.ContainsKey).Select(id => rows[id]).OrderBy(r => r.Pole).ThenBy(r => r.Name, NaturalComparer.Instance).ToList();
    }

    /// <summary>Пишет в чертёж принятые строки одной транзакцией. Линии из <paramref name="scope"/>
    /// освобождаются от ручных меток, если это разрешают опции.</summary>
    public static (HashSet<string> Fixed, List<string> Log) WriteMassPick(Database db, IEnumerable<MassPickRow> rows, MassPickOptions o, IEnumerable<ObjectId>? scope = null)
    {
        var log = new List<string>();
        var fixedNames = new HashSet<string>();
        using var tr = db.TransactionManager.StartTransaction();

        var freed = new List<string>();
        // Lines in scope get their manual section or feeder flags cleared only where the options
        // allow it for that handle. Lines with nothing to clear are not rewritten.
        foreach (var id in scope ?? Enumerable.Empty<ObjectId>())
        {
            if (ReadLine(tr, id) is not { } li) continue;
            var key = HandleOf(id);
            var (okF, okP) = (li.FeederManual && o.FeederFree(key), li.SectionManual && o.CableFree(key));
            if (!okF && !okP) continue;
            if (okP) li.SectionManual = false;
            if (okF) li.FeederManual = false;
            WriteLine(tr, li);
            freed.Add(li.Name + (okF && okP ? StringTable.CwA() : okP ? StringTable.CWz() : StringTable.CWZ()));
        }
        if (freed.Count > 0) log.Add(StringTable.Cwa() + freed.Count + StringTable.vd() + string.Join(StringTable.GetString223(), freed) + StringTable.GetString203());

        // Only rows marked as changed are written. Their manual flags are cleared when the options
        // allow, so later runs may change them again.
        foreach (var r in rows.Where(r => r.Changes))
        {
            var l = ReadLine(tr, r.LineId);
            if (o.CableFree(HandleOf(l.Id))) l.SectionManual = false;
            if (o.FeederFree(HandleOf(l.Id))) l.FeederManual = false;
            var f = r.Feeder!.Clone();
            // The drawing keeps its own feeder name and UnzA, and only the picked device data
            // replaces the stored feeder.
            f.Name = l.Feeder.Name; f.UnzA = l.Feeder.UnzA;
            l.Mark = r.Mark; l.Cores = r.Cores; l.Section = r.Section;
            l.Parallel = Math.Max(1, r.Parallel); l.Feeder = f;
            WriteLine(tr, l);
            // The set holds handles, not line names.
            fixedNames.Add(HandleOf(l.Id));
            log.Add(l.Name + StringTable.mV() + l.CableText(Reference) + StringTable.GetString223() + FeederText(f));
        }

        // All freed flags and cable writes are committed together.
        tr.Commit();
        return (fixedNames, log);
    }

    internal static List<ExistingTkMark> ReadPinRecords(Database db, Transaction tr)
    {
        var rt = new List<ExistingTkMark>();
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (!nod.Contains(StringTable.CwB())) return rt;
        if (tr.GetObject(nod.GetAt(StringTable.CwB()), OpenMode.ForRead) is not Xrecord xr) return rt;
        using var data = xr.Data; if (data == null) return rt;
        foreach (var tv in data)
        {
            if (tv.Value is not string s) continue;
            var f = s.Split('|');
            // NumberStyles.None rejects signs, so a record is kept only if it has five fields, a
            // positive number, a non-empty trench id, a non-negative slot and numeric coordinates.
            if (f.Length == 5 && int.TryParse(f[0], NumberStyles.None, Inv, out int number) && number > 0 && f[1].Length > 0
                && int.TryParse(f[2], NumberStyles.None, Inv, out int slot)
                && double.TryParse(f[3], NumberStyles.Float, Inv, out double x)
                && double.TryParse(f[4], NumberStyles.Float, Inv, out double y))
                rt.Add(new ExistingTkMark { Number = number, TrenchId = f[1], Slot = slot, X = x, Y = y });
        }
        return rt;
    }

    /// <summary>
    /// The trench section marks stored in the drawing (the record <see cref="WritePinRecords"/>
    /// writes): number, trench, slot and position each; entries that do not parse are skipped.
    /// </summary>
    internal static List<ExistingTkMark> ReadTkMarks(Database db, Transaction tr)
    {
        var list = new List<ExistingTkMark>();
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (!nod.Contains(StringTable.CwB())
            || tr.GetObject(nod.GetAt(StringTable.CwB()), OpenMode.ForRead) is not Xrecord xr || xr.Data == null)
            return list;
        // Unlike ReadPinRecords, the separator comes from the string table, and signed number and
        // slot values are accepted without checking that the number is positive.
        foreach (TypedValue v in xr.Data)
        {
            if (v.Value is not string text) continue;
            var p = text.Split(StringTable.GetString150());
            if (p.Length == 5
                && int.TryParse(p[0], NumberStyles.Integer, Inv, out var number)
                && int.TryParse(p[2], NumberStyles.Integer, Inv, out var slot)
                && double.TryParse(p[3], NumberStyles.Float, Inv, out var x)
                && double.TryParse(p[4], NumberStyles.Float, Inv, out var y))
                list.Add(new ExistingTkMark { Number = number, TrenchId = p[1], Slot = slot, X = x, Y = y });
        }
        return list;
    }

    internal static void WritePinRecords(Database db, Transaction tr, IEnumerable<ExistingTkMark> all)
    {
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        // Records are stored sorted by number.
        var list = all.OrderBy(p => p.Number).ToList();
        // An empty set removes the Xrecord entirely instead of storing empty data.
        if (list.Count == 0)
        {
            if (nod.Contains(StringTable.CwB()))
            {
                var o = tr.GetObject(nod.GetAt(StringTable.CwB()), OpenMode.ForWrite);
                // The dictionary was opened for read, so it must be upgraded before the entry is
                // removed.
                nod.UpgradeOpen(); nod.Remove(StringTable.CwB()); o.Erase();
            }
            return;
        }
        var rb = new ResultBuffer();
        foreach (var p in list)
            rb.Add(new TypedValue((int)DxfCode.Text,
                string.Join(StringTable.GetString150(), p.Number.ToString(Inv), p.TrenchId, p.Slot.ToString(Inv), p.X.ToString(StringTable.Qm(), Inv), p.Y.ToString(StringTable.Qm(), Inv))));
        // An existing record has its data replaced. Otherwise a new Xrecord is added to the
        // dictionary and registered with the transaction.
        if (nod.Contains(StringTable.CwB()))
            ((Xrecord)tr.GetObject(nod.GetAt(StringTable.CwB()), OpenMode.ForWrite)).Data = rb;
        else { nod.UpgradeOpen(); var xr = new Xrecord { Data = rb }; nod.SetAt(StringTable.CwB(), xr); tr.AddNewlyCreatedDBObject(xr, true); }
    }

    /// <summary>Полилиния трассы по идентификатору — трасса или линия, если она не стёрта и не нулевой длины.</summary>
    internal static Polyline? FindTrenchPolyline(Transaction tr, KlPlan plan, string trenchId)
    {
        // The id prefix decides whether the id is looked up among lines or among trenches. An
        // unknown id gives a null ObjectId.
        var id = (!trenchId.StartsWith(StringTable.Cfi(), StringComparison.Ordinal)
            ? (plan.Trenches.FirstOrDefault(t => t.TrenchId == trenchId)?.Id)
            : plan.Lines.FirstOrDefault(l => l.TrenchId == trenchId)?.Id) ?? ObjectId.Null;
        return !id.IsNull && !id.IsErased && tr.GetObject(id, OpenMode.ForRead) is Polyline p && p.Length > 0 ? p : null;
    }

    /// <summary>Привязывает сохранённые номера к трассам. Номер, чьей трассы среди секций нет, переходит к ближайшей
    /// трассе в пределах полуметра; если там нет секции с его местом, место сбрасывается.</summary>
    static List<TkPin> BuildTkPins(Transaction tr, KlPlan plan, IReadOnlyList<TkSection> all, double k, List<ExistingTkMark> nums)
    {
        var rt = new List<TkPin>();
        if (nums.Count == 0) return rt;
        var ids = all.Select(x => x.TrenchId).Distinct().ToList();
        foreach (var n in nums)
        {
            var tid = n.TrenchId; var slot = n.Slot;
            if (!ids.Contains(tid))
            {
                // The search radius is half a metre in drawing units, so with k = 0.001 it is 500
                // units. Only trenches that have sections are searched.
                double best = 0.5 / k;
                foreach (var id in ids)
                {
                    if (FindTrenchPolyline(tr, plan, id) is not { } p) continue;
                    var pt = new Point3d(n.X, n.Y, p.Elevation);
                    var d = p.GetClosestPointTo(pt, false).DistanceTo(pt);
                    // The closest trench within the radius wins. If none is close enough, tid
                    // keeps the stored trench.
                    if (d < best) { best = d; tid = id; }
                }
                // If the chosen trench has no section at the stored slot, the slot falls back to
                // 0. This also happens when the stored trench was kept.
                if (!all.Any(s => s.TrenchId == tid && s.Slot == slot)) slot = 0;
            }
            // The station is the distance along the polyline converted to metres. It is 0 when the
            // trench polyline cannot be found.
            var tp = FindTrenchPolyline(tr, plan, tid);
            rt.Add(new TkPin
            {
                Number = n.Number, TrenchId = tid, Slot = slot,
                StationM = tp != null ? DistAt(tp, new Point2d(n.X, n.Y)) * k : 0
            });
        }
        return rt;
    }

    /// <summary>Точка секции на трассе — по середине её участка.</summary>
    internal static Point3d? SectionPoint(Transaction tr, KlPlan plan, TkSection s, double k)
    {
        if (FindTrenchPolyline(tr, plan, s.TrenchId) is not { } p) return null;
        // The midpoint is clamped to the polyline length. For example, FromM 10, ToM 30 and k =
        // 0.001 give a point 20000 units along.
        return p.GetPointAtDist(Math.Max(0, Math.Min(p.Length, (s.FromM + s.ToM) / 2 / k)));
    }

    /// <summary>
    /// Sections on the same trench, ordered by slot and then by start.
    /// </summary>
    internal static List<TkSection> OrderedSectionsFor(KlPlan plan, TkSection x) =>
        plan.Sections.Where(s => s.TrenchId == x.TrenchId)
            .OrderBy(s => s.Slot).ThenBy(s => s.FromM).ToList();

    /// <summary>
    /// Both bounds are inclusive, so a station exactly on a boundary returns both adjoining
    /// sections.
    /// </summary>
    internal static List<TkSection> SectionsAtStation(KlPlan plan, string trenchId, double st) =>
        plan.Sections.Where(s => s.TrenchId == trenchId && s.FromM <= st && st <= s.ToM)
            .OrderBy(s => s.Number).ThenBy(s => s.Slot).ToList();
}
