/*
 * Holds the small selector, predicate and formatter bodies that Commands hands to LINQ queries and
 * callbacks. They work over AutoCAD entities and extents, cable line records, trench sections and
 * segments, breakers, poles, lamps and key/value settings. Most return one field of their
 * argument. The rest filter on a flag or threshold, or build display text from StringTable pieces
 * and numeric formats. Bounds tuples from TryGetBounds or TryMeasureBounds are read by the tuple
 * selectors further down. The only shared state is the static SectionSelector2, which
 * GetSectionSizes fills on first use and reuses afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Starts out null and is assigned by the first call to GetSectionSizes, so later calls
        /// reuse the same delegate instead of creating a new one.
        /// </summary>
        public static Func<Core.Kl.CableSize, int> SectionSelector2;

        /// <summary>
        /// Splits on the first '=' only, because the count limit is 2. "a=b=c" gives ["a", "b=c"].
        /// Text with no '=' gives a one-element array.
        /// </summary>
        internal string[] SplitKeyValue2(string text)
        {
            return text.Split(new char[1] { '=' }, 2);
        }

        internal string GetGroupKey(IGrouping<string, Entity> group)
        {
            return group.Key;
        }

        internal int CountOfGroup(IGrouping<string, Entity> group)
        {
            return Enumerable.Count<Entity>(group);
        }

        /// <summary>
        /// Packs the outputs of TryGetVerticalLine as (found, minX, minY, maxY). Both branches pass
        /// the same out values and differ only in Item1, so callers must check the flag before
        /// trusting the coordinates.
        /// </summary>
        internal ValueTuple<bool, double, double, double> TryGetBounds(Entity entity)
        {
            double minX, minY, maxY;
            if (!Commands.TryGetVerticalLine(entity, out minX, out minY, out maxY))
            {
                return new ValueTuple<bool, double, double, double>(false, minX, minY, maxY);
            }
            return new ValueTuple<bool, double, double, double>(true, minX, minY, maxY);
        }

        /// <summary>
        /// Reads the success flag of a bounds tuple, for filtering out entities that are not
        /// vertical lines.
        /// </summary>
        internal bool HasSpans(ValueTuple<bool, double, double, double> bounds)
        {
            return bounds.Item1;
        }

        /// <summary>
        /// Returns Item4, the maxY that TryGetBounds stored.
        /// </summary>
        internal double LabelText(ValueTuple<bool, double, double, double> bounds)
        {
            return bounds.Item4;
        }

        /// <summary>
        /// Takes the top of the entity's geometric extents, so it depends on the entity having
        /// valid extents.
        /// </summary>
        internal double GetEntityTopY(Entity entity)
        {
            return entity.GeometricExtents.MaxPoint.Y;
        }

        /// <summary>
        /// Returns Item3, the minY of a bounds tuple.
        /// </summary>
        internal double CalcLineName(ValueTuple<bool, double, double, double> bounds)
        {
            return bounds.Item3;
        }

        /// <summary>
        /// Returns Item4, the maxY of a bounds tuple, the same value LabelText returns.
        /// </summary>
        internal double CalcResultOf(ValueTuple<bool, double, double, double> bounds)
        {
            return bounds.Item4;
        }

        internal double GetHatchTopY(Hatch hatch)
        {
            return hatch.GeometricExtents.MaxPoint.Y;
        }

        internal Extents3d GetExtents(Entity entity)
        {
            return entity.GeometricExtents;
        }

        internal double GetMinX(Extents3d extents)
        {
            return extents.MinPoint.X;
        }

        internal double GetMaxY(Extents3d extents)
        {
            return extents.MaxPoint.Y;
        }

        /// <summary>
        /// Treats both single-line and multiline text as text; every other entity type passes.
        /// </summary>
        internal bool IsNotText(Entity entity)
        {
            return !(entity is MText) && !(entity is DBText);
        }

        /// <summary>
        /// Same packing as TryGetBounds: the tuple is (found, minX, minY, maxY), and its
        /// coordinates are whatever TryGetVerticalLine wrote.
        /// </summary>
        internal ValueTuple<bool, double, double, double> TryMeasureBounds(Entity entity)
        {
            double minX, minY, maxY;
            if (!Commands.TryGetVerticalLine(entity, out minX, out minY, out maxY))
            {
                return new ValueTuple<bool, double, double, double>(false, minX, minY, maxY);
            }
            return new ValueTuple<bool, double, double, double>(true, minX, minY, maxY);
        }

        internal bool FirstComponent(ValueTuple<bool, double, double, double> bounds)
        {
            return bounds.Item1;
        }

        /// <summary>
        /// Vertical length of a bounds tuple as maxY minus minY. For minY 10 and maxY 35 it returns
        /// 25.
        /// </summary>
        internal double GetCalcLineName(ValueTuple<bool, double, double, double> bounds)
        {
            return bounds.Item4 - bounds.Item3;
        }

        internal Extents3d GetBoundingBox(Entity entity)
        {
            return entity.GeometricExtents;
        }

        internal double GetMinY2(Extents3d extents)
        {
            return extents.MinPoint.Y;
        }

        internal double GetTopY(Extents3d extents)
        {
            return extents.MaxPoint.Y;
        }

        /// <summary>
        /// Matches layouts whose spec symbol equals one fixed table string. The entity list and the
        /// two numbers in the tuple are ignored.
        /// </summary>
        internal bool HasSpans(ValueTuple<LayoutSpec, List<Entity>, double, double> layout)
        {
            return layout.Item1.Symbol == StringTable.Bqk();
        }

        /// <summary>
        /// A line counts as spanning in X only when its end X values differ by more than 0.5
        /// drawing units. Start X 1.0 and end X 1.3 differ by 0.3, so the result is false.
        /// </summary>
        internal bool HasXSpan(Line line)
        {
            return Math.Abs(line.StartPoint.X - line.EndPoint.X) > 0.5;
        }

        /// <summary>
        /// The absolute value makes the result independent of which end the line was drawn from.
        /// </summary>
        internal double GetYDelta(Line line)
        {
            return Math.Abs(line.EndPoint.Y - line.StartPoint.Y);
        }

        internal string GetTypeName(Entity entity)
        {
            return entity.GetType().Name;
        }

        /// <summary>
        /// Builds the group key, a table separator and the member count. A group "Line" with 3
        /// members gives "Line" + separator + "3".
        /// </summary>
        internal string GroupKeyText(IGrouping<string, Entity> group)
        {
            return group.Key + StringTable.GetString343() + Enumerable.Count<Entity>(group).ToString();
        }

        internal string GetTextString(DBText text)
        {
            return text.TextString;
        }

        internal string GetPlainText(MText text)
        {
            return text.Text;
        }

        /// <summary>
        /// Asks SheetFormats.Fit for a sheet that fits width by height, with 0.0 as the third
        /// argument, and returns null when no format fits. On success the Key is a fixed table
        /// string. The title is the format name with two table substrings replaced, followed by the
        /// width and height formatted with the same pattern and a closing suffix. W and H are
        /// copied from the fitted format.
        /// </summary>
        internal KtpFormat FitSheetFormat(double width, double height)
        {
            Obvovio.Core.Sheets.SheetFit fit = Obvovio.Core.Sheets.SheetFormats.Fit(width, height, 0.0);
            if (fit == null)
            {
                return null;
            }
            KtpFormat format = new KtpFormat
            {
                Key = StringTable.LoadString17190(),
                Title = $"{fit.Format.Name.Replace(StringTable.LoadString17191(), StringTable.GetString30()).Replace(StringTable.LoadString17192(), StringTable.GetString30())}{StringTable.Text710()}{fit.Format.Width.ToString(StringTable.GetString342())}{StringTable.GetString343()}{fit.Format.Height.ToString(StringTable.GetString342())}{StringTable.dd()}",
                W = fit.Format.Width,
                H = fit.Format.Height
            };
            return format;
        }

        /// <summary>
        /// Modular breakers always give false. Other breakers qualify only with a positive InMaxA,
        /// so 0 or a negative value is excluded.
        /// </summary>
        internal bool HasRatedCurrent(BreakerInfo breaker)
        {
            if (!breaker.Modular)
            {
                return breaker.InMaxA > 0.0;
            }
            return false;
        }

        internal string GetBreakerType(BreakerInfo breaker)
        {
            return breaker.TypeText;
        }

        internal double GetRatedCurrent(BreakerInfo breaker)
        {
            return breaker.InMaxA;
        }

        /// <summary>
        /// Same first-'=' split as SplitKeyValue2. HasTwoParts then drops entries that had no '='.
        /// </summary>
        internal string[] SplitNameValue(string text)
        {
            return text.Split(new char[1] { '=' }, 2);
        }

        internal bool HasTwoParts(string[] parts)
        {
            return parts.Length == 2;
        }

        internal string GetFirstPart(string[] parts)
        {
            return parts[0];
        }

        /// <summary>
        /// Returns the group key, the name part of the name/value pairs.
        /// </summary>
        internal string CountOfGroup(IGrouping<string, string[]> group)
        {
            return group.Key;
        }

        /// <summary>
        /// Takes the value part of the last pair in the group, so a duplicate name resolves to its
        /// last occurrence: "x=1" then "x=2" gives "2". Every pair must have at least two parts.
        /// </summary>
        internal string GroupKeyText(IGrouping<string, string[]> group)
        {
            return Enumerable.Last<string[]>(group)[1];
        }

        internal ObjectId GetLineId(KlLineRecord line)
        {
            return line.Id;
        }

        internal ObjectId GetRecordId(KlLineRecord line)
        {
            return line.Id;
        }

        internal string GetLineName(KlLineRecord line)
        {
            return line.Name;
        }

        /// <summary>
        /// Picks one of three labels. Exactly 4 phases gets its own label. Any other count above 1,
        /// such as 2, 3 or 5, gets a second label. A count of 1 or less, including 0 and negatives,
        /// gets the third.
        /// </summary>
        internal string GetPhaseLabel(int phases)
        {
            if (phases != 4)
            {
                if (phases > 1)
                {
                    return StringTable.LoadString17193();
                }
                return StringTable.LoadString17194();
            }
            return StringTable.LoadString17195();
        }

        internal PoleRecord GetPole(ValueTuple<PoleRecord, double> entry)
        {
            return entry.Item1;
        }

        internal Photometry GetPhotometry(LampPlace place)
        {
            return place.Photo;
        }

        /// <summary>
        /// Lets callers drop lamp places whose photometry was not resolved.
        /// </summary>
        internal bool HasPhotometry(Photometry photometry)
        {
            return photometry != null;
        }

        /// <summary>
        /// Exact, case-sensitive string comparison of the lamp source against one table value.
        /// IsSourceTwo below does the same against a different value.
        /// </summary>
        internal bool IsSourceOne(LampPlace place)
        {
            return place.Source == StringTable.bGQ();
        }

        internal bool IsSourceTwo(LampPlace place)
        {
            return place.Source == StringTable.bGq();
        }

        /// <summary>
        /// Builds a summary string: the photometry name, a separator and the number of lamp places
        /// that share it.
        /// </summary>
        internal string GetGroupKey(IGrouping<Photometry, LampPlace> group)
        {
            return $"{group.Key.Name}{StringTable.mW()}{Enumerable.Count<LampPlace>(group)}";
        }

        /// <summary>
        /// True when the table has at least one note or a non-empty BoldLine, so a table with
        /// neither is skipped. HasAnnotations applies the same test.
        /// </summary>
        internal bool HasNotesOrBold(DocTable table)
        {
            if (table.Notes.Count <= 0)
            {
                return table.BoldLine.Length != 0;
            }
            return true;
        }

        internal bool HasAnnotations(DocTable table)
        {
            if (table.Notes.Count <= 0)
            {
                return table.BoldLine.Length != 0;
            }
            return true;
        }

        /// <summary>
        /// Filters settings by excluding eight specific keys by exact match. Every other key
        /// passes, including keys with different letter case.
        /// </summary>
        internal bool FormatKeyCount(KeyValuePair<string, string> entry)
        {
            string key = entry.Key;
            bool excluded = key == StringTable.GetString191()
                || key == StringTable.aQB()
                || key == StringTable.Nw()
                || key == StringTable.BSZ()
                || key == StringTable.BSz()
                || key == StringTable.BSy()
                || key == StringTable.Bsd()
                || key == StringTable.WR();
            return !excluded;
        }

        internal string GetSettingKey(KeyValuePair<string, string> entry)
        {
            return entry.Key;
        }

        internal string GetSettingValue(KeyValuePair<string, string> entry)
        {
            return entry.Value;
        }

        internal bool IsNotErased10(ObjectId id)
        {
            return !id.IsErased;
        }

        /// <summary>
        /// Excludes only two of the keys that FormatKeyCount excludes, so this filter keeps more
        /// entries.
        /// </summary>
        internal bool IsNotExcludedSetting(KeyValuePair<string, string> entry)
        {
            string key = entry.Key;
            bool excluded;
            if (key == StringTable.WR() || key == StringTable.Nw())
            {
                excluded = true;
            }
            else
            {
                excluded = false;
            }
            return !excluded;
        }

        internal string GetEntryKey(KeyValuePair<string, string> entry)
        {
            return entry.Key;
        }

        internal string GetEntryValue(KeyValuePair<string, string> entry)
        {
            return entry.Value;
        }

        /// <summary>
        /// Substitutes a table default when the text is empty. The text must not be null, because
        /// Length is read directly.
        /// </summary>
        internal string OrDefaultIfEmpty(string text)
        {
            if (text.Length <= 0)
            {
                return StringTable.qd();
            }
            return text;
        }

        /// <summary>
        /// Accepts every string. Paired with the no-op Ignore, it fits a callback slot without
        /// filtering or acting.
        /// </summary>
        internal bool AcceptAll4(string text)
        {
            return true;
        }

        internal void Ignore(string text)
        {
        }

        internal bool AlwaysAccept(string text)
        {
            return true;
        }

        internal void IgnoreValue(string text)
        {
        }

        /// <summary>
        /// Both the regex pattern and the replacement come from the string table, and every match
        /// in the text is replaced.
        /// </summary>
        internal string ReplaceMatches(string text)
        {
            return Regex.Replace(text, StringTable.LoadString17196(), StringTable.mt());
        }

        /// <summary>
        /// Keeps only entries whose tuple flag is true.
        /// </summary>
        internal bool BuildSummaryRow(KeyValuePair<string, ValueTuple<bool, string>> entry)
        {
            return entry.Value.Item1;
        }

        /// <summary>
        /// Returns the third space-separated token of the entry's text: "a b c d" gives "c". Text
        /// with fewer than three tokens throws IndexOutOfRangeException. Consecutive spaces produce
        /// empty tokens that count toward the index.
        /// </summary>
        internal string EntryKey(KeyValuePair<string, ValueTuple<bool, string>> entry)
        {
            return entry.Value.Item2.Split(' ')[2];
        }

        /// <summary>
        /// Builds the group key, a separator and the number of entries in the group.
        /// </summary>
        internal string GetGroupKey(IGrouping<string, KeyValuePair<string, ValueTuple<bool, string>>> group)
        {
            return $"{group.Key}{StringTable.GetString53()}{Enumerable.Count<KeyValuePair<string, ValueTuple<bool, string>>>(group)}";
        }

        internal ObjectId GetRouteId(Topology.RouteState state)
        {
            return state.RouteId;
        }

        /// <summary>
        /// Plain substring test against a table marker. HasSecondaryMarker below does the same with
        /// a second marker.
        /// </summary>
        internal bool HasPrimaryMarker(string text)
        {
            return text.Contains(StringTable.BTe());
        }

        internal bool HasSecondaryMarker(string text)
        {
            return text.Contains(StringTable.LoadString17197());
        }

        /// <summary>
        /// Both coordinates use the same numeric format string, joined by a table separator.
        /// </summary>
        internal string FormatPoint2(Point2d point)
        {
            return $"{point.X.ToString(StringTable.baZ())}{StringTable.GetString149()}{point.Y.ToString(StringTable.baZ())}";
        }

        /// <summary>
        /// Prefixes the pole's object handle to its formatted X and Y, so poles at the same
        /// position still get distinct text.
        /// </summary>
        internal string DescribePole(PoleRecord pole)
        {
            return $"{pole.Id.Handle}{StringTable.alZ()}{pole.Position.X.ToString(StringTable.baZ())}{StringTable.GetString149()}{pole.Position.Y.ToString(StringTable.baZ())}";
        }

        internal string GetPoleNumber4(PoleRecord pole)
        {
            return pole.Number;
        }

        /// <summary>
        /// Drops exactly one table value. All other strings pass.
        /// </summary>
        internal bool IsNotSentinel(string text)
        {
            return text != StringTable.BTw();
        }

        internal bool IsFit(MarkOption option)
        {
            return option.Fits;
        }

        /// <summary>
        /// Opens the norms window only when not running in console mode. OpenSecondaryNorms differs
        /// only in the string it passes.
        /// </summary>
        internal void OpenPrimaryNorms()
        {
            if (!App.IsConsole)
            {
                Ixdavel.Acad.Ui.NormsWindow.Open(StringTable.GetString106());
            }
        }

        internal void OpenSecondaryNorms()
        {
            if (!App.IsConsole)
            {
                Ixdavel.Acad.Ui.NormsWindow.Open(StringTable.GetString107());
            }
        }

        internal ObjectId GetRecordObjectId(KlLineRecord line)
        {
            return line.Id;
        }

        internal bool HasElectrical(CableMark mark)
        {
            return mark.HasElectrical;
        }

        internal string GetMark(CableMark mark)
        {
            return mark.Mark;
        }

        internal bool IsElectrical(CableMark mark)
        {
            return mark.HasElectrical;
        }

        internal IEnumerable<int> GetSectionSizes(CableMark mark)
        {
            // Maps each cable size of the mark to its section in mm². The selector delegate is
            // created on the first call and kept in SectionSelector2.
            return Enumerable.Select<Core.Kl.CableSize, int>(mark.Sizes, SectionSelector2 ?? (SectionSelector2 = new Func<Core.Kl.CableSize, int>(Instance.GetSectionMm22)));
        }

        internal int GetSectionMm22(Core.Kl.CableSize size)
        {
            return size.SectionMm2;
        }

        internal int PassThroughInt(int value)
        {
            return value;
        }

        internal string GetMaker(BreakerInfo breaker)
        {
            return breaker.Maker;
        }

        internal bool IsNotEmpty2(string text)
        {
            return text.Length > 0;
        }

        /// <summary>
        /// Joins nine columns with one separator: name, destination, current, current and proposed
        /// values, DeltaU, Ik1, status, and the reasons. A missing DeltaU or Ik1 becomes a
        /// placeholder. A skipped row shows its skip prefix plus Reason. A passing row shows one of
        /// two labels depending on Changes. A failing row shows a failure prefix plus Reason. The
        /// Why entries are joined with their own separator.
        /// </summary>
        internal string FormatPickRow(CableLayout.MassPickRow row)
        {
            return string.Join(StringTable.Nm(), row.Name, row.To, App.Num(row.CurrentA, StringTable.qB()), row.Now, row.Proposed, row.DeltaU.HasValue ? App.Num(row.DeltaU.Value, StringTable.tl()) : StringTable.XD(), row.Ik1.HasValue ? App.Num(row.Ik1.Value, StringTable.GetString342()) : StringTable.XD(), row.Skipped ? (StringTable.Bto() + row.Reason) : (row.Passes ? (row.Changes ? StringTable.BtO() : StringTable.Btn()) : (StringTable.aZG() + row.Reason)), string.Join(StringTable.axM(), (IEnumerable<string>)row.Why));
        }

        /// <summary>
        /// A row is applied only when it passes, is not skipped and actually changes something. A
        /// passing row with no change gives false.
        /// </summary>
        internal bool IsApplicable(CableLayout.MassPickRow row)
        {
            if (row.Passes && !row.Skipped)
            {
                return row.Changes;
            }
            return false;
        }

        internal ObjectId GetPickLineId(CableLayout.MassPickRow row)
        {
            return row.LineId;
        }

        /// <summary>
        /// Removes null records. SelectLine is then an identity projection.
        /// </summary>
        internal bool IsNotNull(KlLineRecord line)
        {
            return line != null;
        }

        internal KlLineRecord SelectLine(KlLineRecord line)
        {
            return line;
        }

        internal string GetRecordName(KlLineRecord line)
        {
            return line.Name;
        }

        internal string PassThroughText(string text)
        {
            return text;
        }

        internal bool IsSectionManual(KlLineRecord line)
        {
            return line.SectionManual;
        }

        internal bool IsFeederManual(KlLineRecord line)
        {
            return line.FeederManual;
        }

        internal bool HasLength(string text)
        {
            return text.Length > 0;
        }

        /// <summary>
        /// Keeps only ids that refer to an object. Null ids are filtered out.
        /// </summary>
        internal bool IsValidId3(ObjectId id)
        {
            return !id.IsNull;
        }

        internal ObjectId GetPoleId2(VruRecord vru)
        {
            return vru.PoleId;
        }

        internal PoleRecord PoleOfEntry(ValueTuple<PoleRecord, double> entry)
        {
            return entry.Item1;
        }

        internal int? GetMaxLineAngle(SupportInfo support)
        {
            return support.MaxLineAngleDeg;
        }

        internal string GetSupportMark(SupportInfo support)
        {
            return support.Mark;
        }

        /// <summary>
        /// Builds the option label: mark, separator, type name, then the Extra text with a
        /// separator when Extra is not null. Index 0 gets an extra table suffix. The index travels
        /// with the label so the caller can map the chosen entry back.
        /// </summary>
        internal ValueTuple<string, int> DescribeSupport(SupportInfo support, int index)
        {
            return new ValueTuple<string, int>($"{support.Mark}{StringTable.mW()}{support.TypeName}{((support.Extra != null) ? (StringTable.GetString53() + support.Extra) : StringTable.GetString30())}{((index == 0) ? StringTable.LoadString17198() : StringTable.GetString30())}", index);
        }

        /// <summary>
        /// Creates one PoleLabelBuilder per pole, holding that pole, and maps each warning through
        /// its BuildLabel. Select is deferred, so the labels are built only when the result is
        /// enumerated.
        /// </summary>
        internal IEnumerable<string> GetWarningMessages(PlacedPole pole)
        {
            PoleLabelBuilder builder = new PoleLabelBuilder();
            builder.Pole6 = pole;
            return Enumerable.Select<string, string>(builder.Pole6.Warnings, new Func<string, string>(builder.BuildLabel));
        }

        internal string GetPoleMark(PlacedPole pole)
        {
            return pole.Mark;
        }

        /// <summary>
        /// Builds the group key, a separator and the number of placed poles in the group.
        /// </summary>
        internal string CountOfGroup(IGrouping<string, PlacedPole> group)
        {
            return $"{group.Key}{StringTable.mW()}{Enumerable.Count<PlacedPole>(group)}";
        }

        /// <summary>
        /// Forwards to ChooseOption with a fixed table string as the third argument and returns its
        /// nullable result unchanged.
        /// </summary>
        internal int? SelectOption(string title, string prompt, List<ValueTuple<string, int>> options, Func<int, string> describe)
        {
            return Commands.ChooseOption(title, prompt, StringTable.YW(), options, describe);
        }

        internal double PassThroughValue(double value)
        {
            return value;
        }

        internal string GetTitle(KlLineRecord line)
        {
            return line.Name;
        }

        internal ObjectId GetStartId(KlLineRecord line)
        {
            return line.Id;
        }

        internal ObjectId GetEndId(KlLineRecord line)
        {
            return line.EndId;
        }

        /// <summary>
        /// Matches vertical dimensions whose LineAtMm is exactly -1.0. IsVerticalSpacer matches
        /// -2.0, so the two filters pick disjoint sets. Horizontal dimensions always fail both.
        /// </summary>
        internal bool IsVerticalBoundary(SectionDim dim)
        {
            if (dim.Vertical)
            {
                return dim.LineAtMm == -1.0;
            }
            return false;
        }

        internal bool IsVerticalSpacer(SectionDim dim)
        {
            if (dim.Vertical)
            {
                return dim.LineAtMm == -2.0;
            }
            return false;
        }

        /// <summary>
        /// Each of the Apply* variants calls SetSlope first with a fixed value (0.0, 0.5 or 1.0).
        /// Some then run a follow-up step on the same section, so the follow-up sees the new slope.
        /// </summary>
        internal void ApplyZeroOffset(TrenchSection section)
        {
            Commands.SetSlope(section, 0.0);
        }

        internal void ApplyHalfOffset(TrenchSection section)
        {
            Commands.SetSlope(section, 0.5);
        }

        internal void ApplyUnitOffset(TrenchSection section)
        {
            Commands.SetSlope(section, 1.0);
        }

        internal void ApplyHalfOffsetChecked(TrenchSection section)
        {
            Commands.SetSlope(section, 0.5);
            Commands.ApplyProtection(section);
        }

        internal void ApplyHalfOffsetAndClear(TrenchSection section)
        {
            Commands.SetSlope(section, 0.5);
            Commands.ResetSandTop(section);
        }

        internal void ApplyZeroOffsetAndClear(TrenchSection section)
        {
            Commands.SetSlope(section, 0.0);
            Commands.ResetSandTop(section);
        }

        internal void ApplyZeroOffsetAndReset(TrenchSection section)
        {
            Commands.SetSlope(section, 0.0);
            Commands.AddSiblingCable(section);
        }

        /// <summary>
        /// Negates DistributionBoard.HasEntryGround, selecting the boards that lack it.
        /// </summary>
        internal bool LacksEntryGround(VruRecord vru)
        {
            return !DistributionBoard.HasEntryGround(vru);
        }

        /// <summary>
        /// The erased check runs first and short-circuits, so an erased id returns false without
        /// its DxfName being compared. Only live objects of one DXF class pass. IsLiveCableId and
        /// IsLiveTraceId repeat this test.
        /// </summary>
        internal bool IsLiveLineId(ObjectId id)
        {
            if (!id.IsErased)
            {
                return id.ObjectClass.DxfName == StringTable.aaj();
            }
            return false;
        }

        internal bool IsLiveCableId(ObjectId id)
        {
            if (!id.IsErased)
            {
                return id.ObjectClass.DxfName == StringTable.aaj();
            }
            return false;
        }

        internal bool IsLiveTraceId(ObjectId id)
        {
            if (!id.IsErased)
            {
                return id.ObjectClass.DxfName == StringTable.aaj();
            }
            return false;
        }

        /// <summary>
        /// True only for inputs that are not post-emergency and whose LineName starts with a table
        /// prefix. The prefix match is ordinal, so it is case-sensitive.
        /// </summary>
        internal bool GetInstallationName(ValueTuple<CalcInput, CalcResult> calc)
        {
            if (!calc.Item1.PostEmergency)
            {
                return calc.Item1.LineName.StartsWith(StringTable.LoadString17199(), StringComparison.Ordinal);
            }
            return false;
        }

        /// <summary>
        /// Same rule as GetInstallationName with a different prefix: post-emergency inputs always
        /// give false.
        /// </summary>
        internal bool HeadColumnsAllMatch(ValueTuple<CalcInput, CalcResult> calc)
        {
            if (!calc.Item1.PostEmergency)
            {
                return calc.Item1.LineName.StartsWith(StringTable.LoadString17114(), StringComparison.Ordinal);
            }
            return false;
        }

        /// <summary>
        /// Reads Check.Value directly, so a substation with no check value makes this throw.
        /// </summary>
        internal string FormatSubstationCheck(SubstationResult substation)
        {
            return substation.Name + StringTable.mV() + substation.Check.Value;
        }

        internal bool HasSpecificName(KlLineRecord line)
        {
            return line.Name == StringTable.BIW();
        }

        /// <summary>
        /// Returns the numeric handle value, a stable sort or identity key per record.
        /// </summary>
        internal long GetHandleNumber(KlLineRecord line)
        {
            return line.Id.Handle.Value;
        }

        internal long GetHandleCode(KlLineRecord line)
        {
            return line.Id.Handle.Value;
        }

        internal string GetSectionName(TkSection section)
        {
            return section.Name;
        }

        internal string GetSourceName(KlLineRecord line)
        {
            return line.Name;
        }

        internal string GetTargetName(KlLineRecord line)
        {
            return line.Name;
        }

        internal string GetDisplayName(KlLineRecord line)
        {
            return line.Name;
        }

        internal string GetCaption(KlLineRecord line)
        {
            return line.Name;
        }

        internal string GetSectionTag(TkSection section)
        {
            return section.Name;
        }

        internal string HasSpans(ValueTuple<ObjectId, string, double> entry)
        {
            return entry.Item2;
        }

        /// <summary>
        /// Joins the parts with the same separator as FormatPickRow.
        /// </summary>
        internal string JoinParts(string[] parts)
        {
            return string.Join(StringTable.Nm(), parts);
        }

        /// <summary>
        /// Top, bottom and title in that order, separated by the same table separator.
        /// </summary>
        internal string FormatLabel(CableLayout.LabelItem item)
        {
            return item.Top + StringTable.Nm() + item.Bottom + StringTable.Nm() + item.Title;
        }

        internal bool ContainsHiddenMarker(string text)
        {
            return text.Contains(StringTable.Bvl());
        }

        /// <summary>
        /// Looks for U+2063, the Unicode invisible separator. Text containing it passes.
        /// </summary>
        internal bool HasInvisibleSeparator(string text)
        {
            return text.IndexOf('\u2063') >= 0;
        }

        internal long GetHandleValue(KlLineRecord line)
        {
            return line.Id.Handle.Value;
        }

        internal ObjectId GetLineIdValue(KlLineRecord line)
        {
            return line.Id;
        }

        /// <summary>
        /// True only for trenches that hold two or more members.
        /// </summary>
        internal bool HasMultipleMembers2(TrenchRecord trench)
        {
            return trench.Members.Count > 1;
        }

        /// <summary>
        /// Composite key of trench id, slot and start distance. Two sections of the same trench and
        /// slot differ only by FromM. FormatSectionLabel builds the same string.
        /// </summary>
        internal string FormatSectionKey(TkSection section)
        {
            return $"{section.TrenchId}{StringTable.vH()}{section.Slot}{StringTable.vH()}{section.FromM.ToString(StringTable.qB())}";
        }

        internal string GetSectionCaption2(TkSection section)
        {
            return section.Name;
        }

        internal int GetSectionNumber(TkSection section)
        {
            return section.Number;
        }

        /// <summary>
        /// Used with HasContent so that whitespace-only text counts as empty after trimming.
        /// </summary>
        internal string TrimText4(string text)
        {
            return text.Trim();
        }

        internal bool HasContent(string text)
        {
            return text.Length > 0;
        }

        internal int GetSectionIndex2(TkSection section)
        {
            return section.Number;
        }

        internal IEnumerable<CableOccupancy> GetCables(TrenchSegment segment)
        {
            return segment.Cables;
        }

        internal string GetCableLineName2(CableOccupancy cable)
        {
            return cable.LineName;
        }

        internal int GetCableCount(TrenchSegment segment)
        {
            return segment.CableCount;
        }

        internal IEnumerable<CableOccupancy> GetCableOccupancies2(TrenchSegment segment)
        {
            return segment.Cables;
        }

        internal string GetCableLabel(CableOccupancy cable)
        {
            return cable.LineName;
        }

        /// <summary>
        /// Formats the segment's from–to range with one numeric format, then a label and the cable
        /// count.
        /// </summary>
        internal string FormatSegmentSpan(TrenchSegment segment)
        {
            return $"{segment.FromM.ToString(StringTable.eW())}{StringTable.td()}{segment.ToM.ToString(StringTable.eW())}{StringTable.Text775()}{segment.CableCount}";
        }

        /// <summary>
        /// Delegates to LayingKinds.InEarth on the span kind.
        /// </summary>
        internal bool IsInEarth(LayingSpan span)
        {
            return LayingKinds.InEarth(span.Kind);
        }

        /// <summary>
        /// Range plus laying kind. The distances use a different format string from
        /// FormatSegmentSpan.
        /// </summary>
        internal string FormatLayingSpan(LayingSpan span)
        {
            return $"{span.FromM.ToString(StringTable.PH())}{StringTable.td()}{span.ToM.ToString(StringTable.PH())}{StringTable.GetString53()}{span.Kind}";
        }

        internal string FormatSegmentRange(TrenchSegment segment)
        {
            return $"{segment.FromM.ToString(StringTable.PH())}{StringTable.td()}{segment.ToM.ToString(StringTable.PH())}";
        }

        internal string FormatSectionLabel(TkSection section)
        {
            return $"{section.TrenchId}{StringTable.vH()}{section.Slot}{StringTable.vH()}{section.FromM.ToString(StringTable.qB())}";
        }

        internal string GetSectionTitle(TkSection section)
        {
            return section.Name;
        }

        /// <summary>
        /// Only own sections shorter than 1.0 m match: 0.8 is true, 1.0 is false. Non-own sections
        /// never match. IsOwnShortSpan applies the same rule.
        /// </summary>
        internal bool IsOwnShortSection(TkSection section)
        {
            if (section.Own)
            {
                return section.LengthM < 1.0;
            }
            return false;
        }

        internal bool IsOwnShortSpan(TkSection section)
        {
            if (section.Own)
            {
                return section.LengthM < 1.0;
            }
            return false;
        }

        /// <summary>
        /// Returns Item5, the last string of the tuple, used as the grouping key.
        /// </summary>
        internal string HasSpans(ValueTuple<ObjectId, string, Point3d, double, string> entry)
        {
            return entry.Item5;
        }

        /// <summary>
        /// True when more than one entry shares a key, which marks duplicates.
        /// </summary>
        internal bool GetGroupKey(IGrouping<string, ValueTuple<ObjectId, string, Point3d, double, string>> group)
        {
            return Enumerable.Count<ValueTuple<ObjectId, string, Point3d, double, string>>(group) > 1;
        }

        internal string CountOfGroup(IGrouping<string, ValueTuple<ObjectId, string, Point3d, double, string>> group)
        {
            return group.Key;
        }

        internal long GetHandleKey(KlLineRecord line)
        {
            return line.Id.Handle.Value;
        }

        internal ObjectId GetEntityId(KlLineRecord line)
        {
            return line.Id;
        }
    }
}
