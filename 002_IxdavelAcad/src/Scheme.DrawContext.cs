using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public static partial class Scheme
{
    /// <summary>
    /// State of one <see cref="Draw"/> call shared by its drawing steps: the drawing, the sizes
    /// derived from the text height, the laid-out chains and what has been drawn so far.
    /// </summary>
    private sealed partial class DrawContext
    {
        public Transaction ActiveTransaction;
        public Database Database;
        public TpRecord TransformerRecord;
        public Point3d origin;
        public bool collapsed;
        public bool compact;
        public bool marks;
        public bool vertical;
        /// <summary>Names of the lines whose chains are drawn; null draws every line.</summary>
        public ICollection<string> chains;

        public ObjectId layer;
        public ObjectId style;
        public BlockTableRecord space;
        public string tag;
        public List<ObjectId> created;
        /// <summary>Entities created by this drawing.</summary>
        public int count;
        /// <summary>The entity added last.</summary>
        public Entity itemM;

        public Dictionary<string, PoleRecord> poles;
        public Dictionary<string, VruRecord> VruById;
        public NetworkCalculator calc;
        public bool twoT;
        public List<(CalcInput, CalcResult, LayoutNode)> roots;

        public double TextHeightBase;
        public double CharWidth;
        public double rowHt;
        public double CellPadding;
        public double LineWidth;
        public double baseStep;
        public double grid;
        public double partLen;
        public double partV;
        public double busY;

        public string houseStyle;
        /// <summary>House numbers by street (street names compared ignoring case).</summary>
        public Dictionary<string, HashSet<string>> numberStreets;
        public int markNo;
        public string[] kindOrder;
        public Dictionary<LayoutNode, double?> poleKw;
        public Dictionary<LayoutNode, TableLayout> cards;
        public Dictionary<LayoutNode, int> depthOf;
        public List<LayoutNode> order;
        public List<(int, int, double, List<double>, List<LayoutNode>)> lineData;
        public List<Extents3d> tableBoxes;
        public List<(Point3d, Point3d, LayoutNode, LayoutNode)> segments;
        public int uzFrames;
        public Point3d? firstUz;
        public string lampBlockName;
        public Extents3d? lampBox;

        /// <summary>The line with its laid-out node tree.</summary>
        internal (CalcInput, CalcResult, LayoutNode) GetBusSectionOrOne((CalcInput, CalcResult) line) =>
            (line.Item1, line.Item2, BuildNodeTree(line.Item1, line.Item2, collapsed, poles));

        /// <summary>Bus section of the line on a two-transformer substation, else 1.</summary>
        internal int GetBusSectionOrOne((CalcInput, CalcResult, LayoutNode) line) => twoT ? line.Item1.BusSection : 1;

        internal bool IsRootIncluded((CalcInput, CalcResult, LayoutNode) line) =>
            chains == null || chains.Contains(line.Item1.LineName);

        internal bool IsChainIncluded(int index) => IsRootIncluded(roots[index]);

        /// <summary>Records the house number of an address under its street.</summary>
        internal void RegisterStreetNumber(string name)
        {
            (string street, string number) = DistributionBoard.SplitAddress(name);
            if (number.Length == 0)
            {
                return;
            }
            if (!numberStreets.TryGetValue(street, out HashSet<string> numbers))
            {
                numbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                numberStreets[street] = numbers;
            }
            numbers.Add(number);
        }

        /// <summary>
        /// House address of a card row in the project's house label style. With
        /// <paramref name="streetShown"/> the street stands elsewhere (in the table head) and only
        /// the number is written. A number that stands on more than one street of the drawing
        /// keeps its street, so the card names one house only.
        /// </summary>
        internal string FormatHouseAddress(CardRow row, bool streetShown)
        {
            if (streetShown)
            {
                return row.Num + row.Tail;
            }
            bool ambiguous = numberStreets.Count(kv => kv.Value.Contains(row.Num)) > 1;
            string caption = ambiguous
                ? DistributionBoard.JoinAddress(row.Street, row.Num)
                : DistributionBoard.HouseCaption(row.Street, row.Num, houseStyle);
            return caption + row.Tail;
        }

        internal Point3d OffsetFromOrigin(double dx, double dy) => new Point3d(origin.X + dx, origin.Y + dy, origin.Z);

        /// <summary>
        /// Adds the entity to the current space on the scheme layer and marks it with the scheme
        /// tag, so a later drawing of the same scheme replaces it. Texts on the chains
        /// (<paramref name="masked"/>) get a background mask so lines under them do not hide them.
        /// </summary>
        internal ObjectId AddEntity(Entity entity, short color, bool masked)
        {
            entity.LayerId = layer;
            entity.ColorIndex = color;
            if (entity is MText text)
            {
                HouseLabels.ApplyLabelMask(text, masked);
            }
            ObjectId id = space.AppendEntity(entity);
            ActiveTransaction.AddNewlyCreatedDBObject(entity, true);
            NzStore.Write(ActiveTransaction, entity, StringTable.lI(), new Dictionary<string, string> { [StringTable.BSR()] = tag });
            created.Add(id);
            itemM = entity;
            count++;
            return id;
        }

        /// <summary>Multiline text at the text height times <paramref name="scale"/>.</summary>
        internal void AddText(Point3d at, string text, AttachmentPoint attachment, short color, double scale, double rotation, bool masked)
        {
            var mtext = new MText
            {
                Location = at,
                Contents = text.Replace("\n", MText.LineBreak),
                TextHeight = TextHeightBase * scale,
                Attachment = attachment,
                Rotation = rotation,
                TextStyleId = style,
            };
            AddEntity(mtext, color, masked);
        }

        /// <summary>A line, or a polyline of constant width when <paramref name="width"/> is above zero.</summary>
        internal void AddLine(Point3d from, Point3d to, double width, short color, bool masked)
        {
            if (width <= 0)
            {
                AddEntity(new Line(from, to), color, masked);
                return;
            }
            var pl = new Polyline();
            pl.AddVertexAt(0, new Point2d(from.X, from.Y), 0, width, width);
            pl.AddVertexAt(1, new Point2d(to.X, to.Y), 0, width, width);
            pl.Elevation = from.Z;
            AddEntity(pl, color, masked);
        }

        /// <summary>Closed rectangle between two opposite corners.</summary>
        internal void AddRectangle(Point3d corner1, Point3d corner2, short color, bool masked)
        {
            var pl = new Polyline();
            pl.AddVertexAt(0, new Point2d(corner1.X, corner1.Y), 0, 0, 0);
            pl.AddVertexAt(1, new Point2d(corner2.X, corner1.Y), 0, 0, 0);
            pl.AddVertexAt(2, new Point2d(corner2.X, corner2.Y), 0, 0, 0);
            pl.AddVertexAt(3, new Point2d(corner1.X, corner2.Y), 0, 0, 0);
            pl.Closed = true;
            pl.Elevation = corner1.Z;
            AddEntity(pl, color, masked);
        }

        /// <summary>
        /// Pole mark: a bar as long as it is wide (<paramref name="size"/>), a filled square centred
        /// on the point.
        /// </summary>
        internal void AddHorizontalBar(Point3d at, double size, short color)
        {
            AddLine(new Point3d(at.X - size / 2, at.Y, at.Z), new Point3d(at.X + size / 2, at.Y, at.Z), size, color, true);
        }

        /// <summary>Ground sign: three bars getting shorter downwards, the top one centred on the point.</summary>
        internal void AddGroundSymbol(Point3d at, bool masked)
        {
            double h = TextHeightBase;
            for (int i = 0; i < 3; i++)
            {
                double half = (0.6 - 0.2 * i) * h;
                double y = at.Y - 0.3 * h * i;
                AddLine(new Point3d(at.X - half, y, at.Z), new Point3d(at.X + half, y, at.Z), 0, 256, masked);
            }
        }
    }

    /// <summary>Placement of one chain: its line data, the point the chain starts from and the break labels of its cut cables.</summary>
    private struct BreakLayout
    {
        public (int, int, double, List<double>, List<LayoutNode>) LayoutData;
        public Point3d basePt;
        public List<(int, bool, double, double, string)> breaks;
    }

    private sealed class NodeContext
    {
        public LayoutNode Node2;
    }

    private sealed class ConsumerContext
    {
        public NodeContext Holder;
        public string Consumer;

        /// <summary>A calculated consumer without its own service line, by node and consumer name.</summary>
        internal bool MatchesService(ServiceResult s) => s.NodeId == Holder.Node2.Node.Id && s.Consumer == Consumer;
    }

    private sealed class NodeMatcher
    {
        public CalcNode Node3;

        internal bool MatchesSegment(SegmentResult s) => s.ToId == Node3.Id;

        internal bool MatchesServiceNode(ServiceResult s) => s.NodeId == Node3.Id;
    }

    private sealed class RowBuildContext
    {
        public DrawContext Engine;
        public List<CardRow> Labels2;
        public bool oneStreet;

        internal bool HasKind(string kind) =>
            Labels2.Any(r => r.Kinds.TryGetValue(kind, out double kw) && kw > 1e-9);

        /// <summary>
        /// Head cell of a row: the house address, or the head with its street unless the one
        /// street of the table already stands in the label column.
        /// </summary>
        internal string FormatLabel(CardRow row)
        {
            if (row.Num.Length > 0)
            {
                return Engine.FormatHouseAddress(row, oneStreet);
            }
            return row.Street.Length > 0 && !oneStreet ? row.Street + StringTable.GetString223() + row.Head : row.Head;
        }
    }

    private sealed class LineCounter
    {
        public int Index;

        /// <summary>Lines of the column's cell in row <see cref="Index"/>.</summary>
        internal int CountLines(List<string> column) => column[Index].Split('\n').Length;
    }

    private sealed class LineMeasure
    {
        public DrawContext Measurer;
        public int Index;

        /// <summary>Width of one line of a cell; the head cell (index 0) is written bold.</summary>
        internal double Measure(string line) => Measurer.MeasureWidth(line, Index == 0);
    }

    private sealed partial class TableBoxFilter
    {
        /// <summary>A pole head inside the current card box or closer to it than half a text height.</summary>
        internal bool IsNearBox((Point3d, LayoutNode) pole)
        {
            Extents3d box = Layout.tableBoxes[Index];
            double m = 0.5 * Layout.TextHeightBase;
            return pole.Item1.X > box.MinPoint.X - m && pole.Item1.X < box.MaxPoint.X + m
                && pole.Item1.Y > box.MinPoint.Y - m && pole.Item1.Y < box.MaxPoint.Y + m;
        }

        /// <summary>A chain segment that has an end inside the current card box or crosses one of its sides.</summary>
        internal bool IsNearBox((Point3d, Point3d, LayoutNode, LayoutNode) segment)
        {
            Extents3d box = Layout.tableBoxes[Index];
            if (Inside(box, segment.Item1) || Inside(box, segment.Item2))
            {
                return true;
            }
            var corners = new[]
            {
                new Point3d(box.MinPoint.X, box.MinPoint.Y, 0), new Point3d(box.MaxPoint.X, box.MinPoint.Y, 0),
                new Point3d(box.MaxPoint.X, box.MaxPoint.Y, 0), new Point3d(box.MinPoint.X, box.MaxPoint.Y, 0),
            };
            Point3d a = new Point3d(segment.Item1.X, segment.Item1.Y, 0);
            Point3d b = new Point3d(segment.Item2.X, segment.Item2.Y, 0);
            for (int i = 0; i < 4; i++)
            {
                if (SegmentsCross(a, b, corners[i], corners[(i + 1) % 4]))
                {
                    return true;
                }
            }
            return false;
        }

        static bool Inside(Extents3d box, Point3d p) =>
            p.X > box.MinPoint.X && p.X < box.MaxPoint.X && p.Y > box.MinPoint.Y && p.Y < box.MaxPoint.Y;
    }

    /// <summary>The small functions the scheme drawing hands to LINQ and list searches.</summary>
    private sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new DelegateCache();

        internal string PoleHandle(PoleRecord p) => p.Id.Handle.ToString();

        internal string VruHandle(VruRecord v) => v.Id.Handle.ToString();

        /// <summary>Problems of a line, each headed by the line name.</summary>
        internal IEnumerable<string> GetLineStartIndex((CalcInput, CalcResult) line) =>
            line.Item2.Problems.Select(new ProblemProjector { InputResult = line }.FormatLabel);

        /// <summary>Names of the drawn nodes of a line.</summary>
        internal IEnumerable<string> GetLineStartIndex((CalcInput, CalcResult, LayoutNode) line) =>
            EnumerateChildren(line.Item3).Select(n => n.Node.Name);

        /// <summary>Deepest branch level of a chain.</summary>
        internal int GetLineStartIndex((int, int, double, List<double>, List<LayoutNode>) data) => data.Item1;

        /// <summary>Break labels are grouped by part and side.</summary>
        internal (int, bool) GetLineStartIndex((int, bool, double, double, string) br) => (br.Item1, br.Item2);

        internal double GetLineStartIndex((Point3d, LayoutNode) pole) => pole.Item1.Y;

        internal double GetLineStartIndex((string, double) kind) => kind.Item2;

        internal bool IsHouseholdKind(Consumer c) => c.Kind == ConsumerKind.House;

        internal string FormatServiceKey(ServiceResult s) => s.NodeId + StringTable.GetString150() + s.Consumer;

        internal ServiceResult PassServiceResult(ServiceResult s) => s;

        internal IEnumerable<Consumer> GetConsumers(CalcNode n) => n.Consumers;

        internal Consumer CloneConsumer(Consumer c) => c.Clone();

        internal bool HasEntries(KeyValuePair<LayoutNode, List<CardRow>> kv) => kv.Value.Count > 0;

        internal LayoutNode GetEntryKey(KeyValuePair<LayoutNode, List<CardRow>> kv) => kv.Key;

        internal double GetCardWidth(TableLayout t) => t.Width2;

        /// <summary>Lines of bus section one.</summary>
        internal bool FormatLineLabel((CalcInput, CalcResult, LayoutNode) line) => line.Item1.BusSection == 1;

        /// <summary>Lines of bus section two.</summary>
        internal bool FormatMeterLabel((CalcInput, CalcResult, LayoutNode) line) => line.Item1.BusSection == 2;

        /// <summary>Break labels are sorted by their position across the line.</summary>
        internal double FormatLineLabel((int, bool, double, double, string) br) => br.Item3;

        internal string FormatLineLabel((CalcInput, CalcResult) line) => NormalizeText(line.Item1.LineName);

        internal bool FormatMeterLabel((CalcInput, CalcResult) line) => line.Item2.LightWire != null;

        /// <summary>Load of one kind: "kind kW value".</summary>
        internal string FormatLineLabel((string, double) kind) => NormalizeKindName(kind.Item1) + StringTable.GetString53() + FormatLength(kind.Item2);

        /// <summary>Load of one kind with its unit.</summary>
        internal string FormatMeterLabel((string, double) kind) =>
            NormalizeKindName(kind.Item1) + StringTable.GetString53() + FormatLength(kind.Item2) + StringTable.Xj();

        /// <summary>Meters are grouped by their label.</summary>
        internal string FormatMeterLabel((string, int) meter) => meter.Item1;

        internal bool HasText(string s) => s.Length > 0;

        internal double GetMinY(Extents3d box) => box.MinPoint.Y;

        internal bool IsHouseholdConsumer(Consumer c) => c.Kind == ConsumerKind.House;

        /// <summary>A count of zero or less still counts as one.</summary>
        internal int MaxOneCount(Consumer c) => Math.Max(1, c.Count);

        /// <summary>Service wire: 4 cores for three phases, else 2, and the section.</summary>
        internal string PhaseSectionLabel(ServiceResult s) => $"{(s.Phases == 3 ? 4 : 2)}{StringTable.Pk()}{s.Section}";

        internal string ServiceLengthText(ServiceResult s) => App.Num(s.LengthM, StringTable.GetString342());

        internal double VoltageDropPercent(ServiceResult s) => s.DeltaUFromSourcePercent;

        internal bool HasShortCircuit(ServiceResult s) => s.Ik1A.HasValue;

        internal double? ShortCircuitCurrent(ServiceResult s) => s.Ik1A;

        /// <summary>A non-house consumer with a power but no cos phi while the reference gives no default.</summary>
        internal bool NeedsCosPhiDefault(Consumer c) =>
            c.Kind != ConsumerKind.House && c.PowerKw.HasValue && !c.CosPhi.HasValue && NetCalc.Reference.DefaultCosPhi <= 0d;

        internal double PowerTimesCount(Consumer c) => c.PowerKw.GetValueOrDefault() * Math.Max(1, c.Count);

        internal string StreetOf(CardRow r) => r.Street;

        internal bool IsNotEmpty(string s) => s.Length > 0;

        /// <summary>A row whose wire is a self-supporting insulated wire, or that has no wire.</summary>
        internal bool HasSipOrWire(CardRow r) => r.IsGrouped || r.Wire.Length == 0;

        internal string MeterGroupKeyOf(IGrouping<string, (string, int)> g) => g.Key;

        /// <summary>Meter label with the total count of its group.</summary>
        internal string FormatGroupWithTotal(IGrouping<string, (string, int)> g) => $"{g.Key}{StringTable.mW()}{g.Sum(i => i.Item2)}";

        internal IEnumerable<string> SplitLines(string s) => s.Split('\n');

        internal int GetTextLength(string s) => s.Length;

        internal bool HasMeters(CardRow r) => r.Meters.Count > 0;

        internal IEnumerable<(string name, int count)> GetMeters(CardRow r) => r.Meters;

        internal bool HasNote(CardRow r) => r.Note.Length > 0;

        internal string GetNote(CardRow r) => r.Note;

        internal int GetHouses(CardRow r) => r.Houses;

        internal bool HasNoHouses(CardRow r) => r.Houses == 0;

        internal string GetHead(CardRow r) => r.Head;

        internal string GetStreetName((string, int) meter) => meter.Item1;

        internal string GetGroupKey(IGrouping<string, (string, int)> g) => g.Key;

        /// <summary>Meter label, with its count only when the group holds more than one.</summary>
        internal string FormatGroupIfRepeated(IGrouping<string, (string, int)> g)
        {
            int n = g.Sum(i => i.Item2);
            return n > 1 ? $"{g.Key}{StringTable.mW()}{n}" : g.Key;
        }

        internal bool HasNoteText(CardRow r) => r.Note.Length > 0;

        internal string GetNoteText(CardRow r) => r.Note;
    }
}
