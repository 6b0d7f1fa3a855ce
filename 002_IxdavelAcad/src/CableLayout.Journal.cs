/*
 * Builds the cable journal table: one optional head row and one row per parallel cable for every
 * line that is not a pole line, followed by notes gathered across all lines. Journal drives the
 * flow. It gets the plan, lays out the columns with BuildDocTable, prices each line with
 * CableLengthM and ReservePercent, and splits the route into pipe pieces with PipeSegments and
 * ExtraPieceLengthM. FillPipeCells and SplitCableLabel then fill the cells. Rows are sized from
 * the header count, so the notes column index depends on whether the audit column was added.
 */
using System.Text.RegularExpressions;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// Takes the larger of two percents: the one CableLinePlanner.SlackPercent derives from the
    /// norms and the line's own slack, and the project-wide reserve. For example, a slack of 3 and
    /// a project reserve of 5 give 5.
    /// </summary>
    public static double ReservePercent(ProjectSettings s, KlNorms n, KlLineRecord line) =>
        Math.Max(CableLinePlanner.SlackPercent(n, line.SlackPercent), s.CableReservePercent);

    /// <summary>
    /// OrderLengthM applies the reserve percent and the joint allowances to the route length. End
    /// extra and pole rise are added afterwards, so the reserve percent does not scale them.
    /// </summary>
    public static double CableLengthM(KlPlan plan, KlLineRecord line, ProjectSettings s)
    {
        var n = Reference.Norms;
        var route = RouteLengthM(plan, line.Id);
        return CableLinePlanner.OrderLengthM(route, ReservePercent(s, n, line),
            JointsOf(plan, line).Count, n.JointEndReserveM, 1) + line.EndsExtraM + line.PoleRiseM;
    }

    /// <summary>
    /// Always yields 15 base columns, then the audit column only when forAudit is set, and the
    /// notes column last. That gives 16 or 17 columns in all.
    /// </summary>
    internal static DocTable BuildDocTable(string title, bool forAudit)
    {
        var head = new List<string>
        {
            StringTable.CTL(), StringTable.CTl(), StringTable.CTM(), StringTable.CTm(),
            StringTable.CTN(), StringTable.CTn(), StringTable.CTO(), StringTable.CTo(),
            StringTable.ZT(), StringTable.CTP(), StringTable.CTp(),
            StringTable.ZT(), StringTable.CTP(), StringTable.YX(), StringTable.CTQ()
        };
        // There must be one width per head entry, in the same order. The base widths sum to 306.
        var widths = new List<double> { 18, 50, 50, 13, 16, 13, 13, 13, 22, 18, 15, 20, 18, 13, 14 };
        // The group spans, 3+5+3+3+1, cover exactly the 15 base columns. Each column added later
        // gets its own span of 1.
        var groups = new List<(string, int)>
        {
            (StringTable.Sz(), 3), (StringTable.CTq(), 5), (StringTable.CTR(), 3),
            (StringTable.CTr(), 3), (StringTable.GetString30(), 1)
        };
        // The audit column takes 12 and the notes column shrinks from 89 to 77. Total width
        // therefore stays at 395 either way (306+12+77 or 306+89).
        if (forAudit)
        {
            head.Add(StringTable.asy());
            widths.Add(12);
            groups.Add((StringTable.GetString30(), 1));
        }
        // The notes column is always added last, and Journal writes notes at Head.Length - 1 on
        // that basis.
        head.Add(StringTable.Text736());
        widths.Add(forAudit ? 77 : 89);
        groups.Add((StringTable.GetString30(), 1));
        // Columns 1, 2 and the notes column are left-aligned. All listed vertical-head indices are
        // below 15, so the set is the same whether or not the audit column exists.
        return new DocTable
        {
            Title = title,
            Document = StringTable.bcb(),
            Head = head.ToArray(),
            Widths = widths.ToArray(),
            Groups = groups,
            HeaderHeight = 32,
            Left = new[] { 1, 2, head.Count - 1 },
            VerticalHead = new HashSet<int>(Enumerable.Range(0, head.Count).Where(i =>
                new[] { 0, 3, 4, 5, 6, 7, 9, 11, 12, 13 }.Contains(i)))
        };
    }

    /// <summary>Пустая строка таблицы нужной ширины.</summary>
    internal static string[] EmptyRow(DocTable journal) =>
        Enumerable.Repeat(StringTable.GetString30(), journal.Head.Length).ToArray();

    /// <summary>
    /// Returns the mark and the label text with the leading mark and the one character after it
    /// removed. Unknown or non-high-voltage cables keep the given mark. High-voltage cables get
    /// their SpecMark instead, and a trailing suffix ending in VoltageKv is cut from the text.
    /// </summary>
    internal static (string Mark, string Text) SplitCableLabel(KlReference reference, string mark, string text)
    {
        var rest = text.StartsWith(mark + StringTable.GetString53(), StringComparison.Ordinal)
            ? text.Substring(mark.Length + 1) : text;
        var segment = reference.Cable(mark);
        if (segment == null || !segment.HighVoltage)
        {
            return (mark, rest);
        }
        var suffix = StringTable.GetString163() + segment.VoltageKv;
        return (segment.SpecMark, rest.EndsWith(suffix, StringComparison.Ordinal)
            ? rest.Substring(0, rest.Length - suffix.Length) : rest);
    }

    /// <summary>
    /// Each pipe run of this line is clipped to [from, to], and overlaps of 5 mm or less are
    /// dropped. If the clip reaches both run ends within SnapMergeM, the run's DocLengthM is used;
    /// otherwise the geometric length is. For a run from 10 to 40 m, asking from 0 gives
    /// DocLengthM, while asking from 20 gives 20.
    /// </summary>
    internal static List<(string R, string T, double D)> PipeSegments(KlPlan plan, KlLineRecord line,
        double from, double to)
    {
        var res = new List<(string R, string T, double D)>();
        void AddLength(string r, string t, double d) => res.Add((r, t, d));
        // Overlap of a piece with [from, to], clamped at zero. A piece from 10 to 15 with from =
        // 12 and to = 20 gives min(20,15) − max(12,10) = 3.
        double OverlapLength(LinePiece p) => Math.Max(0, Math.Min(to, p.FromM + p.LengthM) - Math.Max(from, p.FromM));
        foreach (var run in PipeRuns(plan).Where(r => r.LineId == line.Id))
        {
            var lo = Math.Max(from, run.FromM);
            var hi = Math.Min(to, run.ToM);
            if (hi - lo <= 0.005)
            {
                continue;
            }
            // The SnapMergeM tolerance lets a clip that stops just short of a run end still count
            // as the whole run.
            var len = lo <= run.FromM + SnapMergeM && hi >= run.ToM - SnapMergeM ? run.DocLengthM : hi - lo;
            var pipe = run.Choice.Pipe;
            var pave = run.Closed == null ? StringTable.GetString30()
                : run.Closed.Method == StringTable.BOw()
                    ? StringTable.CTs() : StringTable.CTS();
            AddLength((pipe?.Key ?? StringTable.Text878()) + pave,
                pipe != null ? App.Num(pipe.OuterMm, StringTable.GetString342()) : StringTable.GetString30(), len);
        }
        // Whenever a layout exists, one box-like entry is appended, even when its summed length is
        // 0. FillPipeCells then shows a blank length for it.
        if (plan.Layout.TryGetValue(line.Id, out var layout))
        {
            AddLength(StringTable.CTT(), StringTable.GetString30(), layout.Pieces.Where(p => p.BoxLike).Sum(OverlapLength));
        }
        return res;
    }

    /// <summary>
    /// Uses the same box-like overlap sum as the last entry of PipeSegments. Returns 0 when the
    /// line has no layout.
    /// </summary>
    internal static double ExtraPieceLengthM(KlPlan plan, KlLineRecord line, double from, double to)
    {
        if (!plan.Layout.TryGetValue(line.Id, out var layout))
        {
            return 0;
        }
        return layout.Pieces.Where(p => p.BoxLike)
            .Sum(p => Math.Max(0, Math.Min(to, p.FromM + p.LengthM) - Math.Max(from, p.FromM)));
    }

    /// <summary>
    /// Columns 4–6 join the pipe list in one order, so the i-th item in each column describes the
    /// same pipe. Because the box entry is part of pipes, box metres reduce column 3 and also
    /// appear in column 7. For example, a route of 100, a pipe of 30 and a box of 5 give column 3 =
    /// 65 and column 7 = pole rise + 5.
    /// </summary>
    internal static void FillPipeCells(string[] r, double totalLength, List<(string R, string T, double D)> pipes,
        double poleRise, double boxM, Dictionary<string, string> legend)
    {
        var own = Math.Max(0, totalLength - pipes.Sum(p => p.D));
        r[3] = own > 0.005 ? App.Num(own, StringTable.qB()) : StringTable.GetString30();
        r[4] = string.Join(StringTable.GetString63(), pipes.Select(p => p.R));
        r[5] = string.Join(StringTable.GetString63(), pipes.Select(p => p.T));
        r[6] = string.Join(StringTable.GetString63(), pipes.Select(p => p.D == 0 ? StringTable.GetString30() : App.Num(p.D, StringTable.qB())));
        r[7] = poleRise + boxM > 0.005 ? App.Num(poleRise + boxM, StringTable.qB()) : StringTable.GetString30();
    }

    /// <summary>
    /// Returns null when there are no entries, so the caller adds no note. Keys are ordered with
    /// the natural comparer.
    /// </summary>
    internal static string FormatLegend(Dictionary<string, string> legend) => legend.Count == 0 ? null
        : StringTable.CTt() + string.Join(StringTable.Fc(),
            legend.OrderBy(p => p.Key, NaturalComparer.Instance).Select(p => $"{p.Key} — {p.Value}")) + StringTable.GetString203();

    public static DocTable Journal(Database db, Transaction tr, ProjectSettings s)
    {
        var reference = Reference;
        var norms = reference.Norms;
        var journal = BuildDocTable(StringTable.zu(), false);
        var plan = Plan(db, tr, s);
        var legend = new Dictionary<string, string>(StringComparer.Ordinal);
        // Keyed by the cable label text, so lines sharing a label collapse into one entry and the
        // last line processed sets its radius. The ordinal sorted dictionary fixes the output
        // order.
        var bend = new SortedDictionary<string, (double Radius, string Basis)>(StringComparer.Ordinal);
        // The set removes repeated percents and keeps them sorted. For example, 5, 5 and 7.5 are
        // later printed as "5 %" and "7.5 %" with the 0.# format.
        var allReserves = new SortedSet<double>();
        // Pole lines produce no rows. Only their names are listed in the final note.
        var trails = plan.Lines.Where(PoleLayout.IsLine).Select(l => l.Name)
            .OrderBy(name => name, NaturalComparer.Instance).ToList();
        var headNotes = false;
        foreach (var line in plan.Lines.Where(l => !PoleLayout.IsLine(l)))
        {
            // Expects a layout entry for every non-pole line, since this lookup has no TryGetValue
            // fallback as PipeSegments has.
            var layout = plan.Layout[line.Id];
            var cable = reference.Cable(line.Mark);
            cable?.Size(line.Section, line.Cores);
            var joints = JointsOf(plan, line);
            var reserve = ReservePercent(s, norms, line);
            var total = CableLengthM(plan, line, s);
            var notes = new List<string>();
            if (line.EndsExtraM > 0)
            {
                notes.Add(StringTable.CTU() + App.Num(line.EndsExtraM, StringTable.qB()) + StringTable.SU());
            }
            if (line.PoleRiseText.Length > 0)
            {
                notes.Add(line.PoleRiseText);
            }
            // The reserve line is named only when its id is set and the plan resolves it.
            if (!line.ReserveId.IsNull && plan.Line(line.ReserveId) is { } reserveLine)
            {
                notes.Add(StringTable.CTu() + reserveLine.Name);
            }
            if (joints.Count > 0)
            {
                notes.Add(StringTable.CTV() + string.Join(StringTable.GetString223(), joints.Select(j => j.Number)));
            }
            if (layout.Pieces.Any(p => p.Kind == LayoutKind.Walkable))
            {
                notes.Add(StringTable.CTv());
            }
            // A bend entry is recorded only when the cable is known and returns a radius.
            var groupMinBend = cable?.MinBendRadiusM(line.Section, line.Cores);
            if (groupMinBend != null)
            {
                bend[line.CableOne(reference)] = (groupMinBend.Value, cable.BendRadiusSource);
            }
            var startText = TerminalText(tr, line.StartId, line.StartText);
            var endText = TerminalText(tr, line.EndId, line.EndText);
            var route = RouteLengthM(plan, line.Id);
            // The range 0 to double.MaxValue takes every pipe run and box piece of the line in
            // full.
            var pipes = PipeSegments(plan, line, 0, double.MaxValue);
            var boxM = ExtraPieceLengthM(plan, line, 0, double.MaxValue);
            var sidedrop = layout.Pieces.Where(p => p.Kind == LayoutKind.Sidedrop).Sum(p => p.LengthM);
            var groundM = layout.Pieces.Where(p => p.Kind == LayoutKind.Flat).Sum(p => p.LengthM);
            if (sidedrop > 0.005)
            {
                notes.Add(StringTable.arT() + App.Num(sidedrop, StringTable.qB()) + StringTable.SU());
            }
            if (groundM > 0.005)
            {
                notes.Add(StringTable.CTW() + App.Num(groundM, StringTable.qB()) + StringTable.SU());
            }
            // The head section gets its own row ahead of the cable rows, with the head length in
            // both column 10 and column 14.
            if (line.HasHead)
            {
                var head = EmptyRow(journal);
                head[0] = line.Name + StringTable.CTw();
                head[1] = startText.Length > 0 ? startText : StringTable.XD();
                head[2] = StringTable.CSP() + line.Name;
                (head[8], head[9]) = SplitCableLabel(reference, line.HeadMark, line.HeadText(reference));
                head[10] = head[14] = App.Num(line.Meter.HeadLengthM, StringTable.qB());
                head[journal.Head.Length - 1] = string.Join(StringTable.Fc(),
                    new[] { line.Meter.HeadLaying.Length > 0 ? line.Meter.HeadLaying
                        : LayingKinds.Title(StringTable.agv()), MeterPlaces.Title(line.Meter.Place) }.Where(v => v.Length > 0));
                journal.Rows.Add(head);
            }
            // Counts the phase cables laid per line. More than one adds a shared footnote and a
            // count prefix in column 9.
            var wires = line.PhaseCables(reference);
            if (wires > 1)
            {
                headNotes = true;
            }
            // The joint note goes first and counts joints × wires. For example, 3 joints with 3
            // wires gives 9.
            if (joints.Count > 0)
            {
                notes.Insert(0, $"{StringTable.CTX()}{joints.Count * wires}" + (line.Parallel > 1 ? StringTable.CTx() : StringTable.GetString30()));
            }
            var (oneDevice, oneText) = SplitCableLabel(reference, line.Mark, line.CableOne(reference));
            // Clamped so a line whose Parallel is 0 still gets one row.
            var parallel = Math.Max(1, line.Parallel);
            for (var k = 0; k < parallel; k++)
            {
                allReserves.Add(reserve);
                var r = EmptyRow(journal);
                r[0] = line.Name + (line.Parallel > 1 ? CableLinePlanner.ParallelLetter(k) : StringTable.GetString30());
                r[1] = startText.Length > 0 ? startText : StringTable.XD();
                r[2] = endText.Length > 0 ? endText : StringTable.XD();
                FillPipeCells(r, route, pipes, line.PoleRiseM, boxM, legend);
                r[8] = oneDevice;
                r[9] = (wires <= 1 ? StringTable.GetString30() : $"{wires}{StringTable.GetString343()}") + oneText;
                // Column 10 holds the length of one parallel run. Column 14 holds the total over
                // all parallels and appears on the first row only. For example, total 120.5, wires
                // 3 and parallel 2 give 361.5 per row and 723 in column 14.
                r[10] = App.Num(total * wires, StringTable.qB());
                if (k == 0)
                {
                    r[14] = App.Num(total * wires * parallel, StringTable.qB());
                }
                if (k == 0)
                {
                    // Notes are written once, on the first parallel row.
                    r[journal.Head.Length - 1] = string.Join(StringTable.Fc(), notes);
                }
                journal.Rows.Add(r);
            }
        }
        if (plan.Lines.Any(p => p.Phases > 0))
        {
            journal.Notes.Add(StringTable.CTY());
        }
        // Always added. The sorted, de-duplicated reserve percents are inserted only when at least
        // one cable row was produced.
        journal.Notes.Add(StringTable.CTy() +
                          (allReserves.Count > 0
                              ? StringTable.GetString53() + string.Join(StringTable.Fc(), allReserves.Select(v => $"{v:0.#} %")) + StringTable.Text1024()
                              : StringTable.GetString30()) +
                          StringTable.CTZ());
        var legendNote = FormatLegend(legend);
        if (legendNote != null)
        {
            journal.Notes.Add(legendNote);
        }
        journal.Notes.Add(StringTable.arw());
        if (headNotes)
        {
            journal.Notes.Add(StringTable.CTz());
        }
        if (bend.Count > 0)
        {
            // Only distinct, non-empty basis texts are cited after the radius list.
            var bases = bend.Values.Select(p => p.Basis).Where(p => p.Length > 0).Distinct().ToList();
            journal.Notes.Add(StringTable.CtA() + string.Join(StringTable.Fc(),
                bend.Select(p => $"{p.Key} {p.Value.Radius:0.##} м")) + (bases.Count > 0
                    ? StringTable.Text710() + string.Join(StringTable.Fc(), bases) + StringTable.dd()
                    : StringTable.GetString30()) + StringTable.GetString203());
        }
        if (plan.Lines.Any(p => p.Parallel > 1))
        {
            journal.Notes.Add(StringTable.Cta());
        }
        // This note appears only when some off-axis distance exceeds the same SnapMergeM tolerance
        // used to snap pipe runs.
        if (plan.OffAxis.Any(o => o.Distance > SnapMergeM))
        {
            journal.Notes.Add(StringTable.aVZ());
        }
        if (trails.Count > 0)
        {
            journal.Notes.Add(StringTable.CtB() + string.Join(StringTable.GetString223(), trails) + StringTable.Ctb());
        }
        return journal;
    }

    /// <summary>
    /// Returns a blank cell when there is no slope. Without a soil name it gives the short form.
    /// With a soil name it adds the soil in lower case under App.Ru, the norms document text with
    /// the CRi pattern removed, and the steepness source.
    /// </summary>
    private static string SlopeText(TrenchSegment segment, KlNorms norms)
    {
        if (segment.SlopeM <= 0)
        {
            return StringTable.GetString30();
        }
        var slope = SlopeNorms.Text(segment.SlopeM);
        if (segment.SlopeSoil.Length <= 0)
        {
            return StringTable.Cpi() + slope + StringTable.CtC();
        }
        return $"{StringTable.Cpi()}{slope}{StringTable.Ctc()}{segment.SlopeSoil.ToLower(App.Ru)}{StringTable.Text719()}" +
               $"{Regex.Replace(norms.Slopes.Document, StringTable.CRi(), StringTable.GetString30())}{StringTable.GetString223()}" +
               $"{norms.Slopes.SteepnessSource}{StringTable.dd()}";
    }
}
