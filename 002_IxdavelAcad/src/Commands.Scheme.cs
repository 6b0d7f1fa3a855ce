/*
 * Adds AutoCAD commands for overhead pole networks: span dimensions along a network, outdoor lamp
 * placement and editing, scheme tables built from network calculations, and extending a line with
 * new poles on the added section. Each command method runs its body through ErrorLog.Run and loads
 * ProjectSettings from the drawing database. User prompts and dialogs happen outside transactions,
 * and database work runs in short transactions that are committed before SyncProject or a screen
 * update. Line and pole records come from PoleLayout and CableLayout. The other helpers do the
 * per-command work, such as lamp label defaults, table flattening, vertex appending and pole
 * placement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        // РАЗМЕРЫ — рисует размеры над каждым пролётом сети опор указанной линии.
        [CommandMethod("NZ_EN_RAZMERY", CommandFlags.UsePickSet)]
        public void EnDimsCommand()
        {
            ErrorLog.Run("Размеры пролётов", () =>
            {
                Document doc = Doc;
                Editor ed = doc.Editor;
                Database db = doc.Database;
                ProjectSettings s = ProjectSettings.Load(db);
                // Span lengths are computed in meters, so the command stops when
                // EnsureMetersPerUnit does not succeed.
                if (!EnsureMetersPerUnit(s)) return;

                ObjectId lineId = PickLineObject(ed, db, "Укажите линию для размеров пролётов: ");
                if (lineId.IsNull) return;

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    List<KlLineRecord> lines = PoleLayout.AllLines(db, tr);
                    List<EnPoleRecord> poles = PoleLayout.AllPoles(db, tr);
                    // The picked polyline must be a known line record; any other object ends the
                    // command silently.
                    KlLineRecord root = lines.FirstOrDefault(l => l.Id == lineId);
                    if (root == null) return;

                    // The dimensions cover the whole pole network connected to the picked line,
                    // not only that line, so spans are gathered from every line in the net.
                    List<KlLineRecord> net = EnDims.NetOf(tr, lines, root, poles, s);
                    var spans = net.SelectMany(l => EnDims.Spans(tr, l, poles, s)).ToList();
                    if (spans.Count == 0)
                    {
                        Report("На линии " + root.Name + " нет пролётов (проверьте опоры и длину провода).");
                        return;
                    }

                    Polyline pl = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
                    // The jig previews every span at once; a label formatter appending " м" is
                    // passed only when SpanLabels is on, otherwise null.
                    var jig = new SpanDimJig(pl,
                        spans.Select(sp => (sp.StartPoint, sp.EndPoint)).ToList(),
                        s.SpanLabels ? text => text + " м" : null,
                        s.U(s.TextHeightM), Drawing.SpanLabelOffset(s, AcadTools.PolylineMath.MaxWidth(pl)));
                    // Cancelling the drag returns before commit, so the transaction is discarded
                    // and nothing is drawn.
                    if (ed.Drag(jig).Status != PromptStatus.OK) return; // Esc

                    int drawn = 0, unhid = 0;
                    // Hidden dimensions are restored for every line in the net before any new ones
                    // are drawn; both loops use the offset the user chose in the jig.
                    foreach (KlLineRecord l in net) unhid += EnDims.Unhide(db, tr, CableLayout.HandleOf(l.Id));
                    foreach (KlLineRecord l in net) drawn += EnDims.Draw(db, tr, l, poles, s, jig.SignedOffset);
                    tr.Commit();

                    string names = string.Join(", ", net.Select(l => l.Name));
                    // The message names the mode (line plus label, or digits only), the number of
                    // dimensions drawn, and the restored count only when it is above zero.
                    App.Message("РАЗМЕРЫ: " + (s.SpanLabels ? "линия+ОПУ" : "цифры") + ": проставлено " + drawn +
                        " пролётных размеров линий " + names +
                        (unhid > 0 ? "; вернулись экранированные: " + unhid : "") + ".");
                }
            });
        }

        // Снимает размеры пролётов всей сети опор указанной линии.
        [CommandMethod("NZ_EN_RAZMERY_UDALIT", CommandFlags.UsePickSet)]
        public void EnDimsDelete()
        {
            ErrorLog.Run("Снятие размеров пролётов", () =>
            {
                Document doc = Doc;
                Database db = doc.Database;
                // Unlike drawing, removal does not check the meters-per-unit setting.
                ProjectSettings s = ProjectSettings.Load(db);
                ObjectId lineId = PickLineObject(doc.Editor, db, "Укажите линию, чьи размеры снять: ");
                if (lineId.IsNull) return;
                int removed;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    List<KlLineRecord> lines = PoleLayout.AllLines(db, tr);
                    List<EnPoleRecord> poles = PoleLayout.AllPoles(db, tr);
                    // First is used here, so a picked object with no matching line record throws,
                    // and ErrorLog.Run receives the exception.
                    KlLineRecord root = lines.First(l => l.Id == lineId);
                    // Removal covers the whole network found by NetOf, the same set the drawing
                    // command dimensions.
                    removed = EnDims.Remove(db, tr, EnDims.NetOf(tr, lines, root, poles, s));
                    tr.Commit();
                }
                doc.Editor.UpdateScreen();
                Report(removed != 0 ? "Размеры пролётов линий снесены (" + removed + ")."
                                : "На указанной линии размеров нет.");
            });
        }

        // «СВЕТ_ВНЕ» — вывесить прожектор/фонарь: диалог параметров, затем точка и направление.
        [CommandMethod("NZ_EN_SVET_VNE")]
        public void EnOutLamp()
        {
            ErrorLog.Run("Ставка фонаря", () =>
            {
                // The command needs a dialog, so it does nothing in console mode.
                if (App.IsConsole) return;
                Document doc = Doc;
                Editor ed = doc.Editor;
                Database db = doc.Database;
                ProjectSettings s = ProjectSettings.Load(db);
                if (!EnsureMetersPerUnit(s)) return;
                // Новая запись предзаполняется последней вставленной в сессии (без подписи и позиции).
                EnOutLampRecord rec = _outTemplate != null
                    ? new EnOutLampRecord { Lamp = _outTemplate.Lamp, Source = _outTemplate.Source,
                                            HeightM = _outTemplate.HeightM, ArmM = _outTemplate.ArmM,
                                            TiltDeg = _outTemplate.TiltDeg, Note = _outTemplate.Note }
                    : new EnOutLampRecord();
                // The dialog edits rec in place, and on OK the command reads the user's values
                // back from rec.
                if (!Modal.Show(new Ui.EnOutLampWindow(rec, s.Lamps, true,
                        new LampSource { Settings = s }.GetLamps, CreateLampLabelResolver(db))).GetValueOrDefault())
                    return;
                // The accepted record becomes the template for the next new lamp in this session;
                // the copy at the top leaves out Label and Position.
                _outTemplate = rec; // шаблон для следующей новой записи
                SaveLampLabelDefault(db, rec);
                PromptPointResult pr = ed.GetPoint(new PromptPointOptions("Наладьте связку линии: выбором полюса опоры:"));
                if (pr.Status != PromptStatus.OK) return;
                PromptPointResult pr2 = ed.GetPoint(new PromptPointOptions("Направление проекции:") { BasePoint = pr.Value, UseBasePoint = true, UseDashedLine = true });
                if (pr2.Status != PromptStatus.OK) return;
                // Picked points are in the current UCS; transforming them by this matrix gives
                // world coordinates for the stored position and direction.
                Matrix3d invUcs = ed.CurrentUserCoordinateSystem;
                Point3d wp = pr.Value.TransformBy(invUcs);
                Vector3d dirW = pr2.Value.TransformBy(invUcs) - wp;
                // Rotation is the world angle from the first point to the second; if the two
                // points coincide, within 1e-9, the current view angle is used instead.
                EnOutLampRecord toPlace = new EnOutLampRecord
                {
                    Position = wp, Rotation = dirW.Length > 1e-9 ? Math.Atan2(dirW.Y, dirW.X) : AcadTools.DrawingMath.GetViewAngle(db),
                    Lamp = rec.Lamp, Source = rec.Source, HeightM = rec.HeightM, ArmM = rec.ArmM,
                    TiltDeg = rec.TiltDeg, Note = rec.Note, Label = rec.Label,
                };
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    EnOut.Insert(db, tr, toPlace, s);
                    tr.Commit();
                }
                SyncProject(db, s);
                ed.UpdateScreen();
                App.Message("Вывеска " + EnOut.SourceText(toPlace.Source) + " вставлена. По связке ALP: F12/«⟳ Обновить из связки». Изменения записи - F11.");
            });
        }

        /// <summary>Подписи уже стоящих светильников для предзаполнения подписи.</summary>
        private static Func<string, string> CreateLampLabelResolver(Database db)
        {
            // Each call opens its own transaction and only reads; disposing it without Commit
            // aborts it.
            return name =>
            {
                using Transaction tr = db.TransactionManager.StartTransaction();
                return EnOut.LabelDefault(db, tr, name);
            };
        }

        // Запомнить подпись светильника как умолчание проекта; пустую подпись не запоминаем.
        private static void SaveLampLabelDefault(Database db, EnOutLampRecord rec)
        {
            // An empty label is not saved, so an earlier project default is kept.
            if (rec.Label.Length == 0) return;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                EnOut.SetLabelDefault(db, tr, rec.Source, rec.Label);
                tr.Commit();
            }
        }

        // Карточка уже вставленного светильника: из выбора или по указанию объекта.
        [CommandMethod("NZ_EN_SVET_VNE_KARTA", CommandFlags.UsePickSet)]
        public void EnOutLampCard()
        {
            ErrorLog.Run("Карточка фонаря", () =>
            {
                if (App.IsConsole) return;
                Document doc = Doc;
                Editor ed = doc.Editor;
                Database db = doc.Database;
                ProjectSettings s = ProjectSettings.Load(db);
                ObjectId lampId = ObjectId.Null;
                EnOutLampRecord rec;
                // The current pick set is checked first; the first object EnOut.Read recognises as
                // a lamp is used.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in Ui.ContextMenus.SelectedObjects(doc, tr))
                    {
                        if (EnOut.Read(tr, id, null) != null)
                        {
                            lampId = id;
                            break;
                        }
                    }
                    tr.Commit();
                }
                // When nothing in the selection is a lamp, the user is asked to pick an object.
                if (lampId.IsNull)
                {
                    PromptEntityResult per = ed.GetEntity(new PromptEntityOptions("Выберите фонарь: "));
                    if (per.Status != PromptStatus.OK) return;
                    lampId = per.ObjectId;
                }
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The record is read again, because a prompted object may not be a lamp; rec
                    // stays null in that case.
                    rec = EnOut.Read(tr, lampId, null);
                    tr.Commit();
                }
                if (rec == null)
                {
                    Report("Выбранный объект не является фонарём.");
                    return;
                }
                // Existing-lamp mode: rec is edited in place and written back with EnOut.Update
                // only when the dialog returns true.
                if (!Modal.Show(new Ui.EnOutLampWindow(rec, s.Lamps, false,
                        new LampSource { Settings = s }.GetLamps, CreateLampLabelResolver(db))).GetValueOrDefault())
                    return;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    EnOut.Update(tr, rec);
                    tr.Commit();
                }
                SaveLampLabelDefault(db, rec);
                SyncProject(db, s);
                ed.UpdateScreen();
            });
        }

        // Ширины колонок схемы: шапка, затем колонки опор.
        private static double[] BuildSpanProgression(int count)
        {
            // The result has count + 1 entries: the header width SchemeHeadW, then GetPoleWidth(i)
            // for i = 0 … count-1; for count 3 that is head, w0, w1, w2.
            return new[] { SchemeHeadW }.Concat(Enumerable.Range(0, count).Select(GetPoleWidth)).ToArray();
        }

        /// <summary>
        /// Builds one root table whose Composite collects the tables of every calculated network,
        /// with supply taken from EnCalc.SupplyFromLast.
        /// </summary>
        internal static DocTable BuildDocTable(Database db, Transaction tr, ProjectSettings s)
        {
            DocTable table = new DocTable { Title = "Схема ВЛ", FrameTitle = "Схема ВЛ", Composite = new List<DocTable>() };
            foreach (EnNetCalc net in EnCalc.Calculate(db, tr, s, EnCalc.SupplyFromLast(tr)))
            {
                table.Composite.AddRange(EnumerateDocTables(tr, net));
                // Networks where phases were assigned automatically add a warning naming the line
                // and how many poles were affected.
                if (net.AutoPhases.Count > 0)
                    table.Warnings.Add("Линия " + net.Root.Name + ": фазы назначены автоматически у " + net.AutoPhases.Count + " опор.");
            }
            // With no networks, Composite is set to null, so flattening yields only the empty root
            // table.
            if (table.Composite.Count == 0) table.Composite = null;
            return table;
        }

        // Схема линии по расчёту каждой сети опор.
        [CommandMethod("NZ_EN_SHEMA")]
        public void EnSchemeCommand()
        {
            ErrorLog.Run("Схема ВЛ", () =>
            {
                Document doc = Doc;
                Editor ed = doc.Editor;
                Database db = doc.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    ProjectSettings ps = ProjectSettings.Load(db);
                    // The loop draws the table, then every table of its Composite in order.
                    // It ends where Composite is null.
                    foreach (DocTable tb in FlattenDocTables(BuildDocTable(db, tr, ps)))
                    {
                        // The user is asked once per table whether it is stepped, and the answer
                        // is stored on the loaded settings object before that table is drawn.
                        ps.SchemeTableStepped = App.Confirm(tb.FrameTitle + " - выбираем ступенчатую таблицу«Да», оренгенку «Нет».",
                                "Схема ВЛ", showCancel: false);
                        SchTable.Draw(tr, db.CurrentSpaceId, tb, ps.TextHeightM);
                    }
                    // All tables are drawn into the current space in one transaction and committed
                    // together.
                    tr.Commit();
                    ed.UpdateScreen();
                    Report("Схема построена.");
                }
            });
        }

        private static IEnumerable<DocTable> FlattenDocTables(DocTable tb)
        {
            // Walks the tree depth-first in pre-order: a node comes before its children, and
            // children keep their list order; a null input yields nothing.
            if (tb == null) yield break;
            yield return tb;
            if (tb.Composite == null) yield break;
            foreach (DocTable child in tb.Composite)
                foreach (DocTable d in FlattenDocTables(child))
                    yield return d;
        }

        internal static bool IsOpenEndNear(Transaction t, KlLineRecord l, Point3d p, double tol)
        {
            // A line whose end is already bound to something never counts as having an open end.
            if (!l.EndId.IsNull) return false;
            Polyline pl = t.GetObject(l.Id, OpenMode.ForRead) as Polyline;
            // p is moved to the polyline's elevation, so only the plan distance to the end point
            // is compared with tol, which is in drawing units.
            return pl != null && pl.EndPoint.DistanceTo(new Point3d(p.X, p.Y, pl.Elevation)) <= tol;
        }

        internal static double AddVerticesAndBindSpan(Database db, Transaction tr, KlLineRecord line,
            IList<Point3d> poles, ProjectSettings s, out List<string> warn)
        {
            Polyline pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForWrite);
            // The returned value is the line length in meters before any vertex is added; an unset
            // MetersPerUnit counts as 1.
            double mpu = pl.Length * s.MetersPerUnit.GetValueOrDefault(1);
            double? width = null;
            // The width is read inside a try, so a polyline whose constant width cannot be read
            // keeps null here and its width is left unchanged.
            try { width = pl.ConstantWidth; } catch { }
            foreach (Point3d poleXY in poles)
            {
                Point2d end = pl.GetPoint2dAt(pl.NumberOfVertices - 1);
                Point2d p = new Point2d(poleXY.X, poleXY.Y);
                // A point equal to the current last vertex, within 1e-9, is skipped, so repeated
                // points never add zero-length segments.
                if (p.GetDistanceTo(end) <= 1e-9) continue;
                // New vertices get zero bulge and zero widths; the constant width read earlier is
                // applied again below.
                pl.AddVertexAt(pl.NumberOfVertices, p, 0, 0, 0);
            }
            if (width != null) pl.ConstantWidth = width.Value;
            // The ends are rebound after the geometry changes, and the line record is then written
            // back; any binding warnings go to the caller.
            warn = CableLayout.BindEnds(db, tr, pl, line, s, true);
            CableLayout.WriteLine(tr, line);
            return mpu;
        }

        internal static List<EnPoleRecord> PlacePolesAlongLine(Database db, Transaction tr, KlLineRecord line,
            EnPoleRecord first, double spanM, double lpsM, ProjectSettings s)
        {
            List<EnPoleRecord> list = new List<EnPoleRecord>();
            PoleWalkState walk = default(PoleWalkState);
            walk.pl = (Polyline)tr.GetObject(line.Id, OpenMode.ForRead);
            walk.MmPerUnit = s.MetersPerUnit.GetValueOrDefault(1);
            // remain is the length in meters past lpsM, the part where new poles go; in
            // DrawNewSpan lpsM is the length before the extension.
            double remain = walk.pl.Length * walk.MmPerUnit - lpsM;
            // Nothing is placed when the new part is 0.5 m or shorter, or when the step is not
            // positive.
            if (remain <= 0.5 || spanM <= 0) return list;
            Vector3d right = TangentAtDistance(lpsM, ref walk);
            Vector3d fdir = new Vector3d(Math.Cos(first.Rotation), Math.Sin(first.Rotation), 0);
            // The sign of the cross product between the tangent at lpsM and the first pole's
            // facing picks which side of the line the new poles face, matching the first pole.
            double dir = right.X * fdir.Y - right.Y * fdir.X >= 0 ? 1 : -1;
            List<double> occupied = PoleLayout.PolesOn(tr, line, PoleLayout.AllPoles(db, tr), s)
                .Select(x => x.Item2).ToList();
            // The new part is split into n equal spans no longer than spanM: remain 60 m with
            // spanM 25 gives ceil(2.4) = 3 poles at +20, +40 and +60 m; the 1e-9 keeps an exact
            // 50/25 at 2.
            int n = Math.Max(1, (int)Math.Ceiling(remain / spanM - 1e-9));
            string phase = first.Phase;
            for (int i = 1; i <= n; i++)
            {
                NearTargetFilter near = new NearTargetFilter { Target = lpsM + remain * i / n };
                // Targets reported as near an existing pole on the line are skipped, and the
                // remaining targets keep their positions.
                if (occupied.Any(near.IsNearTarget)) continue;
                double m = near.Target;
                // The distance in meters is converted to drawing units and clamped to the polyline
                // length before the point is taken.
                Point3d at = walk.pl.GetPointAtDist(Math.Max(0, Math.Min(walk.pl.Length, m / walk.MmPerUnit)));
                Vector3d right2 = TangentAtDistance(m, ref walk);
                Vector3d n0 = right2.GetNormal();
                // The normal is the tangent turned 90° counterclockwise, flipped by dir, and it
                // sets the new pole's rotation.
                Vector3d normal = new Vector3d(-n0.Y, n0.X, 0) * dir;
                EnPoleRecord created = InsertPole(db, tr, first, at, Math.Atan2(normal.Y, normal.X), line.Id, s);
                // Only A, B or C phases rotate A→B→C→A per new pole; the pole is read again, given
                // the next phase with the lock cleared, and saved.
                if (phase == PoleLayout.PhaseA || phase == PoleLayout.PhaseB || phase == PoleLayout.PhaseC)
                {
                    phase = phase == PoleLayout.PhaseA ? PoleLayout.PhaseB : phase == PoleLayout.PhaseB ? PoleLayout.PhaseC : PoleLayout.PhaseA;
                    EnPoleRecord again = PoleLayout.ReadPole(tr, created.Id);
                    if (again != null) { again.Phase = phase; again.PhaseLock = false; PoleLayout.Update(db, tr, again); }
                }
                list.Add(created);
            }
            // Poles on the line are renumbered after placement, so new poles get numbers in line
            // order.
            PoleLayout.Renumber(db, tr, line, s);
            return list;
        }

        // Продолжение линии: добор точек, привязка концов и, для ВЛ, расстановка опор
        // по новому участку шагом последнего пролёта (или последнего шага, или 25 м).
        private void DrawNewSpan(ObjectId lineId, IList<Point3d> extra)
        {
            Document doc = Doc;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            ProjectSettings s = ProjectSettings.Load(db);
            KlLineRecord line;
            Point3d probe;
            bool isEnLine;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                line = CableLayout.ReadLine(tr, lineId);
                isEnLine = PoleLayout.IsLine(line);
                probe = ((Polyline)tr.GetObject(lineId, OpenMode.ForRead)).EndPoint;
                tr.Commit();
            }
            // A line whose end is already bound to a pole cannot be extended; the message names
            // that terminal.
            if (!line.EndId.IsNull)
            {
                string txt;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    txt = CableLayout.TerminalText(tr, line.EndId, "");
                    tr.Commit();
                }
                Report("Конец полилинии " + line.Name + " уже указывает на опору " + txt + " и не может быть переприведён.");
                return;
            }
            List<Point3d> pts = extra != null ? extra.ToList() : null;
            if (pts == null)
            {
                List<Point3d> picked = CollectRoutePoints(ed, s, probe, "\nСледующая точка линии " + line.Name + ": ",
                    null, null, "Продолжение " + line.Name, (short)(isEnLine ? 2 : 6), null, null);
                // Interactive picking starts at the current end point, and the first point of the
                // returned list is dropped; cancelling yields null.
                pts = picked == null ? null : picked.Skip(1).ToList();
            }
            if (pts == null || pts.Count == 0) return;

            double before;
            List<string> warnExisting;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // before holds the length in meters before the extension, and it is later passed
                // as the start distance for pole placement.
                before = AddVerticesAndBindSpan(db, tr, CableLayout.ReadLine(tr, lineId), pts, s, out warnExisting);
                tr.Commit();
            }
            // Pole lines get a full project sync; other lines only refresh drawing layers.
            if (isEnLine) SyncProject(db, s);
            else SyncDrawingLayers(db, s);
            double total;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The new length is read after the sync, and the difference from before is
                // reported as the added length.
                total = ((Polyline)tr.GetObject(lineId, OpenMode.ForRead)).Length * s.MetersPerUnit.GetValueOrDefault(1);
                tr.Commit();
            }
            string head = "Линия " + line.Name + ": добавлено " + App.Num(total - before, "0.0") + " м (было " +
                App.Num(before, "0.0") + " м, стало " + App.Num(total, "0.0") + " м)" +
                (warnExisting.Count > 0 ? ". Предупреждения: " + string.Join("; ", warnExisting) + "" : "");
            // Non-pole lines end here with only the length report.
            if (!isEnLine)
            {
                Report(head + ".");
                return;
            }
            EnPoleRecord last;
            double lastSpan;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var sws = PoleLayout.PolesOn(tr, CableLayout.ReadLine(tr, lineId), PoleLayout.AllPoles(db, tr), s).OrderBy(x => x.Item2).ToList();
                // Poles are ordered by distance along the line, so the last entry is the farthest
                // pole and serves as the template.
                last = sws.Count > 0 ? sws[sws.Count - 1].Item1 : null;
                // The step is the gap between the last two poles; with fewer than two, the
                // session's last step is used if positive, otherwise 25 m.
                lastSpan = sws.Count > 1 ? sws[sws.Count - 1].Item2 - sws[sws.Count - 2].Item2
                         : _enLastStepM > 0 ? _enLastStepM : 25;
                tr.Commit();
            }
            if (last == null)
            {
                Report(head + ". Опор на линии нет — расстановка пропущена.");
                return;
            }
            // In console mode poles are placed without asking.
            bool place = App.IsConsole || Confirm(head + ".\nПоследняя опора №" + last.Number + " (" + last.Mark +
                "), пролёт " + App.Num(lastSpan, "0.0") + " м." + "\nРасставить опоры на новом участке?");
            if (!place)
            {
                Report(head + ". Опоры не расставлены.");
                return;
            }
            int count;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Placement starts at before, so poles go only on the newly added section.
                count = PlacePolesAlongLine(db, tr, CableLayout.ReadLine(tr, lineId), last, lastSpan, before, s).Count;
                tr.Commit();
            }
            SyncProject(db, s);
            ed.UpdateScreen();
            Report(head + ". Поставлено опор: " + count + " (" + last.Mark + ", шаг " + App.Num(lastSpan, "0.0") + " м).");
        }
    }
}
