/*
 * Small helper classes keep captured state for the delegates that the Commands partial class
 * passes to LINQ queries, Regex.Replace and drawing routines. The caller sets each helper's fields
 * first, and only then hands over its methods. Some helpers open their own OpenCloseTransaction on
 * each call. Others read through a transaction the caller stored in a field, so that transaction
 * must be set and still open whenever the delegate runs. Several helpers create a delegate to one
 * of their own methods on first use and cache it in a field, so repeated calls reuse it.
 */
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
namespace Ixdavel.Acad
{
    public partial class Commands
    {
        private sealed class ConnectedTrenchFinder
        {
            public Dictionary<string, CandidateGroup> trenchLookup;
            public Func<KeyValuePair<string, CandidateGroup>, bool> trenchFilter;

            /// <summary>
            /// True only when the entry is not a trench, its key is also in trenchLookup, and the
            /// two groups differ under SnapshotsEqual. Each group is wrapped in a one-entry
            /// dictionary under the same key, so SnapshotsEqual compares just the two values. A
            /// non-trench entry with no counterpart in the lookup yields false.
            /// </summary>
            internal bool MatchesUnsplitTrench(KeyValuePair<string, CandidateGroup> entry)
            {
                CandidateGroup other;
                if (!entry.Value.Trench && trenchLookup.TryGetValue(entry.Key, out other)) {
                    return !Commands.SnapshotsEqual(new Dictionary<string, CandidateGroup>(){[StringTable.BzY()] = entry.Value}, new Dictionary<string, CandidateGroup>(){[StringTable.BzY()] = other});
                }
                return false;
            }
        }
        private sealed class PolylineHolder2 {
            public Polyline polyline;

            /// <summary>
            /// The index goes straight to GetPoint2dAt, so it must lie within the polyline's vertex
            /// range.
            /// </summary>
            internal Point2d GetVertex(int index) => polyline.GetPoint2dAt(index);
        }
        private sealed class LineContext {
            public Ixdavel.Core.Calc.CalcInput input;

            /// <summary>
            /// Uses string ==, which compares ordinally and case-sensitively. input must be set
            /// before this is used as a predicate.
            /// </summary>
            internal bool MatchesLineName(Ixdavel.Core.Calc.CalcResult result) => result.LineName == input.LineName;
        }
        private sealed class NodeContext {
            public Ixdavel.Core.Calc.CalcNode node2;
            public Func<Ixdavel.Core.Calc.CalcNode, bool> parentFilter;

            /// <summary>
            /// Matches segments whose ToId equals node2's Id, that is, segments that end at node2.
            /// </summary>
            internal bool TargetsNode(Ixdavel.Core.Calc.SegmentResult segment) => segment.ToId == node2.Id;
            internal bool IsParentOfNode(Ixdavel.Core.Calc.CalcNode node) => node.Id == node2.ParentId;
            /// <summary>
            /// Matches every node whose ParentId equals node2's Id, that is, the direct children of
            /// node2.
            /// </summary>
            internal bool IsChildOfNode(Ixdavel.Core.Calc.CalcNode node) => node.ParentId == node2.Id;
        }
        private sealed class LineLabelBuilder {
            public List<(Ixdavel.Core.Calc.CalcInput, Ixdavel.Core.Calc.CalcResult)> lines;

            /// <summary>
            /// Each call projects the whole lines list to its CalcResult items and passes that
            /// sequence to BuildReportText along with this line's result. The text can therefore
            /// depend on all lines, while the CalcInput half of l is not read.
            /// </summary>
            internal string BuildLabel((Ixdavel.Core.Calc.CalcInput, Ixdavel.Core.Calc.CalcResult) l) {
                return Commands.BuildReportText(l.Item2, lines.Select<(Ixdavel.Core.Calc.CalcInput, Ixdavel.Core.Calc.CalcResult), Ixdavel.Core.Calc.CalcResult>(DelegateCache.Instance.CalcResultOf));
            }
        }
        private sealed class PoleLabelFormatter {
            public Transaction tr;
            public Dictionary<ObjectId, string> oldPoleNumbers;
            public Func<ObjectId, string> labelLookup;

            internal string DescribeLabel(ObjectId id) {
                // Concatenates the entity's handle text, the number read from its label through
                // tr, and fixed text fragments. tr must still be open when this runs.
                return Commands.HandleText(id) + StringTable.GN() + Labels.NumberOnLabel(tr, id) + StringTable.GK();
            }
            internal bool NumberChanged(PoleRecord pole) {
                string oldNumber;
                // True only when an earlier number was recorded for this pole and it differs from
                // the current one. Poles absent from oldPoleNumbers count as unchanged.
                return oldPoleNumbers.TryGetValue(pole.Id, out oldNumber) && oldNumber != pole.Number;
            }
            internal string DescribeChange(PoleRecord pole) {
                // Indexes oldPoleNumbers directly, so call this only after NumberChanged returned
                // true for the pole. A missing Id would throw KeyNotFoundException.
                return $"{oldPoleNumbers[pole.Id]}{StringTable.sf()}{pole.Number}{StringTable.Text710()}{Commands.HandleText(pole.Id)}{StringTable.dd()}";
            }
        }
        private sealed class PoleEntryState {
            public PoleRecord pole4;

            /// <summary>
            /// Matches on ObjectId alone and ignores the distance half of the tuple.
            /// </summary>
            internal bool MatchesPole((PoleRecord, double) o) => o.Item1.Id == pole4.Id;
        }
        private sealed class SpecTotals {
            public Dictionary<string, double> firstValues;
            public Dictionary<string, double> secondValues;

            internal bool Differs(string key) {
                // Missing keys read as 0, so a key present on only one side counts as differing
                // unless its value is within 1E-06 of zero. For example, 2.0000005 against 2.0
                // gives 5E-07, which is not a difference.
                return Math.Abs(firstValues.GetValueOrDefault(key) - secondValues.GetValueOrDefault(key)) > 1E-06;
            }
        }
        private sealed class ScaleContext {
            public double scale;
            public Func<Table, string> sizeLookup;

            internal string FormatSize(Table table) {
                // Divides the table's width and height by scale before formatting; a width of 300
                // at scale 100 is formatted as 3. A scale of zero yields infinity.
                return App.Num(table.Width / scale, StringTable.qB()) + StringTable.arp() + App.Num(table.Height / scale, StringTable.qB()) + StringTable.tM();
            }
        }
        private sealed class DrawingContext3 {
            public BlockTableRecord modelSpace;
            public Transaction tr;
            public Func<ObjectId, Table> tableLookup;

            /// <summary>
            /// (x, y) is the top-left corner. Vertices run right, then down by height, then back
            /// left, and Closed joins the last vertex to the first. The rectangle is appended to
            /// modelSpace and registered with tr, so modelSpace must be open for write and the
            /// caller must commit tr for the shape to persist.
            /// </summary>
            internal void AddRectangle(double x, double y, double width, double height) {
                Polyline rect = new Polyline();
                rect.AddVertexAt(0, new Point2d(x, y), 0.0, 0.0, 0.0);
                rect.AddVertexAt(1, new Point2d(x + width, y), 0.0, 0.0, 0.0);
                rect.AddVertexAt(2, new Point2d(x + width, y - height), 0.0, 0.0, 0.0);
                rect.AddVertexAt(3, new Point2d(x, y - height), 0.0, 0.0, 0.0);
                rect.Closed = true;
                modelSpace.AppendEntity(rect);
                tr.AddNewlyCreatedDBObject(rect, true);
            }
            /// <summary>
            /// Opens the object read-only through tr. The cast throws if the id is not a Table.
            /// </summary>
            internal Table GetTable(ObjectId id) => (Table)tr.GetObject(id, OpenMode.ForRead);
        }
        private sealed class NewObjectFilter {
            public HashSet<ObjectId> before;

            /// <summary>
            /// Selects ids absent from the before snapshot whose DXF class name equals one fixed
            /// string, that is, entities of one kind added after the snapshot was taken.
            /// </summary>
            internal bool IsNewOfKind(ObjectId id) => !before.Contains(id) && id.ObjectClass.DxfName == StringTable.ET();
        }
        private sealed class ProjectLogger {
            public string progress;
            public int rows;
            public int badRows;
            public StringBuilder log;
            public Database database;

            internal void WriteProgress(string message) {
                try {
                    // Appends a timestamped line to the progress file as UTF-8 without a
                    // byte-order mark. Any exception from the write is swallowed, so a logging
                    // failure never reaches the caller.
                    File.AppendAllText(progress, $"{DateTime.Now.ToString(StringTable.caA())}{StringTable.GetString53()}{message}{Environment.NewLine}", new UTF8Encoding(false));
                } catch {
                }
            }
            internal void LogRow(string name, string kind, string expected, string actual) {
                // Every call counts one row, and counts a bad row when expected and actual differ
                // under ordinal ==. The full row goes to log. The progress file gets a shorter
                // line that includes the actual value only on a mismatch.
                rows = rows + 1;
                bool same = expected == actual;
                if (!same) {
                    badRows = badRows + 1;
                }
                log.AppendLine($"{name}{StringTable.Nm()}{kind}{StringTable.Nm()}{expected}{StringTable.Nm()}{actual}{StringTable.Nm()}{(same ? StringTable.GetString337() : StringTable.ez())}");
                WriteProgress($"{name}{StringTable.Nm()}{kind}{StringTable.Nm()}{(same ? StringTable.GetString337() : StringTable.DTY() + actual)}");
            }
            internal int CountEntries(out int distinctRoutes) {
                DictionaryReader reader = new DictionaryReader();
                // Opens its own transaction and reads the stored key/value data of every
                // model-space object. It keeps the entries DelegateCache marks as flagged and
                // returns how many there are. distinctRoutes counts the distinct route names among
                // them.
                reader.transaction = database.TransactionManager.StartOpenCloseTransaction();
                try {
                    List<Dictionary<string, string>> entries = ((BlockTableRecord)reader.transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(database), OpenMode.ForRead)).Cast<ObjectId>()
                        .Select<ObjectId, DBObject>(reader.ReadObject)
                        .Select<DBObject, Dictionary<string, string>>(reader.ReadData)
                        .Where<Dictionary<string, string>>(DelegateCache.Instance.IsFlaggedEntry)
                        .ToList();
                    distinctRoutes = entries.Select<Dictionary<string, string>, string>(DelegateCache.Instance.GetRouteName).Distinct().Count();
                    return entries.Count;
                } finally {
                    if (reader.transaction != null) {
                        ((IDisposable)reader.transaction).Dispose();
                    }
                }
            }
            internal List<string> ListTableHandles() {
                TableFinder finder = new TableFinder();
                finder.transaction = database.TransactionManager.StartOpenCloseTransaction();
                try {
                    // Describes the top table of each placed-table group and sorts the
                    // descriptions ordinally, so the output order does not depend on dictionary
                    // order. The trailing ToList runs the query before the transaction is
                    // disposed.
                    return Commands.GetPlacedTables(database).Values
                        .Select<(Point3d, List<ObjectId>), string>(finder.DescribeTopTable)
                        .OrderBy<string, string>(DelegateCache.Instance.ReturnText, StringComparer.Ordinal)
                        .ToList();
                } finally {
                    if (finder.transaction != null) {
                        ((IDisposable)finder.transaction).Dispose();
                    }
                }
            }
        }
        private sealed class HouseCaptionBuilder {
            public ProjectSettings projectSettings;
            public VruRecord house;
            public ProjectLogger logger;

            internal bool SyncAll() {
                // Passes the logger's database and the stored settings to Topology.SyncAll, with
                // fixed DelegateCache callbacks, and returns its result.
                return Topology.SyncAll(logger.database, projectSettings, DelegateCache.Instance.AcceptAnyText3, DelegateCache.Instance.IgnoreText3, DelegateCache.Instance.SkipText);
            }
            internal string CaptionWithStyle(string style)
            {
                // Loads settings from the database on each call instead of using projectSettings,
                // so the style override is applied to this loaded instance only.
                ProjectSettings settings = ProjectSettings.Load(logger.database);
                settings.HouseLabelStyle = style;
                return DistributionBoard.PlanCaption(house, settings);
            }
        }
        private sealed class DictionaryReader {
            public OpenCloseTransaction transaction;

            /// <summary>
            /// Both delegates read through transaction, so it must be set and open while the query
            /// is enumerated.
            /// </summary>
            internal DBObject ReadObject(ObjectId id) => transaction.GetObject(id, OpenMode.ForRead);
            internal Dictionary<string, string> ReadData(DBObject obj) => NzStore.Read(transaction, obj);
        }
        private sealed class TableFinder {
            public OpenCloseTransaction transaction;
            public Func<ObjectId, DBObject> objectLookup;

            internal string DescribeTopTable((Point3d, List<ObjectId>) v) {
                // Opens each id in the group and keeps only Tables. It orders them descending by
                // GetRowPositionY and formats the first. A group with no tables yields the fixed
                // fallback string. ReadObject is wrapped in a delegate once and cached in
                // objectLookup.
                return v.Item2.Select<ObjectId, DBObject>(objectLookup ?? (objectLookup = new Func<ObjectId, DBObject>(ReadObject)))
                    .OfType<Table>()
                    .OrderByDescending<Table, double>(DelegateCache.Instance.GetRowPositionY)
                    .Select<Table, string>(DelegateCache.Instance.FormatTablePosition)
                    .FirstOrDefault() ?? StringTable.FB();
            }
            internal DBObject ReadObject(ObjectId id) => transaction.GetObject(id, OpenMode.ForRead);
        }
        private sealed class TableEntryQuery {
            public OpenCloseTransaction transaction;
            public Func<ObjectId, bool> tableTest;
            public Func<KeyValuePair<string, (Point3d, List<ObjectId>)>, bool> groupFilter;
            public Func<ObjectId, string> entryFormatter;

            /// <summary>
            /// True when no id in the group opens as a Table, and also true for an empty group. The
            /// IsTable delegate is created once and cached in tableTest.
            /// </summary>
            internal bool HasNoTable(KeyValuePair<string, (Point3d, List<ObjectId>)> kv) => !kv.Value.Item2.Any(tableTest ?? (tableTest = new Func<ObjectId, bool>(IsTable)));
            internal bool IsTable(ObjectId id) => transaction.GetObject(id, OpenMode.ForRead) is Table;
            internal string DescribeEntry(ObjectId id) {
                // Builds the DXF class name, a separator, and the object's stored key/value pairs
                // joined by a fixed separator. Pairs that DelegateCache treats as special keys are
                // left out.
                return id.ObjectClass.DxfName + StringTable.GetString53() + string.Join(StringTable.eu(), NzStore.Read(transaction, transaction.GetObject(id, OpenMode.ForRead))
                    .Where<KeyValuePair<string, string>>(DelegateCache.Instance.IsNotSpecialKey)
                    .Select<KeyValuePair<string, string>, string>(DelegateCache.Instance.FormatKeyValue));
            }
        }
        private sealed class RouteCommandHelper {
            public double originX;
            public ProjectSettings s;
            public double originY;
            public ObjectId trenchPointId;
            public Database db;
            public List<string> crossWarn;
            public PoleRecord crossNow;
            public ObjectId downB;
            public ObjectId route;
            public ObjectId secondTrenchPointId;
            public MatchEvaluator tagEvaluator;

            /// <summary>
            /// Converts both coordinates with s.ToUnits and offsets them by the stored origin. z is
            /// always 0.
            /// </summary>
            internal Point3d ToPoint(double x, double y) => new Point3d(originX + s.ToUnits(x), originY + s.ToUnits(y), 0.0);
            internal bool StartsAtTp(KlLineRecord line) => line.StartId == trenchPointId;
            internal PoleRecord PoleAt(ObjectId routeId, int index) {
                // Opens its own transaction, takes the route's own poles sorted by distance, and
                // returns the one at index. ElementAt throws if the route has fewer than index + 1
                // poles.
                using (OpenCloseTransaction tx = db.TransactionManager.StartOpenCloseTransaction()) {
                    return Drawing.OwnPolesOnRoute(db, tx, (Polyline)tx.GetObject(routeId, OpenMode.ForRead), s)
                        .OrderBy<(PoleRecord, double), double>(DelegateCache.Instance.GetPoleDistance)
                        .ElementAt(index).Item1;
                }
            }
            internal string PoleMark(ObjectId id) {
                using (OpenCloseTransaction tx = db.TransactionManager.StartOpenCloseTransaction()) {
                    // Returns the fixed fallback string when ReadPole gives null or the pole's
                    // Mark is null.
                    return Drawing.ReadPole(tx, id)?.Mark ?? StringTable.FB();
                }
            }
            internal void AddCrossWarning(string message) => crossWarn.Add(message);
            /// <summary>
            /// True when the remark text contains crossNow's number between two fixed fragments and
            /// also contains a second fixed marker. crossNow must be set before this runs.
            /// </summary>
            internal bool IsCrossRemark(Remark remark) => remark.Text.Contains(StringTable.VQ() + crossNow.Number + StringTable.Text710()) && remark.Text.Contains(StringTable.LookupString16437());
            internal string PoleNumbers(ObjectId routeId) {
                using (OpenCloseTransaction tx = db.TransactionManager.StartOpenCloseTransaction()) {
                    // Runs the same pole query as PoleAt, but sorts by GetPoleDelta and joins
                    // every pole number into one string.
                    return string.Join(StringTable.GetString149(), Drawing.OwnPolesOnRoute(db, tx, (Polyline)tx.GetObject(routeId, OpenMode.ForRead), s)
                        .OrderBy<(PoleRecord, double), double>(DelegateCache.Instance.GetPoleDelta)
                        .Select<(PoleRecord, double), string>(DelegateCache.Instance.GetPoleNumber));
                }
            }
            internal void MarkDoneCircuit(string circuit) {
                OptionalValueWriter writer = new OptionalValueWriter();
                writer.Value = circuit;
                // Writes circuit into the route data of downB, then renumbers poles starting from
                // crossNow re-read by Id, all in one transaction. If either step throws, disposing
                // without Commit discards both changes.
                using (Transaction transaction = db.TransactionManager.StartTransaction()) {
                    Drawing.UpdateRouteData(transaction, (Polyline)transaction.GetObject(downB, OpenMode.ForWrite), new Action<Dictionary<string, string>>(writer.WriteOptionalValue));
                    Drawing.RenumberFrom(db, transaction, Drawing.ReadPole(transaction, crossNow.Id), s, null);
                    transaction.Commit();
                }
            }
            /// <summary>
            /// Compares with the handle's string form, so SourceId must be stored in that same
            /// form.
            /// </summary>
            internal bool IsFromTp(Ixdavel.Core.Calc.CalcResult result) => result.SourceId == trenchPointId.Handle.ToString();
            internal bool IsInputFromTp(Ixdavel.Core.Calc.CalcInput input) => input.SourceId == trenchPointId.Handle.ToString();
            internal string ReplaceThirdPoleTag(string text) {
                // Rewrites each match of a fixed pattern through EvaluateTag. The evaluator
                // delegate is created once and cached.
                return Regex.Replace(text, StringTable.DTy(), tagEvaluator ?? (tagEvaluator = new MatchEvaluator(EvaluateTag)));
            }
            internal string EvaluateTag(Match match) {
                // A match is replaced only when it equals a fixed prefix plus the number of the
                // pole at index 3 on route. Every match calls PoleAt again, which opens a
                // transaction and re-sorts the poles, and a route with fewer than four poles makes
                // it throw.
                if (!(match.Value == StringTable.CtY() + PoleAt(route, 3).Number)) {
                    return match.Value;
                }
                return StringTable.DTZ();
            }
            internal List<string> TaggedTexts(Transaction transaction, string tag) {
                TaggedTextFinder finder = new TaggedTextFinder();
                finder.Tx = transaction;
                finder.tag = tag;
                // Scans model space through the caller's transaction and keeps only valid
                // entities. It reads them as MText through finder and keeps those carrying tag,
                // then returns their contents.
                return ((BlockTableRecord)finder.Tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>()
                    .Where<ObjectId>(DelegateCache.Instance.IsValidEntity2)
                    .Select<ObjectId, MText>(finder.GetMText)
                    .Where<MText>(finder.HasTag)
                    .Select<MText, string>(DelegateCache.Instance.MTextContents)
                    .ToList();
            }
            internal int CountTagged(Transaction transaction, string tag) {
                TagCounter counter = new TagCounter();
                counter.Tx = transaction;
                counter.tag = tag;
                // Counts the model-space ids that the counter reports as carrying tag, using the
                // caller's transaction.
                return ((BlockTableRecord)counter.Tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>()
                    .Count<ObjectId>(counter.IsTagged);
            }
            internal void DrawScheme(IEnumerable<string> names, ref LabelAnchor anchor) {
                using (Transaction transaction = db.TransactionManager.StartTransaction()) {
                    // Re-reads the trench point record inside a new transaction, builds its scheme
                    // lines, and draws them with names at anchor's location, then commits. Only
                    // anchor.Location is read here.
                    TpRecord record = FeedChecks.Read(transaction, trenchPointId);
                    Commands.DrawSchemeAt(db, transaction, s, record, Commands.BuildSchemeLines(db, transaction, s, record), names.ToList(), 0, anchor.Location, false);
                    transaction.Commit();
                }
            }
            internal ObjectId NodeObjectId(Ixdavel.Core.Calc.CalcNode node) {
                try {
                    // node.Id is parsed as a hexadecimal handle; for example, "1A3" becomes 419.
                    // Any exception from the parsing or from the handle lookup returns
                    // ObjectId.Null instead.
                    return db.GetObjectId(false, new Handle(Convert.ToInt64(node.Id, 16)), 0);
                } catch {
                    return ObjectId.Null;
                }
            }
            internal string DescribeLineSection(Transaction transaction, KlLineRecord line) {
                CircuitNumberMatcher matcher = new CircuitNumberMatcher();
                matcher.Line32 = line;
                PoleRecord endPole = CableLayout.PoleEnd(transaction, matcher.Line32.EndId);
                // The section comes from the end pole's route: first the section of the first
                // circuit matching the line, then the route's own section, then 0 when there is no
                // end pole or route. For example, a route with section 2 and no matching circuit
                // gives 2.
                RouteInfo routeInfo = endPole == null ? null : Drawing.ReadRoute(transaction, endPole.RouteId, s);
                int? circuitSection = routeInfo == null ? null : routeInfo.Circuits.FirstOrDefault(matcher.MatchesLineCircuit)?.Section;
                int section = circuitSection.HasValue ? circuitSection.GetValueOrDefault() : routeInfo?.Section ?? 0;
                return $"{matcher.Line32.Name}{StringTable.DTz()}{section}{StringTable.DtA()}{matcher.Line32.Section}";
            }
            /// <summary>
            /// Like StartsAtTp, but leaves out records that PoleLayout.IsLine accepts.
            /// </summary>
            internal bool StartsAtTpCable(KlLineRecord line) => line.StartId == trenchPointId && !PoleLayout.IsLine(line);
            internal bool FindBasis(Transaction transaction, out string basis) {
                int count;
                // Takes the first collected remark that carries the marker; the count returned by
                // Collect is not used. basis falls back to a fixed string when there is no such
                // remark or its Basis is null. The return value says whether a remark was found.
                Remark remark = Protocol.Collect(db, transaction, s, out count).FirstOrDefault<Remark>(DelegateCache.Instance.RemarkHasMarker);
                basis = remark?.Basis ?? StringTable.GetString30();
                return remark != null;
            }
            /// <summary>
            /// Same comparison as IsFromTp, made against the second trench point's handle.
            /// </summary>
            internal bool IsFromSecondTp(Ixdavel.Core.Calc.CalcResult result) => result.SourceId == secondTrenchPointId.Handle.ToString();
        }
        private sealed partial class TrenchContext {
            public List<KlLineRecord> exits;
            public TrenchRecord trench;
        }
    }
}
