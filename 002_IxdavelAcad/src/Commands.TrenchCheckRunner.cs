/*
 * Nested helper classes whose public fields are set by the caller and whose methods then serve as
 * LINQ predicates, selectors and formatters for the surrounding Commands code, so every field a
 * method reads must be assigned before that method is passed to a query. CheckRunner.WriteReport
 * is the main path: it appends to context.log a distinct section count, per-trench segment lists,
 * per-line pieces and ampacity, then journal, works, cable, and check rows. The names set drives
 * most of that row filtering. PolylineCollector and DiagRun read drawing objects through a
 * caller-owned Transaction, which must stay open while their results are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class ProjectDataLoader
    {
        /// <summary>
        /// Entries are sorted by the key that BuildSummaryRow picks, compared ordinally so the
        /// order does not depend on culture. Each entry expands to zero or more lines, and all
        /// lines are joined with the list separator; an empty table yields an empty string.
        /// </summary>
        internal string BuildSummary(Dictionary<string, Dictionary<string, (double, double)>> table) =>
            string.Join(StringTable.ListSeparator(),
                table.OrderBy(DelegateCache.Instance.BuildSummaryRow, StringComparer.Ordinal)
                    .SelectMany(EntryLines));

        /// <summary>
        /// Yields one line for each member of the loader's names that the entry's inner dictionary
        /// contains, in the order of names rather than the dictionary's order; an entry matching no
        /// name yields nothing.
        /// </summary>
        internal IEnumerable<string> EntryLines(KeyValuePair<string, Dictionary<string, (double, double)>> entry)
        {
            var formatter = new LineSegmentFormatter { entry = entry };
            return names.Where(formatter.HasKey).Select(formatter.FormatLine);
        }
    }

    private sealed class HousePropertyMatcher
    {
        public string label;

        /// <summary>
        /// Plain string equality, ordinal and case-sensitive; a null label matches only when
        /// GetStringValue returns null.
        /// </summary>
        internal bool Matches(Dictionary<string, object> values) => GetStringValue(values) == label;
    }

    private sealed class ValueMatcher
    {
        public string expectedValue;

        internal bool Matches(Dictionary<string, object> values) => GetStringValue(values) == expectedValue;
    }

    private sealed class LineSegmentFormatter
    {
        public KeyValuePair<string, Dictionary<string, (double, double)>> entry;

        /// <summary>
        /// FormatLine indexes entry.Value[name] directly, so it must only be called for names that
        /// pass this check, or the dictionary lookup throws.
        /// </summary>
        internal bool HasKey(string name) => entry.Value.ContainsKey(name);

        /// <summary>
        /// An empty key is shown as EmptyKeyText instead of a prefix plus nothing. For key "" and
        /// name "A" with (1.5, 2), the line is EmptyKeyText, separator, "A", separator, 1.5 and 2
        /// in NumberFormat joined by LoadString11306, then the unit suffix.
        /// </summary>
        internal string FormatLine(string name) =>
            $"{(entry.Key.Length == 0 ? StringTable.EmptyKeyText() : StringTable.KeyPrefixText() + entry.Key)}" +
            $"{StringTable.GetString53()}{name}{StringTable.GetString53()}" +
            $"{entry.Value[name].Item1.ToString(StringTable.NumberFormat())}{StringTable.LoadString11306()}" +
            $"{entry.Value[name].Item2.ToString(StringTable.NumberFormat())}{StringTable.UnitSuffixText()}";
    }

    private sealed class PlanFilter
    {
        public HashSet<string> want;
        public KlPlan plan;
        public Func<Ixdavel.Core.Kl.TrenchSegment, bool> segmentFilter;
        public Func<ObjectId, KlLineRecord> lineSelector;

        internal bool IsWanted(Ixdavel.Core.Kl.TrenchSegment segment) => want.Contains(segment.Section);

        /// <summary>
        /// Falls back to the object handle when the plan has no line record for the id or the
        /// record's Name is null.
        /// </summary>
        internal string LineNameOf(ObjectId id) => plan.Line(id)?.Name ?? CableLayout.HandleOf(id);

        internal KlLineRecord LineOf(ObjectId id) => plan.Line(id);
    }

    private sealed class GroupContext2
    {
        public string trenchId3;
        public Func<Ixdavel.Core.Kl.TrenchSegment, bool> trenchFilter;

        /// <summary>
        /// Exact, case-sensitive comparison of the segment's TrenchId with trenchId3.
        /// </summary>
        internal bool Matches(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == trenchId3;
    }

    private sealed class BlockNote
    {
        public string title;

        /// <summary>
        /// Matches when name appears followed by either separator string anywhere in the title, or
        /// ends the title. Contains is ordinal, while EndsWith(string) compares with the current
        /// culture.
        /// </summary>
        internal bool Matches(string name) =>
            title.Contains(name + StringTable.GetString149()) ||
            title.Contains(name + StringTable.GetString53()) ||
            title.EndsWith(name);
    }

    private sealed class PointTransform
    {
        public Matrix3d firstMatrix;
        public Matrix3d rot;

        /// <summary>
        /// firstMatrix is applied before rot; swapping them generally gives a different point,
        /// because matrix products do not commute.
        /// </summary>
        internal Point3d Apply2(Point3d point) => point.TransformBy(firstMatrix).TransformBy(rot);
    }

    private sealed class SpanOverlapTest
    {
        public double left2;
        public double right;

        /// <summary>
        /// Strict overlap with a tolerance of 1 at each end, so spans that only touch or overlap by
        /// under 1 do not count. With left2=0 and right=10, span (9.5, 20) fails because 10 &gt;
        /// 10.5 is false, while (5, 20) passes because 0 &lt; 19 and 10 &gt; 6.
        /// </summary>
        internal bool Overlaps((double, double) span) => left2 < span.Item2 - 1d && right > span.Item1 + 1d;
    }

    private sealed class CheckRunner
    {
        public KlPlan before;
        public List<(KlLineRecord, string)> targets;
        public HashSet<string> trenches;
        public HashSet<string> names;
        public ProjectSettings settings;
        public Transaction tr;
        public Func<KlLineRecord, bool> lineFilter;
        public Func<string[], bool> rowFilter;
        public Func<string, bool> hasMarker;
        public Func<string[], bool> checkFilter;

        /// <summary>
        /// Item1 is the first line whose Name equals the part before the first '@', or null if none
        /// does. Item2 is the text after the first '@' when the spec contains the separator text,
        /// otherwise GetString30; anything after a second '@' is dropped.
        /// </summary>
        internal (KlLineRecord, string) ParseTarget(string spec)
        {
            var matcher = new LineNameMatcher6 { nameSpec = spec };
            return (before.Lines.FirstOrDefault(matcher.NameMatches),
                matcher.nameSpec.Contains(StringTable.TargetSeparatorText())
                    ? matcher.nameSpec.Split('@', StringSplitOptions.None)[1]
                    : StringTable.GetString30());
        }

        /// <summary>
        /// The spec is ignored and index selects the entry, so this only works as an indexed Where
        /// over the same sequence targets was built from, with positions aligned.
        /// </summary>
        internal bool HasNoLine(string spec, int index) => targets[index].Item1 == null;

        /// <summary>
        /// Keeps the target line's shared pieces, restricted to one trench handle when Item2 is
        /// non-empty, and maps each to a trench label. Item1 must be non-null and present in the
        /// plan's layout.
        /// </summary>
        internal IEnumerable<string> PieceLabels((KlLineRecord, string) target)
        {
            var matcher = new SharedPieceMatcher { labelTarget = target };
            return before.Layout[matcher.labelTarget.Item1.Id].Pieces
                .Where(matcher.IsSharedOnTrench)
                .Select(DelegateCache.Instance.GetTrenchLabel);
        }

        internal void WriteReport(string title, KlPlan plan, ref DiagContext2 context)
        {
            var holder = new PlanHolder5 { plan = plan };
            // Sections are taken from every segment, filtered by HasLength2, then de-duplicated,
            // so several segments of one section count once.
            context.log.AppendLine(
                $"{StringTable.ReportHeaderText()}{title}{StringTable.SegmentCountText()}" +
                $"{holder.plan.Segments.Select(DelegateCache.Instance.GetSection).Where(DelegateCache.Instance.HasLength2).Distinct().Count()}");

            // HashSet enumeration order is unspecified, so trench blocks may appear in any order.
            foreach (var trenchId in trenches)
            {
                var filter = new TrenchIdFilter3 { trenchId4 = trenchId };
                // Segments are ordered by start metre, with the trench slot breaking ties between
                // segments that start at the same point.
                var segments = holder.plan.Segments
                    .Where(filter.IsInTrench)
                    .OrderBy(DelegateCache.Instance.SegmentFromM)
                    .ThenBy(DelegateCache.Instance.TrenchSlot)
                    .ToList();
                context.log.AppendLine(StringTable.TrenchPrefixText() + filter.trenchId4 + StringTable.NameSeparatorText() +
                    (segments.Count == 0
                        ? StringTable.NoSegmentsText()
                        : string.Join(StringTable.ListSeparator(), segments.Select(DelegateCache.Instance.FormatSegmentDetail))));
            }

            // ??= keeps a filter a caller already supplied and otherwise caches MatchesName, so
            // later calls reuse the same delegate.
            lineFilter ??= new Func<KlLineRecord, bool>(MatchesName);
            foreach (var line in holder.plan.Lines.Where(lineFilter))
            {
                var describer = new PieceDescriber { planHolder = holder, line4 = line };
                var layout = describer.planHolder.plan.Layout[describer.line4.Id];
                context.log.AppendLine(
                    $"{StringTable.LinePrefixText()}{describer.line4.Name}{StringTable.NameSeparatorText()}" +
                    $"{FormatNumberValue(layout.LengthM)}{StringTable.LengthSuffixText()}" +
                    string.Join(StringTable.ListSeparator(), layout.Pieces.Select(describer.FormatPiece)));

                // A null result writes no ampacity line for this line.
                var ampacity = CableLayout.Ampacity(describer.planHolder.plan, describer.line4, settings);
                if (ampacity != null)
                {
                    // When Worst is missing or has no AllowedA, the no-data prefix is written
                    // followed by Worst's NoData text, which is empty when Worst itself is null.
                    var allowed = ampacity.Worst?.AllowedA is double allowedA
                        ? App.Num(allowedA, StringTable.AmpacityFormat()) + StringTable.UnitSuffixText()
                        : StringTable.NoDataPrefixText() + ampacity.Worst?.NoData;
                    // A missing WorstAt prints 0 for both range ends and an empty location.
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

            // When SpecEntry returns null, cableRows is empty and only the prefix is logged.
            var spec = CableLayout.SpecEntry(context.db, tr, settings, null, null, true);
            var cableRows = spec?.Assemblies
                .SelectMany(DelegateCache.Instance.GetInstallationRows2)
                .Where(DelegateCache.Instance.HasCthPrefixName)
                .Select(DelegateCache.Instance.DescribeInstallationRow)
                .ToList() ?? new List<string>();
            context.log.AppendLine(StringTable.CableRowsPrefixText() + string.Join(StringTable.ListSeparator(), cableRows));

            var checkRows = CableLayout.Checks(context.db, tr, settings).Rows;
            checkFilter ??= new Func<string[], bool>(HasSpecMarker);
            foreach (var row in checkRows.Where(checkFilter))
                context.log.AppendLine(StringTable.CheckPrefixText() + string.Join(StringTable.FieldSeparatorText(), row));
        }

        internal bool MatchesName(KlLineRecord line) => names.Contains(line.Name);

        /// <summary>
        /// Requires at least two fields, and the first must equal a name or start with name plus
        /// separator, compared ordinally. With names {"K1"}, the row ["K1"+separator+"x", "y"]
        /// matches, while ["K1"] is rejected on length.
        /// </summary>
        internal bool MatchesRow(string[] row)
        {
            var matcher = new RuleMatcher { parts = row };
            return matcher.parts.Length > 1 && names.Any(matcher.StartsWithRule);
        }

        /// <summary>
        /// The name and the kind marker may sit in different fields of the row; both only need to
        /// appear somewhere.
        /// </summary>
        internal bool HasSpecMarker(string[] row)
        {
            hasMarker ??= new Func<string, bool>(NameMatches);
            return row.Any(hasMarker) && row.Any(DelegateCache.Instance.ContainsAnyKindC);
        }

        internal bool NameMatches(string text)
        {
            var matcher = new ContainsMatcher { text2 = text };
            // Substring test, so a name also matches inside longer text: "K1" matches "K10".
            return names.Any(matcher.Contains2);
        }
    }

    private sealed class LineNameMatcher6
    {
        public string nameSpec;

        /// <summary>
        /// Without an '@', the whole spec is compared with the line name.
        /// </summary>
        internal bool NameMatches(KlLineRecord line) => line.Name == nameSpec.Split('@', StringSplitOptions.None)[0];
    }

    private sealed class SharedPieceMatcher
    {
        public (KlLineRecord, string) labelTarget;

        /// <summary>
        /// An empty Item2 accepts any shared piece; otherwise the shared trench's handle must equal
        /// Item2 exactly.
        /// </summary>
        internal bool IsSharedOnTrench(LinePiece piece) =>
            piece.Shared != null &&
            (labelTarget.Item2.Length == 0 || CableLayout.HandleOf(piece.Shared.Trench.Id) == labelTarget.Item2);
    }

    /// <summary>
    /// Wraps the plan in one object that each PieceDescriber can reference.
    /// </summary>
    private sealed class PlanHolder5
    {
        public KlPlan plan;
    }

    private sealed class TrenchIdFilter3
    {
        public string trenchId4;

        internal bool IsInTrench(Ixdavel.Core.Kl.TrenchSegment segment) => segment.TrenchId == trenchId4;
    }

    private sealed class PieceDescriber
    {
        public KlLineRecord line4;
        public PlanHolder5 planHolder;

        /// <summary>
        /// The manual ampacity appears only when it is above zero. For shared pieces, the trench
        /// section is looked up at the piece midpoint, so a piece from 10 to 30 is looked up at 20.
        /// </summary>
        internal string FormatPiece(LinePiece piece) =>
            $"{FormatNumberValue(piece.FromM)}{StringTable.RangeSeparatorText()}{FormatNumberValue(piece.ToM)}" +
            $"{StringTable.GetString53()}{Ixdavel.Core.Kl.LayingKinds.Title(piece.Laying.Kind)}" +
            $"{(piece.Laying.ManualA > 0d ? StringTable.GetString53() + App.Num(piece.Laying.ManualA, StringTable.ManualAmpacityFormat()) + StringTable.UnitSuffixText() : StringTable.GetString30())}" +
            $"{(piece.Shared != null ? StringTable.GetString53() + CableLayout.FindTrenchSection(planHolder.plan, line4.Id, (piece.FromM + piece.ToM) / 2d) : StringTable.GetString30())}";
    }

    private sealed class RuleMatcher
    {
        public string[] parts;

        /// <summary>
        /// Reads parts[0] without a length check; MatchesRow tests Length &gt; 1 before calling it.
        /// </summary>
        internal bool StartsWithRule(string rule) =>
            parts[0] == rule || parts[0].StartsWith(rule + StringTable.GetString53(), StringComparison.Ordinal);
    }

    private sealed class ContainsMatcher
    {
        public string text2;

        internal bool Contains2(string name) => text2.Contains(name);
    }

    private sealed class PieceTrenchMatcher
    {
        public string trench;

        internal bool IsOnTrench(LinePiece piece) =>
            piece.Shared != null && CableLayout.HandleOf(piece.Shared.Trench.Id) == trench;
    }

    private sealed class PiecePresenceTest
    {
        public KlPlan plan;
        public Func<KlLineRecord, bool> lineFilter;

        /// <summary>
        /// The plan's Layout indexer must hold an entry for line.Id. The result is true when at
        /// least one piece passes IsCableLaying.
        /// </summary>
        internal bool HasPieces(KlLineRecord line) =>
            plan.Layout[line.Id].Pieces.Any(DelegateCache.Instance.IsCableLaying);
    }

    private sealed class PolylineCollector
    {
        public BlockTableRecord modelSpace;
        public Transaction tr;
        public ProjectSettings s;
        public Dictionary<ObjectId, CableLayout.LabelItem> labels;
        public string goneKey;

        /// <summary>
        /// OpenPolyline casts directly, so every id that passes IsValidEntity must be a polyline,
        /// or the cast throws. The query runs eagerly through ToList while tr is open.
        /// </summary>
        internal List<Polyline> CollectPolylines() =>
            modelSpace.Cast<ObjectId>()
                .Where(DelegateCache.Instance.IsValidEntity)
                .Select(OpenPolyline)
                .Where(IsLinePolyline)
                .ToList();

        internal Polyline OpenPolyline(ObjectId id) => (Polyline)tr.GetObject(id, OpenMode.ForRead);

        internal bool IsLinePolyline(Polyline polyline)
        {
            var stored = NzStore.Read(tr, polyline);
            // A polyline with no stored data, or with either key missing, is rejected, because
            // GetValueOrDefault returns null there.
            return stored != null &&
                   stored.GetValueOrDefault(StringTable.KindKey()) == StringTable.LineKindValue() &&
                   stored.GetValueOrDefault(StringTable.ViewKey()) == StringTable.GetString13();
        }

        /// <summary>
        /// Concatenates the conduit installation row names, the pipe rows, the crossing table rows,
        /// and only the last trenches row, whose fields are joined with a separator; an empty
        /// trenches table adds nothing after its prefix.
        /// </summary>
        internal string DescribeProject(ref DatabaseHolderJc holder)
        {
            var spec = CableLayout.SpecEntry(holder.db, tr, s, null, null, true);
            var conduitRows = spec?.Assemblies
                .SelectMany(DelegateCache.Instance.InstallationRows)
                .Where(DelegateCache.Instance.IsPrefixedRow)
                .Select(DelegateCache.Instance.InstallationRowName) ?? Enumerable.Empty<string>();
            return string.Concat(
                StringTable.GetString16804(),
                string.Join(StringTable.ListSeparator(), conduitRows),
                StringTable.PipesPrefixText(),
                string.Join(StringTable.ListSeparator(), CableLayout.Pipes(holder.db, tr, s).Rows.Select(DelegateCache.Instance.JoinTags)),
                StringTable.TablePrefixText(),
                string.Join(StringTable.ListSeparator(), CrossingMarks.Table(holder.db, tr, s).Rows.Select(DelegateCache.Instance.JoinAllTags)),
                StringTable.TrenchesPrefixText(),
                string.Join(StringTable.GetString53(), CableLayout.Trenches(holder.db, tr, s).Rows.LastOrDefault() ?? Array.Empty<string>()));
        }

        /// <summary>
        /// Returns false only when the polyline has a label whose top text ends with the mark; a
        /// polyline with no label gives true.
        /// </summary>
        internal bool HasUnfinishedLabel(Polyline polyline) =>
            labels.GetValueOrDefault(polyline.ObjectId)?.Top.EndsWith(StringTable.UnfinishedMarkText()) != true;

        /// <summary>
        /// Rereads the record by id through tr, so the result reflects the current database state
        /// rather than the passed object.
        /// </summary>
        internal KlLineRecord ReloadLine(KlLineRecord line) => CableLayout.ReadLine(tr, line.Id);

        internal bool IsGone(Polyline polyline) =>
            NzStore.Read(tr, polyline)?.GetValueOrDefault(StringTable.GetString191()) == goneKey;
    }

    private sealed class LineBaseNameMatcher
    {
        public string nameSpec;

        internal bool NameMatches(KlLineRecord line) => line.Name == nameSpec.Split('@', StringSplitOptions.None)[0];
    }

    private sealed class PieceTrenchFilter
    {
        public string trench;

        internal bool IsOnNamedTrench(LinePiece piece) =>
            piece.Shared != null && CableLayout.HandleOf(piece.Shared.Trench.Id) == trench;
    }

    private sealed partial class DiagRun
    {
        public Transaction Transaction;
        public KlPlan plan;
        public ProjectSettings Settings;
        public HashSet<ObjectId> lineIds;
        public List<ObjectId> labels;

        /// <summary>
        /// Returns an empty sequence when the trench id is not a polyline, or its length is zero or
        /// NaN. Otherwise it makes nine samples, for indices 1 through 9, which are evaluated
        /// lazily, so Transaction must still be open when the result is enumerated.
        /// </summary>
        internal IEnumerable<(TrenchRecord, Point3d, List<KlLineRecord>)> TrenchPoints(TrenchRecord trench)
        {
            var sampler = new RouteSampler { Owner = this, Trench11 = trench };
            sampler.Route = Transaction.GetObject(sampler.Trench11.Id, OpenMode.ForRead) as Polyline;
            if (sampler.Route == null || !(sampler.Route.Length > 0d))
                return Enumerable.Empty<(TrenchRecord, Point3d, List<KlLineRecord>)>();
            return Enumerable.Range(1, 9)
                .Select(sampler.PointAtFraction)
                .Select(sampler.LinesAtPoint);
        }

        internal DBObject OpenObject(ObjectId id) => Transaction.GetObject(id, OpenMode.ForRead);

        /// <summary>
        /// Compares the stored kind read through Transaction with the label kind value.
        /// </summary>
        internal bool MatchesKind(DBObject obj) => NzStore.Kind(Transaction, obj) == StringTable.LabelKindValue();
    }
}
