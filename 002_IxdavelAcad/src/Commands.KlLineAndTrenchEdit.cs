/*
 * Commands for editing cable lines, trenches and crossing marks, and for refreshing labels, in an
 * AutoCAD drawing. Each command loads the project settings, resolves its target from the
 * pre-selection or a prompt, and reads that object inside its own transaction. It then shows a
 * dialog, except in console mode where the dialog is skipped, and writes the record back. A
 * transaction is committed only after the edit is confirmed, so any early return leaves the
 * drawing unchanged. Layer sync and messages run after the commit.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Kl;
using System;
using System.Collections.Generic;
using System.Linq;
using Exception = System.Exception;

namespace Ixdavel.Acad
{
	public partial class Commands
	{
		#region Команды: линия, траншея, подписи, список

		/// <summary>
		/// Resolves one target in stages: the pre-selection or a pick, then a crossing mark, then
		/// candidates under the cursor, then a choice between the line and its trenches. It ends by
		/// editing a trench or a line.
		/// </summary>
		void EditKlSelection()
		{
			Document doc = Doc!;
			Editor ed = doc.Editor;
			Database db = doc.Database;
			ProjectSettings set = ProjectSettings.Load(db);
			EnsureLabelBlock(db);
			ObjectId id = ObjectId.Null;
			// Holds a point that, if present, limits the later search to candidates under the
			// cursor. A null value sends the user to the line/trench chooser instead.
			Point3d? at = CursorWatch.Take(db);
			PromptSelectionResult pre = ed.SelectImplied();
			if (pre.Status == PromptStatus.OK && pre.Value.Count > 1)
			{
				// A non-null result ends the command, and an empty string ends it silently. A null
				// result falls through, and since more than one object is selected the user is
				// then prompted for one.
				if (SetManualFlags(db, set, pre.Value.GetObjectIds(), null, null) is string why)
				{
					if (why.Length > 0) Report(why);
					return;
				}
			}
			if (pre.Status == PromptStatus.OK && pre.Value.Count == 1) id = pre.Value.GetObjectIds()[0];
			if (id.IsNull)
			{
				PromptEntityOptions opt = new PromptEntityOptions("\nВыберите линию кабеля, покрытую колодцем:");
				opt.SetRejectMessage("\nНужно выбрать линию кабеля. ");
				opt.AddAllowedClass(typeof(Polyline), true);
				opt.AddAllowedClass(typeof(BlockReference), true);
				PromptEntityResult res = ed.GetEntity(opt);
				if (res.Status != PromptStatus.OK) return;
				id = res.ObjectId;
				// The picked point is converted from UCS to world coordinates and replaces any
				// stored cursor point.
				at = res.PickedPoint.TransformBy(ed.CurrentUserCoordinateSystem);
			}
			// If the object is not a crossing mark, this transaction is disposed uncommitted and
			// only serves as a read.
			using (Transaction trX = db.TransactionManager.StartTransaction())
			{
				CrossingRecord? line = CrossingMarks.Read(trX, id);
				if (line != null)
				{
					Ixdavel.Core.Kl.CrossingCatalog? cat = CableLayout.Reference.Crossings;
					if (cat == null)
					{
						Report("Справочник колодцев недоступен.");
						return;
					}
					string layout = string.Join(", ", line.Lines.Select(x => CableLayout.ReadLine(trX, x)).Where(k => k != null).Select(DelegateCache.Instance.NameOf));
					// The pipe length is measured before the dialog so it can be compared with the
					// value after editing.
					double geom = CrossingMarks.PipeLengthM(line);
					List<LayingMark> was = line.Lines
						.Select(x => CableLayout.ReadLine(trX, x))
						.Where(k => k != null)
						.SelectMany(k => k!.Laying)
						.Where(m => LayingKinds.InPipe(m.Kind))
						.ToList();
					// With a pipe, the reserve is reset to the largest reserve among in-pipe
					// laying marks of the covered lines. For example, reserves 2 and 5 give 5.
					if (line.Pipe && was.Count > 0) line.Reserve = was.Max(m => m.Reserve);
					if (!App.IsConsole && Modal.Show(new CrossingWindow(line, cat, CableLayout.Reference.Pipes, layout,
						    false, line.Lines.Sum(x => CableLayout.ReadLine(trX, x)?.Cables(CableLayout.Reference) ?? 0))) != true) return;
					CrossingMarks.Write(db, trX, line, set);
					// The flag is true only when the measured length was positive and the dialog
					// left the pipe length unchanged within 1e-6.
					CrossingMarks.ApplyPipe(db, trX, line, set, geom > 0 && Math.Abs(CrossingMarks.PipeLengthM(line) - geom) < 1e-6, !App.IsConsole);
					CrossingMarks.RefreshLeader(db, trX, line, set);
					trX.Commit();
					SyncDrawingLayers(db, set);
					App.Message($"Колодец № {line.Number} отмечен.");
					return;
				}
			}
			if (!App.IsConsole && at is { } pick)
			{
				List<(string, ObjectId)> ghosts;
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					Polyline? gl = tr.GetObject(id, OpenMode.ForRead) as Polyline;
					// The distance is measured in the polyline's elevation plane. The tolerance is
					// the larger of 3 m in drawing units and the drawing scale. For example, with
					// 0.001 m per unit, 3 m is 3000 units.
					bool near = gl is { Length: > 0 } &&
						new Point3d(pick.X, pick.Y, gl.Elevation).DistanceTo(
							gl.GetClosestPointTo(new Point3d(pick.X, pick.Y, gl.Elevation), false)) <=
						Math.Max(3 / (set.MetersPerUnit ?? 1), ComputeDrawingScale(ed));
					ghosts = near ? FindTrenchCandidates(db, tr, set, id, pick) : [];
					// A pick away from the line clears the point, so the chooser below runs
					// instead.
					if (!near) at = null;
					tr.Commit();
				}
				// With one or no candidate, the object keeps its current value and no prompt
				// appears. A cancelled prompt ends the command.
				if (ghosts.Count > 1)
				{
					int? gi = ChooseOption("Колодец", "Несколько колодцев под курсором — выберите нужный:",
						"Выбрать", ghosts.Select((g, i) => (g.Item1, i)).ToList(), null);
					if (gi == null) return;
					id = ghosts[gi.Value].Item2;
				}
			}
			if (!App.IsConsole && at == null)
			{
				var vars = new List<(string, int)>();
				var keys = new List<ObjectId>();
				// The vars and keys lists grow together, so an option index chosen from vars maps
				// back to keys. Repeated ids are skipped.
				void AddUniqueOption(ObjectId key, string text)
				{
					if (keys.Contains(key)) return;
					keys.Add(key);
					vars.Add((text, vars.Count));
				}
				using (Transaction sc = db.TransactionManager.StartTransaction())
				{
					List<TrenchRecord> all = CableLayout.AllTrenches(db, sc, set);
					// For a line, this collects every trench that lists it as a member. For a
					// trench, it is that trench alone.
					List<TrenchRecord> olds = CableLayout.ReadTrench(sc, id) == null
						? all.Where(x => x.Members.Contains(id)).ToList()
						: [all.First(x => x.Id == id)];
					List<KlLineRecord> tops = CableLayout.ReadLine(sc, id) != null
						? KlStack.OnTop(db, sc, id, set)
						: [];
					// Since && binds tighter than ||, a menu is built when the trenches hold more
					// members than the picked object itself, or when other lines lie on top. A
					// line alone in its trench, with nothing on top, gives no menu.
					if (olds.Count > 0 && olds.Sum(x => x.Members.Count) > (CableLayout.ReadTrench(sc, id) == null ? 1 : 0) || tops.Count > 0)
					{
						if (CableLayout.ReadLine(sc, id) is { } own) AddUniqueOption(id, "Линия " + own.Name + " — " + own.CableText(CableLayout.Reference));
						// The plan is built only when trench sections are enabled, so that
						// TrenchShown can name the trenches.
						KlPlan? pl = set.TrenchSections ? CableLayout.Plan(db, sc, set) : null;
						foreach (TrenchRecord old in olds)
						{
							AddUniqueOption(old.Id, $"Трасса {(pl != null ? CableLayout.TrenchShown(pl, old) : old.Name)} (линий: {old.Members.Count})");
							foreach (ObjectId mid in old.Members)
								if (CableLayout.ReadLine(sc, mid) is { } il) AddUniqueOption(mid, "Линия " + il.Name + " — " + il.CableText(CableLayout.Reference));
						}
						foreach (KlLineRecord topped in tops) AddUniqueOption(topped.Id, $"Линия {topped.Name} — {topped.CableText(CableLayout.Reference)} (п. ПУЭ 2.3.85)");
					}
					sc.Commit();
				}
				// A single option edits it directly without asking.
				if (vars.Count > 1)
				{
					int? vi = ChooseOption("Колодец", "Какую линию этот колодец покрывает:", "Выбрать", vars, null);
					if (vi == null) return;
					id = keys[vi.Value];
				}
			}
			using Transaction tr2 = db.TransactionManager.StartTransaction();
			TrenchRecord? tr3 = CableLayout.ReadTrench(tr2, id);
			if (tr3 != null)
			{
				// The length is refreshed from the polyline before the dialog. For example, 125
				// units at 0.2 m per unit gives 25 m.
				tr3.LengthM = ((Polyline)tr2.GetObject(id, OpenMode.ForRead)).Length *
				              (set.MetersPerUnit ?? 1);
				// When the flag is set, the members are laid on the axis and the names they return
				// are reported.
				if (EditTrench(tr2, tr3, out bool want))
				{
					CableLayout.WriteTrench(tr2, tr3, false);
					List<string> ret = want ? CableLayout.LayMembersOnAxis(tr2, tr3, set) : new List<string>();
					// A label failure is logged but does not stop the commit.
					try { CableLayout.UpdateLabels(db, tr2, set, false); }
					catch (Exception e) { ErrorLog.Note(e, "подпись после правки трассы", "Kl"); }
					// The name is taken before the commit while the transaction is still open.
					string trenchName = CableLayout.TrenchShown(db, tr2, set, tr3);
					tr2.Commit();
					App.Message("Траншея " + trenchName + " записана." + (ret.Count > 0 ? " Уложены по ВОЛС: " + string.Join(", ", ret) + "." : ""));
					if (ret.Count > 0) Report($"Траншея {trenchName}: ВОЛС {string.Join(", ", ret)} уложены по свойству ВОЛС в значение ВОЛС приказа 339 п. 30б — проверьте разводку ТА.");
				}
				return;
			}
			KlLineRecord? kl = CableLayout.ReadLine(tr2, id);
			if (kl != null)
			{
				KlPlan pl = CableLayout.Plan(db, tr2, set);
				// The plan's copy of the line is preferred, and its layout length is passed, or 0
				// if the line has none.
				KlLineRecord shown = pl.Line(id) ?? kl;
				LineLayout? split = pl.Layout.TryGetValue(id, out LineLayout? lay) ? lay : null;
				if (EditLineSettings(db, tr2, shown, split?.LengthM ?? 0, set, pl))
				{
					CommitLine(db, tr2, shown, set);
					tr2.Commit();
					SyncDrawingLayers(db, set);
					App.Message($"Линия {shown.Name} записана: {shown.CableText(CableLayout.Reference)}.");
				}
				return;
			}
			Report("Линия не распознана: нужно выбрать линию кабеля либо линию траншеи.");
		}

		/// <summary>
		/// UsePickSet lets SelectImplied see objects selected before the command started.
		/// </summary>
		[CommandMethod("NZ_KL_TRANSHEYA_LINII", CommandFlags.UsePickSet)]
		public void KlLineTrench() => ErrorLog.Run("траншея по линиям", EditLineTrench);

		void EditLineTrench()
		{
			Document doc = Doc!;
			Editor ed = doc.Editor;
			Database db = doc.Database;
			ProjectSettings set = ProjectSettings.Load(db);
			ObjectId id = ObjectId.Null;
			PromptSelectionResult pre = ed.SelectImplied();
			if (pre.Status == PromptStatus.OK && pre.Value.Count == 1) id = pre.Value.GetObjectIds()[0];
			if (id.IsNull)
			{
				PromptEntityOptions opt = new PromptEntityOptions("\nКакая трасса ложится в траншею (вместе с кабелями):");
				opt.SetRejectMessage("\nНужно выбрать трассу кабеля или линию траншеи. ");
				opt.AddAllowedClass(typeof(Polyline), true);
				PromptEntityResult res = ed.GetEntity(opt);
				if (res.Status != PromptStatus.OK) return;
				id = res.ObjectId;
			}
			// A true value edits the line's own trench settings, and false edits an existing
			// trench record. In console mode the choice is skipped, so a line always keeps its own
			// trench.
			bool fresh = true;
			using (Transaction qr = db.TransactionManager.StartTransaction())
			{
				if (CableLayout.ReadTrench(qr, id) != null) fresh = false;
				else if (CableLayout.ReadLine(qr, id) is { } own)
				{
					List<TrenchRecord> near = CableLayout.AllTrenches(db, qr, set).Where(x => x.Members.Contains(id)).ToList();
					if (near.Count > 0 && !App.IsConsole)
					{
						var alts = new List<(string, int)> { ("Траншея линии " + own.Name + " — отдельная", 0) };
						KlPlan? tap = set.TrenchSections ? CableLayout.Plan(db, qr, set) : null;
						for (int i = 0; i < near.Count; i++)
						{
							alts.Add(($"В траншею {(tap != null ? CableLayout.TrenchShown(tap, near[i]) : near[i].Name)} (линий: {near[i].Members.Count})", i + 1));
						}
						int? pick = ChooseOption("Траншея по линиям", "Трассы вдоль линии " + own.Name + " уже в траншеях.\nВыберите — отдельная своя или в какую подсыпать:", "В эту", alts, null);
						if (pick == null) return;
						// Option 0 keeps a separate trench, and option i+1 maps to near[i].
						if (pick.Value > 0) { id = near[pick.Value - 1].Id; fresh = false; }
					}
				}
				else { Report("Линия не распознана: нужно выбрать линию кабеля либо линию траншеи."); return; }
				qr.Commit();
			}
			using Transaction tr = db.TransactionManager.StartTransaction();
			if (!fresh)
			{
				TrenchRecord? tren = CableLayout.ReadTrench(tr, id);
				if (tren == null) return;
				tren.LengthM = ((Polyline)tr.GetObject(id, OpenMode.ForRead)).Length *
				               (set.MetersPerUnit ?? 1);
				if (!EditTrench(tr, tren, out bool want)) return;
				CableLayout.WriteTrench(tr, tren, false);
				List<string> ret = want ? CableLayout.LayMembersOnAxis(tr, tren, set) : new List<string>();
				try { CableLayout.UpdateLabels(db, tr, set, false); }
				catch (Exception e) { ErrorLog.Note(e, "подпись после правки трассы", "Kl"); }
				string trenchName = CableLayout.TrenchShown(db, tr, set, tren);
				tr.Commit();
				App.Message($"Траншея {trenchName} записана: {tren.Settings.Summary(set, CableLayout.Reference.Norms)}." + (ret.Count > 0 ? " Уложены по ВОЛС: " + string.Join(", ", ret) + "." : ""));
			}
			else
			{
				KlLineRecord? l = CableLayout.ReadLine(tr, id);
				if (l == null) return;
				KlPlan pl = CableLayout.Plan(db, tr, set);
				KlLineRecord shown = pl.Line(id) ?? l;
				// Sums the lengths of plan segments that carry a cable whose LineId is this line's
				// handle.
				double run = pl.Segments.Where(s => s.Cables.Any(c => c.LineId == CableLayout.HandleOf(id))).Sum(s => s.LengthM);
				// The dialog edits a clone, so cancelling leaves the line's settings untouched.
				TrenchSettings ts = shown.Own.Clone();
				if (!App.IsConsole &&
				    Modal.Show(new TrenchWindow(ts, CableLayout.Reference.Norms,
					    "Траншея линии " + shown.Name, "Длина участка линии" + (run > 0 ? ": " + App.Num(run, "0.#") + " м" : "") + ".", null, run, null, true)) !=
				    true) return;
				shown.Own = ts;
				CommitLine(db, tr, shown, set);
				tr.Commit();
				SyncDrawingLayers(db, set);
				App.Message($"Траншея по линии {shown.Name} записана: {shown.Own.Summary(set, CableLayout.Reference.Norms)}.");
			}
		}

		[CommandMethod("NZ_KL_PODPISI")]
		public void KlLabels() => ErrorLog.Run("обновление подписей", UpdateLabelsCommand);

		void UpdateLabelsCommand()
		{
			Document doc = Doc!;
			Database db = doc.Database;
			ProjectSettings set = ProjectSettings.Load(db);
			// Nothing is done unless the drawing-unit scale is available.
			if (!EnsureMetersPerUnit(set)) return;
			EnsureLabelBlock(db);
			ICollection<string>? what = null;
			if (!App.IsConsole)
			{
				var win = new LabelsWindow();
				if (Modal.Show(win) != true) return;
				what = win.What;
			}
			SyncDrawingLayers(db, set);
			(int borders, int areas, int renumbers) labelChanges;
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				// In console mode the filter stays null, since the dialog that sets it is skipped.
				labelChanges = CableLayout.UpdateLabels(db, tr, set, createNew: true, what: what);
				// In console mode, an environment variable can switch label masks on before they
				// are synced.
				if (App.IsConsole && Environment.GetEnvironmentVariable("NZ_KL_LABEL_MASKS") == "1") set.LabelMasks = true;
				LabelMasks.Sync(db, tr, set);
				tr.Commit();
			}
			// Reports the three change counts, or that nothing changed when their sum is zero.
			Report(labelChanges.borders + labelChanges.areas + labelChanges.renumbers != 0
				? $"Подписи обновлены: границы — {labelChanges.borders}, числа — {labelChanges.areas}, нумерация — {labelChanges.renumbers}."
				: "Подписи актуальны — менять нечего.");
		}

		static void ZoomToExtents(Editor ed, Extents3d ext)
		{
			using ViewTableRecord view = ed.GetCurrentView();
			// Builds the view-to-world matrix from the target, direction and twist. Its inverse
			// brings the extents into the view's plane, where width and height are measured.
			Matrix3d toWorld = Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) *
			                   Matrix3d.Displacement(view.Target - Point3d.Origin) *
			                   Matrix3d.PlaneToWorld(view.ViewDirection);
			ext.TransformBy(toWorld.Inverse());
			double w = ext.MaxPoint.X - ext.MinPoint.X;
			double h = ext.MaxPoint.Y - ext.MinPoint.Y;
			double ratio = view.Height > 0 ? view.Width / view.Height : 1.5;
			// Fits the larger of h and w/ratio, then adds a 30% margin. For example, w=300, h=100
			// and ratio 1.5 give a height of 260 and a width of 390.
			double height = Math.Max(h, w / ratio) * 1.3;
			// Degenerate extents leave the view as it is.
			if (height <= 0) return;
			view.Height = height;
			view.Width = height * ratio;
			view.CenterPoint = new Point2d((ext.MinPoint.X + ext.MaxPoint.X) / 2, (ext.MinPoint.Y + ext.MaxPoint.Y) / 2);
			ed.SetCurrentView(view);
		}

		[CommandMethod("NZ_KL_SPISOK")]
		public void KlList() => ErrorLog.Run("список линий", ShowLineList);

		#endregion
	}
}
