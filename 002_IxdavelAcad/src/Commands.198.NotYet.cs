// Members of Commands.198.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class CheckRunner
{

        internal void WriteReport(string title, KlPlan plan, ref DiagContext2 context)
        {
            var holder = new PlanHolder5 { plan = plan };
            // Counts distinct section values after the filter, so a section split into several
            // segments counts once.
            context.log.AppendLine(
                $"{StringTable.ReportHeaderText()}{title}{StringTable.SegmentCountText()}" +
                $"{holder.plan.Segments.Select(DelegateCache.Instance.GetSection).Where(DelegateCache.Instance.HasLength2).Distinct().Count()}");

            foreach (var trenchId in trenches)
            {
                var filter = new TrenchIdFilter3 { trenchId4 = trenchId };
                var segments = holder.plan.Segments
                    .Where(filter.IsInTrench)
                    .OrderBy(DelegateCache.Instance.GetStartM)
                    .ThenBy(DelegateCache.Instance.GetSlotIndex)
                    .ToList();
                context.log.AppendLine(StringTable.TrenchPrefixText() + filter.trenchId4 + StringTable.NameSeparatorText() +
                    (segments.Count == 0
                        ? StringTable.NoSegmentsText()
                        : string.Join(StringTable.ListSeparator(), segments.Select(DelegateCache.Instance.FormatSegmentDetail))));
            }

            // The delegate is created once and kept in the field, so later reports reuse it. A
            // filter already assigned by the caller takes precedence.
            lineFilter ??= new Func<KlLineRecord, bool>(MatchesName);
            foreach (var line in holder.plan.Lines.Where(lineFilter))
            {
                var describer = new PieceDescriber { planHolder = holder, line4 = line };
                var layout = describer.planHolder.plan.Layout[describer.line4.Id];
                context.log.AppendLine(
                    $"{StringTable.LinePrefixText()}{describer.line4.Name}{StringTable.NameSeparatorText()}" +
                    $"{FormatNumberValue(layout.LengthM)}{StringTable.LengthSuffixText()}" +
                    string.Join(StringTable.ListSeparator(), layout.Pieces.Select(describer.FormatPiece)));

                var ampacity = CableLayout.Ampacity(describer.planHolder.plan, describer.line4, settings);
                if (ampacity != null)
                {
                    // A null AllowedA prints the no-data text. If Worst itself is null, only the
                    // prefix is printed.
                    var allowed = ampacity.Worst?.AllowedA is double a
                        ? App.Num(a, StringTable.AmpacityFormat()) + StringTable.UnitSuffixText()
                        : StringTable.NoDataPrefixText() + ampacity.Worst?.NoData;
                    context.log.AppendLine(
                        $"{StringTable.AmpacityPrefixText()}{allowed}{StringTable.WorstAtText()}{ampacity.WorstAt?.Where}" +
                        $"{StringTable.RangeStartText()}{FormatNumberValue(ampacity.WorstAt?.FromM ?? 0d)}" +
                        $"{StringTable.RangeSeparatorText()}{FormatNumberValue(ampacity.WorstAt?.ToM ?? 0d)}" +
                        $"{StringTable.RuleSeparatorText()}{ampacity.Rule}");
                }
            }

            var journalRows = CableLayout.Journal(context.db, tr, settings).Rows;
            rowFilter ??= new Func<string[], bool>(MatchesRow);
            foreach (var row in journalRows.Where(rowFilter))
                context.log.AppendLine(StringTable.JournalPrefixText() +
                    string.Join(StringTable.FieldSeparatorText(), row).Replace(StringTable.GetString63(), StringTable.ReplacementText()));

            foreach (var row in CrossingMarks.Works(context.db, tr, settings, true).Rows.Where(DelegateCache.Instance.HasMarkerTag))
                context.log.AppendLine(StringTable.WorksPrefixText() + string.Join(StringTable.FieldSeparatorText(), row));

            var spec = CableLayout.SpecEntry(context.db, tr, settings, null, null, true);
            // SpecEntry may return null, in which case an empty list is logged.
            var cableRows = spec?.Assemblies
                .SelectMany(DelegateCache.Instance.GetInstallationRows3)
                .Where(DelegateCache.Instance.IsCableRow)
                .Select(DelegateCache.Instance.FormatRowQty)
                .ToList() ?? new List<string>();
            context.log.AppendLine(StringTable.CableRowsPrefixText() + string.Join(StringTable.ListSeparator(), cableRows));

            var checkRows = CableLayout.Checks(context.db, tr, settings).Rows;
            checkFilter ??= new Func<string[], bool>(HasSpecMarker);
            foreach (var row in checkRows.Where(checkFilter))
                context.log.AppendLine(StringTable.CheckPrefixText() + string.Join(StringTable.FieldSeparatorText(), row));
        }
}
}
}

