/*
 * Clean-up and measurement of cable trenches in the drawing, driven by a window of candidate rows.
 * RunTidyWindow builds the rows and trial-measures the first ten with section up to 2 through
 * ApplyRows. It then loops on the window: Measure re-evaluates one row, Show zooms to and selects
 * a row's objects, and Apply asks for confirmation before ClassifySheets commits the rows.
 * ApplyRows measures each row inside a transaction it aborts, and disables section 2 rows that add
 * cable overflow or length. ApplyConnectionChanges and MeasureSpan both end in DescribeLayout: the
 * first adds lines to the trench that holds the longest line, the second spans the near overlap
 * between the lines.
 */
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
			// The longest polyline is the lead, and the trench containing it becomes the target.
			// When several trenches contain it, the one with the most members wins, then the
			// longest.
			KlLineRecord lead = (from line in lines
				orderby ((Polyline)tr.GetObject(line.Id, OpenMode.ForRead)).Length descending
				select line).FirstOrDefault();
			target = lead == null ? null : (from t in CableLayout.AllTrenches(db, tr, settings)
				where t.Members.Contains(lead.Id)
				orderby t.Members.Count descending, t.LengthM descending
				select t).FirstOrDefault();
			tr.Commit();
		}
		// With no trench around the lead, or no readable lines at all, the span between the lines
		// is measured instead, with pair checks off.
		if (target == null)
		{
			return MeasureSpan(db, settings, ids, false);
		}
		// Only lines not already in the target are passed on. The layout is described against the
		// target's existing length rather than a measured span.
		var added = lines.Where(line => !target.Members.Contains(line.Id)).ToList();
		if (added.Count == 0)
		{
			return Texts.GetString30();
		}
		return DescribeLayout(db, settings, added, added[0], 0.0, 0.0, target.LengthM, true, target, out _, 1.1, null, null, false, false);
	}

	/// <summary>
	/// Widens [spanLo, spanHi] over every near pair between the longest line and each other line.
	/// The span in metres is (spanHi - spanLo) * MetersPerUnit, with 1.0 when that is unset, e.g. 40
	/// to 95 gives 55.
	/// </summary>
	private static string MeasureSpan(Database db, ProjectSettings settings, List<ObjectId> ids, bool checkPairs)
	{
		KlLineRecord lead;
		List<KlLineRecord> lines;
		double spanLo = double.MaxValue;
		double spanHi = double.MinValue;
		using (Transaction tr = db.TransactionManager.StartTransaction())
		{
			Polyline GetPolyline(KlLineRecord r) => (Polyline)tr.GetObject(r.Id, OpenMode.ForRead);

			lines = (from id in ids
				select CableLayout.ReadLine(tr, id) into line
				where line != null
				select line).ToList();
			// At least two lines are needed to form a near pair. Fewer returns the same text as an
			// empty span.
			if (lines.Count < 2)
			{
				tr.Commit();
				return Texts.GetString30();
			}
			// Ties in length keep their input order, so the first of equally long lines becomes
			// the lead.
			lead = lines.OrderByDescending(line => GetPolyline(line).Length).First();
			foreach (KlLineRecord line in lines.Where((KlLineRecord line) => line != lead))
			{
				// Distances are given in metres and converted to drawing units, so the near test
				// scales with the drawing.
				foreach (var (lo, hi) in KlStack.Near(GetPolyline(lead), GetPolyline(line), settings.ToUnits(1.05), settings.ToUnits(0.25), settings.ToUnits(5.0), 0.0))
				{
					spanLo = Math.Min(spanLo, lo);
					spanHi = Math.Max(spanHi, hi);
				}
			}
			tr.Commit();
		}
		// The span starts inverted, at MaxValue and MinValue, so it stays inverted when no pair is
		// near. This check catches that case and also a zero-width span.
		if (spanHi <= spanLo)
		{
			return Texts.GetString30();
		}
		return DescribeLayout(db, settings, lines, lead, spanLo, spanHi, (spanHi - spanLo) * settings.MetersPerUnit.GetValueOrDefault(1.0), true, null, out _, 1.1, null, null, checkPairs, false);
	}

	internal static void ApplyRows(Database db, ProjectSettings settings, IEnumerable<RowEntry> rows, double baseTotal)
	{
		// A configured maximum of zero or less falls back to 6 cables per trench.
		int max = ((CableLayout.Reference.Norms.MaxCablesInTrench > 0) ? CableLayout.Reference.Norms.MaxCablesInTrench : 6);
		List<RowEntry> enabledRows = rows.Where((RowEntry cd) => cd.Row.Enabled).ToList();
		SegmentStatistics stats = new SegmentStatistics { DrawingDb = db, Settings = settings, max = max };
		// The baseline is only computed when some section 2 row exists, because only those rows
		// are compared against it.
		double baseline = (enabledRows.Any((RowEntry cd) => cd.Row.Section == 2) ? stats.ComputeTotals(out _) : 0.0);
		foreach (RowEntry entry in enabledRows)
		{
			try
			{
				using Transaction tr = db.TransactionManager.StartTransaction();
				// The row's change is applied, layers are synced, and the length delta is read
				// within the transaction. The Abort then rolls all of it back, so the drawing is
				// left unchanged and only the row fields keep the results.
				entry.Apply();
				SyncDrawingLayers(db, settings);
				entry.Row.DeltaM3 = TotalTrenchLength(db, settings) - baseTotal;
				int maxCables = 0;
				double trialTotal = ((entry.Row.Section == 2) ? stats.ComputeTotals(out maxCables) : 0.0);
				tr.Abort();
				// Growth of more than 0.5 over the baseline disables the row. The out maxCables is
				// reported against max in the row text.
				if (entry.Row.Section == 2 && entry.Row.Enabled && trialTotal > baseline + 0.5)
				{
					entry.Row.Enabled = false;
					entry.Row.Checked = false;
					string sourceText = Texts.SourcePrefix() + CableLayout.Reference.Norms.TrenchSource;
					Ui.TidyRow row = entry.Row;
					// Rows whose key starts with the proposed prefix also get the parallel-trench
					// distance in their text.
					row.What = row.What + (entry.Row.Key.StartsWith(Texts.ProposedKeyPrefix(), StringComparison.Ordinal)
						? $"{Texts.ProposedOverflowStart()}{maxCables}{Texts.NodeOverflowOf()}{max}{Texts.Text710()}{sourceText}{Texts.ProposedOverflowMove()}{App.Num(BetweenParallelTrenchesOrDefault(), Texts.NumberSeparator())}{Texts.ProposedOverflowEnd()}"
						: $"{Texts.NodeOverflowStart()}{maxCables}{Texts.NodeOverflowOf()}{max}{Texts.Text710()}{sourceText}{Texts.NodeOverflowEnd()}");
					continue;
				}
				if (entry.Row.Section == 2)
				{
					double? deltaM = entry.Row.DeltaM3;
					double noGainLimit = 0.05;
					// A section 2 row that lengthens the trenches by more than 0.05 m over
					// baseTotal is disabled. For example, a delta of 0.3 disables it and a delta
					// of 0.02 keeps it.
					if (deltaM.GetValueOrDefault() > noGainLimit && deltaM.HasValue && entry.Row.Enabled)
					{
						entry.Row.Enabled = false;
						entry.Row.Checked = false;
						Ui.TidyRow row = entry.Row;
						row.What = row.What + Texts.DeltaPrefix() + App.Num(entry.Row.DeltaM3.Value, Texts.VolumeFormat()) + Texts.NoGainSuffix();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.Note(ex, Texts.ApplyErrorContext(), Texts.ApplyErrorTitle());
			}
		}
	}

	internal static string ClassifySheets(Database db, ProjectSettings settings, IEnumerable<RowEntry> rows)
	{
		double totalBefore = TotalTrenchLength(db, settings);
		var done = new List<string>();
		List<RowEntry> entries = rows.ToList();
		HashSet<string> idle = new HashSet<string>(StringComparer.Ordinal);
		// Rows run in ascending section order. RunStep files each key as done or idle by its
		// Checked state after Apply.
		foreach (RowEntry entry in from cd in entries
			where cd.Row.Enabled && cd.Row.Checked
			orderby cd.Row.Section
			select cd)
		{
			RunStep(entry);
		}
		SyncDrawingLayers(db, settings);
		// Unchecked section 1 keys are never proposed again. Section 3 proposals are only allowed
		// when their key was checked in section 2, or when they share an object with a checked row
		// of section 2 or higher.
		HashSet<string> declined = new HashSet<string>(from cd in entries
			where !cd.Row.Checked && cd.Row.Section == 1
			select cd.Row.Key);
		HashSet<string> joined = new HashSet<string>(from cd in entries
			where cd.Row.Checked && cd.Row.Section == 2
			select cd.Row.Key);
		List<HashSet<ObjectId>> joinedSets = entries.Where((RowEntry cd) => cd.Row.Checked && cd.Row.Section >= 2).Select((RowEntry cd) => new HashSet<ObjectId>(cd.Show)).ToList();
		// Each pass rebuilds the items from the drawing as changed so far, with at most three
		// passes.
		for (int pass = 0; pass < 3; pass++)
		{
			List<RowEntry> proposals = BuildTidyItems(db, settings).Where((RowEntry cd) => cd.Row.Enabled && !declined.Contains(cd.Row.Key) && (cd.Row.Section != 3 || joined.Contains(cd.Row.Key) || joinedSets.Any((HashSet<ObjectId> js) => js.Overlaps(cd.Show)))).ToList();
			if (proposals.Count == 0)
			{
				break;
			}
			double passStart = TotalTrenchLength(db, settings);
			foreach (RowEntry proposal in proposals.OrderBy((RowEntry cd) => cd.Row.Section))
			{
				RunStep(proposal);
			}
			SyncDrawingLayers(db, settings);
			// A pass made only of section 2 rows that shortened the trenches by 0.05 m or less
			// ends the loop early.
			if (proposals.All((RowEntry cd) => cd.Row.Section == 2) && TotalTrenchLength(db, settings) > passStart - 0.05)
			{
				break;
			}
		}
		double totalAfter = TotalTrenchLength(db, settings);
		string idleText = (idle.Count <= 0)
			? Texts.GetString30()
			: $"{Texts.IdleRowsPrefix()}{idle.Count}{Texts.IdleCountSuffix()}{string.Join(Texts.ListSeparator(), from cd in entries where idle.Contains(cd.Row.Key) select cd.Row.What)}{Texts.GetString203()}";
		// When something was done, the report gives the done count, the total length before and
		// after, and any idle rows.
		if (done.Count != 0)
		{
			return $"{Texts.DoneRowsPrefix()}{done.Count}{Texts.VolumeBefore()}{App.Num(totalBefore, Texts.VolumeFormat())}{Texts.VolumeArrow()}{App.Num(totalAfter, Texts.VolumeFormat())}{Texts.VolumeAfter()}{idleText}{Texts.ReportEnd()}";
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
		List<RowEntry> entries = BuildTidyItems(db, settings);
		double baseTotal = TotalTrenchLength(db, settings);
		// Only the first ten rows with section up to 2 are trial-measured up front, so they open
		// with their deltas and disabled states already set.
		ApplyRows(db, settings, entries.Where((RowEntry x) => x.Row.Section <= 2).Take(10), baseTotal);
		while (true)
		{
			Ui.TidyWindow w = new Ui.TidyWindow(entries.Select((RowEntry x) => x.Row).ToList(), baseTotal);
			// A cancelled window and the Close action both end the command without applying
			// anything.
			if (!Modal.Show(w).GetValueOrDefault() || w.Result == Ui.TidyWindow.Act.Close)
			{
				return Texts.GetString30();
			}
			RowEntry cand = entries.FirstOrDefault((RowEntry cd) => cd.Row.Key == w.Key);
			if (w.Result == Ui.TidyWindow.Act.Measure && cand != null)
			{
				ApplyRows(db, settings, new RowEntry[1] { cand }, baseTotal);
				continue;
			}
			if (w.Result == Ui.TidyWindow.Act.Show && cand != null)
			{
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					Extents3d? zoomExtents = null;
					// Extents of all shown entities are merged into one box. An entity whose
					// extents throw is skipped and does not stop the zoom.
					foreach (ObjectId show in cand.Show.Where((ObjectId i) => !i.IsNull))
					{
						Entity entity = tr.GetObject(show, OpenMode.ForRead) as Entity;
						if (entity == null)
						{
							continue;
						}
						try
						{
							Extents3d geometricExtents = entity.GeometricExtents;
							if (zoomExtents.HasValue)
							{
								Extents3d grown = zoomExtents.Value;
								grown.AddExtents(geometricExtents);
								zoomExtents = grown;
							}
							else
							{
								zoomExtents = geometricExtents;
							}
						}
						catch
						{
						}
					}
					if (zoomExtents.HasValue)
					{
						ZoomToExtents(editor, zoomExtents.Value);
					}
					tr.Commit();
				}
				// Erased ids are left out of the selection.
				editor.SetImpliedSelection(cand.Show.Where((ObjectId i) => !i.IsNull && !i.IsErased).ToArray());
				continue;
			}
			if (w.Result != Ui.TidyWindow.Act.Apply)
			{
				continue;
			}
			// The layout names come from CollectLayoutNames, which is given ClassifySheets as a
			// callback. If there are no names, the rows are applied without asking. Otherwise the
			// dialog lists at most 30 names, so 45 names show 30 plus a count of 15.
			List<string> layoutNames = CollectLayoutNames(db, settings, () => ClassifySheets(db, settings, entries)).Item1;
			if (layoutNames.Count <= 0 || Ui.Dialogs.Confirm($"{Texts.ConfirmPrefix()}{layoutNames.Count}{Texts.ConfirmCountSuffix()}" + string.Join(Texts.ConfirmJoin(), layoutNames.Take(30)) + ((layoutNames.Count > 30) ? $"{Texts.MoreSuffix()}{layoutNames.Count - 30}" : Texts.GetString30()) + Texts.ConfirmQuestion()))
			{
				// Declining the dialog returns to the window with the rows unchanged.
				break;
			}
		}
		return ClassifySheets(db, settings, entries);
	}

	[CommandMethod("NZ_KL_PORYADOK", CommandFlags.Modal)]
	public void KlTidy()
	{
		// The command NZ_KL_PORYADOK runs RunTrenchReport under ErrorLog.Run with the tidy title.
		ErrorLog.Run(Texts.TidyCommandTitle(), RunTrenchReport);
	}
}
