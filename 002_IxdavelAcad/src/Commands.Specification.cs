/*
 * Registers the drawing commands that build project documents (the BOM specification, the pole
 * lists, the wire list and the works tables) and place them as tables. Each command passes a
 * caption and its builder to ErrorLog.Run. Most builders load ProjectSettings, stop if the
 * settings check fails, read the drawing in a transaction they commit, show a preview unless
 * running in console, and then call PlaceDocTable. The specification flows from BuildSpecification
 * through CollectBomRows and BuildBomRowsWithNotes to GroupPolesByRoute. AppendSection then
 * numbers each feeder group as a section, and the cable and pole extras follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;
using Ixdavel.Acad.Ui;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Makes sure the label block exists before the transaction opens, then restyles poles and
        /// counts the ones touched. It regenerates the view and reports that count with the text
        /// height and pole diameter from the settings.
        /// </summary>
        void RestyleAndReport()
        {
            var doc = Doc;
            var db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            EnsureLabelBlock(db);
            int touched;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                touched = Drawing.RestylePoles(db, tr, s);
                tr.Commit();
            }
            doc.Editor.Regen();
            App.Message(StringTable.Zi() + touched + StringTable.ZJ() + App.Num(s.TextHeightM, StringTable.eY()) + StringTable.Zj() + App.Num(s.PoleDiameterM, StringTable.eY()) + StringTable.qg());
        }

        [CommandMethod("NZ_SPEC", CommandFlags.UsePickSet)]
        /// <summary>Builds the BOM spec table from the current drawing.</summary>
        public void Specification()
        {
            // The first argument is a caption and the second is the builder that ErrorLog.Run
            // executes.
            ErrorLog.Run(StringTable.ZK(), BuildSpecification);
        }

        void BuildSpecification()
        {
            var doc = Doc;
            Database db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            if (!EnsureSettingsReady(db, s)) return;
            // Without drawing data an empty pole list is used, so the spec can still hold the
            // cable and pole extras; a null list from SelectPoles ends the command silently.
            List<PoleRecord> poles = HasDrawingData(db)
                ? SelectPoles(doc, StringTable.Zk())
                : new List<PoleRecord>();
            if (poles == null) return;
            List<BomRow> rows;
            List<string> notes;
            string poleNote;
            bool allPoles;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                rows = CollectBomRows(db, tr, poles, s, out notes, out poleNote);
                // When the selection holds as many poles as ReadPoles returns with a null filter,
                // DescribeIdList is later given null instead of the list.
                allPoles = poles.Count == Drawing.ReadPoles(db, tr, null).Count;
                tr.Commit();
            }
            // Null rows come back only when there are no rows, no poles and no extra entries.
            if (rows == null) { Report(StringTable.ZL()); return; }

            // The preview flags each row whose Number is among the notes (the authored positions);
            // closing it without confirming ends the command before anything is placed.
            if (!App.IsConsole && !ShowPreview(poleNote, SpecPreviewHead,
                MergeConnectedLines(rows), rows.Select(r => notes.Contains(r.Number)).ToList(), notes)) return;

            PlaceDocTable(doc, s, Tables.SpecDoc(rows, poleNote), StringTable.kv(),
                DescribeIdList(allPoles ? null : poles));
        }

        /// <summary>
        /// Turns each row into eight columns. The quantity text wins over the formatted Qty when it
        /// is not empty. Unit and total mass stay empty when MassKg is null; for MassKg 2.5 and Qty
        /// 4 the values formatted are 2.5 and 10.
        /// </summary>
        static List<string[]> MergeConnectedLines(IEnumerable<BomRow> rows) =>
            rows.Select(r => new[] { r.Number, r.Designation, r.Name, r.QtyText.Length > 0 ? r.QtyText : App.Num(r.Qty), r.Unit, r.MassKg is double m ? App.Num(m) : "", r.MassKg is double t ? App.Num(t * r.Qty) : "", r.Note }).ToList();

        /// <summary>
        /// The pole note takes one text for an empty selection and a count text otherwise. Notes
        /// start as the authored positions, receive the entry notes not already present, and then
        /// gain fixed notes for the selected poles, for spec-by-purpose mode and for rows named
        /// with the extra-row name.
        /// </summary>
        static List<BomRow> CollectBomRows(Database db, Transaction tr, List<PoleRecord> poles, ProjectSettings s,
            out List<string> notes, out string poleNote)
        {
            var entryNotes = new List<string>();
            poleNote = poles.Count <= 0
                ? StringTable.Zl()
                : StringTable.ZM() + poles.Count + StringTable.dd();
            List<BomRow> rows = BuildBomRowsWithNotes(db, tr, poles, s, s.SpecByPurpose, out notes, entryNotes);
            if (rows == null) return null;
            List<string> have = notes;
            notes.AddRange(entryNotes.Where(n => !have.Contains(n)));
            if (poles.Count > 0) notes.Add(StringTable.Zm());
            if (s.SpecByPurpose) notes.Add(StringTable.ZN());
            if (rows.Any(r => r.Name == StringTable.ZO())) notes.Add(StringTable.Zn());
            return rows;
        }

        /// <summary>
        /// Poles grouped by the feeder their route belongs to, with the cables of that feeder.
        /// </summary>
        internal static List<(string Name, List<PoleRecord> Poles, HashSet<ObjectId> Cables)> GroupPolesByRoute(
            Database db, Transaction tr, List<PoleRecord> poles, ProjectSettings s)
        {
            // Maps a route id to its order of discovery and its section title. A second map keeps
            // the cable ids seen on each route.
            var feeders = new Dictionary<ObjectId, (int Seq, string Title)>();
            var feederCables = new Dictionary<ObjectId, HashSet<ObjectId>>();
            int seq = 0;
            // Feeder lines of every TP are grouped by route and ordered by handle text with the
            // natural comparer, so sequence numbers follow a repeatable order.
            foreach (TpRecord tp in FeedChecks.All(db, tr))
                foreach (var g in FeedChecks.FeederLines(db, tr, tp.Id, s).GroupBy(l => l.RouteId).OrderBy(g => g.Key.Handle.ToString(), Core.Spec.NaturalComparer.Instance))
                {
                    if (!feederCables.TryGetValue(g.Key, out var cables))
                        feederCables[g.Key] = cables = new HashSet<ObjectId>();
                    foreach (var l in g) if (l.Cable != null) cables.Add(l.Cable.Id);
                    // Cables pile up on every visit to a route, but the title and sequence come
                    // only from the first TP that reaches it.
                    if (feeders.ContainsKey(g.Key)) continue;
                    var cIds = g.Select(l => l.Name).Where(c => !string.IsNullOrEmpty(c))
                        .Distinct().OrderBy(c => c, Core.Spec.NaturalComparer.Instance).ToList();
                    // a feeder's title counts its route's circuits even when no line names a circuit
                    int n = Math.Max(cIds.Count, Drawing.ReadRoute(tr, g.Key, s)?.Circuits.Count ?? 1);
                    string title = n <= 1
                        ? StringTable.Rr() + (cIds.Count > 0 ? cIds[0] : StringTable.Zo()) + StringTable.Qv() + tp.Name
                        : StringTable.ZP() + string.Join(StringTable.GetString223(), cIds) + StringTable.Qv() + tp.Name + StringTable.Text710() + CircuitRules.CircuitsWord(n) + StringTable.dd();
                    feeders[g.Key] = (seq++, title);
                }

            // every pole belongs to exactly one group: its feeder, its own route, or "not linked"
            var rootOf = new RootCache { tr = tr, s = s, rootOf = new Dictionary<ObjectId, ObjectId>() };

            var groups = new Dictionary<string, (int Seq, List<PoleRecord> Poles, HashSet<ObjectId> Cables)>();
            foreach (PoleRecord p in poles)
            {
                string key; int groupSeq;
                // Poles without a live route share the unlinked group, which sorts last through
                // int.MaxValue.
                if (p.RouteId.IsNull || p.RouteId.IsErased)
                { key = StringTable.Zp(); groupSeq = int.MaxValue; }
                else if (feeders.TryGetValue(FindRootRoute(p.RouteId, ref rootOf), out var fd))
                { key = fd.Title; groupSeq = fd.Seq; }
                else
                {
                    // a route outside every feeder — own group
                    ObjectId lead = FindRootRoute(p.RouteId, ref rootOf);
                    key = StringTable.ZQ() + DescribeRouteSource(db, tr, lead, s);
                    // Routes outside every feeder sort after the feeders by 100000 plus the handle
                    // modulo 100000. For example, handle 0x1A2B3 (107187) gives 107187.
                    groupSeq = 100000 + (int)(lead.Handle.Value % 100000);
                }
                // Groups are keyed by title text, so feeders with equal titles merge. The group's
                // sequence is the one met with its first pole.
                if (!groups.TryGetValue(key, out var g)) groups[key] = g = (groupSeq, new List<PoleRecord>(), new HashSet<ObjectId>());
                g.Poles.Add(p);
                // Only routes found under a feeder have cables; the other groups keep an empty
                // set.
                if (!p.RouteId.IsNull && !p.RouteId.IsErased && feederCables.TryGetValue(FindRootRoute(p.RouteId, ref rootOf), out var cs))
                    g.Cables.UnionWith(cs);
            }
            // Orders by sequence, and breaks ties by title with the natural comparer.
            return groups.OrderBy(g => g.Value.Seq).ThenBy(g => g.Key, Core.Spec.NaturalComparer.Instance)
                .Select(g => (g.Key, g.Value.Poles, g.Value.Cables)).ToList();
        }

        /// <summary>
        /// Each non-empty group becomes a numbered section headed by its name. A group with cables
        /// also gets an exit-cable entry limited to those cables, which are recorded in exitAll.
        /// Annotations from all sections are merged into authoredPositions without repeats.
        /// </summary>
        internal static List<BomRow> BuildBomRowsWithNotes(Database db, Transaction tr, List<PoleRecord> poles, ProjectSettings s,
            bool byPurpose, out List<string> authoredPositions, List<string> entryNotes = null)
        {
            authoredPositions = new List<string>();
            var rows = new List<BomRow>();
            int top = 0;
            var exitAll = new HashSet<ObjectId>();
            foreach (var (name, feederPoles, cables) in GroupPolesByRoute(db, tr, poles, s))
            {
                var chunk = Documents.Entries(db, tr, feederPoles, s, entryNotes);
                if (chunk.Count == 0) continue;
                if (cables.Count > 0)
                { var exit = CableLayout.SpecEntry(db, tr, s, entryNotes, l => cables.Contains(l.Id), false);
                  if (exit != null) { chunk.Add(exit); exitAll.UnionWith(cables); } }
                AppendSection(rows, ref top, SpecBuilder.Bom(chunk, App.Reference, out var anno, byPurpose), name);
                foreach (string a in anno)
                    if (!authoredPositions.Contains(a)) authoredPositions.Add(a);
            }
            var extra = new List<PoleEntry>();
            // Cables used by no group's exit entry are gathered into one more entry, called with
            // true; the pole power spec is added to it when there is one.
            var extraRow = CableLayout.SpecEntry(db, tr, s, entryNotes, l => !exitAll.Contains(l.Id), true);
            if (extraRow != null) extra.Add(extraRow);
            var pwr = GetPoleSpec(db, tr, s);
            if (pwr != null) extra.Add(pwr);
            if (extra.Count > 0)
            {
                var extraRows = SpecBuilder.Bom(extra, App.Reference, out var extraAnno, byPurpose);
                if (!extraRows.Any(r => CircuitId(r.Designation) == null))
                    foreach (var r in extraRows.Where(r => CircuitId(r.Designation) == null)) r.Name = StringTable.ZO();
                // The extra rows form a last section with no heading row, numbered on from the
                // feeder sections.
                AppendSection(rows, ref top, extraRows, null);
                foreach (string a in extraAnno)
                    if (!authoredPositions.Contains(a)) authoredPositions.Add(a);
            }

            // A selection with poles but no rows still returns an empty list rather than null.
            if (rows.Count == 0 && poles.Count == 0 && extra.Count == 0) return null;
            // AppendBomRows receives the list only after every section has been numbered.
            AppendBomRows(db, tr, rows);
            return rows;
        }

        [CommandMethod("NZ_VEDOMOST", CommandFlags.UsePickSet)]
        /// <summary>Builds the per-pole list from the current drawing.</summary>
        public void PoleList()
        {
            ErrorLog.Run(StringTable.Zq(), BuildPoleList);
        }

        void BuildPoleList()
        {
            var doc = Doc;
            var db = doc.Database;
            var s = ProjectSettings.Load(db);
            if (!CheckSettingsComplete(s)) return;
            List<PoleRecord> poles = SelectPoles(doc, StringTable.ZR());
            if (poles == null) return;
            if (poles.Count == 0) { Report(StringTable.Zr()); return; }
            // Keeps the whole selection for DescribeIdList before the list is narrowed by status.
            List<PoleRecord> all = poles;
            bool allPoles;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                allPoles = poles.Count == Drawing.ReadPoles(db, tr, null).Count;
                var st = States.PoleStatuses(db, tr, s);
                // Keeps only the poles whose status equals one specific status text.
                poles = poles.Where(p => st[p.Id] == StringTable.ajD()).ToList();
                tr.Commit();
            }
            if (poles.Count == 0) { Report(StringTable.ZS()); return; }
            // PoleEntriesOf opens its own transaction, because the one above has already been
            // committed.
            var rows = SpecBuilder.PoleList(PoleEntriesOf(db, poles, s), App.Reference);
            string note = StringTable.Zs();
            // Every row is flagged and no notes are passed to the preview.
            if (!App.IsConsole && !ShowPreview(note, new[] { StringTable.ZT(), StringTable.Text735(), StringTable.Text926(), StringTable.Zt(), StringTable.ZU() },
                rows.Select(r => new[] { r.Mark, r.Title, r.Drawing, r.Count.ToString(), r.Numbers }).ToList(), rows.Select(_ => true).ToList(), new List<string>()))
                return;
            PlaceDocTable(doc, s, Tables.PoleListDoc(rows, note), StringTable.Zu(),
                DescribeIdList(allPoles ? null : all));
        }

        // shared by every document command: offer the full preview before placing
        static bool ShowPreview(DocTable d)
        {
            if (App.IsConsole) return true;
            return Dialogs.Preview(d.Title, d.Head, d.Rows,
                Enumerable.Range(0, d.Rows.Count).Select(_ => true).ToList(),
                d.Notes.Concat(d.Warnings).ToList(),
                d.Warnings.Count > 0 ? (d.Notes.Count > 0 ? StringTable.Zw() : StringTable.ZW())
                                     : d.Notes.Count > 1 ? StringTable.Zv() : StringTable.ZV());
        }

        [CommandMethod("NZ_VEDOMOST_PROVODOV")]
        /// <summary>Builds the cable route list from feeders beyond the TP.</summary>
        public void WireList()
        {
            ErrorLog.Run(StringTable.ZX(), BuildWireList);
        }

        void BuildWireList()
        {
            var doc = Doc; var db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            if (!CheckSettingsComplete(s)) return;
            DocTable d;
            using (var tr = db.TransactionManager.StartTransaction()) { d = Documents.Wires(db, tr, s); tr.Commit(); }
            // A table of one row or fewer is reported as having nothing to list.
            if (d.Rows.Count <= 1) { Report(StringTable.uV()); return; }
            if (!ShowPreview(d)) return;
            PlaceDocTable(doc, s, d, StringTable.Zx(), null);
        }

        [CommandMethod("NZ_VLI_RABOTY")]
        public void VliWorksTable()
        {
            ErrorLog.Run(StringTable.ZY(), BuildVliWorksTable);
        }

        void BuildVliWorksTable()
        {
            var doc = Doc; var db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            if (!CheckSettingsComplete(s)) return;
            DocTable d;
            using (var tr = db.TransactionManager.StartTransaction()) { d = CrossingMarks.WorksAll(db, tr, s); tr.Commit(); }
            if (d.Rows.Count == 0) { Report(StringTable.Zy()); return; }
            if (!ShowPreview(d)) return;
            PlaceDocTable(doc, s, d, StringTable.ZZ(), null);
        }

        [CommandMethod("NZ_VLI_SVOI_RABOTY")]
        public void VliExtraWorks()
        {
            ErrorLog.Run(StringTable.Zz(), BuildExtraWorks);
        }

        void BuildExtraWorks()
        {
            Database db = Doc.Database;
            List<string[]> rows;
            // The same key and count are given to SaveExtraWorks, so edited rows are written back
            // where they were read; console mode only reports the count.
            using (var tr = db.TransactionManager.StartTransaction()) { rows = KlClosed.ExtraWorks(db, tr, StringTable.zA(), 5); tr.Commit(); }
            if (App.IsConsole) { App.Message(StringTable.za() + rows.Count + StringTable.GetString203()); return; }
            var w = new ExtraWorksWindow(rows, StringTable.zB());
            // Any result other than true, null included, ends without saving.
            if (Modal.Show(w) != true) return;
            using (var tr = db.TransactionManager.StartTransaction()) { KlClosed.SaveExtraWorks(db, tr, w.Rows, StringTable.zA(), 5); tr.Commit(); }
            Report(StringTable.za() + w.Rows.Count + StringTable.zb());
        }

        [CommandMethod("NZ_VEDOMOST_POOPORNAYA")]
        /// <summary>Builds the single-pole list table.</summary>
        public void PoleByPoleList()
        {
            ErrorLog.Run(StringTable.zC(), BuildPoleByPoleList);
        }

        void BuildPoleByPoleList()
        {
            var doc = Doc; var db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            if (!CheckSettingsComplete(s)) return;
            DocTable d;
            using (var tr = db.TransactionManager.StartTransaction())
            { d = Documents.PolesByLine(db, tr, s); tr.Commit(); }
            if (d.Rows.Count == 0) { Report(StringTable.zc()); return; }
            if (!ShowPreview(d)) return;
            PlaceDocTable(doc, s, d, StringTable.zD(), null);
        }

        [CommandMethod("NZ_VEDOMOST_STREL")]
        /// <summary>Builds the sag-arrow route list.</summary>
        public void SagList()
        {
            // This command runs UpdateDocumentTables as its builder.
            ErrorLog.Run(StringTable.zd(), UpdateDocumentTables);
        }

        /// <summary>
        /// Appends one section of specification rows: a heading row with the section's name when it
        /// has one, then its rows with their positions moved on by <paramref name="top"/>, so that
        /// numbering runs on from the sections before (1, 1.1 … of the section become top+1, top+1.1 …).
        /// </summary>
        static void AppendSection(List<BomRow> rows, ref int top, List<BomRow> section, string name)
        {
            if (name != null) rows.Add(new BomRow { Level = 1, Name = name });
            // Starting from top means an empty section, or one with no numeric first parts, leaves
            // top unchanged.
            int last = top;
            foreach (var r in section)
            {
                var parts = r.Number.Split('.');
                // Rows whose number is empty or whose first part is not an integer keep their
                // number. For example, with top 3, the numbers "1", "1.1" and "2" become "4",
                // "4.1" and "5", and top ends at 5.
                if (r.Number.Length > 0 && int.TryParse(parts[0], out int n))
                {
                    parts[0] = (top + n).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    r.Number = string.Join(".", parts);
                    last = Math.Max(last, top + n);
                }
                rows.Add(r);
            }
            // Top becomes the highest shifted first part and not the row count, so subitems do not
            // move the next section.
            top = last;
        }

        /// <summary>The document a row is taken from (its designation); null for a row without one.</summary>
        static string CircuitId(string designation) => string.IsNullOrWhiteSpace(designation) ? null : designation.Trim();

        /// <summary>The specification entries of the poles, read in a transaction of their own.</summary>
        static List<PoleEntry> PoleEntriesOf(Database db, List<PoleRecord> poles, ProjectSettings s)
        {
            using var tr = db.TransactionManager.StartTransaction();
            var entries = Documents.Entries(db, tr, poles, s);
            tr.Commit();
            return entries;
        }
    }
}
