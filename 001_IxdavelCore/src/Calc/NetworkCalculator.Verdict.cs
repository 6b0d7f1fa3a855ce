/*
 * Turns a finished network calculation into the check lines of its verdict: worst voltage drop,
 * missing-load notice, conductor currents, short-circuit protection, disconnection time and
 * transformer loading. ComposeVerdict reads the input `j` and the already filled result `r`, picks
 * the worst segments, services and feed points, and appends `CheckLine` entries to `r.Checks`. It
 * also adds hot-conductor notes to `r.Problems`. It then hands over to `ComposeProtection`. The
 * local functions at the end only turn node, consumer and curve data into text for these lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Calc
{
    public sealed partial class NetworkCalculator
    {
        void ComposeVerdict(CalcInput j, CalcResult r)
        {
            // With no segments the method adds nothing at all, not even the protection lines or
            // the `ComposeProtection` call further down.
            if (r.Segments.Count == 0) return;
            // Loads count as known when there are no problems, or when no problem text matches one
            // of the listed prefixes or phrases. When they are unknown, a check that would pass
            // gets NoData instead and a conditional note in its limit text.
            var loadsKnown = r.Problems.Count == 0
                || !r.Problems.Any(p => p.StartsWith("Hiányzik") || p.StartsWith("A")
                    || p.Contains("nem szerepel az adatbázisban")
                    || p.Contains("nem ismert"));
            // Picks the segment with the largest drop from the source, and the longer distance on
            // a tie. `First()` cannot fail here because of the empty check above.
            var worstSegment = r.Segments.OrderByDescending(s => s.DeltaUFromSourcePercent).ThenByDescending(s => s.DistanceM).First();
            var worstService = r.Services.OrderByDescending(s => s.DeltaUFromSourcePercent).FirstOrDefault();
            // A service wins only when its drop is strictly larger; on a tie the segment is
            // reported.
            bool serviceWorse = worstService != null && worstService.DeltaUFromSourcePercent > worstSegment.DeltaUFromSourcePercent;
            double dMax = serviceWorse ? worstService.DeltaUFromSourcePercent : worstSegment.DeltaUFromSourcePercent;
            // Maps each target node id to the last segment ending there, so a node reached by
            // several segments keeps only the last one.
            var byTo = r.Segments.GroupBy(s => s.ToId).ToDictionary(g => g.Key, g => g.Last());
            var source = j.Nodes.Count > 0 ? j.Nodes[0].Name : "Forrás";
            double dBranch; string path, expr;
            if (serviceWorse)
            {
                // The branch share is the drop at the segment feeding the service node, or 0 when
                // no segment ends there. The rest, `dMax - dBranch`, is shown as the drop on the
                // service line. For example, 4.10 % total with 3.25 % at the branch gives "4.10 %
                // = 3.25 % (…) ága + 0.85 % …".
                SegmentResult seg = byTo.TryGetValue(worstService.NodeId, out var fl) ? fl : null;
                dBranch = seg?.DeltaUFromSourcePercent ?? 0;
                var branchPrev = seg == null ? "betáplálás"
                               : (seg.Place == 2 ? NodeName(seg.FromId) : NodeName(seg.ToId));
                // For a Place 2 segment the line-only drop is used and the branch is named after
                // its from-node instead of its to-node.
                if (seg != null && seg.Place == 2) dBranch = seg.LineDeltaUFromSourcePercent;
                var bp = NodeLabel(worstService.NodeId);
                // Conductor text uses 2 cores for single phase and 4 otherwise, so Phases 1 and
                // Section 16 give "2×16 mm²". A zero section gives an empty text, and
                // `SegmentEquipment` then omits the wire.
                var row = worstService.Section > 0
                    ? string.Format("{0}×{1} mm²", worstService.Phases == 1 ? 2 : 4, worstService.Section) : "";
                path = "Legnagyobb feszültségesés – fogyasztó: " + ServiceLabel(worstService) + ", fogyasztó vezetéke: " + NameList(bp) + ".";
                expr = Num(dMax, "0.00") + " % = " + Num(dBranch, "0.00") + " % " + BranchName(branchPrev, bp)
                      + " ága + " + Num(dMax - dBranch, "0.00") + " % " + SegmentEquipment(row, worstService.LengthM, worstService.Phases == 1) + ".";
            }
            else if (worstSegment.Place == 2)
            {
                // Same split as for a service. The segment is also shown as single phase when its
                // method is `ZSlashEM`.
                dBranch = worstSegment.LineDeltaUFromSourcePercent;
                path = "Fogyasztó: " + worstSegment.ToName + " ← " + NameList(worstSegment.FromName) + "; " + Num(worstSegment.DistanceM, "0") + " m.";
                expr = Num(dMax, "0.00") + " % = " + Num(dBranch, "0.00") + " % " + BranchName(NodeName(worstSegment.FromId), worstSegment.FromName)
                      + " ága + " + Num(dMax - dBranch, "0.00") + " % " + SegmentEquipment(worstSegment.WireText, worstSegment.LengthM, worstSegment.Phases == 1 || worstSegment.Method == Consts.ZSlashEM) + ".";
            }
            else
            {
                // Any other worst segment is reported only by its endpoint and total drop, with no
                // split.
                path = "Végpont: " + NodeTitle(worstSegment.ToName) + "; " + Num(worstSegment.DistanceM, "0") + " m.";
                expr = Num(dMax, "0.00") + " % " + BranchName(NodeName(worstSegment.ToId), worstSegment.ToName) + ".";
            }

            // An input limit overrides the reference one. The 1e-9 tolerance lets a drop exactly
            // at the limit pass. In the status, Fail outranks NoData, which outranks Pass.
            var limitRow = j.LossLimitPercent ?? _ref.VoltageLossLimitPercent;
            bool voltageFail = dMax > limitRow + 1e-9;
            r.Checks.Add(new CheckLine
            {
                Name = path,
                Value = expr,
                Limit = "Határérték: " + Num(limitRow, "0.##") + " %." + (!loadsKnown ? (voltageFail ? " Hiányos terhelési adatok mellett sem felel meg." : " Feltételesen megfelel.") : ""),
                Status = voltageFail ? CheckStatus.Fail : !loadsKnown ? CheckStatus.NoData : CheckStatus.Pass,
                Source = j.LossLimitSource ?? _ref.VoltageLossSource
            });

            // Consumers marked as a separate project are reported with an estimated load; the rest
            // without a service are counted as missing.
            int withoutServiceReported = r.WithoutService.Where(w => w.SeparateProject).Sum(w => w.Count);
            // The unreported count is everyone without a service minus those counted as a separate
            // project.
            int withoutServiceNotReported = r.ConsumersWithoutService - withoutServiceReported;
            var wsParts = new List<string>();
            // For a direct service the missing-load notice is suppressed entirely.
            if (j.Kind == Consts.DirectService) { withoutServiceNotReported = withoutServiceReported = 0; }
            // `ServiceWord` chooses singular or plural. `NodeList` lists the distinct, non-empty
            // node names of the matching group only.
            if (withoutServiceNotReported > 0)
                wsParts.Add(string.Format("{0} fogyasztó ({1}) terhelési adata hiányzik, a számítás nélkülük készült: {2}", withoutServiceNotReported, ServiceWord(withoutServiceNotReported), NodeList(false)));
            if (withoutServiceReported > 0)
                wsParts.Add(string.Format("{0} fogyasztó ({1}) terhelése becsült értékkel szerepel: {2}", withoutServiceReported, ServiceWord(withoutServiceReported), NodeList(true)));
            if (wsParts.Count > 0)
                r.Checks.Add(new CheckLine
                {
                    Name = "Hiányos terhelési adat",
                    Value = string.Join(" ", wsParts) + ".",
                    Limit = "", Status = CheckStatus.Info, Source = ""
                });

            // Only `ZSlashEM` segments compete, and the one with the highest current is reported.
            // Its limit text and status follow the same known-load rules as the voltage check.
            var worstAmpacity = r.Segments.Where(s => s.Method == Consts.ZSlashEM).OrderByDescending(s => s.CurrentA).FirstOrDefault();
            if (worstAmpacity != null)
                r.Checks.Add(new CheckLine
                {
                    Name = "Legnagyobb áramú vezeték: " + worstAmpacity.FromName + "—" + worstAmpacity.ToName + "; " + worstAmpacity.WireText,
                    Value = Num(worstAmpacity.CurrentA, "0.0") + " A.",
                    Limit = "Határérték: " + Num(worstAmpacity.AllowableA.Value, "0.##") + " A."
                        + (loadsKnown ? "" : worstAmpacity.CurrentA > worstAmpacity.AllowableA.Value + 1e-9 ? " Hiányos terhelési adatok mellett sem felel meg." : " Feltételesen megfelel."),
                    Status = worstAmpacity.CurrentA > worstAmpacity.AllowableA.Value + 1e-9 ? CheckStatus.Fail : !loadsKnown ? CheckStatus.NoData : CheckStatus.Pass,
                    Source = worstAmpacity.AllowableSource ?? "A levezetett csatlakozó biztosítással / a feljáró biztosítással"
                });
            // Each segment of unknown method gets its own NoData line, with the segment's `NoData`
            // text as the limit.
            foreach (var s in r.Segments.Where(s => s.Method == Consts.Unknown))
                r.Checks.Add(new CheckLine { Name = "Ismeretlen vezetéktípus: " + s.FromName + "—" + s.ToName + "; " + s.WireText, Value = Num(s.CurrentA, "0.0") + " A.", Limit = s.NoData, Status = CheckStatus.NoData, Source = "—" });
            // Every loaded segment above its allowable current gets its own Fail line, so the
            // segment reported above can appear here again.
            foreach (var s in r.Segments.Where(s => s.Load.Kw > 0 && s.AllowableA.HasValue && s.CurrentA > s.AllowableA.Value + 1e-9))
                r.Checks.Add(new CheckLine { Name = "Erősen terhelt vezeték: " + s.FromName + "—" + s.ToName + "; " + s.WireText + " (túlterhelt)", Value = Num(s.CurrentA, "0.0") + " A, terhelés " + Num(s.Load.Kw, "0.0#") + " kW.", Limit = "Határérték: " + Num(s.AllowableA.Value, "0.##") + " A.", Status = CheckStatus.Fail, Source = s.AllowableSource ?? "A levezetett csatlakozó biztosítással / a feljáró biztosítással" });

            // `beyond` stays empty when no node has `NodeSwitch` set. Otherwise it receives each
            // node whose `NodeSwitch` is null, and then, repeatedly, each node whose `NodeSwitch`
            // equals an id already in the set. Segments and services ending at these nodes are
            // kept out of the Ik1 search.
            var beyond = new HashSet<string>();
            if (j.Nodes.Any(n => n.NodeSwitch != null))
            {
                var children = j.Nodes.Where(n => n.NodeSwitch != null).GroupBy(n => n.NodeSwitch).ToDictionary(g => g.Key, g => g.Select(n => n.Id).ToList());
                var stack = new Stack<string>(j.Nodes.Where(n => n.NodeSwitch == null).Select(n => n.Id));
                while (stack.Count > 0)
                {
                    var id = stack.Pop();
                    // `Add` returns false for an id already seen, so a cycle cannot loop forever.
                    // For A (no switch), B (switch A) and C (switch B), the pops add A, then B,
                    // then C.
                    if (beyond.Add(id) && children.TryGetValue(id, out var kids)) foreach (var k in kids) stack.Push(k);
                }
            }
            // Lowest Ik1 is the governing point. Segments without Ik1 are not considered; a
            // service with a missing Ik1 sorts last as MaxValue.
            var worstFeed = r.Segments.Where(s => !beyond.Contains(s.ToId) && s.Ik1A.HasValue).OrderBy(s => s.Ik1A ?? double.MaxValue).FirstOrDefault();
            var worstScService = r.Services.Where(w => !beyond.Contains(w.NodeId)).OrderBy(w => w.Ik1A ?? double.MaxValue).FirstOrDefault();
            // A service replaces the feed only when its Ik1 is strictly lower; a null service Ik1
            // compares false. When no segment has an Ik1, a service is not considered even if it
            // has one.
            if (worstFeed != null && worstScService != null && worstScService.Ik1A < worstFeed.Ik1A)
                worstFeed = new SegmentResult { ToName = worstScService.Consumer + " csatlakozási pontja: " + worstScService.NodeName, Ik1A = worstScService.Ik1A, Ik1HotA = worstScService.Ik1HotA };

            // No feed point with an Ik1 leaves protection unrated: a single NoData line.
            if (worstFeed == null)
                r.Checks.Add(new CheckLine { Name = "Áramvédelem", Value = "Nem értékelhető.", Limit = "", Status = CheckStatus.NoData, Source = _ref.ProtectionSource });
            else
            {
                // A given trip current takes precedence over the nominal current, and the
                // requirement text states which one was used.
                var nominal = j.TripA ?? j.NominalA;
                var tripNote = j.TripA.HasValue ? "× kioldóáram (megadott)" : "× névleges áram";
                // This value text is shared by every protection line below, including the UNZ
                // note.
                var valueExpr = "Ik1 = " + Num(worstFeed.Ik1A.Value, "0") + " A, " + worstFeed.ToName + "." + (worstFeed.Ik1HotA is double h ? " Meleg vezetékkel Ik1 = " + Num(h, "0") + " A." : "") + (beyond.Count > 0 ? " A leválasztható szakaszokon túli pontok nem számítanak." : "");
                if (nominal == null)
                    r.Checks.Add(new CheckLine { Name = "Áramvédelem", Value = valueExpr, Limit = "Kapcsolóadatok nem tartalmaznak elegendő információt az áramvédelem értékeléséhez.", Status = CheckStatus.NoData, Source = _ref.ProtectionSource });
                else
                {
                    // The requirement is multiple × current: with 3 and 25 A it is 75 A. The
                    // status is decided on the cold Ik1 alone.
                    var needA = _ref.ProtectionMultiple * nominal.Value;
                    bool ok = worstFeed.Ik1A.Value >= needA - 1e-9;
                    bool heatOk = worstFeed.Ik1HotA == null || worstFeed.Ik1HotA.Value >= needA - 1e-9;
                    r.Checks.Add(new CheckLine
                    {
                        Name = "Áramvédelem: " + (j.ApparatusType.Length > 0 ? j.ApparatusType + " " : "kapcsolókészülék ") + Num(nominal.Value, "0.##") + " A.",
                        Value = valueExpr,
                        Limit = "Követelmény: Ik1 ≥ " + Num(_ref.ProtectionMultiple, "0.##") + " × " + Num(nominal.Value, "0.##") + " = " + Num(needA, "0") + " A, " + Num(_ref.ProtectionMultiple, "0.##") + " " + tripNote + ".",
                        Status = ok ? CheckStatus.Pass : CheckStatus.Fail,
                        Source = _ref.ProtectionSource
                    });
                    // A hot-conductor shortfall is only noted as a problem: when the cold check
                    // passes and the short-circuit temperature is below 90 °C. The problem is
                    // added after `loadsKnown` was computed, so it does not change this call's
                    // statuses.
                    if (ok && !heatOk && j.ShortCircuitTempC < 89.999999999)
                        r.Problems.Add("Áramvédelem: üzemmeleg vezetéknél (" + Num(j.ShortCircuitTempC, "0.##") + " °C) Ik1 = " + Num(worstFeed.Ik1HotA.Value, "0") + " A, kisebb mint " + Num(needA, "0") + " A.");
                }

                // With UNZ the whole disconnection check goes to `UnzCheck`. Otherwise the
                // threshold comes from the first source available, in this order: the reference 5
                // s multiple for the curve name, the instantaneous trip current, the maker curve's
                // upper instant bound, or the maker curve read at the disconnection time.
                if (j.Unz)
                    r.Checks.Add(UnzCheck("Leválasztási idő legfeljebb " + Num(_ref.DisconnectionTimeS, "0.##") + " s, áram-védőkapcsolóval", worstFeed.ToName, worstFeed.Ik1A.Value, worstFeed.Ik1HotA, j.UnzA, j.UnzK, j.UnzTimeS, _ref.DisconnectionTimeS));
                else
                {
                    double instMargin = _ref.ProtectionInstantMargin;
                    double? threshold = null;
                    string limitExpr = "";
                    string advice = null;
                    var curve = j.MakerCurve;
                    // Ik1 as a multiple of the rated current, for example 480 A / 16 A = 30. It is
                    // 0 when the rated current is missing or not positive.
                    double k1Mult = j.NominalA is double nom && nom > 0 ? worstFeed.Ik1A.Value / nom : 0;
                    // When a maker curve with an upper instant bound exists, the upper-bound
                    // branch is preferred over an instantaneous current that is absent or only
                    // taken from the catalogue.
                    bool curveFallback = curve != null && curve.InstantUpperMultiple != null && j.NominalA != null
                        && (j.InstantaneousA == null || j.InstantFromCatalog);
                    if (_ref.Curve5sMultiple(j.Curve) is double c5 && j.NominalA is double nominalA)
                    {
                        // With margin 1.1, multiple 10 and 16 A, this gives 1.1 × 10 × 16 = 176 A.
                        threshold = instMargin * c5 * nominalA;
                        limitExpr = "Követelmény: Ik1 ≥ " + Num(instMargin, "0.##") + " × " + Num(c5, "0.##") + " × " + Num(nominalA, "0.##") + " = " + Num(threshold.Value, "0") + " A, a(z) " + j.Curve.Trim().ToUpperInvariant() + " jelleggörbe szerint. A " + Num(_ref.DisconnectionTimeS, "0.##") + " s-hoz tartozó szorzó " + Num(c5, "0.##") + ", biztonsági tényező " + Num(instMargin, "0.##") + ".";
                    }
                    else if (!curveFallback && j.InstantaneousA is double cat)
                    {
                        if (j.InstantSpread is double sp)
                        {
                            threshold = instMargin * sp * cat;
                            limitExpr = "Követelmény: Ik1 ≥ " + Num(instMargin, "0.##") + " × " + Num(sp, "0.##") + " × " + Num(cat, "0.##") + " = " + Num(threshold.Value, "0")
                                        + " A, a pillanatkioldó áram " + Num(cat, "0.##") + " A, szórás " + Num(sp, "0.##") + ", biztonsági tényező " + Num(instMargin, "0.##") + ". Leválasztási idő " + Num(_ref.DisconnectionTimeS, "0.##") + " s.";
                        }
                        else
                        {
                            // Without a given spread, the default depends on whether the rated
                            // current exceeds 100 A, and no margin is applied in this case.
                            double spread = j.NominalA is double ratedA && ratedA > 100 ? _ref.InstantSpreadDefaultOver100A : _ref.InstantSpreadDefaultUpTo100A;
                            threshold = spread * cat;
                            limitExpr = "Követelmény: Ik1 ≥ " + Num(spread, "0.##") + " × " + Num(cat, "0.##") + " = " + Num(threshold.Value, "0")
                                        + " A, a pillanatkioldó áram " + Num(cat, "0.##") + " A, alapértelmezett szórás " + Num(spread, "0.##") + ". Leválasztási idő " + Num(_ref.DisconnectionTimeS, "0.##") + " s.";
                        }
                        // The maker curve's upper bound is only mentioned in the text when it
                        // exceeds the threshold by more than 1e-6. It does not change the
                        // threshold.
                        if (curve?.InstantUpperMultiple is double up && j.NominalA is double nomA && threshold.Value < up * nomA - 1e-6)
                            limitExpr += " A gyártói görbe felső határa " + Num(up, "0.##")
                                         + " × In = " + Num(up * nomA, "0") + " A, " + curve.Figure + " alapján.";
                    }
                    else if (curve?.InstantUpperMultiple is double up2 && j.NominalA is double nomA2)
                    {
                        double marginK = _ref.MakerCurveMargin;
                        threshold = marginK * up2 * nomA2;
                        limitExpr = "Követelmény: Ik1 ≥ "
                           + (Math.Abs(marginK - 1.0) > 1e-9 ? Num(marginK, "0.##") + " × " : "")
                           + Num(up2, "0.##") + " × " + Num(nomA2, "0.##") + " = " + Num(threshold.Value, "0")
                           + " A, a gyártói görbe pillanatkioldási sávjának felső határa. Leválasztási idő " + Num(_ref.DisconnectionTimeS, "0.##") + " s; szorzó " + Num(up2, "0.##") + "; Ik1/In-hez tartozó idő " + CurveTimeText(curve, k1Mult) + " " + curve.Figure + ".";
                    }
                    else if (curve != null && j.NominalA is double na2)
                    {
                        // If the curve gives no multiple for the disconnection time, no threshold
                        // is set. The curve's reading at Ik1/In is given as advice instead.
                        if (curve.MultipleFor(_ref.DisconnectionTimeS) is double me)
                        {
                            threshold = me * na2;
                            limitExpr = "Követelmény: Ik1 ≥ " + Num(me, "0.0")
                               + " × " + Num(na2, "0.##") + " = " + Num(threshold.Value, "0")
                               + " A, a gyártói görbéről leolvasva; Ik1/In-hez tartozó idő " + CurveTimeText(curve, k1Mult)
                               + " " + curve.Figure + ".";
                        }
                        else
                            advice = "A gyártói görbe: " + CurveTimeText(curve, k1Mult) + "; a " + Num(_ref.DisconnectionTimeS, "0.##")
                               + " s leválasztási idő a görbéről nem olvasható le: " + curve.Figure + ".";
                    }

                    var timeName = "Leválasztási idő legfeljebb " + Num(_ref.DisconnectionTimeS, "0.##") + " s";
                    // Without a threshold the check is NoData, either with the curve advice or
                    // with a fuse-specific or general text.
                    if (threshold == null && advice != null)
                        r.Checks.Add(new CheckLine { Name = timeName, Value = valueExpr, Limit = advice, Status = CheckStatus.NoData, Source = _ref.DisconnectionTimeSource + " " + curve.Source });
                    else if (threshold == null)
                        r.Checks.Add(new CheckLine { Name = timeName, Value = valueExpr, Limit = j.IsFuse ? "Az olvadóbiztosító jelleggörbéje nem ismert." : "A kioldási jelleggörbe nem ismert.", Status = CheckStatus.NoData, Source = _ref.DisconnectionTimeSource });
                    else
                    {
                        bool ok2 = worstFeed.Ik1A.Value >= threshold.Value - 1e-9;
                        bool heatOk2 = worstFeed.Ik1HotA == null || worstFeed.Ik1HotA.Value >= threshold.Value - 1e-9;
                        r.Checks.Add(new CheckLine
                        {
                            Name = timeName + ", " + (j.ApparatusType.Length > 0 ? j.ApparatusType + " " : "kapcsolókészülék ") + (j.NominalA is double ratedA ? Num(ratedA, "0.##") + " A." : ""),
                            Value = valueExpr,
                            Limit = limitExpr,
                            Status = ok2 ? CheckStatus.Pass : CheckStatus.Fail,
                            Source = _ref.DisconnectionTimeSource + (_ref.Curve5sMultiple(j.Curve) is not null ? "; " + _ref.Multiple5sSource : curve != null && limitExpr.Contains("görbe") ? " " + curve.Source : "")
                        });
                        // Same hot-conductor rule as for the current protection check, here
                        // against the disconnection threshold.
                        if (ok2 && !heatOk2 && j.ShortCircuitTempC < 89.999999999)
                            r.Problems.Add("Áramvédelem: a " + Num(_ref.DisconnectionTimeS, "0.##") + " s leválasztási idő meleg vezetéknél (" + Num(j.ShortCircuitTempC, "0.##") + " °C) Ik1 = " + Num(worstFeed.Ik1HotA.Value, "0") + " A, kisebb mint " + Num(threshold.Value, "0") + " A.");
                    }
                }

                // A UNZ current entered while UNZ is off is flagged as not assessable.
                if (j.UnzA is double ua && !j.Unz)
                    r.Checks.Add(new CheckLine { Name = "UNZ üzemi áram max.: " + Num(ua, "0.##") + " A.", Value = valueExpr, Limit = "Az UNZ nincs bekapcsolva, a beállítás nem értékelhető.", Status = CheckStatus.NoData, Source = "UNZ információk" });
            }

            // Runs after all lines above, so its checks follow them in `r.Checks`.
            ComposeProtection(j, r);
            // Loading is total kVA over the rated kVA, for example 180 / 250 → 72 %. It is only
            // ever Info or NoData, never Fail.
            if (j.Transformer != null)
                r.Checks.Add(new CheckLine { Name = "Transzformátor névleges teljesítménye: " + Num(j.Transformer.SnKva, "0.##") + " kVA.", Value = Num(r.Total.Kva, "0.0") + " kVA — " + Num(r.Total.Kva / j.Transformer.SnKva * 100, "0") + " %.", Limit = "", Status = !loadsKnown ? CheckStatus.NoData : CheckStatus.Info, Source = "Transzformátor névleges adatai" });
            // For any kind other than a direct service, this fixed NoData line is always added.
            if (j.Kind != Consts.DirectService)
                r.Checks.Add(new CheckLine { Name = "Áramvédelem a csatlakozási ponton", Value = "Nem értékelhető.", Limit = "§ 15. (8): csak a csatlakozási pontig végzett számításnál értékelhető.", Status = CheckStatus.NoData, Source = "§ 15." });

            // Szöveg a csomópontokról és a fogyasztókról a fenti sorokhoz.
            string NodeName(string id) => j.Nodes.FirstOrDefault(n => n.Id == id)?.Name ?? "";
            // `NodeName` gives "" for an unknown id, so the label falls back to the id itself.
            string NodeLabel(string id) => NodeName(id) is { Length: > 0 } name ? name : id;
            string NodeTitle(string name) => name.Length > 0 ? name : "—";
            string NameList(string name) => name.Length > 0 ? name : "—";
            // Prefers the node's own name and falls back to the given name, always in parentheses.
            string BranchName(string node, string name) => "(" + (node.Length > 0 ? node : name) + ")";
            string ServiceLabel(ServiceResult s) => s.Consumer + " (" + s.NodeName + ")";
            string ServiceWord(int n) => n == 1 ? "bekötés nélkül" : "bekötések nélkül";
            // The wire text and its comma are left out when the wire text is empty, and the
            // single-phase note is added only when `single` is true.
            string SegmentEquipment(string wire, double lengthM, bool single) =>
                (wire.Length > 0 ? wire + ", " : "") + Num(lengthM, "0") + " m" + (single ? ", egyfázisú" : "");
            // With `reported` true it lists separate-project nodes, and with false it lists all
            // others.
            string NodeList(bool reported) => string.Join(", ", r.WithoutService
                .Where(w => reported == w.SeparateProject).Select(w => w.NodeName).Where(n => n.Length > 0).Distinct());
            // Times under 10 s show up to two decimals, longer ones are rounded to whole seconds,
            // and a null time reads as off the curve.
            string CurveTimeText(MakerCurve c, double k) => c.Instant(k) ? "pillanatszerű"
                : c.TimeAt(k) is double t ? Num(t, t < 10 ? "0.##" : "0") + " s" : "a görbén kívül";
        }
    }
}
