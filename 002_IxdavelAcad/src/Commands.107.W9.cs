using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Acad.Ui;
using static Ixdavel.Acad.Ui.Dialogs;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure states and delegate members of the route self-test in Commands.107.Rest.cs, written
// from their callers.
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
}
