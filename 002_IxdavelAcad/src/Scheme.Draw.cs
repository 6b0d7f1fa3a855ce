/*
 * Draws a single-line diagram for one transformer substation record and its list of calculated
 * lines into the current AutoCAD space, and returns the context's count. A DrawContext holds the
 * transaction, database, text height, layer, style, lookup tables and every intermediate layout
 * result, and the later steps read what the earlier ones stored in it. The method first erases
 * entities left by an earlier drawing with a matching tag. It then writes the headings and works
 * out the node order, depth, part splitting and column widths of each line. Next come the bus,
 * either one section or two with a coupler, and each line's feeder and node chain. Crossing and
 * table-overlap counts are left in the static Last* properties.
 */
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
    /// Отрисовывает однолинейную схему одной или нескольких линий от одной ТП.
    /// Если у трансформаторной подстанции два трансформатора, рисуются две секции
    /// шин с секционным аппаратом и два обозначения трансформаторов.
    /// </summary>
    public static int Draw(Database db, Transaction tr, ProjectSettings s, TpRecord tp,
        List<(CalcInput input, CalcResult result)> lines, bool collapsed,
        Point3d origin, bool vertical = false, string lineTag = null,
        IReadOnlyList<string> title = null, ICollection<string> chains = null,
        IReadOnlyDictionary<string, string> shared = null, bool marks = false,
        string tagSuffix = "", bool compact = false)
    {
        // layout is passed by ref to every Place and DrawBranch call, so those calls can read and
        // update it. Its LayoutData, basePt and breaks are set again for each drawn line before
        // they are used.
        BreakLayout layout = default;
        var c = new DrawContext
        {
            ActiveTransaction = tr, origin = origin, collapsed = collapsed, chains = chains,
            compact = compact, marks = marks, vertical = vertical,
        };
        // created starts as an empty list on every call, so nothing carries over from an earlier
        // drawing.
        c.Database = db; c.TransformerRecord = tp; c.created = new List<ObjectId>();
        // h, the text height in drawing units, is the unit for almost every offset below. With h =
        // 2.5, for example, the title sits 6h = 15 units above origin and the bus sits 8h = 20
        // units below it.
        c.TextHeightBase = s.ToUnits(s.TextHeightM);
        double h = c.TextHeightBase;
        // The layer is ensured with colour index 7.
        c.layer = Drawing.EnsureLayer(c.Database, c.ActiveTransaction, StringTable.cfW(), 7);
        c.style = Labels.EnsureTextStyle(c.ActiveTransaction, c.Database);
        // The current space is opened for write because its entities may be erased in the loop
        // below.
        c.space = (BlockTableRecord)c.ActiveTransaction.GetObject(c.Database.CurrentSpaceId, OpenMode.ForWrite);

        // tag0 combines the substation handle with one string chosen by collapsed and one chosen
        // by vertical. The four combinations therefore get different tags and never erase each
        // other's drawings.
        string tag0 = c.TransformerRecord.Id.Handle.ToString() + (c.collapsed ? StringTable.boc() : StringTable.boA())
            + (c.vertical ? StringTable.cfw() : StringTable.GetString30());
        // When a lineTag is given, the tag becomes tag0 + separator + lineTag. tagSuffix is
        // appended in both cases.
        c.tag = (lineTag == null ? tag0 : tag0 + StringTable.GetString150() + lineTag) + tagSuffix;
        // Poles and distribution boards are indexed by the string key from the cached delegates.
        // ToDictionary throws if two records give the same key.
        c.poles = Drawing.ReadPoles(c.Database, c.ActiveTransaction, null)
            .ToDictionary<PoleRecord, string>(DelegateCache.Instance.PoleHandle);
        c.VruById = DistributionBoard.All(c.Database, c.ActiveTransaction)
            .ToDictionary<VruRecord, string>(DelegateCache.Instance.VruHandle);
        // The calculator is used further down only to compute per-pole load when marks is set.
        c.calc = new NetworkCalculator(NetCalc.Reference);
        /* Объекты предыдущей отрисовки этой схемы удаляются по метке
           «трансформаторная подстанция + формат листа». */
        foreach (ObjectId oid in c.space)
        {
            // Every object in the current space is read, and NzStore.Read returns its stored
            // key/value dictionary, or null when there is none.
            DBObject obj = c.ActiveTransaction.GetObject(oid, OpenMode.ForRead);
            var dict = NzStore.Read(c.ActiveTransaction, obj);
            // refTag falls back to the StringTable default when the object has no dictionary or no
            // tag entry.
            string refTag = (dict != null ? dict.GetValueOrDefault(StringTable.BSR()) : null) ?? StringTable.GetString30();
            // Only objects whose marker entry equals the expected value are candidates for
            // erasing. Any other entity in the space is left alone.
            if (dict != null && dict.GetValueOrDefault(StringTable.Nw()) == StringTable.lI())
            {
                // There are three erase cases. The first is an exact match with the full current
                // tag. The second applies when drawing one line (lineTag set) and catches an
                // earlier whole-substation drawing tagged exactly tag0. The third applies when
                // drawing the whole substation (lineTag null) and catches any earlier per-line
                // drawing whose tag starts with tag0 + separator.
                bool matchesReplacedTag = lineTag != null && refTag == tag0;
                bool matchesCurrentTag = lineTag == null
                    && refTag.StartsWith(tag0 + StringTable.GetString150(), StringComparison.Ordinal);
                if (refTag == c.tag || matchesReplacedTag || matchesCurrentTag)
                {
                    // The object was opened for read, so it must be upgraded before Erase can be
                    // called.
                    obj.UpgradeOpen();
                    obj.Erase();
                }
            }
        }
        // count is reset to zero here, and its value at the end is the return value.
        c.count = 0; c.itemM = null;
        // The suffix of the heading is picked from three strings by comparing s.LoadMethod with
        // two known values. Any other value gets the third string.
        string tot = s.LoadMethod == StringTable.PJ() ? StringTable.xj() :
            s.LoadMethod == StringTable.xI() ? StringTable.xJ() : StringTable.xi();
        // A non-empty title is normalised line by line and joined with the line separator.
        // Otherwise a prefix is placed before the substation name.
        string ptt = title != null && title.Count > 0
            ? string.Join(StringTable.GetString63(), title.Select(NormalizeText))
            : StringTable.wp() + NormalizeText(c.TransformerRecord.Name);
        c.AddText(c.OffsetFromOrigin(0.0, 6 * h), ptt + StringTable.cfX() + tot,
            AttachmentPoint.BottomLeft, 256, 1.0, 0, false);
        // The line names are distinct, and at most three are printed. With five names, for
        // example, three are joined and the suffix adds the count 2.
        var names = lines.SelectMany<(CalcInput, CalcResult), string>(DelegateCache.Instance.GetLineStartIndex)
            .Distinct().ToList();
        if (names.Count > 0)
            c.AddText(c.OffsetFromOrigin(0.0, 5.2 * h), StringTable.cfx() + string.Join(StringTable.Fc(), names.Take(3))
                + (names.Count <= 3 ? StringTable.GetString30() : StringTable.cfY() + (names.Count - 3)),
                AttachmentPoint.TopLeft, 1, 0.8, 0, false);

        // twoT switches the bus drawing to two sections further down.
        c.twoT = c.TransformerRecord.Transformer2 is not null;
        // Each input pair is mapped to a triple that carries its layout root, then ordered by the
        // integer key from GetBusSectionOrOne. OrderBy is stable, so lines with the same key keep
        // their input order.
        c.roots = lines
            .Select<(CalcInput, CalcResult), (CalcInput, CalcResult, LayoutNode)>(c.GetBusSectionOrOne)
            .OrderBy<(CalcInput, CalcResult, LayoutNode), int>(c.GetBusSectionOrOne)
            .ToList();
        // LastNodes collects the names of the roots that IsRootIncluded accepts.
        LastNodes = c.roots
            .Where<(CalcInput, CalcResult, LayoutNode)>(c.IsRootIncluded)
            .SelectMany<(CalcInput, CalcResult, LayoutNode), string>(DelegateCache.Instance.GetLineStartIndex)
            .ToList();

        // These are the card geometry constants: character width 0.6h, row height 2.2h and cell
        // padding 1.6h.
        c.CharWidth = 0.6000000000000001 * h; c.rowHt = 2.2 * h; c.CellPadding = 1.6 * h;
        c.houseStyle = s.HouseLabelStyle;
        // The case-insensitive map is filled from every distribution-board name and from the names
        // of household-kind consumers on all poles, before any card rows are built.
        c.numberStreets = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var v in DistributionBoard.All(c.Database, c.ActiveTransaction)) c.RegisterStreetNumber(v.Name);
        foreach (var p in Drawing.ReadPoles(c.Database, c.ActiveTransaction, null))
            foreach (var consumer in p.Consumers.Where<Consumer>(DelegateCache.Instance.IsHouseholdKind))
                c.RegisterStreetNumber(consumer.Name);

        c.markNo = 0;
        // kindOrder holds six strings in a fixed order and is set before BuildRows runs.
        c.kindOrder = new[] { StringTable.cfy(), StringTable.CKa(), StringTable.cfZ(), StringTable.cfz(), StringTable.cGA(), StringTable.cGa() };
        var cardRows = new Dictionary<LayoutNode, List<CardRow>>();
        c.poleKw = new Dictionary<LayoutNode, double?>();
        // Card rows are built for every node under each root. A node with no ParentId gets an
        // empty list, so it never receives a card.
        foreach (var meta in c.roots)
        {
            var inp = meta.Item1; var res = meta.Item2;
            // Service results are keyed by the formatted key with ordinal comparison. A duplicate
            // key throws.
            var serviceByLine = res.Services.ToDictionary<ServiceResult, string, ServiceResult>(
                DelegateCache.Instance.FormatServiceKey, DelegateCache.Instance.PassServiceResult, StringComparer.Ordinal);
            foreach (var node in EnumerateChildren(meta.Item3))
            {
                cardRows[node] = node.Node.ParentId == null ? new List<CardRow>() : c.BuildRows(node, inp, res, serviceByLine);
                // When marks is on, a node with card rows gets a load figure. It is computed from
                // the node's own consumers plus the consumers of its services, each passed through
                // CloneConsumer, using the line's method and growth percent.
                if (c.marks && cardRows[node].Count != 0)
                {
                    var cons = node.Node.Consumers
                        .Concat(node.Services.SelectMany<CalcNode, Consumer>(DelegateCache.Instance.GetConsumers))
                        .Select<Consumer, Consumer>(DelegateCache.Instance.CloneConsumer).ToList();
                    LoadResult load = c.calc.Load(cons, inp.Method, inp.GrowthPercent);
                    // poleKw is null when the load calculation reports any problem, otherwise the
                    // computed kW.
                    c.poleKw[node] = load.Problems.Count != 0 ? null : load.Kw;
                }
            }
        }

        // Cards exist only for nodes with at least one row. Later code tests c.cards.ContainsKey
        // to decide whether to draw a card.
        c.cards = cardRows
            .Where<KeyValuePair<LayoutNode, List<CardRow>>>(DelegateCache.Instance.HasEntries)
            .ToDictionary<KeyValuePair<LayoutNode, List<CardRow>>, LayoutNode, TableLayout>(
                DelegateCache.Instance.GetEntryKey, c.BuildCardFor);
        // These are the widest card and the largest CardHeight over all card nodes. Both are zero
        // when there are no cards.
        double cardMax = c.cards.Count == 0 ? 0 : c.cards.Values.Max<TableLayout>(DelegateCache.Instance.GetCardWidth);
        double depthMax = c.cards.Count == 0 ? 0 : c.cards.Keys.Max<LayoutNode>(c.CardHeight);
        c.LineWidth = 12 * h;
        c.baseStep = c.vertical ? 7 * h : 9 * h;
        c.grid = 2 * h;
        // partLen is the usable length of one part. As an example, vertical with SchemePartMm 200
        // gives (200 - 15) / 2.5 = 74, so 74h. Horizontal with SchemePartWidthMm 60 is raised to
        // 90, giving (90 - 45) / 2.5 = 18, so 18h.
        c.partLen = (Math.Max(90.0, c.vertical ? s.SchemePartMm : s.SchemePartWidthMm) - (c.vertical ? 15 : 45)) / 2.5 * h;
        c.depthOf = new Dictionary<LayoutNode, int>();
        var hgs = new Dictionary<LayoutNode, double>();
        var part = new Dictionary<LayoutNode, int>();
        c.order = new List<LayoutNode>();
        c.lineData = new List<(int, int, double, List<double>, List<LayoutNode>)>();
        foreach (var meta in c.roots)
        {
            var root = meta.Item3;
            // c.order is replaced by a new list for each root, and AssignDepth fills it starting
            // from the first child. lineData keeps a reference to each list, so the lists must not
            // be shared.
            c.order = new List<LayoutNode>();
            if (root.Children.Count > 0) c.AssignDepth(root.Children[0], 0);
            double pos = 0, segStart = 0; int seg = 0;
            var segs = new List<double> { 0 };
            double need = 0;
            foreach (var k in c.order)
            {
                double w = c.NodeSpacing(k);
                // A new part starts when adding this node's card height (vertical) or card
                // width/4h (horizontal) would push past partLen. The 1e-9 guard keeps the first
                // node of a part from opening another. For example, with partLen 18h, 16h already
                // used and a 4h node, the total is 20h > 18h, so seg increases and the node sits
                // at 0 in the new part.
                if (pos - segStart > 1e-9 && pos - segStart + (c.vertical ? Math.Max(c.CardHeight(k), 2 * h) :
                    c.cards.ContainsKey(k) ? c.CardWidth(k) : 4 * h) > c.partLen)
                { seg++; segStart = pos; segs.Add(pos); }
                // hgs stores each node's offset inside its part and part stores the part index.
                // Both are looked up again while drawing.
                hgs[k] = pos - segStart; part[k] = seg;
                // need is the greatest extent reached in any part, including the node's card size.
                need = Math.Max(need, pos - segStart + (c.vertical ? c.CardHeight(k) : c.CardWidth(k)));
                pos += w;
            }
            // The lineData tuple holds the maximum depth, the number of parts, need, the part
            // start offsets and the node order.
            c.lineData.Add((c.order.Count == 0 ? 0 : c.order.Max<LayoutNode>(c.GetDepth), seg + 1, need, segs, c.order));
        }
        // busLen is the largest per-line value picked by the cached delegate, times LineWidth,
        // plus 12h. It is zero times LineWidth when there are no lines.
        double busLen = (c.lineData.Count == 0 ? 0
            : c.lineData.Max<(int, int, double, List<double>, List<LayoutNode>)>(DelegateCache.Instance.GetLineStartIndex))
            * c.LineWidth + 12 * h;
        // In compact mode the border is the farthest NodeExtent of any card node that has a depth.
        // It is 0 when compact is off or there are no cards.
        double compactBorder = !c.compact || c.cards.Count == 0 ? 0
            : c.cards.Keys.Where(c.depthOf.ContainsKey).Select<LayoutNode, double>(c.NodeExtent).DefaultIfEmpty(0).Max();
        // partV is the height reserved per part in vertical mode. Compact mode takes the larger of
        // busLen and border + 2h, other modes add the largest card size to busLen, and 14h is
        // added in both cases.
        c.partV = (c.compact ? Math.Max(busLen, compactBorder + 2 * h) : busLen + (c.vertical ? cardMax : depthMax)) + 14 * h;

        var widths = new double[c.roots.Count];
        for (int i = 0; i < c.roots.Count; i++)
        {
            var ld = c.lineData[i];
            // An excluded line gets a fixed 16h. A vertical line gets parts × partV + 12h. A
            // horizontal line gets min(need, partLen) + cardMax + 14h.
            widths[i] = !c.IsChainIncluded(i) ? 16 * h
                : c.vertical ? ld.Item2 * c.partV + 12 * h
                : Math.Min(ld.Item3 + cardMax, c.partLen + cardMax) + 14 * h;
        }
        // Columns are separated by 8h gaps. For example, widths 30h and 40h give a total of 78h,
        // starts 0 and 38h, and ends 30h and 78h.
        double total = widths.Sum() + (c.roots.Count - 1) * 8 * h;
        var starts = new double[c.roots.Count];
        var ends = new double[c.roots.Count];
        double at0 = 0;
        for (int i = 0; i < c.roots.Count; i++)
        {
            starts[i] = at0;
            ends[i] = at0 + widths[i];
            at0 += widths[i] + 8 * h;
        }
        // LastCrossings is cleared here and set to the real count once drawing is finished.
        LastCrossings = 0;
        // LastParts sums LineSpan over the line indices that IsChainIncluded accepts.
        LastParts = Enumerable.Range(0, c.roots.Count).Where(c.IsChainIncluded).Sum(c.LineSpan);
        c.busY = -8 * h;
        // The head blocks are imported before any block insertion below uses them.
        ImportHeadBlocks(c.Database, c.ActiveTransaction);
        // The bus runs at least to 4h even when there are no columns.
        double busEnd = Math.Max(total + 2 * h, 4 * h);
        if (!c.twoT)
        {
            // A single transformer is centred over the whole width, and one bus line runs from -2h
            // to busEnd.
            c.DrawTransformer(c.OffsetFromOrigin(total / 2, 0), c.TransformerRecord.Transformer, NormalizeText(c.TransformerRecord.Name));
            c.AddLine(c.OffsetFromOrigin(-2 * h, c.busY), c.OffsetFromOrigin(busEnd, c.busY), 0.35 * h, 256, false);
        }
        else
        {
            /* Две секции шин с секционным аппаратом между ними. */
            int first = c.roots.FindLastIndex(DelegateCache.Instance.FormatLineLabel);
            int second = c.roots.FindIndex(DelegateCache.Instance.FormatMeterLabel);
            // With both sections in use, the coupler sits midway between the end of first and the
            // start of second. With ends[first] = 30h and starts[second] = 38h, mid is 34h and the
            // cut runs from 32.4h to 35.6h. If second is missing, mid goes 6h past the bus end; if
            // first is missing, it goes to -8h.
            double mid = first >= 0 && second >= 0 ? (ends[first] + starts[second]) / 2
                : second < 0 ? busEnd + 6 * h : -8 * h;
            double left = -2 * h;
            double cutL = mid - 1.6 * h;
            double cutR = mid + 1.6 * h;
            double right = Math.Max(busEnd, mid + 14 * h);
            // A section without lines gets a fixed stub of 16h from mid instead of following the
            // columns.
            if (second < 0) right = mid + 16 * h;
            if (first < 0) left = mid - 16 * h;
            c.AddLine(c.OffsetFromOrigin(left, c.busY), c.OffsetFromOrigin(cutL, c.busY), 0.35 * h, 256, false);
            c.AddLine(c.OffsetFromOrigin(cutR, c.busY), c.OffsetFromOrigin(right, c.busY), 0.35 * h, 256, false);
            // These three unweighted lines draw the coupler symbol inside the gap: a rise from
            // cutL to 0.9h above the bus, a bridge back down to mid + 0.6h, and a joint on to
            // cutR.
            c.AddLine(c.OffsetFromOrigin(cutL, c.busY), c.OffsetFromOrigin(mid - 0.6 * h, c.busY + 0.9 * h), 0, 256, false);
            c.AddLine(c.OffsetFromOrigin(mid + 0.6 * h, c.busY), c.OffsetFromOrigin(cutR, c.busY), 0, 256, false);
            c.AddLine(c.OffsetFromOrigin(mid - 0.6 * h, c.busY + 0.9 * h), c.OffsetFromOrigin(mid + 0.6 * h, c.busY), 0, 256, false);
            // The coupler label joins a kind chosen by comparing CouplerKind with a known value,
            // the type when it is non-empty, and the rating when CouplerA has a value.
            string couplerKind = c.TransformerRecord.CouplerKind == StringTable.lD() ? StringTable.cGB() : StringTable.bdD();
            string couplerType = c.TransformerRecord.CouplerType.Length > 0
                ? StringTable.GetString53() + NormalizeText(c.TransformerRecord.CouplerType) : StringTable.GetString30();
            string couplerAmps = c.TransformerRecord.CouplerA is double couplerA
                ? StringTable.GetString53() + App.Num(couplerA, StringTable.eW()) + StringTable.vF() : StringTable.GetString30();
            string coupler = couplerKind + couplerType + couplerAmps;
            c.AddText(c.OffsetFromOrigin(mid, c.busY - 1.2 * h), StringTable.cGb() + coupler,
                AttachmentPoint.TopCenter, 256, 0.8, 0, false);
            // Each transformer symbol is centred over its own bus section, with a different suffix
            // on the name.
            c.DrawTransformer(c.OffsetFromOrigin((left + cutL) / 2, 0), c.TransformerRecord.Transformer,
                NormalizeText(c.TransformerRecord.Name) + StringTable.cGC());
            c.DrawTransformer(c.OffsetFromOrigin((cutR + right) / 2, 0), c.TransformerRecord.Transformer2,
                NormalizeText(c.TransformerRecord.Name) + StringTable.cGc());
            // busEnd moves to the right end of the second section, so the substation label below
            // follows the drawn bus.
            busEnd = right;
        }
        c.AddText(c.OffsetFromOrigin(-2.6 * h, c.busY), StringTable.cGD() + NetCalc.Reference.VoltageLabel,
            AttachmentPoint.MiddleRight, 256, 1.0, 0, false);
        // Only the substations that IsExistingSubstation accepts are labelled, joined into one
        // text after the bus end.
        var substations = NetCalc.Substations.Where(c.IsExistingSubstation).ToList();
        if (substations.Count > 0)
            c.AddText(c.OffsetFromOrigin(busEnd + 1.5 * h, c.busY + 0.4 * h),
                string.Join(StringTable.GetString63(), substations.Select<SubstationResult, string>(c.BuildSubstationLabel)),
                AttachmentPoint.BottomLeft, 256, 0.8, 0, false);

        // These collections are filled while drawing and used afterwards for the crossing and
        // overlap counts.
        c.tableBoxes = new List<Extents3d>();
        var hPolesList = new List<(Point3d at, LayoutNode key)>();
        c.segments = new List<(Point3d, Point3d, LayoutNode, LayoutNode)>();
        var spurs = new List<(Point3d a, Point3d b, LayoutNode key)>();
        int totLamps = 0; int totGrounds = 0;
        c.uzFrames = 0;
        Point3d? firstGround = null;
        c.firstUz = null;
        c.lampBlockName = null; c.lampBox = null;
        // In compact mode the lamp block is ensured and measured. Any exception is logged, and the
        // block name or box may then stay null.
        if (c.compact)
        {
            try
            {
                c.lampBlockName = ((BlockTableRecord)c.ActiveTransaction.GetObject(
                    Lighting.EnsureBlock(c.Database, c.ActiveTransaction), OpenMode.ForRead)).Name;
                c.lampBox = GetBlockExtents(c.Database, c.ActiveTransaction, c.lampBlockName);
            }
            catch (Exception ex) { ErrorLog.Note(ex, StringTable.cGd(), StringTable.cfr()); }
        }
        // x0 is the left edge of the current line's column. It advances by width + 8h for every
        // line, whether or not its chain is drawn.
        double x0 = 0;
        for (int i = 0; i < c.roots.Count; i++)
        {
            var meta = c.roots[i]; var inp = meta.Item1; var res = meta.Item2;
            layout.LayoutData = c.lineData[i];
            // The feeder runs down from the bus at rightX = x0 + 12h, and the chain starts at
            // labelB, 14h below the bus.
            double labelB = c.busY - 14 * h, rightX = x0 + 12 * h;
            var lines1 = new List<string> { NormalizeText(inp.LineName) };
            if (shared != null && shared.TryGetValue(inp.LineName, out string pref) && pref.Length > 0)
                lines1.Add(NormalizeText(pref));
            // Load lines appear only when the result has segments. The current is Kva / (√3 ·
            // ULineKv); for example, 100 kVA at 0.4 kV gives about 144.3 A.
            if (res.Segments.Count > 0)
            {
                lines1.Add(StringTable.cGE() + App.Num(res.Total.Kw, StringTable.qB()) + StringTable.Xj());
                lines1.Add(StringTable.xT() + App.Num(res.Total.CosPhi, StringTable.tl()));
                lines1.Add(StringTable.cGe() + App.Num(res.Total.Kva / (Math.Sqrt(3) * NetCalc.Reference.ULineKv), StringTable.qB())
                    + StringTable.vF());
            }
            var lines2 = new List<string>();
            // The apparatus line holds the type, nominal current, curve and trip settings, each
            // included only when present. Without a nominal current a fixed text is used instead.
            if (inp.NominalA is double nominalA)
                lines2.Add((inp.ApparatusType.Length > 0 ? NormalizeText(inp.ApparatusType) + StringTable.GetString53() : StringTable.ve())
                    + App.Num(nominalA, StringTable.eW()) + StringTable.vF()
                    + (inp.Curve.Length > 0 ? StringTable.cGF() + inp.Curve : StringTable.GetString30())
                    + (inp.TripA is double trip ? StringTable.CSU() + App.Num(trip, StringTable.eW()) + StringTable.vF() : StringTable.GetString30())
                    + (inp.InstantaneousA is double inst ? StringTable.CSu() + App.Num(inst, StringTable.eW()) + StringTable.vF() : StringTable.GetString30()));
            else lines2.Add(StringTable.vE());
            if (inp.UnzA is double unz) lines2.Add(StringTable.cGf() + App.Num(unz, StringTable.eW()) + StringTable.vF());
            // A chain is drawn only for an included line that has at least one ordered node.
            bool drawChain = c.IsChainIncluded(i) && layout.LayoutData.Item5.Count > 0;
            // The feeder is drawn in two pieces, leaving a gap from 2.2h to 3.8h below the bus for
            // the breaker symbol. The lower piece stops at labelB when a chain follows, or at 6.5h
            // otherwise.
            c.AddLine(c.OffsetFromOrigin(rightX, c.busY), c.OffsetFromOrigin(rightX, c.busY - 2.2 * h), 0, 256, false);
            c.AddLine(c.OffsetFromOrigin(rightX, c.busY - 3.8 * h),
                c.OffsetFromOrigin(rightX, drawChain ? labelB : c.busY - 6.5 * h), 0, 256, false);
            var breaker = InsertBlockScaledToHeight(c.Database, c.ActiveTransaction, StringTable.cGG(),
                c.OffsetFromOrigin(rightX, c.busY - 2 * h), 2 * h, out _);
            // If the breaker block cannot be inserted, a diagonal line across the gap stands in
            // for it.
            if (breaker != null) c.AddEntity(breaker, 256, false);
            else c.AddEntity(new Line(c.OffsetFromOrigin(rightX - 0.8 * h, c.busY - 2.2 * h),
                    c.OffsetFromOrigin(rightX + 0.8 * h, c.busY - 3.8 * h)), 256, false);
            double txW = 0;
            double txX = rightX - 0.15 * h;
            // The residual-current block is inserted only when UnzA has a value. Its width txW
            // pushes the right-hand label further right.
            if (inp.UnzA.HasValue)
            {
                var rcd = InsertBlockCentered(c.Database, c.ActiveTransaction, StringTable.aZe(),
                    c.OffsetFromOrigin(txX, c.busY - 3 * h), 2 * h, out txW);
                if (rcd != null) c.AddEntity(rcd, 256, false);
            }
            c.AddText(c.OffsetFromOrigin(rightX - 1.6 * h, c.busY - 1.2 * h), string.Join(StringTable.GetString63(), lines1),
                AttachmentPoint.TopRight, 256, 1.0, 0, false);
            // The apparatus text is drawn in colour 1 when no nominal current is set, and in 256
            // (ByLayer) otherwise.
            c.AddText(c.OffsetFromOrigin(txW > 0 ? txX + txW + 0.4 * h : rightX + 1.6 * h, c.busY - 1.2 * h),
                string.Join(StringTable.GetString63(), lines2), AttachmentPoint.TopLeft,
                inp.NominalA.HasValue ? (short)256 : (short)1, 1.0, 0, false);
            // A line without a chain still consumes its column width before the loop continues.
            if (!drawChain) { x0 += widths[i] + 8 * h; continue; }
            // until is the voltage-loss limit. Voltage texts above it are coloured 1.
            double until = NetCalc.Reference.VoltageLossLimitPercent;
            layout.basePt = c.OffsetFromOrigin(rightX, labelB);
            layout.breaks = new List<(int, bool, double, double, string)>();
            foreach (var it in layout.LayoutData.Item5)
            {
                var cursor = new NodeCursor { Target = it };
                // Place turns an offset within a part, a depth offset and a part index into a
                // drawing point, and can record data in layout.
                double segW = hgs[it], segY = c.DepthOffset(it); int segN = part[it];
                Point3d clw = c.Place(segW, segY, segN, ref layout);
                // The parent is the first ordered node that cursor.IsChildOf accepts. It is null
                // for nodes directly under the root.
                var dk = layout.LayoutData.Item5.FirstOrDefault(cursor.IsChildOf);
                if (dk != null)
                {
                    double gLeft = hgs[dk], gY = c.DepthOffset(dk); int gN = part[dk];
                    // The first child continues the trunk straight from its parent. Later children
                    // get an offset jog whose size grows with their index among the siblings.
                    if (ReferenceEquals(dk.Children[0], it))
                        c.DrawBranch(dk, it, segY, gLeft, segW, gN, segN, ref layout);
                    else
                    {
                        int ord = dk.Children.Skip(1).ToList().IndexOf(it);
                        // For example, ord = 2 gives rw = 3.2h and ry = gY + 2.0h. ord = 0 drops
                        // along the jog diagonal to gY + rw and then runs to segY.
                        double rw = (1.2 + 1.0 * ord) * h;
                        double ry = ord == 0 ? segY : gY + (1.2 + 0.8 * (ord - 1)) * h;
                        Point3d rightOut = c.Place(gLeft, gY, gN, ref layout);
                        Point3d rightIn = c.Place(gLeft + rw, ord == 0 ? gY + rw : ry, gN, ref layout);
                        c.DrawSegment(rightOut, rightIn, dk, it, 0.3);
                        if (ord == 0)
                        {
                            c.DrawSegment(rightIn, c.Place(gLeft + rw, segY, gN, ref layout), dk, it, 0.3);
                            c.DrawBranch(dk, it, segY, gLeft + rw, segW, gN, segN, ref layout);
                        }
                        else
                        {
                            c.DrawBranch(dk, it, ry, gLeft + rw, segW, gN, segN, ref layout);
                            c.DrawSegment(c.Place(segW, ry, segN, ref layout), clw, dk, it, 0.3);
                        }
                    }

                    // fed joins the lamp count and the ground names. Empty parts are removed, so
                    // it can be an empty string.
                    string fed = string.Join(StringTable.Fc(), new[]
                    {
                        it.LampsInside <= 0 ? StringTable.GetString30() : StringTable.cGg() + it.LampsInside,
                        it.Grounds.Count > 0
                            ? StringTable.cGH() + string.Join(StringTable.GetString223(), it.Grounds.Select(NormalizeText))
                            : StringTable.GetString30(),
                    }.Where<string>(DelegateCache.Instance.HasText));
                    // An inline wire label is written for a side branch, or for a trunk node whose
                    // parent lies in another part.
                    if (!ReferenceEquals(dk.Children[0], it) || gN != segN)
                    {
                        // When there is no segment wire text, a prefix plus the node's section is
                        // used instead.
                        string raw = it.Seg?.WireText ?? StringTable.cGI() + it.Node.Section;
                        string line1 = (it.Node.ServiceBranch ? StringTable.cGh() : StringTable.GetString30()) + NormalizeText(raw)
                            + StringTable.GetString223() + App.Num(it.LengthM, StringTable.GetString342()) + StringTable.SU()
                            + (it.Spans <= 1 ? StringTable.GetString30() : StringTable.Text710() + it.Spans + StringTable.cGi());
                        // In compact mode, when a lamp symbol is drawn at this node, the vertical
                        // label is shifted 2.6h to the right.
                        double shift = c.compact && CountLamps(it) > 0 ? 2.6 * h : 0;
                        // The vertical layout keeps wire and length on one line. The horizontal
                        // layout swaps the inner separator for a line break, so the text stacks.
                        if (c.vertical)
                            c.AddText(new Point3d(clw.X + 0.7 * h + shift, clw.Y + 0.6 * h, clw.Z),
                                line1 + (fed.Length > 0 ? StringTable.GetString63() + fed : StringTable.GetString30()),
                                AttachmentPoint.BottomLeft, 256, 0.8, 0, true);
                        else
                            c.AddText(new Point3d(clw.X - 0.7 * h, clw.Y + 0.6 * h, clw.Z),
                                line1.Replace(StringTable.GetString223(), StringTable.GetString63())
                                    + (fed.Length > 0 ? StringTable.GetString63() + fed : StringTable.GetString30()),
                                AttachmentPoint.BottomRight, 256, 0.8, 0, true);
                    }
                    // A trunk continuation within the same part is labelled midspan, at 0.6 of the
                    // parent's spacing. In horizontal mode the length, wire and fed texts are
                    // stacked at 0.5h, 1.8h and 3.1h.
                    if (ReferenceEquals(dk.Children[0], it) && gN == segN)
                    {
                        string sections = App.Num(it.LengthM, StringTable.GetString342())
                            + (it.Spans <= 1 ? StringTable.GetString30() : StringTable.Text710() + it.Spans + StringTable.cGi());
                        string wire = NormalizeText(it.Seg?.WireText ?? StringTable.cGI() + it.Node.Section);
                        double gx = gLeft + 0.6 * c.NodeSpacing(dk);
                        if (c.vertical)
                            c.AddText(c.Place(gx, segY - 0.5 * h, segN, ref layout),
                                sections + StringTable.GetString63() + wire
                                    + (fed.Length > 0 ? StringTable.GetString63() + fed : StringTable.GetString30()),
                                AttachmentPoint.MiddleRight, 256, 0.8, 0, true);
                        else
                        {
                            Point3d gp = c.Place(gx, segY, segN, ref layout);
                            c.AddText(new Point3d(gp.X, gp.Y + 0.5 * h, gp.Z), sections,
                                AttachmentPoint.BottomCenter, 256, 0.8, 0, true);
                            c.AddText(new Point3d(gp.X, gp.Y + 1.8 * h, gp.Z), wire,
                                AttachmentPoint.BottomCenter, 256, 0.8, 0, true);
                            if (fed.Length > 0)
                                c.AddText(new Point3d(gp.X, gp.Y + 3.1 * h, gp.Z), fed,
                                    AttachmentPoint.BottomCenter, 256, 0.8, 0, true);
                        }
                    }
                }
                else
                {
                    // A node directly under the root gets only its wire label.
                    string wire = NormalizeText(it.Seg?.WireText ?? StringTable.cGI() + it.Node.Section);
                    double shiftPh = c.compact && c.vertical && CountLamps(it) > 0 ? 2.6 * h : 0;
                    c.AddText(c.vertical ? new Point3d(clw.X + 0.6 * h + shiftPh, clw.Y + 0.5 * h, clw.Z)
                        : new Point3d(clw.X - 0.6 * h, clw.Y + 0.5 * h, clw.Z),
                        wire, c.vertical ? AttachmentPoint.BottomLeft : AttachmentPoint.BottomRight, 256, 0.8, 0, true);
                }
                // Every node gets a bar and is recorded for the pole-crossing and overlap checks.
                c.AddHorizontalBar(clw, 0.6 * h, 5);
                hPolesList.Add((clw, it));
                string bn = NormalizeText(it.Node.Name.Replace(StringTable.CGm(), StringTable.GetString30()));
                var pole = it.Pole;
                bool ks = pole != null && pole.Grounded;
                // The voltage sign needs a segment. It is shown at branch points and leaves (child
                // count other than 1), at collapsed nodes that carry consumers or services, and in
                // compact mode at nodes with a card or lamps.
                bool drawSign = it.Seg != null
                    && (it.Children.Count != 1
                        || c.collapsed && (it.Node.Consumers.Count > 0 || it.Services.Count > 0)
                        || c.compact && (c.cards.ContainsKey(it) || CountLamps(it) > 0));
                string volt = drawSign
                    ? StringTable.BKm() + App.Num(it.Seg.DeltaUFromSourcePercent, StringTable.tl()) + StringTable.Text1024()
                        + (it.Seg.Method == StringTable.YZ() ? StringTable.cGJ() : StringTable.GetString30())
                        + (it.Seg.Ik1A is double ik1
                            ? StringTable.cGj() + App.Num(ik1, StringTable.GetString342()) + StringTable.vF()
                            : StringTable.GetString30())
                    : StringTable.GetString30();
                // Colour 1 flags a loss above the limit. The 1e-9 tolerance keeps a value exactly
                // at the limit in the normal colour.
                short xgsColor = drawSign && it.Seg.DeltaUFromSourcePercent > until + 1e-9 ? (short)1 : (short)256;

                // Lamps are counted only in compact mode.
                int cardPart = c.compact ? CountLamps(it) : 0;
                totLamps += cardPart;
                string poleVru = c.compact ? PoleLabelFor(it) : StringTable.GetString30();
                if (c.compact)
                {
                    // In compact mode a grounded pole gets a terminal symbol, is counted, and the
                    // first such point is kept for LastGroundAt.
                    if (ks)
                    {
                        c.DrawTerminal(clw);
                        totGrounds++;
                        firstGround ??= clw;
                    }
                    if (c.vertical)
                    {
                        c.AddText(new Point3d(clw.X - 1.2 * h, clw.Y + 0.4 * h, clw.Z), bn,
                            AttachmentPoint.BottomRight, 5, 1.0, 0, true);
                        // The voltage text moves further left on grounded poles (2.3h instead of
                        // 1.0h) so it clears the terminal.
                        double cx = clw.X - (ks ? 2.3 * h : 1.0 * h);
                        if (drawSign) c.AddText(new Point3d(cx, clw.Y - 0.5 * h, clw.Z),
                            volt, AttachmentPoint.TopRight, xgsColor, 0.8, 0, true);
                        if (poleVru.Length > 0)
                            c.DrawUzFrame(new Point3d(cx, clw.Y - (drawSign ? 2.9 * h : 0.8 * h), clw.Z), poleVru);
                    }
                    else
                    {
                        c.AddText(new Point3d(clw.X - (ks ? 2.1 * h : 0.5 * h), clw.Y - 0.9 * h, clw.Z), bn,
                            AttachmentPoint.TopRight, 5, 1.0, 0, true);
                        if (drawSign)
                            c.AddText(new Point3d(clw.X - 0.5 * h, clw.Y - 3.0 * h, clw.Z),
                                volt, AttachmentPoint.TopRight, xgsColor, 0.8, 0, true);
                        if (poleVru.Length > 0)
                            c.DrawUzFrame(new Point3d(clw.X - 0.5 * h, clw.Y - (drawSign ? 5.3 * h : 3.0 * h), clw.Z), poleVru);
                    }
                    if (cardPart > 0) c.DrawLamp(clw);
                }
                else if (c.vertical)
                {
                    c.AddText(new Point3d(clw.X - 1.2 * h, clw.Y + 0.4 * h, clw.Z), bn,
                        AttachmentPoint.BottomRight, 5, 1.0, 0, true);
                    // In vertical non-compact mode the ground symbol hangs from a leader line, and
                    // the voltage text moves to 3.2h left of it.
                    if (ks)
                    {
                        var xgsP = new Point3d(clw.X - 1.9 * h, clw.Y - 1.3 * h, clw.Z);
                        c.AddLine(new Point3d(clw.X - 0.5 * h, clw.Y - 0.5 * h, clw.Z), xgsP, 0, 256, true);
                        c.AddGroundSymbol(xgsP, true);
                    }
                    if (drawSign)
                        c.AddText(new Point3d(clw.X - (ks ? 3.2 * h : 1.2 * h), clw.Y - 0.6 * h, clw.Z),
                            volt, AttachmentPoint.TopRight, xgsColor, 0.8, 0, true);
                }
                else
                {
                    c.AddText(new Point3d(clw.X - 0.5 * h, clw.Y - 0.9 * h, clw.Z), bn,
                        AttachmentPoint.TopRight, 5, 1.0, 0, true);
                    // In horizontal non-compact mode the texts stack downward: the ground symbol
                    // at -2.6h, then the voltage 1.9h lower when grounded.
                    double vy = -2.6 * h;
                    if (ks)
                    {
                        c.AddGroundSymbol(new Point3d(clw.X - 1.4 * h, clw.Y + vy, clw.Z), true);
                        vy -= 1.9 * h;
                    }
                    if (drawSign)
                        c.AddText(new Point3d(clw.X - 0.5 * h, clw.Y + vy, clw.Z), volt,
                            AttachmentPoint.TopRight, xgsColor, 0.8, 0, true);
                }

                // In compact mode the card sits beside its node at NodeOffset. In vertical mode
                // its Y depends on whether the node is a side branch or its parent is in another
                // part.
                if (c.compact && c.cards.TryGetValue(it, out TableLayout compactCard))
                {
                    bool sharedChain = dk != null && (!ReferenceEquals(dk.Children[0], it) || part[dk] != segN);
                    Point3d cardBase = c.Place(segW, c.NodeOffset(it), segN, ref layout);
                    Point3d cardP = c.vertical
                        ? new Point3d(cardBase.X, sharedChain ? clw.Y - 0.2 * h : clw.Y + c.rowHt / 2, clw.Z)
                        : new Point3d(cardBase.X + 0.3 * h, cardBase.Y, clw.Z);
                    Point3d cardIn = c.vertical
                        ? new Point3d(clw.X + 0.7 * h, clw.Y, clw.Z)
                        : new Point3d(clw.X, clw.Y - 0.7 * h, clw.Z);
                    Point3d busIn = c.vertical
                        ? new Point3d(cardP.X, cardP.Y - c.rowHt / 2, clw.Z)
                        : new Point3d(clw.X, cardP.Y, clw.Z);
                    c.AddLine(cardIn, busIn, 0, 256, true);
                    spurs.Add((cardIn, busIn, it));
                    c.DrawCard(cardP, compactCard);
                }
                else if (c.cards.TryGetValue(it, out TableLayout card))
                {
                    // In non-compact mode every card is placed busLen along the depth axis, so all
                    // cards line up in one row. A spur joins the node to its card.
                    Point3d tableAt = c.Place(segW, busLen, segN, ref layout);
                    Point3d spurFrom = c.vertical
                        ? new Point3d(clw.X + 0.7 * h, clw.Y, clw.Z)
                        : new Point3d(clw.X, clw.Y - 0.7 * h, clw.Z);
                    c.AddLine(spurFrom, tableAt, 0, 256, true);
                    spurs.Add((spurFrom, tableAt, it));
                    c.DrawCard(c.vertical
                        ? new Point3d(tableAt.X, tableAt.Y + c.rowHt / 2, tableAt.Z)
                        : new Point3d(tableAt.X - 0.5 * h, tableAt.Y, tableAt.Z), card);
                }
            }

            // Break labels are grouped by the key the cached delegate picks. Within a group,
            // vertical mode steps successive labels 1.4h apart using sameDepth.
            foreach (var group in layout.breaks.GroupBy<(int, bool, double, double, string), (int, bool)>(
                DelegateCache.Instance.GetLineStartIndex))
            {
                int sameDepth = 0;
                foreach (var br in group.OrderBy<(int, bool, double, double, string), double>(
                    DelegateCache.Instance.FormatLineLabel))
                {
                    if (c.vertical)
                    {
                        Point3d depthP = br.Item2
                            ? c.Place(-2.8 * h - 1.4 * h * sameDepth, br.Item3 + 0.3 * h, br.Item1, ref layout)
                            : c.Place(br.Item4 + 1.4 * h + 1.4 * h * sameDepth, br.Item3 + 0.3 * h, br.Item1, ref layout);
                        c.AddText(depthP, br.Item5,
                            br.Item2 ? AttachmentPoint.BottomLeft : AttachmentPoint.TopLeft,
                            256, 0.8, 0, true);
                    }
                    else
                        c.AddText(br.Item2
                                ? c.Place(-2.8 * h, br.Item3, br.Item1, ref layout)
                                : c.Place(br.Item4 + 1.4 * h, br.Item3, br.Item1, ref layout),
                            br.Item5,
                            br.Item2 ? AttachmentPoint.MiddleRight : AttachmentPoint.MiddleLeft,
                            256, 0.8, 0, true);
                    sameDepth++;
                }
            }
            // Part captions are written for parts 1 to count - 1 and numbered Depth + 1. Three
            // parts, for example, give captions 2 and 3.
            var lv = new LabelIndex { Depth = 1 };
            while (lv.Depth < layout.LayoutData.Item2)
            {
                // In vertical mode the caption moves left past the break labels already stacked in
                // that part.
                int onLeft = layout.breaks.Count(lv.MatchesDepth);
                string partLabel = NormalizeText(inp.LineName) + StringTable.cGK() + (lv.Depth + 1) + StringTable.cGk();
                if (c.vertical)
                {
                    var far = c.Place(-2.8 * h - 1.4 * h * onLeft - 1.0 * h, 0, lv.Depth, ref layout);
                    c.AddText(far, partLabel, AttachmentPoint.BottomLeft, 256, 1.0, 0, true);
                }
                else
                {
                    var far = c.Place(-2 * h, -3 * h, lv.Depth, ref layout);
                    c.AddText(far, partLabel, AttachmentPoint.BottomLeft, 256, 1.0, 0, true);
                }
                lv.Depth++;
            }
            x0 += widths[i] + 8 * h;
        }

        if (c.compact && totLamps > 0)
        {
            // The lamp summary goes 4h below the lowest pole or table bottom. It falls back to the
            // bus level when there are none.
            double lampY = hPolesList.Select<(Point3d, LayoutNode), double>(DelegateCache.Instance.GetLineStartIndex)
                .Concat(c.tableBoxes.Select<Extents3d, double>(DelegateCache.Instance.GetMinY))
                .DefaultIfEmpty(c.origin.Y + c.busY)
                .Min();
            Consumer lampConsumer = Lighting.LampConsumer(s);
            string lampName = s.LampName.Trim().Length > 0
                ? StringTable.GetString53() + NormalizeText(s.LampName.Trim()) : StringTable.GetString30();
            // With a lamp power, the text gives the count, watts per lamp and total kW; 12 lamps
            // of 0.1 kW, for example, give 100 W and 1.2 kW. Without a lamp consumer only the
            // count is shown, in colour 1.
            string lampText = lampConsumer?.PowerKw is double pw2
                ? StringTable.XI() + totLamps + StringTable.cGl() + lampName + StringTable.GetString223()
                    + App.Num(pw2 * 1000, StringTable.eX()) + StringTable.cGM()
                    + App.Num(totLamps * pw2, StringTable.tl()) + StringTable.cGm()
                : StringTable.XI() + totLamps + StringTable.cGL();
            var lampLines = lines.Where<(CalcInput, CalcResult)>(c.MatchesChain)
                .Select<(CalcInput, CalcResult), string>(DelegateCache.Instance.FormatLineLabel)
                .ToList();
            // The lighting section and the names of matching lines are appended, together with the
            // light-wire limit of the first line the delegate accepts.
            if (lampLines.Count > 0)
                lampText += StringTable.cGN() + s.LightSection + StringTable.cGn()
                    + string.Join(StringTable.Fc(), lampLines) + StringTable.cGO()
                    + App.Num(lines.First<(CalcInput, CalcResult)>(DelegateCache.Instance.FormatMeterLabel)
                        .Item2.LightWire.LimitPercent, StringTable.eW())
                    + StringTable.cGo();
            c.AddText(new Point3d(c.origin.X, lampY - 4 * h, c.origin.Z), lampText,
                AttachmentPoint.TopLeft, lampConsumer is null ? (short)1 : (short)256, 1.0, 0, true);
        }
        // These static properties expose this drawing's counts and first positions to callers
        // after Draw returns.
        LastLamps = totLamps; LastGroundSigns = totGrounds; LastUzFrames = c.uzFrames;
        LastGroundAt = firstGround; LastUzAt = c.firstUz;
        LastWidth = total + 8 * h;
        /* Пересечения разводок с другими участками, опорами и между собой. */
        int cross = 0;
        foreach (var spur in spurs)
        {
            var counter = new SegmentPairCounter { Span = spur };
            cross += c.segments.Count(counter.IsSameSpan);
        }
        foreach (var sg in c.segments)
        {
            var counter = new SegmentCounter { Owner2 = c, Segment = sg };
            cross += hPolesList.Count(counter.IsNearby);
        }
        // b starts at a + 1, so each segment pair is tested only once.
        for (int a = 0; a < c.segments.Count; a++)
            for (int b = a + 1; b < c.segments.Count; b++)
                if (!ReferenceEquals(c.segments[a].Item4, c.segments[b].Item4)
                    && SegmentsCross(c.segments[a].Item1, c.segments[a].Item2, c.segments[b].Item1, c.segments[b].Item2))
                    cross++;
        LastCrossings = cross;
        // The overlap count adds pairwise table-box overlaps (each pair once) plus the poles and
        // segments that IsNearBox finds for each box.
        int reserved = 0;
        var boxFilter = new TableBoxFilter { Layout = c, Index = 0 };
        while (boxFilter.Index < boxFilter.Layout.tableBoxes.Count)
        {
            for (int j = boxFilter.Index + 1; j < boxFilter.Layout.tableBoxes.Count; j++)
                if (BoxesOverlap(boxFilter.Layout.tableBoxes[boxFilter.Index], boxFilter.Layout.tableBoxes[j])) reserved++;
            reserved += hPolesList.Count(boxFilter.IsNearBox);
            reserved += boxFilter.Layout.segments.Count(boxFilter.IsNearBox);
            boxFilter.Index++;
        }
        LastTableOverlaps = reserved;
        LastTables = c.tableBoxes.Count;
        LastTableBoxes = c.tableBoxes;
        // The result is c.count, which was reset to zero before any drawing.
        return c.count;
    }
}
