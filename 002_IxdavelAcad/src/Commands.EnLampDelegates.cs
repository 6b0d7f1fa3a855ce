/*
 * Supplies small predicates, selectors and formatters over pole, line, table, BOM, installation
 * and calculation records, each shaped to serve as the body of a LINQ Where, Select, Any, GroupBy
 * or Sum call. Most methods read one or two members and compare them with strings from the shared
 * string table using ordinal equality or prefix tests. The static delegate fields cache method
 * groups bound to Instance, so the LINQ calls inside this class build each delegate once and reuse
 * it afterwards. Three routines do real work on the active drawing: one writes a test report to a
 * file, one starts a live sync of the database, and one appends an object log.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.En;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// These static caches start as null and are filled by ??= at their call sites, so each
        /// delegate is created on first use and shared by every later call; all of them are bound
        /// to Instance, not to the object that happens to run the query.
        /// </summary>
        public static Func<string[], bool> FirstFieldAFilter;
        public static Func<string[], bool> FirstFieldBFilter;
        public static Func<string, bool> ContainsFilter;
        public static Func<KeyValuePair<string, string>, bool> KeyNotEmptyFilter;
        public static Func<KeyValuePair<string, string>, string> KeyValueFormatter;
        public static Func<string, bool> ContainsNoteFilter;

        /// <summary>
        /// Returns the pole's Number unchanged, so an empty number stays empty here;
        /// GetNumberOrMark is the variant that falls back to the mark.
        /// </summary>
        internal string PoleNumber3(EnPoleRecord pole)
        {
            return pole.Number;
        }

        /// <summary>
        /// The ordinal comparison matches the table string character by character, so the current
        /// culture cannot change the result; a null text throws instead of returning false.
        /// </summary>
        internal bool IsFirstPrefixMatch(string text)
        {
            return text.StartsWith(Str.LoadString17240(), StringComparison.Ordinal);
        }

        internal bool IsSecondPrefixMatch(string text)
        {
            return text.StartsWith(Str.GetString7280(), StringComparison.Ordinal);
        }

        internal bool IsThirdPrefixMatch(string text)
        {
            return text.StartsWith(Str.LoadString17241(), StringComparison.Ordinal);
        }

        /// <summary>
        /// A pole counts as attached when its LineId is not the null ObjectId; the id is not
        /// checked for being erased.
        /// </summary>
        internal bool HasLineId(EnPoleRecord pole)
        {
            return !pole.LineId.IsNull;
        }

        internal string GetPoleNumber(EnPoleRecord pole)
        {
            return pole.Number;
        }

        /// <summary>
        /// The name prefix test is ordinal; a null Name throws rather than excluding the row.
        /// </summary>
        internal bool IsInstallationPrefixA(InstallationRow row)
        {
            return row.Name.StartsWith(Str.GetString3265(), StringComparison.Ordinal);
        }

        /// <summary>
        /// A missing Qty becomes 0 through GetValueOrDefault, so rows with no quantity add nothing
        /// to a sum instead of failing it.
        /// </summary>
        internal double GetInstallationQtyA(InstallationRow row)
        {
            return row.Qty.GetValueOrDefault();
        }

        internal double GetPolePowerW(EnPoleRecord pole)
        {
            return pole.PowerW;
        }

        internal bool IsInstallationPrefixB(InstallationRow row)
        {
            return row.Name.StartsWith(Str.GetString3265(), StringComparison.Ordinal);
        }

        internal double GetInstallationQtyB(InstallationRow row)
        {
            return row.Qty.GetValueOrDefault();
        }

        internal double GetPolePowerWatts(EnPoleRecord pole)
        {
            return pole.PowerW;
        }

        internal double GetPoleWattage(EnPoleRecord pole)
        {
            return pole.PowerW;
        }

        internal bool HasLampSource(LampPlace place)
        {
            // True for any non-empty Source; a null Source throws.
            return place.Source.Length > 0;
        }

        internal bool ContainsKeywordA(string text)
        {
            return text.Contains(Str.GetString2431());
        }

        internal string FormatLampPlace(LampPlace place)
        {
            // Z is appended with its default string conversion, which follows the current culture,
            // while Y uses an explicit format string from the table, so the two numbers may be
            // rendered differently.
            return place.Source + Str.LoadString17242() + place.Z + Str.LoadString17243() + place.Y.ToString(Str.GetString516());
        }

        internal bool IsSecondFieldMatch(string[] fields)
        {
            // The caller must pass at least two fields, because index 1 is read without a length
            // check; IsSecondFieldNonEmpty makes the same comparison with a guard.
            return fields[1] == Str.GetString4623();
        }

        internal double ParseFieldThreeAsDouble(string[] fields)
        {
            // Parsing uses the App.Ru culture, so the decimal separator follows that culture, and
            // text that does not parse throws FormatException; at least four fields are required.
            return double.Parse(fields[3], App.Ru);
        }

        internal double GetInstallationQtyC(InstallationRow row)
        {
            return row.Qty.GetValueOrDefault();
        }

        internal bool HasNoFromPoleA(KlLineRecord line)
        {
            // PoleLayout.Data supplies the layout data for the line, and an empty FromPole string
            // counts as having no source pole.
            return PoleLayout.Data(line).FromPole.Length == 0;
        }

        internal bool ContainsKeywordB(string text)
        {
            return text.Contains(Str.LoadString17244());
        }

        internal bool HasNoFromPoleB(KlLineRecord line)
        {
            return PoleLayout.Data(line).FromPole.Length == 0;
        }

        internal (double?, string) GetDefaultScaleLabelA(ObjectId id)
        {
            // Ignores the id and returns a fixed 1000 with a fixed label, so every object gets the
            // same scale; the ObjectId parameter is there so the method can be used where a
            // per-object lookup is expected.
            return (1000d, Str.LoadString17245());
        }

        internal bool IsNetRootNamed(EnNetCalc calc)
        {
            return calc.Root.Name == Str.GetString4631();
        }

        internal bool HasSegment(EnCalcRow row)
        {
            // Keeps only rows that carry a segment; rows whose Seg is null are dropped.
            return row.Seg != null;
        }

        internal IEnumerable<EnCalcRow> GetLineRows(EnLineCalc calc)
        {
            return calc.Rows;
        }

        internal double GetLoadW(EnCalcRow row)
        {
            return row.LoadW;
        }

        internal double GetDeltaUFromStart(EnCalcRow row)
        {
            return row.DeltaUFromStartPercent;
        }

        internal string FormatNumberA(double value)
        {
            // App.Num applies the format code taken from the string table; FormatNumberB does the
            // same with another code.
            return App.Num(value, Str.GetString1574());
        }

        internal int CountLineRows(EnLineCalc calc)
        {
            return calc.Rows.Count;
        }

        internal bool CheckLineNameContains(CheckLine check)
        {
            return check.Name.Contains(Str.LoadString17246());
        }

        internal bool IsTitlePrefixA(DocTable table)
        {
            // Ordinal prefix test on the table title; a table whose title only contains the string
            // elsewhere does not match.
            return table.Title.StartsWith(Str.GetString4631(), StringComparison.Ordinal);
        }

        internal bool IsLineNamed(EnLineCalc calc)
        {
            return calc.Line.Name == Str.GetString4660();
        }

        internal bool IsTitlePrefixAndContains(DocTable table)
        {
            return table.Title.StartsWith(Str.GetString4660(), StringComparison.Ordinal) && table.Title.Contains(Str.LoadString17247());
        }

        internal bool HasMatchingRowPattern(DocTable table)
        {
            // A table qualifies only when its title has the prefix, at least one row's first field
            // equals the A value, and no row's first field equals the B value; for example, rows
            // whose first fields are [A, X] pass, while [A, B] fail.
            if (table.Title.StartsWith(Str.LoadString17248(), StringComparison.Ordinal))
            {
                // Any stops at the first matching row, and the ??= builds the filter delegate only
                // on the first call.
                if (table.Rows.Any(FirstFieldAFilter ??= Instance.IsFirstFieldMatchA))
                {
                    return !table.Rows.Any(FirstFieldBFilter ??= Instance.IsFirstFieldMatchB);
                }
            }
            return false;
        }

        internal bool IsFirstFieldMatchA(string[] fields)
        {
            return fields[0] == Str.LoadString17249();
        }

        internal bool IsFirstFieldMatchB(string[] fields)
        {
            return fields[0] == Str.LoadString17250();
        }

        internal string FormatTitleWithHeadCount(DocTable table)
        {
            // Appends the number of header columns to the title between two table strings, for
            // example a five-column head yields the title followed by 5.
            return table.Title + Str.GetString2939() + table.Head.Length + Str.GetString482();
        }

        internal bool IsFirstFieldMatchC(string[] fields)
        {
            return fields[0] == Str.LoadString17251();
        }

        internal bool IsNonEmptyA(string text)
        {
            return text.Length > 0;
        }

        internal string GetFieldNine(string[] fields)
        {
            return fields[9];
        }

        internal bool IsNonEmptyB(string text)
        {
            return text.Length > 0;
        }

        internal bool IsFirstFieldMatchD(string[] fields)
        {
            return fields[0] == Str.GetString17252();
        }

        internal string GetFieldZero(string[] fields)
        {
            return fields[0];
        }

        internal bool IsSecondAndThirdFieldMatch(string[] fields)
        {
            // Both field 1 and field 2 must match, so each row needs at least three fields.
            return fields[1] == Str.GetString4631() && fields[2] == Str.GetString6110();
        }

        internal bool IsSecondFieldAndFourthContains(string[] fields)
        {
            // Field 3 is tested by substring, not equality, and rows need at least four fields.
            return fields[1] == Str.GetString4631() && fields[3].Contains(Str.GetString6109());
        }

        internal bool IsSecondFieldMatchOnly(string[] fields)
        {
            return fields[1] == Str.GetString4631();
        }

        internal string JoinThirdAndFourthFields(string[] fields)
        {
            return fields[2] + Str.GetString1342() + fields[3];
        }

        internal string FormatNumberB(double value)
        {
            return App.Num(value, Str.GetString342());
        }

        internal string FormatLineLabel(EnLineCalc calc)
        {
            // A missing EndIk1A is printed as 0 through GetValueOrDefault, so a line with no
            // computed end current is shown with that value instead of being skipped.
            return calc.Line.Name + Str.GetString53() + App.Num(calc.EndIk1A.GetValueOrDefault(), Str.GetString342()) + Str.GetString2246();
        }

        internal bool IsLineNamePrefixNotPostEmergency(CalcInput input)
        {
            // Requires both the name prefix and a calculation that is not post-emergency; the
            // prefix test alone is not enough.
            return input.LineName.StartsWith(Str.GetString17253(), StringComparison.Ordinal) && !input.PostEmergency;
        }

        internal bool IsConsumerKindThree(Consumer consumer)
        {
            // Selects consumers whose Kind is Lighting.
            return consumer.Kind == ConsumerKind.Lighting;
        }

        internal int GetConsumerCount2(Consumer consumer)
        {
            return consumer.Count;
        }

        internal double GetConsumerTotalKw(Consumer consumer)
        {
            // Missing power counts as 0, so for example 0.15 kW with Count 4 gives 0.6, and a
            // consumer with no PowerKw adds nothing.
            return consumer.PowerKw.GetValueOrDefault() * consumer.Count;
        }

        internal EnPoleRecord GetObjectId((EnPoleRecord, double) entry)
        {
            // Takes the pole from a pole and number pair and drops the number.
            return entry.Item1;
        }

        internal ObjectId GetPoleId(EnPoleRecord pole)
        {
            return pole.Id;
        }

        internal EnPoleRecord GetGroupKey(IGrouping<ObjectId, EnPoleRecord> group)
        {
            // Groups produced by GroupBy always hold at least one element, so First does not throw
            // here; the first pole of each id group stands for its duplicates.
            return group.First();
        }

        internal double GetPoleWattsA(EnPoleRecord pole)
        {
            return pole.PowerW;
        }

        internal double GetPoleReactiveVar(EnPoleRecord pole)
        {
            // The power is divided by 1000 and multiplied by tan(acos(CosPhi)); for 1000 W at
            // CosPhi 0.8 this gives 1 × 0.75 = 0.75. CosPhi outside the range −1 to 1 makes Acos
            // return NaN.
            return pole.PowerW / 1000d * Math.Tan(Math.Acos(pole.CosPhi));
        }

        internal int GetLampCount(EnPoleRecord pole)
        {
            return pole.Lamps;
        }

        internal bool ContainsKeywordC(string text)
        {
            return text.Contains(Str.GetString9811());
        }

        internal string GetRowPoleNumber(EnCalcRow row)
        {
            return row.Pole.Number;
        }

        internal int GetSegmentCount(DocTable table)
        {
            // Integer division discards a trailing odd column: a head of 9 columns gives (9 − 1) /
            // 2 = 4, a head of 8 gives 3, and an empty head gives 0, because C# truncates −1 / 2
            // toward zero.
            return (table.Head.Length - 1) / 2;
        }

        internal bool IsWidthWithinLimit(DocTable table)
        {
            // The limit sits slightly above 395 so that widths adding up to exactly 395 still pass
            // when floating-point rounding pushes the sum a tiny bit higher.
            return table.Widths.Sum() <= 395.000000001;
        }

        internal bool HasFourSegmentRows(DocTable table)
        {
            // A table with no SegmentRows set fails this test, and so does one whose set holds any
            // count other than four.
            HashSet<int> rows = table.SegmentRows;
            return rows != null && rows.Count == 4;
        }

        internal bool IsTitleAndHeadMatch(DocTable table)
        {
            // The row count is checked before Head[0] is read, but an empty Head array still
            // throws.
            return table.Title.Contains(Str.GetString17254()) && table.Rows.Count > 0 && table.Head[0] == Str.GetString2540();
        }

        internal string FormatTableSummary(DocTable table)
        {
            // Combines the title, the segment count from the same formula as GetSegmentCount, the
            // total width in the default double format, and the Strip entries; a null Strip is
            // joined as an empty list.
            return table.Title + Str.GetString2939() + (table.Head.Length - 1) / 2 + Str.GetString1376() + table.Widths.Sum() + Str.GetString13389() + string.Join(Str.GetString5172(), table.Strip ?? Array.Empty<string>());
        }

        internal int GetSegmentCountB(DocTable table)
        {
            return (table.Head.Length - 1) / 2;
        }

        internal string PassThroughTextA(string text)
        {
            return text;
        }

        internal string ReplaceAndTrim(string text)
        {
            // The replacement runs before Trim, so whitespace that the replacement leaves at
            // either end is also removed.
            return text.Replace(Str.GetString1912(), Str.GetString30()).Trim();
        }

        internal string ParseAndFormatNumber(string text)
        {
            // A comma is turned into a dot before parsing with the invariant culture, so "12,5"
            // and "12.5" both give 12.5; text that still fails, such as "1,234.5" which becomes
            // "1.234.5", is returned unchanged.
            if (!double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return text;
            }
            return App.Num(value, Str.GetString1718());
        }

        internal string PassThroughTextB(string text)
        {
            return text;
        }

        internal bool IsLineNamedA(KlLineRecord line)
        {
            return line.Name == Str.GetString4631();
        }

        internal bool IsLineNamedB(KlLineRecord line)
        {
            return line.Name == Str.GetString4717();
        }

        internal bool IsLineNamedC(KlLineRecord line)
        {
            return line.Name == Str.GetString4660();
        }

        internal string PassThroughTextC(string text)
        {
            return text;
        }

        internal bool HasPrefixA(string text)
        {
            return text.StartsWith(Str.GetString17255(), StringComparison.Ordinal);
        }

        internal bool HasNoPhaseWithLineId(EnPoleRecord pole)
        {
            // Matches poles that belong to a line but have no phase set yet; a pole with a phase
            // or without a line returns false.
            if (pole.Phase.Length == 0)
            {
                return !pole.LineId.IsNull;
            }
            return false;
        }

        internal bool ContainsKeywordD(string text)
        {
            return text.Contains(Str.GetString17256());
        }

        internal bool ContainsKeywordE(string text)
        {
            return text.Contains(Str.GetString17256());
        }

        internal bool HasPrefixB(string text)
        {
            return text.StartsWith(Str.GetString17257(), StringComparison.Ordinal);
        }

        internal string GetPolePhase(EnPoleRecord pole)
        {
            return pole.Phase;
        }

        internal bool IsNonEmptyC(string text)
        {
            return text.Length > 0;
        }

        internal string PassThroughTextD(string text)
        {
            return text;
        }

        internal bool IsTitlePrefixB(DocTable table)
        {
            return table.Title.StartsWith(Str.GetString17258(), StringComparison.Ordinal);
        }

        internal bool IsFirstFieldMatchE(string[] fields)
        {
            return fields[0] == Str.GetString16728();
        }

        internal bool IsNonEmptyNotKeyword(string text)
        {
            // Rejects empty text and text equal to one excluded table string.
            return text.Length > 0 && text != Str.GetString2398();
        }

        internal string PassThroughTextE(string text)
        {
            return text;
        }

        internal bool IsAnyOfThreeKeywords(string text)
        {
            // Exact equality with any one of three table strings; a partial match does not count.
            return text == Str.GetString3119() || text == Str.GetString8722() || text == Str.GetString8873();
        }

        internal bool AlwaysTrueText3(string text)
        {
            // Ignores its argument, so any filter built from it keeps every element.
            return true;
        }

        internal bool PassThroughFlagA(bool value)
        {
            return value;
        }

        internal string GetNumberOrMark(EnPoleRecord pole)
        {
            // Falls back to the mark when the number is empty; a pole with an empty number and an
            // empty mark yields an empty string.
            if (pole.Number.Length <= 0)
            {
                return pole.Mark;
            }
            return pole.Number;
        }

        internal bool IsChoiceFitting(CatalogChoice<InletPanel> choice)
        {
            // Keeps only catalog choices whose Fits flag is set; GetChoiceMark then reads the mark
            // of the chosen panel.
            return choice.Fits;
        }

        internal string GetChoiceMark(CatalogChoice<InletPanel> choice)
        {
            return choice.Item.Mark;
        }

        internal (string, string, ObjectId) GetPoleKeyA(EnPoleRecord pole)
        {
            // Value tuples compare component by component, so used as a GroupBy or Distinct key
            // this treats poles as equal only when number, phase and line id all agree.
            return (pole.Number, pole.Phase, pole.LineId);
        }

        internal bool AlwaysTrueText2(string text)
        {
            return true;
        }

        internal (string, string, ObjectId) GetPoleKeyB(EnPoleRecord pole)
        {
            return (pole.Number, pole.Phase, pole.LineId);
        }

        internal bool IsInstallationPrefixC(InstallationRow row)
        {
            return row.Name.StartsWith(Str.GetString8933(), StringComparison.Ordinal);
        }

        internal double GetInstallationQtyD(InstallationRow row)
        {
            return row.Qty.GetValueOrDefault();
        }

        internal bool IsInstallationPrefixD(InstallationRow row)
        {
            return row.Name.StartsWith(Str.GetString13055(), StringComparison.Ordinal);
        }

        internal double GetInstallationQtyE(InstallationRow row)
        {
            return row.Qty.GetValueOrDefault();
        }

        internal bool IsInstallationPrefixE(InstallationRow row)
        {
            return row.Name.StartsWith(Str.GetString8933(), StringComparison.Ordinal);
        }

        internal bool NoteContainsEndJoint(InstallationRow row)
        {
            // The note is searched for the end-joint note text from the PoleLayout reference data;
            // a null Note throws.
            return row.Note.Contains(PoleLayout.Reference.EndJointNote);
        }

        internal bool IsSecondFieldNonEmpty(string[] fields)
        {
            // The length check comes first, so rows with fewer than two fields return false
            // instead of throwing; despite the name, this is an equality test.
            return fields.Length > 1 && fields[1] == Str.GetString4623();
        }

        internal bool IsVruNamedA(VruRecord vru)
        {
            return vru.Name == Str.GetString8829();
        }

        internal bool IsInstallationPrefixF(InstallationRow row)
        {
            return row.Name.StartsWith(Str.GetString13055(), StringComparison.Ordinal);
        }

        internal double GetInstallationQtyF(InstallationRow row)
        {
            return row.Qty.GetValueOrDefault();
        }

        internal bool IsInstallationPrefixG(InstallationRow row)
        {
            return row.Name.StartsWith(Str.GetString8933(), StringComparison.Ordinal);
        }

        internal double GetInstallationQtyG(InstallationRow row)
        {
            return row.Qty.GetValueOrDefault();
        }

        internal string FormatSegmentPlanA(PoleLayout.Segment segment)
        {
            // Formats the segment's PlanM length with the same format code used for the Ik1A
            // values.
            return App.Num(segment.PlanM, Str.GetString342());
        }

        internal string FormatSegmentPlanB(PoleLayout.Segment segment)
        {
            return App.Num(segment.PlanM, Str.GetString342());
        }

        internal void ExportReport4()
        {
            // Uses the database of the current document, so the report covers whichever drawing is
            // active.
            Database db = Commands.Doc.Database;
            var report = new StringBuilder();
            try
            {
                // Passing null as the second argument builds the report without that input.
                report.Append(Commands.BuildTestReport(db, null));
            }
            catch (Exception ex)
            {
                // Any failure while building the report is written into the text as the message
                // followed by the exception, so the file is still produced and the command does
                // not throw from this step.
                report.AppendLine(Str.GetString17259() + ex);
            }
            // The target folder is the environment variable when it is set, then the drawing's
            // folder, then the system temp folder.
            string folder = Environment.GetEnvironmentVariable(Str.GetString2088()) ?? Path.GetDirectoryName(db.Filename) ?? Path.GetTempPath();
            // WriteAllText replaces any earlier report, and UTF8Encoding(true) writes a byte-order
            // mark.
            File.WriteAllText(Path.Combine(folder, Str.GetString17260()), report.ToString(), new UTF8Encoding(true));
        }

        internal bool IsLineNamedD(KlLineRecord line)
        {
            return line.Name == Str.GetString4717();
        }

        internal (double?, string) GetDefaultScaleLabelB(ObjectId id)
        {
            return (1000d, Str.LoadString17245());
        }

        internal IEnumerable<EnCalcRow> GetLineRowsB(EnLineCalc calc)
        {
            return calc.Rows;
        }

        internal bool IsTitlePrefixC(DocTable table)
        {
            return table.Title.StartsWith(Str.GetString17261(), StringComparison.Ordinal);
        }

        internal bool IsFirstFieldMatchF(string[] fields)
        {
            return fields[0] == Str.GetString16728();
        }

        internal bool IsNonEmptyD(string text)
        {
            return text.Length > 0;
        }

        internal bool IsTitlePrefixD(DocTable table)
        {
            return table.Title.StartsWith(Str.GetString17262(), StringComparison.Ordinal);
        }

        internal bool IsAutoPhaseWithIk(EnCalcRow row)
        {
            // All three must hold: the phase was set automatically, a phase name is present, and a
            // single-phase fault current has been computed.
            return row.PhaseAuto && row.Phase.Length > 0 && row.Ik1A.HasValue;
        }

        internal bool IsCurrentPositive(EnCalcRow row)
        {
            return row.CurrentA > 0d;
        }

        internal bool EndsWithKeyword(string text)
        {
            return text.EndsWith(Str.GetString2549(), StringComparison.Ordinal);
        }

        internal bool FirstFieldStartsWithKeyword(string[] fields)
        {
            return fields[0].StartsWith(Str.GetString17263(), StringComparison.Ordinal);
        }

        internal bool AnyFieldContainsKeyword(string[] fields)
        {
            // True when at least one field contains the keyword; the delegate is cached in
            // ContainsFilter on first use.
            return fields.Any(ContainsFilter ??= Instance.ContainsKeywordF);
        }

        internal bool ContainsKeywordF(string text)
        {
            return text.Contains(Str.GetString17256());
        }

        internal bool ContainsBothKeywordsA(string text)
        {
            // Both substrings must occur in the text, in any order and at any position.
            return text.Contains(Str.GetString4717()) && text.Contains(Str.GetString17256());
        }

        internal bool ContainsBothKeywordsB(string text)
        {
            return text.Contains(Str.GetString4717()) && text.Contains(Str.GetString17264());
        }

        internal ObjectId GetRowPoleId(EnCalcRow row)
        {
            return row.Pole.Id;
        }

        internal ObjectId GetGroupKey(IGrouping<ObjectId, EnCalcRow> group)
        {
            // Returns the pole id the rows were grouped by.
            return group.Key;
        }

        internal string CountOfGroup(IGrouping<ObjectId, EnCalcRow> group)
        {
            // Returns the phase of the first row in the group, so the group's other rows are
            // assumed to share that phase.
            return group.First().Phase;
        }

        internal ObjectId GetPoleIdB(EnPoleRecord pole)
        {
            return pole.Id;
        }

        internal string GetPolePhaseB(EnPoleRecord pole)
        {
            return pole.Phase;
        }

        internal bool IsTpNamed(TpRecord tp)
        {
            return tp.Name == Str.GetString8830();
        }

        internal bool CompareIk1A(EnCalcRow first, EnCalcRow second)
        {
            // This is a lifted nullable comparison, so it returns false when either row has no
            // Ik1A, and true only when the second value is strictly smaller.
            return second.Ik1A < first.Ik1A;
        }

        internal bool PassThroughFlagB(bool value)
        {
            return value;
        }

        internal string FormatIk1A(EnCalcRow row)
        {
            // A missing Ik1A is printed as 0.
            return App.Num(row.Ik1A.GetValueOrDefault(), Str.GetString342());
        }

        internal string FormatIk1AB(EnCalcRow row)
        {
            return App.Num(row.Ik1A.GetValueOrDefault(), Str.GetString342());
        }

        internal bool IsVruNamedB(VruRecord vru)
        {
            return vru.Name == Str.GetString8829();
        }

        internal string FirstOfPair((EnPoleRecord, double) entry)
        {
            // Converts the pole's stored phase to its display name through PoleLayout.PhaseName.
            return PoleLayout.PhaseName(entry.Item1.Phase);
        }

        internal double CountNonServiceChildren((EnPoleRecord, double) entry)
        {
            // Returns the pole's power in watts from the pair and drops the number.
            return entry.Item1.PowerW;
        }

        internal string FormatPhaseLabel(int index)
        {
            // Cycles through three labels: index 0 gives 1, index 4 gives 2, and index 5 gives 3;
            // a negative index such as −1 gives 0, because C# % keeps the sign of the dividend.
            return Str.GetString12073() + (index % 3 + 1);
        }

        internal bool IsNumberMatch(EnPoleRecord pole)
        {
            return pole.Number == Str.GetString17265();
        }

        internal void RunLiveSync()
        {
            // Runs the database sync on the active drawing with all four optional arguments left
            // null.
            LiveSync.SyncDatabase(Commands.Doc.Database, null, null, null, null);
        }

        internal void ExportLog()
        {
            // Reads model space of the active drawing and appends a line for each matching object,
            // including erased ones, to a log file.
            Database db = Commands.Doc.Database;
            // The header records the local time and the command that was running when the log was
            // taken.
            var log = new StringBuilder(Str.GetString17266() + DateTime.Now.ToString(Str.GetString15543()) + Str.GetString17267() + Commands.Doc.CommandInProgress + Str.GetString17268());
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                int liveCount = 0;
                // IncludingErased also yields erased ids, so the log shows objects that have been
                // deleted but are still in the database.
                foreach (ObjectId id in modelSpace.IncludingErased)
                {
                    // ObjectClass is read from the id without opening the object, so other classes
                    // are skipped cheaply.
                    if (id.ObjectClass.DxfName != Str.GetString599())
                    {
                        continue;
                    }
                    // The third argument allows erased objects to be opened; without it, erased
                    // ids would throw here.
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead, true);
                    Dictionary<string, string> data = NzStore.Read(tr, obj);
                    // When the object has no stored data, data is null and kind falls back to a
                    // default table string.
                    string kind = data?.GetValueOrDefault(Str.GetString1397()) ?? Str.GetString30();
                    // && binds tighter than ||, so an object matches when its kind is the first
                    // value, or when its kind is the second value and its linked field holds the
                    // first value.
                    if (kind == Str.GetString8773() || kind == Str.GetString4294() && data.GetValueOrDefault(Str.Text786()) == Str.GetString8773())
                    {
                        // The cast assumes every object of the filtered DXF class is a
                        // BlockReference; any other class would throw InvalidCastException.
                        var block = (BlockReference)obj;
                        var layer = (LayerTableRecord)tr.GetObject(block.LayerId, OpenMode.ForRead);
                        // Only objects of the second kind get a link part, built from the handle
                        // of the object their stored link points to.
                        string link = kind == Str.GetString4294() ? Str.GetString1935() + CableLayout.HandleOf(NzStore.ReadLink(tr, obj)) : Str.GetString30();
                        log.AppendLine(
                            (kind == Str.GetString8773() ? Str.GetString2457() : Str.GetString17269())
                            + Str.GetString53()
                            + CableLayout.HandleOf(id)
                            + (id.IsErased ? Str.GetString17270() : Str.GetString30())
                            + link
                            + Str.GetString16718()
                            + layer.Name
                            + (layer.IsLocked ? Str.GetString17271() : Str.GetString30())
                            + (layer.IsOff ? Str.GetString17272() : Str.GetString30())
                            + (layer.IsFrozen ? Str.GetString17273() : Str.GetString30())
                            + Str.GetString17274()
                            + block.Position.X.ToString(Str.GetString512())
                            + Str.GetString525()
                            + block.Position.Y.ToString(Str.GetString512())
                            + Str.GetString17275()
                            + string.Join(Str.GetString150(), data.Where(KeyNotEmptyFilter ??= Instance.IsKeyNotWr).Select(KeyValueFormatter ??= Instance.JoinKeyValue)));
                        // The live count includes only first-kind objects that are not erased, so
                        // erased objects are logged but not counted.
                        if (kind == Str.GetString8773() && !id.IsErased)
                        {
                            liveCount++;
                        }
                    }
                }
                log.AppendLine(Str.GetString17276() + liveCount);
                // Only the check messages that contain the note keyword are copied into the log,
                // each with a prefix.
                foreach (string line in PoleLayout.Check(db, tr, ProjectSettings.Load(db)).Where(ContainsNoteFilter ??= Instance.ContainsNoteKeyword))
                {
                    log.AppendLine(Str.GetString16808() + line);
                }
                // The transaction only read objects; committing it ends it normally.
                tr.Commit();
            }
            string folder = Environment.GetEnvironmentVariable(Str.GetString2088()) ?? Path.GetDirectoryName(db.Filename) ?? Path.GetTempPath();
            // AppendAllText adds to the existing file, so repeated runs build up a history in the
            // same log.
            File.AppendAllText(Path.Combine(folder, Str.GetString17277()), log.ToString(), new UTF8Encoding(true));
        }

        internal bool IsKeyNotWr(KeyValuePair<string, string> entry)
        {
            // Leaves out only the entry whose key equals one table string; all other keys,
            // including empty ones, pass.
            return entry.Key != Str.GetString2322();
        }

        internal string JoinKeyValue(KeyValuePair<string, string> entry)
        {
            // Key and value are joined with a separator string, and the entries are later joined
            // by another separator in ExportLog.
            return entry.Key + Str.GetString1704() + entry.Value;
        }

        internal bool ContainsNoteKeyword(string text)
        {
            return text.Contains(Str.GetString17278());
        }

        internal double ComputeHeightWithReach(EnPoleRecord pole)
        {
            // The total is the lamp count times (height + bracket reach + 1); for 2 lamps on a 9 m
            // pole with 1.5 m reach this gives 2 × 11.5 = 23, and a missing bracket counts as zero
            // reach.
            return pole.Lamps * (pole.HeightM + (pole.BracketInfo?.ReachM ?? 0d) + 1d);
        }

        internal bool IsRankSixteen(InstallationRow row)
        {
            // Compares the row rank with SpecBuilder.RankEnWire.
            return row.Rank == SpecBuilder.RankEnWire;
        }

        internal bool IsDesignationEqual(InstallationRow row)
        {
            return row.Designation == Str.GetString4628();
        }

        internal bool IsNotLine(KlLineRecord line)
        {
            return !PoleLayout.IsLine(line);
        }

        internal bool IsLevelOneNamed(BomRow row)
        {
            // Both the level and the name must match; level 1 rows with other names are excluded.
            return row.Level == 1 && row.Name == Str.GetString4623();
        }

        internal bool IsLevelNotOne(BomRow row)
        {
            return row.Level != 1;
        }

        internal bool IsLevelZeroA(BomRow row)
        {
            return row.Level == 0;
        }

        internal bool IsLevelTwoNamedA(BomRow row)
        {
            return row.Level == 2 && row.Name == Str.GetString9030();
        }

        internal bool IsLevelTwoNamedB(BomRow row)
        {
            return row.Level == 2 && row.Name == Str.GetString9031();
        }

        internal bool IsLessOrEqual(int left, int right)
        {
            return left <= right;
        }

        internal bool PassThroughFlagC(bool value)
        {
            return value;
        }

        internal bool IsLevelZeroB(BomRow row)
        {
            return row.Level == 0;
        }

        internal bool IsLevelZeroC(BomRow row)
        {
            return row.Level == 0;
        }

        internal bool PassThroughFlagD(bool value)
        {
            return value;
        }

        internal bool IsLevelTwo(BomRow row)
        {
            return row.Level == 2;
        }

        internal bool IsNumberEmpty(BomRow row)
        {
            return row.Number.Length == 0;
        }

        internal string FormatBomLabel(BomRow row)
        {
            // Rows not on level 2 show their number and the text of their name before the first
            // comma, so a name "A, B" yields "A"; level 2 rows show the whole name between two
            // table strings.
            if (row.Level != 2)
            {
                return row.Number + Str.GetString53() + row.Name.Split(',')[0];
            }
            return Str.GetString481() + row.Name + Str.GetString482();
        }

        internal bool IsSecondFieldMatchB2(string[] fields)
        {
            return fields.Length > 1 && fields[1] == Str.GetString4623();
        }

        internal bool IsLessThan(int left, int right)
        {
            return left < right;
        }

        internal bool PassThroughFlagE(bool value)
        {
            return value;
        }

        internal bool IsFirstFieldNonEmpty(string[] fields)
        {
            // An empty first field fails the test, while an empty array throws.
            return fields[0].Length > 0;
        }

        internal bool IsFirstFieldOrdinal(string[] fields, int index)
        {
            // The expected value is the index plus one, formatted with App.Ru, so index 0 matches
            // the field "1".
            return fields[0] == (index + 1).ToString(App.Ru);
        }

        internal bool PassThroughFlagF(bool value)
        {
            return value;
        }

        internal string JoinFirstTwoFields(string[] fields)
        {
            return fields[0] + Str.GetString53() + fields[1];
        }

        internal bool HasDimensionOffset(KlLineRecord line)
        {
            // True when EnDims can compute an offset for the line; lines without one are left out.
            return EnDims.Offset(line).HasValue;
        }

        internal bool IsVruNamedC(VruRecord vru)
        {
            return vru.Name == Str.GetString8829();
        }

        internal string GetSpanKey(EnDims.Span span)
        {
            return span.Key;
        }

        internal EnDims.Span PassThroughSpan(EnDims.Span span)
        {
            return span;
        }

        internal bool HasSpans((Entity, string) item)
        {
            // This is a type test on the entity only; the string part of the pair is not read.
            return item.Item1 is AlignedDimension;
        }

        internal bool LabelText((Entity, string) item)
        {
            return item.Item1 is AlignedDimension;
        }

        internal bool HasPrefixC(string text)
        {
            return text.StartsWith(Str.GetString12180(), StringComparison.Ordinal);
        }

        internal string CalcLineName((Entity, string) item)
        {
            // Returns the string half of the pair; CalcResultOf keeps the pairs where that string
            // is not empty.
            return item.Item2;
        }

        internal bool CalcResultOf((Entity, string) item)
        {
            return item.Item2.Length > 0;
        }

        internal bool DesignationStartsWithKeyword(InstallationRow row)
        {
            return row.Designation.StartsWith(Str.GetString17279(), StringComparison.Ordinal);
        }

        internal bool IsLiveClassMatch(ObjectId id)
        {
            // The erased check comes first and the DXF name is read from the id without opening
            // the object.
            return !id.IsErased && id.ObjectClass.DxfName == Str.GetString2775();
        }

        internal bool IsNotErased4(ObjectId id)
        {
            // Keeps ids of objects that are not erased, whatever their class.
            return !id.IsErased;
        }

        internal bool IsLineNamedE(KlLineRecord line)
        {
            return line.Name == Str.GetString3556();
        }

        internal bool IsLineNamedF(KlLineRecord line)
        {
            return line.Name == Str.GetString6284();
        }
    }
}
