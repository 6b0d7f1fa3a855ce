/*
 * Brings a library drawing into the current one and saves a selection as a new library drawing.
 * For insertion, ImportEntities clones the source model space into the drawing, scaled by the
 * user's unit choice. PlacementJig then previews the imported extents under the cursor, and
 * PlaceOrRetract either shifts the clones to the picked corner or erases them. For saving,
 * WriteSelectionToFile writes the selected objects to a new file whose base point is their
 * lower-left corner. PendingFile and PendingGroupDir are set by the palette, read once by the
 * commands and then cleared.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Library;

namespace Ixdavel.Acad;

/// Puts a library object into the drawing with a placement jig, and saves a selection as a new library object.
/// Both commands take their target from the palette (a pending path) or from an environment variable.
public partial class LibraryCommands
{
    /// Model path for <c>NZ_LIB_INSERT</c> when the command is launched from the palette.
    internal static string PendingFile;

    /// Target group folder for <c>NZ_LIB_ADD</c> when the command is launched from the palette.
    internal static string PendingGroupDir;

    // ---------------------------------------------------------------- ImportEntities

    /// Core step without a command: model space of the file -> model space of the drawing. Returns the inserted
    /// objects (in model space) and their extents, scaled by <paramref name="scale"/> around the lower-left corner.
    internal static List<ObjectId> ImportEntities(Database db, string file, double scale, out Extents3d? extents)
    {
        // When the source model space is empty, the result is an empty list with null extents,
        // which Insert reports as nothing imported.
        var inserted = new List<ObjectId>();
        extents = null;
        // The database is built without default contents or a document. CloseInput(true) then
        // reads the whole file into memory, so the source file is not held open.
        using var src = new Database(false, true);
        src.ReadDwgFile(file, FileOpenMode.OpenForReadAndAllShare, true, null);
        src.CloseInput(true);

        var ids = new ObjectIdCollection();
        using (var tr = src.TransactionManager.StartOpenCloseTransaction())
        {
            var msId = SymbolUtilityServices.GetBlockModelSpaceId(src);
            var ms = (BlockTableRecord)tr.GetObject(msId, OpenMode.ForRead);
            // Only the top-level model space objects are collected; the clone call brings the
            // layers, styles and block definitions they depend on.
            foreach (ObjectId id in ms) ids.Add(id);
            tr.Commit();
        }
        if (ids.Count == 0) return inserted;

        var map = new IdMapping();
        // DuplicateRecordCloning.Ignore keeps the target drawing's record whenever a name already
        // exists there. A library layer with a clashing name therefore takes on the drawing's
        // definition.
        src.WblockCloneObjects(ids, SymbolUtilityServices.GetBlockModelSpaceId(db), map, DuplicateRecordCloning.Ignore, false);
        // The loop walks the original ids, not the whole map. Dependent records also appear in the
        // map, and they must not be moved or erased later as placed objects.
        foreach (ObjectId k in ids)
        {
            if (!map.Contains(k)) continue;
            var pair = map[k];
            if (pair.IsCloned) inserted.Add(pair.Value);
        }

        using var tr2 = db.TransactionManager.StartTransaction();
        // Extents are unioned over every clone that reports them. Extents3d is a struct, so the
        // union is made on a copy and stored back.
        Extents3d? e = null;
        foreach (var id in inserted)
        {
            if (tr2.GetObject(id, OpenMode.ForRead) is not Entity ent) continue;
            try
            {
                var g = ent.GeometricExtents;
                if (e.HasValue)
                {
                    var u = e.Value;
                    u.AddExtents(g);
                    e = u;
                }
                else e = g;
            }
            catch { /* primitive without extents */ }
        }
        // Example: with min (10,20), max (30,60) and scale 2, the objects grow around (10,20), and
        // the new max is (10,20)+(20,40)*2 = (50,100). The tolerance skips the transform when the
        // scale is effectively one.
        if (e.HasValue && Math.Abs(scale - 1.0) > 1e-12)
        {
            // Scale the inserted set around its lower-left corner.
            var m = Matrix3d.Scaling(scale, e.Value.MinPoint);
            foreach (var id in inserted) ((Entity)tr2.GetObject(id, OpenMode.ForWrite)).TransformBy(m);
            e = new Extents3d(e.Value.MinPoint,
                e.Value.MinPoint + (e.Value.MaxPoint - e.Value.MinPoint) * scale);
        }
        tr2.Commit();
        extents = e;
        return inserted;
    }

    /// Rectangle of the imported extents following the cursor; its lower-left corner is the placement point.
    private sealed class PlacementJig : DrawJig
    {
        /// <summary>
        /// Scaled width and height of the imported extents; they give the size of the preview
        /// rectangle.
        /// </summary>
        readonly double _w, _h;
        public Point3d At { get; private set; }
        public PlacementJig(double w, double h) { _w = w; _h = h; }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var r = prompts.AcquirePoint(new JigPromptPointOptions(StringTable.Dvy())
            { UserInputControls = UserInputControls.Accept3dCoordinates });
            if (r.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            // At starts at the origin. Moves under 1e-9 return NoChange, so the preview is not
            // redrawn for the same point.
            if (r.Value.DistanceTo(At) < 1e-9) return SamplerStatus.NoChange;
            At = r.Value;
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw)
        {
            var pl = new Point3dCollection
            {
                At, At + new Vector3d(_w, 0, 0), At + new Vector3d(_w, _h, 0),
                At + new Vector3d(0, _h, 0), At,
            };
            draw.Geometry.Polyline(pl, Vector3d.ZAxis, System.IntPtr.Zero);
            return true;
        }
    }

    // ---------------------------------------------------------------- group import

    [CommandMethod("NZ_LIB_INSERT")]
    public void Insert() => ErrorLog.Run(StringTable.Czj(), () =>
    {
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var ed = doc.Editor;
        var db = doc.Database;
        // A path from the palette wins over the environment variable. Clearing it means a later
        // command-line run does not reuse a stale path.
        var file = PendingFile ?? System.Environment.GetEnvironmentVariable(StringTable.CzK());
        PendingFile = null;
        if (string.IsNullOrWhiteSpace(file) || !System.IO.File.Exists(file))
        { Commands.B(StringTable.Czk()); return; }

        var name = System.IO.Path.GetFileNameWithoutExtension(file);
        var st = ProjectSettings.Load(db);

        try
        {
            // The drawing units of a library file are not known, so the scale is chosen by the user.
            double scale = 1.0;
            // Console runs skip the dialog and import at scale 1.
            if (!App.IsConsole)
            {
                var units = new List<(string, int)>
                {
                    (StringTable.CzL(), 0),
                    (StringTable.Czl() + App.Num(st.UnitsPerPaperMm, StringTable.baZ()) + StringTable.dd(), 1),
                    (StringTable.CzM() + App.Num(0.001 / (st.MetersPerUnit ?? 1), StringTable.baZ()) + StringTable.dd(), 2),
                };
                var k = Dialogs.Choose(StringTable.Czm() + name + StringTable.GK(), StringTable.CzN(), StringTable.Czn(), units, null);
                if (k == null) return;
                // Option 2 converts library millimetres into drawing units. With MetersPerUnit
                // 0.001 it gives 0.001/0.001 = 1, and a missing value counts as one metre per
                // unit, giving 0.001. Option 1 uses UnitsPerPaperMm; any other index keeps 1.
                scale = k.Value == 1 ? st.UnitsPerPaperMm
                      : k.Value == 2 ? 0.001 / (st.MetersPerUnit ?? 1) : 1.0;
            }

            var ids = ImportEntities(db, file, scale, out var ext);
            if (ids.Count == 0 || ext == null)
            { Commands.B(StringTable.CzO() + name + StringTable.Czo()); return; }
            var e = ext.Value;

            // In the console the clones stay at their source coordinates and no placement is asked
            // for.
            if (App.IsConsole)
            {
                App.Message(StringTable.CzP() + name + StringTable.Czp() + ids.Count + StringTable.GetString203());
                return;
            }

            var jig = new PlacementJig(e.MaxPoint.X - e.MinPoint.X, e.MaxPoint.Y - e.MinPoint.Y);
            var res = ed.Drag(jig);
            if (res.Status != PromptStatus.OK)
            {
                // Esc: the imported objects leave no trace.
                PlaceOrRetract(db, ids, null);
                App.Message(StringTable.CzQ() + name + StringTable.Czq());
                return;
            }
            // The delta moves the extents' lower-left corner onto the picked point. Subtracting
            // At.Z cancels any height, so only XY changes. Example: At (100,50,0) and min (10,20)
            // give (90,30,0).
            PlaceOrRetract(db, ids, jig.At - new Point3d(e.MinPoint.X, e.MinPoint.Y, jig.At.Z));
            App.Message(StringTable.CzP() + name + StringTable.Czp() + ids.Count + StringTable.GetString203());
        }
        catch (System.Exception ex)
        {
            ErrorLog.Note(ex, StringTable.CzR(), StringTable.Czr());
            Commands.B(StringTable.CzS() + name + StringTable.Czs() + ex.Message);
        }
    });

    // ---------------------------------------------------------------- creating an object

    /// Core step without a command: ids -> file in the group with its own insertion point
    /// (lower-left corner of the extents). Returns the path of the written file.
    internal static string WriteSelectionToFile(Database db, ObjectIdCollection ids, string groupDir, string name)
    {
        // The base point stays at the origin when no selected entity yields extents.
        var basePt = Point3d.Origin;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            Extents3d? e = null;
            foreach (ObjectId id in ids)
                if (tr.GetObject(id, OpenMode.ForRead) is Entity ent)
                {
                    try
                    {
                        var g = ent.GeometricExtents;
                        if (e.HasValue)
                        {
                            var u = e.Value;
                            u.AddExtents(g);
                            e = u;
                        }
                        else e = g;
                    }
                    catch { /* primitive without extents */ }
                }
            tr.Commit();
            // Z is forced to 0, so the stored base point lies in the XY plane even when the
            // objects sit higher.
            if (e.HasValue)
                basePt = new Point3d(e.Value.MinPoint.X, e.Value.MinPoint.Y, 0);
        }

        // The group folder is created when missing, so a new group name from the palette or the
        // environment variable works on first use.
        System.IO.Directory.CreateDirectory(groupDir);
        var path = LibraryStore.FreePath(groupDir, name);

        // Wblock copies the selected objects into a new database with basePt as its base point,
        // and SaveAs writes it in the current DWG format.
        using var src = db.Wblock(ids, basePt);
        src.SaveAs(path, DwgVersion.Current);
        return path;
    }

    [CommandMethod("NZ_LIB_ADD", CommandFlags.UsePickSet)]
    public void Add() => ErrorLog.Run(StringTable.CzT(), () =>
    {
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        var ed = doc.Editor;
        var db = doc.Database;

        // Same precedence and one-shot clearing as PendingFile in Insert.
        var groupDir = PendingGroupDir ?? System.Environment.GetEnvironmentVariable(StringTable.Czt());
        PendingGroupDir = null;
        if (string.IsNullOrWhiteSpace(groupDir))
        { Commands.B(StringTable.CzU()); return; }

        // Current selection first; otherwise ask for one.
        var ss = App.IsConsole ? ed.SelectAll() : ed.SelectImplied();
        // The console takes the whole drawing, and the editor takes the pickfirst set. If either
        // is empty or fails, the user is prompted, and a cancel ends the command quietly.
        if (ss.Status != PromptStatus.OK || ss.Value.Count == 0)
        {
            ss = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = StringTable.Czu() });
            if (ss.Status != PromptStatus.OK || ss.Value.Count == 0) return;
        }
        var ids = new ObjectIdCollection(ss.Value.GetObjectIds());

        string name;
        if (!App.IsConsole)
        {
            name = Dialogs.AskText(StringTable.CzV(),
                StringTable.Czv() + ids.Count + StringTable.CzW() + System.IO.Path.GetFileName(groupDir) + StringTable.Czw(),
                StringTable.GetString30());
        }
        else name = StringTable.xV();
        // A null result from SafeName ends the command without writing a file.
        name = LibraryStore.SafeName(name);
        if (name == null) return;

        try
        {
            var path = WriteSelectionToFile(db, ids, groupDir, name);
            App.Message(StringTable.CzP() + System.IO.Path.GetFileNameWithoutExtension(path)
                + StringTable.CzX() + System.IO.Path.GetFileName(groupDir) + StringTable.Czx() + ids.Count + StringTable.GetString203());
            // The palette is refreshed so the new object appears in its group; the console has no
            // palette.
            if (!App.IsConsole) RefreshShell();
        }
        catch (System.Exception ex)
        { ErrorLog.Note(ex, StringTable.CzY(), StringTable.Czr()); Commands.B(StringTable.Czy() + ex.Message); }
    });

    static void RefreshShell() => PaletteHost.RefreshLibrary();
}
