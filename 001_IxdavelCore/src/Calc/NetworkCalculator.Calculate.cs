/*
 * Runs the network calculation for one line laid out as a tree of nodes, with the first node as
 * the source. Calculate indexes the nodes by parent and walks them breadth-first from the root.
 * For each child segment it uses Segment (or SegmentWith for mixed loads) to get current, voltage
 * drop and loop impedance. It carries cumulative values from parent to child in dictionaries keyed
 * by node id, then turns the loop impedance into single-phase short-circuit currents.
 * Breadth-first order matters because a parent's entries must exist before its children read them.
 * After the walk it writes the assumption texts, runs the general checks and finally the night
 * lighting check in AddLight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Calc
{
    /// <summary>
    /// Network calculation: walks the rooted tree from the bus, computes per-segment
    /// voltage drop with the reference coefficients, branch/concentrated loads and the
    /// single-phase short-circuit current, and checks the night lighting wire.
    /// </summary>
    public sealed partial class NetworkCalculator
    {
        // Relative voltage drop: ΔU% = (P·R + Q·X)·L / (U²·10) on the line voltage for a
        // three-phase segment, doubled on the phase voltage for a single-phase one.
        public SegmentNumbers Segment(WireData wire, bool single, LoadResult load, double lengthM,
                                      CalcInput input, CalcResult? sink = null)
        {
            // Problems and assumptions raised while getting resistances go into the caller's
            // result when one is passed, otherwise into a throwaway result.
            var target = sink ?? new CalcResult();
            var numbers = new SegmentNumbers();
            // An explicit ΔU resistance on the wire overrides the temperature-scaled value. The
            // short-circuit resistance is always scaled, because it feeds only the loop impedance
            // and not ΔU.
            var resistance = wire.RDeltaU ?? ResistanceAt(wire, input.DeltaUTempC, target, Ru.ForDeltaU);   // for ΔU
            var zeroResistance = ResistanceAt(wire, input.ShortCircuitTempC, target, Ru.ForShortCircuit);   // at the short-circuit temperature → Ik1
            var reactance = single ? wire.X0TwoCore : wire.X0FourCore;
            var km = lengthM / 1000.0;
            // Example: with P=10 kW, Q=5 kvar, R=0.6 and X=0.3 Ω/km, L=500 m and ULine of 0.4, the
            // three-phase drop is (6+1.5)·0.5/(0.16·10) ≈ 2.34 %.
            numbers.CurrentA = single ? load.Kva / UPhase : load.Kva / (Math.Sqrt(3) * ULine);
            numbers.DeltaUPercent = single
                ? 2.0 * (load.Kw * resistance + load.Kvar * reactance) * km / (UPhase * UPhase * 10.0)
                : (load.Kw * resistance + load.Kvar * reactance) * km / (ULine * ULine * 10.0);
            // The loop is phase plus neutral resistance, with twice the reactance for the
            // go-and-return path. Example: with 0.8 Ω/km on both conductors, X=0.3 and 0.5 km,
            // this gives 0.5·√(1.6²+0.6²) ≈ 0.85 Ω. None of the loop values depend on the load.
            numbers.LoopOhm = km * Math.Sqrt(Math.Pow(zeroResistance + NeutralResistance(wire, zeroResistance), 2) + Math.Pow(2 * reactance, 2));

            // Hot loop impedance, when the hot resistances are known.
            numbers.HotKnown = wire.R90.HasValue && (!wire.RNeutral20.HasValue || wire.RNeutral90.HasValue);
            // When the neutral has its own 20 °C value but no 90 °C one, the phase R90 stands in.
            // This case is already marked as not known in HotKnown.
            numbers.LoopHotOhm = wire.R90 is double r90
                ? km * Math.Sqrt(Math.Pow(r90 + (wire.RNeutral20.HasValue
                                                 ? wire.RNeutral90 ?? r90 : r90), 2) + Math.Pow(2 * reactance, 2))
                : 0;
            numbers.ROhm = resistance * km;
            numbers.XOhm = reactance * km;
            // The percentage is converted back to volts on the voltage the drop was computed on.
            // The factor of 1000 matches the line comment giving the result in volts. With the
            // example above: 2.34/100·0.4·1000 ≈ 9.4 V.
            numbers.DeltaUV = numbers.DeltaUPercent / 100.0 * (single ? UPhase : ULine) * 1000.0;   // V
            return numbers;
        }

        /// <summary>ΔU of a mixed segment: the distributed (three-phase) load and the concentrated
        /// (single-phase) load are computed separately and their drops added; the drop in volts
        /// refers to the phase voltage.</summary>
        public SegmentNumbers SegmentWith(WireData wire, LoadResult load, LoadResult concentrated,
                                          double lengthM, CalcInput input, CalcResult? sink = null)
        {
            // The distributed part is the total minus the concentrated part, clamped at zero.
            // Example: a 20 kW segment with a 5 kW concentrated consumer gives 15 kW three-phase
            // plus 5 kW single-phase.
            var distributed = new LoadResult
            {
                EveningKw = Math.Max(0, load.Kw - concentrated.Kw),
                Kvar = Math.Max(0, load.Kvar - concentrated.Kvar),
            };
            var result = Segment(wire, false, distributed, lengthM, input, sink);
            var added = Segment(wire, true, concentrated, lengthM, input, sink);
            // Only the percentages are added, because the two parts were computed on different
            // voltages. The volts are then recomputed from the summed percentage.
            result.DeltaUPercent += added.DeltaUPercent;
            result.DeltaUV = result.DeltaUPercent / 100.0 * UPhase * 1000.0;
            // The current is the sum of the three-phase current of the distributed load and the
            // single-phase current of the concentrated load.
            result.CurrentA = distributed.Kva / (Math.Sqrt(3) * ULine) + concentrated.Kva / UPhase;
            return result;
        }

        /// <summary>Neutral conductor resistance for a given phase resistance: scaled by the
        /// 20 °C neutral-to-phase ratio; without neutral data the phase value is used.</summary>
        private static double NeutralResistance(WireData wire, double phaseOhm) =>
            wire.RNeutral20 is { } r20 && wire.R20 > 0 ? r20 * phaseOhm / wire.R20 : phaseOhm;

        /// <summary>
        /// Convenience overload: any problems or assumptions produced are collected into lists that
        /// are thrown away.
        /// </summary>
        public double? TransformerZt3(TransformerInfo? t)
            => TransformerZt3(t, new List<string>(), new List<string>());

        /// <summary>Joins consumers into one production consumer: the coincidence factor Ko is
        /// applied to the summed evening and day loads, with the resulting power factor.</summary>
        public Consumer Group(IReadOnlyList<Consumer> consumers, double ko, string name,
                              string source, string method)
        {
            double kw = 0, dayKw = 0, reactive = 0;
            foreach (var consumer in consumers)
            {
                // Each consumer is loaded on its own with zero growth, so the growth factor is not
                // applied at this point.
                var one = Load(new[] { consumer }, method, 0);
                kw += one.EveningKw;
                dayKw += one.DayKw;
                // A power factor outside (0, 1] counts as 1, so that consumer adds no reactive
                // power. Example: 10 kW at cosφ 0.8 adds 10·0.6/0.8 = 7.5 kvar.
                var cos = one.CosPhi > 0 && one.CosPhi <= 1 ? one.CosPhi : 1;
                reactive += one.EveningKw * Math.Sqrt(1 - cos * cos) / cos;   // reactive = P(evening)·tgφ
            }
            // The combined power factor comes from the unscaled sums: 10 kW with 7.5 kvar gives
            // 0.8. Ko scales the powers but leaves cosφ unchanged.
            var cosPhi = kw > 0 ? kw / Math.Sqrt(kw * kw + reactive * reactive) : 1;
            // A blank source falls back to the bus name.
            var label = source.Trim().Length > 0 ? source.Trim() : Ru.BusName;
            return new Consumer
            {
                Kind = ConsumerKind.Production,
                Name = name + " (K\u043e" + T(ko, Ru.Two) + Ru.Rp,
                Count = 1,
                Phases = 3,
                PowerKw = ko * kw,
                PowerDayKw = ko * dayKw,
                CosPhi = Math.Round(cosPhi, 4),
                Source = string.Format(Ru.GroupedConsumerSource, name, T(ko, Ru.Two), label, consumers.Count)
                    + " K\u043e=" + T(ko, Ru.Two) + " \u00d7 \u03a3P=" + T(kw, Ru.Two) + " = " + T(ko * kw, Ru.Two)
                    + " kW (evening) \u00d7 K\u043e=" + T(ko, Ru.Two) + " \u00d7 \u03a3P=" + T(dayKw, Ru.Two) + " = " + T(ko * dayKw, Ru.Two)
                    + " kW (day); cos\u03c6=" + T(cosPhi, Ru.Two) + ".",
            };
        }

        public CalcResult Calculate(CalcInput input)
        {
            var result = new CalcResult
            {
                LineName = input.LineName,
                LineKey = input.LineKey,
                SourceId = input.SourceId,
                Kind = input.Kind,
                IdleText = input.IdleText,
                BusSection = input.BusSection,
                PostEmergency = input.PostEmergency,
                ReserveName = input.ReserveName,
            };
            var nodes = input.Nodes;
            // A tree needs a root and at least one child to form a segment; otherwise the result
            // only reports the problem.
            if (nodes.Count < 2)
            {
                result.Problems.Add(Ru.NoSegments);
                return result;
            }

            // ToDictionary throws on duplicate node ids. Nodes without a parent are left out of
            // the child map, and nodes not reachable from the first node are never visited.
            var byId = nodes.ToDictionary(n => n.Id);
            var children = nodes.Where(n => n.ParentId != null)
                                .GroupBy(n => n.ParentId!)
                                .ToDictionary(g => g.Key, g => g.ToList());
            // The child map is also kept in the shared field for the rest of this calculation.
            _children = children;

            // The lighting wire section is given by the user, not taken from the segment list.
            WireData? lightWire = input.LightWireSection > 0
                && _ref.Wires.TryGetValue(input.LightWireSection, out var lightWireFound)
                    ? lightWireFound : null;

            // The lighting-wire drop is tracked apart from the main line drop, starting at 0 % at
            // the source.
            var lightFromSource = new Dictionary<string, double> { [nodes[0].Id] = 0 };   // %, down the lighting wire to a node
            var lightNotes = new List<string>();
            // A null impedance here means no short-circuit currents are computed anywhere in the
            // walk.
            var transformerZt3 = TransformerZt3(input.Transformer, result.Problems, result.Assumptions);
            var root = nodes[0];

            // Load at the source, with the growth factor.
            result.Total = Load(Participating(root), input.Method, input.GrowthPercent);
            // Problems from the total load are merged in without duplicates.
            foreach (var problem in result.Total.Problems)
                if (!result.Problems.Contains(problem))
                    result.Problems.Add(problem);

            var fromSource = new Dictionary<string, double> { [root.Id] = 0 };   // %, down the line to a node
            var oddDU = new Dictionary<string, double> { [root.Id] = 0 };   // %, as fromSource, but a fixed-wire segment keeps its parent's value
            var distance = new Dictionary<string, double> { [root.Id] = 0 };   // m, real cable length from the source

            // Phase–neutral loop impedance from the source (cold, hot, hot data known).
            var loops = new Dictionary<string, (double Loop, double LoopHot, bool HotKnown)> { [root.Id] = (0, 0, true) };
            // Place codes: 2 marks a fixed-wire segment, 1 a branch, 0 the main line.
            var placeAt = new Dictionary<string, int> { [root.Id] = 0 };

            var queue = new Queue<CalcNode>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                // Leaf nodes have no entry in the child map and end here.
                if (!children.TryGetValue(node.Id, out var kids)) continue;
                foreach (var child in kids)
                {
                    queue.Enqueue(child);
                    var single = child.Phases == 1;
                    var segmentResult = new SegmentResult
                    {
                        FromName = node.Name,
                        ToName = child.Name,
                        ToId = child.Id,
                        ToTag = child.Tag,
                        FromId = node.Id,
                        LengthM = child.LengthM,
                        Section = child.Section,
                        Phases = single ? 1 : 3,
                        WireText = child.WireText.Length > 0 ? child.WireText : string.Format(Ru.WirePhases, single ? 2 : 4, child.Section),
                    };
                    // A branch marks all its non-fixed-wire descendants as 1. Under a fixed-wire
                    // segment (2), children go back to 0 unless they are themselves branch joints.
                    var place = child.FixedWire ? 2
                        : placeAt[node.Id] == 1 || child.Joint == JointKind.Branch ? 1 : 0;
                    placeAt[child.Id] = place;
                    segmentResult.Place = place;
                    segmentResult.Load = Load(Participating(child), input.Method, input.GrowthPercent);
                    // This load-only current is replaced later if the segment also carries
                    // concentrated consumers.
                    segmentResult.CurrentA = single
                        ? segmentResult.Load.Kva / UPhase
                        : segmentResult.Load.Kva / (Math.Sqrt(3) * ULine);

                    var parentLoop = loops[node.Id];
                    var wire = child.Wire;
                    if (single) segmentResult.Method = Ru.MethodOne;
                    // A wire set on the node wins; otherwise the wire is looked up by section in
                    // the reference data.
                    if (wire != null || _ref.Wires.TryGetValue(child.Section, out wire))
                    {
                        // These numbers come from the full segment load. Their loop impedance is
                        // reused below even when a mixed calculation replaces the drop, because
                        // the loop does not depend on the load.
                        var numbers = Segment(wire, single, segmentResult.Load, child.LengthM, input, result);
                        segmentResult.AllowableA = wire.AllowableA;
                        segmentResult.AllowableSource = wire.AllowableSource;
                        segmentResult.DeltaUPercent = numbers.DeltaUPercent;
                        segmentResult.ROhm = numbers.ROhm;
                        segmentResult.XOhm = numbers.XOhm;
                        segmentResult.DeltaUV = numbers.DeltaUV;
                        // Only three-phase segments are split into distributed and concentrated
                        // loads.
                        var concentratedConsumers = single ? new List<(CalcNode Node, Consumer Load)>() : Concentrated(child);
                        if (concentratedConsumers.Count > 0)
                        {
                            var mixed = SegmentWith(wire, segmentResult.Load,
                                Load(concentratedConsumers.Select(m => m.Load).ToList(), input.Method, input.GrowthPercent),
                                child.LengthM, input, result);
                            // R and X stay as computed from the full load; only the drop, the
                            // volts and the current come from the mixed calculation.
                            segmentResult.DeltaUPercent = mixed.DeltaUPercent;
                            segmentResult.DeltaUV = mixed.DeltaUV;
                            segmentResult.CurrentA = mixed.CurrentA;   // three-phase distributed + single-phase concentrated
                            segmentResult.Method = Ru.MethodOne;
                            segmentResult.Concentrated = string.Join(Ru.And,
                                concentratedConsumers.Select(m => $"{m.Load.Name} ({Ru.T(m.Load.PowerKw, Ru.TwoPlaces)})"));
                        }
                        // Loop impedances add up along the path. Hot data stay known only if every
                        // segment back to the source has them.
                        loops[child.Id] = (parentLoop.Loop + numbers.LoopOhm,
                                           parentLoop.LoopHot + numbers.LoopHotOhm,
                                           parentLoop.HotKnown && numbers.HotKnown);
                    }
                    else
                    {
                        // The problem text is added once per wire text, however many segments lack
                        // data.
                        var reference = Ru.NoWireDataBefore + segmentResult.WireText + Ru.NoWireDataAfter;
                        if (!result.Problems.Contains(reference)) result.Problems.Add(reference);
                        segmentResult.NoData = child.NoWireWhy.Length > 0 ? child.NoWireWhy : reference;
                        // NaN makes every descendant's loop NaN as well, so no short-circuit
                        // current is given below a segment without wire data.
                        loops[child.Id] = (double.NaN, double.NaN, false);
                    }

                    // Night lighting: a lamp tap is noted; otherwise the lighting wire with its own
                    // resistance and this segment's neutral carries the lamps of this segment.
                    lightFromSource[child.Id] = lightFromSource[node.Id];
                    var lights = LightConsumers(child);
                    if (lights.Count > 0)
                    {
                        var lightLoad = Load(lights, input.Method, input.GrowthPercent);
                        segmentResult.LightWireKw = lightLoad.Kw;
                        // Lamp taps are only listed in the notes and add no lighting drop.
                        if (child.Tag.StartsWith(Ru.LightTapTag, StringComparison.Ordinal))
                        {
                            var note = Ru.LightTapFrom + node.Name + ", " + child.Name + Ru.LightTapWire
                                       + segmentResult.WireText + Ru.LightTapTo + child.Name;
                            if (!lightNotes.Contains(note)) lightNotes.Add(note);
                        }
                        else if (lightWire != null && wire != null)
                        {
                            // This step is skipped when either the lighting wire or this segment's
                            // wire is unknown.
                            var km = child.LengthM / 1000.0;
                            var lightResistance = ResistanceAt(lightWire, input.DeltaUTempC, result, Ru.ForDeltaU);
                            var phaseResistance = wire.RDeltaU ?? ResistanceAt(wire, input.DeltaUTempC, result, Ru.ForDeltaU);
                            var neutralResistance = NeutralResistance(wire, phaseResistance);
                            // The lamp current flows out on the lighting wire and returns on this
                            // segment's neutral. So both resistances and both two-core reactances
                            // are added, on the phase voltage without the factor 2 used in
                            // Segment.
                            lightFromSource[child.Id] += (lightLoad.Kw * (lightResistance + neutralResistance)
                                                          + lightLoad.Kvar * (lightWire.X0TwoCore + wire.X0TwoCore))
                                                         * km / (UPhase * UPhase * 10.0);
                        }
                    }

                    // The drop to a node is its parent's drop plus this segment's drop.
                    fromSource[child.Id] = fromSource[node.Id] + segmentResult.DeltaUPercent;
                    // A fixed-wire segment does not raise the line drop; its node keeps the
                    // parent's value.
                    oddDU[child.Id] = segmentResult.Place == 2 ? oddDU[node.Id] : fromSource[child.Id];
                    distance[child.Id] = distance[node.Id] + child.LengthM;
                    segmentResult.DeltaUFromSourcePercent = fromSource[child.Id];
                    segmentResult.DistanceM = distance[child.Id];
                    segmentResult.LineDeltaUFromSourcePercent = oddDU[child.Id];

                    // Single-phase short-circuit current: phase voltage over the transformer impedance
                    // plus the phase–neutral loop impedance from the source; the hot value where its
                    // data are known along the whole path.
                    var path = loops[child.Id];
                    // Example: with UPhase of 0.23, a transformer impedance of 0.1 Ω and a loop of
                    // 0.85 Ω, Ik1 = 230/0.95 ≈ 242 A.
                    if (transformerZt3 is { } zt3 && !double.IsNaN(path.Loop))
                    {
                        segmentResult.Ik1A = UPhase * 1000.0 / (zt3 + path.Loop);
                        if (path.HotKnown) segmentResult.Ik1HotA = UPhase * 1000.0 / (zt3 + path.LoopHot);
                    }

                    // Segments are added in breadth-first order, level by level from the source.
                    result.Segments.Add(segmentResult);
                    AddServices(child, input, segmentResult, fromSource[child.Id], path,
                                 transformerZt3, result);
                }
            }

            foreach (var note in input.Notes) result.Assumptions.Add(note);
            result.Assumptions.Add(Ru.NetDeltaConditionsAt + _ref.VoltageLabel + Ru.VoltageSourceSeparator
                + _ref.VoltageSource + Ru.Period);
            // The scaling remark is left out when the temperature equals the cold reference within
            // 1e-9. Every section without reference data is listed once.
            result.Assumptions.Add(Ru.VoltageDropWithTemperature + T(input.DeltaUTempC, Ru.Two) + Ru.DegreesC
                + (Math.Abs(input.DeltaUTempC - ColdTempC) < 1e-9 ? Ru.Empty : Ru.ScaledFromCold)
                + Ru.ResistanceNote
                + (result.Segments.Any(s => s.NoData != null)
                    ? Ru.NoReferenceDataForSections
                      + string.Join(Ru.And, result.Segments.Where(s => s.NoData != null)
                          .SelectMany(s => Sections(s.WireText))
                          .Distinct()) + Ru.SectionsEnd
                    : Ru.Period));
            if (nodes.Any(n => n.Joint != JointKind.None))
                result.Assumptions.Add(Ru.ParallelRouteResistance);
            result.Assumptions.Add(Ru.ShortCircuitWithTemperature + T(input.ShortCircuitTempC, Ru.Two) + Ru.DegreesC
                + (Math.Abs(input.ShortCircuitTempC - ColdTempC) < 1e-9 ? Ru.Period : Ru.ShortCircuitScaledFromCold));
            result.Assumptions.Add(Ru.ShortCircuitFromTransformer);
            result.Assumptions.Add(input.GrowthPercent > 0
                ? Ru.GrowthWith + T(input.GrowthPercent, Ru.Two) + Ru.GrowthPercentSuffix
                : Ru.GrowthNone);
            result.Assumptions.Add(input.Kind == Ru.KindFeed
                ? Ru.BranchesWithTransformer
                : Ru.ClusterAndMotor);
            if (result.Segments.Any(s => s.Phases == 1) && input.Method == Ru.MethodOne)
                result.Assumptions.Add(Ru.SinglePhaseTakesOwnBranch);
            // Steps ending with this marker name the consumers that fell back to the default cosφ.
            var missingCos = result.Total.Steps.Where(s => s.EndsWith(" — Cosφ n/s.")).ToList();
            if (missingCos.Count > 0)
                result.Assumptions.Add(Ru.MissingNameplateCosPhi + T(_ref.DefaultCosPhi, Ru.Two) + Ru.MissingCosPhiFor
                    + string.Join(Ru.And, missingCos.Select(TrimPeriod)) + Ru.MissingCosPhiEnd);
            if (input.Method == Ru.MethodTwo)
                result.Assumptions.Add(Ru.SimultaneitoNotInferred);

            // General checks go in first, so the lighting check added by AddLight comes after
            // them.
            AddChecks(input, result);
            AddLight(input, result, LightConsumers(root), lightFromSource, lightWire, lightNotes, byId);

            return result;
        }

        /// <summary>Night lighting check: the lighting wire carries every lamp; the voltage drop at
        /// the least favourable lamp point is compared with the limit.</summary>
        private void AddLight(CalcInput input, CalcResult result, List<Consumer> lights,
            Dictionary<string, double> lightFromSource, WireData? lightWire, List<string> lightNotes,
            Dictionary<string, CalcNode> byId)
        {
            // Without lamp consumers, no lighting result, check or lighting assumption is
            // produced.
            if (lights.Count == 0) return;
            var load = Load(lights, input.Method, input.GrowthPercent);
            var totalLamps = lights.Sum(m => m.Count);
            // The lighting current is taken as single-phase on the phase voltage.
            var lightResult = new LightWireResult
            {
                Section = input.LightWireSection,
                Lamps = totalLamps,
                Kw = load.Kw,
                CurrentA = load.Kva / UPhase,
                LimitPercent = input.LightLimitPercent,
                LimitSource = input.LightLimitSource,
            };

            // The lamp point with the greatest voltage drop along the lighting wire.
            var lampStart = byId.Values.Where(n => n.LampsHere > 0 && lightFromSource.ContainsKey(n.Id)).ToList();
            if (lampStart.Count > 0)
            {
                // Ties keep the first node in dictionary order.
                var d = lampStart.OrderByDescending(n => lightFromSource[n.Id]).First();
                lightResult.DeltaUPercent = lightFromSource[d.Id];
                lightResult.ToName = d.Name;
            }

            // The lamp wattage goes into the text only when all lamps with a power have the same
            // one.
            var distinctM = lights.Where(m => m.PowerW > 0).Select(m => m.PowerKw.Value).Distinct().ToList();
            var text = string.Format(Ru.LampsFormat, totalLamps, LampWord(totalLamps))
                + (distinctM.Count == 1 ? Ru.WGreater1 + T(distinctM[0] * 1000.0, Ru.General) + Ru.W1 : Ru.Empty)
                + (load.Kw > 0 ? Ru.OverAll + T(load.Kw, Ru.OneFracTwo) + Ru.W2
                    + T(lightResult.CurrentA, Ru.TwoPlaces) + Ru.OfResultedTo : Ru.Empty);
            // Only the first problem found is reported: no section given, then a section missing
            // from the reference, then no lamp power.
            if (input.LightWireSection <= 0) lightResult.Problem = Ru.NoPointOfConnection;
            else if (lightWire == null) lightResult.Problem = string.Format(Ru.NoWireForLightFormat, input.LightWireSection);
            else if (load.Kw <= 0) lightResult.Problem = Ru.NoLampConsumers;

            lightResult.Text = Ru.UpTo + (input.LightWireSection > 0 ? input.LightWireSection.ToString(CultureInfo.InvariantCulture) : Ru.EnDash)
                + Ru.Wire2KW + text
                + (lightResult.Problem.Length == 0
                    ? $" {Ru.VoltageDropAt} {lightResult.ToName}, {T(lightResult.DeltaUPercent, Ru.One)}% " + Ru.Is
                      + T(lightResult.LimitPercent, Ru.Two) + Ru.WithIndex
                    : Ru.CheckLighting + lightResult.Problem)
                + ".";
            result.LightWire = lightResult;
            // Any problem gives a missing status. Otherwise the drop is compared with the limit
            // using a 1e-9 tolerance, so a drop equal to the limit passes.
            result.Checks.Add(new CheckLine
            {
                Name = Ru.LightingDropName + (lightResult.ToName.Length > 0 ? lightResult.ToName : Ru.AtPointOfConnection),
                Value = lightResult.Problem.Length == 0
                    ? string.Format(Ru.LightingDropValueFormat, T(lightResult.DeltaUPercent, Ru.One), lightResult.Section, text)
                    : lightResult.Problem,
                Limit = Ru.LimitPrefix + T(lightResult.LimitPercent, Ru.Two) + Ru.OrLess,
                Status = lightResult.Problem.Length > 0 ? CheckStatus.Missing
                         : lightResult.DeltaUPercent <= lightResult.LimitPercent + 1e-9 ? CheckStatus.Ok : CheckStatus.Exceeds,
                Source = lightResult.LimitSource.Length > 0 ? lightResult.LimitSource : Ru.DocumentedLightingMethodology,
            });
            // The lamp-tap notes gathered during the walk are attached to the lighting assumption.
            result.Assumptions.Add(Ru.LightingNightNetwork
                + (lightNotes.Count > 0 ? Ru.At + string.Join(Ru.And, lightNotes) + Ru.Period : Ru.Empty));
        }
    }
}
