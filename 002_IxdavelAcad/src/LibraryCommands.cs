using System.Collections.Generic;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Library;

namespace Ixdavel.Acad;

/// Object library embedded in the plugin: the library folder sits under the plugin root, objects are inserted
/// with a placement jig and the current selection can be saved into a library group.
public partial class LibraryCommands
{
    /// The library is shown on the shared palette (<see cref="PaletteHost"/>); command <c>NZ_LIB</c> opens it there.
    [CommandMethod("NZ_LIB")]
    public void Show() => ErrorLog.Run(StringTable.CzJ(), () => { if (!App.IsConsole) ShowLibrary(); });

    static void ShowLibrary() => PaletteHost.Show(true);

    static LibraryStore _store;

    /// <summary>
    /// Created lazily on first use and then reused; the root is found only once, so a folder
    /// created later is not seen in this session.
    /// </summary>
    public static LibraryStore Store => _store
        ?? (_store = new LibraryStore(FindLibraryRoot(), Obvovio.Core.Support.ModuleData.Folder));

    /// First of the known library folders that exists under the plugin root, or null.
    internal static string FindLibraryRoot()
    {
        // Order decides: the first folder name that exists wins.
        foreach (var n in new[] { StringTable.GetString189(), StringTable.GetString126() })
        {
            var d = System.IO.Path.Combine(App.RootDir, n);
            if (System.IO.Directory.Exists(d)) return d;
        }
        // Null when neither folder exists.
        return null;
    }

    /// Moves the inserted objects by <paramref name="delta"/>.
    /// When <paramref name="delta"/> is null, everything is deleted (Esc during placement).
    static void PlaceOrRetract(Database db, List<ObjectId> ids, Vector3d? delta)
    {
        // All moves or deletions are committed together, so a failure on one object leaves none
        // changed.
        using var tr = db.TransactionManager.StartTransaction();
        foreach (var id in ids)
        {
            var e = (Entity)tr.GetObject(id, OpenMode.ForWrite);
            // Erase removes the cloned objects, and their now unused copied layers and styles stay
            // in the drawing.
            if (delta == null) e.Erase();
            else e.TransformBy(Matrix3d.Displacement(delta.Value));
        }
        tr.Commit();
    }
}
