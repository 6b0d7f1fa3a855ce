/*
 * Turns selected drawing curves into kerb polylines, erases kerbs, and edits the parameters stored
 * on them. Each flow first uses the pickfirst (implied) selection, then clears it, and falls back
 * to an interactive prompt when it gave nothing usable. Database work runs in short transactions
 * that are committed before prompts or dialogs. The collecting methods append new kerb ids to the
 * caller's created list and user-facing messages to notes, and return false when the user cancels
 * or nothing is to be done. The case command reads the first selected kerb's values into a window
 * and writes the chosen values back to every selected kerb.
 */
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ixdavel.Acad
{
    /// <summary>AutoCAD-команды по кромочной ленте:
    /// <b>NZ_KROMKA_SNYAT</b> — удалить выбранные кромки, <b>NZ_KROMKA_SLUCHAJ</b> — «уточнить случай».</summary>
    public partial class Commands
    {
        /// <summary>
        /// Builds one kerb per usable selected entity. An entity is skipped and counted if it
        /// already has a stored kind, if Kerbs.PointsOf returns null for it, or if its handle is
        /// already taken. Returns false only when the selection prompt is cancelled, and true even
        /// when nothing was created.
        /// </summary>
        private bool CollectKerbs(Document doc, List<ObjectId> created, List<string> notes)
        {
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ObjectId[] ids;
            PromptSelectionResult implied = ed.SelectImplied();
            if (implied != null && implied.Status == PromptStatus.OK) ids = implied.Value.GetObjectIds();
            else
            {
                PromptSelectionResult picked = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = StringTable.SelectKerbLinesPrompt() }, KerbLineFilter);
                if (picked.Status != PromptStatus.OK) return false;
                ids = picked.Value.GetObjectIds();
            }

            // Clearing the pickfirst set means the next command starts with no implied selection,
            // whether or not it was used here.
            ed.SetImpliedSelection(Array.Empty<ObjectId>());
            int alreadyKerbs = 0, unsupported = 0, taken = 0;
            // Holds only the layers of entities that actually produced a kerb, compared
            // case-insensitively, so skipped entities do not affect the layer offer below.
            HashSet<string> layers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Handles are compared as strings, and each handle is added once it is used, so an
                // id that appears twice in the selection yields a single kerb and counts once as
                // taken.
                HashSet<string> takenHandles = Kerbs.TakenWhole(db, tr);
                foreach (ObjectId id in ids)
                {
                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    if (NzStore.Kind(tr, ent) != null) { alreadyKerbs++; continue; }

                    List<Point2d> points = Kerbs.PointsOf(ent);
                    if (points == null) { unsupported++; continue; }
                    if (takenHandles.Contains(ent.Handle.ToString())) { taken++; continue; }

                    created.Add(Kerbs.Add(db, tr, points, id, StringTable.DefaultPlace(), StringTable.DefaultBuild(), StringTable.DefaultCurb()));
                    takenHandles.Add(ent.Handle.ToString());
                    layers.Add(ent.Layer);
                }

                // The rest of the layer is offered only when every created kerb came from one
                // layer, LayerLines reports no issues and at least one line is found; console mode
                // adds the lines without asking. For example, two picked lines on layer A give one
                // layer and trigger the offer, while lines on layers A and B give two layers and
                // no offer.
                if (layers.Count == 1)
                {
                    string layer = layers.First();
                    var layerLines = Kerbs.LayerLines(db, tr, layer, out string issues);
                    if (issues.Length == 0 && layerLines.Count > 0 && (App.IsConsole || Confirm(StringTable.LayerMessageStart() + layer + StringTable.AddLayerLinesMiddle() + layerLines.Count + StringTable.AddLayerLinesEnd())))
                        foreach ((ObjectId lineId, var linePoints) in layerLines)
                            created.Add(Kerbs.Add(db, tr, linePoints, lineId, StringTable.DefaultPlace(), StringTable.DefaultBuild(), StringTable.DefaultCurb()));
                }
                // One commit saves the kerbs from the selection pass and from the layer pass
                // together.
                tr.Commit();
            }

            // One note per skip reason, added only when its count is nonzero.
            if (alreadyKerbs > 0) notes.Add(StringTable.AlreadyKerbStart() + alreadyKerbs + StringTable.AlreadyKerbEnd());
            if (unsupported > 0) notes.Add(StringTable.UnsupportedStart() + unsupported + StringTable.UnsupportedEnd());
            if (taken > 0) notes.Add(StringTable.TakenStart() + taken + StringTable.TakenEnd());
            return true;
        }
        /// <summary>
        /// Creates kerbs for all lines on the layer of a single picked entity. It refuses the
        /// service layer and layers with the service prefix, reports an empty layer, and asks for
        /// confirmation when LayerLines reports issues. Every refusal, an empty layer and a
        /// declined confirmation return false with nothing created.
        /// </summary>
        private bool CollectSingleKerbLayer(Document doc, List<ObjectId> created, List<string> notes)
        {
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ObjectId pickedId = ObjectId.Null;
            PromptSelectionResult implied = ed.SelectImplied();
            // Only the first implied id is used, and any further ones are dropped when the set is
            // cleared on the next line.
            if (implied != null && implied.Status == PromptStatus.OK) pickedId = implied.Value.GetObjectIds()[0];
            ed.SetImpliedSelection(Array.Empty<ObjectId>());
            if (pickedId.IsNull)
            {
                PromptEntityResult picked = ed.GetEntity(new PromptEntityOptions(StringTable.PickKerbLinePrompt()));
                if (picked.Status != PromptStatus.OK) return false;
                pickedId = picked.ObjectId;
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Entity ent = (Entity)tr.GetObject(pickedId, OpenMode.ForRead);
                // The lines are gathered before the service-layer check because the refusal
                // message includes the issues text.
                var layerLines = Kerbs.LayerLines(db, tr, ent.Layer, out string issues);
                if (ent.Layer == StringTable.GetString342() || ent.Layer.StartsWith(StringTable.ServiceLayerPrefix(), StringComparison.OrdinalIgnoreCase))
                {
                    // The transaction only read data; it is committed before the message is shown.
                    tr.Commit();
                    Report(StringTable.ServiceLayerStart() + ent.Layer + StringTable.ServiceLayerMiddle() + issues + StringTable.ServiceLayerEnd());
                    return false;
                }

                if (layerLines.Count == 0)
                {
                    tr.Commit();
                    Report(StringTable.LayerMessageStart() + ent.Layer + StringTable.NoLayerLinesEnd());
                    return false;
                }

                // In console mode issues are accepted without asking; declining the confirmation
                // returns false with nothing added.
                if (issues.Length > 0 && !App.IsConsole && !Confirm(StringTable.LayerNameStart() + ent.Layer + StringTable.LayerIssuesMiddle() + issues + StringTable.LayerConfirmMiddle() + layerLines.Count + StringTable.LayerConfirmEnd()))
                {
                    tr.Commit();
                    return false;
                }

                foreach ((ObjectId lineId, var linePoints) in layerLines) created.Add(Kerbs.Add(db, tr, linePoints, lineId, StringTable.DefaultPlace(), StringTable.DefaultBuild(), StringTable.DefaultCurb()));
                tr.Commit();
                // The note's suffix depends on whether LayerLines reported issues.
                notes.Add(StringTable.LayerNameStart() + ent.Layer + StringTable.LayerAddedMiddle() + layerLines.Count + StringTable.GetString203() + (issues.Length > 0 ? StringTable.LayerAddedWithIssues() : StringTable.GetString30()));
            }

            return true;
        }
        /// <summary>
        /// Creates one kerb from part of a picked curve, then calls Kerbs.Write on the new polyline
        /// with a trailing true flag. Mode 0 (always used in console) takes the picked polyline
        /// segment or a whole non-polyline curve; mode 1 takes the part between two picked points.
        /// </summary>
        private bool CutKerbSegment(Document doc, List<ObjectId> created)
        {
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // A null result means the option dialog was dismissed.
            int? mode = App.IsConsole ? 0 : ChooseOption(StringTable.CutModeTitle(), StringTable.CutModeHeader(), StringTable.CutModeText(),
                new List<(string, int)> { (StringTable.CutModeWholeSegment(), 0), (StringTable.CutModeBetweenPoints(), 1) }, null);
            if (mode == null) return false;

            PromptEntityOptions entityOptions = new PromptEntityOptions(mode == 0 ? StringTable.PickSegmentPrompt() : StringTable.PickCurvePrompt());
            entityOptions.SetRejectMessage(StringTable.CurveOnlyReject());
            // Passing false admits Curve and every derived type, such as lines, arcs, polylines
            // and splines.
            entityOptions.AddAllowedClass(typeof(Curve), false);
            PromptEntityResult pickedCurve = ed.GetEntity(entityOptions);
            if (pickedCurve.Status != PromptStatus.OK) return false;
            double startParam, endParam;
            // The UCS is read once and used to convert picked points, because editor picks are
            // returned in UCS coordinates.
            Matrix3d ucs = ed.CurrentUserCoordinateSystem;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Curve curve = (Curve)tr.GetObject(pickedCurve.ObjectId, OpenMode.ForRead);
                if (NzStore.Kind(tr, curve) != null) { tr.Commit(); Report(StringTable.AlreadyKerbMessage()); return false; }

                if (mode == 0)
                {
                    double pickedParam = GetParamOnCurve(pickedCurve.PickedPoint, ucs, curve);
                    if (curve is Polyline pline)
                    {
                        // Worked example for an open polyline with 5 vertices: a pick at parameter
                        // 2.7 gives floor 2, min(2, 3) = 2, so the segment is 2 to 3. A pick at
                        // the end (4.0) gives min(4, 3) = 3, so the last segment is 3 to 4.
                        startParam = Math.Min(Math.Floor(pickedParam), pline.NumberOfVertices - 2);
                        endParam = startParam + 1;
                        // On a closed polyline with 5 vertices the closing segment spans
                        // parameters 4 to 5; a pick at 4 or beyond overrides the capped value and
                        // selects it.
                        if (pline.Closed && pickedParam >= pline.NumberOfVertices - 1)
                        {
                            startParam = pline.NumberOfVertices - 1;
                            endParam = pline.NumberOfVertices;
                        }
                    }
                    else { startParam = curve.StartParam; endParam = curve.EndParam; }
                }
                else
                {
                    // The first transaction is committed before the point prompts, so none stays
                    // open while the user picks; the curve is opened again in a new transaction
                    // afterwards.
                    tr.Commit();
                    PromptPointResult firstPoint = ed.GetPoint(new PromptPointOptions(StringTable.FirstPointPrompt()));
                    if (firstPoint.Status != PromptStatus.OK) return false;
                    PromptPointOptions secondOptions = new PromptPointOptions(StringTable.SecondPointPrompt()) { BasePoint = firstPoint.Value, UseBasePoint = true };
                    PromptPointResult secondPoint = ed.GetPoint(secondOptions);
                    if (secondPoint.Status != PromptStatus.OK) return false;
                    using (Transaction segmentTr = db.TransactionManager.StartTransaction())
                    {
                        Curve segmentCurve = (Curve)segmentTr.GetObject(pickedCurve.ObjectId, OpenMode.ForRead);
                        // Both points are mapped to curve parameters, and min/max orders them so
                        // they can be picked in either direction: parameters 7.2 and 3.5 give the
                        // range 3.5 to 7.2.
                        startParam = Math.Min(GetParamOnSpline(firstPoint.Value, ucs, segmentCurve), GetParamOnSpline(secondPoint.Value, ucs, segmentCurve));
                        endParam = Math.Max(GetParamOnSpline(firstPoint.Value, ucs, segmentCurve), GetParamOnSpline(secondPoint.Value, ucs, segmentCurve));
                        // Points that map to the same parameter, within 1e-9, give an empty range;
                        // it is reported and nothing is created.
                        if (endParam - startParam < 1e-9) { segmentTr.Commit(); Report(StringTable.EmptySegmentMessage()); return false; }
                        created.Add(Kerbs.Add(db, segmentTr, Kerbs.Part(segmentCurve, startParam, endParam), pickedCurve.ObjectId, StringTable.DefaultPlace(), StringTable.DefaultBuild(), StringTable.DefaultCurb()));
                        // The last id in created is the kerb just added; it is reopened for write
                        // so Kerbs.Write can record the source curve and the default values with
                        // the flag.
                        Kerbs.Write(segmentTr, (Polyline)segmentTr.GetObject(created[created.Count - 1], OpenMode.ForWrite), pickedCurve.ObjectId, StringTable.DefaultPlace(), StringTable.DefaultBuild(), StringTable.DefaultCurb(), true);
                        segmentTr.Commit();
                        return true;
                    }
                }

                created.Add(Kerbs.Add(db, tr, Kerbs.Part(curve, startParam, endParam), pickedCurve.ObjectId, StringTable.DefaultPlace(), StringTable.DefaultBuild(), StringTable.DefaultCurb()));
                Kerbs.Write(tr, (Polyline)tr.GetObject(created[created.Count - 1], OpenMode.ForWrite), pickedCurve.ObjectId, StringTable.DefaultPlace(), StringTable.DefaultBuild(), StringTable.DefaultCurb(), true);
                tr.Commit();
            }

            return true;
        }




        /// <summary>NZ_KROMKA_SNYAT — удаление выбранных кромочных лент.</summary>
        [CommandMethod("NZ_KROMKA_SNYAT", CommandFlags.Modal)]
        public void KerbRemove()
        {
            ErrorLog.Run(StringTable.KerbRemoveCommand(), RemoveKerbsCore);
        }
        /// <summary>
        /// Erases kerb polylines. Implied objects are kept only when their kind equals the kerb
        /// kind, while objects from the prompt are kept when they have any stored kind. Every kept
        /// object is erased in one transaction, then the count is reported.
        /// </summary>
        private void RemoveKerbsCore()
        {
            Document doc = Doc;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            List<ObjectId> kerbIds = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                PromptSelectionResult implied = ed.SelectImplied();
                if (implied != null && implied.Status == PromptStatus.OK)
                    kerbIds.AddRange(implied.Value.GetObjectIds().Where(id => NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == StringTable.KerbKind()));
                tr.Commit();
            }
            ed.SetImpliedSelection(Array.Empty<ObjectId>());
            if (kerbIds.Count == 0)
            {
                PromptSelectionResult picked = ed.GetSelection(
                    new PromptSelectionOptions { MessageForAdding = StringTable.SelectKerbsToRemovePrompt() },
                    new SelectionFilter(new[] { new TypedValue(0, StringTable.PolylineDxfName()), new TypedValue(8, StringTable.KerbLayerName()) }));
                if (picked.Status != PromptStatus.OK) return;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    kerbIds.AddRange(picked.Value.GetObjectIds().Where(id => NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) != null));
                    tr.Commit();
                }
            }

            if (kerbIds.Count == 0) { Report(StringTable.NoKerbsSelected()); return; }
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                // If erasing throws, the transaction is disposed without a commit and no erase is
                // kept.
                foreach (ObjectId kerbId in kerbIds) t.GetObject(kerbId, OpenMode.ForWrite).Erase();
                t.Commit();
            }

            Report(StringTable.KerbsRemovedStart() + kerbIds.Count + StringTable.KerbsRemovedEnd());
        }

        /// <summary>NZ_KROMKA_SLUCHAJ — уточнить случай: выбрать кромки (или одну) и задать их параметры.</summary>
        [CommandMethod("NZ_KROMKA_SLUCHAJ", CommandFlags.Modal)]
        public void KerbCase()
        {
            ErrorLog.Run(StringTable.KerbCaseCommand(), ApplyKerbCase);
        }
        /// <summary>
        /// Edits parameters of selected kerbs. The ids come from the implied selection, filtered to
        /// the kerb kind, or else from one picked entity that must have the kerb kind. The window
        /// opens with the first matching record's place, build and curb and the number of kerbs,
        /// and on confirmation each kerb is rewritten with the window's values.
        /// </summary>
        private void ApplyKerbCase()
        {
            Document doc = Doc;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            ProjectSettings settings = ProjectSettings.Load(db);
            List<ObjectId> ids = new List<ObjectId>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                PromptSelectionResult implied = ed.SelectImplied();
                if (implied != null && implied.Status == PromptStatus.OK)
                    ids.AddRange(implied.Value.GetObjectIds().Where(id => NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == StringTable.KerbKind()));
                tr.Commit();
            }

            if (ids.Count == 0)
            {
                PromptEntityResult picked = ed.GetEntity(new PromptEntityOptions(StringTable.PickKerbPrompt()));
                if (picked.Status != PromptStatus.OK) return;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Entity ent = (Entity)tr.GetObject(picked.ObjectId, OpenMode.ForRead);
                    if (NzStore.Kind(tr, ent) != StringTable.KerbKind()) { tr.Commit(); Report(StringTable.NotAKerbMessage()); return; }
                    ids.Add(picked.ObjectId);
                    tr.Commit();
                }
            }

            KerbRecord first;
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                // The record that comes first in the order Kerbs.All returns, among the selected
                // ids, supplies the window's starting values.
                first = Kerbs.All(db, t, settings).First(r => ids.Contains(r.Id));
                t.Commit();
            }

            // In console mode the command stops after these reads, so no window opens and no kerb
            // changes.
            if (App.IsConsole) return;
            Ixdavel.Acad.Ui.KerbWindow window = new Ixdavel.Acad.Ui.KerbWindow(GeoScan.VliData, first.Place, first.Build, first.Curb, ids.Count);
            // Any result other than true, including null, leaves the kerbs unchanged.
            if (Modal.Show(window) != true) return;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Polyline kerb = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
                    // Each kerb keeps its own source: the stored source value is read back and
                    // resolved by Kerbs.Source, and a missing key passes the default value.
                    var data = NzStore.Read(tr, kerb);
                    Kerbs.Write(tr, kerb, Kerbs.Source(db, data.GetValueOrDefault(StringTable.SourceKey()))
                        , window.Place, window.Build, window.Curb);
                }

                tr.Commit();
            }

            App.Message(StringTable.KerbCaseUpdatedStart() + ids.Count + StringTable.GetString203());
        }
    }
}
