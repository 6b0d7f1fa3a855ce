/*
 * Runs self-test and diagnostic commands for how the load of a two-input distribution board is
 * split between its two incoming cable lines, and formats the results. CollectPeakLoads sets up
 * the network inputs, calculates each input, and records the heaviest segment leaving each named
 * line, grouped by mode. The two commands edit bus numbers, board input modes and emergency
 * powers, read the peaks back after each step, and write a UTF-8 report file. Both commands rely
 * on NetCalc.Substations, which NetCalc.CalculateAll refills on each call. ApplyBusAndWorkChanges,
 * FormatComparison and DescribeSchemeLines write and describe bus and work-input assignments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Mode → line → (kW, A) of the most loaded segment leaving each named line.
    /// Only a strictly greater current replaces an earlier value.
    /// </summary>
    internal static Dictionary<string, Dictionary<string, (double Kw, double Current)>> CollectPeakLoads(
        Database db, Transaction tr, ProjectSettings settings, IEnumerable<string> lineNames)
    {
        // The plan is built once, and every input and line lookup below is resolved against it, so
        // the inputs and the lines share one layout snapshot.
        var plan = CableLayout.Plan(db, tr, settings);
        var names = lineNames.ToList();
        // One calculator is reused for every input. It does not depend on which input is being
        // processed.
        var calculator = new Ixdavel.Core.Calc.NetworkCalculator(NetCalc.Reference);
        var result = new Dictionary<string, Dictionary<string, (double Kw, double Current)>>(System.StringComparer.Ordinal);
        foreach (var input in CableLayout.BuildInputs(db, tr, settings, plan))
        {
            // A post-emergency input gets its mode key from the first capture group of the
            // StringTable.BxP() pattern applied to its line name. If the pattern does not match,
            // the group value is an empty string, and FormatPeakTable gives that case its own
            // label.
            var mode = input.PostEmergency
                ? System.Text.RegularExpressions.Regex.Match(input.LineName, StringTable.BxP()).Groups[1].Value
                : StringTable.GetString30();
            var calc = calculator.Calculate(input);
            foreach (var name in names)
            {
                // The line is matched case-insensitively. The result is still keyed by the
                // caller's spelling of the name, using an ordinal comparer.
                var line = plan.Lines.FirstOrDefault(l => name.Equals(l.Name, System.StringComparison.OrdinalIgnoreCase));
                if (line == null) continue;
                // Calculation nodes are tied to cable lines through a tag made of "КЛ:" plus the
                // line's handle. A line with no such node in this input is skipped.
                var node = input.Nodes.FirstOrDefault(k => k.Tag == "КЛ:" + CableLayout.HandleOf(line.Id));
                if (node == null) continue;
                // Only the first segment that starts at the line's node is taken as the load
                // leaving that line.
                var segment = calc.Segments.FirstOrDefault(s => s.FromId == node.Id);
                if (segment == null) continue;
                if (!result.TryGetValue(mode, out var byLine)) result[mode] = byLine = new(System.StringComparer.Ordinal);
                // Ties keep the earlier value. For example, currents of 12.0, 12.0 and then 15.5 A
                // across the inputs leave 15.5 A and its kW.
                if (!byLine.TryGetValue(name, out var current) || segment.CurrentA > current.Current)
                    byLine[name] = (segment.Load.Kw, segment.CurrentA);
            }
        }
        return result;
    }

    /// <summary>
    /// Writes its report even when a check fails. Any exception, including the one raised for
    /// collected problems, is appended to the report instead of being shown directly.
    /// </summary>
    [CommandMethod("NZ_SELFTEST_P182")]
    public void SelfTestP182()
    {
        var doc = Doc;
        var db = doc.Database;
        var sb = new StringBuilder();
        try
        {
            var problems = new List<string>();
            var settings = ProjectSettings.Load(db);
            string[] names = { StringTable.aIK(), StringTable.BIW() };
            ObjectId vruId;
            double emKw;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // First throws if no line has this name. The catch below then records that throw
                // as the test outcome.
                var first = CableLayout.AllLines(db, tr).First(l => l.Name == StringTable.aIK());
                var second = CableLayout.AllLines(db, tr).First(l => l.Name == StringTable.BIW());
                // The test needs both lines to end at the same board. If their end ids differ, the
                // board stays null and the next line throws.
                var vru = first.EndId != second.EndId ? null : DistributionBoard.Read(tr, first.EndId);
                if (vru == null) throw new System.InvalidOperationException(StringTable.Bxp());
                vruId = vru.Id;
                // The expected full load is the board's consumer load, using the project's load
                // method and growth percent. The later checks compare line loads against this
                // value.
                emKw = new Ixdavel.Core.Calc.NetworkCalculator(NetCalc.Reference)
                    .Load(vru.Consumers, settings.LoadMethod, settings.GrowthPercent).Kw;
                first.Bus = 1; CableLayout.WriteLine(tr, first);
                second.Bus = 2; CableLayout.WriteLine(tr, second);
                // Committing here makes the bus assignments visible to the later reads, which each
                // run in their own transactions.
                tr.Commit();
            }

            var normalLoads = LoadNamedValues(ref db, ref names);
            sb.AppendLine(StringTable.BxQ() + LookupValue(normalLoads, StringTable.GetString30(), StringTable.aIK()).ToString(StringTable.qB())
                          + StringTable.Bxq() + LookupValue(normalLoads, StringTable.GetString30(), StringTable.BIW()).ToString(StringTable.qB())
                          + StringTable.BxR() + emKw.ToString(StringTable.qB()) + StringTable.Bxr());
            // In normal operation the whole board load should sit on the first line, and the
            // second line should carry zero.
            if (!IsNearlyEqual(LookupValue(normalLoads, StringTable.GetString30(), StringTable.aIK()), emKw) ||
                !IsNearlyEqual(LookupValue(normalLoads, StringTable.GetString30(), StringTable.BIW()), 0)) problems.Add(StringTable.BxS());

            // Switching the board to the StringTable.GetString65() mode with work input 2 should
            // move the normal load to the second line. Each post-emergency mode, keyed by a line
            // name, should put the full load on the other line.
            UpdateVruRecord(v => { v.InputMode = StringTable.GetString65(); v.WorkInput = 2; }, ref db, ref vruId);
            var input2Loads = LoadNamedValues(ref db, ref names);
            sb.AppendLine(StringTable.Bxs() + LookupValue(input2Loads, StringTable.GetString30(), StringTable.aIK()).ToString(StringTable.qB())
                          + StringTable.BxT() + LookupValue(input2Loads, StringTable.GetString30(), StringTable.BIW()).ToString(StringTable.qB())
                          + StringTable.Bxt() + LookupValue(input2Loads, StringTable.BIW(), StringTable.aIK()).ToString(StringTable.qB())
                          + StringTable.BxU() + LookupValue(input2Loads, StringTable.aIK(), StringTable.BIW()).ToString(StringTable.qB())
                          + StringTable.Xj());
            if (!IsNearlyEqual(LookupValue(input2Loads, StringTable.GetString30(), StringTable.aIK()), 0) ||
                !IsNearlyEqual(LookupValue(input2Loads, StringTable.GetString30(), StringTable.BIW()), emKw) ||
                !IsNearlyEqual(LookupValue(input2Loads, StringTable.BIW(), StringTable.aIK()), emKw) ||
                !IsNearlyEqual(LookupValue(input2Loads, StringTable.aIK(), StringTable.BIW()), emKw)) problems.Add(StringTable.Bxu());

            var stg = ProjectSettings.Load(db);
            var oldG = stg.GrowthPercent;
            stg.GrowthPercent = 30; stg.Save(db);
            // The emergency powers of 20 and 15 kW, with a total of 30 kW, drive the expected
            // values below: 15 on the second line in normal mode and 30 on each post-emergency
            // line.
            UpdateVruRecord(v => { v.InputMode = StringTable.GetString300(); v.Em1Kw = 20; v.Em2Kw = 15; v.EmTotalKw = 30; }, ref db, ref vruId);
            var emergencyLoads = LoadNamedValues(ref db, ref names);
            double? participation;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // CalculateAll refreshes the shared NetCalc.Substations list that the following
                // queries read.
                NetCalc.CalculateAll(db, tr, ProjectSettings.Load(db));
                participation = NetCalc.Substations.SelectMany(cs => cs.Consumers)
                    .FirstOrDefault(c => c.Name == StringTable.aIL())?.ParticipationK;
                var allKp = string.Join(StringTable.Fc(), NetCalc.Substations.Select(cs => cs.Name));
                // True when exactly one substation has any consumers. This choice decides which of
                // the two flat checks applies.
                var one = NetCalc.Substations.Count(cs => cs.Consumers.Any()) == 1;
                var flats = NetCalc.Substations.SelectMany(cs => cs.Consumers)
                    .Where(c => c.Name.Contains(StringTable.UG())).ToList();
                sb.AppendLine(StringTable.BxV() + (one ? StringTable.BxW() : StringTable.Bxv()) + StringTable.vd() + allKp);
                bool failed;
                // With several populated substations, no flat consumer may contain the
                // StringTable.Uh() text. With one, there must be exactly one flat consumer, with
                // 30 kW and a name containing StringTable.Bxw().
                if (!one) failed = flats.Any(c => c.Name.Contains(StringTable.Uh()));
                else failed = flats.Count != 1 || flats[0].PowerKw != 30 || !flats[0].Name.Contains(StringTable.Bxw());
                if (failed) problems.Add(StringTable.BxX());
                tr.Commit();
            }
            sb.AppendLine(StringTable.Bxx() + LookupValue(emergencyLoads, StringTable.GetString30(), StringTable.aIK()).ToString(StringTable.qB())
                          + StringTable.BxT() + LookupValue(emergencyLoads, StringTable.GetString30(), StringTable.BIW()).ToString(StringTable.qB())
                          + StringTable.BxU() + LookupValue(emergencyLoads, StringTable.aIK(), StringTable.BIW()).ToString(StringTable.qB())
                          + StringTable.Bxt() + LookupValue(emergencyLoads, StringTable.BIW(), StringTable.aIK()).ToString(StringTable.qB())
                          + StringTable.BxY() + participation);
            // The participation factor is compared exactly to 0.8. A missing consumer gives null,
            // which becomes 0 and fails the check.
            if (!IsNearlyEqual(LookupValue(emergencyLoads, StringTable.GetString30(), StringTable.aIK()), CoaxialDupM) ||
                !IsNearlyEqual(LookupValue(emergencyLoads, StringTable.GetString30(), StringTable.BIW()), 15) ||
                !IsNearlyEqual(LookupValue(emergencyLoads, StringTable.aIK(), StringTable.BIW()), 30) ||
                !IsNearlyEqual(LookupValue(emergencyLoads, StringTable.BIW(), StringTable.aIK()), 30) ||
                participation.GetValueOrDefault() != 0.8) problems.Add(StringTable.Bxy());
            stg = ProjectSettings.Load(db); stg.GrowthPercent = oldG; stg.Save(db);

            // The test expects EmProblem to return null when the emergency figures are consistent.
            // A total of 40 or 10 against parts of 20 and 15 must each return a message, while 30
            // must not.
            var tooHighTotalProblem = DistributionBoard.EmProblem(20, 15, 40, true);
            var tooLowTotalProblem = DistributionBoard.EmProblem(20, 15, 10, true);
            var inRangeTotalProblem = DistributionBoard.EmProblem(20, 15, 30, true);
            UpdateVruRecord(v => { v.Em1Kw = null; v.Em2Kw = null; v.EmTotalKw = null; v.EmCos = null; }, ref db, ref vruId);
            bool unambig;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // After the emergency powers are cleared, the check table must contain a row whose
                // fourth column equals StringTable.UM().
                unambig = CableLayout.Checks(db, tr, ProjectSettings.Load(db)).Rows.Any(r => r[3] == StringTable.UM());
                tr.Commit();
            }
            sb.AppendLine(StringTable.BxZ() + tooHighTotalProblem + StringTable.Bxz() + tooLowTotalProblem + StringTable.BYA()
                          + (inRangeTotalProblem ?? StringTable.BYa()) + StringTable.BYB() + (unambig ? StringTable.BYC() : StringTable.BYb()));
            if (tooHighTotalProblem == null || tooLowTotalProblem == null || inRangeTotalProblem != null || !unambig) problems.Add(StringTable.BYc());

            // Resets the board's input mode to empty after the scenarios have run.
            UpdateVruRecord(v => v.InputMode = string.Empty, ref db, ref vruId);

            // All problems are collected first and then raised together, so a single report lists
            // every failed check. The success marker is appended only when the list is empty.
            if (problems.Count > 0) throw new System.InvalidOperationException(string.Join(StringTable.Nm(), problems));
            sb.AppendLine(StringTable.Ur());
        }
        catch (System.Exception ex) { sb.AppendLine(StringTable.US() + ex); }

        // The report goes to the folder named by the StringTable.UE() environment variable, or to
        // the temp folder if it is unset. UTF8Encoding(true) writes a byte-order mark.
        System.IO.File.WriteAllText(System.IO.Path.Combine(
            System.Environment.GetEnvironmentVariable(StringTable.UE()) ?? System.IO.Path.GetTempPath(), StringTable.BYD()),
            sb.ToString(), new System.Text.UTF8Encoding(true));
        // Success is detected by searching the report text for the StringTable.Ur() marker.
        doc.Editor.WriteMessage(StringTable.BYd() + (sb.ToString().Contains(StringTable.Ur()) ? StringTable.GetString337() : StringTable.aKv()) + StringTable.GetString63());
    }

    private static string FormatPeakTable(
        Dictionary<string, Dictionary<string, (double Kw, double Current)>> table,
        IReadOnlyList<string> lineNames)
    {
        var sb = new StringBuilder();
        // Modes are sorted ordinally, so the empty post-emergency key, if present, is listed
        // first.
        foreach (var mode in table.Keys.OrderBy(k => k, System.StringComparer.Ordinal))
            sb.AppendLine(StringTable.BYE() + (mode.Length == 0 ? StringTable.BYF() : StringTable.BYe() + mode) + StringTable.mV()
                          + string.Join(StringTable.Fc(), lineNames.Select(name =>
                                table[mode].TryGetValue(name, out var v) ? ((v.Kw == (int)v.Kw ? ((int)v.Kw).ToString() : v.Kw.ToString(StringTable.qB())) + StringTable.Bxn() + v.Current.ToString(StringTable.qB()) + StringTable.Bxo()) : StringTable.Ba())));
        return sb.ToString();
    }

    [CommandMethod("NZ_DIAG_P182B")]
    public void DiagP182B()
    {
        var doc = Doc;
        var db = doc.Database;
        var sb = new StringBuilder();
        try
        {
            var settings = ProjectSettings.Load(db);
            string[] allLines = [StringTable.UH(), StringTable.BxL(), StringTable.BYf(), StringTable.BYG()];
            // Every edit below happens inside this one transaction, which is aborted at the end.
            // CollectPeakLoads and CalculateAll see the uncommitted edits, but nothing is saved to
            // the drawing.
            var tr = db.TransactionManager.StartTransaction();
            try
            {
                sb.AppendLine(StringTable.BYg());
                // The first table is the baseline, taken before any edits.
                sb.Append(FormatPeakTable(CollectPeakLoads(db, tr, settings, allLines), allLines));

                // Both boards are set to the StringTable.GetString65() mode with opposite work
                // inputs, 1 and 2. The two lines are pointed at different source boards before the
                // second table is taken.
                var vru1 = FindVruByName(StringTable.BYH(), ref db, ref tr);
                vru1.InputMode = StringTable.GetString65(); vru1.WorkInput = 1;
                DistributionBoard.Write(db, tr, vru1, settings);
                var line1 = FindLineByName(StringTable.BYf(), ref db, ref tr);
                line1.VruFrom = StringTable.BYh(); CableLayout.WriteLine(tr, line1);
                var line2 = FindLineByName(StringTable.BYG(), ref db, ref tr);
                line2.VruFrom = StringTable.BYI(); CableLayout.WriteLine(tr, line2);
                var vru2 = FindVruByName(StringTable.BYi(), ref db, ref tr);
                vru2.InputMode = StringTable.GetString65(); vru2.WorkInput = 2;
                DistributionBoard.Write(db, tr, vru2, settings);
                sb.AppendLine(StringTable.BYJ());
                sb.Append(FormatPeakTable(CollectPeakLoads(db, tr, settings, allLines), allLines));
                NetCalc.CalculateAll(db, tr, settings);
                sb.AppendLine(StringTable.BYj() + string.Join(StringTable.Fc(),
                    NetCalc.Substations.Select(cs => cs.Name)));

                // Fresh records are fetched instead of reusing the earlier objects, then the first
                // board is switched to emergency mode with 70/20/80 kW and cos 0.85.
                vru1 = FindVruByName(StringTable.BYH(), ref db, ref tr);
                vru1.InputMode = StringTable.GetString300(); vru1.Em1Kw = 70; vru1.Em2Kw = 20; vru1.EmTotalKw = 80; vru1.EmCos = 0.85;
                DistributionBoard.Write(db, tr, vru1, settings);
                line1 = FindLineByName(StringTable.BYf(), ref db, ref tr);
                line1.VruFrom = StringTable.BYK(); CableLayout.WriteLine(tr, line1);
                vru2 = FindVruByName(StringTable.BYi(), ref db, ref tr);
                vru2.WorkInput = 1;
                DistributionBoard.Write(db, tr, vru2, settings);
                sb.AppendLine(StringTable.BYk());
                sb.Append(FormatPeakTable(CollectPeakLoads(db, tr, settings, allLines), allLines));

                var kl = FindLineByName(StringTable.UH(), ref db, ref tr);
                // Swapping the buses of the first two lines shows, through each substation's
                // BusSection, how the bus assignment carries into the calculated substations.
                kl.Bus = 2; CableLayout.WriteLine(tr, kl);
                var kl2 = FindLineByName(StringTable.BxL(), ref db, ref tr);
                kl2.Bus = 1; CableLayout.WriteLine(tr, kl2);
                NetCalc.CalculateAll(db, tr, settings);
                sb.AppendLine(StringTable.BYL() + string.Join(StringTable.Fc(),
                    NetCalc.Substations.Select(cs => $"{cs.Name}:{cs.BusSection}")));
                // Aborting discards every diagnostic edit. If an exception occurs earlier, the
                // finally block disposes the transaction without committing it.
                tr.Abort();
                sb.AppendLine(StringTable.Ur());
            }
            finally { tr.Dispose(); }
        }
        catch (System.Exception ex) { sb.AppendLine(StringTable.US() + ex); }

        System.IO.File.WriteAllText(System.IO.Path.Combine(
            System.Environment.GetEnvironmentVariable(StringTable.UE()) ?? System.IO.Path.GetTempPath(), StringTable.BYl()),
            sb.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage(StringTable.BYM());
    }

    internal static List<string> ApplyBusAndWorkChanges(Database db, Transaction tr, ProjectSettings settings, AcadTools.CableBalancer balancer,
        IReadOnlyDictionary<ObjectId, int> buses, IReadOnlyList<int> workInputs)
    {
        // Collects one human-readable entry per change actually made. Commit is left to the
        // caller's transaction.
        var changes = new List<string>();
        foreach (var cable in balancer.Cables)
            if (buses.TryGetValue(cable.Id, out int bus))
            {
                var line = CableLayout.ReadLine(tr, cable.Id);
                if (line != null && line.Bus != bus)
                {
                    changes.Add($"{line.Name}{StringTable.mV()}{line.Bus}{StringTable.sf()}{bus}{StringTable.BXf()}");
                    line.Bus = bus; CableLayout.WriteLine(tr, line);
                }
            }
        // Work inputs are paired with balancer work items by index, up to the shorter of the two
        // lists. Extra entries on either side are ignored.
        for (int index = 0; index < balancer.Works.Count && index < workInputs.Count; index++)
        {
            AcadTools.CableBalancer.WorkItem work = balancer.Works[index];
            if (workInputs[index] != work.Current)
            {
                var vru = DistributionBoard.Read(tr, work.VruId);
                if (vru != null)
                {
                    // A board with an empty input mode is first given the
                    // StringTable.GetString65() mode before its work input is changed.
                    if (vru.InputMode.Length == 0) vru.InputMode = StringTable.GetString65();
                    vru.WorkInput = workInputs[index];
                    DistributionBoard.Write(db, tr, vru, settings);
                    // Input numbers are 1-based. For example, a change from 1 to 2 reports
                    // Inputs[0] and then Inputs[1].
                    changes.Add($"{work.Name}{StringTable.BYm()}{work.Current}{StringTable.Text710()}{work.Inputs[work.Current - 1]}{StringTable.BYN()}{workInputs[index]}{StringTable.Text710()}{work.Inputs[workInputs[index] - 1]}{StringTable.dd()}");
                }
            }
        }
        return changes;
    }

    /// <summary>
    /// Joins the bus 1 and bus 2 summaries with the StringTable.Fc() separator. The optional bus
    /// and work maps are passed unchanged to both summaries.
    /// </summary>
    internal static string FormatComparison(AcadTools.CableBalancer balancer, SubstationResult first, SubstationResult second,
        IReadOnlyDictionary<ObjectId, int>? bus = null,
        IReadOnlyList<int>? work = null)
        => BuildBusSummary(1, first, balancer, bus, work) + StringTable.Fc() + BuildBusSummary(2, second, balancer, bus, work);

    private static string DescribeSchemeLines(Database db, TpRecord tp)
    {
        var tr = db.TransactionManager.StartTransaction();
        try
        {
            // The scheme's lines are sorted with NaturalComparer, so the output order does not
            // depend on the order in the plan.
            var list = EkScheme.LinesOf(CableLayout.Plan(db, tr, ProjectSettings.Load(db)), tp)
                               .OrderBy(l => l.Name, NaturalComparer.Instance).ToList();
            // The result lists each line as name/bus, then a separator, then the titles of the
            // distinct end boards. End ids with no readable board are left out.
            var text = string.Join(StringTable.GetString223(), list.Select(l => $"{l.Name}/{l.Bus}"))
                       + StringTable.Fc()
                       + string.Join(StringTable.GetString223(), list.Select(l => l.EndId).Distinct()
                                  .Select(id => DistributionBoard.Read(tr, id))
                                  .Where(v => v != null).Select(v => DistributionBoard.Title(v!)));
            tr.Commit();
            return text;
        }
        finally { tr.Dispose(); }
    }
}
