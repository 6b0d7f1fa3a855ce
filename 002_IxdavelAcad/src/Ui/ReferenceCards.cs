/*
 * Builds the reference cards for the left panel: groups of norms, each card holding a rule, a
 * value, a source and where the norm is applied. Build reads the loaded reference objects
 * (NetCalc.Reference, App.Reference, App.Tables) and adds seven groups in a fixed order: norms,
 * sections, protection, grounding, spans, wires and catalogs. It then calls RulesGroup, which
 * appends cable-line groups from CableLayout.Reference. Every card goes through AddCard or a
 * RefCard initializer, and every number goes through App.Num. Nothing is cached, so each call
 * returns a new list that reflects the reference data as it is at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad.Ui;

/// <summary>Справочные карточки для левой панели: нормы, их значения и источники.
/// Строятся целиком заново при каждом вызове из уже загруженных справочников.</summary>
public static class ReferenceCards
{
    /// <param name="s">настройки проекта; без ветра, гололёда или типа застройки пролёты не показываются.</param>
    public static List<RefGroup> Build(ProjectSettings s)
    {
        // Short aliases for the three reference sources, read once per call: r holds the numeric
        // norms and their sources, d the catalogs and span tables, and t the branch and service
        // wire tables.
        var r = NetCalc.Reference;
        var d = App.Reference;
        var t = App.Tables;
        var groups = new List<RefGroup>();
        // The group is appended as soon as it is created, so list order follows call order. A
        // group whose cards are all skipped by the conditions below still stays in the list,
        // empty.
        RefGroup AddGroup(string title)
        {
            var g = new RefGroup
            {
                Title = title
            };
            groups.Add(g);
            return g;
        }

        // Источники заземления берём рядом с нормой.
        string GroundingNormText(string key)
        {
            // Looks up the grounding source by key and formats it with Norms385.L. A missing key
            // gives the GetString30 text instead of an exception.
            return !r.GroundingSources.TryGetValue(key, out var src)
                ? StringTable.GetString30()
                : Norms385.L(src);
        }

        string FormatCurveLabel(string letter)
        {
            // Builds one curve label as the letter, a separator and the 5-second multiple. When
            // Curve5sMultiple returns null for a letter, GetValueOrDefault turns it into 0, so the
            // label shows a zero multiple rather than dropping the letter.
            return letter + StringTable.WordSeparator() + FormatNumber(r.Curve5sMultiple(letter).GetValueOrDefault(), StringTable.NumberFormat()) + StringTable.MultipleSuffix();
        }

        // напряжение и нагрузки
        {
            var normsGroup = AddGroup(StringTable.NormsGroupTitle());
            AddCard(normsGroup, StringTable.VoltageRule(), r.VoltageLabel, r.VoltageSource, StringTable.VoltageWhere());
            AddCard(normsGroup, StringTable.VoltageLossRule(), FormatNumber(r.VoltageLossLimitPercent, StringTable.NumberFormat()) + StringTable.Text1024(), r.VoltageLossSource, StringTable.VoltageLossWhere());
            AddCard(normsGroup, StringTable.LoadingRule(), FormatNumber(r.LoadingFrom, StringTable.NumberFormat()) + StringTable.RangeSeparator() + FormatNumber(r.LoadingTo, StringTable.NumberFormat()) + StringTable.Text1024(), r.LoadingSource, StringTable.LoadingWhere());
            AddCard(normsGroup, StringTable.GrowthRule(), FormatNumber(r.GrowthGeneralPercent, StringTable.NumberFormat()) + StringTable.GrowthHeatingLink() + FormatNumber(r.GrowthHeatingPercent, StringTable.NumberFormat()) + StringTable.Text1024(), r.GrowthSource, StringTable.GrowthWhere());
            // Optional norms such as this one are shown only when their value is positive. A zero
            // or negative value skips the card.
            if (r.MinHouseLoadKw > 0)
            {
                AddCard(normsGroup, StringTable.MinHouseLoadRule(), FormatNumber(r.MinHouseLoadKw, StringTable.NumberFormat()) + StringTable.KwUnit(), r.MinHouseLoadSource, StringTable.MinHouseLoadWhere());
            }

            if (r.SinglePhaseInputMaxKw > 0)
            {
                AddCard(normsGroup, StringTable.SinglePhaseRule(), FormatNumber(r.SinglePhaseInputMaxKw, StringTable.NumberFormat()) + StringTable.KwUnit(), r.SinglePhaseInputSource, StringTable.SinglePhaseWhere());
            }

            // The estate card has no number, so it is gated on its source text being non-empty.
            if (r.KieEstateSource.Length > 0)
            {
                AddCard(normsGroup, StringTable.EstateRule(), StringTable.EstateValue(), r.KieEstateSource, StringTable.EstateWhere());
            }

            if (r.ThreePhaseInputStpKw > 0)
            {
                // The three-phase source text gets an extra note appended, unlike the other cards
                // in this group.
                AddCard(normsGroup, StringTable.ThreePhaseRule(), FormatNumber(r.ThreePhaseInputStpKw, StringTable.NumberFormat()) + StringTable.KwUnit(), r.ThreePhaseInputStpSource + StringTable.ThreePhaseSourceNote(), StringTable.ThreePhaseWhere());
            }

            // The load-method card is added unconditionally, and all of its text comes from the
            // string table.
            AddCard(normsGroup, StringTable.LoadMethodRule(), StringTable.LoadMethodValue(), StringTable.LoadMethodSource(), StringTable.LoadMethodWhere());
        }

        // сечения проводов
        {
            var sectionsGroup = AddGroup(StringTable.SectionsGroupTitle());
            // Section values are concatenated directly instead of going through FormatNumber, so
            // they print with their own default ToString.
            AddCard(sectionsGroup, StringTable.MinSectionRule(), r.MinSectionSettlement + StringTable.Mm2Unit(), r.MinSectionSource, StringTable.MinSectionWhere());
            AddCard(sectionsGroup, StringTable.IceSectionRule(), StringTable.IceSectionPrefix() + r.MinSectionIceI + StringTable.IceSectionMiddle() + r.MinSectionIceII + StringTable.Mm2Unit(), r.MinSectionSource, StringTable.IceSectionWhere());
            if (r.MinSectionServiceDrop > 0)
            {
                AddCard(sectionsGroup, StringTable.ServiceDropSectionRule(), r.MinSectionServiceDrop + StringTable.Mm2Unit(), r.MinSectionSource, StringTable.ServiceDropSectionWhere());
            }

            // Every card in the sections group cites MinSectionSource, except the service-drop
            // span card, which has its own source.
            AddCard(sectionsGroup, StringTable.MaxSectionsRule(), StringTable.MaxSectionsPrefix() + r.MaxSectionsPerSubstation, r.MinSectionSource, StringTable.MaxSectionsWhere());
            if (r.ServiceDropMaxSpanM > 0)
            {
                AddCard(sectionsGroup, StringTable.ServiceDropSpanRule(), FormatNumber(r.ServiceDropMaxSpanM, StringTable.NumberFormat()) + StringTable.MetersUnit(), r.ServiceDropMaxSpanSource, StringTable.ServiceDropSpanWhere());
            }
        }

        // аппараты защиты
        {
            var protectionGroup = AddGroup(StringTable.ProtectionGroupTitle());
            AddCard(protectionGroup, StringTable.ProtectionMultipleRule(), StringTable.AtLeastPrefix() + FormatNumber(r.ProtectionMultiple, StringTable.NumberFormat()), r.ProtectionSource, StringTable.ProtectionMultipleWhere());
            AddCard(protectionGroup, StringTable.DisconnectionTimeRule(), FormatNumber(r.DisconnectionTimeS, StringTable.NumberFormat()) + StringTable.SecondsUnit(), r.DisconnectionTimeSource, StringTable.DisconnectionTimeWhere());
            // One combined value shows three things: the instant-trip margin, the default spread
            // for devices up to 100 A, and the default spread for devices over 100 A.
            AddCard(protectionGroup, StringTable.InstantMarginRule(), FormatNumber(r.ProtectionInstantMargin, StringTable.NumberFormat()) + StringTable.InstantMarginMiddle() + FormatNumber(r.InstantSpreadDefaultUpTo100A, StringTable.NumberFormat()) + StringTable.InstantSpreadUpTo100Text() + FormatNumber(r.InstantSpreadDefaultOver100A, StringTable.NumberFormat()) + StringTable.InstantSpreadOver100Text(), r.ProtectionSource, StringTable.InstantMarginWhere());

            // Разброс мгновенного срабатывания по типам аппаратов.
            foreach (var kv in r.InstantSpread)
            {
                // A device type with its own entry in InstantSpreadSourceOf uses that source.
                // Every other type falls back to the general InstantSpreadSource.
                var src = r.InstantSpreadSourceOf.TryGetValue(kv.Key, out var own) ? own : r.InstantSpreadSource;
                AddCard(protectionGroup, StringTable.InstantSpreadRule() + kv.Key, FormatNumber(kv.Value, StringTable.NumberFormat()), src, StringTable.InstantSpreadWhere());
            }

            // Each curve letter becomes one label. All labels share a single card, which is added
            // only when at least one letter exists.
            var letters = r.CurveLetters.Select(FormatCurveLabel).ToList();
            if (letters.Count > 0)
            {
                // The trailing true marks this card as an assumption. It is the only call in this
                // file that sets that flag.
                AddCard(protectionGroup, StringTable.CurveMultipleRule(), string.Join(StringTable.ListSeparator(), letters), r.Multiple5sSource, StringTable.CurveMultipleWhere(), true);
            }
        }

        // повторное заземление
        {
            var groundingGroup = AddGroup(StringTable.GroundingGroupTitle());
            // The whole grounding group depends on a positive interval. Otherwise none of the five
            // cards is added and the group stays empty.
            if (r.GroundingIntervalM > 0)
            {
                AddCard(groundingGroup, StringTable.GroundingIntervalRule(), FormatNumber(r.GroundingIntervalM, StringTable.NumberFormat()) + StringTable.GroundingIntervalUnit(), GroundingNormText(StringTable.GroundingIntervalKey()), StringTable.GroundingIntervalWhere());
                AddCard(groundingGroup, StringTable.GroundingEndRule(), FormatNumber(r.GroundingEndDistanceM, StringTable.NumberFormat()) + StringTable.MetersUnit(), GroundingNormText(StringTable.GroundingEndKey()), StringTable.GroundingEndWhere());
                AddCard(groundingGroup, StringTable.GroundingServicePoleRule(), FormatNumber(r.GroundingServicePoleDistanceM, StringTable.NumberFormat()) + StringTable.MetersUnit(), GroundingNormText(StringTable.GroundingServicePoleKey()), StringTable.GroundingServicePoleWhere());
                AddCard(groundingGroup, StringTable.GroundingBranchRule(), FormatNumber(r.GroundingBranchRepeatLengthM, StringTable.NumberFormat()) + StringTable.MetersUnit(), GroundingNormText(StringTable.GroundingBranchKey()), StringTable.GroundingBranchWhere());
                // The resistance card shows the per-electrode and total limits together, and its
                // source joins the two matching grounding sources with the list separator.
                AddCard(groundingGroup, StringTable.GroundingResistanceRule(), StringTable.GroundingResistancePrefix() + FormatNumber(r.GroundingResistanceEachOhm, StringTable.NumberFormat()) + StringTable.GroundingResistanceMiddle() + FormatNumber(r.GroundingResistanceTotalOhm, StringTable.NumberFormat()) + StringTable.GroundingResistanceSuffix(), GroundingNormText(StringTable.GroundingResistanceEachKey()) + StringTable.ListSeparator() + GroundingNormText(StringTable.GroundingResistanceTotalKey()), StringTable.GroundingResistanceWhere());
            }
        }

        // пролёты по району ветра и гололёда
        {
            var spansGroup = AddGroup(StringTable.SpansGroupTitle());
            // Spans need wind, ice and the built-up flag all to be set. If any one is missing, or
            // the settings are null, a single placeholder card is shown instead.
            if (s?.Wind != null && s.Ice != null && s.BuiltUp.HasValue)
            {
                foreach (var section in NetworkRules.SectionRow(d))
                {
                    // MaxSpan receives a one-element array, so each section is looked up
                    // separately. A null result means there is no span for this combination, and
                    // that section produces no card.
                    var span = d.MaxSpan(new[]
                    {
                        section
                    }, s.Wind, s.Ice, s.BuiltUp.Value);
                    if (span == null)
                    {
                        continue;
                    }

                    AddCard(spansGroup, StringTable.SpanRulePrefix() + section + StringTable.SpanRuleWind() + s.Wind + StringTable.SpanRuleIce() + s.Ice + StringTable.GetString223() + (s.BuiltUp.Value ? StringTable.BuiltUpText() : StringTable.OpenAreaText()) + StringTable.SpanRuleSuffix(), FormatNumber(span.SpanM, StringTable.NumberFormat()) + StringTable.MetersUnit(),
                        span.Source, StringTable.SpanWhere());
                }

                // The position of the ice region in ReferenceData.Regions selects the column of
                // each wire's span array. For example, a region at index 2 reads b.Item3[2]. A
                // region that is not found gives -1, and every branch wire is then skipped.
                var idx = Array.IndexOf(ReferenceData.Regions, s.Ice);
                foreach (var b in t.BranchWires)
                {
                    // Wires whose span array is too short for the chosen region are skipped, not
                    // shown with a blank value.
                    if (idx < 0 || idx >= b.Item3.Length)
                    {
                        continue;
                    }

                    // The service wire is matched on the first two tuple fields, the same wire and
                    // core count as the branch.
                    var serv = t.ServiceWires.FirstOrDefault(x => x.Item1 == b.Item1 && x.Item2 == b.Item2);
                    // The value shows the branch span and the service span side by side. If the
                    // matched service wire has no array, or one too short for idx, the NoValue
                    // text takes the service span's place.
                    AddCard(spansGroup, StringTable.BranchSpanPrefix() + b.Item1 + StringTable.BranchSpanCores() + b.Item2 + StringTable.BranchSpanRegion() + s.Ice + StringTable.BranchSpanSuffix(), FormatNumber(b.Item3[idx], StringTable.NumberFormat()) + StringTable.ServiceSpanSeparator() + (serv.Item3 != null && idx < serv.Item3.Length ? FormatNumber(serv.Item3[idx], StringTable.NumberFormat()) : StringTable.NoValue()) + StringTable.MetersUnit(), t.ServiceSource, StringTable.BranchSpanWhere());
                }
            }
            else
            {
                // This placeholder card tells the user why the spans group has no data.
                AddCard(spansGroup, StringTable.NoClimateRule(), StringTable.NoValue(), StringTable.GetString30(), StringTable.NoClimateWhere());
            }
        }

        // параметры проводов
        {
            var wiresGroup = AddGroup(StringTable.WiresGroupTitle());
            // Wires are listed by ascending section, whatever order the dictionary holds them in.
            foreach (var w in r.Wires.Values.OrderBy(x => x.Section))
            {
                var rule = StringTable.WireRulePrefix() + w.Section + StringTable.Mm2Unit();
                // R90 is optional. When it has a value it is formatted with the resistance format;
                // otherwise the GetString30 text is used in its place.
                var hotText = w.R90 is { } r90
                    ? StringTable.WireR90Prefix() + FormatNumber(r90, StringTable.ResistanceFormat())
                    : StringTable.GetString30();
                // A wire without its own AllowableSource cites the general r.WireSource.
                AddCard(wiresGroup, rule, StringTable.WireR20Prefix() + FormatNumber(w.R20, StringTable.ResistanceFormat()) + StringTable.WireR90Label() + hotText + StringTable.WireX0FourLabel() + FormatNumber(w.X0FourCore, StringTable.ReactanceFormat()) + StringTable.WireX0TwoLabel() + FormatNumber(w.X0TwoCore, StringTable.ReactanceFormat()) + StringTable.WireAllowableLabel() + FormatNumber(w.AllowableA, StringTable.NumberFormat()) + StringTable.AmpereUnit(), w.AllowableSource ?? r.WireSource, StringTable.WireWhere());
            }

            // The auxiliary-core marks are collected here, while the plain marks (AuxCores == 0)
            // are selected inline below. The count shown is the total number of marks in SipMarks.
            var marks = (from m in d.SipMarks where m.AuxCores > 0 select m.Mark).ToList();
            // The marks card is added only when the catalog has at least one mark.
            if (d.SipMarks.Count > 0)
            {
                AddCard(wiresGroup, StringTable.SipMarksRule(), d.SipMarks.Count + StringTable.SipMarksPlainLabel() + string.Join(StringTable.GetString223(), from m in d.SipMarks where m.AuxCores == 0 select m.Mark) + StringTable.SipMarksAuxLabel() + string.Join(StringTable.GetString223(), marks), StringTable.SipMarksSource(), StringTable.SipMarksWhere());
            }
        }

        // каталоги опор и установок
        {
            var catalogGroup = AddGroup(StringTable.CatalogGroupTitle());
            // Catalog cards show only entry counts, not the entries themselves.
            AddCard(catalogGroup, StringTable.SupportsRule(), d.Supports.Count + StringTable.SupportsUnit(), StringTable.SupportsSource(), StringTable.SupportsWhere());
            AddCard(catalogGroup, StringTable.InstallationsRule(), d.Installations.Count + StringTable.InstallationsUnit(), StringTable.InstallationsSource(), StringTable.InstallationsWhere());
        }

        // A failure in the cable-line rules is logged and Build still returns the groups built so
        // far. Any group RulesGroup already appended before the exception also stays, because it
        // writes into the same list.
        try
        {
            RulesGroup(groups);
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.ErrorContext(), StringTable.ErrorMessage());
        }

        return groups;
    }

    /// <summary>Нормы кабельных линий: трубы и расстояния до других объектов.</summary>
    private static void RulesGroup(List<RefGroup> groups)
    {
        // Cable rules come from CableLayout.Reference, not from the sources Build uses.
        var k = CableLayout.Reference;
        var pipes = k.Pipes;
        // When Pipes is null, the pipe group is skipped entirely and only the distance groups are
        // considered.
        if (pipes != null)
        {
            // Unlike the groups in Build, this group is added to the list only once it has at
            // least one card.
            var pg = new RefGroup
            {
                Title = StringTable.PipesGroupTitle()
            };
            if (pipes.ByLength.Count > 0)
            {
                // Each ByLength entry pairs a length with a current. A length of 0 or less prints
                // the any-length text instead of a length. For example, (50, 100) yields the
                // length prefix, "50", the meters unit, then the current prefix, "100" and the
                // current suffix.
                pg.Cards.Add(new RefCard
                {
                    Rule = StringTable.PipeLengthRule(),
                    Value = string.Join(StringTable.ListSeparator(), pipes.ByLength.Select(x => (x.Item1 > 0
                        ? StringTable.PipeLengthPrefix() + FormatDefaultNumber(x.Item1) + StringTable.MetersUnit()
                        : StringTable.AnyLengthText()) + StringTable.PipeCurrentPrefix() + FormatDefaultNumber(x.Item2) + StringTable.PipeCurrentSuffix())),
                    Source = pipes.RuleSource,
                    Where = StringTable.PipeLengthWhere()
                });
            }

            // ReserveRule holds the source text for the reserve card, so an empty string skips the
            // card.
            if (pipes.ReserveRule.Length > 0)
            {
                pg.Cards.Add(new RefCard
                {
                    Rule = StringTable.PipeReserveRule(),
                    Value = StringTable.PipeReserveValue(),
                    Source = pipes.ReserveRule,
                    Where = StringTable.PipeReserveWhere()
                });
            }

            // The same pattern applies here: a non-empty PipeRequirement is used as the card's
            // source.
            if (pipes.PipeRequirement.Length > 0)
            {
                pg.Cards.Add(new RefCard
                {
                    Rule = StringTable.PipeRequirementRule(),
                    Value = StringTable.PipeRequirementValue(),
                    Source = pipes.PipeRequirement,
                    Where = StringTable.PipeRequirementWhere()
                });
            }

            if (pg.Cards.Count > 0)
            {
                groups.Add(pg);
            }
        }

        var dist = k.Distances;
        // Distance groups are built only when there is at least one record.
        if (dist?.Records != null && dist.Records.Count > 0)
        {
            // Two fixed groups, each listing the Situation values that belong to it. Records whose
            // Situation matches neither list appear nowhere.
            var kindList = new (string title, string[] kinds)[]
            {
                (StringTable.DistanceGroup1Title(), new[]
                {
                    StringTable.DistanceGroup1KindA(), StringTable.DistanceGroup1KindB()
                }),
                (StringTable.DistanceGroup2Title(), new[]
                {
                    StringTable.DistanceGroup2Kind()
                })
            };
            foreach (var (title, kinds) in kindList)
            {
                var g = new RefGroup
                {
                    Title = title
                };
                // Inside this method, r is a distance record, not the norms reference used in
                // Build.
                foreach (var r in dist.Records.Where(b => kinds.Contains(b.Situation)))
                {
                    var measure = r.Measure;
                    // A measure that is one of the four length measures, or empty, counts as
                    // meters. The rule then omits the measure, because the value already carries
                    // the meters unit.
                    var isM = measure == StringTable.LengthMeasure1() || measure == StringTable.LengthMeasure2() || measure == StringTable.LengthMeasure3() || measure == StringTable.LengthMeasure4() || measure == "";
                    // With a numeric ValueM, the value reads "at least v m". If there is a reduced
                    // distance, that distance and its condition are appended; if there is only a
                    // reduced condition, that condition alone is appended. Without ValueM, the
                    // record's Condition text becomes the whole value.
                    var value = r.ValueM is { } v
                        ? StringTable.AtLeastPrefix() + FormatDefaultNumber(v) + StringTable.MetersUnit() + (r.ReducedM is { } rm
                            ? StringTable.ListSeparator() + FormatDefaultNumber(rm) + StringTable.ReducedConditionSeparator() + r.ReducedCondition
                            : r.ReducedCondition.Length > 0
                                ? StringTable.ListSeparator() + r.ReducedCondition
                                : StringTable.GetString30())
                        : r.Condition;
                    // The first character of Object is upper-cased, so Object must be non-empty.
                    // The Note shows Condition only when it was not already used as the value, and
                    // Protection otherwise.
                    g.Cards.Add(new RefCard
                    {
                        Rule = char.ToUpper(r.Object[0]) + r.Object.Substring(1) + (isM ? StringTable.GetString30() : StringTable.WordSeparator() + r.Measure),
                        Value = value,
                        Note = r.ValueM.HasValue ? r.Condition : r.Protection,
                        Source = r.Source + (r.Applies.Length > 0 ? StringTable.ListSeparator() + r.Applies : StringTable.GetString30()),
                        Where = StringTable.DistanceWhere()
                    });
                }

                // Distance groups with no matching records are not added.
                if (g.Cards.Count > 0)
                {
                    groups.Add(g);
                }
            }
        }
    }

    /// <summary>Добавляет карточку нормы в группу.</summary>
    internal static void AddCard(RefGroup g, string rule, string value, string source, string where, bool assumption = false)
    {
        // Cards are appended in call order, and the order of groups and cards is the order shown
        // in the panel.
        g.Cards.Add(new RefCard
        {
            Rule = rule,
            Value = value,
            Source = source,
            Where = where,
            Assumption = assumption
        });
    }

    /// <summary>Число в карточке в заданном формате.</summary>
    internal static string FormatNumber(double v, string f = "0.##")
    {
        // The "0.##" default is never used in this file, because every caller passes a format from
        // StringTable.
        return App.Num(v, f);
    }

    /// <summary>Число в карточке в формате по умолчанию.</summary>
    internal static string FormatDefaultNumber(double v)
    {
        // This gives the same result as FormatNumber(v, StringTable.NumberFormat()). It is used
        // where RulesGroup formats lengths, currents and distances.
        return App.Num(v, StringTable.NumberFormat());
    }
}
