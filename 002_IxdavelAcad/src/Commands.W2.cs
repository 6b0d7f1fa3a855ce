using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad
{
	public partial class Commands
	{
		/// <summary>
		/// Sets or clears the "picked by hand" flags (section, device) of the cable lines among the
		/// selected objects, so that mass selection leaves them as they are. A null flag is asked
		/// for; with both null one choice sets or clears both. Returns null when the selection holds
		/// no cable line (the caller goes on with its own handling), an empty string when nothing was
		/// chosen, else the report of what was changed.
		/// </summary>
		internal static string SetManualFlags(Database db, ProjectSettings s, ObjectId[] ids, bool? section, bool? feeder)
		{
			List<KlLineRecord> lines;
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				lines = ids.Select(id => CableLayout.ReadLine(tr, id)).Where(l => l != null).ToList();
				tr.Commit();
			}
			if (lines.Count == 0) return null;
			if (section == null || feeder == null)
			{
				var options = new List<(string, int)>
				{
					("Сечение и аппарат — вручную", 0),
					("Только сечение — вручную", 1),
					("Только аппарат — вручную", 2),
					("Снять ручные метки", 3),
				};
				int? pick = ChooseOption("Ручной подбор", "Линий выбрано: " + lines.Count + ". Что отметить?", "Отметить", options, null);
				if (pick == null) return "";
				section ??= pick == 0 || pick == 1;
				feeder ??= pick == 0 || pick == 2;
			}
			var changed = new List<string>();
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				foreach (KlLineRecord l in lines)
				{
					var live = CableLayout.ReadLine(tr, l.Id);
					if (live == null || (live.SectionManual == section.Value && live.FeederManual == feeder.Value)) continue;
					live.SectionManual = section.Value;
					live.FeederManual = feeder.Value;
					CableLayout.WriteLine(tr, live);
					changed.Add(live.Name);
				}
				tr.Commit();
			}
			return changed.Count == 0 ? ""
				: "Ручные метки (сечение: " + (section.Value ? "да" : "нет") + ", аппарат: " + (feeder.Value ? "да" : "нет") + "): " + string.Join(", ", changed) + ".";
		}
	}
}
