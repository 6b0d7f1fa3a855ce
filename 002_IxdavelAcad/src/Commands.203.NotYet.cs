// Members of Commands.203.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;
using Ixdavel.Acad.Ui;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class CommandRunner
{

		internal void ExportXlsx()
		{
			List<Ixdavel.Core.Export.XlsxSheet> list;
			using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
			{
				list = Commands.BuildSheets(db, tr, s);
				tr.Commit();
			}
			// The workbook is written next to the drawing, with the same name and a changed
			// extension. The sheets are built and the transaction committed before the file is
			// written.
			string xlsx = Path.ChangeExtension(doc.Name, StringTable.aAx());
			Ixdavel.Core.Export.XlsxWriter.Write(xlsx, list, Commands.CreateWorkbook(db, s));
			// The file size is logged in whole kilobytes, rounded down by integer division.
			log.AppendLine(StringTable.DTF() + list.Count + StringTable.mV() + string.Join(StringTable.GetString223(), list.Select((Ixdavel.Core.Export.XlsxSheet x) => DelegateCache.Instance.SheetSummary(x))) + StringTable.DTf() + new FileInfo(xlsx).Length / 1024 + StringTable.bdx());
			List<string> list2 = (from x in list
				where DelegateCache.Instance.IsSheetNearlyEmpty(x)
				select DelegateCache.Instance.SheetName(x)).ToList();
			if (list2.Count > 0)
			{
				log.AppendLine(StringTable.DTG() + string.Join(StringTable.GetString223(), list2));
			}
		}
}
}
}

