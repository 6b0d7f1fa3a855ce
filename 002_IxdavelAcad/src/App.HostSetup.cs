using System;
using System.Linq;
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

public partial class App
{
    /// <summary>
    /// Text by key from the plug-in's key catalogue (keys in Ixdavel.Core.Texts.S). Like the other
    /// key catalogues its texts are hidden: every key reads as the empty string.
    /// </summary>
    public static string Get(string key) => string.Empty;

    /// <summary>
    /// Makes the project's system layers in the active drawing with their looks (default colour
    /// and fixed line weight, <see cref="LayerColors.All"/>); layers already there keep theirs.
    /// </summary>
    public static void RegisterLayerLooks()
    {
        var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;
        if (db == null) return;
        using var tr = db.TransactionManager.StartTransaction();
        // A layer needs a name; an entry without one is passed over.
        foreach (var e in LayerColors.All.Where(x => x.Layer.Length > 0))
            Drawing.EnsureLayer(db, tr, e.Layer, e.Default);
        tr.Commit();
    }
}
