using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Kl
{
    /// <summary>
    /// Cuts a trench into segments where its set of cables or its zones change, chooses the trench
    /// type of each segment from the norms, and works out its volumes and protection; groups the
    /// segments into numbered trench sections (ТК).
    /// </summary>
    public static class TrenchPlanner
    {
        const double Eps = 1e-6;

        /// <summary>
        /// Segments of one trench, in station order. A cut is made at every cable's start and end and
        /// at every zone bound; stretches without digging are left out, and so are empty stretches
        /// when the trench skips them.
        /// </summary>
        public static List<TrenchSegment> Segments(TrenchInput t, KlNorms n)
        {
            var cuts = new List<double> { 0, t.LengthM };
            foreach (var c in t.Cables) { cuts.Add(c.FromM); cuts.Add(c.ToM); }
            foreach (var z in t.NoTapeZones) { cuts.Add(z.From); cuts.Add(z.To); }
            foreach (var z in t.NoDigZones) { cuts.Add(z.From); cuts.Add(z.To); }
            foreach (var z in t.ReserveZones) { cuts.Add(z.From); cuts.Add(z.To); }
            foreach (var z in t.DeepZones) { cuts.Add(z.From); cuts.Add(z.To); }
            foreach (var z in t.CrossingZones) { cuts.Add(z.From); cuts.Add(z.To); }
            cuts.AddRange(t.ExtraCuts);
            var stations = cuts.Select(x => Math.Max(0, Math.Min(t.LengthM, x))).OrderBy(x => x).ToList();
            var points = new List<double>();
            foreach (var x in stations)
                if (points.Count == 0 || x - points[points.Count - 1] > Eps) points.Add(x);

            var result = new List<TrenchSegment>();
            for (int i = 0; i + 1 < points.Count; i++)
            {
                double a = points[i], b = points[i + 1], m = (a + b) / 2;
                if (t.NoDigZones.Any(z => z.From <= m && m <= z.To)) continue;
                var cables = t.Cables.Where(c => c.FromM <= m && m <= c.ToM).ToList();
                if (cables.Count == 0 && t.SkipEmpty) continue;
                var seg = new TrenchSegment
                {
                    Own = t.Own,
                    Slot = t.Slot,
                    Slots = t.Slots,
                    TrenchId = t.TrenchId,
                    TrenchName = t.Name,
                    FromM = a,
                    ToM = b,
                };
                seg.Cables.AddRange(cables);
                var crossing = t.CrossingZones.Where(z => z.From <= m && m <= z.To).ToList();
                seg.AtCrossing = crossing.Count > 0;
                seg.CrossingNote = string.Join(", ", crossing.Select(z => z.Pipe).Where(x => x.Length > 0).Distinct());
                foreach (var z in t.ReserveZones.Where(z => z.From <= m && m <= z.To))
                {
                    seg.ReservePipes += z.Count;
                    seg.ReservePipeOuterMm = Math.Max(seg.ReservePipeOuterMm, z.ReserveMm);
                }
                Shape(seg, t, n, m);
                Protect(seg, t, n, m);
                result.Add(seg);
            }
            return result;
        }

        /// <summary>Largest diameter the segment must take: cables, their pipes and reserve pipes.</summary>
        static double? MaxDiameter(TrenchSegment seg)
        {
            var all = seg.Cables.Select(c => c.InPipe && c.PipeOuterMm > 0 ? c.PipeOuterMm : c.DiameterMm ?? 0)
                .Concat(seg.ReservePipes > 0 ? new[] { seg.ReservePipeOuterMm } : Array.Empty<double>())
                .Where(x => x > 0).ToList();
            return all.Count > 0 ? all.Max() : null;
        }

        /// <summary>
        /// Type, width, depth, slope and earth volumes of one segment. A custom shape wins; then a
        /// type named on the trench; then the narrowest row of the selection table that takes the
        /// number of cables of the largest diameter. Beyond the table the trench is widened: every
        /// cable with its clearance, plus the wall gaps, rounded up to the step.
        /// </summary>
        static void Shape(TrenchSegment seg, TrenchInput t, KlNorms n, double m)
        {
            int count = seg.CableCount + seg.ReservePipes;
            seg.MaxDiameterMm = MaxDiameter(seg);
            var deep = t.DeepZones.Where(z => z.From <= m && m <= z.To).OrderByDescending(z => z.DepthMm).FirstOrDefault();
            int cableDepthMm = Math.Max(t.CableDepthMm, deep.DepthMm);
            if (deep.DepthMm > t.CableDepthMm) seg.DeepWhy = deep.Why ?? "";

            TrenchType type = null;
            if (t.Custom)
            {
                seg.Custom = true;
                seg.WidthMm = t.CustomWidthMm;
                seg.TrenchDepthMm = t.CustomDepthMm;
                seg.TypeSource = "размеры траншеи заданы";
            }
            else if (t.TypeName.Length > 0 && n.TrenchTypes.FirstOrDefault(x => x.Name == t.TypeName) is TrenchType named)
            {
                type = named;
                seg.TypeSource = "тип траншеи задан";
            }
            else
            {
                int column = ColumnOf(n, seg.MaxDiameterMm);
                var row = n.Selection
                    .Where(r => column >= 0 && column < r.Cables.Length && r.Cables[column] is int max && max >= count)
                    .OrderBy(r => r.WidthMm).FirstOrDefault();
                var fit = row?.Types.Select(x => n.TrenchTypes.FirstOrDefault(y => y.Name == x)).FirstOrDefault(x => x != null);
                if (fit != null)
                {
                    type = fit;
                    seg.TypeSource = n.SelectionSource;
                }
                else if (count > 0)
                {
                    // Beyond the table: the widest tabulated type gives the depth and the base of
                    // the volumes, the width is worked out.
                    seg.BaseType = n.TrenchTypes.OrderByDescending(x => x.WidthMm).FirstOrDefault();
                    double row0 = seg.Cables.Sum(c => Math.Max(1, c.Count) * (c.InPipe && c.PipeOuterMm > 0 ? c.PipeOuterMm : c.DiameterMm ?? 0))
                        + seg.ReservePipes * seg.ReservePipeOuterMm + Math.Max(0, count - 1) * t.ClearMm + 2 * n.BeyondWallGapMm;
                    int width = (int)Math.Ceiling(row0);
                    if (n.BeyondStepMm > 0) width = (int)(Math.Ceiling(row0 / n.BeyondStepMm) * n.BeyondStepMm);
                    seg.WidthMm = Math.Max(width, Math.Max(n.BeyondMinWidthMm, seg.BaseType?.WidthMm ?? 0));
                    seg.TrenchDepthMm = seg.BaseType?.DepthMm ?? 0;
                    seg.TypeSource = n.BeyondSource;
                    if (n.MaxCablesInTrench > 0 && seg.CableCount > n.MaxCablesInTrench)
                        seg.OverfullOver = seg.CableCount - n.MaxCablesInTrench;
                }
            }
            if (type != null)
            {
                seg.Type = type;
                seg.SectionType = type;
                seg.WidthMm = type.WidthMm;
                seg.TrenchDepthMm = type.DepthMm;
            }
            var basis = type ?? seg.BaseType;
            // A deeper laying deepens the trench by the same amount.
            int standard = basis?.CableDepthMm > 0 ? basis.CableDepthMm : t.CableDepthMm;
            if (cableDepthMm > standard && seg.TrenchDepthMm > 0) seg.TrenchDepthMm += cableDepthMm - standard;
            seg.DepthM = cableDepthMm / 1000.0;
            seg.MinDepthMm = cableDepthMm;

            double depthM = seg.TrenchDepthMm / 1000.0;
            string why = "";
            double? slope = t.SlopeM ?? n.Slopes.Default(depthM, out why);
            seg.SlopeM = slope ?? 0;
            seg.SlopeSource = t.SlopeM.HasValue ? "откос задан" : why ?? "";

            double len = seg.LengthM;
            if (basis != null && !seg.Custom && seg.WidthMm == basis.WidthMm && seg.TrenchDepthMm == basis.DepthMm && seg.SlopeM <= 0)
            {
                // Tabulated volumes per 100 m of trench.
                seg.DigM3 = basis.DigM3Per100m * len / 100.0;
                seg.BackfillM3 = basis.BackfillM3Per100m * len / 100.0;
                seg.SandM3 = basis.SandM3Per100m * len / 100.0;
            }
            else if (seg.WidthMm > 0 && seg.TrenchDepthMm > 0)
            {
                // Prism with sloping walls: bottom width plus one run per metre of depth on each side.
                double w = seg.WidthMm / 1000.0, d = depthM;
                seg.DigM3 = (w + seg.SlopeM * d) * d * len;
                seg.SandM3 = w * n.BeddingM * len;
                seg.BackfillM3 = Math.Max(0, seg.DigM3 - seg.SandM3);
            }
            seg.PipeM = seg.Cables.Where(c => c.InPipe).Sum(c => Math.Max(1, c.Count)) * len;
        }

        /// <summary>Column of the selection table for a diameter: the first "up to" bound that takes it.</summary>
        static int ColumnOf(KlNorms n, double? diameterMm)
        {
            if (n.DiametersUpToMm.Length == 0) return 0;
            double d = diameterMm ?? 0;
            for (int i = 0; i < n.DiametersUpToMm.Length; i++)
                if (d <= n.DiametersUpToMm[i] + Eps) return i;
            return -1;
        }

        /// <summary>
        /// Protection of the segment. Auto takes signal tape where the norms allow it (number of
        /// lines, voltage, no category I line above 1 kV), else slabs where a slab is named, else
        /// bricks. Tape is left out in no-tape zones.
        /// </summary>
        static void Protect(TrenchSegment seg, TrenchInput t, KlNorms n, double m)
        {
            string kind = t.Protection;
            if (seg.CableCount == 0) kind = ProtectionKinds.None;
            else if (kind == ProtectionKinds.Auto || kind.Length == 0)
            {
                bool tapeOk = (n.TapeMaxLines <= 0 || seg.LineCount <= n.TapeMaxLines)
                    && (n.TapeMaxVoltageKv <= 0 || seg.Cables.All(c => c.VoltageKv <= n.TapeMaxVoltageKv))
                    && !(n.TapeNotForCategoryIAbove1kV && seg.Cables.Any(c => c.CategoryI && c.VoltageKv > 1));
                kind = tapeOk ? ProtectionKinds.Tape : t.Slab.Length > 0 ? ProtectionKinds.Slab : ProtectionKinds.Brick;
                seg.ProtectionSource = tapeOk ? n.TapeSource : n.ProtectionSource;
            }
            var noTape = t.NoTapeZones.Where(z => z.From <= m && m <= z.To).ToList();
            if (kind == ProtectionKinds.Tape && noTape.Count > 0 && !t.TapeEverywhere)
            {
                seg.NoTapeWhy = string.Join(", ", noTape.Select(z => z.Reason).Where(x => x.Length > 0).Distinct());
                kind = t.Slab.Length > 0 ? ProtectionKinds.Slab : ProtectionKinds.Brick;
            }
            seg.Protection = kind;
            double len = seg.LengthM;
            string typeName = (seg.Type ?? seg.BaseType)?.Name ?? "";
            if (kind == ProtectionKinds.Brick)
            {
                var row = n.BricksPer100m.FirstOrDefault(r => r.Laying.Contains(typeName));
                seg.BricksPcs = row.Laying != null ? Math.Ceiling(row.Cables * len / 100.0) : 0;
            }
            else if (kind == ProtectionKinds.Slab)
            {
                var row = n.SlabsPer100m.FirstOrDefault(r => r.Laying.Contains(typeName) && (t.Slab.Length == 0 || r.Glove == t.Slab));
                seg.SlabSize = t.Slab.Length > 0 ? t.Slab : row.Glove ?? "";
                seg.SlabsPcs = row.Laying != null ? Math.Ceiling(row.Cables * len / 100.0) : 0;
            }
            else if (kind == ProtectionKinds.Tape)
            {
                // The tape covers the row of cables with the overhang on both sides; a row wider than
                // the widest tape takes several strips overlapping by the norm.
                double row = seg.Cables.Sum(c => Math.Max(1, c.Count) * (c.InPipe && c.PipeOuterMm > 0 ? c.PipeOuterMm : c.DiameterMm ?? 0))
                    + Math.Max(0, seg.CableCount - 1) * t.ClearMm;
                double need = row + 2 * n.TapeOverhangM * 1000.0;
                var widths = t.TapeWidthMm > 0 ? new[] { t.TapeWidthMm } : n.TapeWidthsMm.OrderBy(w => w).ToArray();
                if (widths.Length > 0)
                {
                    int fit = widths.FirstOrDefault(w => w >= need - Eps);
                    if (fit > 0) seg.TapeWidthsMm.Add(fit);
                    else
                    {
                        int widest = widths.Max();
                        double overlap = n.TapeOverlapM * 1000.0;
                        int strips = widest > overlap
                            ? Math.Max(1, (int)Math.Ceiling((need - overlap) / (widest - overlap) - Eps))
                            : 1;
                        for (int i = 0; i < strips; i++) seg.TapeWidthsMm.Add(widest);
                    }
                }
                seg.TapeM = seg.TapeWidthsMm.Count * len;
            }
        }

        /// <summary>
        /// Joins neighbouring segments that read the same in the volume list: same trench, slot,
        /// shape, protection and cables, touching end to start. With sections, segments of different
        /// sections stay apart.
        /// </summary>
        public static List<TrenchSegment> Merged(IEnumerable<TrenchSegment> segments, bool bySections)
        {
            var result = new List<TrenchSegment>();
            foreach (var s in segments)
            {
                var last = result.Count > 0 ? result[result.Count - 1] : null;
                if (last != null && Same(last, s, bySections) && Math.Abs(last.ToM - s.FromM) < 1e-3)
                {
                    last.ToM = s.ToM;
                    last.ExtraM += s.ExtraM;
                    last.DigM3 += s.DigM3;
                    last.BackfillM3 += s.BackfillM3;
                    last.SandM3 += s.SandM3;
                    last.BricksPcs += s.BricksPcs;
                    last.SlabsPcs += s.SlabsPcs;
                    last.TapeM += s.TapeM;
                    last.PipeM += s.PipeM;
                    continue;
                }
                result.Add(Copy(s));
            }
            return result;
        }

        static bool Same(TrenchSegment a, TrenchSegment b, bool bySections) =>
            a.TrenchId == b.TrenchId && a.Slot == b.Slot && a.Own == b.Own
            && (!bySections || a.Section == b.Section)
            && a.WidthMm == b.WidthMm && a.TrenchDepthMm == b.TrenchDepthMm && Math.Abs(a.DepthM - b.DepthM) < Eps
            && Math.Abs(a.SlopeM - b.SlopeM) < Eps && a.Type == b.Type && a.BaseType == b.BaseType && a.Custom == b.Custom
            && a.Protection == b.Protection && a.SlabSize == b.SlabSize && a.TapeWidthsMm.SequenceEqual(b.TapeWidthsMm)
            && a.ReservePipes == b.ReservePipes && a.OverfullOver == b.OverfullOver && a.DeepWhy == b.DeepWhy
            && a.Cables.Select(c => c.LineId).OrderBy(x => x, StringComparer.Ordinal)
                .SequenceEqual(b.Cables.Select(c => c.LineId).OrderBy(x => x, StringComparer.Ordinal));

        static TrenchSegment Copy(TrenchSegment s)
        {
            var c = new TrenchSegment
            {
                Own = s.Own, Slot = s.Slot, TrenchId = s.TrenchId, TrenchName = s.TrenchName, AxisOffsetMm = s.AxisOffsetMm,
                Slots = s.Slots, SectionNo = s.SectionNo, Section = s.Section, FromM = s.FromM, ToM = s.ToM, ExtraM = s.ExtraM,
                AtCrossing = s.AtCrossing, CrossingNote = s.CrossingNote, ReservePipes = s.ReservePipes,
                ReservePipeOuterMm = s.ReservePipeOuterMm, SectionType = s.SectionType, MaxDiameterMm = s.MaxDiameterMm,
                Type = s.Type, TypeSource = s.TypeSource, Custom = s.Custom, WidthMm = s.WidthMm, TrenchDepthMm = s.TrenchDepthMm,
                DepthM = s.DepthM, DigM3 = s.DigM3, BackfillM3 = s.BackfillM3, SandM3 = s.SandM3, SlopeM = s.SlopeM,
                SlopeSource = s.SlopeSource, SlopeSoil = s.SlopeSoil, BricksPcs = s.BricksPcs, SlabsPcs = s.SlabsPcs,
                Protection = s.Protection, ProtectionSource = s.ProtectionSource, MinDepthMm = s.MinDepthMm, SlabSize = s.SlabSize,
                TapeM = s.TapeM, NoTapeWhy = s.NoTapeWhy, PipeM = s.PipeM, DeepWhy = s.DeepWhy, BaseType = s.BaseType,
                OverfullOver = s.OverfullOver, AmpacityK = s.AmpacityK, AmpacitySource = s.AmpacitySource,
            };
            c.Cables.AddRange(s.Cables);
            c.TapeWidthsMm.AddRange(s.TapeWidthsMm);
            c.Warnings.AddRange(s.Warnings);
            return c;
        }

        /// <summary>
        /// Trench sections: the segments of one trench and slot that follow each other without a
        /// break, in station order. Sections come unnumbered.
        /// </summary>
        public static List<TkSection> TkSections(IReadOnlyList<TrenchSegment> segments)
        {
            var result = new List<TkSection>();
            foreach (var g in segments.GroupBy(s => (s.TrenchId, s.Slot, s.Own)))
            {
                TkSection cur = null;
                foreach (var s in g.OrderBy(x => x.FromM))
                {
                    if (cur == null || s.FromM > cur.ToM + 1e-3)
                    {
                        cur = new TkSection { Own = s.Own, TrenchId = s.TrenchId, TrenchName = s.TrenchName, Slot = s.Slot, FromM = s.FromM, ToM = s.ToM };
                        result.Add(cur);
                    }
                    cur.ToM = Math.Max(cur.ToM, s.ToM);
                    cur.Segments.Add(s);
                }
            }
            return result;
        }

        /// <summary>
        /// Numbers the sections in the given order. A pin keeps its number on the section of its
        /// trench and slot that holds its station; the others take the free numbers from 1 up. Pins
        /// that find no section, or whose number another pin took first, are returned with the trench
        /// they named. The segments take the section's name and number.
        /// </summary>
        public static List<(TkSection Tk, string TargetId)> NumberTk(IReadOnlyList<TkSection> ordered, IEnumerable<TkPin> pins)
        {
            var dropped = new List<(TkSection, string)>();
            var used = new HashSet<int>();
            foreach (var s in ordered) { s.Number = 0; s.Pinned = false; }
            foreach (var p in pins ?? Enumerable.Empty<TkPin>())
            {
                var target = ordered.FirstOrDefault(s => !s.Pinned && s.TrenchId == p.TrenchId && s.Slot == p.Slot
                    && s.FromM - 1e-3 <= p.StationM && p.StationM <= s.ToM + 1e-3);
                if (target == null || p.Number <= 0 || used.Contains(p.Number))
                {
                    dropped.Add((new TkSection { Number = p.Number, TrenchId = p.TrenchId, Slot = p.Slot, FromM = p.StationM, ToM = p.StationM }, p.TrenchId));
                    continue;
                }
                target.Number = p.Number;
                target.Pinned = true;
                used.Add(p.Number);
            }
            int next = 1;
            foreach (var s in ordered.Where(s => !s.Pinned))
            {
                while (used.Contains(next)) next++;
                s.Number = next;
                used.Add(next);
            }
            foreach (var s in ordered)
                foreach (var g in s.Segments)
                {
                    g.SectionNo = s.Number;
                    g.Section = s.Name;
                }
            return dropped;
        }

        /// <summary>Numbers from 1 to the highest section number that no section carries.</summary>
        public static List<int> TkGaps(IEnumerable<TkSection> sections)
        {
            var numbers = new HashSet<int>(sections.Select(s => s.Number).Where(x => x > 0));
            int max = numbers.Count > 0 ? numbers.Max() : 0;
            return Enumerable.Range(1, max).Where(x => !numbers.Contains(x)).ToList();
        }
    }
}
