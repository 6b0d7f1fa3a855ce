/*
 * Small predicates, selectors, projections and formatters, each written as a method so it can be
 * passed as a delegate to LINQ calls over one-line-diagram and cable-route data. The inputs
 * include substation results, feeder columns, trench segments, obstacle checks, installation rows
 * and raw split records (string[]). Most members read one or two fields and compare them with text
 * fetched from StringTable on every call, using ordinal, case-sensitive prefix tests. Five static
 * fields cache delegates that PickLongestPiece, HasTaggedField and HasInfoTitleOrRow create on
 * first use with ??=. After that, every DelegateCache instance reuses those same delegates, which
 * are bound to Instance. Record predicates index fixed array positions, so a shorter array throws
 * IndexOutOfRangeException.
 */
#nullable enable
namespace Ixdavel.Acad;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using StringTable = global::App.Text.StringTable;

public partial class Commands
{
	private sealed partial class DelegateCache
	{
		/// <summary>
		/// Holds the IsLongLayingPiece delegate. It is null until the first PickLongestPiece call
		/// creates it, and it is reused from then on.
		/// </summary>
		public static Func<LinePiece, bool>? LongPieceFilter;
		/// <summary>
		/// Holds the length selector that PickLongestPiece orders by. It is created lazily in the
		/// same way as LongPieceFilter.
		/// </summary>
		public static Func<LinePiece, double>? PieceLengthSelector;
		/// <summary>
		/// Holds the first-tag test used by HasTaggedField. It is filled on the first call.
		/// </summary>
		public static Func<string, bool>? ContainsRouteTagFilter;
		public static Func<string, bool>? ContainsBjmTagFilter;
		/// <summary>
		/// Holds the row-name prefix test used by HasInfoTitleOrRow. It is only created once a
		/// title fails the marker check.
		/// </summary>
		public static Func<InstallationRow, bool>? HasDbpRowFilter;

		internal bool IsSectionOne(KtpSectionLoad load) => load.Section == 1;

		/// <summary>
		/// An empty array throws here, because index 0 is read without a length check.
		/// </summary>
		internal bool IsFirstFieldMatch(string[] fields) => fields[0] == StringTable.GetString2420();

		internal bool SecondFieldStartsWith(string[] fields) => fields[1].StartsWith(StringTable.LoadString17119(), StringComparison.Ordinal);

		/// <summary>
		/// Because of short-circuit evaluation, fields[1] is read only when the first field
		/// matches. A one-element array with a different first field therefore returns false rather
		/// than throwing.
		/// </summary>
		internal bool IsFirstAndSecondPrefix(string[] fields) =>
			fields[0] == StringTable.GetString2424() && fields[1].StartsWith(StringTable.LoadString17120(), StringComparison.Ordinal);

		/// <summary>
		/// Joins every field with a separator taken from the table. An empty array gives an empty
		/// string.
		/// </summary>
		internal string JoinFields(string[] fields) => string.Join(StringTable.GetString150(), fields);

		internal bool HasNoExisting(SubstationResult result) => result.Existing is null;

		/// <summary>
		/// The 1e-09 tolerance absorbs floating-point rounding. For example, Total 100 with BusKw
		/// 100.0000000001 passes, but BusKw 100.001 fails.
		/// </summary>
		internal bool BusWithinTotal(SubstationResult result) => result.BusKw <= result.Total.Kw + 1e-09;

		internal string DescribeCheck(SubstationResult result) => result.Name + StringTable.GetString1342() + result.Check.Value;

		/// <summary>
		/// Builds a single line of text: the name, then the total, existing and bus kW, then the
		/// check value, each preceded by its own label from the table.
		/// </summary>
		internal string FormatSubstationSummary(SubstationResult result)
		{
			// The format is fetched once, so all three kW values are printed with the same
			// pattern.
			string format = StringTable.GetString1718();
			return result.Name
				+ StringTable.LoadString17121() + result.Total.Kw.ToString(format)
				+ StringTable.LoadString17122() + result.ExistingKw.ToString(format)
				+ StringTable.LoadString17123() + result.BusKw.ToString(format)
				+ StringTable.LoadString17124() + result.Check.Value;
		}

		/// <summary>
		/// Returns the list itself typed as a sequence, with no copy. Changes to the list are
		/// visible to anyone enumerating the result.
		/// </summary>
		internal IEnumerable<double?> AsSections(List<double?> values) => values;

		internal bool HasGenerator(RuSource source) => source.IsGenerator;

		internal bool IsGenerating(RuSource source) => source.IsGenerator;

		internal bool IsGeneratorLink(RuSource source) => source.IsGenerator;

		/// <summary>
		/// A null value becomes a placeholder text from the table. A non-null value is formatted
		/// through App.Num with a fixed pattern.
		/// </summary>
		internal string FormatOptionalNumber(double? value) =>
			value.HasValue ? App.Num(value.Value, StringTable.GetString512()) : StringTable.GetString2398();

		/// <summary>
		/// AutoCAD's Table derives from BlockReference, so this filter drops table entities from a
		/// block-reference sequence.
		/// </summary>
		internal bool IsNotTable(BlockReference block) => block is not Table;

		internal string BlockName(BlockReference block) => block.Name;

		internal string GetMTextContent(MText text) => text.Text;

		/// <summary>
		/// Feeder.Protection is dereferenced only for columns whose Kind matches the first string.
		/// Columns of any other kind are rejected without touching the feeder.
		/// </summary>
		internal bool IsProtectedFeederColumn(KtpColumn column) =>
			column.Kind == StringTable.GetString4019() && column.Feeder.Protection.Kind != StringTable.GetString4590();

		internal string DescribeColumnPosition(KtpColumn column) => column.Kind + StringTable.GetString2250() + column.Pos;

		internal string PassThroughText4(string text) => text;

		/// <summary>
		/// Replaces one table substring in the group key, then appends a separator and the number
		/// of items. Count() enumerates the whole group.
		/// </summary>
		internal string CountOfGroup(IGrouping<string, string> group) =>
			group.Key.Replace(StringTable.GetString11553(), StringTable.GetString30()) + StringTable.GetString343() + group.Count().ToString();

		internal bool StartsWithAnyPrefix(string text) =>
			text.StartsWith(StringTable.LoadString17125(), StringComparison.Ordinal) || text.StartsWith(StringTable.LoadString17126(), StringComparison.Ordinal);

		internal bool HasColumnKind(KtpColumn column) => column.Kind == StringTable.LoadString17127();

		internal bool IsColumnSectionOne(KtpColumn column) => column.Section == 1;

		internal bool IsSectionOneColumn(KtpColumn column) => column.Section == 1;

		/// <summary>
		/// ReserveA is nullable, and a null value compared with 250 yields false. A column
		/// qualifies only when it is in section 2 and its reserve is exactly 250.
		/// </summary>
		internal bool HasReserve250InSection2(KtpColumn column) => column.Section == 2 && column.ReserveA == 250;

		/// <summary>
		/// Produces the position, a separator, and the reserve formatted like FormatOptionalNumber,
		/// with a placeholder when the reserve is null.
		/// </summary>
		internal string DescribeReserve(KtpColumn column)
		{
			string reserve = column.ReserveA.HasValue
				? App.Num(column.ReserveA.Value, StringTable.GetString512())
				: StringTable.GetString2398();
			return column.Pos + StringTable.GetString1704() + reserve;
		}

		internal bool StartsWithPrimaryPrefix(string text) => text.StartsWith(StringTable.LoadString17125(), StringComparison.Ordinal);

		internal bool StartsWithSecondaryPrefix(string text) => text.StartsWith(StringTable.GetString6481(), StringComparison.Ordinal);

		/// <summary>
		/// Rejects exactly two band keys. Any other key, including null, passes.
		/// </summary>
		internal bool IsNotExcludedBand(KtpBand band)
		{
			string key = band.Key;
			return !(key == StringTable.Text1030() || key == StringTable.LoadString17128());
		}

		/// <summary>
		/// Returns the hexadecimal handle text of the ObjectId. The string part of the pair is
		/// ignored.
		/// </summary>
		internal string FirstComponent((ObjectId, string) entry) => entry.Item1.Handle.ToString();

		internal bool StartsWithTertiaryPrefix(string text) => text.StartsWith(StringTable.LoadString17129(), StringComparison.Ordinal);

		internal string GetCalcLineName((ObjectId, string) entry) => entry.Item2;

		internal bool FirstItemMatches((ObjectId, string) entry) => entry.Item2.StartsWith(StringTable.LoadString17130(), StringComparison.Ordinal);

		/// <summary>
		/// Subtracts two from the table's row count. For example, 10 rows give 8, and a table with
		/// fewer than two rows gives a negative number.
		/// </summary>
		internal int RowCountExcludingHeaders(Table table) => table.Rows.Count - 2;

		internal bool MTextEquals(MText text) => text.Text == StringTable.LoadString17131();

		/// <summary>
		/// Both conditions must hold: the entity is not a Table and its block name equals one table
		/// string exactly.
		/// </summary>
		internal bool IsNamedBlockNotTable(BlockReference block) => block is not Table && block.Name == StringTable.LoadString17132();

		/// <summary>
		/// LastIndexOf returns -1 when there is no colon, so the text comes back whole. "a:b:c"
		/// gives "c", and a text ending in a colon gives an empty string.
		/// </summary>
		internal string TextAfterColon(string text) => text.Substring(text.LastIndexOf(':') + 1);

		internal double SegmentLength2(Ixdavel.Core.Kl.TrenchSegment segment) => segment.LengthM;

		internal bool IsLayingRequest(Ixdavel.Core.Kl.LayingCondition condition) => condition.Request.Laying == StringTable.GetString6016();

		internal double SectionFromM(Ixdavel.Core.Kl.TkSection section) => section.FromM;

		internal double SectionLength2(Ixdavel.Core.Kl.TkSection section) => section.LengthM;

		/// <summary>
		/// Prints the name, a separator, and FromM and ToM with one shared format.
		/// DescribeSectionRange produces identical output.
		/// </summary>
		internal string FormatSectionRange4(Ixdavel.Core.Kl.TkSection section) =>
			section.Name + StringTable.GetString53() + section.FromM.ToString(StringTable.GetString514())
			+ StringTable.GetString2035() + section.ToM.ToString(StringTable.GetString514());

		internal string DescribeSectionRange(Ixdavel.Core.Kl.TkSection section) =>
			section.Name + StringTable.GetString53() + section.FromM.ToString(StringTable.GetString514())
			+ StringTable.GetString2035() + section.ToM.ToString(StringTable.GetString514());

		internal bool IsLayingMarkOfKind(LayingMark mark) => mark.Kind == StringTable.GetString6016();

		internal string SecondField(string[] fields) => fields[1];

		internal bool IsSecondFieldEqual(string[] fields) => fields[1] == StringTable.GetString13223();

		internal string JoinWithSeparator(string[] fields) => string.Join(StringTable.GetString1377(), fields);

		/// <summary>
		/// Needs at least nine fields. Record type, field 6 and a marker inside field 8 must all
		/// match.
		/// </summary>
		internal bool IsMatchingRecordWithDim(string[] fields) =>
			fields[1] == StringTable.GetString3477() && fields[6] == StringTable.GetString13() && fields[8].Contains(StringTable.LoadString17133());

		/// <summary>
		/// This covers records whose type is anything other than the one above and whose field 8
		/// begins with the same marker that IsMatchingRecordWithDim looks for inside field 8.
		/// </summary>
		internal bool IsOtherRecordStartingDim(string[] fields) =>
			fields[1] != StringTable.GetString3477() && fields[8].StartsWith(StringTable.LoadString17133(), StringComparison.Ordinal);

		internal bool Field8ContainsAny(string[] fields) =>
			fields[8].Contains(StringTable.LoadString17134()) || fields[8].Contains(StringTable.LoadString17135());

		internal string JoinRecordFields(string[] fields) => string.Join(StringTable.GetString1377(), fields);

		internal IEnumerable<InstallationRow> GetInstallationRows2(InstallationInfo info) => info.Rows;

		internal bool HasCthPrefixName(InstallationRow row) => row.Name.StartsWith(StringTable.GetString12806(), StringComparison.Ordinal);

		/// <summary>
		/// Qty is nullable, and a null Qty prints as an empty string between the separators.
		/// </summary>
		internal string DescribeInstallationRow(InstallationRow row) =>
			row.Name + StringTable.GetString1342() + row.Qty.ToString() + StringTable.GetString1344() + row.Note;

		internal bool SecondFieldContainsAny(string[] fields) =>
			fields[1].Contains(StringTable.LoadString17136()) || fields[1].Contains(StringTable.GetString13261());

		/// <summary>
		/// Field 3 is printed before field 2 in the output.
		/// </summary>
		internal string FormatRecordFields(string[] fields) =>
			fields[1] + StringTable.GetString1344() + fields[3] + StringTable.GetString53() + fields[2];

		internal ObjectId GetPipeRunId(CableLayout.PipeRun run) => run.Line.Id;

		/// <summary>
		/// Keeps only the long pieces of the layout, orders them by length from longest down, and
		/// takes the first. OrderByDescending is stable, so on equal lengths the earlier piece
		/// wins. When nothing qualifies the piece is null, and the layout is still returned
		/// alongside it so HasSpans can filter afterwards.
		/// </summary>
		internal (LineLayout, LinePiece?) PickLongestPiece(LineLayout layout)
		{
			LinePiece? longest = layout.Pieces
				.Where(LongPieceFilter ??= new Func<LinePiece, bool>(Instance.IsLongLayingPiece))
				.OrderByDescending(PieceLengthSelector ??= new Func<LinePiece, double>(Instance.PieceLength2))
				.FirstOrDefault();
			return (layout, longest);
		}

		/// <summary>
		/// The span must be strictly longer than 16 and the laying kind must match. FromM 10 with
		/// ToM 26 gives exactly 16 and is excluded; ToM 26.5 is kept.
		/// </summary>
		internal bool IsLongLayingPiece(LinePiece piece) => piece.Laying.Kind == StringTable.GetString4877() && piece.ToM - piece.FromM > 16d;

		internal double PieceLength2(LinePiece piece) => piece.ToM - piece.FromM;

		/// <summary>
		/// True only for tuples where PickLongestPiece found a qualifying piece.
		/// </summary>
		internal bool HasSpans((LineLayout, LinePiece?) entry) => entry.Item2 != null;

		internal bool IsStreetMark2(LayingMark mark) => mark.Street;

		internal bool HasBaseType(Ixdavel.Core.Kl.TrenchSegment segment) => segment.BaseType is not null;

		internal double SegmentFromM(Ixdavel.Core.Kl.TrenchSegment segment) => segment.FromM;

		internal bool DeepWhyContains(Ixdavel.Core.Kl.TrenchSegment segment) => segment.DeepWhy.Contains(StringTable.LoadString17137());

		internal double SegmentLengthValue(Ixdavel.Core.Kl.TrenchSegment segment) => segment.LengthM;

		/// <summary>
		/// Needs at least fourteen fields, since field 13 is read. The checks run in order and stop
		/// at the first failure.
		/// </summary>
		internal bool IsCompleteRecordRow(string[] fields) =>
			fields[5].EndsWith(StringTable.LoadString16969(), StringComparison.Ordinal)
			&& fields[7] == StringTable.LoadString17138()
			&& fields[13].Contains(StringTable.LoadString17139());

		internal bool IsAlternateRecordRow(string[] fields) =>
			fields[5].EndsWith(StringTable.LoadString16969(), StringComparison.Ordinal)
			&& fields[13].Contains(StringTable.LoadString17140())
			&& fields[13].Contains(StringTable.LoadString17141());

		/// <summary>
		/// Both tags must appear, though possibly in different fields. When no field has the first
		/// tag, the second scan is skipped and the method returns false.
		/// </summary>
		internal bool HasTaggedField(string[] fields)
		{
			if (fields.Any(ContainsRouteTagFilter ??= new Func<string, bool>(Instance.ContainsRouteTag)))
			{
				return fields.Any(ContainsBjmTagFilter ??= new Func<string, bool>(Instance.ContainsBjmTag));
			}
			return false;
		}

		internal bool ContainsRouteTag(string text) => text.Contains(StringTable.LoadString17142());

		internal bool ContainsBjmTag(string text) => text.Contains(StringTable.GetString9124());

		internal bool Field5ContainsDir(string[] fields) => fields[5].Contains(StringTable.LoadString17143());

		internal string JoinFieldsBySeparator(string[] fields) => string.Join(StringTable.GetString1377(), fields);

		internal bool HasSecondaryHeader(string text) => text.StartsWith(StringTable.LoadString17144(), StringComparison.Ordinal);

		internal bool IsStreetLayingMark(LayingMark mark) => mark.Street;

		/// <summary>
		/// Uses fields 8, 9 and 10 plus the last field. The array must hold at least eleven
		/// entries.
		/// </summary>
		internal string FormatRecordSummary(string[] fields) =>
			fields[8] + StringTable.GetString53() + fields[9] + StringTable.GetString1377()
			+ fields[10] + StringTable.GetString1377() + fields[fields.Length - 1];

		internal bool SecondFieldStartsWithDis(string[] fields) => fields[1].StartsWith(StringTable.LoadString17145(), StringComparison.Ordinal);

		internal IEnumerable<InstallationRow> ListInstallationRows(InstallationInfo info) => info.Rows;

		internal bool IsDesignatedRow(InstallationRow row) =>
			row.Name.StartsWith(StringTable.GetString1747(), StringComparison.Ordinal)
			&& row.Designation.StartsWith(StringTable.LoadString17146(), StringComparison.Ordinal);

		/// <summary>
		/// Multiplies the quantity by 1000 when the unit equals one table string, and by 1
		/// otherwise. A null Qty counts as 0, and a Qty of 3 with the matching unit gives 3000.
		/// </summary>
		internal double ComputeQuantityInMm(InstallationRow row) =>
			row.Qty.GetValueOrDefault() * (row.Unit == StringTable.GetString1573() ? 1000 : 1);

		internal IEnumerable<Ixdavel.Core.Kl.CableOccupancy> GetCableOccupancies(Ixdavel.Core.Kl.TrenchSegment segment) => segment.Cables;

		internal int GetOccupancyCount(Ixdavel.Core.Kl.CableOccupancy occupancy) => occupancy.Count;

		internal bool StartsWithDit(string text) => text.StartsWith(StringTable.LoadString17147(), StringComparison.Ordinal);

		/// <summary>
		/// Joins three dictionary lookups with two separators. The lookups go through
		/// Commands.GetDictionaryValue.
		/// </summary>
		internal string DescribeDictionaryKeys(Dictionary<string, object> entry) =>
			$"{Commands.GetDictionaryValue(entry, StringTable.GetString41())}{StringTable.GetString2250()}{Commands.GetDictionaryValue(entry, StringTable.GetString67())}{StringTable.GetString1704()}{Commands.GetDictionaryValue(entry, StringTable.GetString68())}";

		/// <summary>
		/// The state text is computed once and then compared against three accepted values.
		/// </summary>
		internal bool HasFlagValue(Dictionary<string, object> entry)
		{
			string kind = Commands.DescribeChunkState(entry);
			return kind == StringTable.GetString2540() || kind == StringTable.GetString13949() || kind == StringTable.GetString2376();
		}

		internal bool FlagValueOrEmpty(Dictionary<string, object> entry) => Commands.DescribeChunkState(entry) == StringTable.GetString13977();

		internal bool HasDictionaryKindCeh(Dictionary<string, object> entry) => Commands.DescribeChunkState(entry) == StringTable.GetString14002();

		internal bool FirstItemMatches((string, int) item) => item.Item1 == StringTable.LoadString17148();

		/// <summary>
		/// A title that contains the marker returns true without looking at the rows. Otherwise the
		/// rows are scanned for a name with the required prefix.
		/// </summary>
		internal bool HasInfoTitleOrRow(InstallationInfo info)
		{
			if (!info.Title.Contains(StringTable.LoadString17149()))
			{
				return info.Rows.Any(HasDbpRowFilter ??= new Func<InstallationRow, bool>(Instance.HasDbpName));
			}
			return true;
		}

		internal bool HasDbpName(InstallationRow row) => row.Name.StartsWith(StringTable.LookupString16359(), StringComparison.Ordinal);

		internal string DescribeObstacle(Ixdavel.Core.Kl.ProfileObstacle obstacle) =>
			obstacle.Name + StringTable.GetString2726() + obstacle.Kind + StringTable.GetString2726()
			+ obstacle.StationM.ToString(StringTable.GetString2051());

		internal bool IsUnknownObstacle(Ixdavel.Core.Kl.ProfileObstacle obstacle) => !obstacle.Known;

		/// <summary>
		/// ClearanceSource is read only for surface obstacles.
		/// </summary>
		internal bool IsSurfaceClearanceObstacle(Ixdavel.Core.Kl.ProfileObstacle obstacle) =>
			obstacle.Surface && obstacle.ClearanceSource.Contains(StringTable.LoadString17139());

		/// <summary>
		/// A null Ok is treated as not OK.
		/// </summary>
		internal bool IsCheckOk(Ixdavel.Core.Kl.ObstacleCheck check) => check.Ok.GetValueOrDefault();

		internal bool HasNoClearance2(Ixdavel.Core.Kl.ObstacleCheck check) => !check.ClearM.HasValue;

		internal string CheckText(Ixdavel.Core.Kl.ObstacleCheck check) => check.Text;

		internal bool ContainsDiV(string text) => text.Contains(StringTable.LoadString17150());

		internal string GetCheckText(Ixdavel.Core.Kl.ObstacleCheck check) => check.Text;

		internal string JoinStringFields(string[] fields) => string.Join(StringTable.GetString1377(), fields);

		internal bool SecondFieldContainsDiO(string[] fields) => fields[1].Contains(StringTable.LoadString17136());

		internal string JoinRowFields(string[] fields) => string.Join(StringTable.GetString1377(), fields);

		internal bool ContainsDiv(string text) => text.Contains(StringTable.LoadString17151());

		internal string JoinSecondThirdFields(string[] fields) => fields[2] + StringTable.GetString1342() + fields[3];

		internal bool StartsWithAndContainsBoth(string text) =>
			text.StartsWith(StringTable.GetString5131(), StringComparison.Ordinal)
			&& text.Contains(StringTable.LoadString17152())
			&& text.Contains(StringTable.LoadString17153());

		internal bool ContainsAndStartsWithPair(string text) =>
			text.Contains(StringTable.GetString13861()) && text.StartsWith(StringTable.GetString3996(), StringComparison.Ordinal);

		internal bool ThirdFieldContainsBoth(string[] fields) =>
			fields[3].Contains(StringTable.GetString14563()) && fields[3].Contains(StringTable.LoadString17154());

		internal bool HasKlName(KlLineRecord line) => line.Name == StringTable.GetString3556();

		internal bool HasOtherKlName(KlLineRecord line) => line.Name == StringTable.GetString6275();

		internal bool IsPassing(CableLayout.SectionCandidate candidate) => candidate.Passes;

		internal string DescribeCandidateFails(CableLayout.SectionCandidate candidate) =>
			candidate.Section.ToString() + StringTable.GetString1342() + string.Join(StringTable.GetString525(), candidate.Fails);

		internal bool IsCurrentCandidate(CableLayout.SectionCandidate candidate) => candidate.Current;

		internal bool IsPassingCandidate(CableLayout.SectionCandidate candidate) => candidate.Passes;

		/// <summary>
		/// Uses a strict comparison, so candidates with the same section are not ordered before
		/// each other.
		/// </summary>
		internal bool IsBeforeCandidate(CableLayout.SectionCandidate candidate, CableLayout.SectionCandidate other) =>
			candidate.Section < other.Section;

		internal bool NegateFlag(bool flag) => !flag;

		/// <summary>
		/// A passing candidate shows one fixed text. A failing one shows a prefix, the number of
		/// failures and a suffix.
		/// </summary>
		internal string DescribeCandidate(CableLayout.SectionCandidate candidate) =>
			$"{candidate.Section}{StringTable.GetString1342()}{(candidate.Passes ? StringTable.GetString9906() : StringTable.GetString9628() + candidate.Fails.Count.ToString() + StringTable.GetString371())}";

		/// <summary>
		/// Post-emergency inputs are rejected before the line name is examined.
		/// </summary>
		internal bool FirstItemIsBql((CalcInput, CalcResult) entry) =>
			!entry.Item1.PostEmergency && entry.Item1.LineName.StartsWith(StringTable.LoadString17114(), StringComparison.Ordinal);

		internal bool NameContainsBoth(CheckLine check) =>
			check.Name.Contains(StringTable.LookupString16433()) && check.Name.Contains(StringTable.GetString13081());

		internal bool NameContainsDix(CheckLine check) => check.Name.Contains(StringTable.LoadString17155());

		/// <summary>
		/// True when either marker is missing, whether from Value or from Source.
		/// </summary>
		internal bool HasMismatchedValue(CheckLine check) =>
			!check.Value.Contains(StringTable.GetString12769()) || !check.Source.Contains(StringTable.GetString3346());

		internal string DescribeCheckLine2(CheckLine check) =>
			check.Name + StringTable.GetString1344() + check.Value + StringTable.GetString1344() + check.Limit;

		internal bool NameLacksDiY(CheckLine check) => !check.Name.Contains(StringTable.LoadString17156());

		/// <summary>
		/// The breaker must be non-modular, have InMaxA of at least 125, and have InMinA of at most
		/// 125. For example, InMaxA 160 with InMinA 100 qualifies, InMinA 140 does not, and any
		/// modular breaker is rejected.
		/// </summary>
		internal bool IsOversizedBreaker(BreakerInfo breaker) =>
			!breaker.Modular && breaker.InMaxA >= 125d && (breaker.InMinA <= 0d || breaker.InMinA <= 125d);

		internal bool NameContainsWithoutDiY(CheckLine check) =>
			check.Name.Contains(StringTable.LookupString16433()) && !check.Name.Contains(StringTable.LoadString17156());

		internal string IdentityText5(string text) => text;

		internal string GetPairKey(KeyValuePair<string, string> pair) => pair.Key;

		internal bool IsNotPostEmergency2(CalcInput input) => !input.PostEmergency;

		internal string KlLineName2(KlLineRecord line) => line.Name;

		internal int IncrementInt(int value) => value + 1;

		internal bool HasSharedPiece(LinePiece piece) => piece.Shared != null;

		internal int NextIndex(int value) => value + 1;

		internal int NextCounter(int value) => value + 1;

		/// <summary>
		/// Prefixes the text from Commands.DescribeFillet for this state with a fixed label.
		/// </summary>
		internal string DescribeRunState(BendState state) => StringTable.GetString2241() + Commands.DescribeFillet(state);

		internal bool HasDoneItems(BendState state) => state.Done.Count > 0;

		internal int DoneCount(BendState state) => state.Done.Count;

		internal double LabelText((ObjectId, double, CrossingRecord) crossing) => crossing.Item2;

		internal bool IsObstacleKindDiy(Ixdavel.Core.Kl.ObstacleKind kind) => kind.Kind == StringTable.LoadString17157();

		internal bool IsCheckNotOkExplicit(Ixdavel.Core.Kl.ObstacleCheck check) => check.Ok == false;

		internal bool LacksClearance(Ixdavel.Core.Kl.ObstacleCheck check) => !check.ClearM.HasValue;

		internal string CheckTextDescription(Ixdavel.Core.Kl.ObstacleCheck check) => check.Text;

		/// <summary>
		/// Builds the layer and object text with a separator between them and classifies it. The
		/// hit counts only when Commands.ClassifyObstacle returns a non-null result.
		/// </summary>
		internal bool HasHitLookup(KlAuto.LineHit hit) =>
			Commands.ClassifyObstacle(hit.Layer + StringTable.GetString53() + hit.What) is not null;

		internal double SegmentDigVolume2(Ixdavel.Core.Kl.TrenchSegment segment) => segment.DigM3;

		/// <summary>
		/// Min and Max put the two trench ends in ascending order, so a span stored from 40 to 12
		/// prints as 12 then 40. On-axis spans append one table string and other spans append a
		/// different one.
		/// </summary>
		internal string DescribeSharedSpan(SharedSpan span)
		{
			string format = StringTable.GetString1718();
			return StringTable.LoadString17158()
				+ App.Num(Math.Min(span.TrenchFromM, span.TrenchToM), format)
				+ StringTable.GetString2035()
				+ App.Num(Math.Max(span.TrenchFromM, span.TrenchToM), format)
				+ (span.OnAxis ? StringTable.GetString30() : StringTable.LoadString17159())
				+ StringTable.GetString482();
		}

		internal ObjectId HasSpans((ObjectId, ObjectId) pair) => pair.Item2;

		internal ObjectId LabelText((ObjectId, ObjectId) pair) => pair.Item1;

		/// <summary>
		/// Matches trenches that were recorded at least once, have no members, and are not marked
		/// copied.
		/// </summary>
		internal bool IsUnusedTrench2(TrenchRecord trench) => trench.Recorded > 0 && trench.Members.Count == 0 && !trench.Copied;

		/// <summary>
		/// The range must be at least 1 wide. (3, 4) passes, (3, 3.5) fails, and reversed ranges
		/// are negative and fail.
		/// </summary>
		internal bool CountConsumerNodes((double, double) range) => range.Item2 - range.Item1 >= 1d;

		internal double GetHandleId((double, double) range) => range.Item2 - range.Item1;

		internal bool GetSegmentsFromTuple((double, double) range) => range.Item2 - range.Item1 >= 1d;

		internal bool IsTrenchPresent(TrenchRecord? trench) => trench != null;

		internal TrenchRecord PassThroughTrench(TrenchRecord trench) => trench;

		internal int MemberCount(TrenchRecord trench) => trench.Members.Count;

		internal double TrenchLength3(TrenchRecord trench) => trench.LengthM;

		internal string PassThroughString(string text) => text;

		internal int TrenchMemberCount3(TrenchRecord trench) => trench.Members.Count;

		internal double GetTrenchLength2(TrenchRecord trench) => trench.LengthM;

		internal string IdentityName(string text) => text;

		internal IEnumerable<ObjectId> GetTrenchMembers(TrenchRecord trench) => trench.Members;

		internal bool IsObjectLive2(ObjectId id) => !id.IsErased;

		internal ObjectId GetKlLineId(KlLineRecord line) => line.Id;

		/// <summary>
		/// Returns 0 when Item5 is below 0.1 and 1 otherwise, so summing it counts the tuples at or
		/// above that threshold.
		/// </summary>
		internal int HasSpans((KlLineRecord, KlLineRecord, double, double, double) pair) => pair.Item5 < 0.1 ? 0 : 1;

		/// <summary>
		/// Returns Item4 minus Item3. It is negative when Item4 is the smaller value.
		/// </summary>
		internal double LabelText((KlLineRecord, KlLineRecord, double, double, double) pair) => pair.Item4 - pair.Item3;

		internal string GetKlLineName(KlLineRecord line) => line.Name;

		/// <summary>
		/// Tags the list with false. AsSections tags the same kind of list with true, which lets
		/// both kinds share one sequence.
		/// </summary>
		internal (List<KlLineRecord>, bool) AsEnumerable(List<KlLineRecord> lines) => (lines, false);

		internal (List<KlLineRecord>, bool) AsSections(List<KlLineRecord> lines) => (lines, true);

		internal List<KlLineRecord> HasSpans((List<KlLineRecord>, bool) group) => group.Item1;

		internal ObjectId GetKlLineObjectId(KlLineRecord line) => line.Id;

		internal string GetKlLabel(KlLineRecord line) => line.Name;

		internal string KeepText(string text) => text;

		internal double CalcLineName((KlLineRecord, KlLineRecord, double, double, double) pair) => pair.Item4 - pair.Item3;

		/// <summary>
		/// A null Shared gives false through the null-conditional and ??. Trench and Settings are
		/// then dereferenced without their own null checks.
		/// </summary>
		internal bool HasCustomSharedSettings(LinePiece piece) => piece.Shared?.Trench.Settings.Custom ?? false;

		internal bool IsStreetLaying(LayingMark mark) => mark.Street;

		internal bool HasLayingKindAgv(LinePiece piece) => piece.Laying.Kind == StringTable.GetString3422();

		internal bool CalcResultOf((KlLineRecord, KlLineRecord, double, double, double) pair) => pair.Item5 < 0.1;

		internal bool HasOptionalValue(double? value) => value.HasValue;

		/// <summary>
		/// Throws InvalidOperationException for null, so callers filter with HasOptionalValue
		/// first.
		/// </summary>
		internal double GetOptionalValue(double? value) => value!.Value;

		internal string IdentityValue(string text) => text;

		internal string KeepValue(string text) => text;

		/// <summary>
		/// StringSplitOptions.None keeps empty parts, so an empty Item4 yields one empty string and
		/// adjacent separators yield empty entries.
		/// </summary>
		internal IEnumerable<string> HasSpans((KlLineRecord, KlLineRecord, string, string, double) pair) =>
			pair.Item4.Split(new string[] { StringTable.GetString525() }, StringSplitOptions.None);

		internal string KeepLabel2(string text) => text;

		internal string LabelText((KlLineRecord, KlLineRecord, string, string, double) pair) => pair.Item4;

		internal string KeepName2(string text) => text;

		internal double CalcLineName((KlLineRecord, KlLineRecord, string, string, double) pair) => pair.Item5;

		/// <summary>
		/// Returns 1 for a disabled row, so a Sum over entries gives the number of disabled rows.
		/// </summary>
		internal int DisabledRowCount(RowEntry entry) => entry.Row.Enabled ? 0 : 1;

		internal bool HasKlLine(KlLineRecord? line) => line != null;

		internal KlLineRecord PassThroughKlLine(KlLineRecord line) => line;

		internal int CountTrenchMembers(TrenchRecord trench) => trench.Members.Count;

		internal double TrenchLengthValue(TrenchRecord trench) => trench.LengthM;

		internal bool IsKlLinePresent(KlLineRecord? line) => line != null;

		internal KlLineRecord KlLineIdentity(KlLineRecord line) => line;

		internal int SegmentCableCount(Ixdavel.Core.Kl.TrenchSegment segment) => segment.CableCount;

		internal double SegmentRunLength(Ixdavel.Core.Kl.TrenchSegment segment) => segment.LengthM;

		/// <summary>
		/// Apply is null-checked first, and Measurable is read only when Apply is present.
		/// </summary>
		internal bool IsMeasurableApplied(RowEntry entry) => entry.Apply != null && entry.Row.Measurable;

		internal bool IsSectionTwoRow(RowEntry entry) => entry.Row.Section == 2;

		internal bool IsAppliedCheckedRow(RowEntry entry) => entry.Apply != null && entry.Row.Enabled && entry.Row.Checked;

		internal int RowSection(RowEntry entry) => entry.Row.Section;

		internal bool IsUncheckedSectionOne(RowEntry entry) => entry.Row.Section == 1 && !entry.Row.Checked;

		internal string RowKey(RowEntry entry) => entry.Row.Key;

		internal bool IsCheckedSectionTwo(RowEntry entry) => entry.Row.Section == 2 && entry.Row.Enabled && entry.Row.Checked;

		internal string RowIdentifier(RowEntry entry) => entry.Row.Key;

		/// <summary>
		/// Requires section 2, an enabled and checked row, and a key starting with one table
		/// prefix. The conditions are evaluated in that order.
		/// </summary>
		internal bool IsCheckedAwsRow(RowEntry entry) =>
			entry.Row.Section == 2 && entry.Row.Enabled && entry.Row.Checked
			&& entry.Row.Key.StartsWith(StringTable.GetString5081(), StringComparison.Ordinal);
	}
}
