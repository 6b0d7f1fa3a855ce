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
            /// Delegates are created on first use and then reused, so repeated Sum, Max and Min
            /// calls do not allocate a new delegate each time. If two threads race, each stores an
            /// equivalent delegate bound to Instance, so the result is the same.
            /// </summary>
            public static Func<HouseGroupInfo, int> SumDesignCountFunc;
            public static Func<HouseGroupInfo, int> SumAtPolesFunc;
            public static Func<FeedChecks.TpLine, string> TpLineNameSelector;
            public static Func<SegmentResult, double> SegmentDeltaUFunc;
            public static Func<ServiceResult, double> ServiceDeltaUFunc;

            internal double GetTupleValue2((PoleRecord, double) x)
            {
                return x.Item2;
            }

            internal PoleRecord GetLineName((PoleRecord, double) x)
            {
                return x.Item1;
            }

            internal string NumberedLabel2(int my)
            {
                return StringTable.LabelPrefix() + my.ToString();
            }

            internal CalcResult HasSpans((CalcInput, CalcResult) y)
            {
                return y.Item2;
            }

            internal string LabelText((CalcInput, CalcResult) x)
            {
                return x.Item1.LineName;
            }

            internal bool HasText(string my)
            {
                return my.Length > 0;
            }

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

            internal bool HasLoadProblems(SubstationLine my)
            {
                return my.Load.Problems.Count > 0;
            }

            internal string SubstationLabel(SubstationLine my)
            {
                // With no Target, the label is the part of Name before the first space, for
                // example "T5" from "T5 north". Empty entries are kept, so a Name that starts with
                // a space, or an empty Name, gives an empty label.
                if (my.Target.Length <= 0)
                    return my.Name.Split(' ', StringSplitOptions.None)[0];
                return my.Target;
            }

            internal bool HasHouses(SubstationLine my)
            {
                return my.Load.Houses > 0;
            }

            internal bool HasExplicitK(LoadPartInfo my)
            {
                // Counts as explicit only when K is set and its source is not LookupString16330().
                // HasExplicitKValue repeats this test, so keep the two in step.
                return my.K.HasValue && my.KSource != StringTable.LookupString16330();
            }

            internal bool IsPrefixed(string my)
            {
                return my.StartsWith(StringTable.LookupString16331(), StringComparison.Ordinal);
            }

            internal bool IsHouseholdPart(LoadPartInfo my)
            {
                return my.IsHouses;
            }

            /// <summary>
            /// Collapses a name's house groups into one (name, total design count, total at poles)
            /// row. An empty list gives (name, 0, 0). Example: groups with design counts 3 and 5
            /// and at-pole counts 2 and 4 give (name, 8, 6).
            /// </summary>
            internal (string, int, int) HasSpans((string, List<HouseGroupInfo>) x)
            {
                return (x.Item1,
                    x.Item2.Sum(SumDesignCountFunc ?? (SumDesignCountFunc = Instance.DesignCountOf)),
                    x.Item2.Sum(SumAtPolesFunc ?? (SumAtPolesFunc = Instance.AtPolesOf)));
            }

            internal int DesignCountOf(HouseGroupInfo my)
            {
                return my.DesignCount;
            }

            internal int AtPolesOf(HouseGroupInfo my)
            {
                return my.AtPoles ? 1 : 0;
            }

            /// <summary>
            /// Keeps only rows whose summed design count is positive, so names with no designed
            /// houses drop out.
            /// </summary>
            internal bool HasSpans((string, int, int) x)
            {
                return x.Item2 > 0;
            }

            internal int LabelText((string, int, int) x)
            {
                return x.Item2;
            }

            internal bool IsNotHouseholdPart(LoadPartInfo my)
            {
                return !my.IsHouses;
            }

            internal bool HasExplicitKValue(LoadPartInfo my)
            {
                // Same rule as HasExplicitK; a change to one must be made to the other.
                return my.K.HasValue && my.KSource != StringTable.LookupString16330();
            }

            internal bool IsPrefixedText(string my)
            {
                return my.StartsWith(StringTable.LookupString16331(), StringComparison.Ordinal);
            }

            /// <summary>
            /// The input must hold at least one character, because my[0] throws
            /// IndexOutOfRangeException on an empty string. GetString203() is appended only when
            /// the text does not already end with it, so the suffix appears once.
            /// </summary>
            internal string CapitalizeLabel(string my)
            {
                return StringTable.CapitalPrefix() + char.ToUpper(my[0]) + my.Substring(1)
                    + (my.EndsWith(StringTable.GetString203()) ? StringTable.GetString30() : StringTable.GetString203());
            }

            internal string FormatLength(SegmentResult my)
            {
                return App.Num(my.LengthM, StringTable.LengthFormat());
            }

            internal string FormatDistance(SegmentResult my)
            {
                return App.Num(my.DistanceM, StringTable.GetString342());
            }

            /// <summary>
            /// Only text that starts with WirePrefix() is shortened. The cut is always the first
            /// six characters, whatever the length of that prefix.
            /// </summary>
            internal string WireTextTrimmed(SegmentResult my)
            {
                if (!my.WireText.StartsWith(StringTable.WirePrefix(), StringComparison.Ordinal))
                    return my.WireText;
                return my.WireText.Substring(6);
            }

            internal string HouseCountText(SegmentResult my)
            {
                // Zero or negative house counts are shown as EmptyMark(), not as "0".
                if (my.Load.Houses <= 0)
                    return StringTable.EmptyMark();
                return my.Load.Houses.ToString(App.Ru);
            }

            /// <summary>
            /// The Houses check comes before the division, so a segment with no houses shows
            /// EmptyMark() instead of dividing by zero. Example: 30 kW over 12 houses gives 2.5 per
            /// house.
            /// </summary>
            internal string HouseholdKwPerHouse(SegmentResult my)
            {
                if (my.Load.Houses <= 0)
                    return StringTable.EmptyMark();
                return App.Num(my.Load.HouseholdKw / my.Load.Houses, StringTable.ValueFormat());
            }

            internal string HouseholdKwText(SegmentResult my)
            {
                return Commands.FormatPositive(my.Load.HouseholdKw);
            }

            internal string HeatingKwText(SegmentResult my)
            {
                return Commands.FormatPositive(my.Load.HeatingKw);
            }

            internal string PublicKwText(SegmentResult my)
            {
                return Commands.FormatPositive(my.Load.PublicKw);
            }

            internal string ProductionKwText(SegmentResult my)
            {
                // Production and other loads share one column, so their sum is formatted once.
                return Commands.FormatPositive(my.Load.ProductionKw + my.Load.OtherKw);
            }

            internal string LightWireKwText(SegmentResult my)
            {
                return Commands.FormatPositive(my.LightWireKw);
            }

            internal string LightingKwText(SegmentResult my)
            {
                return Commands.FormatPositive(my.Load.LightingKw);
            }

            internal string KwText(SegmentResult my)
            {
                return App.Num(my.Load.Kw, StringTable.ValueFormat());
            }

            internal string LoadDayText(SegmentResult my)
            {
                // Loads at or below 1e-09 kW count as no load, so floating-point residue does not
                // get a day or evening label. DayMax selects LookupString16333(); otherwise
                // LookupString16332() is used.
                if (my.Load.Kw <= 1e-09)
                    return StringTable.EmptyMark();
                // LookupString16333() marks a day maximum.
                return my.Load.DayMax ? StringTable.LookupString16333() : StringTable.LookupString16332();
            }

            internal string KvarText(SegmentResult my)
            {
                return App.Num(my.Load.Kvar, StringTable.ValueFormat());
            }

            internal string CosPhiText(SegmentResult my)
            {
                return App.Num(my.Load.CosPhi, StringTable.ValueFormat());
            }

            internal string KvaText(SegmentResult my)
            {
                return App.Num(my.Load.Kva, StringTable.ValueFormat());
            }

            internal string CurrentAText(SegmentResult my)
            {
                return App.Num(my.CurrentA, StringTable.LengthFormat());
            }

            internal string AllowableAText(SegmentResult my)
            {
                // A missing allowable current is shown as EmptyMark(), not as 0.
                if (my.AllowableA.HasValue)
                    return App.Num(my.AllowableA.Value, StringTable.WholeFormat());
                return StringTable.EmptyMark();
            }

            internal string ROhmText(SegmentResult my)
            {
                return App.Num(my.ROhm, StringTable.OhmFormat());
            }

            internal string XOhmText(SegmentResult my)
            {
                return App.Num(my.XOhm, StringTable.OhmFormat());
            }

            internal string DeltaUVText(SegmentResult my)
            {
                // Single-phase segments get an extra mark after the voltage drop. Other phase
                // counts get GetString30().
                return App.Num(my.DeltaUV, StringTable.LengthFormat()) + (my.Phases == 1 ? StringTable.LookupString16334() : StringTable.GetString30());
            }

            internal string DeltaUPercentText(SegmentResult my)
            {
                return App.Num(my.DeltaUPercent, StringTable.ValueFormat());
            }

            internal string DeltaUSourceText(SegmentResult my)
            {
                // The approximate mark is added only when Method equals ApproxMethod() exactly,
                // because string == compares ordinally.
                return App.Num(my.DeltaUFromSourcePercent, StringTable.ValueFormat())
                    + (my.Method == StringTable.ApproxMethod() ? StringTable.ApproxMark() : StringTable.GetString30());
            }

            internal string Ik1AText(SegmentResult my)
            {
                // Short-circuit currents that were not computed are shown as EmptyMark().
                if (my.Ik1A.HasValue)
                    return App.Num(my.Ik1A.Value, StringTable.GetString342());
                return StringTable.EmptyMark();
            }

            internal string Ik1HotAText(SegmentResult my)
            {
                if (my.Ik1HotA.HasValue)
                    return App.Num(my.Ik1HotA.Value, StringTable.GetString342());
                return StringTable.EmptyMark();
            }

            internal string HasSpans((string, string, double, Func<SegmentResult, string>) c)
            {
                return c.Item2;
            }

            internal double LabelText((string, string, double, Func<SegmentResult, string>) c)
            {
                return c.Item3;
            }

            internal string FromIdOf(SegmentResult my)
            {
                return my.FromId;
            }

            internal string GetGroupKey(IGrouping<string, SegmentResult> my)
            {
                return my.Key;
            }

            internal List<SegmentResult> CountOfGroup(IGrouping<string, SegmentResult> my)
            {
                return my.ToList();
            }

            internal bool IsPlaceOne(SegmentResult my)
            {
                return my.Place == 1;
            }

            internal bool HasSpans((CalcResult, List<SegmentResult>) x)
            {
                return x.Item2.Count > 0;
            }

            internal bool IsSinglePhase(SegmentResult my)
            {
                return my.Phases == 1;
            }

            internal bool IsPlaceTwo(SegmentResult my)
            {
                return my.Place == 2;
            }

            internal string ToIdOf(SegmentResult my)
            {
                return my.ToId;
            }

            internal string GroupKeyText(IGrouping<string, SegmentResult> my)
            {
                return my.Key;
            }

            internal SegmentResult FirstInGroup(IGrouping<string, SegmentResult> my)
            {
                return my.First();
            }

            internal string WireTextKey(SegmentResult my)
            {
                return Commands.StripSixCharPrefix(my.WireText);
            }

            internal double LengthOf(SegmentResult my)
            {
                return my.LengthM;
            }

            /// <summary>
            /// Pairs each element with its position, so the source order can be restored after
            /// sorting or grouping.
            /// </summary>
            internal ((int, string[]), int) PairWithIndex((int, string[]) x, int my)
            {
                return (x, my);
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

            internal bool IsSeparateProject(ServiceResult my)
            {
                return my.SeparateProject;
            }

            internal string PrefixedText(string my)
            {
                return StringTable.CapitalPrefix() + my;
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
            /// The numeric index travels with the text key, so entries can be sorted by number
            /// instead of by text. For example, 10 then sorts after 9.
            /// </summary>
            internal (string, int) NumberedKey(int my)
            {
                return (StringTable.KeyPrefix() + my.ToString(), my);
            }

            internal string NumberedPrefixText(int my)
            {
                return StringTable.NumberPrefix() + my.ToString();
            }

            internal (string, int) NumberedEntry(int my)
            {
                return (StringTable.KeyPrefix() + my.ToString(), my);
            }

            internal bool HasBomLevel(BomRow my)
            {
                return my.Level != 0;
            }

            internal string[] BomRowCells(BomRow my)
            {
                // Only level-0 rows show a quantity; grouped rows at other levels leave that cell
                // as GetString30(). A missing mass also gives GetString30(). The cell order must
                // match the table's column order.
                return new[]
                {
                    my.Number,
                    my.Name,
                    my.Designation,
                    my.Unit,
                    my.Level != 0 ? StringTable.GetString30() : Commands.GetBomQty(my),
                    !my.MassKg.HasValue ? StringTable.GetString30() : App.Num(my.MassKg.Value, StringTable.MassFormat()),
                    my.Note
                };
            }

            internal bool IsBomLevelOneNamed(BomRow my)
            {
                return my.Level == 1 && my.Name == StringTable.BomGroupName();
            }

            internal bool IsBomRootNamed(BomRow my)
            {
                // A root row matches either of two name prefixes, both compared ordinally.
                return my.Level == 0 && (my.Name.StartsWith(StringTable.BomRootPrefix(), StringComparison.Ordinal)
                    || my.Name.StartsWith(StringTable.LookupString16335(), StringComparison.Ordinal));
            }

            internal bool IsBomLevelOneOther(BomRow my)
            {
                return my.Level == 1 && my.Name == StringTable.LookupString16336();
            }

            internal ObjectId RouteIdOf(FeedChecks.TpLine my)
            {
                return my.RouteId;
            }

            internal string GetGroupKey(IGrouping<ObjectId, FeedChecks.TpLine> my)
            {
                // The group is keyed by the smallest line name for its route, so the key does not
                // depend on the order in which lines were found. Groups from GroupBy are never
                // empty, so Min always has a value.
                return my.Min(TpLineNameSelector ?? (TpLineNameSelector = Instance.TpLineName));
            }

            internal string TpLineName(FeedChecks.TpLine my)
            {
                return my.Name;
            }

            internal string TpLineNameText(FeedChecks.TpLine my)
            {
                return my.Name;
            }

            internal bool HasNonEmptyText(string my)
            {
                return my.Length > 0;
            }

            internal string IdentityText4(string my)
            {
                return my;
            }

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

            internal string[] PoleListCells(PoleListRow my)
            {
                return new[] { my.Mark, my.Title, my.Drawing, my.Numbers, my.Count.ToString(App.Ru) };
            }

            internal bool IsNeverPoleRow(PoleListRow my)
            {
                return false;
            }

            internal string PrefixedLabel(string my)
            {
                return StringTable.LookupString16337() + my;
            }

            internal string HasSpans((string, string, DocTable) p)
            {
                return p.Item2;
            }

            internal bool HasSpans((string, List<string>) g)
            {
                // A group is kept if it has a title or at least one item; only groups with neither
                // are dropped.
                return g.Item1.Length > 0 || g.Item2.Count > 0;
            }

            internal string HasSpans((string, string, string, string) k)
            {
                return k.Item2;
            }

            internal bool HasSpans(((string, string, DocTable), string, string) x)
            {
                // A null third element marks an entry with no value; LabelText and FirstComponent
                // test the opposite case.
                return x.Item3 == null;
            }

            internal IEnumerable<string> ExpandText(string my)
            {
                return Commands.BuildLineLabels(my);
            }

            internal bool IsNotNullText(string my)
            {
                return my != null;
            }

            internal bool IsNotErased7(ObjectId my)
            {
                return !my.IsErased;
            }

            internal bool IsNonEmpty4(string my)
            {
                return my.Length > 0;
            }

            internal bool LabelText(((string, string, DocTable), string, string) x)
            {
                return x.Item3 != null;
            }

            internal string CalcLineName(((string, string, DocTable), string, string) x)
            {
                return x.Item3;
            }

            internal bool CalcResultOf(((string, string, DocTable), string, string) x)
            {
                // Looks up the document's second field in Documents.KlCovered; only the presence
                // of the key matters.
                return Documents.KlCovered.ContainsKey(x.Item1.Item2);
            }

            internal bool FirstComponent(((string, string, DocTable), string, string) x)
            {
                return x.Item3 != null;
            }

            internal string[] PoleListRowCells(PoleListRow my)
            {
                return new[] { my.Mark, my.Title, my.Drawing, my.Numbers, my.Count.ToString(App.Ru) };
            }

            internal bool HasTotalHouses(CalcResult my)
            {
                return my.Total.Houses > 0;
            }

            internal bool IsStatusOk(CheckLine my)
            {
                return my.Status == CheckStatus.Ok;
            }

            internal bool IsStatusWarning(CheckLine my)
            {
                return my.Status == CheckStatus.Warning;
            }

            internal bool IsStatusError(CheckLine my)
            {
                return my.Status == CheckStatus.Error;
            }

            internal void ApplyHeaderStyle(XlsxStyle my)
            {
                // Header cells are centred and get a medium top border. ApplyTopBorder sets the
                // border only.
                my.HAlign = StringTable.CenterAlign();
                my.TopMedium = true;
            }

            internal void ApplyTopBorder(XlsxStyle my)
            {
                my.TopMedium = true;
            }

            internal string SheetNameOf(XlsxSheet my)
            {
                return my.Name;
            }

            internal bool IsDxfClass(ObjectId my)
            {
                // Compares the DXF class name with DimensionDxfName(), so no object has to be
                // opened.
                return my.ObjectClass.DxfName == StringTable.DimensionDxfName();
            }

            internal bool IsSameDxfClass(ObjectId my)
            {
                return my.ObjectClass.DxfName == StringTable.DimensionDxfName();
            }

            internal double TotalWidth(DocTable my)
            {
                return my.Widths.Sum();
            }

            internal double EstimatedHeight(DocTable my)
            {
                // Rough table height: 10 + header + 8 for a group row if any + 8 per row + 8.
                // Example: header 15, groups present and 4 rows give 10 + 15 + 8 + 32 + 8 = 73.
                return 10d + my.HeaderHeight + (my.Groups != null ? 8 : 0) + my.Rows.Count * 8 + 8d;
            }

            internal string PoleNumberText2(PoleRecord my)
            {
                return my.Number;
            }

            internal bool HasLighting(PoleRecord my)
            {
                return my.Lighting;
            }

            internal bool IsTooLong2(SpanRecord my)
            {
                return my.TooLong;
            }

            internal double SpanLength(SpanRecord my)
            {
                return my.LengthM;
            }

            internal bool IsEditableProperty(DynamicBlockReferenceProperty my)
            {
                // A property is editable only when it is writable and is not the one named by
                // ExcludedPropertyName().
                return !my.ReadOnly && my.PropertyName != StringTable.ExcludedPropertyName();
            }

            internal string FormatPropertyText(DynamicBlockReferenceProperty my)
            {
                // Double values are formatted with WholeFormat(). Any other value is concatenated
                // as an object, so a null value adds nothing after the separator.
                object value = my.Value is double number ? number.ToString(StringTable.WholeFormat()) : my.Value;
                return my.PropertyName + StringTable.NameValueSeparator() + value;
            }

            internal bool IsSpecialPole2(PoleRecord my)
            {
                return my.Number == StringTable.SpecialPoleNumber();
            }

            internal bool ContentMatches(MText my)
            {
                return Regex.IsMatch(my.Contents, StringTable.LookupString16338());
            }

            internal bool IsNearlyHorizontal(MText my)
            {
                // Accepts any rotation whose cosine is not negative, which is the range from -90°
                // to 90° (modulo 360°), and so rejects upside-down text. The -1e-09 tolerance lets
                // exactly ±π/2 pass even though Math.Cos returns a tiny value there. Examples: 0
                // gives 1 and passes, π/2 gives about 6e-17 and passes, π gives -1 and fails.
                return Math.Cos(my.Rotation) > -1e-09;
            }

            internal string ContentsText(MText my)
            {
                return my.Contents;
            }

            internal bool EndsWithSuffix(string my)
            {
                return my.EndsWith(StringTable.MarkerSuffix(), StringComparison.Ordinal);
            }

            internal string TextContents(MText my)
            {
                return my.Contents;
            }

            internal string PlainContents(MText my)
            {
                return my.Contents;
            }

            internal bool IsLiveDimension(AlignedDimension my)
            {
                return !my.IsErased;
            }

            internal string OptionTitle(Ui.PlacementWindow.Option my)
            {
                return my.Title;
            }

            internal bool IsMarkedPole(PoleRecord my)
            {
                return my.Number == StringTable.MarkedPoleNumber();
            }

            internal bool IsOverlong(SpanRecord my)
            {
                return my.TooLong;
            }

            internal string SpanSummary(SpanRecord my)
            {
                // ToString with a format but no provider uses the current culture, unlike App.Num
                // calls that pass App.Ru.
                return my.From.Number + StringTable.GetString163() + my.To.Number + StringTable.LengthSeparator()
                    + my.LengthM.ToString(StringTable.ValueFormat());
            }

            internal bool IsTerminalPole(PoleRecord my)
            {
                return my.Number == StringTable.TerminalPoleNumber();
            }

            internal bool IsBomLevelOne(BomRow my)
            {
                return my.Level == 1;
            }

            internal string BomRowName(BomRow my)
            {
                return my.Name;
            }

            internal double BomRowQty2(BomRow my)
            {
                return my.Qty;
            }

            internal bool IsBomRoot(BomRow my)
            {
                return my.Level == 0;
            }

            internal string BomRowNameText(BomRow my)
            {
                return my.Name;
            }

            internal bool IsBomChild(BomRow my)
            {
                return my.Level == 1;
            }

            internal bool IsEndPole(PoleRecord my)
            {
                return my.Number == StringTable.MarkedPoleNumber();
            }

            internal string HasSpans((string, int) o)
            {
                return o.Item1;
            }

            internal string GetObjectId((PoleRecord, double) x)
            {
                // The distance is formatted with the current culture, because no provider is
                // given.
                return x.Item1.Number + StringTable.GetString53() + x.Item1.Mark + StringTable.LookupString16339()
                    + x.Item2.ToString(StringTable.LengthFormat());
            }

            internal string FirstOfPair((PoleRecord, double) x)
            {
                return x.Item1.Number + StringTable.GetString53() + x.Item1.Mark;
            }

            internal int CardCount(Ui.RefGroup my)
            {
                return my.Cards.Count;
            }

            internal bool AlwaysTrueText(string my)
            {
                return true;
            }

            internal string CountNonServiceChildren((PoleRecord, double) x)
            {
                return x.Item1.Number;
            }

            internal int SpanSection2(SpanRecord my)
            {
                return my.Section;
            }

            internal bool AlwaysAcceptText(string my)
            {
                return true;
            }

            internal string CountConsumerNodes((PoleRecord, double) x)
            {
                return x.Item1.Number + StringTable.SpaceSeparator() + x.Item1.Mark;
            }

            internal string SpanLabel(SpanRecord my)
            {
                return my.From.Number + StringTable.GetString163() + my.To.Number + StringTable.SpaceSeparator()
                    + my.Section.ToString() + (my.TooLong ? StringTable.TooLongMark() : StringTable.GetString30());
            }

            internal IEnumerable<string> RouteWarnings2(Topology.RouteState my)
            {
                return my.Plan.Warnings;
            }

            internal bool IsNotPrefixed(string my)
            {
                return !my.StartsWith(StringTable.LookupString16322());
            }

            internal string DxfNameOf(ObjectId my)
            {
                return my.ObjectClass.DxfName;
            }

            internal string GetGroupKey(IGrouping<string, ObjectId> my)
            {
                // Key and count joined by the separator. Example: a key with three ids gives the
                // key, the separator, then "3".
                return my.Key + StringTable.NameValueSeparator() + my.Count().ToString();
            }

            internal string AttributeText(AttributeReference my)
            {
                return my.Tag + StringTable.LookupString16340() + my.TextString + StringTable.LookupString16341()
                    + my.Height.ToString(StringTable.WholeFormat());
            }

            internal bool AlwaysTrueKey(string my)
            {
                return true;
            }

            internal void NoOp(string my)
            {
            }

            internal bool ContainsMarker6(string my)
            {
                return my.Contains(StringTable.LookupString16342());
            }

            internal IEnumerable<string> RouteWarningItems(Topology.RouteState my)
            {
                return my.Plan.Warnings;
            }

            internal bool StartsWithMarker(string my)
            {
                return my.StartsWith(StringTable.LookupString16343());
            }

            internal double GetHandleId((PoleRecord, double) x)
            {
                return x.Item2;
            }

            internal bool IsFitting(MarkOption my)
            {
                return my.Fits;
            }

            internal string SupportMark(MarkOption my)
            {
                return my.Support.Mark;
            }

            internal PoleRecord GetSegmentsFromTuple((PoleRecord, double) x)
            {
                return x.Item1;
            }

            internal bool FitsOption(MarkOption my)
            {
                return my.Fits;
            }

            internal string SupportMarkText(MarkOption my)
            {
                return my.Support.Mark;
            }

            internal bool IsTagMatch(AttributeReference my)
            {
                return my.Tag == StringTable.LabelTag();
            }

            internal bool IsNamedProperty(DynamicBlockReferenceProperty my)
            {
                return my.PropertyName == StringTable.NamedPropertyName();
            }

            internal IEnumerable<string> MissingConsumerItems(Consumer my)
            {
                return ConsumerText.Missing(my, StringTable.MissingContext(), App.Tables);
            }

            internal IEnumerable<string> MissingConsumerAll(Consumer my)
            {
                return ConsumerText.Missing(my, null, App.Tables);
            }

            internal bool IsNamedRecord(TpRecord my)
            {
                return my.Name == StringTable.DefaultTpName();
            }

            internal IEnumerable<CalcNode> CalcNodes(CalcInput my)
            {
                return my.Nodes;
            }

            internal bool HasParent(CalcNode my)
            {
                return my.ParentId != null;
            }

            internal string NodeDescription(CalcNode my)
            {
                // An int.MaxValue step limit means no limit, so nothing is appended. Any other
                // value is written after Text775().
                return my.Name + StringTable.SpaceSeparator() + my.Joint.ToString()
                    + (my.JointNeedsAnchor ? StringTable.LookupString16344() : StringTable.GetString30())
                    + (my.JointMaxSteps == int.MaxValue ? StringTable.GetString30() : StringTable.Text775() + my.JointMaxSteps.ToString())
                    + (my.IsService ? StringTable.LookupString16345() : StringTable.GetString30());
            }

            internal bool HasMode(OptimizedVariant my)
            {
                return my.Mode.HasValue;
            }

            internal bool IsFeasibleMode(OptimizedVariant my)
            {
                return my.Mode.HasValue && my.Feasible;
            }

            internal int SpanSectionOf(SpanRecord my)
            {
                return my.Section;
            }

            internal int SectionOfSpan(SpanRecord my)
            {
                return my.Section;
            }

            internal double MaxDeltaU(CalcResult my)
            {
                // The first argument needs at least one segment, because Max on an empty sequence
                // throws InvalidOperationException. Services may be empty; they then count as 0
                // through DefaultIfEmpty. Example: segment maximum 3.2 and service maximum 4.1
                // give 4.1.
                return Math.Max(
                    my.Segments.Max(SegmentDeltaUFunc ?? (SegmentDeltaUFunc = Instance.SegmentDeltaU)),
                    my.Services.Select(ServiceDeltaUFunc ?? (ServiceDeltaUFunc = Instance.ServiceDeltaU)).DefaultIfEmpty(0d).Max());
            }

            internal double SegmentDeltaU(SegmentResult my)
            {
                return my.DeltaUFromSourcePercent;
            }

            internal double ServiceDeltaU(ServiceResult my)
            {
                return my.DeltaUFromSourcePercent;
            }

            /// <summary>
            /// The default decision id counts as having no decision.
            /// </summary>
            internal bool HasDecisionId(GroundDecision my)
            {
                return my.Id != StringTable.DefaultDecisionId();
            }

            internal string DecisionLabel(GroundDecision my)
            {
                // The Ground flag selects between two suffixes after the number.
                return my.Number + (my.Ground ? StringTable.Text1012() : StringTable.GetString163());
            }

            internal IEnumerable<GroundDecision> HasSpans((TpRecord, List<GroundDecision>) g)
            {
                return g.Item2;
            }

            internal bool IsGround(GroundDecision my)
            {
                // The default decision id is never reported as grounded, even when Ground is set.
                return my.Ground && my.Id != StringTable.DefaultDecisionId();
            }

            internal double SubstationKw(SubstationLine my)
            {
                return my.Load.Kw;
            }

            internal bool IsDefaultRecord(TpRecord my)
            {
                return my.Name == StringTable.DefaultTpName();
            }

            internal PoleRecord FormatPairCoords((PoleRecord, double) x)
            {
                return x.Item1;
            }
        }
    }
}
