/*
 * AutoCAD commands for the En part of the project, plus the table builders they use. Each command
 * method passes a private worker to ErrorLog.Run. Most workers load ProjectSettings from the
 * drawing, read pole and line records through PoleLayout and CableLayout inside short
 * transactions, and show the result with Report or App.Message. The static builders turn all poles
 * and lines of a drawing into DocTable rows for the pole list and the cable list. JoinRanges
 * compresses pole numbers into ranges for those tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.En;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Spec;
using StringTable = App.Text.StringTable;
namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Returns an angle in radians. When the pole lies on a polyline with at least two vertices,
    /// the angle is perpendicular to the line at the pole and turned toward the target's side.
    /// Otherwise it is simply the direction from the pole to the target.
    /// </summary>
    internal static double GetPoleLineAngle(Transaction transaction, EnPoleRecord pole, Point3d target)
    {
        if (!pole.LineId.IsNull
            && transaction.GetObject(pole.LineId, OpenMode.ForRead) is Polyline
            { NumberOfVertices: >= 2 } polyline)
        {
            // The pole is moved to the polyline's elevation so the closest point is found in the
            // polyline's own plane. Passing false keeps the point on the polyline rather than on
            // its extension.
            Point3d closest = polyline.GetClosestPointTo(
                new Point3d(pole.Position.X, pole.Position.Y,
                    polyline.Elevation), false);
            Vector3d tangent;
            try
            {
                // The parameter is clamped to 1e-6 inside StartParam and EndParam, so the
                // derivative is never taken exactly at an end parameter. For a pole at the very
                // start, StartParam + 1e-6 is used.
                tangent = polyline.GetFirstDerivative(
                    Math.Min(polyline.EndParam - 1e-6,
                        Math.Max(polyline.StartParam + 1e-6,
                            polyline.GetParameterAtPoint(closest))));
            }
            catch
            {
                // If the derivative call throws, the straight chord from start point to end point
                // stands in for the tangent.
                tangent = polyline.EndPoint - polyline.StartPoint;
            }
            // A near-zero tangent, such as a chord on a polyline whose start and end coincide,
            // skips to the plain pole-to-target angle below.
            if (tangent.Length > 1e-9)
            {
                Vector3d normal = new Vector3d(-tangent.Y, tangent.X, 0).GetNormal();
                Vector3d toTarget = new Vector3d(target.X - closest.X, target.Y - closest.Y, 0);
                // The left normal is kept if the target lies on its side, otherwise it is flipped.
                // For example, tangent (1,0) gives normal (0,1); a target below the line gives a
                // negative dot product, so side is (0,-1) and the angle is -π/2.
                Vector3d side = toTarget.DotProduct(normal) >= 0 ? normal : -normal;
                return Math.Atan2(side.Y, side.X);
            }
        }
        return Math.Atan2(target.Y - pole.Position.Y, target.X - pole.Position.X);
    }

    [CommandMethod("NZ_EN_SECHENIE",
        CommandFlags.UsePickSet)]
    public void EnSection()
    {
        ErrorLog.Run(StringTable.aRt(), SectionCable);
    }

    private void SectionCable()
    {
        // The worker needs an interactive choice, so it does nothing when running in the console.
        if (App.IsConsole)
        {
            return;
        }
        Document document = Doc;
        Editor editor = document.Editor;
        Database database = document.Database;
        ProjectSettings.Load(database);
        List<ObjectId> selected = SelectPoleObjects(
            editor, database, StringTable.aRU());
        // Exactly one pole must be selected. Zero or several poles only produce a message.
        if (selected.Count != 1)
        {
            Report(StringTable.aRu());
            return;
        }
        EnPoleRecord pole;
        KlLineRecord line;
        // Pole and line are read and the transaction is committed before the dialog opens, so no
        // transaction stays open while the user chooses.
        using (Transaction transaction = database.TransactionManager
            .StartTransaction())
        {
            pole = PoleLayout.ReadPole(transaction, selected[0]);
            line = CableLayout.ReadLine(transaction, pole.LineId);
            transaction.Commit();
        }
        // A null line means the pole's LineId did not resolve to a cable line record.
        if (line == null)
        {
            Report(StringTable.aqz());
            return;
        }
        CableMark cable = CableLayout.Reference
            .Cable(line.Mark);
        // Distinct cross-sections of the line's cable mark, sorted ascending. For example, sizes
        // 16, 25, 16 give [16, 25]. An unknown mark yields an empty list, leaving only the first
        // option.
        List<int> sections = cable?.Sizes.Select(size => size.SectionMm2)
            .Distinct().OrderBy(section => section).ToList()
            ?? new List<int>();
        // The first option carries value 0, meaning no section change after this pole. The other
        // options carry the section in mm² as their value.
        List<(string, int)> options =
        [
            (StringTable.aRV(), 0),
            .. sections.Select(section => (
                "" + section, section))
        ];
        EnReference reference = PoleLayout.Reference;
        int? chosen = ChooseOption(
            StringTable.aRv() + pole.Number,
            StringTable.aRW() + line.Name + StringTable.aRw() + pole.Number
            + StringTable.aRX() + reference.OneSectionNote + StringTable.Text710()
            + reference.OneSectionSource + StringTable.aRx(),
            StringTable.sF(), options, null);
        // Null means the dialog was cancelled, and nothing is written.
        if (chosen == null)
        {
            return;
        }
        using (Transaction transaction = database.TransactionManager
            .StartTransaction())
        {
            // The pole is read again in a new transaction so the update applies to the record as
            // it is now. If it no longer reads, nothing is updated.
            EnPoleRecord current = PoleLayout.ReadPole(transaction, selected[0]);
            if (current != null)
            {
                // Choosing 0 clears SectionAfter to null instead of storing zero.
                current.SectionAfter = chosen.Value > 0
                    ? chosen.Value : null;
                PoleLayout.Update(database, transaction, current);
            }
            transaction.Commit();
        }
        // The message differs for clearing (value 0) versus setting a section, which includes the
        // line mark, cores and chosen section.
        App.Message(chosen.Value <= 0
            ? StringTable.aRY() + pole.Number + StringTable.aRy()
            : StringTable.aRZ() + pole.Number + StringTable.mW() + line.Mark
            + StringTable.GetString53() + line.Cores + StringTable.Pk()
            + chosen.Value + StringTable.GetString203());
    }

    [CommandMethod("NZ_EN_FAZY",
        CommandFlags.UsePickSet)]
    public void EnPhases()
    {
        ErrorLog.Run(StringTable.aRz(), ReportPhases);
    }

    private void ReportPhases()
    {
        Document document = Doc;
        Editor editor = document.Editor;
        Database database = document.Database;
        ProjectSettings settings =
            ProjectSettings.Load(database);
        // A null id means nothing was picked, and the command ends silently.
        ObjectId lineId = PickLineObject(editor, database, StringTable.aRD());
        if (lineId.IsNull)
        {
            return;
        }
        string text;
        using (Transaction transaction = database.TransactionManager
            .StartTransaction())
        {
            KlLineRecord line =
                CableLayout.ReadLine(transaction, lineId);
            // AssignPhases returns the load per phase. The three-phase branch below reads indexes
            // 0 to 2, and the single-phase branch reports only the sum.
            double[] loads = PoleLayout.AssignPhases(
                database, transaction, line, settings);
            EnLineData data = PoleLayout.Data(line);
            // Single-phase lines report their one phase name and total load. Three-phase lines
            // report each phase load and the imbalance percent computed from the loads array.
            text = !data.ThreePhase
                ? StringTable.Rr() + line.Name + StringTable.arA()
                + PoleLayout.PhaseName(data.Phase)
                + StringTable.GetString223()
                + App.Num(loads.Sum(), StringTable.GetString342())
                + StringTable.ara()
                : StringTable.Rr() + line.Name + StringTable.arB()
                + App.Num(loads[0], StringTable.GetString342()) + StringTable.arb()
                + App.Num(loads[1], StringTable.GetString342()) + StringTable.arC()
                + App.Num(loads[2], StringTable.GetString342()) + StringTable.arc()
                + App.Num(PhaseRotation
                    .ImbalancePercent(loads), StringTable.GetString342())
                + StringTable.arD() + PoleLayout.Reference.PhasesSource
                + StringTable.Oj();
            // A zero or negative total load appends an extra note to either text.
            if (loads.Sum() <= 0)
            {
                text += StringTable.ard();
            }
            // The transaction is committed rather than aborted, so changes made through it by
            // AssignPhases are kept.
            transaction.Commit();
        }
        Report(text + StringTable.arE());
    }

    [CommandMethod("NZ_EN_NUMERA")]
    public void EnNumbers()
    {
        ErrorLog.Run(StringTable.are(), RenumberLines);
    }

    private void RenumberLines()
    {
        Database database = Doc.Database;
        ProjectSettings settings =
            ProjectSettings.Load(database);
        int renumbered = 0;
        int lineCount = 0;
        using (Transaction transaction = database.TransactionManager
            .StartTransaction())
        {
            foreach (KlLineRecord line
                in PoleLayout.AllLines(database, transaction))
            {
                // Renumber returns how many poles it changed on that line, and these counts are
                // summed over all lines.
                renumbered += PoleLayout.Renumber(
                    database, transaction, line, settings);
                lineCount++;
            }
            transaction.Commit();
        }
        // SyncProject runs after the renumbering transaction has committed, with the same
        // settings.
        SyncProject(database, settings);
        // With no lines, a separate message replaces the counts.
        Report(lineCount != 0
            ? StringTable.arF() + lineCount + StringTable.arf() + renumbered + StringTable.arG()
            : StringTable.arg());
    }

    [CommandMethod("NZ_EN_PROVERKA")]
    public void EnCheck()
    {
        ErrorLog.Run(StringTable.arH(), CheckProject);
    }

    private void CheckProject()
    {
        Document document = Doc;
        Database database = document.Database;
        ProjectSettings settings =
            ProjectSettings.Load(database);
        // Paper/model synchronisation runs only interactively, before the check reads the drawing.
        if (!App.IsConsole)
        {
            AcadTools.PaperModelSync.RunSync(document);
        }
        List<string> problems;
        int lineCount;
        int poleCount;
        using (Transaction transaction = database.TransactionManager
            .StartTransaction())
        {
            // The check and both counts are taken in one transaction, so they describe the same
            // drawing state.
            problems = PoleLayout.Check(database, transaction, settings);
            lineCount = PoleLayout.AllLines(database, transaction).Count;
            poleCount = PoleLayout.AllPoles(database, transaction).Count;
            transaction.Commit();
        }
        // A drawing with no lines and no poles gets a single message and no report file.
        if (lineCount + poleCount == 0)
        {
            Report(StringTable.arh());
            return;
        }
        // In the console the problem list is also saved to a file, and the on-screen report still
        // follows.
        if (App.IsConsole)
        {
            SaveReportFile(StringTable.arH(), problems);
        }
        string header = StringTable.arF() + lineCount + StringTable.arI() + poleCount + StringTable.FM();
        // Problems are listed one per line through NumberedLine. An empty list gives a fixed
        // all-clear text instead.
        string details = problems.Count != 0
            ? StringTable.ari() + problems.Count + StringTable.Tj()
            + string.Join(StringTable.GetString63(), problems.Select(DelegateCache.Instance.NumberedLine))
            : StringTable.arJ();
        Report(header + details + StringTable.arj());
    }

    [CommandMethod("NZ_EN_PAMYATKA")]
    public void EnChecklist()
    {
        ErrorLog.Run(StringTable.arK(), DelegateCache.Instance.WriteChecklistSummary);
    }

    /// <summary>
    /// Builds the pole list: one row per group of identical poles, then a bold totals row. Head and
    /// Widths both have nine entries. Left lists column indexes, and 0 and 7 are not among them.
    /// </summary>
    internal static DocTable BuildPoleTable(
        Database database, Transaction transaction, ProjectSettings settings)
    {
        DocTable table = new DocTable
        {
            Title = StringTable.ark(),
            Head =
            [
                StringTable.aAa(),
                StringTable.Zt(),
                StringTable.YW(),
                StringTable.arL(),
                StringTable.aFu(),
                StringTable.arl(),
                StringTable.arM(),
                StringTable.zs(),
                StringTable.Text736()
            ],
            Widths =
            [
                10, 20, 20, 21,
                24, 28, 20, 12, 30
            ],
            Left =
            [
                1, 2, 3, 4,
                5, 6, 8
            ],
            HeaderHeight = 12
        };
        // Natural ordering by number, so that for example "2" sorts before "10".
        List<EnPoleRecord> poles = PoleLayout.AllPoles(database, transaction)
            .OrderBy(pole => pole.Number, NaturalComparer.Instance)
            .ToList();
        int rowNumber = 0;
        // Poles sharing mark, rise, bracket, series, foundation and panel share one row. GroupBy
        // keeps first-appearance order, so rows follow each group's lowest number in the sorted
        // list.
        foreach (var group in poles
            .GroupBy(pole => (pole.Mark, pole.RiseM,
                pole.Bracket, pole.Series, pole.Foundation, pole.Panel)))
        {
            // All group members share the grouped fields, so the first pole supplies them.
            // SeriesInfo, SizeInfo, Lamps and LampInfo are not in the key and are taken from this
            // pole only.
            EnPoleRecord first = group.First();
            List<string> notes = [];
            PoleSeries series = first.SeriesInfo;
            if (series != null)
            {
                // Non-flange series get a note with the buried depth, or an empty string when
                // SizeInfo has no depth. Flange series get a different fixed note.
                notes.Add(!series.Flange
                    ? StringTable.arm() + (first.SizeInfo?.BuriedM is double buried
                        ? StringTable.arN() + App.Num(buried, StringTable.eW()) + StringTable.SU()
                        : StringTable.GetString30())
                    : StringTable.arn());
                if (first.SizeInfo?.MassKg is double mass)
                {
                    notes.Add(StringTable.arO()
                        + App.Num(mass, StringTable.eW())
                        + StringTable.aro());
                }
                notes.Add(series.Manufacturer + StringTable.arP() + series.Page);
            }
            // Lamp count and lamp mark are shown, with a fallback text when the mark is empty. A
            // series marked Builtin gets a fixed text instead.
            string lamps = series == null || !series.Builtin
                ? first.Lamps.ToString(App.Ru)
                + StringTable.arp() + (first.LampInfo?.Mark is { Length: > 0 } lampMark
                ? lampMark : StringTable.arQ())
                : StringTable.arq();
            table.Rows.Add(
            [
                (++rowNumber).ToString(App.Ru),
                JoinRanges(group.Select(pole => pole.Number)),
                first.Mark,
                first.Bracket.Length > 0
                    ? first.Bracket
                    : StringTable.XD(),
                lamps,
                first.Foundation.Length > 0
                    ? first.Foundation
                    : StringTable.XD(),
                first.Panel.Length > 0
                    ? first.Panel
                    : StringTable.XD(),
                group.Count().ToString(App.Ru),
                string.Join(StringTable.Fc(), notes)
            ]);
        }
        // The totals row sums lamps and counts poles over all poles, not over groups.
        table.Rows.Add(
        [
            StringTable.GetString30(),
            StringTable.arR(),
            StringTable.GetString30(),
            StringTable.GetString30(),
            poles.Sum(pole => pole.Lamps).ToString(App.Ru),
            StringTable.GetString30(),
            StringTable.GetString30(),
            poles.Count.ToString(App.Ru),
            StringTable.GetString30()
        ]);
        // The totals row is the last row, so its index is Rows.Count - 1.
        table.Bold.Add(table.Rows.Count - 1);
        return table;
    }

    /// <summary>
    /// Joins pole numbers into a compact text. Empty and null numbers are dropped, and runs of
    /// consecutive numbers with the same prefix collapse.
    /// </summary>
    internal static string JoinRanges(IEnumerable<string> numbers)
    {
        List<string> sorted = numbers
            .Where(number => !string.IsNullOrEmpty(number))
            .OrderBy(number => number, NaturalComparer.Instance)
            .ToList();
        List<string> parts = [];
        int start = 0;
        while (start < sorted.Count)
        {
            int end = start;
            (string, int)? split = SplitTrailingNumber(sorted[start]);
            if (split.HasValue)
            {
                (string, int) head = split.GetValueOrDefault();
                // Extends the run while the next entry splits and matches the run's start. The
                // check compares against the start's number plus the offset, so a duplicate breaks
                // the run: "3","3" fails because 3 ≠ 3 + 1.
                while (end + 1 < sorted.Count)
                {
                    split = SplitTrailingNumber(sorted[end + 1]);
                    // An entry without a trailing number ends the run and starts its own part.
                    if (!split.HasValue)
                    {
                        break;
                    }
                    (string, int) next = split.GetValueOrDefault();
                    if (next.Item1 != head.Item1
                        || next.Item2 != head.Item2 + (end + 1 - start))
                    {
                        break;
                    }
                    end++;
                }
            }
            // Three or more in a run become "first<range>last". For example, numbers 1, 2, 3 give
            // one range. Exactly two are joined with the list separator, and a single entry stands
            // alone.
            parts.Add(end > start + 1
                ? sorted[start] + StringTable.td() + sorted[end]
                : end == start + 1
                ? sorted[start] + StringTable.GetString223() + sorted[end]
                : sorted[start]);
            start = end + 1;
        }
        // An empty or all-blank input returns a fixed placeholder text instead of an empty string.
        if (parts.Count <= 0)
        {
            return StringTable.arr();
        }
        return string.Join(StringTable.GetString223(), parts);
    }

    [CommandMethod("NZ_EN_VEDOMOST")]
    public void EnPoleListCommand()
    {
        ErrorLog.Run(StringTable.arS(), DelegateCache.Instance.RunTableExport);
    }

    /// <summary>
    /// Builds the cable list from all lines and poles. Each line gets one row per segment, the
    /// per-line cable total goes in column 14 of its first row, and a bold grand total follows.
    /// Notes and warnings are appended at the end.
    /// </summary>
    internal static DocTable BuildCableTable(
        Database database, Transaction transaction, ProjectSettings settings)
    {
        AutoNameState state = default;
        KlReference reference = CableLayout.Reference;
        DocTable table = CableLayout.BuildDocTable(StringTable.ars(), true);
        int noteColumn = table.Head.Length - 1;
        List<EnPoleRecord> poles = PoleLayout.AllPoles(database, transaction);
        KlPlan plan = CableLayout.Plan(database, transaction, settings);
        double trenchM = 0;
        double pipeM = 0;
        double riseM = 0;
        double cableM = 0;
        SortedSet<double> reserves = new SortedSet<double>();
        Dictionary<string, string> legend = new Dictionary<string, string>(StringComparer.Ordinal);
        List<KlLineRecord> lines = PoleLayout.AllLines(database, transaction);
        // Auto phase names are gathered from every line that has no from-pole. When two root
        // computations return the same object id, the later value wins.
        state.auto = new Dictionary<ObjectId, string>();
        foreach (KlLineRecord root in lines.Where(DelegateCache.Instance.HasNoFromPole))
        {
            foreach (KeyValuePair<ObjectId, string> pair
                in EnCalc.ComputeAutoPhases(transaction, root, lines, poles, settings))
            {
                state.auto[pair.Key] = pair.Value;
            }
        }
        // starred starts false and is passed by ref to ResolvePhaseName. When it ends true, an
        // extra note and a warning are added.
        state.starred = false;
        foreach (KlLineRecord line in lines)
        {
            double reserve = CableLayout.ReservePercent(settings, reference.Norms, line);
            reserves.Add(reserve);
            EnLineData data = PoleLayout.Data(line);
            List<PoleLayout.Segment> segments = PoleLayout.Segments(transaction, line, poles, settings);
            // A line missing from the plan gets no pipe segments and zero extra length.
            KlLineRecord planLine = plan.Lines.FirstOrDefault(candidate => candidate.Id == line.Id);
            int firstRow = table.Rows.Count;
            for (int i = 0; i < segments.Count; i++)
            {
                PoleLayout.Segment segment = segments[i];
                string[] row = CableLayout.EmptyRow(table);
                if (i == 0)
                {
                    row[0] = line.Name;
                }
                row[1] = segment.FromText;
                row[2] = segment.ToText;
                // Rise at the start comes from the from-pole, or from the line's RiseStartM when
                // there is none. A segment with no to-pole adds no end rise.
                double riseFrom = segment.From?.RiseM ?? data.RiseStartM;
                double riseTo = segment.To?.RiseM ?? 0;
                List<(string, string, double)> pipes = planLine == null
                    ? new List<(string, string, double)>()
                    : CableLayout.PipeSegments(plan, planLine, segment.FromM, segment.ToM);
                double extra = planLine == null
                    ? 0
                    : CableLayout.ExtraPieceLengthM(plan, planLine, segment.FromM, segment.ToM);
                CableLayout.FillPipeCells(row, segment.PlanM, pipes, riseFrom + riseTo, extra, legend);
                string cableText = reference.Cable(line.Mark)?.Text(line.Cores, segment.Section)
                    ?? line.Mark + StringTable.GetString53() + line.Cores + StringTable.Pk() + segment.Section;
                (row[8], row[9]) = CableLayout.SplitCableLabel(reference, line.Mark, cableText);
                row[10] = App.Num(segment.CableM, StringTable.qB());
                row[15] = ResolvePhaseName(segment.To, data, ref state);
                // Extra length up to 0.005 m is treated as zero for the note, so rounding
                // leftovers are not shown.
                if (extra > 0.005)
                {
                    row[noteColumn] = StringTable.arT() + App.Num(extra, StringTable.qB()) + StringTable.SU();
                }
                table.Rows.Add(row);
                // Trench length is plan length minus pipe and extra lengths, floored at 0. For
                // example, plan 50, pipes 12 and extra 3 give 35.
                trenchM += Math.Max(0, segment.PlanM - pipes.Sum(pipe => pipe.Item3) - extra);
                pipeM += pipes.Sum(pipe => pipe.Item3);
                // Extra length is counted with the rises, matching its removal from the trench.
                riseM += riseFrom + riseTo + extra;
                cableM += segment.CableM;
            }
            if (segments.Count > 0)
            {
                // The sum of this line's segment cable lengths goes only on the line's first row.
                table.Rows[firstRow][14] = App.Num(segments.Sum(segment => segment.CableM), StringTable.qB());
            }
        }
        string[] total = CableLayout.EmptyRow(table);
        total[0] = StringTable.art();
        total[3] = App.Num(trenchM, StringTable.qB());
        total[6] = pipeM > 0.005 ? App.Num(pipeM, StringTable.qB()) : StringTable.GetString30();
        total[7] = App.Num(riseM, StringTable.qB());
        // The grand cable total fills both the segment length column and the per-line total
        // column.
        total[10] = total[14] = App.Num(cableM, StringTable.qB());
        table.Rows.Add(total);
        table.Bold.Add(table.Rows.Count - 1);
        // Reserve percentages are listed as a sorted set of distinct values across lines. With no
        // lines an empty string is used.
        table.Notes.Add(StringTable.arU()
            + (reserves.Count > 0
                ? StringTable.GetString53() + string.Join(StringTable.Fc(), reserves.Select(DelegateCache.Instance.FormatMeters2)) + StringTable.Text1024()
                : StringTable.GetString30())
            + StringTable.aru());
        table.Notes.Add(StringTable.arV());
        string legendText = CableLayout.FormatLegend(legend);
        if (legendText != null)
        {
            table.Notes.Add(legendText);
        }
        if (state.starred)
        {
            table.Notes.Add(StringTable.arv());
            table.Warnings.Add(StringTable.arW());
        }
        table.Notes.Add(StringTable.arw());
        return table;
    }

    /// <summary>
    /// Delegates to BuildPoleEntry with the same database, transaction and settings.
    /// </summary>
    internal static PoleEntry GetPoleSpec(
        Database database, Transaction transaction, ProjectSettings settings)
    {
        return BuildPoleEntry(database, transaction, settings);
    }
}
