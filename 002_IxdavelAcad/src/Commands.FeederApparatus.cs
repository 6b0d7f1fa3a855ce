/*
 * Adds AutoCAD commands to the partial Commands class: placing a route label with a drag preview,
 * opening the reference palette, and editing the outgoing-feeder apparatus of a TP-cable line. Two
 * further commands only hand off to other routines. Each command entry point wraps its work in
 * ErrorLog.Run under its command name. The label and feeder flows work the same way: read in one
 * transaction, run the interactive step (drag or modal window) outside it, then write in a fresh
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

public partial class Commands
{
    private void PlaceRouteLabel()
    {
        var doc = Doc; var ed = doc.Editor; var db = doc.Database;
        var settings = ProjectSettings.Load(db);
        // Stops before any picking when the project settings are incomplete, and creates the label
        // block before a route is chosen.
        if (!CheckSettingsComplete(settings)) return;
        EnsureLabelBlock(db);
        var routeId = PickRouteId(ed, db, settings);
        if (routeId.IsNull) return;

        RouteLabelJig jig;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var line = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
            var (text, info, peaks) = Labels.RoutePreview(db, tr, routeId, settings);
            // The jig gets a detached clone of the polyline, so it keeps no database object once
            // this transaction commits. Meters per unit falls back to 1.0, and text height is
            // converted from meters to drawing units.
            jig = new RouteLabelJig((Polyline)line.Clone(), text, info, peaks,
                settings.MetersPerUnit ?? 1.0, settings.ToUnits(settings.TextHeightM));
            tr.Commit();
        }
        var pr = ed.Drag(jig);
        if (pr.Status != PromptStatus.OK) return;

        try
        {
            // The drag ran outside any transaction, so the route is opened again here before
            // writing.
            using var tr = db.TransactionManager.StartTransaction();
            var line = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
            // Projects the dragged tip onto the polyline at its own elevation. With extend set to
            // false, a tip past the end of the line snaps to that end rather than to an extension.
            var mid = line.GetClosestPointTo(new Point3d(jig.Tip.X, jig.Tip.Y, line.Elevation), false);
            Labels.CreateRouteLabel(db, tr, routeId, mid, settings);
            tr.Commit();
            Report("Подпись трассы добавлена.");
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException raised while creating the label is shown as a message
            // instead of propagating.
            Report(ex.Message);
        }
    }

    /// <summary>
    /// Палитра справочника.
    /// </summary>
    [CommandMethod("NZ_SPRAVOCHNIK")]
    public void ReferenceCommand()
    {
        ErrorLog.Run("NZ_SPRAVOCHNIK", ShowReferencePalette);
    }

    private void ShowReferencePalette()
    {
        if (App.IsConsole) return;   // инспекция в консоли не стартует интерфейс
        Ui.PaletteHost.Show(5);
    }

    /// <summary>
    /// Выбор линии TP-кабеля (по выделению или из списка) и правка параметров аппарата
    /// исходящего фидера.
    /// </summary>
    [CommandMethod("NZ_APPARAT", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void ApparatusCommand()
    {
        ErrorLog.Run("NZ_APPARAT", EditFeeder);
    }

    private void EditFeeder()
    {
        var doc = Doc; var ed = doc.Editor; var db = doc.Database;
        if (App.IsConsole) return;

        var settings = ProjectSettings.Load(db);
        var lines = new List<(FeedChecks.TpLine Line, string Desc, string Tip)>();
        int preferred = -1;

        using (var tr = db.TransactionManager.StartTransaction())
        {
            foreach (var l in FeedChecks.AllFeederLines(db, tr, settings))
            {
                var fr = FeedChecks.ReadFeeder(tr, l);
                // A missing nominal current gives the fixed feed-line text. Otherwise the result
                // is the apparatus type, if any, followed by the amps, so 16.5 with an empty type
                // yields only the number and the amp suffix.
                string nom = fr.NominalA is null ? "пит. линия"
                    : (fr.ApparatusType.Length > 0 ? fr.ApparatusType + " " : "")
                      + App.Num(fr.NominalA.Value, "0.##") + " А";
                lines.Add((l, $"{l.Name} → {l.Tp.Name}  ·  {l.Exit}  ·  {nom}", nom));
            }

            var sel = ed.SelectImplied();
            // A preselection counts only if it holds exactly one object, and only if exactly one
            // feeder line has that route id.
            if (sel.Status == PromptStatus.OK && sel.Value.Count == 1)
            {
                var hit = lines.Select((r, i) => (r.Line, i))
                    .Where(t => sel.Value.GetObjectIds().Contains(t.Line.RouteId)).ToList();
                if (hit.Count == 1) preferred = hit[0].i;
            }
            tr.Commit();
        }

        if (lines.Count == 0) { Report("ПУЭ: разводка в исходящих фидерах не размечена — нет линий TP-кабеля в выбранном множестве."); return; }

        // With no usable preselection, a single line is taken directly. Otherwise the user picks
        // from a list, and cancelling ends the command.
        if (preferred < 0)
        {
            if (lines.Count == 1) preferred = 0;
            else
            {
                int? pick = ChooseOption("Выберите фидер", "Линий TP-кабеля на участке:", "Фидер",
                    lines.Select((r, i) => (r.Desc, i)).ToList(), i => lines[i].Tip);
                if (pick is null) return;
                preferred = pick.Value;
            }
        }

        var chosen = lines[preferred].Line;
        FeederData fd;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            fd = FeedChecks.ReadFeeder(tr, chosen);

        // The window gets the same fd instance that is written back below after OK.
        var win = new Ui.FeederWindow(fd, NetCalc.Reference, chosen.Name + " → " + chosen.Tp.Name);
        // Any result other than true, such as cancel or close, leaves the drawing unchanged.
        if (Modal.Show(win) != true) return;

        using (var tr = db.TransactionManager.StartTransaction())
        {
            FeedChecks.WriteFeeder(tr, chosen, fd);
            tr.Commit();
        }
        // выделить и показать линию в палитре
        try { ed.SetImpliedSelection(new[] { chosen.RouteId }); } catch { }
        // The pending route and circuit are set before ShowFeeder is called.
        Ui.PaletteHost.PendingRoute = chosen.RouteId;
        Ui.PaletteHost.PendingCircuit = chosen.Circuit;
        Ui.PaletteHost.ShowFeeder();
        // When FeederText is empty, a dash is shown in place of the current.
        Report("Линия «" + chosen.Name + " → " + chosen.Tp.Name + "»: факт.ток = " + (CableLayout.FeederText(fd) is { Length: > 0 } v ? v : "—") + " А");
    }

    [CommandMethod("NZ_RU04_MAKELIB")]
    public void Ru04MakeLib()
    {
        ErrorLog.Run("NZ_RU04_MAKELIB", DelegateCache.Instance.ExportBlocks);
    }

    [CommandMethod("NZ_SELFTEST_LOOK")]
    public void SelfTestLook()
    {
        ErrorLog.Run("NZ_SELFTEST_LOOK", GenerateRouteReport);
    }
}
