/*
 * Builds three diagnostic text reports about cable lines that have a reserve line. Each export
 * writes its StringBuilder to a UTF-8 file with a byte-order mark in the TEMP folder, falling back
 * to the system temp path, and shows the path. ExportSectionReport takes the first such line in
 * natural name order and samples its gap to the reserve to choose stations. It inserts trench
 * sections to the right of the drawing extents and logs their stored values. ExportTrenchReport
 * logs a split, trench members, selected checks, paired lines and the stretches where lines run
 * near their reserve. ExportPairingLog times helper steps on at most three snap groups and
 * compares measurement counts against a baseline.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Сечения траншеи для первой линии с резервом: три станции вдоль линии,
    /// вставка сечений правее чертежа, отчёт во временную папку.</summary>
    private static void ExportSectionReport()
    {
        Database db = Doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        // When the settings give no meters-per-unit value, drawing units are treated as meters.
        double toMeters = settings.MetersPerUnit ?? 1d;
        StringBuilder log = new StringBuilder();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            KlPlan plan = CableLayout.Plan(db, tr, settings);
            // Lines accepted by PoleLayout.IsLine are excluded. The natural name ordering makes
            // the choice repeatable, so "L2" is picked before "L10".
            KlLineRecord line = plan.Lines
                .Where(l => !l.ReserveId.IsNull && !PoleLayout.IsLine(l))
                .OrderBy(l => l.Name, NaturalComparer.Instance)
                .FirstOrDefault();
            // When no line qualifies, only this message is logged, but the transaction is still
            // committed and the file is still written.
            if (line == null)
            {
                log.AppendLine(StringTable.GetString16616());
            }
            else
            {
                KlLineRecord pairRec = plan.Line(line.ReserveId);
                log.AppendLine(StringTable.PairPrefix() + line.Name + StringTable.PairSeparator() + pairRec.Name +
                    StringTable.GetString16617() + CableLayout.PairCatI(line, pairRec));
                // The context holds both records so that ContainsBothNames can filter the check
                // rows. Each logged row must have at least four columns.
                LinePairContext pairContext = new LinePairContext { line = line, pairRec = pairRec };
                foreach (string[] row in CableLayout.Checks(db, tr, settings).Rows
                    .Where(pairContext.ContainsBothNames))
                {
                    log.AppendLine(StringTable.GetString16618() + row[2] + StringTable.FieldSeparator() + row[3]);
                }
                Polyline linePl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
                Polyline pairPl = (Polyline)tr.GetObject(pairRec.Id, OpenMode.ForRead);
                double widest = 0d;
                double widestAt = 0d;
                // Samples from 4 m to 4 m before the end, in 1 m steps. For a 20 m line that gives
                // stations 4 to 15, or 12 samples. Lines of 8 m or less skip the loop, so widestAt
                // stays 0.
                for (double dist = settings.ToUnits(4d); dist < linePl.Length - settings.ToUnits(4d); dist += settings.ToUnits(1d))
                {
                    Point3d point = linePl.GetPointAtDist(dist);
                    double gap = point.DistanceTo(pairPl.GetClosestPointTo(point, false));
                    // Gaps of 3 m or more are ignored. The strict comparison keeps the first
                    // station when two gaps are equal.
                    if (gap > widest && gap < settings.ToUnits(3d))
                    {
                        widest = gap;
                        widestAt = dist;
                    }
                }
                // Sections are stacked from a point to the right of the drawing's upper-right
                // extent, offset by CoaxialDupM converted to units.
                Point3d origin = new Point3d(db.Extmax.X + settings.ToUnits(CoaxialDupM), db.Extmax.Y, 0d);
                int placed = 0;
                // Three stations are used: the midpoint, the widest sampled gap under 3 m, and 3.5
                // m from the start. Their order sets their order in the stack.
                foreach (double station in new[] { linePl.Length / 2d, widestAt, settings.ToUnits(3.5) })
                {
                    // If no parallel station is found, the original station is used.
                    double parallel = KlSection.ParallelStation(linePl, pairPl, station, settings) ?? station;
                    Point3d at = linePl.GetPointAtDist(parallel);
                    Ixdavel.Core.Kl.TrenchSegment segment = KlSection.SegmentAt(
                        plan, line.Id, parallel * toMeters, out TrenchSettings trenchSettings, out string why);
                    if (segment == null)
                    {
                        log.AppendLine(StringTable.NoSegmentPrefix() +
                            (station * toMeters).ToString(StringTable.NumberFormat()) + StringTable.NameSeparator() + why);
                        continue;
                    }
                    Ixdavel.Core.Kl.TrenchSection section = KlSection.Build(
                        tr, plan, segment, trenchSettings, at, settings, default(ObjectId));
                    KlSection.Pair pair = KlSection.PairAt(
                        tr, plan, line.Id, at, segment, settings, 3d, out string pairWarning);
                    if (pairWarning.Length > 0)
                    {
                        section.Warnings.Add(pairWarning);
                    }
                    double scale = settings.ToUnits(0.001) * KlSection.PlanScale(settings) / CoaxialDupM;
                    // Each placed section sits 60 m below the previous one, so the third one lands
                    // at origin.Y minus 120 m in units.
                    Point3d insertAt = origin + new Vector3d(0d, -placed * settings.ToUnits(60d), 0d);
                    placed++;
                    // The override is zero only for the duration of Insert. The finally block
                    // restores null even if Insert throws.
                    AcadTools.DrawingMath.Override = 0d;
                    ObjectId inserted;
                    try
                    {
                        inserted = KlSection.Insert(db, tr, section, insertAt, scale, 20, settings,
                            segment.TrenchId, true, pair, at, line.Id, null);
                    }
                    finally
                    {
                        AcadTools.DrawingMath.Override = null;
                    }
                    // Reads the values stored on the inserted object. Only the four section keys
                    // are logged.
                    Dictionary<string, string> stored = NzStore.Read(tr, tr.GetObject(inserted, OpenMode.ForRead));
                    string pairText = pair != null
                        ? pair.AxisMm.ToString(StringTable.GetString342()) + StringTable.GetString16621() +
                          KlSection.PairClearMm(section, pair).ToString(StringTable.GetString342()) +
                          StringTable.MillimetersSuffix()
                        : StringTable.NoPairText();
                    log.AppendLine(StringTable.GetString16619() + (station * toMeters).ToString(StringTable.NumberFormat()) +
                        StringTable.GetString16620() + (parallel * toMeters).ToString(StringTable.NumberFormat()) +
                        StringTable.NameSeparator() + segment.Title + StringTable.PairInfoPrefix() + pairText +
                        StringTable.GetString16622() + string.Join(", ", stored
                            .Where(kv => kv.Key == StringTable.SectionKeyA() || kv.Key == StringTable.SectionKeyB() ||
                                kv.Key == StringTable.SectionKeyC() || kv.Key == StringTable.SectionKeyD())
                            .Select(kv => kv.Key + StringTable.KeyValueSeparator() + kv.Value)));
                    // Logs the rectangle the section occupies: 30 m to each side, 28 m below and 8
                    // m above the insert point. The counter has already been incremented, so boxes
                    // are numbered from 1.
                    log.AppendLine(StringTable.BoxPrefix() + FormatSpan(insertAt.X - settings.ToUnits(30d)) +
                        StringTable.GetString149() + FormatSpan(insertAt.Y - settings.ToUnits(28d)) +
                        StringTable.GetString150() + FormatSpan(insertAt.X + settings.ToUnits(30d)) +
                        StringTable.GetString149() + FormatSpan(insertAt.Y + settings.ToUnits(8d)) +
                        StringTable.GetString16623() + placed);
                }
                // Resets the UCS to world and removes any view twist. Any failure while changing
                // the view is ignored, so the report is still written.
                Doc.Editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
                try
                {
                    ViewTableRecord view = Doc.Editor.GetCurrentView();
                    view.ViewTwist = 0d;
                    Doc.Editor.SetCurrentView(view);
                }
                catch
                {
                }
            }
            tr.Commit();
        }
        string folder = Environment.GetEnvironmentVariable("TEMP");
        if (folder == null || folder.Length == 0)
        {
            folder = Path.GetTempPath();
        }
        // WriteAllText replaces any earlier report with the same name.
        File.WriteAllText(Path.Combine(folder, StringTable.GetString16624()), log.ToString(), new UTF8Encoding(true));
        App.Message(StringTable.GetString16625() + Path.Combine(folder, StringTable.GetString16624()));
    }

    /// <summary>Разбиение первой пары с резервом, траншеи с членами, проверки и места сближения
    /// линии с резервом; отчёт во временную папку.</summary>
    private static void ExportTrenchReport()
    {
        Database db = Doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        StringBuilder log = new StringBuilder();
        List<ObjectId> lines;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Line ids are collected in a short transaction. Each line then gets its own
            // transaction for ComputeSplit.
            lines = CableLayout.AllLines(db, tr)
                .Where(l => !l.ReserveId.IsNull)
                .Select(l => l.Id)
                .ToList();
            tr.Commit();
        }
        foreach (ObjectId lineId in lines)
        {
            PairSplit split;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The loop stops at the first line whose split is not null, so at most one split
                // and reserve note are logged. If every split is null, this part of the report is
                // empty.
                split = ComputeSplit(db, tr, settings, new[] { lineId }, 1d);
                tr.Commit();
            }
            if (split != null)
            {
                log.AppendLine(StringTable.GetString16626() + split.Text);
                // BuildReserveNote is given the database rather than a transaction and is called
                // after the split transaction is committed.
                log.AppendLine(StringTable.GetString16627() + BuildReserveNote(db, settings, new[] { lineId }, 1));
                break;
            }
        }
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            KlPlan plan = CableLayout.Plan(db, tr, settings);
            PlanHolder planHolder = new PlanHolder { plan = plan };
            // Only trenches with at least one member are listed, with member names resolved
            // through the plan holder.
            foreach (TrenchRecord trench in plan.Trenches.Where(t => t.Members.Count > 0))
            {
                log.AppendLine(StringTable.TrenchPrefix() + CableLayout.TrenchShown(plan, trench) +
                    StringTable.NameSeparator() + string.Join(", ", trench.Members.Select(planHolder.GetPlanLineName)));
            }
            // Keeps check rows whose fourth column contains either of the two table strings.
            foreach (string[] row in CableLayout.Checks(db, tr, settings).Rows
                .Where(r => r[3].Contains(StringTable.GetString16632()) || r[3].Contains(StringTable.GetString16633())))
            {
                log.AppendLine(StringTable.CheckPrefix() + row[1] + StringTable.CheckSeparator() + row[2] +
                    StringTable.FieldSeparator() + row[3]);
            }
            LineNameLoader nameLoader = new LineNameLoader { Transaction = tr };
            // Names of the ids from CollectPairedLineIds are loaded inside the current
            // transaction.
            log.AppendLine(StringTable.GetString16628() +
                string.Join(", ", CollectPairedLineIds(db, tr, settings).Select(nameLoader.LoadLineName)));
            // Handles are compared as strings, not as numbers, so a mutually linked pair is
            // reported once. For example, "100" sorts before "FF", so the line with handle "100"
            // reports the pair.
            foreach (KlLineRecord line in plan.Lines.Where(l => !l.ReserveId.IsNull &&
                string.CompareOrdinal(CableLayout.HandleOf(l.Id), CableLayout.HandleOf(l.ReserveId)) < 0))
            {
                Polyline linePl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
                Polyline reservePl = (Polyline)tr.GetObject(line.ReserveId, OpenMode.ForRead);
                double toMeters = settings.MetersPerUnit ?? 1d;
                // Each returned range is a distance pair along the line in drawing units. It is
                // converted to meters and logged together with the line's total length.
                foreach ((double from, double to) in KlStack.Near(linePl, reservePl, settings.ToUnits(0.99),
                    settings.ToUnits(0.25), settings.ToUnits(0.5), settings.ToUnits(5d)))
                {
                    log.AppendLine(StringTable.LinePrefix() + line.Name + StringTable.GetString16629() +
                        (from * toMeters).ToString(StringTable.NumberFormat()) + StringTable.RangeSeparator() +
                        (to * toMeters).ToString(StringTable.NumberFormat()) + StringTable.OfSeparator() +
                        (linePl.Length * toMeters).ToString(StringTable.NumberFormat()));
                }
            }
            tr.Commit();
        }
        string folder = Environment.GetEnvironmentVariable("TEMP");
        if (folder == null || folder.Length == 0)
        {
            folder = Path.GetTempPath();
        }
        File.WriteAllText(Path.Combine(folder, "ixdavel-direction.txt"), log.ToString(), new UTF8Encoding(true));
        App.Message("Направляющая: " + Path.Combine(folder, "ixdavel-direction.txt"));
    }

    /// <summary>Замеры дохвата для первых трёх групп линий с резервом; отчёт во временную папку.</summary>
    private static void ExportPairingLog()
    {
        Database db = Doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        StringBuilder log = new StringBuilder();
        int failed = 0;
        List<ObjectId> lines;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            // Ordering by natural name decides which line seeds each group and which three groups
            // are measured.
            lines = CableLayout.AllLines(db, tr)
                .Where(l => !l.ReserveId.IsNull)
                .OrderBy(l => l.Name, NaturalComparer.Instance)
                .Select(l => l.Id)
                .ToList();
            tr.Commit();
        }
        // The done set stops a line already gathered into an earlier group from seeding a new one.
        // Once three groups are checked, the remaining lines are skipped.
        HashSet<ObjectId> done = new HashSet<ObjectId>();
        int checkedSets = 0;
        foreach (ObjectId lineId in lines)
        {
            if (done.Contains(lineId) || checkedSets >= 3)
            {
                continue;
            }
            List<KlLineRecord> set;
            KlLineRecord lead;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                set = CollectSnapLines(db, tr, settings, new List<ObjectId> { lineId }, null, out lead);
                tr.Commit();
            }
            foreach (KlLineRecord member in set)
            {
                // Members are marked done even when the group is rejected just below.
                done.Add(member.Id);
            }
            // A group is measured only if it has a lead, at least two lines and at least one main
            // line.
            if (lead == null || set.Count < 2 || !set.Any(l => l.IsMain))
            {
                continue;
            }
            checkedSets++;
            log.AppendLine("БЛИЗНЕЦ: " + string.Join(", ", set.Select(l => l.Name)) + " — стояк " + lead.Name);
            // The same reporter and the same ExportState are passed by reference to all four
            // BuildReport calls, so state carries from one measurement to the next.
            LeadTrenchReporter reporter = new LeadTrenchReporter { set = set, lead = lead };
            ExportState exportState = new ExportState { db = db, Settings = settings, Log = log };
            // This first measurement is the baseline: its count and reads are what the later steps
            // are compared against.
            log.AppendLine("замер: " + reporter.BuildReport(out int axesCount, out int axesReads, out _, ref exportState));
            // The timing includes SyncDrawingLayers as well as DescribeLeadRun.
            Stopwatch sw = Stopwatch.StartNew();
            string fit = DescribeLeadRun(db, settings, set.Select(l => l.Id).ToList(), lead.Id);
            SyncDrawingLayers(db, settings);
            log.AppendLine("дохват ВСЕ=" + sw.ElapsedMilliseconds + "мс " + fit);
            log.AppendLine("замер: " + reporter.BuildReport(out int fitCount, out int fitReads, out _, ref exportState));
            sw.Restart();
            string link = BuildReserveNote(db, settings, new[] { lineId }, 1);
            log.AppendLine("дохват ТРАССА=" + sw.ElapsedMilliseconds + "мс " + link);
            log.AppendLine("замер: " + reporter.BuildReport(out int linkCount, out int linkReads, out int linkProbes, ref exportState));
            // The group is collected again after the lead run and reserve note, so its membership
            // and lead can differ from the first collection.
            List<KlLineRecord> scoped;
            KlLineRecord scopedLead;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                scoped = CollectSnapLines(db, tr, settings, new List<ObjectId> { lineId }, null, out scopedLead);
                tr.Commit();
            }
            sw.Restart();
            // Without a lead, a fixed table string replaces the run description.
            string scopedFit = scopedLead == null
                ? StringTable.GetString30()
                : DescribeLeadRun(db, settings, scoped.Select(l => l.Id).ToList(), scopedLead.Id);
            SyncDrawingLayers(db, settings);
            log.AppendLine("дохват ТРАССЫ=" + sw.ElapsedMilliseconds + "мс стояков=" + scoped.Count +
                " стояк=" + scopedLead?.Name + StringTable.ResultSeparator() + scopedFit);
            log.AppendLine("замер: " + reporter.BuildReport(out int scopeCount, out int scopeReads, out _, ref exportState));
            // The group passes only if all of these hold: each later count matches its expected
            // value (1, 2, 1), each later read count does not exceed the baseline, the reserve
            // note is non-empty and the link step made no probes. For example, axesReads 5 with
            // fitReads 6 fails.
            bool ok = fitCount == 1 && fitReads <= axesReads && link.Length > 0 &&
                linkCount == 2 && linkReads <= axesReads && linkProbes == 0 &&
                scopeCount == 1 && scopeReads <= axesReads;
            log.AppendLine(ok
                ? "ИТОГ=ПРИЛИПАЕТ"
                : StringTable.GetString16643() + axesCount + StringTable.ValueSeparator() + fitCount +
                  StringTable.ValueSeparator() + linkCount + StringTable.ValueSeparator() + scopeCount +
                  StringTable.GetString16644() + axesReads + StringTable.ValueSeparator() + fitReads +
                  StringTable.ValueSeparator() + linkReads + StringTable.ValueSeparator() + scopeReads +
                  StringTable.GetString16645() + linkProbes);
            // Each failing group is counted so the summary can report failures out of the number
            // checked.
            if (!ok)
            {
                failed++;
            }
        }
        // The summary has three outcomes: no group checked, all checked groups passed, or the
        // number failed out of the number checked.
        log.AppendLine(checkedSets == 0
            ? StringTable.GetString16649()
            : failed == 0
                ? StringTable.GetString16648()
                : StringTable.GetString16647() + failed + StringTable.OfSeparator() + checkedSets + StringTable.SummaryEnd());
        string folder = Environment.GetEnvironmentVariable("TEMP");
        if (folder == null || folder.Length == 0)
        {
            folder = Path.GetTempPath();
        }
        File.WriteAllText(Path.Combine(folder, "ixdavel-units.txt"), log.ToString(), new UTF8Encoding(true));
        App.Message("Отчёт: " + Path.Combine(folder, "ixdavel-units.txt"));
    }
}
