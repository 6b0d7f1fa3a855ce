// Members of Commands.60.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Acad
{
public partial class Commands
{
	/// <summary>
	/// Returns true only when the tidy window produced a note. Console runs return false before any
	/// rows are built or any prompt is shown.
	/// </summary>
	internal static bool RunSheetBuild(Database db, ProjectSettings p, string oldName)
	{
		if (App.IsConsole) return false;
		var rows = BuildTidyItems(db, p);
		// Counted before the rows are applied, so the prompt reports the state found on entry.
		var moved = rows.Count(DelegateCache.Instance.IsSectionOne);
		var shift = TotalTrenchLength(db, p);
		// At most ten enabled section-two rows are applied per call.
		ApplyRows(db, p, rows.Where(DelegateCache.Instance.IsEnabledSectionTwo).Take(10), shift);
		var diff = MergeConnectedLines(rows);
		// Skip the prompt when nothing moved and the total shift is under 5 units.
		if (moved == 0 && diff < 5) return false;
		var clean = rows.Count(DelegateCache.Instance.IsEnabledUpToTwo);
		var answer = ChooseOption(StringTable.TidyTitle(),
			$"{StringTable.TidyIntro()}{clean}{StringTable.TidyMovedPart()}{moved}{StringTable.TidyShiftPart()}{App.Num(diff, StringTable.IntegerFormat())}{StringTable.TidyNamePart()}{oldName}",
			StringTable.TidyInfo(),
			new List<(string, int)> { (StringTable.YesOption(), 1), (StringTable.NoOption(), 0) }, null);
		// A closed dialog yields null, and GetValueOrDefault turns that into 0, which counts as
		// No.
		if (answer.GetValueOrDefault() != 1) return false;
		var note = RunTidyWindow(db, p);
		if (note.Length > 0) App.Message(StringTable.EditNotePrefix() + note);
		return note.Length > 0;
	}
}
}

