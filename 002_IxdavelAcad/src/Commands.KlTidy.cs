using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Texts = global::App.Text.StringTable;
using Exception = System.Exception;

namespace Ixdavel.Acad;

public partial class Commands
{
	/// <summary>
	/// Joins the lines to the trench of the longest one, preferring the trench with most members,
	/// then the longest. Without such a trench it falls back to measuring the shared span.
	/// </summary>
	private static string ApplyConnectionChanges(Database db, ProjectSettings settings, List<ObjectId> ids)
	{
		List<KlLineRecord> lines;
		TrenchRecord target;
		using (Transaction tr = db.TransactionManager.StartTransaction())
		{
			lines = (from id in ids
				select CableLayout.ReadLine(tr, id) into line
				where line != null
				select line).ToList();
			KlLineRecord lead = (from line in lines
				orderby ((Polyline)tr.GetObject(line.Id, OpenMode.ForRead)).Length descending
				select line).FirstOrDefault();
			target = lead == null ? null : (from t in CableLayout.AllTrenches(db, tr, settings)
				where t.Members.Contains(lead.Id)
				orderby t.Members.Count descending, t.LengthM descending
				select t).FirstOrDefault();
			tr.Commit();
		}
		if (target == null)
		{
			return MeasureSpan(db, settings, ids, false);
		}
		var added = lines.Where(line => !target.Members.Contains(line.Id)).ToList();
		// Every line is already in the target trench.
		if (added.Count == 0)
		{
			return Texts.GetString30();
		}
		return DescribeLayout(db, settings, added, added[0], 0.0, 0.0, target.LengthM, true, target, out _, 1.1, null, null, false, false);
	}

	/// <summary>
	/// Widens [value, value2] over every near pair between the longest line and each other line.
	/// The span in metres is (value2 - value) * MetersPerUnit, with 1.0 when that is unset, e.g. 40
	/// to 95 gives 55.
	/// </summary>
	private static string MeasureSpan(Database db, ProjectSettings settings, List<ObjectId> ids, bool checkPairs)
	{
		KlLineRecord lead;
		List<KlLineRecord> list;
		double value = double.MaxValue;
		double value2 = double.MinValue;
		using (Transaction tr = db.TransactionManager.StartTransaction())
		{
			Polyline GetPolyline(KlLineRecord r) => (Polyline)tr.GetObject(r.Id, OpenMode.ForRead);

			list = (from id in ids
				select CableLayout.ReadLine(tr, id) into line
				where line != null
				select line).ToList();
			// Fewer than two readable lines cannot run together.
			if (list.Count < 2)
			{
				tr.Commit();
				return Texts.GetString30();
			}
			lead = list.OrderByDescending(line => GetPolyline(line).Length).First();
			foreach (KlLineRecord line in list.Where((KlLineRecord line) => line != lead))
			{
				foreach (var (lo, hi) in KlStack.Near(GetPolyline(lead), GetPolyline(line), settings.ToUnits(1.05), settings.ToUnits(0.25), settings.ToUnits(5.0), 0.0))
				{
					value = Math.Min(value, lo);
					value2 = Math.Max(value2, hi);
				}
			}
			tr.Commit();
		}
		// With no near pairs the bounds stay at MaxValue and MinValue, so this also catches that
		// case.
		if (value2 <= value)
		{
			return Texts.GetString30();
		}
		return DescribeLayout(db, settings, list, lead, value, value2, (value2 - value) * settings.MetersPerUnit.GetValueOrDefault(1.0), true, null, out _, 1.1, null, null, checkPairs, false);
	}

	/// <summary>
	/// Each row is a trial: applied, measured, then rolled back by tr.Abort(), so only the row's
	/// DeltaM3, Enabled, Checked and What change. A row that throws is logged and the rest still
	/// run.
	/// </summary>
	internal static void ApplyRows(Database db, ProjectSettings settings, IEnumerable<RowEntry> rows, double baseTotal)
	{
		// A MaxCablesInTrench of zero or less falls back to 6.
		int max = ((CableLayout.Reference.Norms.MaxCablesInTrench > 0) ? CableLayout.Reference.Norms.MaxCablesInTrench : 6);
		List<RowEntry> list = rows.Where((RowEntry cd) => cd.Row.Enabled).ToList();
		SegmentStatistics stats = new SegmentStatistics { DrawingDb = db, Settings = settings, max = max };
		// The baseline is computed only when some row is in section 2, because only those rows are
		// compared against it.
		double num = (list.Any((RowEntry cd) => cd.Row.Section == 2) ? stats.ComputeTotals(out _) : 0.0);
		foreach (RowEntry item in list)
		{
			try
			{
				using Transaction tr = db.TransactionManager.StartTransaction();
				item.Apply();
				SyncDrawingLayers(db, settings);
				item.Row.DeltaM3 = TotalTrenchLength(db, settings) - baseTotal;
				int value = 0;
				double num2 = ((item.Row.Section == 2) ? stats.ComputeTotals(out value) : 0.0);
				tr.Abort();
				// Growth of more than 0.5 over the baseline disables the row. The out value is
				// reported against max in the row text.
				if (item.Row.Section == 2 && item.Row.Enabled && num2 > num + 0.5)
				{
					item.Row.Enabled = false;
					item.Row.Checked = false;
					string text = Texts.SourcePrefix() + CableLayout.Reference.Norms.TrenchSource;
					Ui.TidyRow row = item.Row;
					row.What = row.What + (item.Row.Key.StartsWith(Texts.ProposedKeyPrefix(), StringComparison.Ordinal)
						? $"{Texts.ProposedOverflowStart()}{value}{Texts.NodeOverflowOf()}{max}{Texts.Text710()}{text}{Texts.ProposedOverflowMove()}{App.Num(BetweenParallelTrenchesOrDefault(), Texts.NumberSeparator())}{Texts.ProposedOverflowEnd()}"
						: $"{Texts.NodeOverflowStart()}{value}{Texts.NodeOverflowOf()}{max}{Texts.Text710()}{text}{Texts.NodeOverflowEnd()}");
					continue;
				}
				if (item.Row.Section == 2)
				{
					double? deltaM = item.Row.DeltaM3;
					double num3 = 0.05;
					// A trench-length change above 0.05 counts as no gain, e.g. 12.30 - 12.20 =
					// 0.10 disables the row.
					if (deltaM.GetValueOrDefault() > num3 && deltaM.HasValue && item.Row.Enabled)
					{
						item.Row.Enabled = false;
						item.Row.Checked = false;
						Ui.TidyRow row2 = item.Row;
						row2.What = row2.What + Texts.DeltaPrefix() + App.Num(item.Row.DeltaM3.Value, Texts.VolumeFormat()) + Texts.NoGainSuffix();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.Note(ex, Texts.ApplyErrorContext(), Texts.ApplyErrorTitle());
			}
		}
	}

	/// <summary>
	/// Checked rows run in section order. Up to three more passes then rebuild the proposals from
	/// the changed drawing. Rows with the key of an unchecked section 1 row are left out. Section 3
	/// rows are kept only when tied to a checked row by key or by shared objects.
	/// </summary>
	internal static string ClassifySheets(Database db, ProjectSettings settings, IEnumerable<RowEntry> rows)
	{
		double num = TotalTrenchLength(db, settings);
		var done = new List<string>();
		List<RowEntry> list2 = rows.ToList();
		HashSet<string> idle = new HashSet<string>(StringComparer.Ordinal);
		foreach (RowEntry item in from cd in list2
			where cd.Row.Enabled && cd.Row.Checked
			orderby cd.Row.Section
			select cd)
		{
			RunStep(item);
		}
		SyncDrawingLayers(db, settings);
		HashSet<string> declined = new HashSet<string>(from cd in list2
			where !cd.Row.Checked && cd.Row.Section == 1
			select cd.Row.Key);
		HashSet<string> joined = new HashSet<string>(from cd in list2
			where cd.Row.Checked && cd.Row.Section == 2
			select cd.Row.Key);
		List<HashSet<ObjectId>> joinedSets = list2.Where((RowEntry cd) => cd.Row.Checked && cd.Row.Section >= 2).Select((RowEntry cd) => new HashSet<ObjectId>(cd.Show)).ToList();
		for (int num2 = 0; num2 < 3; num2++)
		{
			List<RowEntry> list3 = BuildTidyItems(db, settings).Where((RowEntry cd) => cd.Row.Enabled && !declined.Contains(cd.Row.Key) && (cd.Row.Section != 3 || joined.Contains(cd.Row.Key) || joinedSets.Any((HashSet<ObjectId> js) => js.Overlaps(cd.Show)))).ToList();
			if (list3.Count == 0)
			{
				break;
			}
			double num3 = TotalTrenchLength(db, settings);
			foreach (RowEntry item2 in list3.OrderBy((RowEntry cd) => cd.Row.Section))
			{
				RunStep(item2);
			}
			SyncDrawingLayers(db, settings);
			// Stops early when a pass held only section 2 rows and shortened the trenches by no
			// more than 0.05.
			if (list3.All((RowEntry cd) => cd.Row.Section == 2) && TotalTrenchLength(db, settings) > num3 - 0.05)
			{
				break;
			}
		}
		double num4 = TotalTrenchLength(db, settings);
		string idleText = (idle.Count <= 0)
			? Texts.GetString30()
			: $"{Texts.IdleRowsPrefix()}{idle.Count}{Texts.IdleCountSuffix()}{string.Join(Texts.ListSeparator(), from cd in list2 where idle.Contains(cd.Row.Key) select cd.Row.What)}{Texts.GetString203()}";
		if (done.Count != 0)
		{
			return $"{Texts.DoneRowsPrefix()}{done.Count}{Texts.VolumeBefore()}{App.Num(num, Texts.VolumeFormat())}{Texts.VolumeArrow()}{App.Num(num4, Texts.VolumeFormat())}{Texts.VolumeAfter()}{idleText}{Texts.ReportEnd()}";
		}
		if (idle.Count <= 0)
		{
			return Texts.NothingApplied();
		}
		return Texts.IdleOnlyPrefix() + idleText;

		void RunStep(RowEntry cd)
		{
			try
			{
				cd.Apply();
				if (cd.Row.Checked)
				{
					done.Add(cd.Row.Key);
				}
				else
				{
					idle.Add(cd.Row.Key);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.Note(ex, Texts.ApplyErrorContext() + cd.Row.Key, Texts.ApplyErrorTitle());
			}
		}
	}

	internal static string RunTidyWindow(Database db, ProjectSettings settings)
	{
		Editor editor = Doc.Editor;
		List<RowEntry> list = BuildTidyItems(db, settings);
		double num = TotalTrenchLength(db, settings);
		// Only the first ten rows of section 2 or lower are pre-measured, to fill their deltas
		// before the first dialog.
		ApplyRows(db, settings, list.Where((RowEntry x) => x.Row.Section <= 2).Take(10), num);
		while (true)
		{
			Ui.TidyWindow w = new Ui.TidyWindow(list.Select((RowEntry x) => x.Row).ToList(), num);
			if (!Modal.Show(w).GetValueOrDefault() || w.Result == Ui.TidyWindow.Act.Close)
			{
				return Texts.GetString30();
			}
			RowEntry cand = list.FirstOrDefault((RowEntry cd) => cd.Row.Key == w.Key);
			if (w.Result == Ui.TidyWindow.Act.Measure && cand != null)
			{
				ApplyRows(db, settings, new RowEntry[1] { cand }, num);
				continue;
			}
			if (w.Result == Ui.TidyWindow.Act.Show && cand != null)
			{
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					Extents3d? extents3d = null;
					foreach (ObjectId show in cand.Show.Where((ObjectId i) => !i.IsNull))
					{
						Entity entity = tr.GetObject(show, OpenMode.ForRead) as Entity;
						if (entity == null)
						{
							continue;
						}
						// Entities whose extents cannot be read are skipped, so the zoom covers
						// only the rest.
						try
						{
							Extents3d geometricExtents = entity.GeometricExtents;
							if (extents3d.HasValue)
							{
								Extents3d value = extents3d.Value;
								value.AddExtents(geometricExtents);
								extents3d = value;
							}
							else
							{
								extents3d = geometricExtents;
							}
						}
						catch
						{
						}
					}
					if (extents3d.HasValue)
					{
						ZoomToExtents(editor, extents3d.Value);
					}
					tr.Commit();
				}
				editor.SetImpliedSelection(cand.Show.Where((ObjectId i) => !i.IsNull && !i.IsErased).ToArray());
				continue;
			}
			if (w.Result != Ui.TidyWindow.Act.Apply)
			{
				continue;
			}
			List<string> list3 = CollectLayoutNames(db, settings, () => ClassifySheets(db, settings, list)).Item1;
			// An empty name list skips the prompt. The prompt lists at most 30 names and a count
			// of the rest. Declining returns to the dialog.
			if (list3.Count <= 0 || Ui.Dialogs.Confirm($"{Texts.ConfirmPrefix()}{list3.Count}{Texts.ConfirmCountSuffix()}" + string.Join(Texts.ConfirmJoin(), list3.Take(30)) + ((list3.Count > 30) ? $"{Texts.MoreSuffix()}{list3.Count - 30}" : Texts.GetString30()) + Texts.ConfirmQuestion()))
			{
				break;
			}
		}
		return ClassifySheets(db, settings, list);
	}

	[CommandMethod("NZ_KL_PORYADOK", CommandFlags.Modal)]
	public void KlTidy()
	{
		ErrorLog.Run(Texts.TidyCommandTitle(), RunTrenchReport);
	}
}
