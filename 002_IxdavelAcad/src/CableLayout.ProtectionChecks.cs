/*
 * Adds cable-line protection and metering checks to network calculation results, and attaches plan
 * cable lines to service nodes of overhead networks. For each tagged node, AddProtectionChecks
 * finds the result segment that ends at it and reads the cable-line record named by the handle in
 * the node's tag. It then appends check lines for the trip setting, the protection-to-ampacity
 * ratio or overload limit, the CT primary current, residual-current protection and short-circuit
 * sensitivity. The lookup state is passed by ref through every ReadLineRecord call within one run.
 * FeederText builds the feeder label used in those checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    public static void AttachToOverhead(Database db, Transaction tr, ProjectSettings s,
        List<CalcInput> overhead, KlPlan plan)
    {
        // An empty plan has nothing to attach, so the input networks are left untouched.
        if (plan.Lines.Count == 0) return;
        foreach (var inp in overhead)
            foreach (var node in inp.Nodes.ToList())
            {
                if (!node.IsService) continue;
                // The filter object holds the current node, so its StartsAtNode method can serve
                // as the Where predicate.
                var filter = new NodeLineFilter { node = node };
                foreach (var rec in plan.Lines.Where(filter.StartsAtNode))
                    AddLineNode(tr, plan, s, inp, rec, node.Id, true, false, new HashSet<ObjectId>(), null, null);
            }
    }

    /// <summary>
    /// Формирует текст фидера: поля без значения пропускаются.
    /// </summary>
    public static string FeederText(FeederData f)
    {
        // The trip setting takes precedence over the nominal rating, matching the protection
        // setting used in AddProtectionChecks.
        double? hold = f.TripA ?? f.NominalA;
        // With no setting and no apparatus type there is nothing to describe, so the skip value is
        // returned on its own.
        if (!hold.HasValue && f.ApparatusType.Length == 0) return StringTable.GetString30();
        return string.Concat(
            f.ApparatusType.Length > 0 ? f.ApparatusType : StringTable.NoApparatusType(),
            f.NominalA.HasValue
                ? StringTable.GetString53() + App.Num(f.NominalA.Value, StringTable.Format2()) + StringTable.AmpereUnit()
                : StringTable.GetString30(),
            f.Curve.Length > 0 ? StringTable.CurvePrefix() + f.Curve : StringTable.GetString30(),
            f.TripA.HasValue
                ? StringTable.TripPrefix() + App.Num(f.TripA.Value, StringTable.Format2()) + StringTable.AmpereUnit()
                : StringTable.GetString30(),
            f.InstantaneousA.HasValue
                ? StringTable.InstantPrefix() + App.Num(f.InstantaneousA.Value, StringTable.Format2()) + StringTable.AmpereUnit()
                : StringTable.GetString30(),
            f.Unz ? StringTable.UnzPrefix() + (f.UnzA.HasValue
                ? StringTable.GetString53() + App.Num(f.UnzA.Value, StringTable.Format2()) + StringTable.AmpereUnit()
                : StringTable.GetString30()) : StringTable.GetString30());
    }

    /// <summary>
    /// The decision is left entirely to DeviceKinds.IsFuseType.
    /// </summary>
    private static bool IsFuseDevice(string d) => DeviceKinds.IsFuseType(d);

    /// <summary>
    /// Проверка счётчика: первичный ток ТТ должен быть не меньше расчётного тока.
    /// </summary>
    private static void AddMeteringCheck(KlLineRecord rec, double currentA, CalcResult result)
    {
        var above = new CurrentFilter { currentA = currentA };
        var m = rec.Meter;
        // Only meters connected through current transformers and not placed at the cabinet place
        // are checked; anything else adds no line.
        if (m == null || !m.ViaCt || m.Place == StringTable.CabinetPlace()) return;
        // The standard primary currents are sorted ascending, and the first one that passes the
        // filter built from currentA becomes the suggestion.
        double? nearest = EkScheme.Metering.PrimaryA.OrderBy(v => v).ToList()
            .Where(above.IsAboveCurrent)
            .Select(v => (double?)v).FirstOrDefault();
        string have = nearest.HasValue
            ? StringTable.NearestPrimaryPrefix() + App.Num(nearest.Value, StringTable.Format2()) + StringTable.AmpereUnit()
            : StringTable.GetString30();
        // Only the first part of the CT ratio string, as split by MeteringReference, is read as
        // the primary current.
        var ratio = MeteringReference.Split(m.CtRatio).Item1;
        var lim = rec.Name + StringTable.CtSuffix() + (m.CtRatio.Length > 0 ? m.CtRatio : StringTable.NoCtRatio());
        // A comma is replaced by a dot so both decimal separators parse under the invariant
        // culture. A primary that fails to parse or is zero or negative gives a NoData line.
        if (!double.TryParse(ratio.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                Inv, out double pri) || pri <= 0)
        {
            result.Checks.Add(new CheckLine { Name = lim,
                Value = StringTable.CurrentPrefix() + App.Num(currentA, StringTable.Format3()) + StringTable.AmpereUnit(),
                Limit = StringTable.NoPrimaryLimit() + (have.Length > 0 ? StringTable.NearestSeparator() + have : StringTable.GetString30()),
                Status = CheckStatus.NoData, Source = StringTable.MeteringSource() });
            return;
        }
        // The 1e-9 tolerance keeps exact equality from failing on rounding. Example: at 180 A, if
        // the suggestion is 200, a primary of 150 is NotOk, 300 is Mismatch (oversized) and 200 is
        // Ok.
        bool under = pri < currentA - 1e-9;
        // No suggestion means the primary can never be marked oversized.
        bool over = nearest.HasValue && pri > nearest.Value + 1e-9;
        result.Checks.Add(new CheckLine { Name = lim,
            Value = $"{StringTable.PrimaryPrefix()}{App.Num(pri, StringTable.Format2())}{StringTable.PrimaryCurrentSeparator()}{App.Num(currentA, StringTable.Format3())}{StringTable.AmpereUnit()}",
            Limit = under ? StringTable.PrimaryBelowCurrent() + (have.Length > 0 ? StringTable.NearestSeparator() + have : StringTable.GetString30())
                : over ? StringTable.PrimaryOversized() + have : StringTable.PrimaryMatches(),
            Status = under ? CheckStatus.NotOk : over ? CheckStatus.Mismatch : CheckStatus.Ok,
            Source = StringTable.MeteringSource() });
    }

    /// <summary>
    /// Дополняет результат расчёта проверками защиты линий и фидеров.
    /// </summary>
    public static void AddProtectionChecks(Transaction tr, Database db, CalcInput input, CalcResult result, KlPlan plan = null)
    {
        var lookup = new LineLookup { plan = plan };
        var amp = Reference.Ampacity;
        // Without ampacity reference data no check of any kind is added, including metering
        // checks.
        if (amp == null) return;
        // In post-emergency mode line checks and metering checks are skipped, but the feeder
        // protection checks below still run.
        if (!input.PostEmergency)
            foreach (var node in input.Nodes.Where(DelegateCache.Instance.HasSpecTag))
            {
                var host = new SegmentToNodeFilter { hostNode = node };
                var seg = result.Segments.FirstOrDefault(host.EndsAtHostNode);
                if (seg == null) continue;
                // The tag prefix is cut off, and the remaining text is resolved as a drawing
                // handle to the line record.
                var rec = ReadLineRecord(tr, HandleToId(db, node.Tag.Substring(StringTable.LineTagPrefix().Length)), ref lookup);
                if (rec != null) AddLineChecks(input, node, rec, seg.WireText, result, true);
            }
        foreach (var node in input.Nodes.Where(DelegateCache.Instance.HasLoadTagSixth))
        {
            var match = new NodeSegmentFilter { node = node };
            var dev = result.Segments.FirstOrDefault(match.EndsAtNode);
            if (dev == null) continue;
            var rec = ReadLineRecord(tr, HandleToId(db, node.Tag.Substring(StringTable.DeviceTagPrefix().Length)), ref lookup);
            if (rec == null) continue;
            if (!input.PostEmergency) AddMeteringCheck(rec, dev.CurrentA, result);
            var fh = rec.Feeder;
            // The same trip-or-nominal precedence as FeederText gives the setting that every later
            // comparison uses.
            double? hold = fh.TripA ?? fh.NominalA;
            // For a TP-kind network, residual-current and short-circuit checks are dropped for
            // feeders whose parent is the first node, or when any node satisfies IsParentOfTag.
            bool unzSkip = input.Kind == StringTable.TpKind() &&
                (node.ParentId == input.Nodes[0].Id || input.Nodes.Any(match.IsParentOfTag));
            string label = string.Concat(rec.Name, StringTable.FeederLabelSeparator(),
                FeederText(fh).Length > 0 ? FeederText(fh) : StringTable.NoFeederSetting());
            // Without any setting the feeder gets a single NoData line, line checks still run, and
            // every setting-dependent check is skipped.
            if (!hold.HasValue)
            {
                result.Checks.Add(new CheckLine { Name = label,
                    Value = string.Concat(StringTable.CurrentPrefix(), App.Num(dev.CurrentA, StringTable.Format3()), StringTable.AmpereUnit()),
                    Limit = StringTable.NoProtectionLimit(),
                    Status = CheckStatus.NoData, Source = amp.ProtectionByCurrentSource });
                if (!input.PostEmergency) AddLineChecks(input, node, rec, dev.WireText, result, false);
                continue;
            }
            string setting = fh.TripA.HasValue ? StringTable.TripSettingSuffix() : StringTable.NominalSettingSuffix();
            // Example: 95.5 A through a 100 A setting is Ok; 101 A is NotOk.
            result.Checks.Add(new CheckLine { Name = string.Concat(label, StringTable.TripCheckSuffix()),
                Value = string.Concat(App.Num(dev.CurrentA, StringTable.Format3()), StringTable.AmpereUnit()),
                Limit = $"{StringTable.NotAbovePrefix()}{App.Num(hold.Value, StringTable.Format2())}{StringTable.ValueSeparator()}{setting}{StringTable.ClosingBracket()}",
                Status = dev.CurrentA <= hold.Value + 1e-9 ? CheckStatus.Ok : CheckStatus.NotOk,
                Source = string.Concat(amp.ProtectionByCurrentSource, StringTable.ProtectionSourceSuffix()) });
            if (dev.AllowableA is double allow && allow > 0)
            {
                bool fuse = fh.IsFuse;
                // The minimum ratio is chosen by device: fuse, adjustable breaker (trip set) or
                // fixed breaker (nominal only).
                double minPercent = fuse ? amp.FusePercent
                    : fh.TripA.HasValue ? amp.AdjustableInversePercent : amp.FixedInversePercent;
                // The ratio is the protection setting as a percentage of allowable cable current.
                // Example: a 100 A setting on an 80 A cable gives 125 %.
                double ratioP = hold.Value / allow * 100;
                string fdev = fuse ? StringTable.FuseDevice()
                    : fh.TripA.HasValue ? StringTable.AdjustableBreaker() : StringTable.FixedBreaker();
                string ratioText = $"{App.Num(ratioP, StringTable.Format1())}{StringTable.PercentSeparator()}{App.Num(hold.Value, StringTable.Format2())}{StringTable.RatioDivider()}{App.Num(allow, StringTable.Format1())}{StringTable.PercentClose()}";
                // Overload-protected lines get a graded overload check, but only when an overload
                // source is configured.
                if (rec.Overload && amp.OverloadSource.Length > 0)
                {
                    string insulation = Reference.Cable(rec.Mark)?.Insulation ?? StringTable.GetString30();
                    bool xlpe = Reference.Cable(rec.Mark)?.Xlpe ?? false;
                    bool paper = insulation.IndexOf(StringTable.PaperInsulation(), StringComparison.OrdinalIgnoreCase) >= 0;
                    // PVC counts only when the cable is neither XLPE nor paper and its insulation
                    // text contains one of the PVC or plastic markers.
                    bool pvc = !xlpe && !paper
                        && (insulation.IndexOf(StringTable.PvcInsulation(), StringComparison.OrdinalIgnoreCase) >= 0
                            || insulation.IndexOf(StringTable.PvcInsulationShort(), StringComparison.OrdinalIgnoreCase) >= 0
                            || insulation.IndexOf(StringTable.PlasticInsulation(), StringComparison.OrdinalIgnoreCase) >= 0);
                    // A fixed breaker uses one percentage whatever the insulation. Adjustable
                    // breakers and fuses depend on the insulation, and an unmatched insulation
                    // yields null and a NoData line. XLPE has no fuse percentage unless the text
                    // also mentions paper.
                    double? overloadPercent = !fuse && !fh.TripA.HasValue ? amp.OverloadFixedInversePercent
                        : !fuse ? (paper || xlpe ? amp.OverloadAdjustablePaperXlpePercent
                            : pvc ? amp.OverloadAdjustablePvcPercent : null)
                        : paper ? amp.OverloadFusePaperPercent
                        : pvc ? amp.OverloadFusePvcPercent : null;
                    result.Checks.Add(new CheckLine { Name = string.Concat(rec.Name, StringTable.OverloadCheckSuffix(), dev.WireText),
                        Value = ratioText,
                        Limit = overloadPercent is double norm
                            ? $"{StringTable.NotAbovePrefix()}{App.Num(norm, StringTable.Format2())}{StringTable.PercentSeparator()}{fdev}{StringTable.InsulationSeparator()}{(insulation.Length > 0 ? insulation : StringTable.UnknownInsulation())}{StringTable.ClosingBracket()}"
                            : $"{StringTable.OverloadNoNormPrefix()}{fdev}{StringTable.OverloadNoNormMiddle()}{insulation}{StringTable.OverloadNoNormSuffix()}",
                        Status = overloadPercent is double normLimit
                            ? (ratioP <= normLimit + 1e-9 ? CheckStatus.Ok : CheckStatus.NotOk)
                            : CheckStatus.NoData,
                        Source = string.Concat(amp.OverloadSource, StringTable.SourceRequiredSeparator(), amp.OverloadRequiredSource, StringTable.ClosingBracket()) });
                }
                else
                    result.Checks.Add(new CheckLine { Name = string.Concat(rec.Name, StringTable.ProtectionRatioSuffix(), dev.WireText),
                        Value = ratioText,
                        Limit = $"{StringTable.MinRatioPrefix()}{App.Num(minPercent, StringTable.Format2())}{StringTable.PercentSeparator()}{fdev}{StringTable.MinRatioSuffix()}",
                        Status = CheckStatus.Mismatch,
                        Source = amp.ProtectionRatioSource });
            }
            if (!input.PostEmergency) AddLineChecks(input, node, rec, dev.WireText, result, false);
            // The residual-current check needs the feeder's Unz flag and a single-phase fault
            // current at the segment.
            if (!unzSkip && fh.Unz && dev.Ik1A is double ikGr)
                result.Checks.Add(NetworkCalculator.UnzCheck(
                    string.Concat(rec.Name, StringTable.UnzCheckSuffix(), App.Num(NetCalc.Reference.DisconnectionTimeS, StringTable.Format2()), StringTable.UnzCheckClose()),
                    dev.ToName, ikGr, dev.Ik1HotA, fh.UnzA, fh.UnzK, fh.UnzTimeS, NetCalc.Reference.DisconnectionTimeS));
            if (!unzSkip && dev.Ik1A is double ik1n)
            {
                // The required current is the reference multiple times the setting. Example: with
                // a multiple of 3 and a 100 A setting, 300 A is needed, so an Ik1 of 250 A is
                // NotOk.
                double mult = NetCalc.Reference.ProtectionMultiple * hold.Value;
                result.Checks.Add(new CheckLine { Name = string.Concat(rec.Name, StringTable.ShortCircuitCheckSuffix()),
                    Value = $"{StringTable.Ik1Prefix()}{App.Num(ik1n, StringTable.GetString342())}{StringTable.ValueSeparator()}{dev.ToName}{StringTable.ClosingBracket()}",
                    Limit = $"{StringTable.MultiplePrefix()}{App.Num(NetCalc.Reference.ProtectionMultiple, StringTable.Format2())}{StringTable.MultiplicationSign()}{App.Num(hold.Value, StringTable.Format2())}{StringTable.EqualsSign()}{App.Num(mult, StringTable.GetString342())}{StringTable.AmpereUnit()}",
                    Status = ik1n >= mult - 1e-9 ? CheckStatus.Ok : CheckStatus.NotOk,
                    Source = NetCalc.Reference.ProtectionSource });
            }
        }
    }
}
