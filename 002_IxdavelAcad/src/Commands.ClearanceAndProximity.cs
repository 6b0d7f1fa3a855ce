/*
 * Provides AutoCAD commands for sheet-frame diagnostics, pole mark switching, survey layer
 * assignment and a proximity check. The diagnostic command walks block definitions and the frames
 * found by SheetDrawing.Scan, then appends a text report to a file. The pole command gathers poles
 * and passes their ids to SyncPoleMarks, which swaps marks for alternate supports in one
 * transaction and then resyncs labels and lock marks. The proximity command builds remarks and
 * merges stored acceptances. It then shows a modal window and, depending on the choice made there,
 * saves marks, inserts a table, zooms to objects or opens the layer window. Layer visibility goes
 * through SetLayerState, which will not turn off the current layer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Ixdavel.Core.Reference;
using Obvovio.Acad;
using Obvovio.Acad.Sheets;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>Диагностика рамок листов: определения блоков и найденные рамки пишутся в текстовый файл.</summary>
        [CommandMethod("NZ_DIAG_FRDUMP")]
        public void DiagFrDump()
        {
            Autodesk.AutoCAD.DatabaseServices.Database db = Doc.Database;
            StringBuilder log = new StringBuilder();
            // The header line joins an environment variable's value, with a fallback when it is
            // unset, and the count that SheetFrameBlock.CountOld returns for this drawing.
            log.AppendLine(Q("") + (Environment.GetEnvironmentVariable(Q("{")) ?? Q("")) + Q("") + SheetFrameBlock.CountOld(db) + ")");
            // The whole scan sits inside try, so an exception becomes one log line and the file is
            // still written below.
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    foreach (ObjectId id in bt)
                    {
                        var def = (BlockTableRecord)tr.GetObject(id, OpenMode.ForRead);
                        // Anonymous and layout records are skipped, as is any definition whose
                        // name lacks the given substring (case-insensitive), so only matching
                        // named definitions are dumped.
                        if (def.IsAnonymous || def.IsLayout || def.Name.IndexOf(Q("̅"), StringComparison.OrdinalIgnoreCase) < 0) { continue; }
                        // GetBlockReferenceIds(true, false) returns direct references only; nested
                        // inserts are not counted.
                        ObjectIdCollection refs = def.GetBlockReferenceIds(true, false);
                        int anon = 0;
                        // Dynamic blocks whose inserts were changed get anonymous definitions, so
                        // their references are added: 2 direct plus 3 through anonymous copies
                        // logs refs=5.
                        if (def.IsDynamicBlock)
                        {
                            foreach (ObjectId aid in def.GetAnonymousBlockIds()) { anon += ((BlockTableRecord)tr.GetObject(aid, OpenMode.ForRead)).GetBlockReferenceIds(true, false).Count; }
                        }
                        log.AppendLine(Q("͢Block:") + def.Name + Q("͠ refs=") + (refs.Count + anon));
                        foreach (ObjectId rid in def)
                        {
                            var defAtt = tr.GetObject(rid, OpenMode.ForRead) as AttributeDefinition;
                            if (defAtt == null || !string.Equals(defAtt.Tag, Q("͢"), StringComparison.OrdinalIgnoreCase)) { continue; }
                            // MText attributes anchor at their MText location; single-line ones
                            // use Position only for BaseLeft, and otherwise use AlignmentPoint,
                            // which is where justified text is anchored.
                            Point3d ap = defAtt.IsMTextAttributeDefinition ? defAtt.MTextAttributeDefinition.Location
                                : (defAtt.Justify == AttachmentPoint.BaseLeft ? defAtt.Position : defAtt.AlignmentPoint);
                            log.AppendLine(Q("ͤ   att '޾'@(") + FormatNumber(ap.X) + Q("͢/͠͡") + FormatNumber(ap.Y));
                        }
                    }
                    // Sorting by handle value keeps the report order the same from run to run.
                    foreach (FoundFrame found in SheetDrawing.Scan(db).OrderBy(zz => zz.Id.Handle.Value))
                    {
                        var refe = tr.GetObject(found.Id, OpenMode.ForRead) as BlockReference;
                        if (refe == null) { continue; }
                        // Tags are matched case-insensitively; if a tag repeats, the last
                        // attribute read wins.
                        Dictionary<string, AttributeReference> ar = new Dictionary<string, AttributeReference>(StringComparer.OrdinalIgnoreCase);
                        foreach (ObjectId aid in refe.AttributeCollection)
                        {
                            if (aid.IsErased) { continue; }
                            var a = tr.GetObject(aid, OpenMode.ForRead) as AttributeReference;
                            if (a != null) { ar[a.Tag] = a; }
                        }
                        // A missing tag yields an empty string instead of throwing.
                        string GetAttributeText(string tag) => ar.TryGetValue(tag, out AttributeReference r) ? r.TextString : string.Empty;
                        // Uses the absolute X scale, or 1.0 when it is practically zero: X scale
                        // -2 gives 2, and 0 gives 1.
                        double scale = Math.Abs(refe.ScaleFactors.X) > 1e-12 ? Math.Abs(refe.ScaleFactors.X) : 1.0;
                        // The attribute point is mapped back through the inverse block transform,
                        // so Y is in definition coordinates regardless of insertion, rotation and
                        // scale, then divided by 100: a local Y of 350 logs 3.5. If the tag is
                        // absent, a fixed text is logged.
                        string h2 = ar.TryGetValue(Q("͢"), out AttributeReference h2ref)
                            ? FormatNumber(((h2ref.IsMTextAttribute ? h2ref.MTextAttribute.Location : h2ref.Position).TransformBy(refe.BlockTransform.Inverse())).Y / 100.0) : Q("̆b̃̊̂̄i˸̀̂");
                        Dictionary<string, string> block = NzStore.Read(tr, refe);
                        // homeNote is false when NzStore.Read returns null, and is true only when
                        // the stored value for the key equals the given string.
                        bool homeNote = block != null && block.GetValueOrDefault(Q("ΞQ")) == Q("ɉᴳ");
                        log.AppendLine(Q("̲B@   «") + found.Block + Q("»@   «̜") + refe.Handle + Q("̞@") + GetAttributeText(Q("ͣ")) + Q("ͭ   ͯ") + GetAttributeText(Q("ͪ")) + Q("F   ͢") + GetAttributeText(Q("͢")) + Q("m   h2=") + h2 + Q("̳   usl=") + (homeNote ? Q("MS") : Q("͉")));
                        double a2 = refe.Rotation;
                        // bs is scale times 100; an X scale of 0.5 gives 50, and both the Box call
                        // and the corner coordinates below are multiplied by it.
                        double bs = scale * 100.0;
                        var fb = SheetDrawing.Box(db, found.Id, bs);
                        if (fb != null)
                        {
                            double fw = fb.WidthMm;
                            // The corners are (fw-205, -2) and (fw+2, 72) scaled by bs and are not
                            // shifted by the insertion point: with fw=420 and bs=100 they are
                            // (21500,-200) and (42200,7200).
                            Point3d ll = new Point3d((fw - 205) * bs, -2 * bs, 0);
                            Point3d ur = new Point3d((fw + 2) * bs, 72 * bs, 0);
                            var a = (X: ll.X, Y: ll.Y);
                            var b = (X: ur.X, Y: ur.Y);
                            // Rotation is logged in degrees: Rotation π/2 becomes 90. Min/max
                            // order the corners before they are written.
                            log.AppendLine(string.Format(CultureInfo.InvariantCulture,
                                string.Concat(CH(3019), CH(2756), CH(3272), CH(2756), CH(2555), CH(3285), CH(3272), CH(3272)),
                                a2 * 180.0 / Math.PI, Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y)));
                        }
                    }
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                log.AppendLine(Q("") + ex.Message);
            }
            // The report is appended, not overwritten, with a UTF-8 BOM, in a folder taken from an
            // environment variable or the temp path; this runs even after a caught exception.
            File.AppendAllText(Path.Combine(Environment.GetEnvironmentVariable(Q("@")) ?? Path.GetTempPath(), Q("ɛ.txt")), log.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage(Q("Ͷ"));
        }

        [CommandMethod("NZ_GABARIT", CommandFlags.UsePickSet)]
        public void HighGabarit()
        {
            ErrorLog.Run(Q("ʹ"), ApplyHighGabarit);
        }

        private void ApplyHighGabarit()
        {
            Document doc = Doc;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            ProjectSettings settings = ProjectSettings.Load(db);
            // Stops with no change when CheckSettingsComplete rejects the settings.
            if (!CheckSettingsComplete(settings)) { return; }
            // The label block is ensured before any pole is changed.
            EnsureLabelBlock(db);
            List<PoleRecord> poles = CollectPoles(doc, true);
            // When CollectPoles finds nothing, one pole is picked interactively; cancelling the
            // pick ends the command.
            if (poles.Count == 0)
            {
                PoleRecord one = PickPole(doc, Q("˸"));
                if (one == null) { return; }
                poles = new List<PoleRecord> { one };
            }
            // cohort is null, so the target execution is decided by CheckAllPolesValid inside
            // SyncPoleMarks.
            Report(SyncPoleMarks(db, settings, poles.Select(r => r.Id).ToList(), null));
        }

        /// <summary>null — ни у одной опоры нет справочных данных.</summary>
        internal static bool? CheckAllPolesValid(Transaction tr, IEnumerable<ObjectId> idi)
        {
            // Keeps only poles whose mark is in the support reference and maps each to whether its
            // PostCode equals the given string. The result is true if all match, false if any
            // differs, and null if no pole is known: two known poles with one match give false.
            List<bool> groups = idi.Select(id => Drawing.ReadPole(tr, id))
                .Where(r => r != null && App.Reference.Supports.ContainsKey(r.Mark))
                .Select(r => App.Reference.Supports[r.Mark].PostCode == Q(""))
                .ToList();
            if (groups.Count != 0) { return groups.All(x => x); }
            return null;
        }

        /// <summary>Переводит стойки опор в другое исполнение; cohort — целевое исполнение (null — по текущему набору).
        /// Возвращает отчёт.</summary>
        internal static string SyncPoleMarks(Autodesk.AutoCAD.DatabaseServices.Database db, ProjectSettings settings, List<ObjectId> idi, bool? cohort)
        {
            var fixedMarks = new List<string>();
            var unknown = new List<string>();
            var doubtful = new List<string>();
            bool asHigh;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // An explicit cohort wins; otherwise asHigh is the negation of CheckAllPolesValid
                // with null read as false. All known poles matching gives asHigh false, while
                // mixed or unknown sets give true.
                asHigh = cohort ?? !CheckAllPolesValid(tr, idi).GetValueOrDefault();
                foreach (ObjectId id in idi)
                {
                    PoleRecord row = Drawing.ReadPole(tr, id);
                    // Ids that do not read as poles are skipped without being reported.
                    if (row == null) { continue; }
                    Ixdavel.Core.Reference.SupportInfo info;
                    Ixdavel.Core.Reference.SupportInfo alt = null;
                    // alt is assigned only when the mark is found; a missing mark or a missing
                    // alternate both land in the unknown list.
                    if (!App.Reference.Supports.TryGetValue(row.Mark, out info) || (alt = PaletteView.FindAlternateSupport(info)) == null)
                    {
                        unknown.Add("№" + row.Number + " (" + row.Mark + ")");
                        continue;
                    }
                    // A pole whose PostCode match already equals asHigh is left unchanged and
                    // listed as doubtful.
                    if ((info.PostCode == Q("")) == asHigh)
                    {
                        doubtful.Add("№" + row.Number);
                        continue;
                    }
                    string hm = row.Mark;
                    row.Mark = alt.Mark;
                    // UpdatePole can return a different id; PropertyHost.Replaced is told so that
                    // anything holding the old id can follow.
                    ObjectId newId = Drawing.UpdatePole(db, tr, row, settings);
                    if (newId != id) { PropertyHost.Replaced(id, newId); }
                    fixedMarks.Add("№" + row.Number + ": " + hm + Bqv.C5(29341) + alt.Mark);
                }
                // Labels and lock marks are resynced after all updates in the same transaction,
                // even when no pole changed.
                Labels.Sync(db, tr, settings);
                LockMarks.Sync(db, tr, settings);
                tr.Commit();
            }

            var log = new StringBuilder();
            // The report has a heading chosen by asHigh, the changed marks or a nothing-changed
            // text, and then the doubtful and unknown lists, each only when non-empty.
            string head = asHigh ? Bqv.C4(31311) : Bqv.C5(29424);
            log.Append(fixedMarks.Count > 0
                ? head + ": " + string.Join(Bqv.C5(30338), fixedMarks) + ")."
                : head + Bqv.C5(29410));
            if (doubtful.Count > 0) { log.Append(Bqv.C5(29445) + string.Join(", ", doubtful) + ")."); }
            if (unknown.Count > 0) { log.Append(Bqv.C5(29436) + string.Join(", ", unknown) + " — типоразмера нет в сортаменте."); }
            return log.ToString();
        }

        [CommandMethod("NZ_SLOI_GEODEZII")]
        public void GeoLayers()
        {
            ErrorLog.Run(Q("Ͳ"), ShowGeoLayers);
        }

        private void ShowGeoLayers()
        {
            Autodesk.AutoCAD.DatabaseServices.Database db = Doc.Database;
            List<(string Name, int Count, string Assigned)> scan;
            Dictionary<string, string> stored;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                scan = GeoScan.Layers(db, tr);
                // Layers and stored assignments are read in one transaction that is committed
                // before any UI opens, so no transaction stays open during the modal window.
                stored = GeoScan.ReadAssigned(tr, db);
                tr.Commit();
            }
            // In console mode the scan is done but nothing is shown or written.
            if (App.IsConsole) { return; }
            var win = new GeoLayersWindow(scan, GeoScan.Kinds, stored);
            // Only an explicit true result writes; a cancelled or closed window leaves the stored
            // assignments as they were.
            if (Modal.Show(win) != true) { return; }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                GeoScan.WriteAssigned(tr, db, win.Assigned);
                tr.Commit();
            }
            App.Message("Ͳͯͦͣ Ά͠: " + win.Assigned.Count + Bqv.C4(29465));
        }

        [CommandMethod("NZ_SBLIZHENIYA")]
        public void CheckProximity()
        {
            ErrorLog.Run(Q("͏"), RunProximityCheck);
        }

        private void RunProximityCheck()
        {
            Document doc = Doc;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Editor editor = doc.Editor;
            ProjectSettings settings = ProjectSettings.Load(db);
            // The check does not run unless EnsureMetersPerUnit succeeds.
            if (!EnsureMetersPerUnit(settings)) { return; }
            List<Remark> remarks;
            string log;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                remarks = BuildRemarks(db, tr, settings, true, out log, true, true);
                Dictionary<string, (string Text, string Date)> mark = Protocol.ReadMarks(tr, db);
                // Remarks are matched to stored marks by Key; a match becomes Accepted and takes
                // the stored note and date.
                foreach (Remark x in remarks)
                {
                    (string Text, string Date) v;
                    if (mark.TryGetValue(x.Key, out v))
                    {
                        x.Accepted = true;
                        x.Note = v.Text;
                        x.Date = v.Date;
                    }
                }
                // Place marks of accepted remarks are dropped before the window opens, and again
                // after saving.
                AppendBomRows(db, tr, remarks);
                tr.Commit();
            }
            editor.UpdateScreen();
            // In console mode only a message with the log and the remark texts is produced.
            if (App.IsConsole)
            {
                App.Message(log + Bqv.C5(29475) + string.Join(", ", remarks.Select(x => x.Text)));
                return;
            }
            if (remarks.Count == 0) { Report(log + Bqv.C4(31222)); return; }
            Thickness pad = new Thickness(16, 0, 16, 0);
            Button layers = new Button { Content = Q("ͯi̜"), Height = 28, Padding = pad, Margin = new Thickness(0, 0, 8, 0), ToolTip = Q("̰˸̳") };
            bool hidden = false;
            Button hideButton = new Button { Content = Q("ͭi"), Height = 28, Padding = pad, ToolTip = Q("Ό͢˸̳") };
            // The button flips only a local flag and its caption; the layer itself changes after
            // the window closes.
            hideButton.Click += delegate { hidden = !hidden; hideButton.Content = hidden ? Q("jDii") : Q("ͭi"); };
            var extra = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            extra.Children.Add(layers);
            extra.Children.Add(hideButton);
            var body = new StackPanel();
            body.Children.Add(new TextBlock { Text = Q("δ˸˸Ά˸ͤh˸˸˸Ά˸h˸˸˸"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) });
            body.Children.Add(extra);
            bool openLayers = false;
            ProtocolWindow window = new ProtocolWindow(remarks, log, Q("Ή˸"), body);
            // The layers button records the request and closes the window, so Modal.Show returns
            // without a save result.
            layers.Click += delegate { openLayers = true; window.Close(); };
            bool? saveMarks = Modal.Show(window);
            // If hidden was set, the layer is turned off (false gives off = true) whatever way the
            // window was closed.
            if (hidden) { TrySetLayerState(db, false); editor.Regen(); }
            // Opening the layer window skips saving marks.
            if (openLayers) { ShowGeoLayers(); return; }
            if (saveMarks != true) { return; }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Protocol.WriteMarks(tr, db, remarks);
                AppendBomRows(db, tr, remarks);
                tr.Commit();
            }
            if (window.Action == ProtocolWindow.Act.Insert) { PlaceDocTable(doc, settings, Protocol.Table(remarks, 0, Q("ͭi"), log), null, null); return; }
            if (window.Action == ProtocolWindow.Act.Show && window.ShowRemark != null)
            {
                // Stored handles are turned into ObjectIds; handles that are no longer in the
                // drawing are dropped.
                var found = window.ShowRemark.Places.Select(h => db.TryGetObjectId(new Handle(h), out ObjectId oid) ? oid : ObjectId.Null).Where(zz => zz.IsValid).ToArray();
                if (found.Length == 0) { Report(window.ShowRemark.Where + Bqv.C5(29489)); return; }
                // A hidden layer is turned back on so that the shown objects can be seen.
                if (hidden) { TrySetLayerState(db, true); }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Extents3d ex = ((Entity)tr.GetObject(found[0], OpenMode.ForRead)).GeometricExtents;
                    // The extents of the first object grow by ToUnits(5) on every side:
                    // (0,0)-(10,10) with pad p becomes (-p,-p)-(10+p,10+p).
                    ex.AddPoint(ex.MinPoint - new Vector3d(settings.ToUnits(5), settings.ToUnits(5), 0));
                    ex.AddPoint(ex.MaxPoint + new Vector3d(settings.ToUnits(5), settings.ToUnits(5), 0));
                    tr.Commit();
                    ZoomToExtents(editor, ex);
                }
                // All found objects are selected, not only the one used for the zoom.
                editor.SetImpliedSelection(found);
                App.Message(window.ShowRemark.Where + Bqv.C5(29499));
                return;
            }
            App.Message(Bqv.C5(29516) + remarks.Count(zz => zz.Accepted) + Bqv.C5(29525) + remarks.Count + Bqv.C4(31986));
        }

        private static void AppendBomRows(Autodesk.AutoCAD.DatabaseServices.Database db, Transaction tr, List<Remark> remarks)
        {
            // ToArray takes a snapshot; Places is cleared after dropping, so a second call does
            // not drop the same marks again.
            foreach (Remark rm in remarks.Where(zz => zz.Accepted).ToArray()) { GeoScan.DropMarks(db, tr, rm.Places); rm.Places.Clear(); }
        }

        /// <summary>
        /// Returns true when the layer exists and was not refused; true turns it on, false turns it
        /// off.
        /// </summary>
        internal static bool TrySetLayerState(Autodesk.AutoCAD.DatabaseServices.Database db, bool closedRanges) { return SetLayerState(db, "ObvovioNzCall", closedRanges) != null; }

        /// <summary>true — слой выключен, false — включён, null — слоя нет или он текущий.</summary>
        internal static bool? SetLayerState(Autodesk.AutoCAD.DatabaseServices.Database db, string name, bool? closedRanges)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                // Returning inside using disposes the transaction without a commit, so nothing
                // changes.
                if (!layers.Has(name)) { return null; }
                var layer = (LayerTableRecord)tr.GetObject(layers[name], OpenMode.ForWrite);
                // null toggles the current state; otherwise off is the negation of closedRanges,
                // so true gives on.
                bool off = closedRanges == null ? !layer.IsOff : !closedRanges.Value;
                // Turning off the current layer is refused and returns null without a commit;
                // turning the current layer on is allowed.
                if (off && layer.Id == db.Clayer) { return null; }
                layer.IsOff = off;
                tr.Commit();
                return off;
            }
        }

        [CommandMethod("NZ_SBLIZHENIYA_SKRYT")]
        public void ToggleProximityMarks()
        {
            ErrorLog.Run(Q("Ύ"), AddTrenchSummaryRow);
        }

        [CommandMethod("NZ_KROMKI_SKRYT")]
        public void ToggleKerbs()
        {
            ErrorLog.Run(Q("ά"), AddCableSummaryRow);
        }

        [CommandMethod("NZ_ZAMKI_SKRYT")]
        public void ToggleLockMarks()
        {
            ErrorLog.Run(Q("̠"), AddDuctSummaryRow);
        }
    }
}
