using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{
    internal void ExportNameList()
    {
        Database db = Ixdavel.Acad.Commands.Doc.Database;
        List<string> results;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            results = CollectDrawingTexts(db, tr);
            tr.Commit();
        }
        string tmpDir = Environment.GetEnvironmentVariable("TEMP");
        string path = Path.Combine(tmpDir != null && tmpDir.Length > 0 ? tmpDir : Path.GetTempPath(), "dzina-next-legalize.txt");
        // The count is on the first line and each entry on its own line. An empty scan writes only
        // the count line.
        File.WriteAllText(path, $"scanned: {results.Count}\n" + string.Join("\n", results), new UTF8Encoding(true));
        App.Message($"Report saved to the TEMP folder, entries: {results.Count}");
    }
}
