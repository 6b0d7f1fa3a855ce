using System;
using Autodesk.AutoCAD.DatabaseServices;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad;

public partial class App
{
    /// <summary>
    /// Sets the sheets' host for this plug-in before sheets are placed: sheet millimetres scale by
    /// the project's paper factor, sheet texts go on the tables layer, and failing steps go to the
    /// error journal.
    /// </summary>
    public static void ConfigureSheetHost()
    {
        SheetHost.UnitsPerMm = db => ProjectSettings.Load(db).UnitsPerPaperMm;
        SheetHost.Layer = Drawing.LayerTables;
        SheetHost.Report = (step, ex) => { if (ex != null) ErrorLog.Note(ex, step); };
    }
}
