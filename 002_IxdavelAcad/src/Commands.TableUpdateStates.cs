using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixdavel.Core.Kl;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Acad.Ui;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

// Lambdas of the sample-pole self-test (Commands.SamplePoleSelfTest.cs).
public partial class Commands
{
    private sealed partial class DelegateCache
    {
        /// <summary>A substation line whose load has houses at poles (the line the test pole feeds).</summary>
        internal bool HasPoleHouseGroups(SubstationLine line) => AnyHouseGroupMatch(line);

        /// <summary>The head row of a line's block: first cell between the head start and end texts.</summary>
        internal bool RowStartsAndEndsWith(string[] row) =>
            row.Length > 0 && row[0].StartsWith(PoleTestMarkers.LineHeadStart, StringComparison.Ordinal)
            && row[0].EndsWith(PoleTestMarkers.LineHeadEnd, StringComparison.Ordinal);

        internal bool RowContainsMarker(string[] row) =>
            row.Any(c => c != null && c.Contains(PoleTestMarkers.PoleRowMarker, StringComparison.Ordinal));

        internal bool RowEqualsValue(string[] row) => row.Length > 2 && row[0] == PoleTestMarkers.ExistingLoadRow;

        internal bool RowStartsWithCode(string[] row) =>
            row.Length > 7 && row[0].StartsWith(PoleTestMarkers.BusRowCode, StringComparison.Ordinal);

        internal bool RowContainsTag(string[] row) =>
            row.Any(c => c != null && c.Contains(PoleTestMarkers.ExistingTag, StringComparison.Ordinal));

        /// <summary>A report block that holds the section row (the caller takes that row with First).</summary>
        internal bool HasMatchingReportRow(Dialogs.ReportBlock block) => block.Rows.Any(RowIsSectionTitle);

        internal bool RowIsSectionTitle(string[] row) => row.Length > 6 && row[0] == PoleTestMarkers.SectionTitleRow;

        internal bool StartsWithPrefix2(string note) => note.StartsWith(PoleTestMarkers.ServiceNotePrefix, StringComparison.Ordinal);

        /// <summary>Gives every consumer of the pole the first service-line section offered.</summary>
        internal bool ApplyDefaultService(PoleRecord pole)
        {
            var sections = App.Tables.ServiceSections;
            if (sections.Count == 0)
                return false;
            int section = sections[0];
            foreach (Consumer c in pole.Consumers)
                c.ServiceSection = section;
            return pole.Consumers.Count > 0;
        }

        /// <summary>Marks every consumer of the pole as belonging to a separate project.</summary>
        internal bool MarkSeparateProject(PoleRecord pole)
        {
            foreach (Consumer c in pole.Consumers)
                c.SeparateProject = true;
            return pole.Consumers.Count > 0;
        }

        /// <summary>Takes the separate-project mark and the service-line section and length off the consumers.</summary>
        internal bool ClearServiceSettings(PoleRecord pole)
        {
            foreach (Consumer c in pole.Consumers)
            {
                c.SeparateProject = false;
                c.ServiceSection = null;
                c.ServiceLengthM = null;
            }
            return pole.Consumers.Count > 0;
        }

        /// <summary>Removes the consumer AddDefaultConsumer put on the pole (it carries that name).</summary>
        internal bool ClearConsumers(PoleRecord pole) =>
            pole.Consumers.RemoveAll(c => c.Name == StringTable.GetString10012()) > 0;
    }

    /// <summary>State of CollectTableUpdates: the sheet frames, the scan transaction and the known document titles.</summary>
    private sealed class SheetLookup
    {
        public DrawingSheets sheets;
        public Transaction Transaction;
        public ProjectSettings Settings;
        /// <summary>Document key, title, and whether a table title only has to start with it.</summary>
        public List<(string, string, bool)> titles;
        /// <summary>Tables already taken in as parts of an earlier table.</summary>
        public HashSet<ObjectId> used;

        /// <summary>The sheet frame the table's insertion point lies in, if any.</summary>
        internal (ObjectId Id, string Name)? SheetOfTable(Table table) => sheets.FindFrame(table.Position);

        /// <summary>A frame that carries no stored document record of its own.</summary>
        internal bool HasNoNote(ObjectId frame) =>
            !frame.IsErased && NzStore.Read(Transaction, Transaction.GetObject(frame, OpenMode.ForRead)) is null;

        internal MText GetMText(ObjectId id) => Transaction.GetObject(id, OpenMode.ForRead) as MText;
    }

    /// <summary>
    /// One old (unrecorded) table that matches a known document title, with its parts, frames and
    /// notes; ApplyNotes replaces it by the document generated now.
    /// </summary>
    private sealed class TableUpdate
    {
        public SheetLookup SheetLookup;
        public Table Table;
        public string title;
        public double Rotation;
        public Point2d Origin2d;
        public string head;
        public double Tolerance;
        /// <summary>X (in the table's rotated frame) of the next titled table on the same row.</summary>
        public double nextTitled;
        public List<ObjectId> frames;
        public Point3d under;
        public List<ObjectId> notes;
        public string key;
        public List<ObjectId> partIds;
        public string mode;

        internal bool MatchesTitle((string, string, bool) entry) =>
            entry.Item3 ? title.StartsWith(entry.Item2, StringComparison.Ordinal) : title == entry.Item2;

        /// <summary>Another table whose first cell is a known document title.</summary>
        internal bool MatchesTable(Table other)
        {
            if (other.ObjectId == Table.ObjectId)
                return false;
            string t = EntityTextHashing.StripFormatCodes(other.Cells[0, 0].TextString).Trim();
            return SheetLookup.titles.Any(e => e.Item3 ? t.StartsWith(e.Item2, StringComparison.Ordinal) : t == e.Item2);
        }

        /// <summary>The table's insertion point in this table's rotated frame.</summary>
        internal Point2d TableOrigin(Table other) => DrawingMath.RelativeRotatedPoint(other.Position, Point3d.Origin, Rotation);

        /// <summary>A point on this table's top line (within the tolerance), to its right.</summary>
        internal bool IsOnTitleRow(Point2d p) => Math.Abs(p.Y - Origin2d.Y) <= Tolerance && p.X > Origin2d.X + Tolerance;

        /// <summary>An untaken, untitled table with the same column header: a continuation part of this table.</summary>
        internal bool IsSiblingTable(Table other) =>
            other.ObjectId != Table.ObjectId && !SheetLookup.used.Contains(other.ObjectId) && !MatchesTable(other)
            && (RowText(other, 0) == head || other.Rows.Count > 1 && RowText(other, 1) == head);

        /// <summary>A part standing on this table's row, right of it and left of the next titled table.</summary>
        internal bool IsInTitleRange(Table other)
        {
            Point2d p = TableOrigin(other);
            return IsOnTitleRow(p) && p.X < nextTitled;
        }

        internal double TableX(Table other) => TableOrigin(other).X;

        /// <summary>An unrecorded text standing within ten paper millimetres of the point below the table.</summary>
        internal bool IsUnnotedNear(MText text) =>
            text != null && NzStore.Read(SheetLookup.Transaction, text) is null
            && text.Location.DistanceTo(under) <= 5 * Tolerance;

        /// <summary>
        /// Replaces the old table (its parts and notes) by the document generated now, inserted at
        /// the first part's place under the table's key, in the frames if it stood in frames; the
        /// report shows the rows before and after.
        /// </summary>
        internal void ApplyNotes(Database db, ProjectSettings s, List<Ui.UpdateReport> reports, List<string> warnings)
        {
            using Transaction tr = db.TransactionManager.StartTransaction();
            List<Table> old = partIds.Where(id => !id.IsErased).Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().ToList();
            // The parts may have been deleted since the scan; then there is nothing to replace.
            if (old.Count == 0)
            {
                tr.Commit();
                return;
            }
            var pick = SheetLookup.titles.First(MatchesTitle);
            var args = new Dictionary<string, string>(StringComparer.Ordinal) { [StringTable.GetString10644()] = StringTable.GetString5200() };
            DocTable doc = ResolveDoc(db, tr, s, pick.Item1, args);
            if (doc == null)
            {
                tr.Commit();
                return;
            }
            List<string[]> before = TableDiffReporter.BuildTableRows(old);
            Point3d at = old[0].Position;
            foreach (ObjectId id in partIds.Concat(notes).Where(id => !id.IsErased))
                tr.GetObject(id, OpenMode.ForWrite).Erase();
            List<ObjectId> added = InsertDocument(db, tr, s, doc, key, at, null, mode);
            List<Table> now = added.Where(id => !id.IsErased).Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().ToList();
            reports.Add(TableDiffReporter.BuildUpdateReport(doc.FrameTitle ?? doc.Title, StringTable.GetString30(), before,
                TableDiffReporter.BuildTableRows(now), 40));
            tr.Commit();
        }
    }

    /// <summary>State of CollectSectionUpdates: the placed section an update item redraws.</summary>
    private sealed class SectionRebuilder
    {
        public KlSection.PlacedSection PlacedSection;
        public ObjectId SectionId;
        public string PreviousName;

        /// <summary>Redraws the section from the current plan; a changed title is named in the report.</summary>
        internal void RebuildSection(Database db, ProjectSettings s, List<Ui.UpdateReport> reports, List<string> warnings)
        {
            using Transaction tr = db.TransactionManager.StartTransaction();
            // A section deleted since the scan is skipped without a report.
            if (SectionId.IsErased)
            {
                tr.Commit();
                return;
            }
            KlPlan plan = CableLayout.Plan(db, tr, s);
            KlSection.RebuildIds(db, tr, s, plan, new[] { SectionId });
            var report = new Ui.UpdateReport { Title = PlacedSection.Now };
            if (PreviousName != PlacedSection.Now)
                report.Lines.Add(new Ui.UpdateLine { Text = StringTable.GetString10726() + PreviousName + StringTable.GetString644() });
            reports.Add(report);
            tr.Commit();
        }
    }

    /// <summary>State of PlaceSectionOnLine: the diagnostic's log and drawing.</summary>
    private struct DiagLogContext
    {
        public StringBuilder log;
        public Database db;
    }

    /// <summary>
    /// State of PlaceSectionOnLine: the plan and transaction, the settings with metres per unit,
    /// the section scale k and text height h, and the point (x, y) the next section goes to.
    /// </summary>
    private struct PlanDiagState
    {
        public KlPlan plan;
        public Transaction tr;
        public ProjectSettings s;
        public double mpu;
        public double k;
        public double h;
        public double x;
        public double y;
    }

    /// <summary>State of BuildPlanReport: one plan section and the line stretches lying in it.</summary>
    private sealed class SectionOverlapFilter
    {
        public TkSection Section;

        /// <summary>A line with a cable in one of the section's segments.</summary>
        internal bool IsLineInSection(KlLineRecord line)
        {
            string id = CableLayout.HandleOf(line.Id);
            return Section.Segments.Any(seg => seg.Cables.Any(c => c.LineId == id));
        }

        /// <summary>A piece of the line that overlaps the section's stretch.</summary>
        internal bool OverlapsSection(LinePiece piece) => piece.FromM < Section.ToM && piece.ToM > Section.FromM;
    }
}
