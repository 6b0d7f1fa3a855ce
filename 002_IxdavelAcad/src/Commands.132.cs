namespace Ixdavel.Acad;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Ixdavel.Acad.Ui;
using Ixdavel.Core.Geo;

using StringTable = global::App.Text.StringTable;

public partial class Commands
{
    /// <summary>Все видовые экраны всех листов, сгруппированные по углу
    /// поворота вида (в градусах).</summary>
    internal static List<SheetAngle> CollectSheetAngles(Database db, Transaction tr)
    {
        var raw = new List<(string Layout, double Deg)>();
        var lays = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
        foreach (DBDictionaryEntry lay in lays)
        {
            // The model layout has no sheet viewports and is skipped.
            if (tr.GetObject(lay.Value, OpenMode.ForRead) is not Layout la || la.ModelType) continue;
            var layBtr = (BlockTableRecord)tr.GetObject(la.BlockTableRecordId, OpenMode.ForRead);
            foreach (var id in layBtr)
            {
                // The class is checked from the id first, so only viewports get opened.
                if (id.IsErased || id.ObjectClass.DxfName != StringTable.ViewportClassDxf()) continue;
                if (tr.GetObject(id, OpenMode.ForRead) is not Viewport vp) continue;
                // TwistAngle is in radians; π/6 becomes 30.
                raw.Add((la.LayoutName, vp.TwistAngle * 180.0 / Math.PI));
            }
        }
        return ViewRotation.Group(raw);
    }

    static void ActivateLayout(Document doc)
    {
        // Nothing to switch when model space is already active. A failed switch is only noted, so
        // the rotation still runs.
        if (doc.Database.TileMode) return;
        try { LayoutManager.Current.CurrentLayout = StringTable.Text756(); }
        catch (System.Exception e)
        {
            ErrorLog.Note(e, StringTable.LoadString11253(), StringTable.LoadString11254());
        }
    }

    static (Point3d, Point3d)? PickTwoPoints(Editor ed)
    {
        if (App.IsConsole)
        {
            // Console points come from one variable holding two points split by ';'. Anything
            // other than exactly two readable points counts as a refusal.
            var parts = (Environment.GetEnvironmentVariable(StringTable.LoadString11255()) ?? StringTable.GetString30()).Split(';');
            if (parts.Length == 2 && TryParsePoint(parts[0]) is Point3d a && TryParsePoint(parts[1]) is Point3d b)
                return (a, b);
            return null;
        }

        var first = ed.GetPoint(new PromptPointOptions(StringTable.LoadString11256()));
        if (first.Status != PromptStatus.OK) return null;
        var opts = new PromptPointOptions(StringTable.LoadString11257()) { UseBasePoint = true };
        opts.BasePoint = first.Value;
        opts.UseDashedLine = true;
        var second = ed.GetPoint(opts);
        if (second.Status != PromptStatus.OK) return null;
        var ucs = ed.CurrentUserCoordinateSystem;
        // GetPoint returns points in the current UCS. They are converted to world so the angle
        // does not depend on whatever UCS was active before.
        return (first.Value.TransformBy(ucs), second.Value.TransformBy(ucs));
    }

    /// <summary>
    /// Sets the UCS and the current model viewport together, in one transaction, so both show the
    /// same angle.
    /// </summary>
    internal static void ApplyViewRotation(Document doc, double ucsDeg, bool northUp)
    {
        var db = doc.Database;
        var rad = ucsDeg * Math.PI / 180.0;
        // Pushes the on-screen view into the viewport record so the reads below see the current
        // view. A failure is only traced and the rotation goes on.
        try { doc.Editor.UpdateTiledViewportsInDatabase(); }
        catch (System.Exception e)
        {
            AcadTools.TraceLog.Write(StringTable.LoadString11258() + e.Message);
        }
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // 1) ПСК с углом поворота; при «север вверх» — мировая
            var ucsId = ObjectId.Null;
            // For north-up no UCS record is written; ucsId stays Null and the viewport is set to
            // world instead.
            if (!northUp)
            {
                var ucsTbl = (UcsTable)tr.GetObject(db.UcsTableId, OpenMode.ForRead);
                UcsTableRecord ucs;
                // The named UCS is reused if present and overwritten; a new one needs the table
                // upgraded to write first.
                if (ucsTbl.Has(StringTable.LoadString11249()))
                    ucs = (UcsTableRecord)tr.GetObject(ucsTbl[StringTable.LoadString11249()], OpenMode.ForWrite);
                else
                {
                    ucsTbl.UpgradeOpen();
                    ucs = new UcsTableRecord { Name = StringTable.LoadString11249() };
                    ucsTbl.Add(ucs);
                    tr.AddNewlyCreatedDBObject(ucs, true);
                }
                ucs.Origin = Point3d.Origin;
                // Axes of a UCS turned ucsDeg about Z. For 30° X is (0.866, 0.5, 0) and Y is
                // (-0.5, 0.866, 0), both unit length and at right angles.
                ucs.XAxis = new Vector3d(Math.Cos(rad), Math.Sin(rad), 0);
                ucs.YAxis = new Vector3d(-Math.Sin(rad), Math.Cos(rad), 0);
                ucsId = ucs.ObjectId;
            }

            // 2) текущий видовой экран модели — под выбранный угол
            var cur = (ViewportTableRecord)tr.GetObject(db.CurrentViewportTableRecordId, OpenMode.ForWrite);
            // Reads the old view before lines below overwrite it. The matrix maps display
            // coordinates back to world: plane to world along the view direction, shift by the
            // target, then undo the twist about the target.
            var invView = Matrix3d.Rotation(-cur.ViewTwist, cur.ViewDirection, cur.Target)
                * Matrix3d.Displacement(cur.Target - Point3d.Origin) * Matrix3d.PlaneToWorld(cur.ViewDirection);
            // CenterPoint is in display coordinates relative to the target, so it is converted
            // here to find the world point at screen centre. Z is dropped because the new view
            // looks straight down.
            var centerWorld = new Point3d(cur.CenterPoint.X, cur.CenterPoint.Y, 0).TransformBy(invView);
            if (northUp) cur.SetUcsToWorld();
            else cur.SetUcs(ucsId);
            cur.ViewDirection = Vector3d.ZAxis;
            // Targeting the old screen centre with a zero CenterPoint keeps the same spot in the
            // middle while the view turns; the view height is not touched, so zoom stays.
            cur.Target = new Point3d(centerWorld.X, centerWorld.Y, 0);
            cur.CenterPoint = Point2d.Origin;
            // ViewTwist is in radians while TwistFromUcs works in degrees. North-up always gets
            // zero twist.
            cur.ViewTwist = (northUp ? 0 : ViewRotation.TwistFromUcs(ucsDeg)) * Math.PI / 180.0;
            tr.Commit();
        }
        // Sends the committed record back to the screen. Without it the drawing would not show the
        // new view until the next regen.
        try { doc.Editor.UpdateTiledViewportsFromDatabase(); }
        catch (System.Exception e)
        {
            AcadTools.TraceLog.Write(StringTable.LoadString11259() + e.Message);
        }
    }

}
