// Members of Commands.58.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using Texts = global::App.Text.StringTable;
using Exception = System.Exception;

namespace Ixdavel.Acad
{
public partial class Commands
{

	/// <summary>
	/// Checked rows run in section order. Up to three more passes then rebuild the proposals from
	/// the changed drawing. Rows with the key of an unchecked section 1 row are left out. Section 3
	/// rows are kept only when tied to a checked row by key or by shared objects.
	/// </summary>
	internal static string ClassifySheets(Database my, ProjectSettings mz, IEnumerable<RowEntry> na)
	{
		double num = TotalTrenchLength(my, mz);
		var done = new List<string>();
		List<RowEntry> list2 = na.ToList();
		HashSet<string> idle = new HashSet<string>(StringComparer.Ordinal);
		foreach (RowEntry item in from cd in list2
			where cd.Row.Enabled && cd.Row.Checked
			orderby cd.Row.Section
			select cd)
		{
			RunStep(item);
		}
		SyncDrawingLayers(my, mz);
		HashSet<string> declined = new HashSet<string>(from cd in list2
			where !cd.Row.Checked && cd.Row.Section == 1
			select cd.Row.Key);
		HashSet<string> joined = new HashSet<string>(from cd in list2
			where cd.Row.Checked && cd.Row.Section == 2
			select cd.Row.Key);
		List<HashSet<ObjectId>> joinedSets = list2.Where((RowEntry cd) => cd.Row.Checked && cd.Row.Section >= 2).Select((RowEntry cd) => new HashSet<ObjectId>(cd.Show)).ToList();
		for (int num2 = 0; num2 < 3; num2++)
		{
			List<RowEntry> list3 = BuildTidyItems(my, mz).Where((RowEntry cd) => cd.Row.Enabled && !declined.Contains(cd.Row.Key) && (cd.Row.Section != 3 || joined.Contains(cd.Row.Key) || joinedSets.Any((HashSet<ObjectId> js) => js.Overlaps(cd.Show)))).ToList();
			if (list3.Count == 0)
			{
				break;
			}
			double num3 = TotalTrenchLength(my, mz);
			foreach (RowEntry item2 in list3.OrderBy((RowEntry cd) => cd.Row.Section))
			{
				RunStep(item2);
			}
			SyncDrawingLayers(my, mz);
			// Stops early when a pass held only section 2 rows and shortened the trenches by no
			// more than 0.05.
			if (list3.All((RowEntry cd) => cd.Row.Section == 2) && TotalTrenchLength(my, mz) > num3 - 0.05)
			{
				break;
			}
		}
		double num4 = TotalTrenchLength(my, mz);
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
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

	internal static string RunTidyWindow(Database my, ProjectSettings mz)
	{
		Editor editor = Doc.Editor;
		List<RowEntry> list = BuildTidyItems(my, mz);
		double num = TotalTrenchLength(my, mz);
		// Only the first ten rows of section 2 or lower are pre-measured, to fill their deltas
		// before the first dialog.
		ApplyRows(my, mz, list.Where((RowEntry x) => x.Row.Section <= 2).Take(10), num);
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
				ApplyRows(my, mz, new RowEntry[1] { cand }, num);
				continue;
			}
			if (w.Result == Ui.TidyWindow.Act.Show && cand != null)
			{
				using (Transaction tr = my.TransactionManager.StartTransaction())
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
			List<string> list3 = CollectLayoutNames(my, mz, () => ClassifySheets(my, mz, list)).Item1;
			// An empty name list skips the prompt. The prompt lists at most 30 names and a count
			// of the rest. Declining returns to the dialog.
			if (list3.Count <= 0 || Ui.Dialogs.Confirm($"{Texts.ConfirmPrefix()}{list3.Count}{Texts.ConfirmCountSuffix()}" + string.Join(Texts.ConfirmJoin(), list3.Take(30)) + ((list3.Count > 30) ? $"{Texts.MoreSuffix()}{list3.Count - 30}" : Texts.GetString30()) + Texts.ConfirmQuestion()))
			{
				break;
			}
		}
		return ClassifySheets(my, mz, list);
	}
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

	[CommandMethod("NZ_KL_PORYADOK", CommandFlags.Modal)]
	public void KlTidy()
	{
		ErrorLog.Run(Texts.TidyCommandTitle(), RunTrenchReport);
	}
}
}

