/*
 * Merges a substation's measured existing load into its calculated result and explains each step,
 * then rates the transformer loading. It also builds protection checks: UnzCheck compares a fault
 * current with a pickup times a factor and a time limit, and ComputeApparatus checks start
 * currents against the chosen apparatus. AttachExisting recomputes the bus load from the designed
 * consumers plus the measured ones, and writes text steps into ExistingSteps in a fixed order. It
 * then calls AutoTransformer, which reads the BusKva that AttachExisting prepared.
 * ComputeApparatus adds its checks to CalcResult.Checks and needs a positive line voltage and at
 * least one consumer with a positive Om.
 */
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Calc
{
    public sealed partial class NetworkCalculator
    {
        /// <summary>
        /// simultaneityAM is used only when it lies in (0, 1]; a null, zero, negative or larger
        /// value counts as 1. method applies only when the result has no method yet.
        /// </summary>
        private void AttachExisting(SubstationResult r, ExistingLoad ex, double? simultaneityAM, string method)
        {
            // Only composition entries with a known PowerKw take part. Each one is copied into a
            // new Consumer, so the existing load's own entries are never changed.
            var scadaConsumers = ex.Composition.Where(c => c.PowerKw != null).Select(c => new Consumer
            {
                Kind = c.Kind,
                Name = c.Name,
                Count = c.Count,
                PowerKw = c.PowerKw,
                CosPhi = c.CosPhi,
                Om = c.Om,
                SAm = c.SAm,
                Enabled = c.Enabled,
                Source = c.Source
            }).ToList();

            // A method already set on the result wins, so the bus load uses the same method as the
            // designed part.
            if (r.Method == null)
            {
                r.Method = method;
            }
            // Designed and measured consumers are loaded together, so simultaneity is applied
            // across both groups.
            var byMethod = Load(r.Consumers.Concat(scadaConsumers).ToList(), r.Method, r.GrowthPercent);

            r.Existing = ex;
            r.BusLoad = byMethod;
            r.BusKw = byMethod.Kw;
            r.BusKvar = byMethod.Kvar;
            // The existing share is the bus load minus the designed total, floored at zero. For
            // example, a bus of 120 kW over a total of 100 kW gives 20 kW, and a bus of 90 kW
            // gives 0.
            r.ExistingKw = Math.Max(0, byMethod.Kw - r.Total.Kw);
            r.ExistingKvar = Math.Max(0, byMethod.Kvar - r.Total.Kvar);

            r.ExistingSteps.Add(Rus.existing_load + (ex.Source.Trim().Length > 0 ? Rus.from_source + ex.Source.Trim() + Rus.paren_close : Rus.empty) + Rus.not_defined);

            // simPart counts enabled designed units and extraPart counts enabled measured units.
            // The summary line is written only when some measured units are enabled.
            var simPart = r.Consumers.Where(c => c.Enabled).Sum(c => c.Count);
            var extraPart = scadaConsumers.Where(c => c.Enabled).Sum(c => c.Count);
            if (extraPart > 0)
            {
                var typeInfo = Rus.empty;
                // Lists the distinct name and Om pairs over both groups, leaving out unnamed
                // consumers.
                var extraNames = r.Consumers.Concat(scadaConsumers).Where(c => c.Enabled && c.Name.Length > 0).Select(c => (c.Name, c.Om)).Distinct().ToList();
                // Type info is looked up only under the by_SAm method, when exactly one named kind
                // remains, it has no Om, and StpA1 has a row for it. The lookup uses the combined
                // count, for example 3 + 2 = 5 units.
                if (r.Method == Rus.by_SAm && extraNames.Count == 1 && !extraNames[0].Item2.HasValue && _ref.StpA1.Rows.ContainsKey(extraNames[0].Item1))
                {
                    typeInfo = string.Format(Rus.sa_type_info_dash, simPart + extraPart, F(_ref.StpA1.Value(extraNames[0].Item1, simPart + extraPart), Rus.s_unit));
                }
                r.ExistingSteps.Add(string.Format(Rus.scada_consumer_info, simPart, extraPart, simPart + extraPart, typeInfo));
            }
            // Two separate loops put every "added" line before any detail line.
            foreach (var c in scadaConsumers.Where(c => c.Enabled))
            {
                r.ExistingSteps.Add(Rus.added_by_scada + (c.Count > 1 ? string.Format(Rus.scada_added_tail, c.Count) : Rus.empty) + Rus.comma);
            }
            foreach (var c in scadaConsumers.Where(c => c.Enabled))
            {
                r.ExistingSteps.Add(Rus.from_scada + (c.Name.Length > 0 ? c.Name : ConsumerText.KindName(c.Kind)) + (c.Count > 1 ? string.Format(Rus.space_x_n, c.Count) : Rus.empty)
                    + (c.PowerKw != null ? Rus.comma_space + F(c.PowerKw.Value, Rus.kW_no_sep) + Rus.kw_paren_close : Rus.empty)
                    + (c.CosPhi != null ? Rus.comma_cosphi_well + F(c.CosPhi.Value, Rus.cosphi) : Rus.empty)
                    + (c.Source.Trim().Length > 0 ? Rus.from_source + c.Source.Trim() + Rus.paren_close : Rus.empty) + Rus.period);
            }
            r.ExistingSteps.AddRange(byMethod.Steps);
            r.ExistingSteps.Add(Rus.common_load_kw + F(r.BusKw, Rus.kw_unit) + Rus.plus + F(r.BusKva, Rus.kw_unit) + Rus.kva_cos + F(r.BusCosPhi, Rus.cosphi)
                + Rus.double_angle_open + F(r.Total.Kw, Rus.kw_unit) + Rus.double_angle_close);

            if (ex.IsSet)
            {
                // The growth factor applies only when it is positive. Otherwise the sensor kW is
                // taken as is.
                var extraKw = ex.Kw * (ex.GrowthK > 0 ? ex.GrowthK : 1);
                var ami = simultaneityAM != null && simultaneityAM.Value > 0 && simultaneityAM.Value <= 1 ? simultaneityAM.Value : 1;
                var totalKw = r.Total.Kw;
                // The larger load counts in full and the smaller one is scaled by ami. With a
                // total of 100, an extra of 40 and ami 0.8, this gives 132. With a total of 30 and
                // an extra of 50, it gives 50 + 24 = 74. The value appears only in the step text.
                var combinedKw = totalKw >= extraKw ? totalKw + ami * extraKw : extraKw + ami * totalKw;
                r.ExistingSteps.Add(Rus.load_sa_from_sensor + F(ex.Kw, Rus.kw_unit) + Rus.cos + F(ex.CosPhi, Rus.cosphi) + Rus.with_load + F(combinedKw, Rus.kw_unit)
                    + Rus.square_brackets_by_sensors);
            }

            // The transformer loading is evaluated only when the load produced no problems and
            // every line has a known load.
            var comp = byMethod.Problems.Count == 0 && r.Lines.All(l => l.Load.Problems.Count == 0);
            // A problem whose exact text is already a step is skipped. The others are added with a
            // prefix.
            foreach (var p in byMethod.Problems)
            {
                if (!r.ExistingSteps.Contains(p))
                {
                    r.ExistingSteps.Add(Rus.load_err_prefix + p + Rus.period);
                }
            }

            // The problem flag is passed as hasKva, so any load problem blocks the loading figure.
            AutoTransformer(r, comp, Rus.existing_load_prefix);
        }

        /// <summary>
        /// LoadingPercent and the status are reset first, so a figure from an earlier run never
        /// survives an early return. Both early exits leave the status at NoData.
        /// </summary>
        private void AutoTransformer(SubstationResult r, bool hasKva, string prefix)
        {
            var t = r.Transformer;
            r.LoadingPercent = null;
            r.Check.Status = CheckStatus.NoData;
            if (!hasKva)
            {
                r.Check.Value = F(r.BusKva, Rus.kw_unit) + Rus.not_found_paren + prefix + Rus.load_not_defined;
                return;
            }
            if (t == null || t.SnKva <= 0)
            {
                r.Check.Value = F(r.BusKva, Rus.kw_unit) + Rus.not_found_paren + prefix + Rus.tp_data_not_found;
                return;
            }
            // Loading is the bus kVA over the rated kVA. For example, 400 kVA on a 630 kVA unit
            // gives about 63.5 %.
            var loading = r.BusKva / t.SnKva * 100;
            r.LoadingPercent = loading;
            r.Check.Value = F(r.BusKva, Rus.kw_unit) + Rus.vs + F(loading, Rus.A_unit) + Rus.tr_nominal_suffix + prefix;
            r.Check.Status = CheckStatus.Info;
        }

        /// <summary>
        /// When ikHot is given it replaces ik in the comparison, while the text shows both values.
        /// </summary>
        public static CheckLine UnzCheck(string name, string where, double ik, double? ikHot, double? setA, double? k, double? timeS, double limitS)
        {
            var ikD = ikHot ?? ik;
            var value = Rus.ik1_at + Fmt(ik, Rus.A_unit) + Rus.u0_at_point + where + Rus.paren_close + (ikHot != null ? Rus.ik1_dop_up + Fmt(ikHot.Value, Rus.A_unit) + Rus.close_paren : Rus.empty);
            // If any setting is missing, the check is NoData and the limit names each missing
            // setting, joined in order.
            if (setA == null || k == null || timeS == null)
            {
                return new CheckLine
                {
                    Name = name,
                    Value = value,
                    Limit = Rus.need_specify_unz + string.Join(Rus.comma_space, new[]
                    {
                        setA == null ? Rus.need_upusk : Rus.empty,
                        k == null ? Rus.need_k : Rus.empty,
                        timeS == null ? Rus.need_vyderzhka : Rus.empty
                    }.Where(s => s.Length > 0)) + Rus.need_close,
                    Status = CheckStatus.NoData,
                    Source = Rus.unz_source
                };
            }
            // The required current is k times the pickup, and both comparisons allow 1e-9 of
            // tolerance. For example, k 3 and a pickup of 100 need 300. A current of 320 with 0.4
            // s against a 0.4 s limit is Ok.
            var minCur = k.Value * setA.Value;
            var ok = ikD >= minCur - 1e-9 && timeS.Value <= limitS + 1e-9;
            return new CheckLine
            {
                Name = name,
                Value = value,
                Limit = Rus.upr + Fmt(k.Value, Rus.kW_no_sep) + Rus.mult_upusk + Fmt(setA.Value, Rus.kW_no_sep) + Rus.eq + Fmt(minCur, Rus.A_unit) + Rus.with_t + Fmt(timeS.Value, Rus.s_unit) + Rus.and_not_more + Fmt(limitS, Rus.kW_no_sep) + Rus.s_unit_close,
                Status = ok ? CheckStatus.Ok : CheckStatus.Out,
                Source = Rus.unz_source
            };
        }

        /// <summary>
        /// Candidates are consumers from all nodes with a positive Om. With none, or with a
        /// non-positive voltage, no checks are added.
        /// </summary>
        private void ComputeApparatus(CalcInput input, CalcResult res)
        {
            var transformerNominalVoltage = _ref.ULineKv * 1000;
            var consumers = input.Nodes.SelectMany(node => node.Consumers).Where(c => c.Om != null && c.Om > 0).ToList();
            if (consumers.Count == 0 || transformerNominalVoltage <= 0)
            {
                return;
            }

            var motors = consumers.Where(c => c.IsMotor).ToList();
            // Each motor gets a NoData placeholder, and its moment is never evaluated here.
            foreach (var m in motors)
            {
                res.Checks.Add(new CheckLine { Name = Rus.moment_check_kray + m.Name + Rus.moment_check_suffix, Value = Rus.not_verified, Limit = Rus.requires_electrical_calc, Status = CheckStatus.NoData, Source = Rus.moment_source });
            }

            // The largest non-motor current, scaled up by 1/0.7, is treated as the critical
            // starter. Only consumers with both a start ratio and a motor power are candidates. If
            // there is none, the default tuple has a null c and the method stops after the motor
            // placeholders.
            var critical = consumers.Except(motors).Where(c => c.StartRatio != null && c.MotorKw != null).Select(c => (c, v: ConsumerText.SAmCurrentA(c.Om, c.SAm, transformerNominalVoltage) / 0.7)).OrderByDescending(v => v.v).FirstOrDefault();
            if (critical.c == null) return;
            var ikCurrent = critical.v;
            var ratio = critical.c.StartRatio.Value;
            var ikStart = ikCurrent * ratio;
            // Rated current comes from the total kVA at line voltage. For example, 100 kVA at 400
            // V gives 100000 / (1.732 × 400) ≈ 144.3 A.
            var currentIn = res.Total.Kva * 1000 / (Math.Sqrt(3) * transformerNominalVoltage);
            // The rest of the load current beyond the critical consumer is added to its start
            // current, floored at zero. For example, v 50 and ratio 6 give 300, and with 144.3 A
            // rated this gives 300 + 94.3 = 394.3 A.
            var inMax = ikStart + Math.Max(0, currentIn - critical.v);
            var baseText = Rus.start_calc_from + F(critical.v, Rus.A_off) + Rus.support_x + F(ratio, Rus.kW_no_sep) + Rus.mult_upusk + F(critical.v, Rus.A_off) + Rus.eq + F(ikStart, Rus.A_unit) + Rus.upr_out + F(ikStart, Rus.A_unit) + Rus.ish_nominal_equals + F(Math.Max(0, currentIn - critical.v), Rus.A_unit) + Rus.eq + F(inMax, Rus.A_unit) + Rus.close_paren;
            var baseName = Rus.moment_check_kray + critical.c.Name + Rus.check_with_motor + F(critical.c.MotorKw.Value, Rus.kW_no_sep) + Rus.motor_kw_close;
            var startChecked = false;
            // Three name tests pick the breaker path. It compares ikStart, not inMax, with the
            // nominal current, using a limit of 2.0 for heavy start and 2.5 otherwise. Without
            // NominalA it falls through to the curve path.
            if (input.ApparatusType.IndexOf(Rus.automat, StringComparison.OrdinalIgnoreCase) >= 0
                || input.ApparatusType.StartsWith(Rus.avtomat, StringComparison.OrdinalIgnoreCase)
                || input.ApparatusType.StartsWith(Rus.avto, StringComparison.OrdinalIgnoreCase))
            {
                if (input.NominalA != null)
                {
                    var injNom = input.NominalA.Value;
                    var max = ikStart / injNom;
                    var limit = critical.c.HeavyStart ? 2.0 : 2.5;
                    res.Checks.Add(new CheckLine
                    {
                        Name = Rus.moment_check_kray + critical.c.Name + Rus.check_with_avtomat + F(injNom, Rus.kW_no_sep) + Rus.check_angle_off,
                        Value = Rus.ik1_with_support + F(ikStart, Rus.A_unit) + Rus.over + F(injNom, Rus.kW_no_sep) + Rus.eq + F(max, Rus.kW_no_sep),
                        Limit = critical.c.HeavyStart ? Rus.lambda2_heavy_le : Rus.lambda2_n_le,
                        Status = max <= limit + 1e-9 ? CheckStatus.Ok : CheckStatus.Out,
                        Source = Rus.moment_source
                    });
                    startChecked = true;
                }
            }
            // The curve path runs only when no check was made yet. It needs both a reference
            // multiplier for the curve and a nominal current, and it passes only when inMax is
            // strictly below the instantaneous trip.
            if (!startChecked && input.Curve.Trim().Length > 0)
            {
                var curMin = _ref.CurveInstantMin(input.Curve);
                var curNom = input.NominalA;
                if (curMin != null && curNom != null)
                {
                    var inst = curMin.Value * curNom.Value;
                    res.Checks.Add(new CheckLine
                    {
                        Name = baseName,
                        Value = baseText,
                        Limit = Rus.upr_inst_kr + F(curMin.Value, Rus.kW_no_sep) + Rus.mult_upusk + F(curNom.Value, Rus.kW_no_sep) + Rus.eq + F(inst, Rus.A_unit) + Rus.for_ss + input.Curve.Trim().ToUpperInvariant() + Rus.curve_close,
                        Status = inMax < inst - 1e-9 ? CheckStatus.Ok : CheckStatus.Out,
                        Source = Rus.moment_source_tng
                    });
                    startChecked = true;
                }
            }
            // The fallback uses the entered instantaneous current. A pass here yields Info rather
            // than Ok, and without that current the check is NoData.
            if (!startChecked)
            {
                if (input.InstantaneousA != null)
                {
                    var inst = input.InstantaneousA.Value;
                    res.Checks.Add(new CheckLine
                    {
                        Name = baseName,
                        Value = baseText,
                        Limit = Rus.step_ot_za_tabelnym + F(inst, Rus.kW_no_sep) + Rus.la_not_exceed,
                        Status = inMax < inst - 1e-9 ? CheckStatus.Info : CheckStatus.Out,
                        Source = Rus.calc_by_step
                    });
                }
                else
                {
                    res.Checks.Add(new CheckLine { Name = baseName, Value = baseText, Limit = Rus.enable_curve_upr_inst, Status = CheckStatus.NoData, Source = Rus.calc_by_step });
                }
            }

            // A start-time placeholder is added whenever a critical consumer exists, whichever
            // path ran.
            res.Checks.Add(new CheckLine { Name = Rus.start_time_check + critical.c.Name + Rus.moment_check_suffix, Value = Rus.not_verified, Limit = Rus.requires_electrical_time_calc, Status = CheckStatus.NoData, Source = Rus.start_time_source });
        }
    }
}
