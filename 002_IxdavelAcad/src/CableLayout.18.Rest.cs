using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    public static DocTable Journal(Database db, Transaction tr, ProjectSettings s)
    {
        var reference = Reference;
        var norms = reference.Norms;
        var journal = BuildDocTable(StringTable.zu(), false);
        var plan = Plan(db, tr, s);
        var legend = new Dictionary<string, string>(StringComparer.Ordinal);
        // The dictionary is keyed by the cable designation, so lines sharing a cable give one bend
        // note and the last line wins. Ordinal sorting keeps the note order stable.
        var bend = new SortedDictionary<string, (double Radius, string Basis)>(StringComparer.Ordinal);
        // The sorted set removes duplicate reserve values and lists them in ascending order in the
        // general note.
        var allReserves = new SortedSet<double>();
        // Lines accepted by PoleLayout.IsLine are not journal rows. They only feed the trail note,
        // in natural order.
        var trails = plan.Lines.Where(PoleLayout.IsLine).Select(l => l.Name)
            .OrderBy(name => name, NaturalComparer.Instance).ToList();
        var headNotes = false;
        foreach (var line in plan.Lines.Where(l => !PoleLayout.IsLine(l)))
        {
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
            var groupMinBend = cable?.MinBendRadiusM(line.Section, line.Cores);
            if (groupMinBend != null)
            {
                bend[line.CableOne(reference)] = (groupMinBend.Value, cable.BendRadiusSource);
            }
            var startText = TerminalText(tr, line.StartId, line.StartText);
            var endText = TerminalText(tr, line.EndId, line.EndText);
            var route = RouteLengthM(plan, line.Id);
            // A range of 0 to double.MaxValue takes the pipes and box pieces of the whole line.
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
            // The head section gets its own row above the cable rows and carries the line name as
            // its end.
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
            // Any line with more than one phase cable adds the shared note about multi-cable
            // phases.
            var wires = line.PhaseCables(reference);
            if (wires > 1)
            {
                headNotes = true;
            }
            if (joints.Count > 0)
            {
                // The joint count goes first among the notes and counts every phase cable. With 2
                // joints and 3 wires it shows 6.
                notes.Insert(0, $"{StringTable.CTX()}{joints.Count * wires}" + (line.Parallel > 1 ? StringTable.CTx() : StringTable.GetString30()));
            }
            var (oneDevice, oneText) = SplitCableLabel(reference, line.Mark, line.CableOne(reference));
            // Parallel values of zero or less still produce one row.
            var parallel = Math.Max(1, line.Parallel);
            for (var k = 0; k < parallel; k++)
            {
                allReserves.Add(reserve);
                var r = EmptyRow(journal);
                // A letter suffix is added only when the line really has several parallel cables.
                r[0] = line.Name + (line.Parallel > 1 ? CableLinePlanner.ParallelLetter(k) : StringTable.GetString30());
                r[1] = startText.Length > 0 ? startText : StringTable.XD();
                r[2] = endText.Length > 0 ? endText : StringTable.XD();
                FillPipeCells(r, route, pipes, line.PoleRiseM, boxM, legend);
                r[8] = oneDevice;
                r[9] = (wires <= 1 ? StringTable.GetString30() : $"{wires}{StringTable.GetString343()}") + oneText;
                // Each parallel row shows the length for all its phase cables. Column 14 is filled
                // only on the first row with the sum over every parallel row. For total 100 m, 3
                // wires and 2 parallel rows, each row shows 300 and the first row's column 14
                // shows 600.
                r[10] = App.Num(total * wires, StringTable.qB());
                if (k == 0)
                {
                    r[14] = App.Num(total * wires * parallel, StringTable.qB());
                }
                if (k == 0)
                {
                    r[journal.Head.Length - 1] = string.Join(StringTable.Fc(), notes);
                }
                journal.Rows.Add(r);
            }
        }
        if (plan.Lines.Any(p => p.Phases > 0))
        {
            journal.Notes.Add(StringTable.CTY());
        }
        // The reserve note always appears. The list of percentages is inserted only when at least
        // one cable row was written.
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
        // Layouts lying off the drawn line by more than the snap tolerance add a warning note.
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
}
