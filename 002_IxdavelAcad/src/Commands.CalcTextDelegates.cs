/*
 * Holds the small selectors, predicates and text formatters that the command code passes as
 * delegates into LINQ queries, grouping, sorting and table or sheet building, so each lambda body
 * lives in one named method. Most methods read one field from a record or tuple, compare it with a
 * StringTable value, or format a number with App.Num and a format string from StringTable. Some
 * methods (the house-group summary, the TP-line group key and the voltage-drop maximum) need a
 * further delegate. They take it from a static Func field that is filled from the shared Instance
 * on first use and reused after that. No other state is kept, so the methods can be called in any
 * order.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Cached delegates, each null until its consumer first runs. The `??` assignment in
            /// that method then binds it to the matching method of Instance, so later calls reuse
            /// one delegate instead of creating a new one every time.
            /// </summary>
            public static Func<HouseGroupInfo, int> SumDesignCountFunc;
            public static Func<HouseGroupInfo, int> SumAtPolesFunc;
            public static Func<FeedChecks.TpLine, string> TpLineNameSelector;
            public static Func<SegmentResult, double> SegmentDeltaUFunc;
            public static Func<ServiceResult, double> ServiceDeltaUFunc;

            /// <summary>
            /// Projects the distance part of a (pole, value) pair, for sorting or summing pairs by
            /// their second item.
            /// </summary>
            internal double GetTupleValue2((PoleRecord, double) x)
            {
                return x.Item2;
            }

            internal PoleRecord GetLineName((PoleRecord, double) x)
            {
                return x.Item1;
            }

            /// <summary>
            /// Joins LabelPrefix() with the number's default string form; for 5 this gives
            /// LabelPrefix() followed by "5".
            /// </summary>
            internal string NumberedLabel2(int number)
            {
                return StringTable.LabelPrefix() + number.ToString();
            }

            /// <summary>
            /// Returns the result half of an input/result pair, whatever the method name says;
            /// LabelText and CalcLineName below read the line name from the input half.
            /// </summary>
            internal CalcResult HasSpans((CalcInput, CalcResult) y)
            {
                return y.Item2;
            }

            internal string LabelText((CalcInput, CalcResult) x)
            {
                return x.Item1.LineName;
            }

            /// <summary>
            /// Non-empty test used as a Where filter; a null element throws NullReferenceException
            /// rather than being skipped.
            /// </summary>
            internal bool HasText(string text)
            {
                return text.Length > 0;
            }

            /// <summary>
            /// This overload and the two that follow all return the first string of a string pair;
            /// they exist as separate method groups for different call sites.
            /// </summary>
            internal string HasSpans((string, string) x)
            {
                return x.Item1;
            }

            internal string LabelText((string, string) x)
            {
                return x.Item1;
            }

            internal string CalcLineName((string, string) x)
            {
                return x.Item1;
            }

            internal string CalcLineName((CalcInput, CalcResult) l)
            {
                return l.Item1.LineName;
            }

            internal CalcResult CalcResultOf((CalcInput, CalcResult) y)
            {
                return y.Item2;
            }

            /// <summary>
            /// True when the line's load carries at least one problem entry.
            /// </summary>
            internal bool HasLoadProblems(SubstationLine line)
            {
                return line.Load.Problems.Count > 0;
            }

            /// <summary>
            /// Uses Target when it holds text; otherwise takes Name up to its first space. "TP 12"
            /// gives "TP", a name with no space is returned whole, and an empty Name gives an empty
            /// label.
            /// </summary>
            internal string SubstationLabel(SubstationLine line)
            {
                if (line.Target.Length <= 0)
                    return line.Name.Split(' ', StringSplitOptions.None)[0];
                return line.Target;
            }

            internal bool HasHouses(SubstationLine line)
            {
                return line.Load.Houses > 0;
            }

            /// <summary>
            /// Requires both a value in K and a KSource that differs from LookupString16330(); a
            /// part with no K fails at once whatever its source. HasExplicitKValue below applies
            /// the same test.
            /// </summary>
            internal bool HasExplicitK(LoadPartInfo part)
            {
                return part.K.HasValue && part.KSource != StringTable.LookupString16330();
            }

            /// <summary>
            /// Ordinal comparison, so the match is exact by character code and does not depend on
            /// the current culture.
            /// </summary>
            internal bool IsPrefixed(string text)
            {
                return text.StartsWith(StringTable.LookupString16331(), StringComparison.Ordinal);
            }

            internal bool IsHouseholdPart(LoadPartInfo part)
            {
                return part.IsHouses;
            }

            /// <summary>
            /// Collapses a (key, groups) pair into (key, total DesignCount, number of groups with
            /// AtPoles set). Groups with DesignCount 3 and 2, one at poles, give (key, 5, 1); an
            /// empty list gives (key, 0, 0). Both sums use the cached delegates, which are created
            /// on the first call.
            /// </summary>
            internal (string, int, int) HasSpans((string, List<HouseGroupInfo>) x)
            {
                return (x.Item1,
                    x.Item2.Sum(SumDesignCountFunc ?? (SumDesignCountFunc = Instance.DesignCountOf)),
                    x.Item2.Sum(SumAtPolesFunc ?? (SumAtPolesFunc = Instance.AtPolesOf)));
            }

            internal int DesignCountOf(HouseGroupInfo group)
            {
                return group.DesignCount;
            }

            /// <summary>
            /// Turns the flag into 1 or 0 so that Sum in the summary above counts the groups
            /// instead of adding booleans.
            /// </summary>
            internal int AtPolesOf(HouseGroupInfo group)
            {
                return group.AtPoles ? 1 : 0;
            }

            /// <summary>
            /// Filters summary triples, keeping only those whose total design count is positive.
            /// </summary>
            internal bool HasSpans((string, int, int) x)
            {
                return x.Item2 > 0;
            }

            /// <summary>
            /// Returns the total design count of a summary triple, for ordering or totalling.
            /// </summary>
            internal int LabelText((string, int, int) x)
            {
                return x.Item2;
            }

            internal bool IsNotHouseholdPart(LoadPartInfo part)
            {
                return !part.IsHouses;
            }

            internal bool HasExplicitKValue(LoadPartInfo part)
            {
                return part.K.HasValue && part.KSource != StringTable.LookupString16330();
            }

            internal bool IsPrefixedText(string text)
            {
                return text.StartsWith(StringTable.LookupString16331(), StringComparison.Ordinal);
            }

            /// <summary>
            /// The input must hold at least one character, because text[0] throws
            /// IndexOutOfRangeException on an empty string. GetString203() is appended only when
            /// the text does not already end with it, so the suffix appears once.
            /// </summary>
            internal string CapitalizeLabel(string text)
            {
                return StringTable.CapitalPrefix() + char.ToUpper(text[0]) + text.Substring(1)
                    + (text.EndsWith(StringTable.GetString203()) ? StringTable.GetString30() : StringTable.GetString203());
            }

            /// <summary>
            /// LengthM and DistanceM are written with different StringTable formats, so the two
            /// columns can show different precision.
            /// </summary>
            internal string FormatLength(SegmentResult segment)
            {
                return App.Num(segment.LengthM, StringTable.LengthFormat());
            }

            internal string FormatDistance(SegmentResult segment)
            {
                return App.Num(segment.DistanceM, StringTable.GetString342());
            }

            /// <summary>
            /// When WireText begins with WirePrefix() (ordinal match), the first six characters are
            /// dropped; any other text is returned unchanged.
            /// </summary>
            internal string WireTextTrimmed(SegmentResult segment)
            {
                if (!segment.WireText.StartsWith(StringTable.WirePrefix(), StringComparison.Ordinal))
                    return segment.WireText;
                return segment.WireText.Substring(6);
            }

            /// <summary>
            /// Zero or negative house counts show EmptyMark(); positive counts are written with the
            /// App.Ru culture.
            /// </summary>
            internal string HouseCountText(SegmentResult segment)
            {
                if (segment.Load.Houses <= 0)
                    return StringTable.EmptyMark();
                return segment.Load.Houses.ToString(App.Ru);
            }

            /// <summary>
            /// The Houses guard also prevents division by zero. HouseholdKw 12 over 4 houses gives
            /// 3, written with ValueFormat().
            /// </summary>
            internal string HouseholdKwPerHouse(SegmentResult segment)
            {
                if (segment.Load.Houses <= 0)
                    return StringTable.EmptyMark();
                return App.Num(segment.Load.HouseholdKw / segment.Load.Houses, StringTable.ValueFormat());
            }

            /// <summary>
            /// All the load columns below go through Commands.FormatPositive, so they share one
            /// rule for how non-positive values appear.
            /// </summary>
            internal string HouseholdKwText(SegmentResult segment)
            {
                return Commands.FormatPositive(segment.Load.HouseholdKw);
            }

            internal string HeatingKwText(SegmentResult segment)
            {
                return Commands.FormatPositive(segment.Load.HeatingKw);
            }

            internal string PublicKwText(SegmentResult segment)
            {
                return Commands.FormatPositive(segment.Load.PublicKw);
            }

            /// <summary>
            /// The production column also includes OtherKw; ProductionKw 5 and OtherKw 2 are shown
            /// as 7.
            /// </summary>
            internal string ProductionKwText(SegmentResult segment)
            {
                return Commands.FormatPositive(segment.Load.ProductionKw + segment.Load.OtherKw);
            }

            internal string LightWireKwText(SegmentResult segment)
            {
                return Commands.FormatPositive(segment.LightWireKw);
            }

            internal string LightingKwText(SegmentResult segment)
            {
                return Commands.FormatPositive(segment.Load.LightingKw);
            }

            internal string KwText(SegmentResult segment)
            {
                return App.Num(segment.Load.Kw, StringTable.ValueFormat());
            }

            /// <summary>
            /// Loads at or below 1e-9 kW count as no load and show EmptyMark(). Otherwise DayMax
            /// chooses between the two peak labels.
            /// </summary>
            internal string LoadDayText(SegmentResult segment)
            {
                if (segment.Load.Kw <= 1e-09)
                    return StringTable.EmptyMark();
                return segment.Load.DayMax ? StringTable.LookupString16333() : StringTable.LookupString16332();
            }

            internal string KvarText(SegmentResult segment)
            {
                return App.Num(segment.Load.Kvar, StringTable.ValueFormat());
            }

            internal string CosPhiText(SegmentResult segment)
            {
                return App.Num(segment.Load.CosPhi, StringTable.ValueFormat());
            }

            internal string KvaText(SegmentResult segment)
            {
                return App.Num(segment.Load.Kva, StringTable.ValueFormat());
            }

            internal string CurrentAText(SegmentResult segment)
            {
                return App.Num(segment.CurrentA, StringTable.LengthFormat());
            }

            /// <summary>
            /// A missing allowable current shows EmptyMark() instead of a number.
            /// </summary>
            internal string AllowableAText(SegmentResult segment)
            {
                if (segment.AllowableA.HasValue)
                    return App.Num(segment.AllowableA.Value, StringTable.WholeFormat());
                return StringTable.EmptyMark();
            }

            internal string ROhmText(SegmentResult segment)
            {
                return App.Num(segment.ROhm, StringTable.OhmFormat());
            }

            internal string XOhmText(SegmentResult segment)
            {
                return App.Num(segment.XOhm, StringTable.OhmFormat());
            }

            /// <summary>
            /// Single-phase segments get LookupString16334() appended to the volt value; all others
            /// get GetString30().
            /// </summary>
            internal string DeltaUVText(SegmentResult segment)
            {
                return App.Num(segment.DeltaUV, StringTable.LengthFormat()) + (segment.Phases == 1 ? StringTable.LookupString16334() : StringTable.GetString30());
            }

            internal string DeltaUPercentText(SegmentResult segment)
            {
                return App.Num(segment.DeltaUPercent, StringTable.ValueFormat());
            }

            /// <summary>
            /// The cumulative drop from the source gets ApproxMark() appended when the segment's
            /// Method equals ApproxMethod().
            /// </summary>
            internal string DeltaUSourceText(SegmentResult segment)
            {
                return App.Num(segment.DeltaUFromSourcePercent, StringTable.ValueFormat())
                    + (segment.Method == StringTable.ApproxMethod() ? StringTable.ApproxMark() : StringTable.GetString30());
            }

            /// <summary>
            /// Both short-circuit current columns use GetString342() and show EmptyMark() when no
            /// current was computed.
            /// </summary>
            internal string Ik1AText(SegmentResult segment)
            {
                if (segment.Ik1A.HasValue)
                    return App.Num(segment.Ik1A.Value, StringTable.GetString342());
                return StringTable.EmptyMark();
            }

            internal string Ik1HotAText(SegmentResult segment)
            {
                if (segment.Ik1HotA.HasValue)
                    return App.Num(segment.Ik1HotA.Value, StringTable.GetString342());
                return StringTable.EmptyMark();
            }

            /// <summary>
            /// Column descriptors are (string, string, width-like double, cell formatter). This
            /// returns the second string, and the overload below returns the double.
            /// </summary>
            internal string HasSpans((string, string, double, Func<SegmentResult, string>) c)
            {
                return c.Item2;
            }

            internal double LabelText((string, string, double, Func<SegmentResult, string>) c)
            {
                return c.Item3;
            }

            /// <summary>
            /// FromIdOf, GetGroupKey and CountOfGroup work together to group segments by the node
            /// they start from and turn each group into a key and a list.
            /// </summary>
            internal string FromIdOf(SegmentResult segment)
            {
                return segment.FromId;
            }

            internal string GetGroupKey(IGrouping<string, SegmentResult> group)
            {
                return group.Key;
            }

            internal List<SegmentResult> CountOfGroup(IGrouping<string, SegmentResult> group)
            {
                // Copies the group into a new list, so later filtering does not enumerate the
                // grouping again.
                return group.ToList();
            }

            internal bool IsPlaceOne(SegmentResult segment)
            {
                return segment.Place == 1;
            }

            /// <summary>
            /// Keeps only results that still have segments after filtering.
            /// </summary>
            internal bool HasSpans((CalcResult, List<SegmentResult>) x)
            {
                return x.Item2.Count > 0;
            }

            internal bool IsSinglePhase(SegmentResult segment)
            {
                return segment.Phases == 1;
            }

            internal bool IsPlaceTwo(SegmentResult segment)
            {
                return segment.Place == 2;
            }

            internal string ToIdOf(SegmentResult segment)
            {
                return segment.ToId;
            }

            internal string GroupKeyText(IGrouping<string, SegmentResult> group)
            {
                return group.Key;
            }

            internal SegmentResult FirstInGroup(IGrouping<string, SegmentResult> group)
            {
                return group.First();
            }

            /// <summary>
            /// Key built by Commands.StripSixCharPrefix from WireText, so segments that differ only
            /// in a leading prefix fall into the same group.
            /// </summary>
            internal string WireTextKey(SegmentResult segment)
            {
                return Commands.StripSixCharPrefix(segment.WireText);
            }

            internal double LengthOf(SegmentResult segment)
            {
                return segment.LengthM;
            }

            /// <summary>
            /// Has the shape of the indexed Select overload and attaches each element's position.
            /// The three accessors below read back the inner int, the index and the original pair.
            /// </summary>
            internal ((int, string[]), int) PairWithIndex((int, string[]) x, int index)
            {
                return (x, index);
            }

            internal int HasSpans(((int, string[]), int) x)
            {
                return x.Item1.Item1;
            }

            internal int LabelText(((int, string[]), int) x)
            {
                return x.Item2;
            }

            internal (int, string[]) CalcLineName(((int, string[]), int) x)
            {
                return x.Item1;
            }

            internal bool IsSeparateProject(ServiceResult service)
            {
                return service.SeparateProject;
            }

            /// <summary>
            /// Puts CapitalPrefix() in front of the text without changing its case, unlike
            /// CapitalizeLabel.
            /// </summary>
            internal string PrefixedText(string text)
            {
                return StringTable.CapitalPrefix() + text;
            }

            internal string LabelText((int, string) l)
            {
                return l.Item2;
            }

            internal Point3d GetResult((PoleRecord, double) x)
            {
                return x.Item1.Position;
            }

            internal string CountChildNodes((PoleRecord, double) x)
            {
                return x.Item1.Number;
            }

            /// <summary>
            /// NumberedKey and NumberedEntry both build (KeyPrefix() + number, number), so the text
            /// key and the numeric value stay paired for later sorting.
            /// </summary>
            internal (string, int) NumberedKey(int number)
            {
                return (StringTable.KeyPrefix() + number.ToString(), number);
            }

            internal string NumberedPrefixText(int number)
            {
                return StringTable.NumberPrefix() + number.ToString();
            }

            internal (string, int) NumberedEntry(int number)
            {
                return (StringTable.KeyPrefix() + number.ToString(), number);
            }

            /// <summary>
            /// Any non-zero Level counts as a level row.
            /// </summary>
            internal bool HasBomLevel(BomRow row)
            {
                return row.Level != 0;
            }

            /// <summary>
            /// Builds the seven table cells of a specification row. Rows with a non-zero Level get
            /// GetString30() in the quantity cell instead of Commands.GetBomQty, and rows with no
            /// MassKg get GetString30() in the mass cell.
            /// </summary>
            internal string[] BomRowCells(BomRow row)
            {
                return new[]
                {
                    row.Number,
                    row.Name,
                    row.Designation,
                    row.Unit,
                    row.Level != 0 ? StringTable.GetString30() : Commands.GetBomQty(row),
                    !row.MassKg.HasValue ? StringTable.GetString30() : App.Num(row.MassKg.Value, StringTable.MassFormat()),
                    row.Note
                };
            }

            /// <summary>
            /// The three tests below pick out specific heading rows: level 1 with BomGroupName(),
            /// level 0 starting with either root prefix (ordinal), and level 1 with
            /// LookupString16336().
            /// </summary>
            internal bool IsBomLevelOneNamed(BomRow row)
            {
                return row.Level == 1 && row.Name == StringTable.BomGroupName();
            }

            internal bool IsBomRootNamed(BomRow row)
            {
                return row.Level == 0 && (row.Name.StartsWith(StringTable.BomRootPrefix(), StringComparison.Ordinal)
                    || row.Name.StartsWith(StringTable.LookupString16335(), StringComparison.Ordinal));
            }

            internal bool IsBomLevelOneOther(BomRow row)
            {
                return row.Level == 1 && row.Name == StringTable.LookupString16336();
            }

            internal ObjectId RouteIdOf(FeedChecks.TpLine line)
            {
                return line.RouteId;
            }

            /// <summary>
            /// Names a group of TP lines sharing a RouteId by the smallest line Name under the
            /// default string comparer, so the same group gets the same key on every run. The name
            /// selector is cached after the first call.
            /// </summary>
            internal string GetGroupKey(IGrouping<ObjectId, FeedChecks.TpLine> group)
            {
                return group.Min(TpLineNameSelector ?? (TpLineNameSelector = Instance.TpLineName));
            }

            internal string TpLineName(FeedChecks.TpLine line)
            {
                return line.Name;
            }

            internal string TpLineNameText(FeedChecks.TpLine line)
            {
                return line.Name;
            }

            internal bool HasNonEmptyText(string text)
            {
                return text.Length > 0;
            }

            internal string IdentityText4(string text)
            {
                return text;
            }

            /// <summary>
            /// Entries map a key to (count, poles, object ids). These three accessors give the
            /// count, the key, and the key with the two collections.
            /// </summary>
            internal int BuildSummaryRow(KeyValuePair<string, (int, List<PoleRecord>, HashSet<ObjectId>)> x)
            {
                return x.Value.Item1;
            }

            internal string EntryKey(KeyValuePair<string, (int, List<PoleRecord>, HashSet<ObjectId>)> x)
            {
                return x.Key;
            }

            internal (string, List<PoleRecord>, HashSet<ObjectId>) DescribePointGroup(KeyValuePair<string, (int, List<PoleRecord>, HashSet<ObjectId>)> x)
            {
                return (x.Key, x.Value.Item2, x.Value.Item3);
            }

            /// <summary>
            /// Five cells in the order mark, title, drawing, numbers, count, with the count written
            /// in App.Ru. PoleListRowCells below builds the same row.
            /// </summary>
            internal string[] PoleListCells(PoleListRow row)
            {
                return new[] { row.Mark, row.Title, row.Drawing, row.Numbers, row.Count.ToString(App.Ru) };
            }

            /// <summary>
            /// Predicate that rejects every row whatever its content.
            /// </summary>
            internal bool IsNeverPoleRow(PoleListRow row)
            {
                return false;
            }

            internal string PrefixedLabel(string text)
            {
                return StringTable.LookupString16337() + text;
            }

            internal string HasSpans((string, string, DocTable) p)
            {
                return p.Item2;
            }

            internal bool HasSpans((string, List<string>) g)
            {
                return g.Item1.Length > 0 || g.Item2.Count > 0;
            }

            internal string HasSpans((string, string, string, string) k)
            {
                return k.Item2;
            }

            /// <summary>
            /// Triples of (document entry, string, string) are split by whether the last string is
            /// null. This returns true for null, and LabelText and FirstComponent below return true
            /// for non-null.
            /// </summary>
            internal bool HasSpans(((string, string, DocTable), string, string) x)
            {
                return x.Item3 == null;
            }

            /// <summary>
            /// Each text may expand into several labels through Commands.BuildLineLabels, for use
            /// with SelectMany.
            /// </summary>
            internal IEnumerable<string> ExpandText(string text)
            {
                return Commands.BuildLineLabels(text);
            }

            internal bool IsNotNullText(string text)
            {
                return text != null;
            }

            internal bool IsNotErased7(ObjectId id)
            {
                return !id.IsErased;
            }

            internal bool IsNonEmpty4(string text)
            {
                return text.Length > 0;
            }

            internal bool LabelText(((string, string, DocTable), string, string) x)
            {
                return x.Item3 != null;
            }

            internal string CalcLineName(((string, string, DocTable), string, string) x)
            {
                return x.Item3;
            }

            /// <summary>
            /// Tests whether the second string of the inner entry is already a key of
            /// Documents.KlCovered.
            /// </summary>
            internal bool CalcResultOf(((string, string, DocTable), string, string) x)
            {
                return Documents.KlCovered.ContainsKey(x.Item1.Item2);
            }

            internal bool FirstComponent(((string, string, DocTable), string, string) x)
            {
                return x.Item3 != null;
            }

            internal string[] PoleListRowCells(PoleListRow row)
            {
                return new[] { row.Mark, row.Title, row.Drawing, row.Numbers, row.Count.ToString(App.Ru) };
            }

            internal bool HasTotalHouses(CalcResult result)
            {
                return result.Total.Houses > 0;
            }

            internal bool IsStatusOk(CheckLine check)
            {
                return check.Status == CheckStatus.Ok;
            }

            internal bool IsStatusWarning(CheckLine check)
            {
                return check.Status == CheckStatus.Warning;
            }

            internal bool IsStatusError(CheckLine check)
            {
                return check.Status == CheckStatus.Error;
            }

            /// <summary>
            /// Changes the style passed in, setting centre alignment and a medium top border;
            /// ApplyTopBorder sets only the border.
            /// </summary>
            internal void ApplyHeaderStyle(XlsxStyle style)
            {
                style.HAlign = StringTable.CenterAlign();
                style.TopMedium = true;
            }

            internal void ApplyTopBorder(XlsxStyle style)
            {
                style.TopMedium = true;
            }

            internal string SheetNameOf(XlsxSheet sheet)
            {
                return sheet.Name;
            }

            /// <summary>
            /// Compares the entity's DXF class name with DimensionDxfName(), which lets ids be
            /// filtered without opening the objects.
            /// </summary>
            internal bool IsDxfClass(ObjectId id)
            {
                return id.ObjectClass.DxfName == StringTable.DimensionDxfName();
            }

            internal bool IsSameDxfClass(ObjectId id)
            {
                return id.ObjectClass.DxfName == StringTable.DimensionDxfName();
            }

            /// <summary>
            /// Sum of the column widths; a table with no columns gives 0.
            /// </summary>
            internal double TotalWidth(DocTable table)
            {
                return table.Widths.Sum();
            }

            /// <summary>
            /// A fixed 10 plus the header height, 8 for the group row when Groups is set, 8 for
            /// each row, and a closing 8. A header of 12, groups present and 5 rows give 10 + 12 +
            /// 8 + 40 + 8 = 78.
            /// </summary>
            internal double EstimatedHeight(DocTable table)
            {
                return 10d + table.HeaderHeight + (table.Groups != null ? 8 : 0) + table.Rows.Count * 8 + 8d;
            }

            internal string PoleNumberText2(PoleRecord pole)
            {
                return pole.Number;
            }

            internal bool HasLighting(PoleRecord pole)
            {
                return pole.Lighting;
            }

            internal bool IsTooLong2(SpanRecord span)
            {
                return span.TooLong;
            }

            internal double SpanLength(SpanRecord span)
            {
                return span.LengthM;
            }

            /// <summary>
            /// Only writable properties are listed, and the one named ExcludedPropertyName() is
            /// skipped as well.
            /// </summary>
            internal bool IsEditableProperty(DynamicBlockReferenceProperty property)
            {
                return !property.ReadOnly && property.PropertyName != StringTable.ExcludedPropertyName();
            }

            /// <summary>
            /// Double values are written with WholeFormat() in the current culture; other values
            /// are joined through their own string form, and a null value adds nothing after the
            /// separator.
            /// </summary>
            internal string FormatPropertyText(DynamicBlockReferenceProperty property)
            {
                object value = property.Value is double number ? number.ToString(StringTable.WholeFormat()) : property.Value;
                return property.PropertyName + StringTable.NameValueSeparator() + value;
            }

            internal bool IsSpecialPole2(PoleRecord pole)
            {
                return pole.Number == StringTable.SpecialPoleNumber();
            }

            /// <summary>
            /// The pattern comes from LookupString16338() on every call; the static Regex.IsMatch
            /// keeps recently used patterns in its cache.
            /// </summary>
            internal bool ContentMatches(MText text)
            {
                return Regex.IsMatch(text.Contents, StringTable.LookupString16338());
            }

            internal bool IsNearlyHorizontal(MText text)
            {
                // Rotation is in radians. The test holds while the cosine is not negative, within
                // 1e-9, so 0 and π/2 pass and π fails; it separates text turned past a quarter
                // turn from the rest.
                return Math.Cos(text.Rotation) > -1e-09;
            }

            internal string ContentsText(MText text)
            {
                return text.Contents;
            }

            /// <summary>
            /// Ordinal suffix match, independent of culture.
            /// </summary>
            internal bool EndsWithSuffix(string text)
            {
                return text.EndsWith(StringTable.MarkerSuffix(), StringComparison.Ordinal);
            }

            internal string TextContents(MText text)
            {
                return text.Contents;
            }

            internal string PlainContents(MText text)
            {
                return text.Contents;
            }

            internal bool IsLiveDimension(AlignedDimension dimension)
            {
                return !dimension.IsErased;
            }

            internal string OptionTitle(Ui.PlacementWindow.Option option)
            {
                return option.Title;
            }

            internal bool IsMarkedPole(PoleRecord pole)
            {
                return pole.Number == StringTable.MarkedPoleNumber();
            }

            internal bool IsOverlong(SpanRecord span)
            {
                return span.TooLong;
            }

            /// <summary>
            /// Reads as from-number, GetString163(), to-number, LengthSeparator(), length in
            /// ValueFormat().
            /// </summary>
            internal string SpanSummary(SpanRecord span)
            {
                return span.From.Number + StringTable.GetString163() + span.To.Number + StringTable.LengthSeparator()
                    + span.LengthM.ToString(StringTable.ValueFormat());
            }

            internal bool IsTerminalPole(PoleRecord pole)
            {
                return pole.Number == StringTable.TerminalPoleNumber();
            }

            internal bool IsBomLevelOne(BomRow row)
            {
                return row.Level == 1;
            }

            internal string BomRowName(BomRow row)
            {
                return row.Name;
            }

            internal double BomRowQty2(BomRow row)
            {
                return row.Qty;
            }

            internal bool IsBomRoot(BomRow row)
            {
                return row.Level == 0;
            }

            internal string BomRowNameText(BomRow row)
            {
                return row.Name;
            }

            internal bool IsBomChild(BomRow row)
            {
                return row.Level == 1;
            }

            internal bool IsEndPole(PoleRecord pole)
            {
                return pole.Number == StringTable.MarkedPoleNumber();
            }

            internal string HasSpans((string, int) o)
            {
                return o.Item1;
            }

            /// <summary>
            /// Joins pole number, GetString53(), mark, LookupString16339() and the pair's distance
            /// in LengthFormat(); FirstOfPair below builds the same text without the distance.
            /// </summary>
            internal string GetObjectId((PoleRecord, double) x)
            {
                return x.Item1.Number + StringTable.GetString53() + x.Item1.Mark + StringTable.LookupString16339()
                    + x.Item2.ToString(StringTable.LengthFormat());
            }

            internal string FirstOfPair((PoleRecord, double) x)
            {
                return x.Item1.Number + StringTable.GetString53() + x.Item1.Mark;
            }

            internal int CardCount(Ui.RefGroup group)
            {
                return group.Cards.Count;
            }

            /// <summary>
            /// Accepts every string; AlwaysAcceptText and AlwaysTrueKey behave the same way.
            /// </summary>
            internal bool AlwaysTrueText(string text)
            {
                return true;
            }

            internal string CountNonServiceChildren((PoleRecord, double) x)
            {
                return x.Item1.Number;
            }

            internal int SpanSection2(SpanRecord span)
            {
                return span.Section;
            }

            internal bool AlwaysAcceptText(string text)
            {
                return true;
            }

            internal string CountConsumerNodes((PoleRecord, double) x)
            {
                return x.Item1.Number + StringTable.SpaceSeparator() + x.Item1.Mark;
            }

            /// <summary>
            /// Reads as from-number, GetString163(), to-number, a space separator and the section
            /// number, with TooLongMark() appended for overlong spans.
            /// </summary>
            internal string SpanLabel(SpanRecord span)
            {
                return span.From.Number + StringTable.GetString163() + span.To.Number + StringTable.SpaceSeparator()
                    + span.Section.ToString() + (span.TooLong ? StringTable.TooLongMark() : StringTable.GetString30());
            }

            internal IEnumerable<string> RouteWarnings2(Topology.RouteState state)
            {
                return state.Plan.Warnings;
            }

            /// <summary>
            /// The string overload of StartsWith used here and in StartsWithMarker compares by the
            /// current culture, unlike the ordinal checks elsewhere in this class.
            /// </summary>
            internal bool IsNotPrefixed(string text)
            {
                return !text.StartsWith(StringTable.LookupString16322());
            }

            internal string DxfNameOf(ObjectId id)
            {
                return id.ObjectClass.DxfName;
            }

            /// <summary>
            /// Name and size of a group of ids, such as the DXF name, the separator and 3 for three
            /// entities of one class.
            /// </summary>
            internal string GetGroupKey(IGrouping<string, ObjectId> group)
            {
                return group.Key + StringTable.NameValueSeparator() + group.Count().ToString();
            }

            /// <summary>
            /// Tag, text and height of an attribute, with the height written in WholeFormat().
            /// </summary>
            internal string AttributeText(AttributeReference attribute)
            {
                return attribute.Tag + StringTable.LookupString16340() + attribute.TextString + StringTable.LookupString16341()
                    + attribute.Height.ToString(StringTable.WholeFormat());
            }

            internal bool AlwaysTrueKey(string key)
            {
                return true;
            }

            /// <summary>
            /// Does nothing with its argument; usable where an Action&lt;string&gt; is required.
            /// </summary>
            internal void NoOp(string text)
            {
            }

            /// <summary>
            /// string.Contains compares ordinally, so the marker must match exactly.
            /// </summary>
            internal bool ContainsMarker6(string text)
            {
                return text.Contains(StringTable.LookupString16342());
            }

            internal IEnumerable<string> RouteWarningItems(Topology.RouteState state)
            {
                return state.Plan.Warnings;
            }

            internal bool StartsWithMarker(string text)
            {
                return text.StartsWith(StringTable.LookupString16343());
            }

            internal double GetHandleId((PoleRecord, double) x)
            {
                return x.Item2;
            }

            internal bool IsFitting(MarkOption option)
            {
                return option.Fits;
            }

            internal string SupportMark(MarkOption option)
            {
                return option.Support.Mark;
            }

            internal PoleRecord GetSegmentsFromTuple((PoleRecord, double) x)
            {
                return x.Item1;
            }

            internal bool FitsOption(MarkOption option)
            {
                return option.Fits;
            }

            internal string SupportMarkText(MarkOption option)
            {
                return option.Support.Mark;
            }

            internal bool IsTagMatch(AttributeReference attribute)
            {
                return attribute.Tag == StringTable.LabelTag();
            }

            internal bool IsNamedProperty(DynamicBlockReferenceProperty property)
            {
                return property.PropertyName == StringTable.NamedPropertyName();
            }

            /// <summary>
            /// Both call ConsumerText.Missing with App.Tables; the first passes MissingContext()
            /// and the second passes null as the context.
            /// </summary>
            internal IEnumerable<string> MissingConsumerItems(Consumer consumer)
            {
                return ConsumerText.Missing(consumer, StringTable.MissingContext(), App.Tables);
            }

            internal IEnumerable<string> MissingConsumerAll(Consumer consumer)
            {
                return ConsumerText.Missing(consumer, null, App.Tables);
            }

            internal bool IsNamedRecord(TpRecord tp)
            {
                return tp.Name == StringTable.DefaultTpName();
            }

            internal IEnumerable<CalcNode> CalcNodes(CalcInput input)
            {
                return input.Nodes;
            }

            /// <summary>
            /// Nodes with a null ParentId fail this test, so it drops root nodes.
            /// </summary>
            internal bool HasParent(CalcNode node)
            {
                return node.ParentId != null;
            }

            /// <summary>
            /// Name, space and joint, then optional parts: LookupString16344() when an anchor is
            /// needed, Text775() with the step limit unless it equals int.MaxValue, and
            /// LookupString16345() for service nodes.
            /// </summary>
            internal string NodeDescription(CalcNode node)
            {
                return node.Name + StringTable.SpaceSeparator() + node.Joint.ToString()
                    + (node.JointNeedsAnchor ? StringTable.LookupString16344() : StringTable.GetString30())
                    + (node.JointMaxSteps == int.MaxValue ? StringTable.GetString30() : StringTable.Text775() + node.JointMaxSteps.ToString())
                    + (node.IsService ? StringTable.LookupString16345() : StringTable.GetString30());
            }

            internal bool HasMode(OptimizedVariant variant)
            {
                return variant.Mode.HasValue;
            }

            /// <summary>
            /// A variant qualifies only when it has a Mode and is marked Feasible; HasMode checks
            /// the Mode alone.
            /// </summary>
            internal bool IsFeasibleMode(OptimizedVariant variant)
            {
                return variant.Mode.HasValue && variant.Feasible;
            }

            internal int SpanSectionOf(SpanRecord span)
            {
                return span.Section;
            }

            internal int SectionOfSpan(SpanRecord span)
            {
                return span.Section;
            }

            /// <summary>
            /// Greater of the highest segment drop and the highest service drop, both from the
            /// source. Segments 2.1 and 3.4 with no services give 3.4. Services fall back to 0 when
            /// empty, so the result is never below 0, while an empty segment list makes Max throw
            /// InvalidOperationException.
            /// </summary>
            internal double MaxDeltaU(CalcResult result)
            {
                return Math.Max(
                    result.Segments.Max(SegmentDeltaUFunc ?? (SegmentDeltaUFunc = Instance.SegmentDeltaU)),
                    result.Services.Select(ServiceDeltaUFunc ?? (ServiceDeltaUFunc = Instance.ServiceDeltaU)).DefaultIfEmpty(0d).Max());
            }

            internal double SegmentDeltaU(SegmentResult segment)
            {
                return segment.DeltaUFromSourcePercent;
            }

            internal double ServiceDeltaU(ServiceResult service)
            {
                return service.DeltaUFromSourcePercent;
            }

            /// <summary>
            /// Decisions whose Id equals DefaultDecisionId() are excluded; IsGround also requires
            /// Ground.
            /// </summary>
            internal bool HasDecisionId(GroundDecision decision)
            {
                return decision.Id != StringTable.DefaultDecisionId();
            }

            /// <summary>
            /// Grounded decisions get Text1012() after the number, all others GetString163().
            /// </summary>
            internal string DecisionLabel(GroundDecision decision)
            {
                return decision.Number + (decision.Ground ? StringTable.Text1012() : StringTable.GetString163());
            }

            /// <summary>
            /// Returns the decision list of a (TP, decisions) pair, for SelectMany.
            /// </summary>
            internal IEnumerable<GroundDecision> HasSpans((TpRecord, List<GroundDecision>) g)
            {
                return g.Item2;
            }

            internal bool IsGround(GroundDecision decision)
            {
                return decision.Ground && decision.Id != StringTable.DefaultDecisionId();
            }

            internal double SubstationKw(SubstationLine line)
            {
                return line.Load.Kw;
            }

            /// <summary>
            /// Same test as IsNamedRecord: the TP name equals DefaultTpName().
            /// </summary>
            internal bool IsDefaultRecord(TpRecord tp)
            {
                return tp.Name == StringTable.DefaultTpName();
            }

            internal PoleRecord FormatPairCoords((PoleRecord, double) x)
            {
                return x.Item1;
            }
        }
    }
}
