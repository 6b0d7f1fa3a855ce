/*
 * Small state-holding helper classes give Commands predicates, selectors and lookups for LINQ
 * queries over spec rows, pole and cable line records, calculation rows, BOM rows, trenches and
 * drawing entities. Each class keeps the values its methods compare against in public fields, so
 * those fields must be set before any method is called. CableReportBuilder does the largest job:
 * it walks the cable network from a root line and collects segment plan lengths and the dimension
 * texts placed on the lines. It sorts both lists ordinally and reports whether they agree item for
 * item. Several classes reach through an Owner field to state held by another helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.En;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class EnRowsSum
    {
        /// <summary>
        /// Keeps only spec rows whose Name starts with the prefix (ordinal, case-sensitive) and
        /// adds up their quantities. No match gives 0, since Sum over an empty sequence is 0.
        /// </summary>
        internal double SumByPrefix(string prefix)
        {
            var filter = new InstallationNameFilter { start = prefix };
            return spec.Where(filter.NameStartsWith).Sum(new Func<InstallationRow, double>(DelegateCache.Instance.GetInstallationQtyC));
        }
    }

    private sealed class PrefixColumnFilter
    {
        public string start;

        /// <summary>
        /// Reads index 1, so every row must have at least two columns.
        /// </summary>
        internal bool StartsWithSecondColumn(string[] row) => row[1].StartsWith(start, StringComparison.Ordinal);
    }

    private sealed class InstallationNameFilter
    {
        public string start;

        internal bool NameStartsWith(InstallationRow row) => row.Name.StartsWith(start, StringComparison.Ordinal);
    }

    private sealed class CableJournal
    {
        public EnLineCalc Line51;
        public List<string> journalCable;

        /// <summary>
        /// Matches on the Id of the row's pole and the from-pole of Line51, not on object identity.
        /// </summary>
        internal bool SamePoleAsFrom(EnCalcRow row) => row.Pole.Id == Line51.FromPole.Id;

        /// <summary>
        /// Text passes only if it lacks the marker string and appears exactly as an entry of
        /// journalCable.
        /// </summary>
        internal bool NotExcludedAndJournaled(string text) =>
            !text.Contains(StringTable.GetString343()) && journalCable.Contains(text);
    }

    private sealed class RowSegmentFilter
    {
        public EnCalcRow row;

        /// <summary>
        /// Cable lengths are doubles, so they are compared within 1e-9 rather than with ==. A
        /// segment with no To pole yields a null Id and never matches.
        /// </summary>
        internal bool MatchesRowPoleAndCable(PoleLayout.Segment segment) =>
            segment.To?.Id == row.Pole.Id && Math.Abs(segment.CableM - row.Seg.CableM) < 1e-09;
    }

    private sealed class PathTracer
    {
        public EnPoleRecord stopAt;
        public Predicate<PoleLayout.Segment> SegmentMatcher;
        public Func<EnCalcRow, bool> RowMatcher;
        public Func<EnLineCalc, bool> LineMatcher;

        internal bool ToStopPole(PoleLayout.Segment segment) => segment.To?.Id == stopAt.Id;

        /// <summary>
        /// On the first call, ??= stores IsStopPole in RowMatcher when it is unset, and later calls
        /// reuse it. A RowMatcher set by the caller takes precedence.
        /// </summary>
        internal bool HasStopRow(EnLineCalc calc) => calc.Rows.Any(RowMatcher ??= IsStopPole);

        internal bool IsStopPole(EnCalcRow row) => row.Pole.Id == stopAt.Id;
    }

    private sealed class FeedMainMatcher
    {
        public ObjectId feedId;
        public ObjectId mainId;

        /// <summary>
        /// The expected tag is the prefix string followed by the handle of feedId, so the tag must
        /// match in full, not just contain the handle.
        /// </summary>
        internal bool TagMatchesFeed(CalcNode node) => node.Tag == StringTable.CLU() + CableLayout.HandleOf(feedId);

        internal bool RootIsMain(EnNetCalc calc) => calc.Root.Id == mainId;
    }

    private sealed class MainLineMatcher
    {
        public KlLineRecord main;

        /// <summary>
        /// Both substrings must be present, in any order. string.Contains(string) compares
        /// ordinally.
        /// </summary>
        internal bool ContainsMainName(string text) => text.Contains(StringTable.DsC()) && text.Contains(main.Name);

        /// <summary>
        /// Appending the separator to the name makes the title continue with it. A title for a
        /// longer name that merely begins with main.Name does not match unless that name continues
        /// with the separator text.
        /// </summary>
        internal bool TitleStartsWithMain(DocTable table) =>
            table.Title.StartsWith(main.Name + StringTable.GetString53(), StringComparison.Ordinal);
    }

    private sealed class CableReportBuilder
    {
        public Database SourceDatabase;
        public ProjectSettings Settings;

        /// <summary>
        /// First throws if no line has rootId. Only segments with a To pole count, and they also
        /// need either a From pole or a non-empty FromPole in the line data. count is taken before
        /// sorting and equals the number of strings returned.
        /// </summary>
        internal List<string> CollectSortedLengths(Transaction tr, ObjectId rootId, out int count)
        {
            var matcher = new RootLineMatcher { rootId = rootId };
            var lines = PoleLayout.AllLines(SourceDatabase, tr);
            var poles = PoleLayout.AllPoles(SourceDatabase, tr);
            var net = EnDims.NetOf(tr, lines, lines.First(matcher.IsRootLine), poles, Settings);
            var lengths = new List<string>();
            foreach (KlLineRecord line in net)
                foreach (PoleLayout.Segment segment in PoleLayout.Segments(tr, line, poles, Settings))
                    if (segment.To != null && (segment.From != null || PoleLayout.Data(line).FromPole.Length > 0))
                        lengths.Add(App.Num(segment.PlanM, StringTable.qB()));
            count = lengths.Count;
            // Ordinal sorting puts "100" before "9", but the text list is sorted the same way, so
            // the two lists can still be compared element by element.
            return lengths.OrderBy<string, string>(DelegateCache.Instance.PassThroughTextA, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Gathers the texts of every line in the root's network. Each text is normalised by
        /// ReplaceAndTrim and then ParseAndFormatNumber, and the results are sorted ordinally to
        /// line up with CollectSortedLengths.
        /// </summary>
        internal List<string> CollectSortedTexts(Transaction tr, ObjectId rootId)
        {
            var collector = new LineTextCollector { Owner = this, rootId = rootId, OpenTx = tr };
            var lines = PoleLayout.AllLines(SourceDatabase, collector.OpenTx);
            var poles = PoleLayout.AllPoles(SourceDatabase, collector.OpenTx);
            return EnDims.NetOf(collector.OpenTx, lines, lines.First(collector.MatchesRoot), poles, Settings)
                .SelectMany<KlLineRecord, string>(collector.TextsOfLine)
                .Select<string, string>(DelegateCache.Instance.ReplaceAndTrim)
                .Select<string, string>(DelegateCache.Instance.ParseAndFormatNumber)
                .OrderBy<string, string>(DelegateCache.Instance.PassThroughTextB, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Runs both collectors in the same transaction. The report holds the joined lengths and
        /// the joined texts between marker strings.
        /// </summary>
        internal string BuildReport(Transaction tr, ObjectId rootId, out bool matches)
        {
            var lengths = CollectSortedLengths(tr, rootId, out int count);
            var texts = CollectSortedTexts(tr, rootId);
            // Requires at least one length, so an empty network never counts as matching. For
            // example, lengths ["12.5","30"] against texts ["12.5","30"] match, while texts ["30"]
            // do not, because both the count and the first item differ.
            matches = count > 0 && lengths.SequenceEqual(texts);
            return StringTable.Dsc() + string.Join(StringTable.GetString53(), lengths)
                + StringTable.DsD() + string.Join(StringTable.GetString53(), texts)
                + StringTable.eH();
        }
    }

    private sealed class RootLineMatcher
    {
        public ObjectId rootId;

        internal bool IsRootLine(KlLineRecord line) => line.Id == rootId;
    }

    private sealed class LineTextCollector
    {
        public ObjectId rootId;
        public Transaction OpenTx;
        public CableReportBuilder Owner;

        internal bool MatchesRoot(KlLineRecord line) => line.Id == rootId;

        internal IEnumerable<string> TextsOfLine(KlLineRecord line) => EnDims.Texts(Owner.SourceDatabase, OpenTx, line.Id);
    }

    private sealed class RootIdMatcher
    {
        public ObjectId RootId;
        public Func<KlLineRecord, bool> Matcher;

        internal bool IsRoot(KlLineRecord line) => line.Id == RootId;
    }

    private sealed class ColumnFilter
    {
        public int ColumnIndex;

        /// <summary>
        /// Rejects a negative index, rows too short for the column and empty cells before any read.
        /// The other methods here skip the length check, so rows should pass this filter first.
        /// </summary>
        internal bool HasValueInColumn(string[] row) =>
            ColumnIndex >= 0 && row.Length > ColumnIndex && row[ColumnIndex].Length > 0;

        /// <summary>
        /// Removes every trailing '*', so "12**" becomes "12".
        /// </summary>
        internal string TrimStars(string[] row) => row[ColumnIndex].TrimEnd('*');

        internal bool EndsWithSuffix(string[] row) =>
            ColumnIndex >= 0 && row[ColumnIndex].EndsWith(StringTable.ya(), StringComparison.Ordinal);

        internal bool IsEmptyInColumn(string[] row) => row[ColumnIndex].Length == 0;
    }

    private sealed class PoleObjectFilter
    {
        public Transaction OpenTx;

        /// <summary>
        /// The DXF class test runs first, and &amp;&amp; short-circuits, so ReadPole is only called
        /// on objects of the matching class.
        /// </summary>
        internal bool IsPoleObject(ObjectId id) =>
            id.ObjectClass.DxfName == StringTable.fn() && PoleLayout.ReadPole(OpenTx, id) != null;
    }

    private sealed class PoleIdMatcher
    {
        public ObjectId PoleId;

        internal bool HasPoleId(EnPoleRecord pole) => pole.Id == PoleId;
    }

    private sealed class PanelSelector
    {
        public bool[] what;
        public EnPoleRecord Pole8;

        /// <summary>
        /// Indices at or past the end of what read as false instead of throwing.
        /// </summary>
        internal bool IsFlagSet(int index) => index < what.Length && what[index];

        internal bool PanelMarkMatches(CatalogChoice<InletPanel> choice) => choice.Item.Mark == Pole8.Panel;
    }

    private sealed class PoleFinder
    {
        public List<EnPoleRecord> poles;
        public EnPoleRecord Pole9;

        /// <summary>
        /// Exact string match on Number. First throws InvalidOperationException when no pole has
        /// that number.
        /// </summary>
        internal EnPoleRecord FindPoleByNumber(string number)
        {
            var matcher = new PoleNumberMatcher3 { Number = number };
            return poles.First(matcher.HasNumber);
        }

        /// <summary>
        /// RiseM must be 1.7 within 1e-9, LampW exactly 150, and LampWManual set. Lamp, Series and
        /// Bracket must also equal those of Pole9.
        /// </summary>
        internal bool MatchesStandardPole(EnPoleRecord pole) =>
            Math.Abs(pole.RiseM - 1.7) < 1e-09 && pole.LampW == 150d && pole.LampWManual &&
            pole.Lamp == Pole9.Lamp && pole.Series == Pole9.Series && pole.Bracket == Pole9.Bracket;

        internal bool PanelMarkMatches(CatalogChoice<InletPanel> choice) => choice.Item.Mark == Pole9.Panel;
    }

    private sealed class PoleNumberMatcher3
    {
        public string Number;

        internal bool HasNumber(EnPoleRecord pole) => pole.Number == Number;
    }

    private sealed class LineSegmentCounter
    {
        public ProjectSettings Settings;
        public Transaction OpenTx;
        public List<EnPoleRecord> poles;

        internal int CountSegments(KlLineRecord line) => PoleLayout.Segments(OpenTx, line, poles, Settings).Count;
    }

    private sealed class JointCounter
    {
        public KlLineRecord line;
        public double? built;

        /// <summary>
        /// The slack percent comes from the reference norms and the line's own SlackPercent, and it
        /// feeds the joint calculation for the segment's PlanM. The out message is discarded.
        /// </summary>
        internal int CountJoints(PoleLayout.Segment segment) =>
            CableLinePlanner.Joints(segment.PlanM,
                CableLinePlanner.SlackPercent(CableLayout.Reference.Norms, line.SlackPercent), built, out string _).Count;

        /// <summary>
        /// When built is null, the lifted comparison is false, so no segment counts as beyond it.
        /// </summary>
        internal bool IsBeyondBuilt(PoleLayout.Segment segment) => segment.PlanM > built;
    }

    private sealed class FarEndTextFilter
    {
        public ObjectId FarEnd;

        /// <summary>
        /// This test and the next one split the tagged texts into those containing the far end's
        /// handle and those without it.
        /// </summary>
        internal bool ContainsFarEndAndTag(string text) =>
            text.Contains(CableLayout.HandleOf(FarEnd)) && text.Contains(StringTable.Dsd());

        internal bool ContainsTagWithoutFar(string text) =>
            text.Contains(StringTable.Dsd()) && !text.Contains(CableLayout.HandleOf(FarEnd));
    }

    private sealed class ChangedTextFinder
    {
        public KlLineRecord Line30;
        public Dictionary<ObjectId, string> written;

        internal bool RootIsLine(EnNetCalc calc) => calc.Root.Id == Line30.Id;

        /// <summary>
        /// A key missing from written gives null, so such an entry counts as changed unless its own
        /// value is null.
        /// </summary>
        internal bool IsChanged(KeyValuePair<ObjectId, string> entry) => written.GetValueOrDefault(entry.Key) != entry.Value;
    }

    private sealed class LineCheckContext
    {
        public KlLineRecord line;
        public double Threshold;

        internal bool RootIsLine(EnNetCalc calc) => calc.Root.Id == line.Id;

        /// <summary>
        /// Rows with no Ik1A value are never treated as below the threshold.
        /// </summary>
        internal bool CurrentBelowThreshold(EnCalcRow row) => row.Ik1A is { } ik && ik < Threshold;
    }

    private sealed class LinkedEntityFinder
    {
        public bool HasRun;
        public Database db;

        internal void MarkRan() => HasRun = true;

        /// <summary>
        /// Scans model space in storage order and skips erased objects and objects of other DXF
        /// classes. It returns the first object whose stored kind equals the marker and whose
        /// stored link is target, or ObjectId.Null when there is none.
        /// </summary>
        internal ObjectId FindLinkedEntity(Transaction tr, ObjectId target)
        {
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (id.ObjectClass.DxfName == StringTable.fn() && !id.IsErased)
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                    if (NzStore.Kind(tr, obj) == StringTable.aPP() && NzStore.ReadLink(tr, obj) == target)
                        return id;
                }
            }
            return ObjectId.Null;
        }
    }

    private sealed class BomCategoryClassifier
    {
        public EnReference Reference;
        public List<string[]> Rows;
        public int LowerBound;
        public int UpperBound;
        public Func<BomRow, bool> LowCategoryTest;
        public Func<BomRow, bool> HighCategoryTest;

        /// <summary>
        /// Prefixes are tested top to bottom and the first match wins, so reordering the tests
        /// changes the codes of names that fit more than one prefix. Code 16 needs an exact match
        /// with PoleWireName. Names that match nothing get 99.
        /// </summary>
        internal int CategoryCode(BomRow row)
        {
            string name = row.Name;
            if (name.StartsWith(StringTable.bGx(), StringComparison.Ordinal)) return 11;
            if (name.StartsWith(StringTable.arL(), StringComparison.Ordinal)) return 12;
            if (name.StartsWith(StringTable.aFu(), StringComparison.Ordinal)) return 13;
            if (name.StartsWith(StringTable.DsE(), StringComparison.Ordinal)) return 14;
            if (name.StartsWith(StringTable.Dse(), StringComparison.Ordinal)) return 15;
            if (name == Reference.PoleWireName) return 16;
            if (name.StartsWith(StringTable.DsF(), StringComparison.Ordinal)) return 21;
            if (name.StartsWith(StringTable.CTH(), StringComparison.Ordinal)) return 22;
            if (name.StartsWith(StringTable.Dsf(), StringComparison.Ordinal)) return 23;
            if (name.StartsWith(StringTable.LookupString16400(), StringComparison.Ordinal) ||
                name.StartsWith(StringTable.DsG(), StringComparison.Ordinal) ||
                name.StartsWith(StringTable.Dsg(), StringComparison.Ordinal)) return 24;
            if (name.StartsWith(StringTable.bhu(), StringComparison.Ordinal)) return 25;
            if (name.StartsWith(StringTable.Cvb(), StringComparison.Ordinal)) return 26;
            return 99;
        }

        /// <summary>
        /// True only for codes 11 to 16.
        /// </summary>
        internal bool IsBelowTwenty(BomRow row) => CategoryCode(row) < 20;

        /// <summary>
        /// Covers codes 21 to 26 and also 99, so a name matching no prefix counts as above twenty.
        /// </summary>
        internal bool IsAboveTwenty(BomRow row) => CategoryCode(row) > 20;

        /// <summary>
        /// Returns -1 when no row's second column starts with start.
        /// </summary>
        internal int FindRowIndex(string start)
        {
            var matcher = new RowPrefixMatcher { start = start };
            return Rows.FindIndex(matcher.IsPrefixMatch);
        }

        /// <summary>
        /// Both bounds are exclusive. With LowerBound 3 and UpperBound 7, only indices 4, 5 and 6
        /// qualify.
        /// </summary>
        internal bool IsInRange(int index) => index > LowerBound && index < UpperBound;
    }

    private sealed class SectionNumberMatcher
    {
        public string sec;

        /// <summary>
        /// The index is zero-based and the number is one-based. With sec "2" and index 0, the
        /// expected number is "2", then the separator, then "1".
        /// </summary>
        internal bool MatchesSectionNumber(BomRow row, int index) =>
            row.Number == sec + StringTable.GetString203() + (index + 1);
    }

    private sealed class RowPrefixMatcher
    {
        public string start;

        internal bool IsPrefixMatch(string[] row) => row[1].StartsWith(start, StringComparison.Ordinal);
    }

    private sealed class OverlapContext
    {
        public ICollection<ObjectId> only;
        public Transaction OpenTx;
        public double MetersPerUnit;
        public List<TrenchRecord> Trenches;

        /// <summary>
        /// Erased, copied and memberless trenches are always excluded. When only is null, every
        /// remaining trench passes. Otherwise at least one member must be in only.
        /// </summary>
        internal bool IsActiveTrench(TrenchRecord trench)
        {
            if (!trench.Id.IsErased && !trench.Copied && trench.Members.Count > 0)
                return only == null || trench.Members.Any(only.Contains);
            return false;
        }

        /// <summary>
        /// A trench that does not open as a Polyline yields an empty route instead of throwing.
        /// </summary>
        internal List<RoutePoint> ReadRoute(TrenchRecord trench)
        {
            var converter = new TrenchRouteConverter { Owner = this };
            converter.Polyline = OpenTx.GetObject(trench.Id, OpenMode.ForRead) as Polyline;
            if (converter.Polyline == null) return new List<RoutePoint>();
            return Enumerable.Range(0, converter.Polyline.NumberOfVertices).Select(converter.VertexToRoutePoint).ToList();
        }
    }

    private sealed class TrenchRouteConverter
    {
        public Polyline Polyline;
        public OverlapContext Owner;

        internal RoutePoint VertexToRoutePoint(int index)
        {
            Point2d p = Polyline.GetPoint2dAt(index);
            // Converts drawing units to metres. With MetersPerUnit 0.001, the vertex (1500, 2000)
            // becomes (1.5, 2.0).
            return new RoutePoint(p.X * Owner.MetersPerUnit, p.Y * Owner.MetersPerUnit);
        }
    }

    private sealed class OverlapOuterLoop
    {
        public int Index;
        public OverlapContext Owner;
        public Predicate<(HashSet<ObjectId>, double, bool)> Matcher;

        internal bool MatchesTrenchAtIndex((HashSet<ObjectId>, double, bool) g) => g.Item1.Contains(Owner.Trenches[Index].Id);
    }

    private sealed class NextTrenchMatcher
    {
        public int Index;
        public OverlapOuterLoop Owner;

        /// <summary>
        /// Reaches the shared trench list through the outer loop's Owner, so both matchers index
        /// the same list.
        /// </summary>
        internal bool MatchesNextTrench((HashSet<ObjectId>, double, bool) g) => g.Item1.Contains(Owner.Owner.Trenches[Index].Id);
    }

    private sealed class DimensionLabelBuilder
    {
        public double MetersPerUnit;
        public ObjectId lineId;
        public Database Database2;
        public string RemovedLabel;

        /// <summary>
        /// A span counts as short when its drawn length in metres falls more than 0.05 below PlanM.
        /// With a scale of 1 and PlanM 12, a drawn length of 11.9 is short, while 11.96 is not.
        /// </summary>
        internal bool IsShortSpan(EnDims.Span span) =>
            (span.EndPoint - span.StartPoint).Length * MetersPerUnit < span.PlanM - 0.05;

        /// <summary>
        /// Collects only MText and Dimension entities in model space whose stored data has the
        /// marker kind and this line's handle. A missing label key falls back to a default string.
        /// </summary>
        internal List<(Entity, string)> CollectLabels(Transaction tr)
        {
            var labels = new List<(Entity, string)>();
            string handle = CableLayout.HandleOf(lineId);
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database2), OpenMode.ForRead))
            {
                if (id.IsErased) continue;
                if (tr.GetObject(id, OpenMode.ForRead) is not Entity entity) continue;
                if (entity is not MText && entity is not Dimension) continue;
                Dictionary<string, string> data = NzStore.Read(tr, entity);
                if (data != null && data.GetValueOrDefault(StringTable.Nw()) == StringTable.bJB() &&
                    data.GetValueOrDefault(StringTable.amh()) == handle)
                    labels.Add((entity, data.GetValueOrDefault(StringTable.bJC()) ?? StringTable.GetString30()));
            }
            return labels;
        }

        internal string LabelText((Entity, string) x)
        {
            if (x.Item1 is MText text) return StringTable.DsH() + text.Text;
            // Anything that is not MText is cast to Dimension, which holds for the items
            // CollectLabels returns.
            return StringTable.CyQ() + (((Dimension)x.Item1).Measurement * MetersPerUnit).ToString(StringTable.qB());
        }

        /// <summary>
        /// Passes both erase and unerase notifications on, since e.Erased carries the direction.
        /// </summary>
        internal void OnObjectErased(object sender, ObjectErasedEventArgs e) =>
            SymbolEdits.NoteErased(Database2, e.DBObject, e.Erased);

        internal string DisplayText((Entity, string) x)
        {
            // Removed labels are checked first, so they show the marker text whatever their entity
            // type.
            if (x.Item2 == RemovedLabel) return StringTable.Dsh();
            if (x.Item1 is MText text) return text.Text;
            return (((Dimension)x.Item1).Measurement * MetersPerUnit).ToString(StringTable.qB());
        }

        internal bool IsGone((Entity, string) x) => x.Item2 == RemovedLabel;

        internal bool IsGoneLabel((Entity, string) x) => x.Item2 == RemovedLabel;

        internal bool IsGoneRecord((Entity, string) x) => x.Item2 == RemovedLabel;
    }

    private sealed class SpanCheckContext
    {
        public Dictionary<string, EnDims.Span> bySpan;
        public DimensionLabelBuilder Geometry;

        /// <summary>
        /// Labels with no matching span never match. A normal span needs an AlignedDimension with
        /// Dimtfill 1. A short span needs a background-filled MText whose text starts with the
        /// formatted plan length.
        /// </summary>
        internal bool MatchesSpanLabel((Entity, string) x)
        {
            if (!bySpan.TryGetValue(x.Item2, out EnDims.Span span)) return false;
            if (!Geometry.IsShortSpan(span))
                return x.Item1 is AlignedDimension dimension && dimension.Dimtfill == 1;
            return x.Item1 is MText text && text.BackgroundFill &&
                text.Text.StartsWith(App.Num(span.PlanM, StringTable.qB()), StringComparison.Ordinal);
        }
    }

    private sealed class ColumnWidthChecker
    {
        public DocTable Doc2;
        public Table Table;

        /// <summary>
        /// A tolerance of 0.01 ignores rounding. Against a document width of 20, a width of 20.005
        /// passes, while 20.02 counts as wider.
        /// </summary>
        internal bool IsWiderThanDoc(int column) => Table.Columns[column].Width > Doc2.Widths[column] + 0.01;

        /// <summary>
        /// Builds the message from the column's header, the actual table width formatted with a
        /// format string, and the width the document expects.
        /// </summary>
        internal string DescribeWidthMismatch(int column) =>
            StringTable.GetString205() + Doc2.Head[column] + StringTable.afu()
            + Table.Columns[column].Width.ToString(StringTable.tl()) + StringTable.abU()
            + Doc2.Widths[column];

        internal double ColumnWidth(int column) => Table.Columns[column].Width;
    }

    private sealed partial class GroundPolylineContext
    {
        public Transaction OpenTransaction;
        public VruRecord LinkRecord;
    }
}
