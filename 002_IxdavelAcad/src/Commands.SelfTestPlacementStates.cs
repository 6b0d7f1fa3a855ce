using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Acad.Ui;
using static Ixdavel.Acad.Ui.Dialogs;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure states and delegate members of the route self-test in Commands.SelfTestPlacement.cs.
public partial class Commands
{
    private sealed partial class TrenchContext
    {
        /// <summary>A trench that holds every exit cable of the substation.</summary>
        internal bool AllExitsInTrench(TrenchRecord t) => exits.Count > 0 && t.Covers(exits.Select(e => e.Id).ToList());

        /// <summary>A segment of the trench found.</summary>
        internal bool IsInTrench(TrenchSegment g) => trench != null && g.TrenchId == trench.TrenchId;
    }

    /// <summary>The crossing pole's number, taken before the poles are renumbered.</summary>
    private sealed class CrossingState
    {
        public string RemarkNumber;

        /// <summary>A remark about the pole under the number it had before renumbering (as RouteCommandHelper.IsCrossRemark names a pole).</summary>
        internal bool IsRemarkForNumber(Remark remark) => remark.Text.Contains(StringTable.VQ() + RemarkNumber + StringTable.Text710());
    }

    /// <summary>The crossing warning of one pole.</summary>
    private sealed class CrossingCheck2
    {
        public PoleRecord Pole10;

        internal bool IsPoleEntry((string, ObjectId) warning) => warning.Item2 == Pole10.Id;
    }

    /// <summary>The blocks of the calculation report and the segment table among them.</summary>
    private sealed class ReportBlockCollector
    {
        public List<ReportBlock> blocks;
        public ReportBlock Segment;

        /// <summary>The report's blocks whose heading names the part.</summary>
        internal IEnumerable<ReportBlock> CollectBlocksUnder(string part) => blocks.Where(b => b.Heading.Contains(part));

        /// <summary>The first cell of a section row of the segment table.</summary>
        internal string ReadSegmentCell(int row) =>
            row >= 0 && row < Segment.Rows.Count && Segment.Rows[row].Length > 0 ? Segment.Rows[row][0] : StringTable.GetString30();
    }

    private sealed partial class DelegateCache
    {
        /// <summary>The route warning about the pole the cable was cut at.</summary>
        internal bool ContainsMarker4(string warning) => warning.Contains(RestMarkers.CutPoleWarning);

        internal int GetWidthMm(TrenchSegment g) => g.WidthMm;
        internal int GetCableCount2(TrenchSegment g) => g.CableCount;
        /// <summary>Width of the trench at the top (with its slopes), mm.</summary>
        internal double GetTrenchWidth(TrenchSegment g) => g.TopWidthMm;
        /// <summary>Outer diameter of the segment's reserve pipes, mm.</summary>
        internal double GetDuctWidth(TrenchSegment g) => g.ReservePipeOuterMm;

        internal bool IsKlLineNamed(KlLineRecord line) => line.Name.Length > 0;

        internal IEnumerable<char> ToCharacters(string text) => text;
        /// <summary>A character the drawing font has no glyph for.</summary>
        internal bool IsUnsafeChar(char ch) => !FontSafe.IsSafe(ch);
        internal string FormatCharCode2(char ch) => FontSafe.Explain(ch);

        // Callbacks of the topology sync: every question is accepted, rejections are dropped.
        internal bool AcceptAnyMark(string text) => true;
        internal void DiscardLabel(string text) { }

        /// <summary>The sync warning that names the crossing.</summary>
        internal bool HasTagKeyword(string warning) => warning.Contains(RestMarkers.CrossingWarningTag);

        internal bool HasNoBasis2(Remark remark) => remark.Basis.Length == 0;

        internal double GetPoleOffset((PoleRecord, double) pole) => pole.Item2;

        internal string FormatLineLabel(FeedChecks.TpLine line) => line.Name;

        /// <summary>The result of the line's first circuit.</summary>
        internal bool IsPrimaryResult(CalcResult result) => RouteCircuits.ParseLineKey(result.LineKey).circuit <= 1;

        /// <summary>The result of a further circuit of the line.</summary>
        internal bool IsSecondaryResult(CalcResult result) => RouteCircuits.ParseLineKey(result.LineKey).circuit > 1;

        internal string GetLineName(CalcInput input) => input.LineName;

        /// <summary>A calculation input as line name, breaker rating and curve.</summary>
        internal string FormatLineSpec(CalcInput input) =>
            $"{input.LineName}{StringTable.Nm()}{App.Num(input.NominalA.GetValueOrDefault(), StringTable.Text512())}{StringTable.Text7878()}{input.Curve}";

        /// <summary>The protection check of the line.</summary>
        internal bool HasCheckPrefix(CheckLine check) => check.Name.StartsWith(RestMarkers.ProtectionCheckPrefix, StringComparison.Ordinal);

        /// <summary>A segment whose current exceeds its allowable current.</summary>
        internal bool IsOverloadedSegment(SegmentResult g) => g.AllowableA.HasValue && g.CurrentA > g.AllowableA.Value;

        /// <summary>A bill row below the section headings.</summary>
        internal bool IsNotRootLevel(BomRow row) => row.Level != 1;

        /// <summary>The segment table of the report (it marks its section rows).</summary>
        internal bool IsSummaryBlock2(ReportBlock block) => block.Sections.Count > 0;
        internal int PassIndex(int row) => row;

        /// <summary>A plain table block without a header row.</summary>
        internal bool IsTitleBlock(ReportBlock block) => block.Head == null && block.Rows.Count > 0;
        internal string FirstElement(string[] row) => row.Length > 0 ? row[0] : StringTable.GetString30();
        internal bool IsNotesBlock(ReportBlock block) => block.Notes.Count > 0;
        internal bool IsRemarkBlock(ReportBlock block) => block.Lines.Count > 0;
        /// <summary>A block of text lines without a table.</summary>
        internal bool IsCaptionBlock(ReportBlock block) => block.Lines.Count > 0 && block.Rows.Count == 0;
        internal bool HasOrdinalPrefix(string line) => line.Length > 0 && char.IsDigit(line[0]);

        /// <summary>A pole entry whose mark carries the crossing tag.</summary>
        internal bool IsMarkTagged(PoleEntry entry) => entry.Mark.Contains(RestMarkers.CrossingMarkTag);
        internal string GetMark(PoleEntry entry) => entry.Mark;
    }

    /// <summary>The scheme drawing's tables, found by their tag.</summary>
    private sealed class CalcTransactionScope
    {
        public Transaction Tx;
        public string ctag;

        internal Table GetTable(ObjectId id) => Tx.GetObject(id, OpenMode.ForRead) as Table;

        internal bool HasTag(Table table) => table != null && NzStore.Kind(Tx, table) == ctag;
    }

    /// <summary>The lamp trial: the poles fed by the scheme lines and the objects drawn before it.</summary>
    private sealed class LampScope
    {
        public Transaction Tx;
        public HashSet<ObjectId> FedPoles;
        public List<(CalcInput In, CalcResult Res)> CalcPairs;
        public HashSet<ObjectId> ExcludedIds;

        internal bool IsFedPole(PoleRecord pole) => FedPoles.Contains(pole.Id);
        internal bool IsFedUnlitPole(PoleRecord pole) => IsFedPole(pole) && !pole.Lamp;
        /// <summary>A scheme node named for the lamps.</summary>
        internal bool MatchesNodeName(string node) => node.Contains(RestMarkers.LampNodeName);
        /// <summary>An object drawn after the lamp flags were set.</summary>
        internal bool IsUnvisitedEntity(ObjectId id) => !id.IsErased && !ExcludedIds.Contains(id);
        /// <summary>A text of the scheme that shows the lamp load.</summary>
        internal bool MatchesMTextPattern(ObjectId id) =>
            Tx.GetObject(id, OpenMode.ForRead) is MText mt && Regex.IsMatch(mt.Contents, RestMarkers.LampTextPattern);
    }

    /// <summary>The extents and tables of the scheme drawings placed under a tag.</summary>
    private sealed class ExtentsCalculator
    {
        public RouteCommandHelper Source3;
        public Transaction Tx;

        /// <summary>The extents of every entity of model space that carries the tag; null when none does.</summary>
        internal Extents3d? GetExtents(string tag)
        {
            Extents3d? box = null;
            foreach (ObjectId id in (BlockTableRecord)Tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Source3.db), OpenMode.ForRead))
            {
                if (id.IsErased || Tx.GetObject(id, OpenMode.ForRead) is not Entity e || NzStore.Kind(Tx, e) != tag) continue;
                if (e.Bounds is not Extents3d b) continue;
                if (box is Extents3d all) { all.AddExtents(b); box = all; }
                else box = b;
            }
            return box;
        }

        internal Table GetTable(ObjectId id) => Tx.GetObject(id, OpenMode.ForRead) as Table;

        /// <summary>A table of the scheme drawn for the substation (its tag starts with the substation's handle).</summary>
        internal bool IsTableMatch(Table table) =>
            table != null && (NzStore.Kind(Tx, table) ?? StringTable.GetString30()).StartsWith(Source3.trenchPointId.Handle.ToString(), StringComparison.Ordinal);
    }

    /// <summary>The second pole of the route whose number the re-added pole takes.</summary>
    private sealed class PoleSwapState
    {
        public PoleRecord second;

        internal bool IsSecondPoleRemark(Remark remark) => remark.Places.Contains(second.Id.Handle.Value);
    }

    /// <summary>The head pole of the service branch: the branch and house poles are numbered after it.</summary>
    private sealed class HeadPoleNameMatcher
    {
        public PoleRecord head;

        internal bool StartsWithHeadCode(string number) => number.StartsWith(head.Number, StringComparison.Ordinal);
        internal bool StartsWithHeadLabel(string number) => number.StartsWith(head.Number, StringComparison.Ordinal);
    }

    /// <summary>The slack check's message about the head pole of the slack branch.</summary>
    private sealed class HeadRemarkMatcher
    {
        public PoleRecord headS;

        internal bool IsHeadRemark(string message) => message.Contains(headS.Number);
    }

    /// <summary>Quantities of the per-line bill and of the whole-project bill by row label, and the substation groups.</summary>
    private sealed class BomSummary
    {
        public Dictionary<string, double> sumLines;
        public Dictionary<string, double> sumWhole;
        public List<string> tpGroups;

        internal bool HasSumMismatch(string label) =>
            Math.Abs(sumLines.GetValueOrDefault(label) - sumWhole.GetValueOrDefault(label)) > 1e-6;

        /// <summary>A group whose name continues another group's name (a group nested in another).</summary>
        internal bool IsInTpGroup(string group) => tpGroups.Any(g => g != group && group.StartsWith(g, StringComparison.Ordinal));
    }

    /// <summary>The outgoing lines of the substation with their sections.</summary>
    private sealed class KlLineScope
    {
        public RouteCommandHelper Source4;
        public Transaction Tx;

        internal string ReadLineText(KlLineRecord line) => Source4.DescribeLineSection(Tx, line);

        /// <summary>The line's section is not below the section of the route it feeds.</summary>
        internal bool IsSectionAfterRoute(KlLineRecord line)
        {
            PoleRecord end = CableLayout.PoleEnd(Tx, line.EndId);
            RouteInfo route = end == null ? null : Drawing.ReadRoute(Tx, end.RouteId, Source4.s);
            return route != null && line.Section >= route.Section;
        }
    }

    private sealed class MLeaderLoader
    {
        public Transaction Tx;

        internal MLeader GetMLeader(ObjectId id) => Tx.GetObject(id, OpenMode.ForRead) as MLeader;
    }

    /// <summary>The leader that points at the first pole.</summary>
    private sealed class MLeaderFilter
    {
        public MLeaderLoader Owner;
        public ObjectId FirstPointId;

        internal bool IsLinkedToPoint(MLeader leader) => leader != null && NzStore.ReadLink(Owner.Tx, leader) == FirstPointId;
    }

    /// <summary>The span label texts of a route.</summary>
    private sealed class LabelCollector
    {
        public RouteCommandHelper Source5;
        public Transaction Tx;

        internal List<string> CollectLabels(ObjectId routeId) =>
            ((BlockTableRecord)Tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Source5.db), OpenMode.ForRead))
                .Cast<ObjectId>()
                .Where(id => !id.IsErased)
                .Select(id => Tx.GetObject(id, OpenMode.ForRead))
                .OfType<MText>()
                .Where(t => NzStore.ReadLink(Tx, t) == routeId)
                .Select(t => t.Contents)
                .ToList();
    }

    /// <summary>The route whose vertex list is written back after a vertex was inserted.</summary>
    private sealed class PolylineTextWriter
    {
        public Polyline Boundary;

        internal void WriteVertsText(Dictionary<string, string> data) => data[NzStore.KeyVerts] = Drawing.VertsText(Boundary);
    }

    private sealed partial class DelegateCache
    {
        internal int CountChildNodes((CalcInput In, CalcResult Res) line) => line.In.Nodes.Count;
        /// <summary>A scheme node that is not a service node.</summary>
        internal bool DoesNotEndWithSuffix(string node) => !node.EndsWith(RestMarkers.ServiceNodeSuffix, StringComparison.Ordinal);
        internal bool ContainsWithoutSuffix(string node) => node.Contains(RestMarkers.ServiceNodeSuffix);
        internal bool IsValidEntityOfKind(ObjectId id) => !id.IsErased && id.ObjectClass.DxfName == NzStore.DxfTable;
        /// <summary>A table whose title names the loads.</summary>
        internal bool IsLoadTable(Table table) => table.Rows.Count > 0 && table.Columns.Count > 0
            && table.Cells[0, 0].TextString.Contains(RestMarkers.LoadTableTitle);

        internal IEnumerable<SegmentResult> GetObjectId((CalcInput In, CalcResult Res) line) => line.Res.Segments;
        internal double GetDeltaUPercent2(SegmentResult g) => g.DeltaUFromSourcePercent;
        internal IEnumerable<CalcNode> FirstOfPair((CalcInput In, CalcResult Res) line) => line.In.Nodes;
        internal bool IsNonServiceChildNode(CalcNode node) => node.ParentId != null && !node.IsService;
        internal bool IsNotNullId(ObjectId id) => !id.IsNull;
        internal int CountNonServiceChildren((CalcInput In, CalcResult Res) line) => line.In.Nodes.Count(IsNonServiceChildNode);
        internal bool IsLamp(PoleRecord pole) => pole.Lamp;
        internal int CountConsumerNodes((CalcInput In, CalcResult Res) line) => line.In.Nodes.Count(n => n.Consumers.Count > 0);
        internal IEnumerable<SegmentResult> GetSegmentsFromTuple((CalcInput In, CalcResult Res) line) => line.Res.Segments;
        internal double GetDeltaU(SegmentResult g) => g.DeltaUFromSourcePercent;

        internal bool IsValidTextEntity(ObjectId id) => !id.IsErased && id.ObjectClass.DxfName == NzStore.DxfTable;
        /// <summary>A table with text in every cell.</summary>
        internal bool IsFullyFilledTable(Table table)
        {
            for (int r = 0; r < table.Rows.Count; r++)
                for (int c = 0; c < table.Columns.Count; c++)
                    if (string.IsNullOrWhiteSpace(table.Cells[r, c].TextString)) return false;
            return true;
        }
        internal IEnumerable<string> GetRowTexts(Table table)
        {
            for (int r = 0; r < table.Rows.Count; r++)
                yield return string.Join(StringTable.Nm(), Enumerable.Range(0, table.Columns.Count).Select(c => table.Cells[r, c].TextString));
        }

        internal string GetPoleLabel((PoleRecord, double) pole) => pole.Item1.Number;
        internal string GetPoleId((PoleRecord, double) pole) => pole.Item1.Handle;
        internal string GetPoleCode((PoleRecord, double) pole) => pole.Item1.Number;
        internal string GetPoleTag((PoleRecord, double) pole) => pole.Item1.Number;

        // Rows of the bills: items (level 0) summed by label, section headings (level 1) as groups.
        internal bool IsTopLevel(BomRow row) => row.Level == 0;
        internal string GetGroupKey2(IGrouping<string, BomRow> g) => g.Key;

    }
}
