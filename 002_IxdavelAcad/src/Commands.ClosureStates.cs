using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure states and small helpers of the commands' lambdas and delegate caches, used by the
// command files that call them (Commands.CableSelfTestDrawing.cs, Commands.Modification.cs,
// Commands.VliSelfTestConnections.cs and others).
public partial class Commands
{
    /// <summary>State of RemoveDuplicateRoutes: the open transaction and the duplicates found.</summary>
    private sealed class LineLabelFormatter
    {
        public Database Database;
        public ProjectSettings Settings;
        public Transaction Transaction;
        public Dictionary<ObjectId, ObjectId> dups;

        /// <summary>The title of a duplicate route, read in the open transaction.</summary>
        internal string Format(ObjectId id)
        {
            return Drawing.LineTitle(Database, Transaction, id, Settings, out _);
        }
    }

    /// <summary>Checks one column of a table's head against its rows.</summary>
    private sealed class HeadRangeCheck
    {
        public (string, string, DocTable) Data2;

        /// <summary>True when some row has a value in the column.</summary>
        internal bool HasDataRow(int column)
        {
            return Data2.Item3.Rows.Any(row => column < row.Length && !string.IsNullOrWhiteSpace(row[column]));
        }
    }

    /// <summary>Reads the marker column of a table's rows outside its section rows.</summary>
    private sealed class RowDistinctCheck
    {
        public (string, string, DocTable) Data3;

        /// <summary>True for a row that is not a section heading.</summary>
        internal bool IsOutsideSection(string[] row)
        {
            return !Data3.Item3.Sections.Contains(Data3.Item3.Rows.IndexOf(row));
        }

        /// <summary>The row's value in the marker column, empty where the row is shorter.</summary>
        internal string ReadHeadValue(string[] row)
        {
            int column = System.Array.IndexOf(Data3.Item3.Head, StringTable.GetString2510());
            return column >= 0 && column < row.Length ? row[column] : StringTable.GetString30();
        }
    }

    /// <summary>Poles on the route of a moved pole and the route's metres per drawing unit.</summary>
    internal struct PoleWeights
    {
        public double mpu;
        public List<(PoleRecord, double)> Entries;
    }

    /// <summary>The route's vertices (metres) taken before projections are inserted.</summary>
    internal struct PointsBefore
    {
        public List<Ixdavel.Core.Placement.Pt> before;
    }

    /// <summary>The calculated lines of one substation for its scheme.</summary>
    private sealed class CalcLineFormatter
    {
        public List<(CalcInput In, CalcResult Res)> lines;

        /// <summary>The sections a line shares with the other lines of the substation.</summary>
        internal string FormatLine((CalcInput, CalcResult) line)
        {
            return BuildReportText(line.Item2, lines.Select(l => l.Res));
        }
    }

    /// <summary>
    /// Self-test of the property palette: a probe object of a kind is drawn, handed to a handler
    /// and erased again; the result line tells whether the handler ran.
    /// </summary>
    private sealed class LinetypeProbe
    {
        public Database Database;

        internal string CreateProbe(string kind, Action<ObjectId> handler)
        {
            using (Transaction tr = Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(Database.CurrentSpaceId, OpenMode.ForWrite);
                var probe = new DBPoint(Point3d.Origin);
                ObjectId id = space.AppendEntity(probe);
                tr.AddNewlyCreatedDBObject(probe, true);
                NzStore.Write(tr, probe, kind, new Dictionary<string, string>());
                string result;
                try
                {
                    handler(id);
                    result = "--- " + kind + ": ok (" + NzStore.Kind(tr, id) + ")";
                }
                catch (Exception ex)
                {
                    result = "--- " + kind + ": " + ex.GetType().Name + ": " + ex.Message;
                }
                // The probe object is not kept: the transaction is not committed.
                tr.Abort();
                return result;
            }
        }

        /// <summary>Opens the object for write, as an edit in the palette does.</summary>
        internal void TouchObject(ObjectId id)
        {
            id.Database.TransactionManager.TopTransaction.GetObject(id, OpenMode.ForWrite);
        }

        /// <summary>Reads the object's kind; a missing kind is an error.</summary>
        internal void KindOf(ObjectId id)
        {
            if (NzStore.Kind(id.Database.TransactionManager.TopTransaction, id) == null)
                throw new InvalidOperationException(CableLayout.HandleOf(id));
        }

        /// <summary>Reads the object's kind and checks that it reads the same twice.</summary>
        internal void KindOfChecked(ObjectId id)
        {
            Transaction tr = id.Database.TransactionManager.TopTransaction;
            if (NzStore.Kind(tr, id) != NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)))
                throw new InvalidOperationException(CableLayout.HandleOf(id));
            KindOf(id);
        }
    }

    /// <summary>The drawing a self-test works on, handed by ref to its helpers.</summary>
    internal struct DatabaseHolderKm
    {
        public Database db;
    }

    /// <summary>The texts collected from entities, handed by ref through the recursion.</summary>
    internal struct TextListHolder
    {
        public List<string> texts;
    }

    /// <summary>The drawing and the log a substation report is written to.</summary>
    internal struct DbLogState
    {
        public Database db;
        public StringBuilder log;
    }

    /// <summary>The drawing and the house record a house self-test works on.</summary>
    internal struct HouseContext2
    {
        public Database Database2;
        public ObjectId RecordId;
    }

    /// <summary>The drawing, log and failures of the label self-test (Commands.TrenchLabelsDiag.cs).</summary>
    internal struct CommandOptions
    {
        public Database Database2;
        public StringBuilder Log;
        public List<string> BadLabels;
    }

    private sealed partial class DelegateCache
    {
        /// <summary>A dimension among a route's span marks (a repeated span mark).</summary>
        internal bool IsPlainDimension(DBObject obj) => obj is Dimension;

        /// <summary>A stay the placement window moves with the poles.</summary>
        internal bool IsMoveStay(Ui.PlacementWindow.Stay stay) => stay.Move;

        /// <summary>The installations of a pole's specification entry.</summary>
        internal IEnumerable<(string Key, int Qty)> GetInstallations(Ixdavel.Core.Spec.PoleEntry entry) => entry.Installations;

        /// <summary>A text label among the annotations of the draw-order report.</summary>
        internal bool HasSpans((ObjectId Id, string Kind, Extents3d Ext, string Text) entry) => entry.Kind == StringTable.TextKindTag();

        /// <summary>The name of a line picked for a bus.</summary>
        internal string DescribePointGroup(KeyValuePair<KlLineRecord, int> entry) => entry.Key.Name;

        /// <summary>The text of a note phrase.</summary>
        internal string GetPhraseText(Obvovio.Core.Sheets.NotePhrase phrase) => phrase.Text;

        // Callbacks of the topology sync: every question is accepted, messages are dropped.
        internal bool AcceptAllTextP(string text) => true;
        internal void IgnoreTextAA(string text) { }
        internal void IgnoreTextAB(string text) { }
        internal bool AcceptAnyText3(string text) => true;
        internal void IgnoreText3(string text) { }
        internal void SkipText(string text) { }
        internal bool AlwaysTrue(string text) => true;
        internal void DoNothing(string text) { }

        // Pairs of a pole and its distance along the route.
        internal double GetTupleDistanceC((PoleRecord, double) x) => x.Item2;
        internal PoleRecord GetTuplePoleRecordB((PoleRecord, double) x) => x.Item1;
        internal PoleRecord GetTuplePoleRecordC((PoleRecord, double) x) => x.Item1;
        internal double GetTupleValue((PoleRecord, double) x) => x.Item2;
        internal PoleRecord GetTuplePoleRecord((PoleRecord, double) x) => x.Item1;
        internal double GetTupleDistance2((PoleRecord, double) x) => x.Item2;
        internal double GetPoleDelta((PoleRecord, double) x) => x.Item2;
        internal double GetPoleDistance((PoleRecord, double) x) => x.Item2;
        internal bool IsFeedPointTuple((PoleRecord, double) x) => x.Item1.FeedPoint;
        internal bool IsFeedPointEntry((PoleRecord, double) x) => x.Item1.FeedPoint;

        internal int GetTextLength(string text) => text.Length;
        internal string ReturnText(string text) => text;
        internal string TrimText7(string text) => text.Trim();
        internal string PrefixedText2(string text) => StringTable.Text2241() + text;

        // Pole edits of the placement self-test.
        internal void MarkLamp(PoleRecord pole) => pole.Lamp = true;
        internal void AddConsumer(PoleRecord pole) => pole.Consumers.Add(new Ixdavel.Core.Loads.Consumer { Kind = Ixdavel.Core.Loads.ConsumerKind.House, Count = 1 });
        internal void AddLock(PoleRecord pole) => pole.Locks.Add(PoleRecord.LockPlace);
        internal void AddDoubleLock(PoleRecord pole)
        {
            pole.Locks.Add(PoleRecord.LockPlace);
            pole.Locks.Add(PoleRecord.LockMark);
        }

        // Trench plan reports.
        internal string GetTrenchLabel(LinePiece piece) => piece.Shared?.Trench.TrenchId ?? StringTable.GetString30();
        internal string GetSection(Ixdavel.Core.Kl.TrenchSegment segment) => segment.Section;
        internal bool HasLength2(string text) => !string.IsNullOrEmpty(text);
        internal string FormatSegmentDetail(Ixdavel.Core.Kl.TrenchSegment segment) => segment.Title + StringTable.GetString53() + FormatSegmentRange(segment);
        internal double GetTrenchLength(Ixdavel.Core.Kl.TrenchSegment segment) => segment.LengthM;
        /// <summary>Width a cable takes across the trench, mm: its diameter times its count.</summary>
        internal double GetOccupancyArea(Ixdavel.Core.Kl.CableOccupancy cable) => (cable.DiameterMm ?? 0) * cable.Count;
        internal bool IsCableLaying(LinePiece piece) => piece.Length > 0;
        internal string JoinTags(string[] row) => string.Join(StringTable.GetString53(), row);
        internal string JoinAllTags(string[] row) => string.Join(StringTable.GetString53(), row);
        internal string JoinRowValues(string[] row) => string.Join(StringTable.GetString149(), row);
        internal string FormatCheckRow(string[] row) => StringTable.GetString63() + string.Join(StringTable.Fc(), row);
        internal string GetLineLabel2(KlLineRecord line) => line.Name;
        internal bool IsValidEntity(ObjectId id) => !id.IsErased && id.IsValid && id.ObjectClass.DxfName == NzStore.DxfLwPolyline;
        internal bool IsValidEntity2(ObjectId id) => !id.IsErased && id.IsValid;
        internal bool IsTableValid(Table table) => table != null && !table.IsErased;
        internal double GetRowPositionY(Table table) => table.Position.Y;
        internal string FormatTablePosition(Table table) =>
            App.Num(table.Position.X, StringTable.qB()) + StringTable.td() + App.Num(table.Position.Y, StringTable.qB());
        internal bool IsNotSpecialKey(KeyValuePair<string, string> pair) => pair.Key != NzStore.FieldKind;
        internal string FormatKeyValue(KeyValuePair<string, string> pair) => pair.Key + StringTable.GetString53() + pair.Value;

        // Sections of a trench plan.
        internal bool IsSectionPinned(Ixdavel.Core.Kl.TkSection section) => !string.IsNullOrEmpty(section.Label);
        internal string SectionKey(Ixdavel.Core.Kl.TkSection section) => section.TrenchName + StringTable.GetString53() + section.Name;
        internal string DescribeSection(Ixdavel.Core.Kl.TkSection section) =>
            section.Name + StringTable.GetString53() + App.Num(section.FromM, StringTable.qB()) + StringTable.td() + App.Num(section.ToM, StringTable.qB());

        // Connections list.
        internal bool IsOnStreet(Ui.ConnectionsWindow.Item item) => !string.IsNullOrEmpty(item.Street);
        internal string GetItemNumber(Ui.ConnectionsWindow.Item item) => item.Number;

        // Calculation summary of the sheet self-test.
        internal bool IsFailedCheck(Ixdavel.Core.Calc.CheckLine check) => check.Status == Ixdavel.Core.Calc.CheckStatus.Fail;
        internal string CheckName(Ixdavel.Core.Calc.CheckLine check) => check.Name;
        internal bool IsInfoCheck(Ixdavel.Core.Calc.CheckLine check) => check.Status == Ixdavel.Core.Calc.CheckStatus.Info;
        internal double? Ik1AValue(Ixdavel.Core.Calc.SegmentResult segment) => segment.Ik1A;
        internal string SubstationSummary(Ixdavel.Core.Calc.SubstationResult result) => result.Name + StringTable.GetString53() + App.Num(result.BusKva, StringTable.qB());
        internal string GetGroupKey2(IGrouping<string, (ObjectId, string)> group) => group.Key + StringTable.GetString53() + group.Count().ToString(CultureInfo.InvariantCulture);
        internal string PageSummary(Obvovio.Acad.Sheets.SheetPdf.Page page) => page.Number.ToString(CultureInfo.InvariantCulture) + StringTable.GetString53() + page.Title;
        internal string PageDescription(Obvovio.Acad.Sheets.SheetPdf.Page page) => page.Number.ToString(CultureInfo.InvariantCulture) + StringTable.GetString53() + page.Format;

        // Workbook and text style surveys.
        internal string SheetSummary(Ixdavel.Core.Export.XlsxSheet sheet) => sheet.Name + StringTable.GetString53() + sheet.Rows.Count.ToString(CultureInfo.InvariantCulture);
        /// <summary>A sheet with no more than its heading row.</summary>
        internal bool IsSheetNearlyEmpty(Ixdavel.Core.Export.XlsxSheet sheet) => sheet.Rows.Count <= 1;
        internal string StyleUseSummary(TextUnify.StyleUse use) => use.Name + StringTable.GetString53() + use.Count.ToString(CultureInfo.InvariantCulture);
        internal string StyleUseDescription(TextUnify.StyleUse use) => use.Name + StringTable.GetString53() + use.Font;
        internal bool IsNotTarget2(TextUnify.StyleUse use) => !use.Target;
        internal ObjectId StyleUseId(TextUnify.StyleUse use) => use.Id;
        internal double SpanToNext(Ixdavel.Core.Placement.PlacedPole pole) => pole.SpanToNextM;
        internal PoleRecord FirstCoordinate((PoleRecord, double) x) => x.Item1;
        /// <summary>A key counted at least once.</summary>
        internal bool GetPairKey(KeyValuePair<string, int> entry) => entry.Value > 0;
        internal string FormatKeyCount(KeyValuePair<string, int> entry) => entry.Key + StringTable.GetString53() + entry.Value.ToString(CultureInfo.InvariantCulture);

        // Checks for marker texts in notes, warnings and rows (MarkerTexts: hidden, read as empty).
        internal bool ContainsMarkerE(string note) => note.Contains(MarkerTexts.GroundTwinNote);
        internal bool ContainsMarkerF(string note) => note.Contains(MarkerTexts.LampTwinNote);
        internal bool ContainsMarkerG(string note) => note.Contains(MarkerTexts.GroundRestoreNote);
        internal bool ContainsMarkerH(string note) => note.Contains(MarkerTexts.LampRestoreNote);
        internal bool ContainsMarkerI(string note) => note.Contains(MarkerTexts.RouteHiddenNote);
        internal bool ContainsMarkerJ(string note) => note.Contains(MarkerTexts.RouteStyleNote);
        internal bool ContainsMarkerS(string note) => note.Contains(MarkerTexts.SpanShortNote);
        internal bool ContainsMarkerW(string note) => note.Contains(MarkerTexts.SpanLongNote);
        internal bool HasMarkerTag(string[] row) => row.Any(cell => cell.Contains(MarkerTexts.WorksTag));
        internal bool ContainsAnyKindC(string cell) => cell.Contains(MarkerTexts.SpecKind);
        internal bool ContainsAnyMarker4(string line) => line.Contains(MarkerTexts.StackFrame);
        internal bool StartsWithKeyword(string warning) => warning.StartsWith(MarkerTexts.PlacementKeyword, StringComparison.Ordinal);
        internal bool ContainsTokenB(string warning) => warning.Contains(MarkerTexts.VruToken);
        internal bool ContainsTokenC(string warning) => warning.Contains(MarkerTexts.FirstWarnToken);
        internal bool StartsAndEndsWithKey(string key) => key.StartsWith(MarkerTexts.SupportKey, StringComparison.Ordinal) && key.EndsWith(MarkerTexts.SupportKey, StringComparison.Ordinal);
        internal bool IsFlaggedEntry(Dictionary<string, string> data) => data != null && data.ContainsKey(MarkerTexts.FlagKey);
        internal string GetRouteName(Dictionary<string, string> data) => data.GetValueOrDefault(MarkerTexts.RouteKey);
        internal string GetLineName((ObjectId, string) frame) => frame.Item2;
        internal double DeltaUPercent(SegmentResult segment) => segment.DeltaUPercent;
        /// <summary>Tables of loads are listed in the ordinal order of their names.</summary>
        internal string BuildSummaryRow(KeyValuePair<string, Dictionary<string, (double, double)>> entry) => entry.Key;
        internal string GetPoleNumber((PoleRecord, double) x) => x.Item1.Number;
        /// <summary>Lengths by line status are listed in the ordinal order of the status.</summary>
        internal string BuildSummaryRow(KeyValuePair<string, double> entry) => entry.Key;
    }

    /// <summary>Distance from a point to the nearest point of a curve (its extensions excluded).</summary>
    private static double DistanceToCurve(Point3d point, Curve curve)
    {
        return point.DistanceTo(curve.GetClosestPointTo(point, false));
    }

    /// <summary>Delegates filled on first use through ??= and shared by the sync and check commands.</summary>
    internal static class SyncCallbacks
    {
        public static Func<ObjectId, string> ObjectIdToName;
        public static Func<string, int> ParseCount;
    }

    // Holders of the cable self-test steps (Commands.CableSelfTestDrawing), handed by ref.
    internal struct OffsetHolder
    {
        public double Offset;
    }

    internal struct IdBatch
    {
        public ObjectId[] qids;
    }

    internal struct TransactionHolderEi
    {
        public Transaction tr;
    }

    internal struct ModelSpaceHolder
    {
        public BlockTableRecord ms;
    }

    internal struct DepthParams
    {
        public Transaction tr;
    }

    internal struct DepthSegmentParams
    {
        public BlockTableRecord ms;
    }

    /// <summary>A station along a line, matched against the line's laid pieces.</summary>
    private sealed class PieceStart
    {
        public double Station;

        internal bool ContainsStation(LinePiece piece) =>
            piece.FromM - 1e-06 <= Station && Station <= piece.ToM + 1e-06;
    }

    /// <summary>The settings and track name the draw-order report (Commands.LayingMarksSelfTest.cs NZ_DIAG_P180) hands in.</summary>
    private sealed partial class DiagRunner
    {
        public ProjectSettings Settings;
        public string tkName;
    }

    internal struct DatabaseContext3
    {
        public Database db;
    }

    internal struct DatabaseHolderIx
    {
        public Database db;
    }

    /// <summary>The transaction of a scratch drawing the note self-test draws routes in.</summary>
    internal struct RouteContext
    {
        public Transaction tr;
    }

    internal struct BlockSpaceHolder
    {
        public BlockTableRecord ms;
    }

    /// <summary>
    /// Matches calculation tables to the tables already placed in the drawing (AttachPlacements).
    /// A table's key joins its file and line; a repeat of a key gets its ordinal appended. A
    /// table placed under its line alone (older placements) is matched once.
    /// </summary>
    private sealed class PlacementState
    {
        public Dictionary<string, (Point3d Origin, List<ObjectId> Ids)> placed;
        public Dictionary<string, int> seen;
        public HashSet<string> legacyUsed;

        internal ((string File, string Line, DocTable Doc) Table, string Key, string PlacedKey) ResolvePole(
            (string File, string Line, DocTable Doc) table)
        {
            string key = JoinKeys(table.File, table.Line);
            seen.TryGetValue(key, out int count);
            seen[key] = count + 1;
            if (count > 0) key = JoinKeys(key, count.ToString(CultureInfo.InvariantCulture));
            string placedKey = placed.ContainsKey(key) ? key : null;
            if (placedKey == null && table.Line != null && placed.ContainsKey(table.Line) && legacyUsed.Add(table.Line))
                placedKey = table.Line;
            return (table, key, placedKey);
        }
    }

    /// <summary>Reads placed table frames in the caller's transaction.</summary>
    private sealed class BlockNameReader
    {
        public Transaction Transaction;

        /// <summary>The block name of a frame; empty for anything that is not a block reference.</summary>
        internal string ReadBlockName(ObjectId id)
        {
            return Transaction.GetObject(id, OpenMode.ForRead) is BlockReference br
                ? ((BlockTableRecord)Transaction.GetObject(br.BlockTableRecord, OpenMode.ForRead)).Name
                : StringTable.GetString30();
        }

        internal DBObject GetDbObject(ObjectId id) => Transaction.GetObject(id, OpenMode.ForRead);
    }

    /// <summary>The placement keys of the tables of one cable line.</summary>
    private sealed class LineOwnerLabels
    {
        public string lineOwner;

        internal string ResolveOwner(string kind) => JoinKeys(kind, lineOwner);
    }

    /// <summary>The stored data of a placed table, handed by ref to ParseDoubleOrZero.</summary>
    internal struct TableProperties
    {
        public Dictionary<string, string> textMap;
    }

    /// <summary>A section candidate of the cable check as one record (Commands.DocRowAndLineDelegates).</summary>
    private sealed record CableCheckRecord<TSection, TCable, TCurrent, TCurrentA, TEmergencyA, TAllowableA, TDeltaU, TDeltaUEmergency, TIk1, TFails, TOpen>(
        TSection Section, TCable Cable, TCurrent Current, TCurrentA CurrentA, TEmergencyA CurrentEmergencyA, TAllowableA AllowableA,
        TDeltaU DeltaUPercent, TDeltaUEmergency DeltaUEmergencyPercent, TIk1 Ik1A, TFails Fails, TOpen Open);

    /// <summary>A feeder candidate of the cable check as one record (Commands.DocRowAndLineDelegates).</summary>
    private sealed record TextResult<TText, TFails, TOpen>(TText Text, TFails Fails, TOpen Open);

    /// <summary>Matches the picked row of a line the mass pick returned.</summary>
    private sealed class LineIdMatcher4
    {
        public CableLayout.MassPickRow PickRow;

        internal bool MatchesLineId(CableLayout.TpLineRow row) => row.LineId == PickRow.LineId;
    }

    // The drawing (and log) the check steps of Commands.VruLineEndHelpers are handed by ref.
    internal struct DatabaseBag
    {
        public Database db;
    }

    internal struct DatabaseCarrier
    {
        public Database db;
    }

    internal struct DatabaseWrapper
    {
        public Database db;
    }

    internal struct DatabaseLogState
    {
        public Database db;
        public StringBuilder log;
    }

    /// <summary>A calculation table the drawing has no placed table for (AttachPlacements).</summary>
    private static bool IsUnplaced(((string Designation, string DocType, DocTable Table) Item, string Type, string Reason) entry)
    {
        return entry.Reason == null;
    }

    /// <summary>The add-in's objects in model space counted by their stored kind.</summary>
    private static Dictionary<string, int> CountTaggedEntities(Database db)
    {
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (id.IsErased) continue;
                string kind = NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead));
                if (string.IsNullOrEmpty(kind)) continue;
                counts[kind] = counts.GetValueOrDefault(kind) + 1;
            }
            tr.Commit();
        }
        return counts;
    }

    /// <summary>A report block: the title, then each stored kind with its count, in ordinal order.</summary>
    private static string BuildSummaryReport(string title, Database db)
    {
        var sb = new StringBuilder();
        sb.AppendLine(title);
        foreach (var kv in CountTaggedEntities(db).OrderBy(kv => kv.Key, StringComparer.Ordinal))
            sb.AppendLine(kv.Key + StringTable.GetString53() + kv.Value.ToString(CultureInfo.InvariantCulture));
        return sb.ToString();
    }

    // Holders of the self-test helpers in Commands.Helpers.cs, handed by ref (Commands.EnPoleCopyChecks.cs, Commands.EnLampLabelChecks.cs, Commands.TestNetworkDiag.cs).
    internal struct BuildContext
    {
        public Database db;
        public ProjectSettings s;
        public Func<bool> sync;
        public Action<string, string, string, string> row;
        public double x0;
        public double y0;
        public double series;
    }

    internal struct TransactionHolder5
    {
        public Transaction tr;
    }

    internal struct BlockSpaceHolder2
    {
        public BlockTableRecord ms;
    }

    internal struct LineContext5
    {
        public Transaction tr;
    }

    internal struct LampEditContext
    {
        public Database db;
        public Transaction tr;
        public EnOutLampRecord lamp;
    }

    internal struct DescribeContext
    {
        public Database db;
        public ObjectId id;
    }

    internal struct JunctionGapState
    {
        public Point3d junction;
        public double mpu;
        public double gap;
    }

    internal struct AcadContext
    {
        public Transaction tr;
    }

    /// <summary>The attributes of a block by tag.</summary>
    private sealed class AttributeMap
    {
        public Dictionary<string, AttributeReference> attributeMap;
    }

    /// <summary>Automatic phases of the lighting table and whether a row was starred.</summary>
    internal struct AutoNameState
    {
        public Dictionary<ObjectId, string> auto;
        public bool starred;
    }

    internal struct BlockSearch
    {
        public Database db;
        public List<string> bad;
    }

    /// <summary>Ids of the live model-space objects of one DXF class.</summary>
    internal static List<ObjectId> FindEntitiesByDxf(Transaction tr, string dxfName, ref BlockSearch search)
    {
        var ids = new List<ObjectId>();
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(search.db), OpenMode.ForRead))
            if (!id.IsErased && id.ObjectClass.DxfName == dxfName) ids.Add(id);
        return ids;
    }

    /// <summary>Matches the route circuit a cable line stands for.</summary>
    private sealed class CircuitNumberMatcher
    {
        public KlLineRecord Line32;

        internal bool MatchesLineCircuit(Ixdavel.Core.Placement.RouteCircuit circuit) => circuit.LineName == Line32.Name;
    }

    /// <summary>Origin of the test network of a self-test.</summary>
    private sealed class CoordState
    {
        public double x0;
        public double y0;
    }

    internal struct DatabaseHolderJc
    {
        public Database db;
    }

    internal struct DiagContext2
    {
        public Database db;
        public StringBuilder log;
    }

    internal struct ExportState
    {
        public Database db;
        public ProjectSettings Settings;
        public StringBuilder Log;
    }

    /// <summary>The station a ground point is picked at.</summary>
    private sealed class GroundPointState
    {
        public double Station;

        /// <summary>A ground point within 1 cm of the station.</summary>
        internal bool IsNearStation(Ixdavel.Core.Kl.GroundPoint point) => Math.Abs(point.StationM - Station) < 0.01;
    }

    internal struct LabelAnchor
    {
        public Point3d Location;
    }

    internal struct MillimetersHolder
    {
        public double mpu;
    }

    internal struct TransactionFrame
    {
        public Transaction tr;
    }

    internal struct ModelSpaceHolder2
    {
        public BlockTableRecord ms;
    }

    internal struct SketchTransactionHolder
    {
        public Transaction tr;
    }

    internal struct ModelSpaceHolderMf
    {
        public BlockTableRecord ModelSpace;
    }

    /// <summary>A station (m) new poles are placed at, unless a pole stands within 0.5 m of it.</summary>
    private sealed class NearTargetFilter
    {
        public double Target;

        internal bool IsNearTarget(double stationM) => Math.Abs(stationM - Target) <= 0.5;
    }

    /// <summary>Writes the circuit a branch route is taken off, or removes it when there is none.</summary>
    private sealed class OptionalValueWriter
    {
        public string Value;

        internal void WriteOptionalValue(Dictionary<string, string> data)
        {
            if (string.IsNullOrEmpty(Value)) data.Remove(Ixdavel.Core.Placement.RouteCircuit.RouteCircuitKey);
            else data[Ixdavel.Core.Placement.RouteCircuit.RouteCircuitKey] = Value;
        }
    }

    /// <summary>One pole of the self-test dump: number, mark and label text.</summary>
    private sealed class PoleLabelFormatter2
    {
        public Transaction Transaction;

        internal string FormatPoleLabel(PoleRecord pole)
        {
            string label = HouseLabels.FindLabelText(pole.Id.Database, Transaction, pole.Id)?.Text ?? StringTable.GetString30();
            return pole.Number + StringTable.GetString53() + pole.Mark + StringTable.GetString53() + label;
        }
    }

    /// <summary>The lighting line walked when poles are added to its new part.</summary>
    internal struct PoleWalkState
    {
        public Polyline pl;
        public double MmPerUnit;
    }

    /// <summary>Unit tangent of the walked line at a distance in metres (clamped to the line).</summary>
    private static Vector3d TangentAtDistance(double metres, ref PoleWalkState walk)
    {
        double d = Math.Max(0, Math.Min(walk.pl.Length, metres / walk.MmPerUnit));
        return walk.pl.GetFirstDerivative(walk.pl.GetParameterAtDistance(d)).GetNormal();
    }

    /// <summary>The drawing, log and failures of the trench-section self-test (Commands.TrenchSectionSelfTest, P190).</summary>
    internal struct ProjectContext2
    {
        public Database db;
        public StringBuilder log;
        public List<string> bad;
    }

    /// <summary>Finds the model-space texts stored under one kind.</summary>
    private sealed class TaggedTextFinder
    {
        public Transaction Tx;
        public string tag;

        internal MText GetMText(ObjectId id) => Tx.GetObject(id, OpenMode.ForRead) as MText;

        internal bool HasTag(MText text) => text != null && NzStore.Kind(Tx, text) == tag;
    }

    /// <summary>Counts the model-space objects stored under one kind.</summary>
    private sealed class TagCounter
    {
        public Transaction Tx;
        public string tag;

        internal bool IsTagged(ObjectId id) => !id.IsErased && NzStore.Kind(Tx, Tx.GetObject(id, OpenMode.ForRead)) == tag;
    }

    /// <summary>The drawing, pole and branch line the leader self-test (Commands.SelfTestPoleLayout.cs) works on.</summary>
    private sealed partial class LeaderContext
    {
        public Database Database;
        public ProjectSettings Settings;
        public PoleRecord pole;
        public ObjectId line1;
    }

    /// <summary>
    /// Checks a trench plan in the section self-test: section numbers must run without gaps and
    /// no number may stand twice. Throws with the stage and the plan's sections otherwise.
    /// </summary>
    private static void Validate(KlPlan plan, string stage)
    {
        bool repeated = plan.Sections.Where(x => x.Number > 0).GroupBy(x => x.Number).Any(g => g.Count() > 1);
        if (repeated || Ixdavel.Core.Kl.TrenchPlanner.TkGaps(plan.Sections).Count > 0)
            throw new InvalidOperationException(stage + StringTable.GetString53() + string.Join(StringTable.GetString149(), plan.Sections.Select(x => x.Name)));
    }

    /// <summary>
    /// The drawn label of a trench section: the model-space text of the open transaction whose
    /// contents are the section's name; null when there is none.
    /// </summary>
    private static MText FindMatchingNote(KlPlan plan, Ixdavel.Core.Kl.TkSection section)
    {
        Database db = Doc.Database;
        Transaction tr = db.TransactionManager.TopTransaction;
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
        {
            if (id.IsErased) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is MText text && text.Contents.Trim() == section.Name)
                return text;
        }
        return null;
    }

    /// <summary>The colour index of an entity (256 = by layer, 0 = by block).</summary>
    private static string ColorLabel(Entity entity) => entity.ColorIndex.ToString(CultureInfo.InvariantCulture);

    /// <summary>The lineweight of an entity as AutoCAD names it.</summary>
    private static string LineWeightLabel(Entity entity) => entity.LineWeight.ToString();

    /// <summary>The phase shown for a pole in the lighting table, with the automatic phases of the state.</summary>
    private static string ResolvePhaseName(EnPoleRecord pole, EnLineData line, ref AutoNameState state) =>
        ResolvePhaseName(pole, line, state.auto, ref state.starred);


    /// <summary>
    /// State of the table-placement sample report (Commands.TablePlacementSample): the drawing, the report folder,
    /// whether groups are only measured (report) or built fresh, the group angle, the metres
    /// factor of the bounds, the log and the count of problems found.
    /// </summary>
    private sealed partial class Dz
    {
        public Database Database;
        public ProjectSettings Settings;
        public string dir;
        public bool report;
        public double Angle2;
        public double Factor;
        public StringBuilder log;
        public int BadCount;
    }

    /// <summary>The drawing, log and last step of the walk-through self-test (Commands.SheetViewAndWalk.cs NZ_WALK_P184).</summary>
    private sealed partial class CommandContext3
    {
        public Database Database;
        public StringBuilder log;
        public int last;
    }

    /// <summary>The walk-through run, its settings and the substation warnings it collects.</summary>
    private sealed partial class CommandContext2
    {
        public CommandContext3 Owner;
        public ProjectSettings Settings;
        public List<string> tpWarnings = new List<string>();
    }

    /// <summary>A coordinate or offset of the drawing self-tests in the table number format.</summary>
    private static string FormatOffset2(double value) => App.Num(value, StringTable.qB());

    private static string FormatCoordinate2(double value) => App.Num(value, StringTable.qB());

    /// <summary>The text of a block attribute by tag; empty where the block has none.</summary>
    private static string GetAttributeText(string tag, ref AttributeMap attributes) =>
        attributes.attributeMap.TryGetValue(tag, out AttributeReference attribute) ? attribute.TextString : StringTable.GetString30();

    /// <summary>A substation line row shown by its cable text.</summary>
    private static string SummarizeLineRow(CableLayout.TpLineRow row) => row.CableText;

    /// <summary>The names the route placement preview (Commands.BatchCommandRunner) reads its state under.</summary>
    private sealed partial class PlacementApplier
    {
        internal ProjectSettings s => Settings;
        internal Database db => TargetDatabase;
        internal double mpu => MetersPerUnit;
    }

    /// <summary>The start station (m) of the line whose obstacles are picked for a profile.</summary>
    private sealed class ObstacleRun
    {
        public double fromM;
    }

    /// <summary>Orders the crossings found along the line by their distance from the picked station.</summary>
    private sealed class LineHitDistanceFinder
    {
        public ObstacleRun Start;
        public double Offset;

        internal double StationDistance(KlAuto.LineHit hit) => Math.Abs(hit.StationM - (Start.fromM + Offset));
    }

    /// <summary>The calculated lines of a feeder, the calculator and the load method of the split window.</summary>
    private sealed partial class CalcSettings
    {
        public NetworkCalculator calc;
        public IReadOnlyDictionary<int, CalcInput> lines;
        public string method;
    }

    /// <summary>The kept position a co-located pole is looked for at.</summary>
    private sealed partial class ColocatedPoleFilter
    {
        public Point3d keptC;
    }

    /// <summary>The cable self-test run (its drawing and settings) a route filter belongs to.</summary>
    private sealed class RouteStateFilter
    {
        public ProjectContext Context;
    }

    private sealed partial class ExportContext
    {
        /// <summary>Model-space objects that were not in the snapshot taken before an insert.</summary>
        internal IEnumerable<ObjectId> GetAddedEntityIds(Transaction tr, HashSet<ObjectId> before)
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForRead);
            // ToList finishes the enumeration while the transaction is still open.
            return ms.Cast<ObjectId>().Where(id => !before.Contains(id)).ToList();
        }
    }

    /// <summary>The texts of an entity (and of the blocks it inserts), gathered as NetworkLogWriter does.</summary>
    private static void CollectEntityTexts(Transaction tr, Entity entity, List<string> texts)
    {
        var holder = new TextListHolder { texts = texts };
        new NetworkLogWriter { Transaction = tr }.CollectEntityTexts(entity, ref holder);
    }

    /// <summary>One log line a substation after a fresh calculation, as NetworkLogWriter writes it.</summary>
    private static void WriteSubstationLog(string title, Database db, Transaction tr, ProjectSettings s, StringBuilder log)
    {
        var state = new DbLogState { db = db, log = log };
        new NetworkLogWriter { Transaction = tr, Settings = s }.WriteSubstationLog(title, ref state);
    }

    /// <summary>The trench self-test run a drawing context belongs to (Commands.TrenchSelfTestDrawing).</summary>
    private sealed class CommandContext
    {
        public RouteStateFilter Parent;
    }

    /// <summary>The open transaction and plan the laying report reads (Commands.TrenchSelfTestDrawing).</summary>
    private sealed partial class LineLayingContext
    {
        public Transaction ActiveTransaction;
        public KlPlan plan;

        /// <summary>The line's start and end poles by handle.</summary>
        internal string DescribePoleStation(ObjectId id)
        {
            KlLineRecord line = plan.Line(id);
            return CableLayout.HandleOf(line.StartId) + StringTable.GetString149() + CableLayout.HandleOf(line.EndId);
        }
    }

    /// <summary>
    /// The bore profile command's state: the drawing, the settings and the closed group's first
    /// line and start station. The profile window's calculations find the group again from them.
    /// </summary>
    private sealed class ProfileBoreRunner
    {
        public Database Db4;
        public ProjectSettings Settings;
        public ObjectId lineId;
        public double fromM;
        public double lengthM;

        private T WithGroup<T>(Func<ClosedGroup, T> use)
        {
            using Transaction tr = Db4.TransactionManager.StartTransaction();
            ClosedGroup group = FindGroupByLine(tr, CableLayout.Plan(Db4, tr, Settings), Settings, lineId, fromM);
            T result = use(group);
            tr.Commit();
            return result;
        }

        internal Ixdavel.Core.Kl.BoreResult CalcBore(ProfileData data) => WithGroup(g => KlProfile.Calc(data, g));

        internal string PipeText(ProfileData data) => WithGroup(g => KlProfile.PipeText(data, g, KlProfile.Calc(data, g)));

        internal double? SuggestBottomElev(ProfileData data) =>
            WithGroup(g => Ixdavel.Core.Kl.BoreProfile.SuggestBottomElev(KlProfile.Input(data, g), out _));
    }

    /// <summary>Steps of the stage regression self-test (Commands.VliDrawingSelfTest.cs).</summary>
    private sealed partial class LayoutContext3
    {
        /// <summary>A section heading in the report log.</summary>
        internal void WriteReport(string title) => Report.log.AppendLine(title);

        /// <summary>A point of the test network: metres from its origin, in drawing units.</summary>
        internal Point3d OffsetPoint(double x, double y, ref CoordState coords) =>
            new Point3d(coords.x0 + s.ToUnits(x), coords.y0 + s.ToUnits(y), 0d);

        /// <summary>A route that is none of the test network's own lines.</summary>
        internal bool IsOtherLine(ObjectId id) => id != lineA && id != lineB && id != branch && id != bare;
    }
}
