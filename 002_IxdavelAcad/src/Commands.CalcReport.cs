/*
 * Turns the results of a whole-network calculation into an ordered list of report blocks for
 * display. Each result may first get its substation blocks, once per source id, when withTp is
 * set. Then come the line heading and its totals, any problems and a checks table. After that
 * comes a segment table whose columns depend on the line kind, the house count and the full flag,
 * then a service-connection table. Substation data, reference voltage and whole-network results
 * are read from the shared NetCalc state, and blocks are appended strictly in output order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using static Ixdavel.Acad.Ui.Dialogs;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Report blocks of the whole-network calculation: per power source its substations, then per line its totals,
    /// checks, segment table and service connections.
    /// </summary>
    public static List<ReportBlock> CalcReport(List<CalcResult> results, ProjectSettings s, bool full = false, bool withTp = true)
    {
        var blocks = new List<ReportBlock>();
        // Load-rule text for the norm line; it is used only when the line has houses.
        var loadRule = s.LoadMethod == NLoadMethodDemand ? NLoadRuleDemand : s.LoadMethod == NLoadMethodConnected ? NLoadRuleConnected : NLoadRuleOther;
        var uKv = NetCalc.Reference.ULineKv;
        // Source ids that already received substation blocks; HashSet.Add returns false on a
        // repeat. Because && short-circuits, the set is never touched when withTp is false.
        var whi = new HashSet<string>();
        foreach (var r in results)
        {
            // A source can appear in several networks — only its first occurrence gets a table.
            foreach (var sb in withTp && whi.Add(r.SourceId)
                ? NetCalc.Substations.Where(z => z.Id == r.SourceId)
                : new List<Ixdavel.Core.Calc.SubstationResult>())
            {
                // The first line shows the transformer when one exists, otherwise a text chosen by
                // full. The second line gives the substation load totals, with the house count
                // only when it is positive.
                blocks.Add(new ReportBlock
                {
                    Heading = NSubPrefix + sb.Name,
                    Lines =
                    {
                        sb.Transformer == null
                            ? (full ? NSubBalance : NFromSource)
                            : $"{NTrafo}{sb.Transformer.Type}{StringTable.GetString223()}{App.Num(sb.Transformer.SnKva, NNumberFormat)}{NSupportKva}{sb.Transformer.Connection}{StringTable.GetString203()}",
                        $"{(sb.Existing == null ? NConsumers : NBefore)}{NLoadLead}{App.Num(sb.Total.Kw, NNumberFormat2)}{NKwCos}{App.Num(sb.Total.CosPhi, NNumberFormat3)}{NCosKva}{App.Num(sb.Total.Kva, NNumberFormat2)}{NKvaTail}{(sb.Total.Houses > 0 ? $"{NLotsLead}{sb.Total.Houses}" : StringTable.GetString30())}{NLotsTail}"
                            + NSameLots + (full ? StringTable.GetString203() : NFewer),
                    },
                });
                // blocks[^1] is the block just added, so these steps must be appended before any
                // other block is added.
                blocks[^1].Lines.AddRange(sb.Total.Steps);
                blocks[^1].Lines.AddRange(sb.ExistingSteps);
                // A null is passed for the whole-network result or the problems when the
                // substation id is missing from either dictionary.
                blocks.Add(LoadTable(sb, uKv, NetCalc.Whole.TryGetValue(sb.Id, out var wsr) ? wsr : null,
                    NetCalc.WholeProblems.TryGetValue(sb.Id, out var pr) ? pr : null));
                blocks.Add(new ReportBlock { Lines = { sb.Check.Name + NSep + sb.Check.Value + StringTable.GetString203() } });
            }
            // The line heading block is always added, even when the line has no segments.
            var blk = new ReportBlock { Heading = NLinePrefix + r.LineName };
            if (r.Total.Houses > 0) blk.Lines.Add(NNormKw + loadRule + StringTable.GetString203());
            // Current is kVA divided by √3·U. For example, 100 kVA at 0.4 kV gives 100 /
            // (1.732·0.4) ≈ 144.34 A. This line is written only when segments exist.
            if (r.Segments.Count > 0) blk.Lines.Add($"{NEvening}{App.Num(r.Total.Kw, NNumberFormat2)}{NDayOut}{App.Num(r.Total.EveningKw, NNumberFormat2)}{NDay}{App.Num(r.Total.DayKw, NNumberFormat2)}{NDayTail}{NCosPhi}{App.Num(r.Total.CosPhi, NNumberFormat3)}{NCosKva}{App.Num(r.Total.Kva, NNumberFormat2)}{NKvaCurrent}{App.Num(r.Total.Kva / (Math.Sqrt(3) * NetCalc.Reference.ULineKv), NNumberFormat2)}{NA2}{(r.Total.Houses > 0 ? $"{NLotsLead}{r.Total.Houses}" : StringTable.GetString30())}{StringTable.GetString203()}");
            blk.Lines.AddRange(r.Total.Steps);
            blocks.Add(blk);
            // A copy of the problems list is taken, so the block does not share the result's list.
            if (r.Problems.Count > 0) blocks.Add(new ReportBlock { Heading = NNoProject, Lines = r.Problems.ToList() });
            // Rows and Kinds are kept index-aligned, one status code per check row.
            var ct = new ReportBlock { Heading = NTable2, Head = [NCheckMethod, NProtection, NCriterion, NNumValue, NSource], Wide = 4 };
            foreach (var ck in r.Checks) { ct.Rows.Add([ck.Name, ck.Value, ck.Limit, ck.StatusText, ck.Source]); ct.Kinds.Add(MapCheckStatusCode(ck.Status)); }
            // The table is filled first and only added when there is at least one check.
            if (r.Checks.Count > 0) blocks.Add(ct);

            // Each column is a tuple of group heading, column heading, width and cell formatter
            // for one segment.
            var cols = new List<(string, string, double, Func<SegmentResult, string>)>();
            // fl marks a line whose source kind is the substation kind. keep keeps the
            // assigned-power columns unless such a line has no houses. lz trims further: for
            // example, fl true with 0 houses and full false gives keep false and lz true, which
            // drops the power and additional-coefficient columns.
            var fl = r.Kind == NSourceKindTp;
            var keep = r.Total.Houses > 0 || !fl;
            var lz = fl && !keep && !full;
            void AddColumn(string g, string t, double width, Func<SegmentResult, string> f) => cols.Add((g, t, width, f));
            // Column width in the compact layout of the settings, else the normal one.
            double PickByCompact(double normal, double compact) => s.SchemeCompact ? compact : normal;
            AddColumn(NSegment, fl ? NSegmentTp : NKvzh, PickByCompact(32, 28), FormatSegmentRange);
            AddColumn(NSegment, NLineType, PickByCompact(13, GeoCorridorM), s => s.LineType);
            AddColumn(NSegment, NPoleType, PickByCompact(13, GeoCorridorM), s => s.PoleType);
            // The cell reads yes when Precise is set, else the NSp text when SPrime or Sav is set,
            // else no.
            AddColumn(NSegment, fl ? NSavePoles : NGabarit, 24, s => s.Precise ? NYes : s.SPrime || s.Sav ? NSp : NNo);
            if (keep)
            {
                AddColumn(NPower, NPowAssigned, 13, s => App.Num(s.Load.Kw, NNumberFormat2));
                AddColumn(NPower, NCosPhiEq, 17, s => App.Num(s.Load.CosPhi, NNumberFormat3));
            }
            if (!lz)
            {
                AddColumn(NPower, NSop, GeoCorridorM, s => $"{App.Num(s.Load.MomentKwm, NNumberFormat0)} {NKwm}");
                AddColumn(NPower, NNotStep, 14, s => App.Num(s.ITableA, NNumberFormat2));
                AddColumn(NPower, NSumm0, GeoCorridorM, s => App.Num(s.SumM0, NNumberFormat0));
                AddColumn(NPower, NStepsSigma, 16, s => App.Num(s.KSigma, NNumberFormat3));
                // The last power column shows Ms0 when a lighting wire exists, else M2Sigma.
                if (r.LightWire != null) AddColumn(NPower, NMS0, 16, s => App.Num(s.Ms0, NNumberFormat0));
                else AddColumn(NPower, NSumS0, 14, s => App.Num(s.M2Sigma, NNumberFormat0));
            }
            AddColumn(NVoltageFall, NKl, 13, s => App.Num(s.R0, NNumberFormat4));
            if (!lz) AddColumn(NVoltageFall, NAddCoef, SchemePoleW, s => App.Num(s.AddCoef, NNumberFormat4));
            // The M coefficient column appears only in the full report.
            if (full) AddColumn(NVoltageFall, NCoefM, 13, s => App.Num(s.MCoef, NNumberFormat4));
            AddColumn(NVoltageFall, NResCoefK, SchemePoleW, s => App.Num(s.R0K, NNumberFormat4));
            AddColumn(NVoltageFall, NUkKv, 13, s => App.Num(s.UkKv, NNumberFormat4));
            AddColumn(NCircuitFall, NInductReact, GeoCorridorM, s => App.Num(s.Xsr, NNumberFormat4));
            AddColumn(NCircuitFall, NResActive, GeoCorridorM, s => App.Num(s.Rsr, NNumberFormat4));
            if (full)
            {
                // The impedance pair appears only in the full report.
                AddColumn(NImpedance, NZph, 14, s => App.Num(s.Zph, NNumberFormat4));
                AddColumn(NImpedance, NZphK, 14, s => App.Num(s.ZphK, NNumberFormat4));
            }
            AddColumn(NAddResistance, NXsr, PickByCompact(GeoCorridorM, SchemePoleW), s => App.Num(s.Xs, NNumberFormat4));
            AddColumn(NAddResistance, NRs, PickByCompact(GeoCorridorM, SchemePoleW), s => App.Num(s.Rs, NNumberFormat4));
            AddColumn(NAddResistance, NUk, PickByCompact(13, GeoCorridorM), s => App.Num(s.UkPercent, NNumberFormat4));
            AddColumn(NShortCircuit, $"{App.Num(s.ShortCircuitTempC, NNumberFormat)}{NDegree}", PickByCompact(14, GeoCorridorM), s => App.Num(s.IkMinA, NNumberFormat2));
            // Every row shows the same line-level single-phase current, or 0 when no short-circuit
            // result exists.
            AddColumn(NShortCircuit, NIk1, PickByCompact(14, GeoCorridorM), s => App.Num(r.ShortCircuit?.Ik1A ?? 0, NNumberFormat2));
            var segs = new ReportBlock { Heading = NThroughTable };
            segs.Wide = -1;
            // Head and Widths are built from the same column list, so they stay aligned with each
            // row's cells.
            segs.Head = [.. cols.Select(c => c.Item2)];
            segs.Widths = [.. cols.Select(c => c.Item3)];
            segs.Left = [0];
            segs.Groups = [];
            // Adjacent columns with the same group heading merge into one span. The four segment
            // columns, for example, give (NSegment, 4). A group split by another group would yield
            // two spans.
            foreach (var c in cols)
            {
                if (segs.Groups.Count > 0 && segs.Groups[^1].Item1 == c.Item1) segs.Groups[^1] = (c.Item1, segs.Groups[^1].Item2 + 1);
                else segs.Groups.Add((c.Item1, 1));
            }
            // A full-width section heading row: the title in the first cell, the rest empty.
            void AddSectionRow(string title)
            {
                // Sections records the index this row will take, so it must be recorded before the
                // row is added.
                var row = new string[cols.Count];
                for (var i = 0; i < row.Length; i++) row[i] = StringTable.GetString30();
                row[0] = title;
                segs.Sections.Add(segs.Rows.Count);
                segs.Rows.Add(row);
                segs.Kinds.Add(0);
            }
            // One row per segment, each cell from its column's formatter.
            void AddSegmentRows(List<SegmentResult> list)
            {
                foreach (var sg in list)
                {
                    // Each cell comes from its column's formatter, in column order, so the row
                    // length equals cols.Count.
                    segs.Rows.Add(cols.Select(c => c.Item4(sg)).ToArray());
                    segs.Kinds.Add(0);
                }
            }
            // Maps a node id to its outgoing segments in input order. The first child continues
            // the current path.
            var kids = r.Segments.GroupBy(s => s.FromId).ToDictionary(g => g.Key, g => g.ToList());
            // With no segments kids is empty, so the fallback id finds nothing and no rows are
            // added.
            var rootId = r.Segments.FirstOrDefault()?.FromId ?? StringTable.GetString30();
            var trunk = new List<SegmentResult>();
            var branchStarts = new List<SegmentResult>();
            // Walks the trunk by always taking the first outgoing segment. Every other outgoing
            // segment at a trunk node becomes a branch start.
            void CollectTrunk(string nid)
            {
                if (!kids.TryGetValue(nid, out var heads)) return;
                trunk.Add(heads[0]);
                foreach (var mid in heads.Skip(1)) branchStarts.Add(mid);
                CollectTrunk(heads[0].ToId);
            }
            // Follows only first children from a branch start. Segments that leave a branch at a
            // later node are not listed as sections of their own.
            void CollectBranch(SegmentResult seg, List<SegmentResult> into)
            {
                into.Add(seg);
                if (kids.TryGetValue(seg.ToId, out var h)) CollectBranch(h[0], into);
            }
            CollectTrunk(rootId);
            // The section row above the trunk is added only when at least one branch will follow.
            if (branchStarts.Count > 0) AddSectionRow(NBranchRow);
            AddSegmentRows(trunk);
            foreach (var st in branchStarts)
            {
                var bs = new List<SegmentResult>();
                CollectBranch(st, bs);
                // Each branch section is titled with the node where it leaves the trunk.
                AddSectionRow(NBranch + StripLeadingTag(st.FromName));
                AddSegmentRows(bs);
            }
            // The network map is needed only for lines of the non-substation kind; otherwise the
            // query below is empty and the null is never read.
            var networks = fl ? null : Networks(results);
            // Lists other results whose first segment, by number, starts at a node of a
            // substation-kind network. A substation-kind result qualifies only if its line name
            // contains the name or id of the start node of its last segment.
            foreach (var (ch, trunkC) in fl
                ? []
                : results.Where(c => c != r).Select(c => (c, f: c.Segments.OrderBy(s => s.Number).ToList())).Where(t => t.f.Count > 0
                    && networks.TryGetValue(t.f[0].FromId, out var fc) && fc.Kind == NSourceKindTp
                    && (t.c.Kind != NSourceKindTp || t.c.LineName.Contains(t.f[^1].FromName) || t.c.LineName.Contains(t.f[^1].FromId))))
            {
                // The name is cut at the marker only when the marker appears after the first
                // character; otherwise the whole line name is kept.
                var branch = ch.LineName.IndexOf(NSpMarker, StringComparison.Ordinal);
                var branchName = branch > 0 ? ch.LineName[..branch] : ch.LineName;
                segs.Lines.Add($"{NTransitPrefix}{branchName}{NSep}{StripLeadingTag(trunkC[0].ToName)}{NRangeDash}{StripLeadingTag(trunkC[^1].ToName)}");
            }
            if (!lz) segs.Notes.Add(NSegsLegend);
            // The 1e-9 threshold treats floating-point residue as zero lighting load.
            if (r.Total.OutdoorLightKw > 1e-9) segs.Notes.Add($"{NLegend1}{r.Total.OutdoorLightText}{NIncluded}{App.Num(r.Total.OutdoorLightKw, NNumberFormat4)}{NNet2}");
            if (r.LightWire != null) segs.Notes.Add($"{r.LightWire.Text}{(lz ? StringTable.GetString30() : NConsidered3)}");
            if (r.Total.OutdoorLightMissing > 0) segs.Notes.Add($"{NLegend1}{FormatWithPluralForm(r.Total.OutdoorLightMissing)}{NNotCountedLights}{r.Total.OutdoorLightMissingWhy}{NMissingTail}");
            // Lines with kept power columns get the NSp legend, with the extra HtMax text only for
            // non-substation lines. Non-substation lines without kept columns get NLegend3.
            if (keep)
            {
                segs.Notes.Add(NSpLegend + (fl ? StringTable.GetString30() : NLegend5HtMax));
            }
            else if (!fl)
            {
                segs.Notes.Add(NLegend3);
            }
            if (r.Segments.Any(s => s.AmOverridden)) segs.Notes.Add(NAmOverriddenNote);
            // The segment table is built in any case but added only when the line has segments.
            if (r.Segments.Count > 0) blocks.Add(segs);
            // Drops are segments whose line type matches AmBranchType ignoring case, or whose
            // cable starts with the branch prefix.
            var drops = r.Segments.Where(s => AmBranchType.Equals(s.LineType, StringComparison.OrdinalIgnoreCase)
                || s.Cable.StartsWith(AmBranchCablePrefix)).ToList();
            // Substation-kind lines get a short per-node table and ignore drops; other lines get
            // the detailed table below when they have drops or any services.
            if (fl && (r.Services.Count > 0 || r.WithoutService.Count > 0))
            {
                var svc = new ReportBlock { Heading = NSvcTable, Wide = 0, Head = [NSubsidiaryLine, NKl, NPhuDu20, NIkMinColumn], Widths = [110, 22, SchemeHeadW, SchemeHeadW], Left = [0] };
                foreach (var p in r.Services.Concat(r.WithoutService))
                {
                    svc.Rows.Add([p.NodeName + NSep + p.Consumer + (p.Count > 1 ? $"{NCountPrefix}{p.Count}" : StringTable.GetString30()), App.Num(p.Kw, NNumberFormat3), App.Num(p.DeltaUFromSourcePercent, NNumberFormat3), p.Ik1A == null ? NNoData : App.Num(p.Ik1A.Value, StringTable.GetString342())]);
                    svc.Kinds.Add(0);
                }
                svc.Notes.Add(NSvcLegend);
                blocks.Add(svc);
            }
            else if (drops.Count > 0 || r.Services.Count > 0 || r.WithoutService.Count > 0)
            {
                var svc = new ReportBlock { Heading = NSvcTable, Wide = 0, Head = [NSubBranch, NSection3, NSvcCable, NKl2, NKl, NStpLine, NSvcIkColumn], Widths = [52, 16, 28, 16, 16, 28, SchemeHeadW], Left = [0, 2] };
                // Takes the first segment that ends at each node, to climb from a drop toward its
                // source.
                var segByTo = r.Segments.GroupBy(s => s.ToId).ToDictionary(g => g.Key, g => g.First());
                var order = new Dictionary<string, int>();
                // Numbers each node by its first appearance across segments, taking From before
                // To. Unknown nodes get int.MaxValue and sort last.
                foreach (var sg in r.Segments) { if (!order.ContainsKey(sg.FromId)) order[sg.FromId] = order.Count; if (!order.ContainsKey(sg.ToId)) order[sg.ToId] = order.Count; }
                int GetOrderIndex(string nid) => order.TryGetValue(nid, out var o) ? o : int.MaxValue;
                var rows = new List<(int, string[])>();
                foreach (var d in drops)
                {
                    // Climbs while the parent segment is an AmBranch, then reverses, so chain[0]
                    // is the topmost branch segment. Its start node, distinct cables and summed
                    // length describe the whole drop.
                    var chain = new List<SegmentResult> { d };
                    while (segByTo.TryGetValue(chain[^1].FromId, out var up) && up.Place == SegmentPlace.AmBranch) chain.Add(up);
                    chain.Reverse();
                    // For outdoor-light names, the first seven characters are dropped from the row
                    // label.
                    var ch = d.ToName.StartsWith(NOutdoorLightPrefix, StringComparison.Ordinal) ? d.ToName[7..] : d.ToName;
                    var myServices = r.Services.Where(s => s.Segment == d.Number).ToList();
                    // A drop without its own services gets one row of its own; otherwise it gets
                    // one row per service attached to it.
                    if (myServices.Count == 0)
                        rows.Add((GetOrderIndex(chain[0].FromId), new[] { ch, StripLeadingTag(chain[0].FromName), string.Join(NAmpersand, chain.Select(x => x.Cable).Distinct()), App.Num(chain.Sum(x => x.LengthM), NNumberFormat2), App.Num(d.Load.Kw, NNumberFormat3), App.Num(d.DeltaUFromSourcePercent, NNumberFormat3) + (d.Method == NetworkCurrentMethod ? NCalcSuffix : StringTable.GetString30()), d.Ik1A == null ? NNoData : App.Num(d.Ik1A.Value, StringTable.GetString342()) }));
                    // The wire count is 4 for three-phase services and 2 otherwise, followed by
                    // the section.
                    foreach (var ss in myServices)
                        rows.Add((GetOrderIndex(chain[0].FromId), new[] { ch + StringTable.GetString223() + ss.Consumer, StripLeadingTag(chain[0].FromName), (ss.Phases == 3 ? 4 : 2) + StringTable.GetString343() + ss.Section, App.Num(ss.LengthM, NNumberFormat2), App.Num(ss.Kw, NNumberFormat3), App.Num(ss.DeltaUFromSourcePercent, NNumberFormat3), ss.Ik1A == null ? NNoData : App.Num(ss.Ik1A.Value, StringTable.GetString342()) }));
                }
                // Services whose Segment is 0 belong to no drop and are placed by their node's
                // order.
                foreach (var so in r.Services.Where(s => s.Segment == 0))
                    rows.Add((GetOrderIndex(so.NodeId), new[] { so.Consumer + (so.Count > 1 ? $"{NCountPrefix}{so.Count}" : StringTable.GetString30()), StripLeadingTag(so.NodeName), (so.Phases == 3 ? 4 : 2) + StringTable.GetString343() + so.Section, App.Num(so.LengthM, NNumberFormat2), App.Num(so.Kw, NNumberFormat3), App.Num(so.DeltaUFromSourcePercent, NNumberFormat3), so.Ik1A == null ? NNoData : App.Num(so.Ik1A.Value, StringTable.GetString342()) }));
                // Consumers without a service have no cable or length data, and their voltage and
                // current cells carry a dash suffix.
                foreach (var wo in r.WithoutService)
                    rows.Add((GetOrderIndex(wo.NodeId), new[] { wo.Consumer + (wo.Count > 1 ? $"{NCountPrefix}{wo.Count}" : StringTable.GetString30()) + (wo.SeparateProject ? NSepProj : StringTable.GetString30()), StripLeadingTag(wo.NodeName), NNoData, NNoData, App.Num(wo.Kw, NNumberFormat3), App.Num(wo.DeltaUFromSourcePercent, NNumberFormat3) + NDash, (wo.Ik1A == null ? NNoData : App.Num(wo.Ik1A.Value, StringTable.GetString342())) + NDash }));
                // Sorts by node order, and ties keep the order in which rows were built.
                foreach (var rw in rows.Select((t, i) => (t, i)).OrderBy(x => x.t.Item1).ThenBy(x => x.i).Select(x => x.t))
                {
                    svc.Rows.Add(rw.Item2);
                    svc.Kinds.Add(0);
                }
                svc.Notes.Add(NSvcTableNote);
                // The note depends on whether every consumer without a service has Segment 0.
                if (r.WithoutService.Count > 0) svc.Notes.Add(r.WithoutService.All(whr => whr.Segment == 0) ? NServicesForLast : NNoServices);
                blocks.Add(svc);
            }
            if (r.Assumptions.Count > 0) blocks.Add(new ReportBlock { Heading = NAssumptions, Lines = r.Assumptions.ToList() });
        }
        return blocks;
    }
}
