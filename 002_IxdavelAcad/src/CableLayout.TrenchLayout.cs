/*
 * Lays out each trench's cables in parallel sub-trenches, sets the number of tiers and the axis
 * offset of each resulting segment, and stores a section summary in the drawing. LayoutTrenches
 * builds a LayoutInput from the trench's cables, the cable seams and the groups of lines that run
 * together, then passes it to TrenchLayout.Assign. It stores the result and its input in d.Layouts
 * and d.LayoutInputs. When the layout needs more than one slot, it replaces the trench's input
 * with one TrenchInput per slot. AssignSegmentOffsets works only on trenches with such stored
 * layouts, using the Slot of each segment. SaveSectionSummary writes the joined section exports to
 * an Xrecord and reports model-space tables only when an earlier, different summary was already
 * stored.
 */
namespace Ixdavel.Acad;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;
using global::App.Text;

public static partial class CableLayout
{
    /// <summary>
    /// Розкладка кабелів кожної траншеї по паралельних підтраншеях; траншея,
    /// що не вміщує склад, ділиться на підтраншеї зі своїми кабелями.
    /// </summary>
    private static void LayoutTrenches(KlPlan d, ProjectSettings s)
    {
        var norms = Reference.Norms;
        // A MaxCablesInTrench norm of zero or less falls back to 6 cables per trench.
        var rules = new LayoutRules
        {
            MaxCables = norms.MaxCablesInTrench > 0 ? norms.MaxCablesInTrench : 6,
            Cat2Apart = s.PairsCat2Apart
        };
        foreach (var t in d.Trenches)
        {
            var tid = HandleOf(t.Id);
            var inp = d.Inputs.FirstOrDefault(i => i.TrenchId == tid);
            // Trenches with no input or no cables get no entry in d.Layouts, so
            // AssignSegmentOffsets never touches them.
            if (inp == null || inp.Cables.Count == 0) continue;
            var layIn = new LayoutInput { OneTrench = t.OneTrench };
            // Gives one LayoutLine per line. The cable count comes from the line's first record
            // and is at least 1. The length adds PipesCount × LenMm over all records and turns it
            // into metres: records of 2×500 and 1×1000 give 2.0 m.
            foreach (var g in inp.Cables.GroupBy(c => c.LineId))
            {
                var first = g.First();
                // The line must match both the handle and the name (ordinal, with a null name
                // treated as empty). With no match, CategoryI stays false.
                var ln = d.Lines.FirstOrDefault(l => HandleOf(l.Id) == g.Key
                    && string.Equals(l.Name ?? "", first.LineName, StringComparison.Ordinal));
                var partnerRec = ln != null && !ln.ReserveId.IsNull ? d.Line(ln.ReserveId) : null;
                layIn.Lines.Add(new LayoutLine
                {
                    Id = g.Key,
                    Name = first.LineName,
                    Cables = Math.Max(1, first.Count),
                    PartnerId = first.ReserveOfLineId,
                    CategoryI = ln != null && partnerRec != null && PairCatI(ln, partnerRec),
                    LengthM = g.Sum(c => c.PipesCount * c.LenMm) / 1000d
                });
            }
            foreach (var p in t.Pins) layIn.Pins[HandleOf(p.Key)] = p.Value;
            // Шви = кінці кабельних ділянок, злиті в межах OverhangM.
            var cuts = new List<double>();
            // The SortedSet drops duplicate end stations and keeps them in ascending order, which
            // the merge loop below relies on.
            var ends = new SortedSet<double>(inp.Cables.SelectMany(c => new[] { c.FromM, c.ToM }));
            foreach (var e in ends)
            {
                // An end closer than OverhangM to the last kept cut is dropped. With OverhangM =
                // 1, the ends 0, 0.4, 5 and 5.3 keep only 0 and 5.
                if (cuts.Count > 0 && e - cuts[cuts.Count - 1] < OverhangM)
                    continue;                           // злите з оглядом
                cuts.Add(e);
            }
            // Moves the last cut out to the farthest end, so in the example above it becomes 5.3
            // and the tail is still covered.
            if (cuts.Count > 0 && ends.Max > cuts[cuts.Count - 1])
                cuts[cuts.Count - 1] = ends.Max;        // хвіст — до кінця
            for (var i = 0; i + 1 < cuts.Count; i++)
            {
                // Intervals shorter than 0.05 m are too small to form a group.
                if (cuts[i + 1] - cuts[i] < 0.05) continue;
                // The lines whose cables cover an interval's midpoint form one group. A set equal
                // to one already stored is not added again.
                var mid = (cuts[i] + cuts[i + 1]) / 2;
                var grp = new HashSet<string>(
                    inp.Cables.Where(c => c.FromM <= mid && mid <= c.ToM).Select(c => c.LineId),
                    StringComparer.Ordinal);
                if (grp.Count > 0 && !layIn.Groups.Any(g => g.SetEquals(grp)))
                    layIn.Groups.Add(grp);
            }
            var res = TrenchLayout.Assign(layIn, rules);
            d.Layouts[tid] = res;
            d.LayoutInputs[tid] = layIn;
            foreach (var w in res.Warnings)
                d.Warnings.Add(StringTable.TY() + TrenchMemberText(d, t) + StringTable.mV() + w);
            // When a single slot is enough, the original input stays in d.Inputs as it is.
            if (res.Count <= 1) continue;            // все вмістилось — дублікатів нема
            if (inp.TypeName.Length > 0 || inp.Custom)
                d.Warnings.Add(StringTable.TY() + TrenchMemberText(d, t) + StringTable.CRm() + res.Count + StringTable.CRN()
                    + (!inp.Custom ? StringTable.bmU() + inp.TypeName
                        : $"{StringTable.CRn()}{inp.CustomWidthMm}{StringTable.GetString343()}{inp.CustomDepthMm}{StringTable.tM()}")
                    + StringTable.CRO());
            // Є дублікати: траншею ДІЛИМО, щоб 2 підтраншеї не показували ті самі
            // кабелі. Стару замінюємо підтраншеями (кожна — своя).
            d.Inputs.Remove(inp);
            var subs = new List<TrenchInput>();
            for (var k = 0; k < res.Count; k++)
            {
                // Each sub-trench copies the parent's settings. SkipEmpty is set on every slot
                // except slot 0.
                var sub = new TrenchInput
                {
                    TrenchId = tid, Name = inp.Name, LengthM = inp.LengthM,
                    Slot = k, Slots = res.Count, CableDepthMm = inp.CableDepthMm,
                    Protection = inp.Protection, Slab = inp.Slab,
                    ClearMm = inp.ClearMm, SlopeM = inp.SlopeM,
                    TapeEverywhere = inp.TapeEverywhere, TapeWidthMm = inp.TapeWidthMm,
                    SkipEmpty = k > 0
                };
                // Cables are filtered by the slot of their line, so all records of one line go to
                // the same sub-trench.
                sub.Cables.AddRange(inp.Cables.Where(c => res.Slot[c.LineId] == k));
                sub.NoTapeZones.AddRange(inp.NoTapeZones);
                sub.NoDigZones.AddRange(inp.NoDigZones);
                sub.DeepZones.AddRange(inp.DeepZones);
                sub.CrossingZones.AddRange(inp.CrossingZones);
                // Every sub-trench receives the same list of cuts.
                sub.ExtraCuts.AddRange(cuts);
                subs.Add(sub);
            }
            // Резервні зони — на підтраншею з найбільшою кількістю кабелів
            // (спершу в трубах) посередині зони.
            foreach (var z in inp.ReserveZones)
            {
                var mid = (z.Item1 + z.Item2) / 2;
                // Picks the slot with the most in-pipe cables at the zone's midpoint, then the
                // most cables overall, then the lowest index. With counts (1,3) in slot 0 and
                // (1,4) in slot 1, slot 1 wins.
                var reserveSlot = Enumerable.Range(0, res.Count)
                    .OrderByDescending(i => subs[i].Cables.Count(c => c.InPipe && c.FromM <= mid && mid <= c.ToM))
                    .ThenByDescending(i => subs[i].Cables.Count(c => c.FromM <= mid && mid <= c.ToM))
                    .ThenBy(i => i)
                    .First();
                subs[reserveSlot].ReserveZones.Add(z);
            }
            d.Inputs.AddRange(subs);
        }
    }

    /// <summary>
    /// Прибирає зайві порожні сегменти розкладених траншей і задає кожному
    /// сегменту кількість ярусів та зсув осі.
    /// </summary>
    private static void AssignSegmentOffsets(KlPlan d)
    {
        var norms = Reference.Norms;
        // Only trenches split into more than one slot get offsets here.
        foreach (var res in d.Layouts.Where(kv => kv.Value.Count > 1))
        {
            var segs = d.Segments.Where(x => x.TrenchId == res.Key).ToList();
            // Iterates over a copy so segments can be removed. An empty segment is removed only
            // when another segment of the same trench has a cable over its midpoint.
            foreach (var seg in segs.Where(u => u.Cables.Count == 0).ToList())
            {
                var mid = (seg.FromM + seg.ToM) / 2;
                if (segs.Any(o => o.Cables.Any(c => c.FromM <= mid && mid <= c.ToM)))
                {
                    d.Segments.Remove(seg);   // резервний ярус без кабелів
                    segs.Remove(seg);
                }
            }
            foreach (var seg in segs)
            {
                var mid = (seg.FromM + seg.ToM) / 2;
                // Lists the slots present at this segment's midpoint, one segment per slot,
                // ordered by slot. The segment itself is in the list, so its slot is always found.
                var slots = segs.Where(x => x.FromM <= mid && mid <= x.ToM)
                    .GroupBy(x => x.Slot).Select(g => g.First()).OrderBy(x => x.Slot).ToList();
                // A segment with no parallel neighbour gets one tier and stays centred.
                if (slots.Count <= 1) { seg.Slots = 1; seg.AxisOffsetMm = 0; continue; }
                var gaps = new List<double>();
                for (var i = 0; i + 1 < slots.Count; i++)
                {
                    var a = slots[i];
                    var b = slots[i + 1];
                    // The reserve spacing applies only when a cable in slot a reserves a line in
                    // slot b. The check runs in that one direction.
                    var ex = a.Cables.Any(c => b.Cables.Any(o => o.LineId == c.ReserveOfLineId));
                    // AxisM returns metres, and the result is scaled to millimetres for the
                    // offsets.
                    gaps.Add(PairSpacing.AxisM(
                        ex ? norms.ReserveBetweenTrenchesM : 0,
                        norms.BetweenParallelTrenchesM, a.TopWidthMm, b.TopWidthMm,
                        Array.Empty<(double, double)>()) * 1000);
                }
                var off = TrenchLayout.Offsets(gaps);
                var cur = slots.FindIndex(x => x.Slot == seg.Slot);
                seg.Slots = slots.Count;
                seg.AxisOffsetMm = cur >= 0 ? off[cur] : 0;
            }
        }
    }

    /// <summary>
    /// Зберігає підсумок ділянок у словнику креслення. Якщо підсумок змінився
    /// і в просторі моделі є таблиці — повертає повідомлення з їх кількістю, інакше null.
    /// </summary>
    internal static string? SaveSectionSummary(Database d, Transaction tr, KlPlan k)
    {
        var tove = string.Join(StringTable.eu(), k.Sections.Select(s => s.Export()));
        var pointers = (DBDictionary)tr.GetObject(d.NamedObjectsDictionaryId, OpenMode.ForRead);
        // The previous summary is null when there is no entry, the entry is not an Xrecord, or it
        // holds no data.
        var have = pointers.Contains(StringTable.CRo())
                    && tr.GetObject(pointers.GetAt(StringTable.CRo()), OpenMode.ForRead)
                        is Xrecord xr0 && xr0.Data != null
            ? xr0.Data.Cast<TypedValue>().Select(v => v.Value as string).FirstOrDefault()
            : null;
        // An unchanged summary causes no write and no message.
        if (have == tove) return null;
        // The dictionary must be open for write before SetAt can add the Xrecord.
        pointers.UpgradeOpen();
        var xr = pointers.Contains(StringTable.CRo())
            ? (Xrecord)tr.GetObject(pointers.GetAt(StringTable.CRo()), OpenMode.ForWrite)
            : new Xrecord();
        if (!pointers.Contains(StringTable.CRo()))
        {
            pointers.SetAt(StringTable.CRo(), xr);
            // The new Xrecord has to be registered with the transaction to be saved with the
            // database.
            tr.AddNewlyCreatedDBObject(xr, true);
        }
        xr.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, tove));
        // On the first save there is nothing to compare, so no message is returned.
        if (have == null) return null;          // попереднього підсумку не було
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(d), OpenMode.ForRead);
        // Counts the Table entities in model space. This count is the number put in the returned
        // message.
        var tables = ms.Cast<ObjectId>()
            .Count(id => tr.GetObject(id, OpenMode.ForRead) is Table);
        if (tables != 0)
            return $"{StringTable.CRP()}{tables}{StringTable.CRp()}";
        return null;
    }
}
