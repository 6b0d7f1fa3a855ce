/*
 * Supports the cable-plan commands in four ways: it records a laying mark across the cable lines
 * of a trench and reports the result, lists trench and line candidates near a picked point, probes
 * the whole plan at fixed shares of each trench and line to validate it, and lists unused items
 * and entities that refer to a given object. Each routine keeps its working state in a small
 * helper object (TrenchSearch, PlanChecker, PlanLabelFormatter, HandleLinkScan), which holds the
 * open transaction, the loaded plan and the unit scale. Lengths are converted between metres and
 * drawing units through MetersPerUnit. A missing value for MetersPerUnit counts as 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;

using static App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Measures every line along the trench span from `from` to `to`. Each tuple holds the
        /// record, its own end points pa and pb, and the start and end distances t and t2. Every
        /// line that is not near zero length gets a copy of `mark` and is written back through
        /// CableLayout.WriteLine in the caller's transaction. The returned text summarises the
        /// marked lines, shortfalls, zero-length spans and conflicting overlaps.
        /// </summary>
        internal static string BuildLayingReport(Database db, Transaction tr, ProjectSettings settings, ObjectId mainId,
                                         IEnumerable<ObjectId> lineIds, Point3d from, Point3d to, LayingMark mark)
        {
            var id = mainId;
            var mpu = settings.MetersPerUnit ?? 1.0;
            var extents = MeasureLinesAlong(tr, settings, id, lineIds, from, to);
            // A default tuple has a null Item1, so the trench length becomes 0 when the main line
            // is not among the measured lines.
            var main = extents.FirstOrDefault(t => t.Item1.Id == id);
            var trench = main.Item1 != null ? main.Item5 - main.Item4 : 0.0;
            var done = new List<string>();
            var exceeds = new List<string>();
            var zero = new List<string>();
            var overlaps = new List<string>();
            foreach (var (rec, pa, pb, t, t2) in extents)
            {
                // Spans under 0.1 are listed as zero-length and get no mark at all.
                if (t2 - t < 0.1) { zero.Add(rec.Name); continue; }
                // A line shorter than the trench by more than 0.1 is reported but still marked.
                // For example, with a trench of 50, a span of 49.8 is reported (49.8 < 49.9) and a
                // span of 49.95 is not.
                if (t2 - t < trench - 0.1)
                    exceeds.Add($"{rec.Name}{ShortLayingLead()}{App.Num(t2 - t, NumberFormat())}{ShortLayingOf()}{App.Num(trench, NumberFormat())}{ShortLayingTail()}");
                var pl = (Polyline)tr.GetObject(rec.Id, OpenMode.ForRead);
                foreach (var x in rec.Laying)
                {
                    // Existing mark ends are turned into distances along the line and scaled by
                    // mpu, so they can be compared with t and t2.
                    var s1 = CableLayout.DistAt(pl, x.Start) * mpu;
                    var s2 = CableLayout.DistAt(pl, x.End) * mpu;
                    // The overlap length is the smaller end minus the larger start. For a span of
                    // 10..30 and an existing mark at 40..25, the overlap is 30 - 25 = 5, which
                    // counts. Marks that only touch, within 0.1, are ignored.
                    if (Math.Min(t2, Math.Max(s1, s2)) - Math.Max(t, Math.Min(s1, s2)) <= 0.1) continue;
                    // Overlaps with the same kind and the same street flag are accepted silently.
                    // Only differing ones are reported, and the new mark is added in either case.
                    if (x.Kind != mark.Kind || x.Street != mark.Street)
                        overlaps.Add($"{rec.Name}{Text710()}{Ixdavel.Core.Kl.LayingKinds.Title(x.Kind)}{(x.Street ? StreetMarkSuffix() : GetString30())}{OverlapFrom()}{App.Num(Math.Max(t, Math.Min(s1, s2)), NumberFormat())}{OverlapTo()}{App.Num(Math.Min(t2, Math.Max(s1, s2)), NumberFormat())}{ClosingBracket()}");
                }
                // The new mark covers this line's own pa..pb and copies each listed property from
                // the template mark.
                rec.Laying.Add(new LayingMark
                {
                    Start = pa, End = pb, Kind = mark.Kind, BundleCount = mark.BundleCount, SingleLayer = mark.SingleLayer,
                    Pipe = mark.Pipe, Reserve = mark.Reserve, Transport = mark.Transport, Street = mark.Street,
                    ManualA = mark.ManualA, FloorC = mark.FloorC
                });
                CableLayout.WriteLine(tr, rec);
                done.Add(rec.Name);
            }
            // The bundle count appears only for the bundle kind. The street depth comes from the
            // reference norms and appears only for street marks.
            var report = new List<string> { LayingReportHead() + Ixdavel.Core.Kl.LayingKinds.Title(mark.Kind) + LayingKindTail() +
                (mark.Kind == BundleKindKey() ? BundleCountLead() + mark.BundleCount + ClosingBracket() : GetString30()) +
                (mark.Street ? StreetDepthLead() + App.Num(CableLayout.Reference.Norms.StreetDepthM, NumberFormat()) + StreetDepthTail() : GetString30()) +
                LaidLinesLead() + string.Join(GetString223(), done) + LaidCountLead() + done.Count + TrenchLengthLead() + App.Num(trench, NumberFormat()) + TrenchLengthTail() +
                (Ixdavel.Core.Kl.LayingKinds.InPipe(mark.Kind) ? InPipeNote() : GetString30()) + GetString203() };
            // Optional sections follow the head in a fixed order: shortfalls, zero-length lines,
            // then overlaps. Each appears only when it is non-empty, and the order note always
            // comes last.
            if (exceeds.Count > 0) report.Add(string.Join(ItemSeparator(), exceeds) + GetString203());
            if (zero.Count > 0) report.Add(ZeroLengthLead() + string.Join(GetString223(), zero) + ZeroLengthTail());
            if (overlaps.Count > 0) report.Add(OverlapsLead() + string.Join(ItemSeparator(), overlaps) + GetString203());
            report.Add(LayingOrderNote());
            return string.Join(GetString53(), report);
        }

        /// <summary>
        /// Returns (label, id) pairs for a pick list. If the picked object is itself a trench, that
        /// trench comes first. Otherwise the matching line comes first, then its containing trench,
        /// then every other line near the point once each. The list is empty when the pick is not a
        /// trench and at most one line lies there.
        /// </summary>
        internal static List<(string, ObjectId)> FindTrenchCandidates(
            Database db, Transaction tr, ProjectSettings settings, ObjectId id, Point3d at)
        {
            var search = new TrenchSearch { OpenTransaction = tr, LineId = id };
            var found = new List<(string, ObjectId)>();
            search.Plan = CableLayout.Plan(db, search.OpenTransaction, settings);
            search.MetresPerUnit = settings.MetersPerUnit ?? 1.0;
            // One metre in drawing units, plus a tiny margin so that a distance exactly at the
            // limit still passes. With MetersPerUnit 0.001 the result is 1000 units.
            var scan = 1.0 / search.MetresPerUnit + 1e-9;
            search.Axis = SameAxisM / search.MetresPerUnit + 1e-9;
            search.Origin = new Point3d(at.X, at.Y, 0);
            // When the picked object is not a polyline or has zero length, the origin stays at the
            // raw pick point with Z set to 0. Otherwise the origin is snapped onto the line.
            if (search.OpenTransaction.GetObject(search.LineId, OpenMode.ForRead) is Polyline cp && cp.Length > 0)
            {
                var cpt = cp.GetClosestPointTo(new Point3d(search.Origin.X, search.Origin.Y, cp.Elevation), false);
                search.Origin = new Point3d(cpt.X, cpt.Y, 0);
            }
            search.Trench = null;
            var bestDist = double.MaxValue;
            foreach (var t in CableLayout.AllTrenches(db, search.OpenTransaction, settings))
                if (t.Id == search.LineId || t.Members.Contains(search.LineId))
                {
                    // A trench whose own id is the picked id gets distance -1, so it beats any
                    // member trench measured at 0 or more. Because of the strict comparison, ties
                    // keep the first trench found.
                    var dist = t.Id == search.LineId ? -1 : search.DistanceToCentreline(t.Id);
                    if (dist <= scan && dist < bestDist)
                    {
                        bestDist = dist;
                        search.Trench = t;
                    }
                }
            // Only lines that pass WithinAxis at the origin are kept.
            search.Lines = CableLayout.LinesAt(search.OpenTransaction, search.Plan, search.Origin, settings).Where(search.WithinAxis).ToList();
            var spill = search.Trench != null && search.Trench.Id == search.LineId;
            if (!spill && search.Lines.Count <= 1) return found;
            if (spill) found.Add((search.TrenchLabel(search.Trench), search.Trench.Id));
            else
            {
                var lead = search.Lines.FirstOrDefault(search.IsSameLine);
                if (lead != null) found.Add((CableLabel(lead), lead.Id));
                if (search.Trench != null) found.Add((search.TrenchLabel(search.Trench), search.Trench.Id));
            }
            foreach (var rec in search.Lines)
                if (!found.Any(f => f.Item2.Equals(rec.Id))) found.Add((CableLabel(rec), rec.Id));
            return found;
        }

        /// <summary>
        /// Probes every trench at six shares of its length and every line at two shares, recording
        /// each section found. If any check fails, it throws InvalidOperationException listing the
        /// failures and every probe description. Otherwise it returns a summary with the counts and
        /// the probes. The checks after the probing only read the collections and counters that the
        /// probing filled.
        /// </summary>
        internal static string ValidatePlan(Database db, Transaction tr, ProjectSettings settings, bool checkApart, bool checkTrenchKeys, string apartLine = "")
        {
            var checker = new PlanChecker();
            checker.OpenTransaction = tr;
            checker.Database = db;
            checker.Settings = settings;
            checker.ApartLine = apartLine;
            checker.Plan = CableLayout.Plan(checker.Database, checker.OpenTransaction, checker.Settings);
            checker.MetresPerUnit = checker.Settings.MetersPerUnit ?? 1.0;
            // A reach of 1 metre in drawing units. Unlike FindTrenchCandidates, no margin is added
            // here.
            checker.ReachRadius = 1.0 / checker.MetresPerUnit;
            checker.Axis = SameAxisM / checker.MetresPerUnit;
            checker.BadEntries = new List<string>();
            checker.Seen = new List<string>();
            checker.Sets = new HashSet<string>();
            checker.TrenchKeys = new SortedSet<string>();
            checker.ApartLines = new SortedSet<string>();
            checker.SingleCount = 0;
            foreach (var trench in CableLayout.AllTrenches(checker.Database, checker.OpenTransaction, checker.Settings))
            {
                if (checker.OpenTransaction.GetObject(trench.Id, OpenMode.ForRead) is Polyline pl && pl.Length > 0)
                {
                    // At each trench probe, the first line found at the same point is probed as
                    // well, so a line inside a trench is recorded from both sides.
                    foreach (var share in new[] { 0.1, 0.25, 0.4, 0.6, 0.75, CoaxialDupShare })
                    {
                        var point = PointAlongPolyline(pl, share);
                        checker.RecordSection(trench.Id, point,
                            TrenchProbeLead() + CableLayout.TrenchShown(checker.Plan, trench) + GetString53() + (share * 100).ToString(GetString342()) + PercentTail());
                        var line = checker.LinesAt(point).FirstOrDefault();
                        if (line != null)
                            checker.RecordSection(line.Id, point,
                                LineProbeLead() + line.Name + LineProbeOn() + (share * 100).ToString(GetString342()) + PercentTail());
                    }
                }
            }
            foreach (var line in checker.Plan.Lines)
            {
                if (checker.OpenTransaction.GetObject(line.Id, OpenMode.ForRead) is Polyline pl && pl.Length > 0)
                {
                    // Each line is probed at its midpoint and at the shared CoaxialDupShare
                    // position.
                    foreach (var share in new[] { 0.5, CoaxialDupShare })
                        checker.RecordSection(line.Id, PointAlongPolyline(pl, share),
                            LineProbeLead() + line.Name + GetString53() + (share * 100).ToString(GetString342()) + PercentTail());
                }
            }
            // With checkApart set, at least one single line and at least one apart line must have
            // been recorded.
            if (checkApart && checker.SingleCount == 0)
                checker.BadEntries.Add(NoSingleLineIssue());
            if (checkApart && checker.ApartLines.Count == 0)
                checker.BadEntries.Add(NoApartLineIssue());
            // The default empty apartLine skips this check. Otherwise at least one recorded apart
            // line must satisfy StartsWithApart.
            if (checker.ApartLine.Length > 0 && !checker.ApartLines.Any(checker.StartsWithApart))
                checker.BadEntries.Add(checker.ApartLine + ApartLineMissing() + string.Join(GetString223(), checker.ApartLines));
            // This check always runs, whatever the flags: fewer than two distinct sets fails
            // validation.
            if (checker.Sets.Count < 2)
                checker.BadEntries.Add(TooFewSetsIssue());
            if (checkTrenchKeys && checker.TrenchKeys.Count < 2)
                checker.BadEntries.Add(TooFewTrenchKeysLead() + string.Join(GetString223(), checker.TrenchKeys) + TooFewTrenchKeysTail());
            if (checker.BadEntries.Count > 0)
                throw new InvalidOperationException(ValidationFailedLead() + string.Join(LineBreak(), checker.BadEntries) +
                    SeenProbesLead() + string.Join(LineBreak(), checker.Seen));
            return ValidationSummaryLead() + checker.Seen.Count + SingleCountLead() + checker.SingleCount +
                SetsCountLead() + checker.Sets.Count + TrenchKeysCountLead() + checker.TrenchKeys.Count +
                Text710() + string.Join(GetString223(), checker.TrenchKeys) +
                ApartLinesLead() + string.Join(GetString223(), checker.ApartLines) + SummaryTail() +
                string.Join(LineBreak(), checker.Seen);
        }

        /// <summary>
        /// Bytes allocated by the current thread so far; the difference between two calls gives the
        /// allocation cost of the work between them.
        /// </summary>
        private static long GetAllocatedBytes() => GC.GetAllocatedBytesForCurrentThread();

        /// <summary>
        /// Opens and commits its own transaction. Unused pairs are listed first, then trenches that
        /// have no members.
        /// </summary>
        internal static string ListUnusedItems(Database db, ProjectSettings settings)
        {
            var formatter = new PlanLabelFormatter();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                formatter.Plan = CableLayout.Plan(db, tr, settings);
                var lines = formatter.Plan.Unused.Select(formatter.PairLabel).ToList();
                lines.AddRange(formatter.Plan.Trenches.Where(m => m.Members.Count == 0).Select(formatter.TrenchDescription));
                tr.Commit();
                return string.Join(ItemSeparator(), lines);
            }
        }

        /// <summary>
        /// Walks every layout block table record and skips erased entities and the target itself.
        /// Only entities that have an extension dictionary and store data are checked. An entity is
        /// listed once if its link list contains the target, and once more for each data entry that
        /// matches the target's handle token, so it can appear several times.
        /// </summary>
        internal static List<string> CollectLinkedHandles(Database db, Transaction tr, ObjectId id)
        {
            var scan = new HandleLinkScan();
            var found = new List<string>();
            scan.Token = CableLayout.HandleOf(id);
            foreach (ObjectId tableId in (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))
                if (tr.GetObject(tableId, OpenMode.ForRead) is BlockTableRecord space && space.IsLayout)
                    foreach (ObjectId entityId in space)
                    {
                        if (entityId.IsErased || entityId == id) continue;
                        var obj = tr.GetObject(entityId, OpenMode.ForRead);
                        if (obj.ExtensionDictionary.IsNull) continue;
                        var data = NzStore.Read(tr, obj);
                        if (data == null) continue;
                        // Entities without a stored name are labelled with the unnamed text.
                        var name = data.GetValueOrDefault(NameKey()) ?? UnnamedText();
                        if (NzStore.ReadLinks(tr, obj).Contains(id))
                            found.Add($"{name}{GetString53()}{entityId.Handle}{LinkedByTail()}");
                        foreach (var pair in data.Where(scan.MatchesToken))
                            found.Add($"{name}{GetString53()}{entityId.Handle}{Text710()}{pair.Key}{ClosingBracket()}");
                    }
            return found;
        }

        /// <summary>
        /// Derives a scale from three system variables as 2 × height × factor / size.Y. For
        /// example, 100, 1 and 800 give 0.25. It returns 0 when size.Y is not positive or when any
        /// read or conversion throws.
        /// </summary>
        private static double ComputeDrawingScale(Editor editor)
        {
            try
            {
                var viewHeight = Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(GetString56()), CultureInfo.InvariantCulture);
                var factor = Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(GetString54()), CultureInfo.InvariantCulture);
                var size = (Point2d)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(GetString55());
                return size.Y > 0 ? 2 * viewHeight * factor / size.Y : 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Runs EditKlSelection through ErrorLog.Run under the card title. The Session flag lets
        /// the command run in the application context rather than in a single document.
        /// </summary>
        [CommandMethod("NZ_KL_KARTA", CommandFlags.Session)]
        public void KlCard() => ErrorLog.Run(KlCardTitle(), EditKlSelection);

        private sealed partial class TrenchSearch
        {
            internal Transaction OpenTransaction;
            internal ObjectId LineId;
            internal KlPlan Plan;
            internal double MetresPerUnit;
            /// <summary>
            /// The same-axis tolerance in drawing units, including the small margin.
            /// </summary>
            internal double Axis;
            /// <summary>
            /// Starts as the pick point with Z set to 0 and is then snapped onto the picked line
            /// when that line is a non-empty polyline.
            /// </summary>
            internal Point3d Origin;
            /// <summary>
            /// The closest trench that is the picked line or contains it, within the 1 metre scan.
            /// It stays null when no trench qualifies.
            /// </summary>
            internal TrenchRecord Trench;
            /// <summary>
            /// Lines at Origin that pass WithinAxis, in the order LinesAt returns them.
            /// </summary>
            internal List<KlLineRecord> Lines;
        }

        private sealed partial class PlanChecker
        {
            internal Transaction OpenTransaction;
            internal Database Database;
            internal ProjectSettings Settings;
            /// <summary>
            /// An empty value turns off the apart-line name check.
            /// </summary>
            internal string ApartLine;
            internal KlPlan Plan;
            internal double MetresPerUnit;
            internal double ReachRadius;
            internal double Axis;
            /// <summary>
            /// Any entry here makes ValidatePlan throw instead of returning a summary.
            /// </summary>
            internal List<string> BadEntries;
            /// <summary>
            /// Probe descriptions, reported both in the failure message and in the summary.
            /// </summary>
            internal List<string> Seen;
            internal HashSet<string> Sets;
            /// <summary>
            /// Sorted so that joined lists in messages come out in a stable order.
            /// </summary>
            internal SortedSet<string> TrenchKeys;
            internal SortedSet<string> ApartLines;
            internal int SingleCount;
        }

        private sealed partial class PlanLabelFormatter
        {
            internal KlPlan Plan;
        }

        private sealed partial class HandleLinkScan
        {
            /// <summary>
            /// The target's handle text, which MatchesToken compares against stored data values.
            /// </summary>
            internal string Token;
        }
    

    /// <summary>A cable line as the pick list shows it: its name and its cable.</summary>
    private static string CableLabel(KlLineRecord line) =>
        line.Name + GetString53() + line.CableText(CableLayout.Reference);

    /// <summary>The point at the given share (0..1) of the polyline's length.</summary>
    private static Point3d PointAlongPolyline(Polyline pl, double share) =>
        pl.GetPointAtDist(pl.Length * Math.Max(0, Math.Min(1, share)));
}
}
