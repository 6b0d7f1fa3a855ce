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
	private static string ApplyConnectionChanges(Database my, ProjectSettings mz, List<ObjectId> na)
	{
		List<KlLineRecord> nc;
		TrenchRecord target;
		using (Transaction tr = my.TransactionManager.StartTransaction())
		{
			nc = (from ni in na
				select CableLayout.ReadLine(tr, ni) into nh
				where nh != null
				select nh).ToList();
			KlLineRecord lead = (from ne in nc
				orderby ((Polyline)tr.GetObject(ne.Id, OpenMode.ForRead)).Length descending
				select ne).FirstOrDefault();
			target = lead == null ? null : (from t in CableLayout.AllTrenches(my, tr, mz)
				where t.Members.Contains(lead.Id)
				orderby t.Members.Count descending, t.LengthM descending
				select t).FirstOrDefault();
			tr.Commit();
		}
		if (target == null)
		{
			return MeasureSpan(my, mz, na, false);
		}
		var nd = nc.Where(nh => !target.Members.Contains(nh.Id)).ToList();
		// Every line is already in the target trench.
		if (nd.Count == 0)
		{
			return Texts.GetString30();
		}
		return DescribeLayout(my, mz, nd, nd[0], 0.0, 0.0, target.LengthM, true, target, out _, 1.1, null, null, false, false);
	}

	/// <summary>
	/// Widens [value, value2] over every near pair between the longest line and each other line.
	/// The span in metres is (value2 - value) * MetersPerUnit, with 1.0 when that is unset, e.g. 40
	/// to 95 gives 55.
	/// </summary>
	private static string MeasureSpan(Database my, ProjectSettings mz, List<ObjectId> na, bool nb)
	{
		KlLineRecord lead;
		List<KlLineRecord> list;
		double value = double.MaxValue;
		double value2 = double.MinValue;
		using (Transaction tr = my.TransactionManager.StartTransaction())
		{
			Polyline GetPolyline(KlLineRecord r) => (Polyline)tr.GetObject(r.Id, OpenMode.ForRead);

			list = (from ni in na
				select CableLayout.ReadLine(tr, ni) into nd
				where nd != null
				select nd).ToList();
			// Fewer than two readable lines cannot run together.
			if (list.Count < 2)
			{
				tr.Commit();
				return Texts.GetString30();
			}
			lead = list.OrderByDescending(nd => GetPolyline(nd).Length).First();
			foreach (KlLineRecord nd in list.Where((KlLineRecord nd) => nd != lead))
			{
				foreach (var (nm, nn) in KlStack.Near(GetPolyline(lead), GetPolyline(nd), mz.ToUnits(1.05), mz.ToUnits(0.25), mz.ToUnits(5.0), 0.0))
				{
					value = Math.Min(value, nm);
					value2 = Math.Max(value2, nn);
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
		return DescribeLayout(my, mz, list, lead, value, value2, (value2 - value) * mz.MetersPerUnit.GetValueOrDefault(1.0), true, null, out _, 1.1, null, null, nb, false);
	}

	/// <summary>
	/// Each row is a trial: applied, measured, then rolled back by tr.Abort(), so only the row's
	/// DeltaM3, Enabled, Checked and What change. A row that throws is logged and the rest still
	/// run.
	/// </summary>
	internal static void ApplyRows(Database my, ProjectSettings mz, IEnumerable<RowEntry> na, double nb)
	{
		// A MaxCablesInTrench of zero or less falls back to 6.
		int max = ((CableLayout.Reference.Norms.MaxCablesInTrench > 0) ? CableLayout.Reference.Norms.MaxCablesInTrench : 6);
		List<RowEntry> list = na.Where((RowEntry cd) => cd.Row.Enabled).ToList();
		// The baseline is computed only when some row is in section 2, because only those rows are
		// compared against it.
		double num = (list.Any((RowEntry cd) => cd.Row.Section == 2) ? ComputeTotals(my, mz, max, out _) : 0.0);
		foreach (RowEntry item in list)
		{
			try
			{
				using Transaction tr = my.TransactionManager.StartTransaction();
				item.Apply();
				SyncDrawingLayers(my, mz);
				item.Row.DeltaM3 = TotalTrenchLength(my, mz) - nb;
				int value = 0;
				double num2 = ((item.Row.Section == 2) ? ComputeTotals(my, mz, max, out value) : 0.0);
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
	/// Metres of trench segments that carry more cables than max, and (out) the largest cable
	/// count of any segment; a row whose change makes the first grow is refused.
	/// </summary>
	private static double ComputeTotals(Database db, ProjectSettings s, int max, out int most)
	{
		using Transaction tr = db.TransactionManager.StartTransaction();
		var segments = CableLayout.Plan(db, tr, s).Segments;
		most = segments.Count == 0 ? 0 : segments.Max(x => x.CableCount);
		double over = segments.Where(x => x.CableCount > max).Sum(x => x.LengthM);
		tr.Commit();
		return over;
	}
}
