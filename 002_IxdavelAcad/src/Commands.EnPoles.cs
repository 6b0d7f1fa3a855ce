/*
 * These AutoCAD commands place lighting poles one at a time by dragging, or evenly along a zone
 * polyline, join picked poles into a new zone, and edit or turn existing poles. Pole design values
 * pass through the static _enTemplate: each pole dialog starts from it and, when accepted, the
 * result is stored back. ClonePole copies only design fields, so location, line link and numbering
 * stay with each pole. Edits run in short transactions, followed by SyncProject and renumbering of
 * the affected zone; phase assignment runs only after placement is committed and synced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core;
using Ixdavel.Core.En;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad
{
    /// <summary>Команды по зонам (NZ_KL_*) и по опорам/выводам (NZ_EN_*).</summary>
    public partial class Commands
    {
        /// <summary>
        /// Copies only the design and lamp fields; Position, Rotation, LineId, Synced, Number,
        /// Phase and PhaseLock are not copied, so the clone can serve as a template for a new pole
        /// at another place.
        /// </summary>
        static EnPoleRecord ClonePole(EnPoleRecord source) => new()
        {
            Series = source.Series,
            HeightM = source.HeightM,
            Bracket = source.Bracket,
            Foundation = source.Foundation,
            Panel = source.Panel,
            LampW = source.LampW,
            CosPhi = source.CosPhi,
            RiseM = source.RiseM,
            Lamp = source.Lamp,
            LampWManual = source.LampWManual,
            CosManual = source.CosManual,
            LampInfo = source.LampInfo
        };

        static EnPoleRecord CreatePole(ProjectSettings s, KlLineRecord line)
        {
            // Starts from the last accepted template, or from a fresh record with the reference
            // default cable rise. Working on a clone keeps a cancelled dialog from altering the
            // stored template.
            var d = ClonePole(_enTemplate ?? new EnPoleRecord { RiseM = PoleLayout.Reference.CableRiseDefaultM });
            // A cancelled dialog yields null, which every caller here treats as abort.
            if (!ShowPoleDialog(d, 0, line, s)) return null;
            // A separate clone is stored, so later changes to the returned record do not leak into
            // the remembered template.
            _enTemplate = ClonePole(d);
            return d;
        }

        internal static EnPoleRecord InsertPole(Database db, Transaction tr, EnPoleRecord d,
            Point3d p, double rot, ObjectId lineId, ProjectSettings s)
        {
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // The template is cloned so that it can be passed again and again unchanged, each
            // insert getting its own record with its own position and line link.
            var r = ClonePole(d);
            r.Position = p;
            r.Rotation = rot;
            r.LineId = lineId;
            r.Synced = p;
            PoleLayout.Insert(db, tr, space, r, s);
            return r;
        }

        /// <summary>
        /// The curves are clones, so they outlive the transaction. The caller must dispose every
        /// LineView.Curve. Pole stations are converted to drawing units. Objects that are not
        /// polylines, or that have fewer than two vertices, are skipped.
        /// </summary>
        static List<PlaceEnPoleJig.LineView> BuildLineViews(Database db, ProjectSettings s)
        {
            // When meters-per-unit is not set, one drawing unit counts as one meter.
            double mpu = s.MetersPerUnit ?? 1;
            var lines = new List<PlaceEnPoleJig.LineView>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // All poles are read once and reused to find the stations on every line.
                var poles = PoleLayout.AllPoles(db, tr);
                foreach (var k in PoleLayout.AllLines(db, tr))
                {
                    if (tr.GetObject(k.Id, OpenMode.ForRead) is Polyline pl && pl.NumberOfVertices >= 2)
                        lines.Add(new PlaceEnPoleJig.LineView
                        {
                            Id = k.Id,
                            Name = k.Name,
                            Curve = (Polyline)pl.Clone(),
                            PoleStations = PoleLayout.PolesOn(tr, k, poles, s)
                                .Select(t => t.OffsetM / mpu).ToList()
                        });
                }
                tr.Commit();
            }
            return lines;
        }

        // === НАНЕСТИ ОПОРУ ========================================================

        [CommandMethod("NZ_EN_OPORA")]
        public void EnPole() => ErrorLog.Run("Нанести опору", delegate
        {
            if (App.IsConsole)
                return;
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;
            var s = ProjectSettings.Load(db);
            if (!EnsureMetersPerUnit(s))
                return;
            var template = CreatePole(s, null);
            if (template == null)
                return;

            int count = 0;
            var lineIds = new HashSet<ObjectId>();
            // A non-builtin series with an empty bracket is passed to the jig as a flag; builtin
            // series never set it.
            bool bracketUnused = template.SeriesInfo is { Builtin: false } && template.Bracket.Length == 0;
            while (true)
            {
                // Line views are rebuilt on every pass, so the jig's station list includes the
                // pole inserted on the previous pass.
                var lines = BuildLineViews(db, s);
                try
                {
                    var jig = new PlaceEnPoleJig(lines, template.Mark, template.Lamps, bracketUnused, s);
                    // Any status other than OK (Esc, Enter, cancel) ends the loop; the finally
                    // block still disposes the cloned curves.
                    if (ed.Drag(jig).Status != PromptStatus.OK)
                        break;

                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        InsertPole(db, tr, template, jig.Target, jig.Rotation, jig.LineId, s);
                        // A null LineId means the pole was placed away from any zone; such poles
                        // are inserted but not renumbered.
                        if (!jig.LineId.IsNull)
                            lineIds.Add(jig.LineId);
                        tr.Commit();
                        count++;
                    }
                }
                finally
                {
                    foreach (var v in lines)
                        v.Curve.Dispose();
                }
            }

            // Nothing to renumber or sync when no pole was placed.
            if (count == 0)
                return;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The set holds each touched line once, so a line that got several poles is
                // renumbered a single time, after all inserts.
                foreach (var lid in lineIds)
                {
                    var k = CableLayout.ReadLine(tr, lid);
                    if (k != null)
                        PoleLayout.Renumber(db, tr, k, s);
                }
                tr.Commit();
            }

            SyncProject(db, s);
            ed.UpdateScreen();
            App.Message("Опор нанесено: " + count + (lineIds.Count > 0 ? ".\nНомера пересчитаны." : "."));
        });

        /// <summary>Расставляет опоры вдоль полилинии.</summary>
        internal static List<EnPoleRecord> PlacePolesOnLine(Database db, Transaction tr, KlLineRecord line,
            EnPoleRecord template, double stepM, bool atStart, bool replace, ProjectSettings s)
        {
            var placed = new List<EnPoleRecord>();
            var pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
            double mpu = s.MetersPerUnit ?? 1;
            // All spacing is computed in meters and converted to drawing units only when asking
            // the curve for points.
            double lenM = pl.Length * mpu;
            if (lenM <= 0 || stepM <= 0)
                return placed;

            // In replace mode every pole linked to this line is erased first, and the occupied
            // list below stays empty.
            if (replace)
                foreach (var old in PoleLayout.AllPoles(db, tr).Where(t => t.LineId == line.Id))
                    tr.GetObject(old.Id, OpenMode.ForWrite).Erase();

            // Ceil gives equal spacing no wider than stepM: 100 m at 30 m gives 3.33, so 4 steps
            // of 25 m. The 1e-9 keeps an exact fit such as 90/30 from becoming 3.0000000001 and so
            // 4 steps; the minimum of one covers very short lines.
            int steps = Math.Max(1, (int)Math.Ceiling(lenM / stepM - 1e-9));
            // Without replace, the offsets of poles already on the line are collected so that a
            // new pole is not stacked on an existing one.
            var occupied = replace
                ? new List<double>()
                : PoleLayout.PolesOn(tr, line, PoleLayout.AllPoles(db, tr), s)
                    .Select(t => t.OffsetM).ToList();
            // Index 0 is the start of the line, taken only when atStart is set; the last index
            // equals steps, so the end point is always included. With 4 steps and atStart that is
            // 0, 25, 50, 75, 100 m.
            for (int i = atStart ? 0 : 1; i <= steps; i++)
            {
                double m = lenM * i / steps;
                // A station is skipped when an existing pole lies within 1e-6 m of it.
                if (occupied.Any(o => Math.Abs(o - m) < 1e-6))
                    continue;
                // The distance is clamped to the curve length so rounding at the end cannot fall
                // past the polyline.
                var p = pl.GetPointAtDist(Math.Max(0, Math.Min(pl.Length, m / mpu)));
                Vector3d d;
                try
                {
                    // The distance is held 1e-6 inside both ends so the tangent is taken within a
                    // segment rather than exactly on an end parameter.
                    d = pl.GetFirstDerivative(pl.GetParameterAtDistance(
                        Math.Max(1e-6, Math.Min(pl.Length - 1e-6, m / mpu))));
                }
                catch
                {
                    // If the tangent cannot be computed, the chord from start to end gives the
                    // direction instead.
                    d = pl.EndPoint - pl.StartPoint;
                }
                // Atan2(x, -y) is the angle of the tangent turned 90° counter-clockwise: a tangent
                // along +X, (1, 0), gives π/2.
                placed.Add(InsertPole(db, tr, template, p, Math.Atan2(d.X, -d.Y), line.Id, s));
            }
            // Numbers are recalculated over the whole line, including poles that were already
            // there.
            PoleLayout.Renumber(db, tr, line, s);
            return placed;
        }

        [CommandMethod("NZ_EN_RASSTAVIT", CommandFlags.Modal)]
        public void EnPlace() => ErrorLog.Run("Расставить опоры", delegate
        {
            if (App.IsConsole)
                return;
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;
            var s = ProjectSettings.Load(db);
            if (!EnsureMetersPerUnit(s))
                return;

            var lineId = PickLineObject(ed, db, "\nВыберите зону для расстановки опор:");
            if (lineId.IsNull)
                return;

            KlLineRecord kl;
            double lenM;
            int oldCount;
            bool allFree;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                kl = CableLayout.ReadLine(tr, lineId);
                // The length is shown in meters in the step dialog.
                lenM = ((Polyline)tr.GetObject(lineId, OpenMode.ForRead)).Length * (s.MetersPerUnit ?? 1);
                oldCount = PoleLayout.AllPoles(db, tr).Count(t => t.LineId == lineId);
                // The zone counts as free when it has neither a start object nor a from-pole; the
                // flag only goes to the dialog.
                allFree = kl.StartId.IsNull && PoleLayout.Data(kl).FromPole.Length == 0;
                tr.Commit();
            }

            var template = CreatePole(s, kl);
            if (template == null)
                return;

            // The dialog is seeded with the step used last time in this session, and the accepted
            // step is remembered for the next call.
            var dlg = new EnStepWindow(kl.Name, lenM, template.Mark +
                (template.Bracket.Length > 0 ? " / " + template.Bracket : ""), allFree, oldCount, _enLastStepM);
            if (Modal.Show(dlg) != true)
                return;
            _enLastStepM = dlg.StepM;

            var (placed, loads) = PlaceAndAssignPhases(
                db, s, lineId, template, dlg.StepM, dlg.AtStart, dlg.Replace);
            ed.UpdateScreen();
            // For three-phase zones loads[0..2] are reported as phases A, B and C; otherwise only
            // the zone's single phase is named.
            string pn = PoleLayout.Data(kl).ThreePhase
                ? "\nНагрузка по фазам: A — " + App.Num(loads[0], "0.##") + ", B — " + App.Num(loads[1], "0.##") + ", C — " + App.Num(loads[2], "0.##") + "."
                : "\nФаза " + PoleLayout.PhaseName(PoleLayout.Data(kl).Phase) + ".";
            Report("Зона " + kl.Name + ": расставлено опор " + placed + "." + pn + "\nНомера опор пересчитаны.");
        });

        internal static (int, double[]) PlaceAndAssignPhases(Database db, ProjectSettings s, ObjectId lineId,
            EnPoleRecord template, double stepM, bool atStart, bool replace)
        {
            int count;
            double[] loads;
            // Placement is committed in its own transaction and the project synced before phases
            // are assigned.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                count = PlacePolesOnLine(db, tr, CableLayout.ReadLine(tr, lineId), template, stepM, atStart, replace, s).Count;
                tr.Commit();
            }
            SyncProject(db, s);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The line is read again in a new transaction so phase assignment works on the
                // record as it stands after the sync.
                loads = PoleLayout.AssignPhases(db, tr, CableLayout.ReadLine(tr, lineId), s);
                tr.Commit();
            }
            // A second sync follows the phase assignment; the returned pair is the placed count
            // and the per-phase loads.
            SyncProject(db, s);
            return (count, loads);
        }

        // === СОЕДИНИТЬ ОПОРЫ =====================================================

        [CommandMethod("NZ_EN_SOEDINIT")]
        public void EnConnect() => ErrorLog.Run("Соединить опоры", delegate
        {
            if (App.IsConsole)
                return;
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;
            var s = ProjectSettings.Load(db);
            if (!EnsureMetersPerUnit(s))
                return;

            var pts = new List<Point3d>();
            var ids = new List<ObjectId>();
            // The temporary preview polyline is redrawn after each accepted point and cleared in
            // the finally block, whether the loop ends by Enter or the command is cancelled.
            Polyline? preview = null;
            try
            {
                while (true)
                {
                    string msg = pts.Count != 0
                        ? "\nВыбрано опор: " + pts.Count + ". Укажите следующую [Enter — готово]: "
                        : "\nУкажите опору или точку ввода [выбор тира]: ";
                    // Only block references can be picked; AllowNone lets Enter end the selection.
                    var po = new PromptEntityOptions(msg) { AllowNone = true };
                    po.SetRejectMessage("\nНет данных.");
                    po.AddAllowedClass(typeof(BlockReference), true);

                    var res = ed.GetEntity(po);
                    if (res.Status == PromptStatus.None)
                        break;
                    // Any status other than OK or None, such as Esc, leaves the command without
                    // creating a zone.
                    if (res.Status != PromptStatus.OK)
                        return;

                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var d = PoleLayout.ReadPole(tr, res.ObjectId);
                        if (d != null)
                        {
                            // A pole cannot be picked twice; continue leaves the transaction
                            // uncommitted, which is harmless because it only read.
                            if (ids.Contains(d.Id))
                            {
                                App.Message("Эта опора уже выбрана.");
                                continue;
                            }
                            // Only the first point may be a pole that already belongs to a zone;
                            // each later pole must be free.
                            if (!d.LineId.IsNull && pts.Count > 0)
                            {
                                App.Message("Опора " + d.Number + " уже входит в другую зону.");
                                continue;
                            }
                            pts.Add(d.Position);
                            ids.Add(d.Id);
                        }
                        else if (pts.Count == 0 &&
                                 (FeedChecks.Read(tr, res.ObjectId) != null || DistributionBoard.Read(tr, res.ObjectId) != null))
                        {
                            pts.Add(((BlockReference)tr.GetObject(res.ObjectId, OpenMode.ForRead)).Position);
                        }
                        else
                        {
                            App.Message("Укажите опору (первой точкой можно указать ТП или ВРУ).");
                            continue;
                        }
                        tr.Commit();
                        UpdatePreview(false, ref preview, pts, s);
                    }
                }
            }
            finally
            {
                UpdatePreview(true, ref preview, pts, s);
            }

            // A zone needs at least two points.
            if (pts.Count < 2)
            {
                Report("Нужно указать хотя бы две точки.");
                return;
            }

            KlLineRecord kl;
            double lenM;
            List<string> phaseIssues;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The zone polyline is built through the collected points in pick order.
                kl = CreateLine(db, tr, pts, s, out var poly, out phaseIssues);
                lenM = poly.Length * (s.MetersPerUnit ?? 1);
                EditLineData(tr, kl, lenM);
                CableLayout.WriteLine(tr, kl);
                foreach (var id in ids)
                {
                    var d = PoleLayout.ReadPole(tr, id);
                    if (d != null)
                        if (d.LineId.IsNull)
                        {
                            d.LineId = kl.Id;
                            d.Synced = d.Position;
                            PoleLayout.Update(db, tr, d);
                        }
                }
                tr.Commit();
            }

            SyncProject(db, s);
            // The line is read again after the sync so that renumbering and the final report use
            // its current record.
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var line = CableLayout.ReadLine(tr, kl.Id);
                if (line != null)
                {
                    PoleLayout.Renumber(db, tr, line, s);
                    kl = line;
                }
                tr.Commit();
            }
            SyncProject(db, s);
            ed.UpdateScreen();
            Report("Зона " + kl.Name + " создана: точек " + pts.Count + " / " + App.Num(lenM, "0.#") + " м, кабель " + kl.CableText(CableLayout.Reference) + "." + (phaseIssues.Count > 0 ? "\n" + string.Join("\n", phaseIssues) + "." : "") + "\nНомера опор пересчитаны.");
        });

        // === ВЫБОР ================================================================

        static List<ObjectId> SelectPoleObjects(Editor ed, Database db, string msg)
        {
            // A pre-selection is used when the filter keeps any of its objects; otherwise the user
            // is prompted.
            var carry = ed.SelectImplied();
            if (carry.Status == PromptStatus.OK)
            {
                var ours = FilterValidIds(carry.Value.GetObjectIds(), db);
                if (ours is { Count: > 0 })
                    return ours;
            }
            // The prompt selects only block inserts; the picked IDs go through the same filter as
            // a pre-selection.
            var flt = new SelectionFilter(new[]
            {
                new TypedValue((int)DxfCode.Start, "INSERT"),
            });
            var pso = new PromptSelectionOptions { MessageForAdding = msg };
            var res = ed.GetSelection(pso, flt);
            // A cancelled selection returns an empty list, which callers report as nothing
            // selected.
            return res.Status != PromptStatus.OK
                ? new List<ObjectId>()
                : FilterValidIds(res.Value.GetObjectIds(), db);
        }

        // === КАРТОЧКА =============================================================

        [CommandMethod("NZ_EN_KARTA", CommandFlags.Modal)]
        public void EnPoleCard() => ErrorLog.Run("Карточка опоры", delegate
        {
            if (App.IsConsole)
                return;
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;
            var s = ProjectSettings.Load(db);

            var ids = SelectPoleObjects(ed, db, "\nВыберите опоры:");
            if (ids.Count == 0)
            {
                Report("Опоры не выбраны.");
                return;
            }

            EnPoleRecord first;
            KlLineRecord kl;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The first selected pole supplies the values shown in the dialog and copied to
                // all the others.
                first = PoleLayout.ReadPole(tr, ids[0]);
                kl = CableLayout.ReadLine(tr, first.LineId);
                tr.Commit();
            }

            bool single = ids.Count == 1;
            // The selection count is passed so the dialog knows how many poles the edit covers.
            if (!ShowPoleDialog(first, ids.Count, kl, s))
                return;
            // The accepted values become the template for the next placement command.
            _enTemplate = ClonePole(first);

            using (var tr = db.TransactionManager.StartTransaction())
            {
                foreach (var id in ids)
                {
                    var d = PoleLayout.ReadPole(tr, id);
                    if (d != null)
                    {
                        d.Series = first.Series;
                        d.HeightM = first.HeightM;
                        d.Bracket = first.Bracket;
                        d.Foundation = first.Foundation;
                        d.Panel = first.Panel;
                        d.LampW = first.LampW;
                        d.CosPhi = first.CosPhi;
                        d.RiseM = first.RiseM;
                        d.Lamp = first.Lamp;
                        d.LampWManual = first.LampWManual;
                        d.CosManual = first.CosManual;
                        d.LampInfo = first.LampInfo;
                        // Number, phase and phase lock are written only when a single pole was
                        // edited; with several poles they keep their own values and only the
                        // design fields are aligned.
                        if (single)
                        {
                            d.Number = first.Number;
                            d.Phase = first.Phase;
                            d.PhaseLock = first.PhaseLock;
                        }
                        PoleLayout.Update(db, tr, d);
                    }
                }
                tr.Commit();
            }
            SyncProject(db, s);
            ed.UpdateScreen();
            // The lamp mark is appended to the message only when lamp info is set.
            var L = first.LampInfo;
            string ls = L != null ? ", " + L.Mark : "";
            string dok;
            if (single)
                dok = "Опора " + first.Number + ": " + first.Mark + ", светильников: " + first.Lamps + ls + ".";
            else
                dok = "Опоры приведены к марке " + first.Mark + ls + ": изменено опор " + ids.Count + ".";
            App.Message(dok);
        });

        // === СТОРОНА ==============================================================

        [CommandMethod("NZ_EN_STORONA", CommandFlags.Modal)]
        public void EnSide() => ErrorLog.Run("Сторона опоры", delegate
        {
            if (App.IsConsole)
                return;
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            var ids = SelectPoleObjects(ed, db, "\nВыберите опоры:");
            if (ids.Count == 0)
            {
                Report("Опоры не выбраны.");
                return;
            }
            var pr = ed.GetPoint(new PromptPointOptions("\nУкажите точку, в сторону которой развернуть опоры: "));
            if (pr.Status != PromptStatus.OK)
                return;
            // Точка — в текущей пользовательской системе координат: выноска на глаз видна в ней.
            Point3d p = pr.Value.TransformBy(ed.CurrentUserCoordinateSystem);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                foreach (var id in ids)
                {
                    var d = PoleLayout.ReadPole(tr, id);
                    if (d != null)
                    {
                        // Each pole's rotation is recomputed from its own line and the picked
                        // point, so poles on different zones can turn differently.
                        d.Rotation = GetPoleLineAngle(tr, d, p);
                        PoleLayout.Update(db, tr, d);
                    }
                }
                tr.Commit();
            }
            ed.UpdateScreen();
            // The count reported is the number of selected objects.
            App.Message("Развёрнуто опор: " + ids.Count + ".");
        });
    }
}
