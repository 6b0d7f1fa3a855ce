/*
 * Holds the small selector and predicate methods that LINQ queries in the AutoCAD commands use
 * over pole records, cable and trench segments, installation and BOM rows and split text lines,
 * plus a few routines that check the drawing and write reports. The static Func fields cache
 * delegates bound to the Instance methods the first time a query needs them (through ??=), so
 * later runs reuse the same delegate. RunEmptyCheck and WriteCountReport both read and rewrite the
 * report at EmptyReportPath, and WriteCountReport's verdict depends on what earlier runs appended.
 * RunTableExport and RunCableCheck build a DocTable inside a committed transaction and place it
 * only when it has rows beyond the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.En;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using Cl = Ixdavel.Core.Kl;

#pragma warning disable CA1416

namespace Ixdavel.Acad;

/// <summary>Команды AutoCAD.</summary>
public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Lazily filled delegate cache shared by every caller of this class; each field stays null
        /// until first use and then keeps pointing at the same Instance method.
        /// </summary>
        public static Func<string, string>? TrimFunc3;
        public static Func<string, bool>? ContainsKeywordFunc;
        public static Func<string, bool>? IsIntegerFunc;
        public static Func<int, int>? IdentityIntFunc;
        public static Func<ChecklistItem, int, string>? ChecklistLineFunc;
        public static Func<Cl.CableOccupancy, string>? CableNameFunc;

        internal string FormatCountEntryLower(KeyValuePair<string, string> pair) => pair.Key;

        internal string PairValue(KeyValuePair<string, string> pair) => pair.Value;

        /// <summary>
        /// String == compares ordinally, so case or culture differences make the item not match.
        /// </summary>
        internal bool MatchesKey(ReportItem item) => item.Key == StringTable.LoadString16931();

        /// <summary>
        /// Appends a check of the frames to the report: logged keyword lines, the integer reference
        /// numbers of all frames, and whether they form one unbroken run. Any exception is caught
        /// and recorded as a problem, so the report file is always rewritten.
        /// </summary>
        internal void RunEmptyCheck()
        {
            Database db = Doc.Database;
            // Seeding the builder with the existing file lets successive checks accumulate in one
            // report instead of replacing it.
            StringBuilder report = new(File.Exists(EmptyReportPath) ? File.ReadAllText(EmptyReportPath) : StringTable.GetString30());
            List<string> problems = [];
            try
            {
                ReferenceNameReader reader = new();
                // When the environment variable is unset the log is looked for in the system temp
                // folder.
                string logPath = Path.Combine(Environment.GetEnvironmentVariable(StringTable.UE()) ?? Path.GetTempPath(), StringTable.GetString10753());
                string log = File.Exists(logPath) ? File.ReadAllText(logPath) : StringTable.GetString30();
                // Split on '\n' leaves a trailing '\r' on CRLF logs, which TrimText2 removes
                // before the keyword filter runs.
                foreach (string line in log.Split('\n')
                    .Select(TrimFunc3 ??= Instance.TrimText2)
                    .Where(ContainsKeywordFunc ??= Instance.ContainsAnyKeyword)
                    .ToList())
                {
                    report.AppendLine(StringTable.LoadString16932() + line);
                }
                // The reader must carry the open transaction so ReadReferenceName can open each
                // frame; the using block disposes it, which aborts it if Commit was not reached.
                using (reader.Transaction = db.TransactionManager.StartTransaction())
                {
                    List<ObjectId> poles = GetFrameIds(db, reader.Transaction);
                    // Names that do not parse as integers are dropped here, so numbers can end up
                    // shorter than poles.
                    List<int> numbers = poles
                        .Select(reader.ReadReferenceName)
                        .Where(IsIntegerFunc ??= Instance.IsInteger)
                        .Select(SyncCallbacks.ParseCount ??= int.Parse)
                        .OrderBy(IdentityIntFunc ??= Instance.IdentityInt)
                        .ToList();
                    // True only when every frame has an integer name, none repeat, the list is
                    // non-empty and max - min + 1 equals the count: 3,4,5 gives 5-3+1=3 and
                    // passes, 3,5,6 gives 4 and fails.
                    bool consecutive = numbers.Count == poles.Count && numbers.Distinct().Count() == numbers.Count
                        && numbers.Count > 0 && numbers.Last() - numbers.First() + 1 == numbers.Count;
                    report.AppendLine($"{StringTable.LoadString16933()}{poles.Count}{StringTable.aeZ()}{_emptyNeed + 1}{StringTable.LoadString16934()}{string.Join(StringTable.GetString223(), numbers)}{StringTable.LoadString16935()}{consecutive}");
                    // The expected frame count is one more than _emptyNeed, for example _emptyNeed
                    // of 4 expects 5 frames.
                    if (poles.Count != _emptyNeed + 1)
                    {
                        problems.Add($"{StringTable.LoadString16936()}{poles.Count}{StringTable.aEg()}{_emptyNeed + 1}");
                    }
                    // These checks search the whole raw log, not only the filtered lines appended
                    // above.
                    if (!log.Contains(StringTable.LoadString16937()))
                    {
                        problems.Add(StringTable.LoadString16938());
                    }
                    if (!log.Contains(StringTable.LoadString16939()))
                    {
                        problems.Add(StringTable.LoadString16940());
                    }
                    if (!consecutive)
                    {
                        problems.Add(StringTable.LoadString16941());
                    }
                    reader.Transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // Concatenating the exception writes its ToString form, which includes the type,
                // message and stack trace.
                problems.Add(StringTable.LoadString16929() + ex);
            }
            // A problems line is added only on failure; this routine writes no explicit success
            // line.
            if (problems.Count > 0)
            {
                report.AppendLine(StringTable.LoadString16942() + string.Join(StringTable.Nm(), problems));
            }
            // The file is rewritten with the whole accumulated text, UTF-8 with a byte-order mark.
            File.WriteAllText(EmptyReportPath, report.ToString(), new UTF8Encoding(true));
        }

        /// <summary>
        /// Trim also strips the carriage return that remains after splitting CRLF text on '\n'.
        /// </summary>
        internal string TrimText2(string text) => text.Trim();

        /// <summary>
        /// True if the line contains any one of the three markers.
        /// </summary>
        internal bool ContainsAnyKeyword(string text) =>
            text.Contains(StringTable.LoadString16943()) || text.Contains(StringTable.LoadString16944()) || text.Contains(StringTable.aqA());

        /// <summary>
        /// int.TryParse accepts a leading sign and surrounding whitespace, so " -3" counts as an
        /// integer.
        /// </summary>
        internal bool IsInteger(string text) => int.TryParse(text, out _);

        /// <summary>
        /// Identity key so OrderBy sorts the numbers by their own value.
        /// </summary>
        internal int IdentityInt(int value) => value;

        /// <summary>
        /// Appends the current frame count against _emptyTotal, then a single verdict line: the
        /// success text when no problem was found, otherwise a prefix followed by every problem.
        /// </summary>
        internal void WriteCountReport()
        {
            Database db = Doc.Database;
            string text = File.Exists(EmptyReportPath) ? File.ReadAllText(EmptyReportPath) : StringTable.GetString30();
            StringBuilder report = new(text);
            List<string> problems = [];
            try
            {
                using Transaction tr = db.TransactionManager.StartTransaction();
                // Count must equal _emptyTotal exactly; any difference is one problem regardless
                // of direction.
                int count = GetFrameIds(db, tr).Count;
                report.AppendLine($"{StringTable.LoadString16945()}{count}{StringTable.akU()}{_emptyTotal}{StringTable.dd()}");
                if (count != _emptyTotal)
                {
                    problems.Add(StringTable.LoadString16946());
                }
                tr.Commit();
            }
            catch (Exception ex)
            {
                problems.Add(StringTable.LoadString16929() + ex);
            }
            // This test looks at the report text as it was read at the start, before this call
            // appended anything, and runs even when the transaction step failed.
            if (text.Contains(StringTable.LoadString16947()))
            {
                problems.Add(StringTable.LoadString16948());
            }
            report.AppendLine(problems.Count == 0 ? StringTable.Ur() : StringTable.US() + string.Join(StringTable.Nm(), problems));
            File.WriteAllText(EmptyReportPath, report.ToString(), new UTF8Encoding(true));
        }

        /// <summary>
        /// Selects the distance part of a (record, distance) pair, used as an ordering or summing
        /// key.
        /// </summary>
        internal double LabelText((EnPoleRecord, double) x) => x.Item2;

        internal double CalcLineName((EnPoleRecord, double) x) => x.Item2;

        /// <summary>
        /// Filters out null ObjectIds so later opens do not receive an empty id.
        /// </summary>
        internal bool IsValidId2(ObjectId id) => !id.IsNull;

        internal double CalcResultOf((EnPoleRecord, double) x) => x.Item2;

        internal int CableSectionMm2(Cl.CableSize size) => size.SectionMm2;

        internal int IdentityIndex(int value) => value;

        /// <summary>
        /// Numbering is 1-based: index 0 with text "A" becomes "1", the separator, then "A".
        /// </summary>
        internal string NumberedLine(string text, int index) => (index + 1).ToString() + StringTable.FM() + text;

        /// <summary>
        /// Uses the indexed Select overload, so items are numbered in the order the reference
        /// checklist lists them.
        /// </summary>
        internal void WriteChecklistSummary()
        {
            Report(StringTable.LoadString16949() + string.Join(StringTable.Text795(),
                PoleLayout.Reference.Checklist.Select(ChecklistLineFunc ??= Instance.FormatChecklistItem)));
        }

        internal string FormatChecklistItem(ChecklistItem item, int index) =>
            $"{index + 1}{StringTable.FM()}{item.Text}{StringTable.LoadString16950()}{item.Source}";

        internal string PoleNumber(EnPoleRecord p) => p.Number;

        /// <summary>
        /// Missing LampInfo falls back to StringTable.GetString30() instead of throwing.
        /// </summary>
        internal (string, double, string, string, string, string) PoleSpecTuple(EnPoleRecord p) =>
            (p.Series, p.HeightM, p.Bracket, p.Foundation, p.Panel, p.LampInfo?.Key ?? StringTable.GetString30());

        internal string PoleLabel(EnPoleRecord p) => p.Number;

        internal int PoleLampCount(EnPoleRecord p) => p.Lamps;

        internal bool IsNonEmpty(string text) => text.Length > 0;

        internal string IdentityText(string text) => text;

        /// <summary>
        /// Builds the pole table from the drawing under the loaded project settings and places it;
        /// a table with one row or fewer has no data rows, so the user is told and nothing is
        /// placed.
        /// </summary>
        internal void RunTableExport()
        {
            Document doc = Doc;
            Database db = doc.Database;
            ProjectSettings cfg = ProjectSettings.Load(db);
            DocTable t;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                t = BuildPoleTable(db, tr, cfg);
                tr.Commit();
            }
            if (t.Rows.Count <= 1)
            {
                Report(StringTable.LoadString16951());
                return;
            }
            PlaceDocTable(doc, cfg, t, StringTable.CGd(), null);
        }

        /// <summary>
        /// Selects lines whose layout data has an empty FromPole.
        /// </summary>
        internal bool HasNoFromPole(KlLineRecord s) => PoleLayout.Data(s).FromPole.Length == 0;

        internal double HasSpans((string, string, double) p) => p.Item3;

        internal double LabelText((string, string, double) p) => p.Item3;

        internal double SegmentCableM(PoleLayout.Segment s) => s.CableM;

        internal string FormatMeters2(double m) => App.Num(m, StringTable.eW());

        /// <summary>
        /// A null SeriesInfo counts as custom, since the missing Builtin flag defaults to false.
        /// </summary>
        internal bool IsCustomSeries(EnPoleRecord p) => !(p.SeriesInfo?.Builtin ?? false);

        internal string PoleLampKey(EnPoleRecord p) => p.LampInfo?.Key ?? StringTable.GetString30();

        /// <summary>
        /// Ordering key that puts groups with an empty key after all others when sorted ascending
        /// (1 versus 0).
        /// </summary>
        internal int GetGroupKey(IGrouping<string, EnPoleRecord> g) => g.Key.Length == 0 ? 1 : 0;

        internal int PoleLampsValue(EnPoleRecord p) => p.Lamps;

        internal bool HasSize(EnPoleRecord p) => p.SizeInfo != null;

        internal (string, double) SeriesHeightTuple(EnPoleRecord p) => (p.Series, p.HeightM);

        internal bool HasBracket(EnPoleRecord p) => p.Bracket.Length > 0;

        internal string PoleBracket(EnPoleRecord p) => p.Bracket;

        internal bool HasFoundation(EnPoleRecord p) => p.Foundation.Length > 0;

        internal string PoleFoundation(EnPoleRecord p) => p.Foundation;

        internal bool HasPanel(EnPoleRecord p) => p.Panel.Length > 0;

        internal string PolePanel(EnPoleRecord p) => p.Panel;

        /// <summary>
        /// Wire length is lamps × (height + bracket reach + reserve); for 2 lamps, 10 m height, 1.5
        /// m reach and a 0.5 m reserve that is 2 × 12 = 24 m. A missing bracket contributes no
        /// reach.
        /// </summary>
        internal double PoleWireLengthM(EnPoleRecord p) =>
            p.Lamps * (p.HeightM + (p.BracketInfo?.ReachM ?? 0) + PoleLayout.Reference.PoleWireReserveM);

        internal bool HasSizeRecord(EnPoleRecord p) => p.SizeInfo != null;

        internal (string, double) SeriesHeightKey(EnPoleRecord p) => (p.Series, p.HeightM);

        /// <summary>
        /// The (series, height) group is labelled with the Mark of its first record, so records in
        /// one group are expected to share a mark.
        /// </summary>
        internal string GetGroupKey(IGrouping<(string, double), EnPoleRecord> g) => g.First().Mark;

        internal bool HasBracketText(EnPoleRecord p) => p.Bracket.Length > 0;

        internal string BracketText(EnPoleRecord p) => p.Bracket;

        internal string CountOfGroup(IGrouping<string, EnPoleRecord> g) => g.Key;

        internal bool NameStartsWithPrefix(InstallationRow row) => row.Name.StartsWith(StringTable.aFu(), StringComparison.Ordinal);

        internal bool HasFoundationText(EnPoleRecord p) => p.Foundation.Length > 0;

        internal string FoundationText(EnPoleRecord p) => p.Foundation;

        internal string GroupKeyText(IGrouping<string, EnPoleRecord> g) => g.Key;

        internal bool HasPanelText(EnPoleRecord p) => p.Panel.Length > 0;

        internal string PanelText(EnPoleRecord p) => p.Panel;

        internal string FirstInGroup(IGrouping<string, EnPoleRecord> g) => g.Key;

        internal int SegmentSection(PoleLayout.Segment s) => s.Section;

        internal double SegmentCableLength(PoleLayout.Segment s) => s.CableM;

        /// <summary>
        /// Same flow as RunTableExport but for cables; it stops silently if EnsureMetersPerUnit
        /// reports that the drawing unit scale is not usable.
        /// </summary>
        internal void RunCableCheck()
        {
            Document doc = Doc;
            Database db = doc.Database;
            ProjectSettings cfg = ProjectSettings.Load(db);
            if (!EnsureMetersPerUnit(cfg))
            {
                return;
            }
            DocTable t;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                t = BuildCableTable(db, tr, cfg);
                tr.Commit();
            }
            if (t.Rows.Count <= 1)
            {
                Report(StringTable.LoadString16952());
                return;
            }
            PlaceDocTable(doc, cfg, t, StringTable.CGE(), null);
        }

        internal string FirstComponent((EnPoleRecord, double) p) => p.Item1.Number;

        internal string GetCalcLineName((EnPoleRecord, double) p) => p.Item1.Number;

        /// <summary>
        /// Both conditions must hold: exactly two lamps and a Mark equal to the given string.
        /// </summary>
        internal bool FirstItemMatches((EnPoleRecord, double) p) =>
            p.Item1.Lamps == 2 && p.Item1.Mark == StringTable.LoadString16953();

        internal string DescribeCountedItem((EnPoleRecord, double) p) =>
            p.Item1.Mark + StringTable.Text775() + p.Item1.Lamps.ToString();

        internal string FirstItemIsBql((EnPoleRecord, double) p) => p.Item1.Phase;

        /// <summary>
        /// Treats a value as 160 when it lies within 1e-9, avoiding exact floating-point
        /// comparison.
        /// </summary>
        internal bool IsNear160(double q) => Math.Abs(q - 160) < 1e-9;

        internal string GetInstallationName((EnPoleRecord, double) p) => p.Item1.Phase;

        internal double SegmentPlanM(PoleLayout.Segment s) => s.PlanM;

        internal double SegmentPlanLength(PoleLayout.Segment s) => s.PlanM;

        internal string HeadColumnsAllMatch((EnPoleRecord, double) p) => p.Item1.Number;

        internal string HasTagKindX((EnPoleRecord, double) p) => p.Item1.Number;

        internal string PoleCode(EnPoleRecord p) => p.Number;

        internal string PoleReference(EnPoleRecord p) => p.Number;

        internal string JoinFields2(string[] cols) => string.Join(StringTable.eu(), cols);

        /// <summary>
        /// Parses with the App.Ru format provider, so decimal separators follow that culture rather
        /// than the current one.
        /// </summary>
        internal double ParseInvariantDouble(string text) => double.Parse(text, App.Ru);

        /// <summary>
        /// These column helpers index cols[0] without a length check, so each row must have at
        /// least one field.
        /// </summary>
        internal bool FirstFieldNonEmpty(string[] cols) => cols[0].Length > 0;

        internal string FirstField(string[] cols) => cols[0];

        internal bool FirstFieldNotDefault(string[] cols) => cols[0] != StringTable.asQ();

        /// <summary>
        /// Standard means Z of 10 and a tilt of 15 degrees, both within 1e-9.
        /// </summary>
        internal bool IsStandardLamp(LampPlace lamp) => Math.Abs(lamp.Z - 10) < 1e-9 && Math.Abs(lamp.TiltDeg - 15) < 1e-9;

        internal bool HasStandardHeight(LampPlace lamp) => Math.Abs(lamp.Z - 10) < 1e-9;

        internal bool FirstFieldHasPrefix2(string[] cols) => cols[0].StartsWith(StringTable.Clz(), StringComparison.Ordinal);

        internal bool ContainsBothMarkers(string text) =>
            text.Contains(StringTable.LoadString16954()) && text.Contains(StringTable.LoadString16955());

        internal string FirstFieldValue(string[] cols) => cols[0];

        internal IEnumerable<InstallationRow> InstallationRows(InstallationInfo info) => info.Rows;

        internal bool IsPrefixedRow(InstallationRow row) =>
            row.Name.StartsWith(StringTable.qp(), StringComparison.Ordinal) || row.Name.StartsWith(StringTable.LookupString16335(), StringComparison.Ordinal);

        internal string InstallationRowName(InstallationRow row) => row.Name;

        internal bool IsPrefixedNotRank16(InstallationRow row) =>
            row.Name.StartsWith(StringTable.qp(), StringComparison.Ordinal) && row.Rank != 16;

        /// <summary>
        /// A null Qty counts as 0; when Unit equals StringTable.Pg() the value is multiplied by
        /// 1000, so 2.5 becomes 2500, otherwise it is left unchanged.
        /// </summary>
        internal double QuantityInMm(InstallationRow row) =>
            row.Qty.GetValueOrDefault() * (row.Unit == StringTable.Pg() ? 1000 : 1);

        internal bool HasDisplayPrefix(InstallationRow row) => row.Name.StartsWith(StringTable.bhu(), StringComparison.Ordinal);

        internal double QuantityValue(InstallationRow row) => row.Qty.GetValueOrDefault();

        /// <summary>
        /// Level-1 rows and rank-16 rows are excluded even when the name prefix matches.
        /// </summary>
        internal bool IsBomPrefixRow(BomRow row) =>
            row.Level != 1 && row.Name.StartsWith(StringTable.qp(), StringComparison.Ordinal) && row.Rank != 16;

        internal double BomQuantityMm(BomRow row) => row.Qty * (row.Unit == StringTable.Pg() ? 1000 : 1);

        internal double BomQuantityScaled(BomRow row) => row.Qty * (row.Unit == StringTable.Pg() ? 1000 : 1);

        internal string FormatDouble(double value) => value.ToString(StringTable.GetString342());

        internal string LineName2(KlLineRecord s) => s.Name;

        internal string IdentityString(string text) => text;

        internal bool IsSeriesOfKind(PoleSeries series) => series.Kind == StringTable.ary();

        internal bool HasSpecificNumber(EnPoleRecord p) => p.Number == StringTable.aTW();

        /// <summary>
        /// The tolerance is a 10×10 square around (0, -60): each axis is checked separately against
        /// 5.
        /// </summary>
        internal bool IsNearOrigin(LampPlace lamp) => Math.Abs(lamp.X - 0) < 5 && Math.Abs(lamp.Y + 60) < 5;

        internal bool IsNearOriginPoint(LampPlace lamp) => Math.Abs(lamp.X - 0) < 5 && Math.Abs(lamp.Y + 60) < 5;

        internal bool NumberStartsWithPrefix(EnPoleRecord p) => p.Number.StartsWith(StringTable.LoadString16956(), StringComparison.Ordinal);

        internal string LineNameOf3(KlLineRecord s) => s.Name;

        internal ObjectId LineId(KlLineRecord s) => s.Id;

        internal bool HasLineName(Cl.SectionCable c) => c.LineName == StringTable.asb();

        internal string SectionLineName(Cl.SectionCable c) => c.LineName;

        internal string SectionLine(Cl.SectionCable c) => c.LineName;

        internal string OccupancyLineName2(Cl.CableOccupancy c) => c.LineName;

        /// <summary>
        /// Reads cols[3] without a guard, so rows need at least four fields.
        /// </summary>
        internal bool FieldThreeMatches(string[] cols) =>
            cols[3].Contains(StringTable.LoadString16957()) || cols[3].Contains(StringTable.LoadString16958()) || cols[3].Contains(StringTable.LoadString16959());

        internal double TrenchDigM3(Cl.TrenchSegment s) => s.DigM3;

        internal bool ContainsAnyLabel(string text) => text.Contains(StringTable.aUs()) || text.Contains(StringTable.aUT());

        internal bool ContainsAnyCode(string text) => text.Contains(StringTable.aUy()) || text.Contains(StringTable.aUz());

        /// <summary>
        /// Keys trench records by the handle string CableLayout.HandleOf gives for the record's id.
        /// </summary>
        internal string TrenchRecordKey(TrenchRecord r) => CableLayout.HandleOf(r.Id);

        /// <summary>
        /// Requires both the given kind and a Reserve of exactly 1.
        /// </summary>
        internal bool IsReserveMark(LayingMark m) => m.Kind == StringTable.agV() && m.Reserve == 1;

        internal bool IsStreetMark(LayingMark m) => m.Street;

        /// <summary>
        /// HasMarkedColumns is consulted only when cols[1] is not the exact value, because ||
        /// short-circuits.
        /// </summary>
        internal bool IsLayingRowA(string[] cols) =>
            cols[2] == StringTable.aXS() && (cols[1] == StringTable.BFf() || HasMarkedColumns(cols));

        internal bool IsTrenchRowPrefix(string[] cols) =>
            cols[3].StartsWith(StringTable.LoadString16960(), StringComparison.Ordinal) && HasMarkedColumns(cols);

        internal bool IsLayingRowAlt(string[] cols) =>
            cols[2] == StringTable.aXS() && (cols[1] == StringTable.BFf() || HasMarkedColumns(cols));

        internal string FormatRowKey2(string[] cols) => StringTable.LoadString11233() + cols[1] + StringTable.mV() + cols[3];

        internal ObjectId LineIdOf(KlLineRecord s) => s.Id;

        /// <summary>
        /// Column 2 must match; then column 1 may equal the value exactly, or column 1 or 3 may
        /// contain either of the two fragments.
        /// </summary>
        internal bool IsLayingRowComplex(string[] cols) =>
            cols[2] == StringTable.aXS() && (cols[1] == StringTable.BFf()
                || cols[1].Contains(StringTable.LoadString16961()) || cols[1].Contains(StringTable.LoadString16962())
                || cols[3].Contains(StringTable.LoadString16961()) || cols[3].Contains(StringTable.LoadString16962()));

        internal string FormatRowPair(string[] cols) => cols[1] + StringTable.mV() + cols[3];

        internal bool ContainsBothFragments(string text) => text.Contains(StringTable.aVL()) && text.Contains(StringTable.LoadString16963());

        internal string DimensionTextOf(RotatedDimension d) => d.DimensionText;

        internal string MTextContents(MText m) => m.Contents;

        internal string PairCaption(KlSection.Pair p) =>
            $"{p.Caption}{StringTable.GetString53()}{(p.Left ? StringTable.BdZ() : StringTable.Bdy())}{StringTable.GetString53()}{p.AxisMm.ToString(StringTable.GetString342())}";

        internal bool ContainsCode(string text) => text.Contains(StringTable.LoadString16964());

        internal bool ContainsSecondCode(string text) => text.Contains(StringTable.LoadString16965());

        /// <summary>
        /// Strings of 120 characters or fewer are returned as given; longer ones keep their first
        /// 120.
        /// </summary>
        internal string TruncateTo120(string text)
        {
            if (text.Length <= 120)
            {
                return text;
            }
            return text.Substring(0, 120);
        }

        internal int TrenchSlot(Cl.TrenchSegment s) => s.Slot;

        /// <summary>
        /// Slot is zero-based, so the display adds 1: slot 0 shows as 1.
        /// </summary>
        internal string FormatSectionName(Cl.TkSection s) => $"{s.Name}{StringTable.alZ()}{s.Slot + 1}";

        internal string RotatedDimensionText(RotatedDimension d) => d.DimensionText;

        internal string PairLabel(KlSection.Pair p) =>
            $"{p.Caption}{StringTable.GetString53()}{(p.Left ? StringTable.BdZ() : StringTable.Bdy())}{StringTable.GetString53()}{p.AxisMm.ToString(StringTable.GetString342())}";

        internal int TkSectionSlot(Cl.TkSection s) => s.Slot;

        internal string TkSectionName2(Cl.TkSection s) => s.Name;

        /// <summary>
        /// Compares the DXF class name taken from the id itself, so the object does not have to be
        /// opened.
        /// </summary>
        internal bool IsDxfClass2(ObjectId id) => id.ObjectClass.DxfName == StringTable.awb();

        internal string MTextPlain(MText m) => m.Text;

        /// <summary>
        /// Removes every occurrence of the given substring before parsing; unparsable text returns
        /// -1, which matches a real parsed -1.
        /// </summary>
        internal int ParseIntOrMinusOne(string text)
        {
            if (!int.TryParse(text.Replace(StringTable.Bvn(), StringTable.GetString30()), out int value))
            {
                return -1;
            }
            return value;
        }

        internal int IdentityNumber(int value) => value;

        /// <summary>
        /// Counts cables by distinct LineId, so several occupancies of one line in the segment
        /// count once.
        /// </summary>
        internal int CountDistinctCables(Cl.TrenchSegment s) =>
            s.Cables.Select(CableNameFunc ??= Instance.OccupancyLineId).Distinct().Count();

        internal string OccupancyLineId(Cl.CableOccupancy c) => c.LineId;

        internal bool RemarkHasKeywords(Remark m) =>
            m.Text.Contains(StringTable.GetString16694()) && m.Text.Contains(StringTable.LoadString16966());

        internal bool RemarkStartsWith(Remark m) =>
            (m.Text.StartsWith(StringTable.LoadString16967()) || m.Text.StartsWith(StringTable.LoadString16968()))
            && m.Text.Contains(StringTable.LoadString16966());

        /// <summary>
        /// Checks the length before reading cols[5], so short rows simply return false.
        /// </summary>
        internal bool FieldSixContains(string[] cols) => cols.Length > 5 && cols[5].Contains(StringTable.LoadString16969());

        /// <summary>
        /// Shows the slot 1-based, followed by the type title, width, trench depth and the depth in
        /// metres.
        /// </summary>
        internal string FormatTrenchSummary(Cl.TrenchSegment s) =>
            $"{s.Slot + 1}{StringTable.mV()}{s.TypeTitle}{StringTable.GetString53()}{s.WidthMm}{StringTable.GetString343()}{s.TrenchDepthMm}{StringTable.GetString223()}{s.DepthM.ToString(StringTable.qB())}{StringTable.SU()}";

        /// <summary>
        /// DepthM is compared against 0.999999999 so a depth of 1 m that picked up floating-point
        /// error still passes.
        /// </summary>
        internal bool IsBaseTrench(Cl.TrenchSegment s) =>
            s.BaseType != null && s.DepthM >= 0.999999999 && s.TypeTitle.EndsWith(StringTable.LoadString16969());

        internal bool ContainsBothPhrases(string text) =>
            text.Contains(StringTable.LoadString16970()) && (text.Contains(StringTable.LoadString16971()) || text.Contains(StringTable.LoadString16972()));

        /// <summary>
        /// Scans only interior vertices, keeping the first and last, and removes just the first one
        /// whose X lies within 0.5 of 50.
        /// </summary>
        internal void RemoveMidVertexNear50(Polyline pl)
        {
            for (int i = 1; i < pl.NumberOfVertices - 1; i++)
            {
                if (Math.Abs(pl.GetPoint2dAt(i).X - 50) < 0.5)
                {
                    pl.RemoveVertexAt(i);
                    return;
                }
            }
        }

        internal bool DoesNotContainCode(string text) => !text.Contains(StringTable.bCY());

        /// <summary>
        /// Raises by 1 unit the Y of the vertex FindVertexIndexAtX finds near X = 60, leaving its X
        /// unchanged.
        /// </summary>
        internal void NudgeVertex(Polyline pl)
        {
            int x = FindVertexIndexAtX(pl, 60);
            Point2d v = pl.GetPoint2dAt(x);
            pl.SetPointAt(x, new Point2d(v.X, v.Y + 1));
        }

        /// <summary>
        /// Removes the vertex FindVertexIndexAtX returns for X = 60.
        /// </summary>
        internal void RemoveMidVertex(Polyline pl) => pl.RemoveVertexAt(FindVertexIndexAtX(pl, 60));

        internal string HasSpans((KlLineRecord, double, double, double) m) => m.Item1.Name;

        /// <summary>
        /// Drops Z to get a plan point.
        /// </summary>
        internal Point2d ToPoint2d3(Point3d p) => new(p.X, p.Y);

        internal bool ContainsMarker(string text) => text.Contains(StringTable.aVL());

        /// <summary>
        /// Formats the span as its start and end positions, both with the same StringTable.eX()
        /// format.
        /// </summary>
        internal string DescribeLayingSpan(Cl.LayingSpan s) =>
            s.FromM.ToString(StringTable.eX()) + StringTable.td() + s.ToM.ToString(StringTable.eX());
    }
}
