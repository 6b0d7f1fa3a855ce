/*
 * Holds small instance methods that are passed as delegates to LINQ calls and UI mappers, plus two
 * interactive workflows that use them. DelegateCache turns report items, lines, crossings, cable
 * candidates and split text rows into UI rows, keys, predicates and strings. PickAndRotateBlock
 * finds an asset block, searches for a nearby curve angle to snap to, lets the user drag a
 * rotation jig, and then applies the angle. MassPickContext carries the state of a mass cable
 * pick. Its ApplyMassPick calls CableLayout.MassPick, copies each accepted result into its row,
 * and then re-evaluates every row that shares a root with a picked row. The small matcher classes
 * each hold one captured value, so one of their instance methods can serve as a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcDocument = Autodesk.AutoCAD.ApplicationServices.Document;
using CoreLabels = Ixdavel.Core.Kl;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Export;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Maps a report item to a window row. A separator and the Where text are appended to the
        /// title only when Where is non-empty. Enabled comes from Actionable, so rows that cannot
        /// be acted on show as disabled.
        /// </summary>
        internal Ui.UpdateDocsWindow.DocRow ToDocRow(ReportItem item)
        {
            return new Ui.UpdateDocsWindow.DocRow
            {
                Group = item.Group,
                Title = item.Title + (item.Where.Length > 0 ? StringTable.GetString313() + item.Where : StringTable.GetString30()),
                How = item.How,
                Status = item.Status,
                Kind = item.Kind,
                HandWarn = item.HandWarn,
                Checked = item.Checked,
                Enabled = item.Actionable
            };
        }

        internal bool IsDisabledRow(Ui.UpdateDocsWindow.DocRow row) => !row.Enabled;

        /// <summary>
        /// This and HasRealKey are exact complements. Both compare the key to the placeholder with
        /// string equality.
        /// </summary>
        internal bool IsPlaceholderKey(ReportItem item) => item.Key == StringTable.KeyPlaceholder();

        internal bool HasRealKey(ReportItem item) => item.Key != StringTable.KeyPlaceholder();

        /// <summary>
        /// Used as a sort key, where lower ranks first. Keys that start with the update prefix
        /// (ordinal, case-sensitive) rank 0, and all other keys rank 1. A prefixed key therefore
        /// sorts ahead of a key like "x1" when ordered ascending.
        /// </summary>
        internal int KeyPriorityRank(ReportItem item) => !item.Key.StartsWith(StringTable.UpdateKeyPrefix(), StringComparison.Ordinal) ? 1 : 0;

        /// <summary>
        /// Picks one of three status texts. Hand gets its own text, Old gets another, and every
        /// other state, including Unknown, gets the third.
        /// </summary>
        internal Ui.UpdateLine ToUpdateLine(ReportItem item)
        {
            return new Ui.UpdateLine
            {
                Text = item.Title + StringTable.DashSeparator() + (item.State == UpdateState.Hand ? StringTable.CachedString17821() : item.State == UpdateState.Old ? StringTable.CachedString17820() : StringTable.CachedString17819())
            };
        }

        internal bool IsHandOrUnknownState(ReportItem item) => item.State == UpdateState.Unknown || item.State == UpdateState.Hand;

        internal bool HasNonPlaceholderKey(ReportItem item) => item.Key != StringTable.KeyPlaceholder();

        internal string ReportText2(Ui.UpdateReport report) => report.Text();

        internal bool IsNotErased3(ObjectId id) => !id.IsErased;

        /// <summary>
        /// Builds a single line with kind, name, power, cos phi and phase count, each value after
        /// its label string. Values use default ToString formatting.
        /// </summary>
        internal string DescribeConsumer(Consumer c)
        {
            return $"{c.Kind}{StringTable.GetString53()}{c.Name}{StringTable.PowerLabel()}{c.PowerKw}{StringTable.CosPhiLabel()}{c.CosPhi}{StringTable.CachedString17822()}{c.Phases}";
        }

        /// <summary>
        /// A limit of 2 splits only at the first '=': "a=b=c" gives ["a", "b=c"]. Text with no '='
        /// gives a one-element array, so check HasTwoParts2 before calling SecondPart.
        /// </summary>
        internal string[] SplitKeyValue(string text) => text.Split(new[] { '=' }, 2);

        internal bool HasTwoParts2(string[] parts) => parts.Length == 2;

        internal string FirstPart(string[] parts) => parts[0];

        internal string SecondPart(string[] parts) => parts[1];

        internal double SegmentLength3(CoreLabels.TrenchSegment segment) => segment.LengthM;

        internal bool IsPipeCrossing(AutoCrossing crossing) => crossing.Pipe;

        internal string PrefixWithVc(string text) => StringTable.VcPrefix() + text;

        internal int CrossingNumber(CrossingRecord crossing) => crossing.Number;

        internal bool IsMatchingLayingKind(LayingMark mark) => mark.Kind == StringTable.MatchLayingKind();

        /// <summary>
        /// Despite the name, this returns true only when Ok equals false. Use it to pick the
        /// failing obstacle checks.
        /// </summary>
        internal bool IsObstacleOk(CoreLabels.ObstacleCheck check) => check.Ok == false;

        internal bool HasNoClearance(CoreLabels.ObstacleCheck check) => !check.ClearM.HasValue;

        internal string ObstacleText(CoreLabels.ObstacleCheck check) => check.Text;

        /// <summary>
        /// Copies eleven candidate fields into the record in a fixed order. The generic argument
        /// order must match the order of the constructor arguments.
        /// </summary>
        internal CableCheckRecord<int, string, bool, double, double?, double?, double?, double?, double?, List<string>, List<string>> ToSectionTuple(CableLayout.SectionCandidate c)
        {
            return new CableCheckRecord<int, string, bool, double, double?, double?, double?, double?, double?, List<string>, List<string>>(c.Section, c.Cable, c.Current, c.CurrentA, c.CurrentEmergencyA, c.AllowableA, c.DeltaUPercent, c.DeltaUEmergencyPercent, c.Ik1A, c.Fails, c.Open);
        }

        internal bool SectionPasses2(CableLayout.SectionCandidate c) => c.Passes;

        internal bool SectionIsCurrent(CableLayout.SectionCandidate c) => c.Current;

        internal TextResult<string, List<string>, List<string>> ToFeederTuple(CableLayout.FeederCandidate c)
        {
            return new TextResult<string, List<string>, List<string>>(c.Text, c.Fails, c.Open);
        }

        internal bool FeederPasses(CableLayout.FeederCandidate c) => c.Passes;

        /// <summary>
        /// Builds exactly the same record as ToSectionTuple.
        /// </summary>
        internal CableCheckRecord<int, string, bool, double, double?, double?, double?, double?, double?, List<string>, List<string>> ToSectionTupleCopy(CableLayout.SectionCandidate c)
        {
            return new CableCheckRecord<int, string, bool, double, double?, double?, double?, double?, double?, List<string>, List<string>>(c.Section, c.Cable, c.Current, c.CurrentA, c.CurrentEmergencyA, c.AllowableA, c.DeltaUPercent, c.DeltaUEmergencyPercent, c.Ik1A, c.Fails, c.Open);
        }

        /// <summary>
        /// Matches the signature of the Select overload that passes an index, pairing each BOM row
        /// with its position. HasSpans then filters on Level == 1, and LabelText returns the stored
        /// index.
        /// </summary>
        internal (BomRow, int) ToBomLevelPair(BomRow row, int index) => (row, index);

        internal bool HasSpans((BomRow, int) x) => x.Item1.Level == 1;

        internal int LabelText((BomRow, int) x) => x.Item2;

        internal string SheetName3(XlsxSheet sheet) => sheet.Name;

        internal bool IsLayingKindEqual(LayingMark mark) => mark.Kind == StringTable.MatchLayingKind();

        internal string LineName(KlLineRecord line) => line.Name;

        internal ObjectId LineObjectId(KlLineRecord line) => line.Id;

        internal string OccupancyLineName(CoreLabels.CableOccupancy occupancy) => occupancy.LineName;

        /// <summary>
        /// Reads parts[2] and parts[3], so the array needs at least four elements.
        /// SplitPipeRowPadded always supplies five. Returns true when the third part is not the
        /// empty marker or the fourth part contains the flag text.
        /// </summary>
        internal bool HasUnnamedOrFlaggedPart(string[] parts) => parts[2] != StringTable.EmptyPartMarker() || parts[3].Contains(StringTable.CachedString17823());

        internal bool HasNamedSecondPart(string[] parts) => parts[2] != StringTable.EmptyPartMarker();

        /// <summary>
        /// Resize pads or truncates to exactly five parts. "a|b" becomes ["a","b",null,null,null],
        /// and the nulls are then replaced with the empty text. Any parts after the fifth are
        /// dropped.
        /// </summary>
        internal string[] SplitPipeRowPadded(string text)
        {
            string[] parts = text.Split('|', StringSplitOptions.None);
            Array.Resize(ref parts, 5);
            return parts.Select(NullToEmptyText).ToArray();
        }

        internal string NullToEmptyText(string text) => text ?? StringTable.GetString30();

        internal IEnumerable<CheckLine> CalcChecks(CalcResult result) => result.Checks;

        internal IEnumerable<CheckLine> CalcChecksAlt(CalcResult result) => result.Checks;

        internal IEnumerable<CheckLine> CalcChecksSecond(CalcResult result) => result.Checks;

        /// <summary>
        /// The name compared against is read through GetEnvOrDefault, using the dot text as the
        /// default.
        /// </summary>
        internal bool IsNamedLine2(KlLineRecord line) => line.Name == Commands.GetEnvOrDefault(StringTable.CachedString17824(), StringTable.DotText());

        internal int CrossingNumberAlt(CrossingRecord crossing) => crossing.Number;

        internal bool HasNamedThirdPart(string[] parts) => parts[2] != StringTable.EmptyPartMarker();

        internal bool HasNoMembers(TrenchRecord trench) => trench.Members.Count == 0;

        internal string LayingKindName(LinePiece piece) => piece.Laying.Kind;

        /// <summary>
        /// Produces the group's laying-kind title, a separator, and the summed piece lengths in the
        /// length format. For pieces 10.5 and 4.5 the sum is 15.
        /// </summary>
        internal string CountOfGroup(IGrouping<string, LinePiece> group)
        {
            return $"{CoreLabels.LayingKinds.Title(group.Key)}{StringTable.GetString53()}" + group.Sum(PieceLength3).ToString(StringTable.LengthFormat());
        }

        internal double PieceLength3(LinePiece piece) => piece.Length;

        internal string OccupancyLineNameAlt(CoreLabels.CableOccupancy occupancy) => occupancy.LineName;

        internal bool HasNamedThirdPartAlt(string[] parts) => parts[2] != StringTable.EmptyPartMarker();

        internal string LineNameAlt(KlLineRecord line) => line.Name;

        internal string LineNameSecond(KlLineRecord line) => line.Name;

        internal IEnumerable<CheckLine> CalcChecksThird(CalcResult result) => result.Checks;

        internal int Identity3(int value) => value;

        internal bool HasTransformer2(TpRecord tp) => tp.Transformer2 is not null;

        /// <summary>
        /// These three setters each store a different fixed VruFrom value on the line. They change
        /// the passed record in place.
        /// </summary>
        internal void SetVruFromYes(KlLineRecord line) { line.VruFrom = StringTable.VruFromYes(); }

        internal void SetVruFromAlt(KlLineRecord line) { line.VruFrom = StringTable.VruFromAlt(); }

        internal bool IsNamedSpecialLine(KlLineRecord line) => line.Name == StringTable.SpecialLineName();

        internal void SetVruFromThird(KlLineRecord line) { line.VruFrom = StringTable.VruFromThird(); }

        internal bool IsNamedOtherLine(KlLineRecord line) => line.Name == StringTable.OtherLineName();

        internal bool HasTransformer2Alt(TpRecord tp) => tp.Transformer2 is not null;

        internal string LineNameThird(KlLineRecord line) => line.Name;

        internal bool IsNotBus22(KlLineRecord line) => line.Bus != 2;

        internal KlLineRecord LineItself(KlLineRecord line) => line;

        /// <summary>
        /// Bus 2 maps to side 2, and any other bus value (for example 0 or 1) maps to side 1. This
        /// matches IsNotBus22.
        /// </summary>
        internal int BusSideNumber(KlLineRecord line) => line.Bus != 2 ? 1 : 2;

        internal int CurrentOf(CableBalancer.WorkItem item) => item.Current;

        /// <summary>
        /// Joins the two tuple strings with the dash separator.
        /// </summary>
        internal string FirstItemMatches((string, string) x) => x.Item1 + StringTable.DashSeparator() + x.Item2;

        internal ObjectId FormatCountEntryLower(KeyValuePair<KlLineRecord, int> pair) => pair.Key.Id;

        internal int PairValue(KeyValuePair<KlLineRecord, int> pair) => pair.Value;

        internal bool HasTransformer2Third(TpRecord tp) => tp.Transformer2 is not null;

        internal bool HasTransformer2Fourth(TpRecord tp) => tp.Transformer2 is not null;

        internal int BusSectionOf(SubstationResult result) => result.BusSection;

        /// <summary>
        /// Wraps the row in a matcher so CellMatchesPrefix can be used as the Any predicate.
        /// Returns true if any entry of Commands.WalkLines matches.
        /// </summary>
        internal bool ContainsWalkLine(string[] row)
        {
            var matcher = new RowPrefixMatcher2 { Cells = row };
            return Commands.WalkLines.Any(matcher.CellMatchesPrefix);
        }

        /// <summary>
        /// The length check stops an empty split result from throwing on parts[0].
        /// </summary>
        internal bool FirstPartIsXo(string[] parts) => parts.Length != 0 && parts[0] == StringTable.XoMarker();

        internal bool IsNotNullId2(ObjectId id) => !id.IsNull;

        /// <summary>
        /// The dictionary indexer throws if the type key is missing. The 'as' cast turns a
        /// non-string value into null, which gives false. Otherwise the type must equal one of the
        /// eight accepted field types.
        /// </summary>
        internal bool IsKnownFieldType(Dictionary<string, object> field)
        {
            string type = field[StringTable.GetString67()] as string;
            return type != null
                && (type == StringTable.FieldTypeA() || type == StringTable.FieldTypeB() || type == StringTable.FieldTypeC()
                    || type == StringTable.FieldTypeD() || type == StringTable.FieldTypeE() || type == StringTable.FieldTypeF()
                    || type == StringTable.FieldTypeG() || type == StringTable.FieldTypeH());
        }

        /// <summary>
        /// Uses the indexer for both keys, so both must be present. Values are formatted with their
        /// default ToString.
        /// </summary>
        internal string DescribeFieldPair(Dictionary<string, object> field)
        {
            return $"{field[StringTable.GetString67()]}{StringTable.PairSeparator()}{field[StringTable.GetString68()]}";
        }

        internal bool IsNotNullIdAlt(ObjectId id) => !id.IsNull;

        internal ObjectId GetSegmentsFromTuple((ObjectId, string) x) => x.Item1;

        internal bool IsNotErasedAlt2(ObjectId id) => !id.IsErased;

        /// <summary>
        /// Atan2 gives the table direction's angle in radians in (-π, π]. A direction of (0,1)
        /// gives π/2, and (-1,0) gives π.
        /// </summary>
        internal double TableDirectionAngle(Table table) => Math.Atan2(table.Direction.Y, table.Direction.X);

        /// <summary>
        /// Returns true when the first tuple item equals the scheme key prefix exactly.
        /// DescribePointGroup instead tests whether the key starts with that prefix, using ordinal
        /// comparison.
        /// </summary>
        internal bool GetTupleValue2((string, string, DocTable) p) => p.Item1 == StringTable.SchemeKeyPrefix();

        /// <summary>
        /// Returns true when the third element of the outer tuple is null.
        /// </summary>
        internal bool GetInstallationName(((string, string, DocTable), string, string) x) => x.Item3 == null;

        internal bool DescribePointGroup(KeyValuePair<string, (Point3d, List<ObjectId>)> p) => p.Key.StartsWith(StringTable.SchemeKeyPrefix(), StringComparison.Ordinal);

        internal int BusSectionNumber(SubstationResult result) => result.BusSection;

        /// <summary>
        /// HTML-encodes the text before placing it between the fixed opening and closing strings,
        /// so markup characters in the text cannot break the surrounding fragment.
        /// </summary>
        internal string WrapRowText(string text) => StringTable.CachedString17825() + Commands.EncodeHtml(text) + StringTable.CachedString17826();

        /// <summary>
        /// An extra marker string is inserted only when count is 2 or more. The text is
        /// HTML-encoded like in WrapRowText.
        /// </summary>
        internal string DescribeBusRow(string text, int count)
        {
            return $"{StringTable.CachedString17827()}{(count >= 2 ? StringTable.CachedString17828() : StringTable.GetString30())}{StringTable.RowTextMiddle()}{Commands.EncodeHtml(text)}{StringTable.CachedString17829()}";
        }

        internal string FeederName(OneLineFeeder feeder) => feeder.Name;

        internal Point2d ToPoint2d2(Point3d p) => new Point2d(p.X, p.Y);

        internal bool IsLoaded(KlLineRecord line) => line != null;

        internal string LineNameFourth(KlLineRecord line) => line.Name;

        internal double FirstCoordinate((double, double) p) => p.Item1;

        internal double HasTwoSegmentResults((double, double) p) => p.Item2;

        /// <summary>
        /// Adds a suffix to the name when PoleLayout.IsLine reports the line as a line.
        /// </summary>
        internal string LineNameWithKind(KlLineRecord line) => line.Name + (PoleLayout.IsLine(line) ? StringTable.LoadString17100() : StringTable.GetString30());

        internal string LineNameFifth(KlLineRecord line) => line.Name;

        internal string LineNameSixth(KlLineRecord line) => line.Name;

        internal ObjectId LineIdFirst(KlLineRecord line) => line.Id;

        internal ObjectId LineIdSecond(KlLineRecord line) => line.Id;

        internal string LineNameSeventh(KlLineRecord line) => line.Name;

        internal double HasNonCircuitOneConsumer((double, double) p) => p.Item1;

        internal double PoleOfAltB((double, double) p) => p.Item1;

        internal double PoleOfAltC((double, double) p) => p.Item2;

        internal ObjectId LineIdThird(KlLineRecord line) => line.Id;

        internal bool IsNonEmpty3(string text) => text.Length > 0;

        internal int SegmentCableCount2(CoreLabels.TrenchSegment segment) => segment.CableCount;

        /// <summary>
        /// Converts the line's ObjectId to its handle text through CableLayout.HandleOf.
        /// </summary>
        internal string LineHandle(KlLineRecord line) => CableLayout.HandleOf(line.Id);

        /// <summary>
        /// Returns true when the label's What equals either of the two label kinds.
        /// </summary>
        internal bool BuildSummaryRow(KeyValuePair<ObjectId, CableLayout.LabelItem> entry)
        {
            string what = entry.Value.What;
            return what == StringTable.LabelKindA() || what == StringTable.LabelKindB();
        }

        internal ObjectId EntryKey(KeyValuePair<ObjectId, CableLayout.LabelItem> entry) => entry.Key;

        /// <summary>
        /// Runs in two steps. The first transaction takes the first selected object that has an
        /// asset record and commits without changing anything. If there is none, the user is asked
        /// to pick an entity, and cancelling ends the command.
        /// </summary>
        internal void PickAndRotateBlock()
        {
            AcDocument doc = Commands.Doc; Editor ed = doc.Editor; Database db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            ObjectId blockId = ObjectId.Null;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in Ui.ContextMenus.SelectedObjects(doc, tr))
                {
                    if (Commands.HasAssetRecord(tr, id))
                    {
                        blockId = id;
                        break;
                    }
                }
                tr.Commit();
            }
            if (blockId.IsNull)
            {
                PromptEntityResult r = ed.GetEntity(new PromptEntityOptions(StringTable.CachedString17830()));
                if (r.Status != PromptStatus.OK) return;
                blockId = r.ObjectId;
            }
            // Read before the second transaction opens and passed to the jig as its base view
            // angle.
            double viewAngle = DrawingMath.GetViewAngle(db);
            double angle;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Checked again because a picked entity may have no asset record. In that case a
                // message is reported and nothing is rotated.
                if (!Commands.HasAssetRecord(tr, blockId))
                {
                    tr.Commit();
                    Commands.Report(StringTable.CachedString17831());
                    return;
                }
                // The direct cast assumes an entity with an asset record is a BlockReference.
                BlockReference blk = (BlockReference)tr.GetObject(blockId, OpenMode.ForRead);
                // Blocks with a pole record or an EnOut record search for a curve within 6 m
                // (converted to drawing units), using the curve kind filter. Any other block
                // searches within three pole diameters with no filter. The search may find
                // nothing, in which case snap is null.
                double? snap = PoleLayout.ReadPole(tr, blockId) != null || EnOut.Read(tr, blockId, null) != null
                    ? AngleMath.FindNearestCurveAngle(db, tr, blk.Position, s.ToUnits(6d), blockId, StringTable.CurveKindFilter())
                    : AngleMath.FindNearestCurveAngle(db, tr, blk.Position, 3d * s.ToUnits(s.PoleDiameterM), blockId, null);
                var jig = new AngleMath.RotationJig(blk, viewAngle, snap, s.ToUnits(s.TextHeightM));
                // The transaction is committed before dragging. In console mode the method returns
                // without asking for or applying a rotation.
                tr.Commit();
                if (App.IsConsole) return;
                if (ed.Drag(jig).Status != PromptStatus.OK) return;
                angle = jig.Angle;
            }
            // Runs only after a successful drag. It is called after both transactions have closed.
            Commands.SetSymbolRotation(db, s, blockId, angle);
        }

        /// <summary>
        /// These four builders share one signature so they can be held by a common delegate type.
        /// Each passes the database, transaction and settings to its document builder.
        /// </summary>
        internal DocTable BuildWiresDocument(Database db, Transaction tr, ProjectSettings s, Dictionary<string, string> values) => Documents.Wires(db, tr, s);

        internal DocTable BuildPolesDocument(Database db, Transaction tr, ProjectSettings s, Dictionary<string, string> values) => Documents.PolesByLine(db, tr, s);

        internal DocTable BuildSagDocument(Database db, Transaction tr, ProjectSettings s, Dictionary<string, string> values) => Documents.Sag(db, tr, s);

        internal DocTable BuildAllWorksDocument(Database db, Transaction tr, ProjectSettings s, Dictionary<string, string> values) => CrossingMarks.WorksAll(db, tr, s);
    }

    /// <summary>
    /// State for a mass cable pick. The caller must set Database, Settings, Reference,
    /// TransformerId, rows and draft before calling any method. lineId is read by IsContextLine.
    /// </summary>
    private sealed class MassPickContext
    {
        public ObjectId lineId;
        public (List<CableLayout.TpLineRow>, List<string>) draft;
        public CoreLabels.KlReference Reference;
        public ProjectSettings Settings;
        public Database Database;
        public ObjectId TransformerId;
        public List<CableLayout.TpLineRow> rows;
        public Func<KlLineRecord, bool> LineMatcher;

        internal bool IsContextLine(KlLineRecord line) => line.Id == lineId;

        /// <summary>
        /// Finds the draft row with the same Key and compares six original values. Feeders are
        /// compared with CableLayout.SameFeeder. Returns false when no draft row has the key.
        /// </summary>
        internal bool IsSameAsDraftRow(CableLayout.TpLineRow row)
        {
            var matcher = new TpRowKeyMatcher { Row4 = row };
            CableLayout.TpLineRow before = draft.Item1.FirstOrDefault(matcher.HasSameKey);
            return before != null
                && before.OrigMark == row.OrigMark
                && before.OrigCores == row.OrigCores
                && before.OrigSection == row.OrigSection
                && before.OrigParallel == row.OrigParallel
                && CableLayout.SameFeeder(before.OrigFeeder, row.OrigFeeder)
                && before.OrigLocked == row.OrigLocked;
        }

        /// <summary>
        /// Returns an empty list when the mark is unknown, has no electrical data, or Reference has
        /// no ampacity table. Otherwise it returns the distinct sizes that have an R20 value, in
        /// ascending order. Sizes 35, 35 and 50 with no R20 at 50 give [35].
        /// </summary>
        internal List<int> CableAmpacityChoices(string mark, int parallel)
        {
            var filter = new AmpacityFilter { CableMark = Reference.Cable(mark) };
            if (filter.CableMark is null || !filter.CableMark.HasElectrical) return new List<int>();
            // Set only after the mark is validated, because HasAmpacityAt reads both fields.
            filter.Ampacity = Reference.Ampacity;
            if (filter.Ampacity is null) return new List<int>();
            return filter.CableMark.Sizes
                .Select(DelegateCache.Instance.GetSectionMm2)
                .Distinct()
                .Where(filter.HasAmpacityAt)
                .OrderBy(DelegateCache.Instance.IdentityValue)
                .ToList();
        }

        /// <summary>
        /// Keys of rows that pass IsUnlockedOriginallyLocked are added to opt.Unlocked before the
        /// pick. Each result is matched back to its picked row by line id. First throws if a result
        /// has no matching row.
        /// </summary>
        internal string ApplyMassPick(List<CableLayout.TpLineRow> picked)
        {
            var rootFilter = new RootFilter();
            var opt = new CableLayout.MassPickOptions { Maker = Settings.PickMaker, MinSection = Settings.PickMinSection, MaxSection = Settings.PickMaxSection, WithUnz = Settings.PickUnz };
            foreach (CableLayout.TpLineRow row in picked.Where(DelegateCache.Instance.IsUnlockedOriginallyLocked)) opt.Unlocked.Add(row.Key);
            List<CableLayout.MassPickRow> result = CableLayout.MassPick(Database, Settings, TransformerId, picked.Select(DelegateCache.Instance.GetLineId).ToList(), opt);
            int done = 0; List<string> notes = new List<string>();
            foreach (CableLayout.MassPickRow p in result)
            {
                var matcher = new LineIdMatcher4 { PickRow = p };
                CableLayout.TpLineRow row = picked.First(matcher.MatchesLineId);
                // Locked rows keep their values and get a note. So do results that were skipped,
                // did not pass, or have no feeder. Those notes use the result's reason, or a
                // default text when the reason is empty.
                if (row.Locked) { notes.Add(row.Name + StringTable.CachedString17832()); continue; }
                if (p.Skipped || !p.Passes || p.Feeder == null) { notes.Add(row.Name + StringTable.DashSeparator() + (p.Reason.Length > 0 ? p.Reason : StringTable.CachedString17833())); continue; }
                // Parallel is raised to at least 1, so a result with 0 parallel cables gives 1.
                row.Mark = p.Mark; row.Cores = p.Cores; row.Section = p.Section; row.Parallel = Math.Max(1, p.Parallel);
                // The new feeder comes from the result, but it keeps the row's existing feeder
                // name, UnzA and bus.
                FeederData fd = p.Feeder.Clone(); fd.Name = row.Feeder.Name; fd.UnzA = row.Feeder.UnzA; fd.Bus = row.Feeder.Bus;
                row.Feeder = fd;
                done++;
            }
            rootFilter.roots = new HashSet<string>(picked.Select(DelegateCache.Instance.GetRootName));
            // Rows are re-evaluated by root, not by the picked list. Unpicked rows that share a
            // root with a picked row are recalculated as well.
            CableLayout.EvalTpRows(Database, Settings, rows, rows.Where(rootFilter.HasRoot).ToList());
            // The summary reports accepted rows out of the picked count, followed by the notes
            // joined into one list when there are any.
            return $"{StringTable.CachedString17834()}{done}{StringTable.CountOfText()}{picked.Count}{StringTable.GetString203()}"
                + (notes.Count > 0 ? StringTable.CachedString17835() + string.Join(StringTable.ListSeparator(), notes) + StringTable.GetString203() : StringTable.GetString30())
                + StringTable.CachedString17836();
        }

        /// <summary>
        /// Re-evaluates subset against the full row list, using the context's database and
        /// settings.
        /// </summary>
        internal void EvaluateRows(List<CableLayout.TpLineRow> all, List<CableLayout.TpLineRow> subset)
        {
            CableLayout.EvalTpRows(Database, Settings, all, subset);
        }
    }

    /// <summary>
    /// Holds one row so that HasSameKey can be passed to FirstOrDefault.
    /// </summary>
    private sealed class TpRowKeyMatcher
    {
        public CableLayout.TpLineRow Row4;

        internal bool HasSameKey(CableLayout.TpLineRow row) => row.Key == Row4.Key;
    }

    /// <summary>
    /// HasAmpacityAt needs both fields set. It returns true when R20 has a value for the mark's
    /// material at the given section.
    /// </summary>
    private sealed class AmpacityFilter
    {
        public CoreLabels.Ampacity1kV Ampacity;
        public CoreLabels.CableMark CableMark;

        internal bool HasAmpacityAt(int section) => Ampacity.R20(CableMark.Material, section).HasValue;
    }

    /// <summary>
    /// roots must be assigned before HasRoot is used, or Contains is called on null.
    /// </summary>
    private sealed class RootFilter
    {
        public HashSet<string> roots;

        internal bool HasRoot(CableLayout.TpLineRow row) => roots.Contains(row.Root);
    }
}
