/*
 * Implements the pole lock and mark replacement commands. Each command entry hands its worker to
 * ErrorLog.Run; the worker loads ProjectSettings, gathers or picks poles, and edits them in one
 * transaction that also resyncs lock marks or labels before commit, then refreshes the screen and
 * reports. SetPoleLocks is the shared core: it edits each pole's Locks collection, writes back
 * only the poles it changed, and returns a count that drives the messages. PlaceOf works out where
 * a pole sits on its route, which feeds both the mark option list and the DescribePlacement text.
 * ReadEntityInfo separately builds a handle-keyed summary of model-space entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Placement;
using static Ixdavel.Acad.App;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// Сведения о каждом объекте пространства модели: заблокирован ли
        /// его слой и краткое описание (тип, дескриптор, слой, габариты,
        /// атрибуты).
        private static Dictionary<string, (bool Locked, string Описание)> ReadEntityInfo(
            Database db)
        {
            // Keys are handle strings, so each entity appears once and a repeated handle
            // overwrites the earlier entry.
            Dictionary<string, (bool Locked, string Описание)> result = new Dictionary<string, (bool, string)>();
            // An open-close transaction is used only for reading; nothing here opens an object for
            // write.
            using var tr = db.TransactionManager.StartOpenCloseTransaction();
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                // Erased ids can still be enumerated in the block table record, so they are
                // skipped before opening.
                if (id.IsErased) continue;
                Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                // Non-entity objects in model space get no entry.
                if (ent == null) continue;
                // Locked reflects the entity's layer, not the entity itself.
                bool locked = ((LayerTableRecord)tr.GetObject(ent.LayerId, OpenMode.ForRead)).IsLocked;
                string extents;
                // GeometricExtents can throw for entities without computable extents, so failure
                // falls back to a fixed placeholder text instead of aborting the whole scan.
                try
                {
                    Extents3d ext = ent.GeometricExtents;
                    string fmt = StringTable.CoordFormat();
                    extents = $"{ext.MinPoint.X.ToString(fmt)}{StringTable.GetString149()}{ext.MinPoint.Y.ToString(fmt)}{StringTable.ExtentsRangeSeparator()}{ext.MaxPoint.X.ToString(fmt)}{StringTable.GetString149()}{ext.MaxPoint.Y.ToString(fmt)}";
                }
                catch { extents = StringTable.ExtentsUnknown(); }
                string attrs = StringTable.GetString30();
                // Only block references contribute attribute text; every AttributeReference found
                // is appended in collection order after the extents.
                if (ent is BlockReference br)
                {
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        if (tr.GetObject(attId, OpenMode.ForRead) is AttributeReference attr)
                            attrs += $"{StringTable.AttributePrefix()}{attr.Tag}{StringTable.AttributeValueOpen()}{attr.TextString}{StringTable.AttributeValueClose()}";
                    }
                }
                result[id.Handle.ToString()] = (locked, $"{ent.GetType().Name}{StringTable.GetString53()}{id.Handle}{StringTable.GetString53()}{ent.Layer}{StringTable.GetString53()}{extents}{attrs}");
            }
            tr.Commit();
            return result;
        }

        /// <summary>
        /// Each of the four lock commands below differs only in the worker passed to ErrorLog.Run.
        /// </summary>
        [CommandMethod("NZ_ZAKREPIT_MESTO", CommandFlags.UsePickSet)]
        public void LockPlace() => ErrorLog.Run(StringTable.LockPlaceCommand(), EnableFirstFlag);

        [CommandMethod("NZ_OTKREPIT_MESTO", CommandFlags.UsePickSet)]
        public void UnlockPlace() => ErrorLog.Run(StringTable.UnlockPlaceCommand(), DisableFirstFlag);

        [CommandMethod("NZ_ZAKREPIT_MARKU", CommandFlags.UsePickSet)]
        public void LockMark() => ErrorLog.Run(StringTable.LockMarkCommand(), EnableSecondFlag);

        [CommandMethod("NZ_OTKREPIT_MARKU", CommandFlags.UsePickSet)]
        public void UnlockMark() => ErrorLog.Run(StringTable.UnlockMarkCommand(), DisableSecondFlag);

        /// Снимает все замки с опор выбранной трассы.
        [CommandMethod("NZ_OTKREPIT_VSE", CommandFlags.UsePickSet)]
        public void UnlockRoute() => ErrorLog.Run(StringTable.UnlockAllCommand(), ApplyRouteUnlock);

        /// <summary>
        /// Clears locks on every pole of one picked route and reports how many poles were
        /// rewritten.
        /// </summary>
        private void ApplyRouteUnlock()
        {
            Document doc = Doc;
            Database db = doc.Database;
            ProjectSettings cfg = ProjectSettings.Load(db);
            // Stops before picking anything when the project settings are incomplete.
            if (!CheckSettingsComplete(cfg)) return;
            ObjectId routeId = PickRouteId(doc.Editor, db, cfg);
            if (routeId.IsNull) return;
            int done;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Passing a null lock name with set false makes SetPoleLocks clear every lock on
                // each pole; poles whose Locks are already empty are filtered out first and are
                // never rewritten.
                done = SetPoleLocks(db, tr, Drawing.ReadPoles(db, tr, null)
                    .Where(p => p.RouteId == routeId && p.Locks.Count > 0).ToList(), null, false);
                // Lock marks are resynced in the same transaction, so the marks and the pole data
                // are committed together.
                LockMarks.Sync(db, tr, cfg);
                tr.Commit();
            }
            doc.Editor.UpdateScreen();
            // A zero count selects the separate nothing-to-unlock message.
            Report(done != 0
                ? $"{StringTable.UnlockAllDonePrefix()}{done}{StringTable.UnlockAllDoneSuffix()}"
                : StringTable.UnlockAllNone());
        }

        /// Ставит или снимает замок на выделенных опорах (или на указанной).
        private void ApplyPoleLocks(string what, bool set)
        {
            // Selected poles come first; a single interactive pick is the fallback only when the
            // selection yields none.
            Document doc = Doc;
            Database db = doc.Database;
            ProjectSettings cfg = ProjectSettings.Load(db);
            List<PoleRecord> poles = CollectPoles(doc, true);
            if (poles.Count == 0)
            {
                PoleRecord current = PickPole(doc, StringTable.PickPolePrompt());
                if (current != null) poles.Add(current);
            }
            // Nothing is opened or reported if neither the selection nor the pick produced a pole.
            if (poles.Count == 0) return;
            int done;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                done = SetPoleLocks(db, tr, poles, what, set);
                LockMarks.Sync(db, tr, cfg);
                tr.Commit();
            }
            doc.Editor.UpdateScreen();
            // Pole numbers are listed in selection order, joined by one separator string.
            string pole = string.Join(StringTable.GetString223(),
                poles.Select(p => p.Number));
            bool place = what == StringTable.PlaceLockFlag();
            string kind = place ? StringTable.PlaceLockName() : StringTable.MarkLockName();
            string msg;
            // A zero count means every pole already had the requested state, so the message says
            // the lock was already set or cleared rather than claiming a change.
            if (done == 0)
                msg = $"{StringTable.PolePrefix()}{pole}{StringTable.PoleNumberSuffix()}{kind}{StringTable.GetString53()}{(set ? StringTable.AlreadySet() : StringTable.AlreadyCleared())}{(place ? StringTable.PlaceLockNote() : StringTable.MarkLockNote())}{StringTable.GetString203()}";
            else if (!set)
                msg = $"{StringTable.LocksClearedPrefix()}{kind}{StringTable.LocksClearedMiddle()}{pole}{StringTable.GetString203()}";
            else
                msg = what == StringTable.PlaceLockFlag()
                    ? StringTable.PlaceLockedPrefix() + pole + StringTable.PlaceLockedSuffix()
                    : StringTable.MarkLockedPrefix() + pole + StringTable.MarkLockedSuffix();
            Report(msg);
        }

        /// <summary>
        /// Shared core for all lock edits. A non-null lock name is added or removed according to
        /// set; a null name means clear everything. Returns the number of poles actually written
        /// back.
        /// </summary>
        internal static int SetPoleLocks(Database db, Transaction tr,
            List<PoleRecord> poles, string what, bool set)
        {
            int n = 0;
            foreach (PoleRecord p in poles)
            {
                // Rereads the pole inside the caller's transaction so the edit starts from the
                // stored state; the passed record is used only when that read returns null.
                PoleRecord work = Drawing.ReadPole(tr, p.Id) ?? p;
                // In clear-all mode, changed starts true only if some lock ends with the
                // stake-lock suffix; otherwise it takes the result of the Add or Remove call.
                bool changed = what == null
                    ? work.Locks.Any(f => f.EndsWith(StringTable.StakeLockSuffix()))
                    : set ? work.Locks.Add(what) : work.Locks.Remove(what);
                // The clear runs after the suffix check above, because that check needs the old
                // contents.
                if (what == null) work.Locks.Clear();
                // Place locks have a companion released flag. Setting drops it without counting as
                // a change; clearing adds it. Example: unlocking a place lock that is present
                // gives Remove true and Add true, so the pole is written; a second unlock gives
                // false twice and nothing is written.
                if (what == null || what == StringTable.PlaceLockFlag())
                {
                    if (set)
                        work.Locks.Remove(StringTable.PlaceReleasedFlag());
                    else
                        changed |= work.Locks.Add(StringTable.PlaceReleasedFlag());
                }
                // Unchanged poles are neither opened for write nor counted.
                if (changed)
                {
                    Drawing.WritePole(tr, (BlockReference)tr.GetObject(p.Id,
                        OpenMode.ForWrite), work);
                    n++;
                }
            }
            return n;
        }

        /// Замена марки опоры с выбором из подходящих вариантов.
        [CommandMethod("NZ_ZAMENIT_MARKU", CommandFlags.UsePickSet)]
        public void ReplaceMark() => ErrorLog.Run(StringTable.ReplaceMarkCommand(), ChooseAndReplaceMark);

        /// <summary>
        /// Lets the user replace one pole's mark and then locks that mark so it stays as chosen.
        /// </summary>
        private void ChooseAndReplaceMark()
        {
            Document doc = Doc;
            Database db = doc.Database;
            ProjectSettings cfg = ProjectSettings.Load(db);
            if (!CheckSettingsComplete(cfg)) return;
            PoleRecord pole = PickPole(doc, StringTable.PickPolePrompt());
            if (pole == null) return;
            PolePlace place;
            // The placement is read and this transaction committed before the dialog, so no
            // transaction stays open while the user chooses.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                place = PlaceOf(db, tr, pole, cfg);
                tr.Commit();
            }
            List<MarkOption> options = MarkChooser.Options(place, App.Reference);
            string picked;
            // Without a UI, the first option that fits is taken; if none fits, the command ends
            // without changes.
            if (App.IsConsole)
            {
                MarkOption fit = options.FirstOrDefault(o => o.Fits);
                if (fit == null) return;
                picked = fit.Support.Mark;
            }
            else
            {
                MarkWindow dialog = new MarkWindow(pole.Number, pole.Mark,
                    DescribePlacement(place), options);
                // Closing or cancelling the dialog leaves the pole untouched.
                if (!Modal.Show(dialog).GetValueOrDefault()) return;
                picked = dialog.Picked;
            }
            using (OwnStyle.Scope(db))
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Rereads the pole because the drawing may have changed while the dialog was open.
                PoleRecord work = Drawing.ReadPole(tr, pole.Id) ?? pole;
                string before = work.Mark;
                work.Mark = picked;
                // The variant index is reset when it is outside the new mark's variant list.
                // Example: 2 variants and Variant 3 gives 0; with no variants the bound is
                // max(1,0)=1, so Variant 1 also becomes 0. Marks not found in the reference keep
                // their variant.
                if (App.Reference.Supports.TryGetValue(picked, out Ixdavel.Core.Reference.SupportInfo info)
                    && work.Variant >= Math.Max(1, info.Variants.Count))
                    work.Variant = 0;
                // Замена — выбор пользователя, марка закрепляется.
                work.Locks.Add(StringTable.MarkLockFlag());
                // The pole is updated and labels resynced before number warnings are collected, so
                // the warnings see the new mark.
                Drawing.UpdatePole(db, tr, work, cfg);
                Labels.Sync(db, tr, cfg);
                List<string> warnings = CollectNumberWarnings(db, tr, cfg,
                    work.Number);
                tr.Commit();
                MarkOption chosen = options.FirstOrDefault(o => o.Support.Mark == picked);
                // A note is added only when the picked option exists and does not fit, which can
                // happen only through the dialog, since the console path picks a fitting option.
                string note = chosen != null && !chosen.Fits
                    ? $"{StringTable.MarkNotFitPrefix()}{picked}{StringTable.MarkNotFitMiddle()}{chosen.Text}{StringTable.MarkNotFitSuffix()}"
                    : StringTable.GetString30();
                Report($"{StringTable.PolePrefix()}{work.Number}{StringTable.PoleNumberSuffix()}{before}{StringTable.MarkArrow()}{picked}{StringTable.MarkReplacedSuffix()}"
                    + note + (warnings.Count > 0
                        ? StringTable.GetString63() + string.Join(StringTable.GetString63(), warnings)
                        : StringTable.GetString30()));
            }
            doc.Editor.UpdateScreen();
        }

        [CommandMethod("NZ_NORMY")]
        public void NormsVli() => ErrorLog.Run(StringTable.NormsCommand(), DelegateCache.Instance.OpenPrimaryNorms);

        [CommandMethod("NZ_NORMY_KL")]
        public void NormsKl() => ErrorLog.Run(StringTable.NormsKlCommand(), DelegateCache.Instance.OpenSecondaryNorms);

        /// Сведения о месте опоры на трассе: конец, угол поворота,
        /// ответвление, смена сечения, число цепей.
        internal static PolePlace PlaceOf(Database db, Transaction tr,
            PoleRecord pole, ProjectSettings cfg)
        {
            // Flags default to their initial values, and only the checks below set them.
            PolePlace p = new PolePlace();
            ObjectId routeId = FindRouteForPole(db, tr, pole, cfg);
            // A pole with no route is treated as an end pole with the remaining fields left at
            // their defaults.
            if (routeId.IsNull)
            {
                p.End = true;
                return p;
            }
            Polyline route = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
            RouteInfo info = Drawing.ReadRoute(tr, routeId, cfg);
            // The circuit count is at least 1, even when the route lists no circuits.
            p.Circuits = Math.Max(1, info.Circuits.Count);
            p.ServiceBranch = info.ServiceBranch;
            // Tolerance for matching the pole to a route vertex, converted to drawing units by the
            // settings.
            double rad = cfg.ToUnits(0.2);
            // The pole point takes the polyline's elevation so the distance check compares plan
            // positions only.
            Point3d centre = new Point3d(pole.Position.X, pole.Position.Y,
                route.Elevation);
            int last = route.NumberOfVertices - 1;
            bool attached = !info.SourceId.IsNull;
            for (int v = 0; v <= last; v++)
            {
                if (route.GetPoint3dAt(v).DistanceTo(centre) > rad) continue;
                // The first vertex within tolerance decides the result. The first and last
                // vertices count as ends, and so does vertex 1 when the route is attached to a
                // source; any other match gets a turn angle.
                if (v == 0 || v == last || (attached && v == 1))
                    p.End = true;
                else
                    p.TurnDeg = Network.PoleTurnAngle(route, pole, cfg);
                break;
            }
            // A branch is any other route that starts at this pole and is neither a service branch
            // nor a slack start.
            foreach (ObjectId id in Drawing.AllRoutes(db, tr))
            {
                if (id == routeId) continue;
                Polyline other = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                if (Drawing.StartPoleOf(tr, other) != pole.Id) continue;
                RouteInfo oi = Drawing.ReadRoute(tr, id, cfg);
                if (oi != null && !oi.ServiceBranch && !oi.SlackStart)
                {
                    p.Branch = true;
                    break;
                }
            }
            try
            {
                Network.Line line = Network.ReadLine(db, tr, routeId, cfg);
                int i = line.Poles.FindIndex(c => c.Item1.Id == pole.Id);
                // Sections are compared on both sides of the pole's index. Example: Sections A, A,
                // B with the pole at index 2 gives the change (A, B); index 0 or an index outside
                // Sections gives none.
                if (i > 0 && i < line.Sections.Count
                    && line.Sections[i - 1] != line.Sections[i])
                    p.SectionChange = (line.Sections[i - 1], line.Sections[i]);
            }
            catch (System.InvalidOperationException) { }
            return p;
        }

        private static string DescribePlacement(PolePlace place)
        {
            // The first part is end, turn or straight. A turn is named only when TurnDeg exceeds
            // the place's straight tolerance; otherwise the pole reads as straight.
            var parts = new List<string>
            {
                place.End ? StringTable.PlaceEnd()
                : place.TurnDeg > place.StraightToleranceDeg
                    ? StringTable.PlaceTurnPrefix() + App.Num(place.TurnDeg, StringTable.TurnFormat()) + StringTable.DegreeSuffix()
                : StringTable.PlaceStraight(),
            };
            if (place.Branch) parts.Add(StringTable.PlaceBranch());
            if (place.SectionChange.HasValue)
            {
                var (from, to) = place.SectionChange.Value;
                parts.Add($"{StringTable.SectionChangePrefix()}{from}{StringTable.SectionChangeArrow()}{to}");
            }
            // The circuit text is always appended last, so the description never comes out empty.
            parts.Add(Ixdavel.Acad.Ui.CircuitTexts.PolesText(place.Circuits));
            return string.Join(StringTable.GetString223(), parts);
        }

        [CommandMethod("NZ_KL_PODBOR_VSE", CommandFlags.UsePickSet)]
        public void KlMassPick() => ErrorLog.Run(StringTable.MassPickCommand(), ApplyMassPick);
    }
}
