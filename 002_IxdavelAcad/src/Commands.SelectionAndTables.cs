using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Dialogs = Ixdavel.Acad.Ui.Dialogs;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>Existing ProjectLine polylines: pre-implied selection first,
    /// then a window. Empty when the selection has none.</summary>
    static List<ObjectId> SelectObjectIds(Editor ed, string message)
    {
        var filter = new SelectionFilter(
            new[] { new TypedValue((int)DxfCode.Start, DxfNames.Polyline) });
        var res = ed.SelectImplied();
        // An implied selection that holds no selectable route is cleared, so the window prompt
        // starts empty instead of keeping it.
        if (res.Status == PromptStatus.OK &&
            !res.Value.GetObjectIds().Any(IsSelectable))
        {
            // Nothing implied qualifies — drop it and ask again.
            ed.SetImpliedSelection(Array.Empty<ObjectId>());
            res = ed.GetSelection(
                new PromptSelectionOptions { MessageForAdding = message }, filter);
        }
        else if (res.Status != PromptStatus.OK)
            res = ed.GetSelection(
                new PromptSelectionOptions { MessageForAdding = message }, filter);
        if (res.Status != PromptStatus.OK) return new List<ObjectId>();
        // The DXF filter checks only the entity type, so IsSelectable is applied again to the
        // chosen ids.
        return res.Value.GetObjectIds().Where(IsSelectable).ToList();
    }

    /// <summary>A live polyline of the drawing, whatever it stores: each caller reads its kind
    /// (the converters take plain ones, the others lines and trenches).</summary>
    static bool IsSelectable(ObjectId id) =>
        !id.IsNull && !id.IsErased && id.ObjectClass.DxfName == DxfNames.Polyline;

    /// <summary>The route a marking attaches to: the pre-selection when it holds
    /// a ProjectLine, else the only route in the drawing, else asks — or
    /// returns Null when none could be chosen.</summary>
    static ObjectId PickRouteId(Editor ed, Database db, ProjectSettings s)
    {
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var res = ed.SelectImplied();
            // The first implied entity that reads as a route wins; any others are ignored.
            if (res.Status == PromptStatus.OK)
                foreach (var id in res.Value.GetObjectIds())
                    if (Drawing.ReadRoute(tr, id, s) != null)
                        return id;
            var all = Drawing.AllRoutes(db, tr);
            if (all.Count == 1) return all[0];
            if (all.Count == 0)
            {
                SendCommandToEditor("Маршрут не знайдено. Спершу побудуйте маршрут через "
                             + "Ixdavel → Побудувати маршрут.",
                             "Нарузка — надпис на трубі", "");
                return ObjectId.Null;
            }
            var opts = new PromptEntityOptions("\nОберіть лінію маршруту: ");
            opts.SetRejectMessage("\nТреба лінію маршруту Нарузки (ProjectLine).");
            opts.AddAllowedClass(typeof(Polyline), true);
            var er = ed.GetEntity(opts);
            if (er.Status != PromptStatus.OK) return ObjectId.Null;
            // AddAllowedClass admits any polyline, so the pick is checked again as a route.
            if (Drawing.ReadRoute(tr, er.ObjectId, s) == null)
            {
                Report("Ця лінія більше не є маршрутом Нарузки.");
                return ObjectId.Null;
            }
            return er.ObjectId;
        }
    }

    static List<PoleRecord> SelectPoles(Document doc, string title)
    {
        // Pole source: the implied selection, or a choice between all drawn
        // poles and selected pole blocks.
        var block = CollectPoles(doc, blockOnly: true);
        // In console mode the user is never asked: pole blocks from the selection are used, else
        // every pole.
        if (block.Count > 0 || App.IsConsole)
            return block.Count > 0 ? block : CollectPoles(doc);

        var options = new List<(string, int)>
        {
            ("За опорами", 0),
            ("За блоком", 1)
        };
        var choice = ChooseOption(title, "По наявних на кресленні опорах",
            "З обмежувального блоку", options, null);
        // Null means the user cancelled, which is kept distinct from an empty pole list.
        if (!choice.HasValue) return null;
        if (choice == 0)
            return CollectPoles(doc);
        var filter = new SelectionFilter(new[]
        {
            new TypedValue((int)DxfCode.Start, DxfNames.Insert)
        });
        var r = doc.Editor.GetSelection(new PromptSelectionOptions
        {
            MessageForAdding = "\nВиберіть блок(и) обмежень: "
        }, filter);
        if (r.Status != PromptStatus.OK) return null;
        var tr = doc.Database.TransactionManager.StartTransaction();
        try
        {
            var cons = Drawing.ReadPoles(doc.Database, tr, r.Value.GetObjectIds());
            tr.Commit();
            return cons;
        }
        finally { tr.Dispose(); }
    }

    /// <summary>Poles from the implied selection; when it yields none and
    /// blockOnly is off, every pole in the drawing.</summary>
    static List<PoleRecord> CollectPoles(Document doc,
        bool blockOnly = false)
    {
        using (var tr = doc.Database.TransactionManager.StartTransaction())
        {
            var ir = doc.Editor.SelectImplied();
            var cons = ir.Status == PromptStatus.OK
                ? Drawing.ReadPoles(doc.Database, tr, ir.Value.GetObjectIds())
                : new List<PoleRecord>();
            // With blockOnly an empty list is returned, which tells SelectPoles to offer the
            // choice.
            if (cons.Count == 0 && !blockOnly)
                cons = Drawing.ReadPoles(doc.Database, tr, null);
            tr.Commit();
            return cons;
        }
    }

    static void PlaceDocTable(Document doc, ProjectSettings s, DocTable table,
        string live = null, IReadOnlyDictionary<string, string> extra = null)
    {
        // The console has no jig, so the table goes at the origin.
        var pt = Point3d.Origin;
        if (!App.IsConsole)
        {
            var pick = PlaceJig.Pick(doc.Editor,
                "Вкажіть положення таблиці (ліва межа): ",
                BuildPlacementJig(table, s));
            if (pick == null) return;
            pt = pick.Value;
        }
        // AskShort is on only while inserting. The finally block clears it even when the insert
        // throws.
        Tables.AskShort = true;
        try
        {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                // A live table goes through InsertDocument and returns straight after the commit,
                // so no snapshot is taken and the view is not moved.
                if (live != null)
                {
                    InsertDocument(doc.Database, tr, s, table, live, pt,
                        null, null, 0, extra, "");
                    tr.Commit();
                    return;
                }
                // The snapshot taken before insertion lets ToView tell the new entities apart from
                // existing ones.
                var before = Tables.Snapshot(doc.Database, tr);
                Tables.InsertDoc(doc.Database, tr, table, pt, s, out _, null, 0);
                Tables.ToView(doc.Database, tr, before, pt);
                tr.Commit();
            }
        }
        finally
        {
            Tables.AskShort = false;
        }
    }

    /// <summary>Ghost box for the placement jig: the widest part by the summed
    /// part heights, scaled to drawing units.</summary>
    static Action<Autodesk.AutoCAD.GraphicsInterface.WorldGeometry, Point3d> BuildPlacementJig(
        DocTable table, ProjectSettings s)
    {
        // Composite parts are stacked one under another, so the box is as wide as the widest part
        // and as tall as all parts together. Example: parts 180×40 and 120×60 mm with
        // UnitsPerPaperMm 2 give a 360×200 unit box.
        var parts = table.Composite != null ? table.Parts() : new List<DocTable> { table };
        var k = s.UnitsPerPaperMm;
        var w = parts.Max(x => x.PlacementWidth) * k;
        var h = parts.Sum(x => x.FitHeightUnits) * k;
        return PlaceJig.Box(w, h, table.Title, s.ToUnits(s.TextHeightM));
    }

    /// <summary>Places a table produced by the reader, paged across sheets.</summary>
    static void PlaceLayoutTable(Document doc, ProjectSettings s, Func<Database, Table> read,
        string live = "")
    {
        var pt = Point3d.Origin;
        // The probe is read before the jig so its layout size can shape the ghost. It is disposed
        // here only on cancel; otherwise it goes on to InsertPaged.
        var probe = read(doc.Database);
        if (!App.IsConsole)
        {
            // Ghost from the generated layout size, else the corner cross.
            var k = s.UnitsPerPaperMm;
            double pw = 0, ph = 0;
            try
            {
                // GenerateLayout can throw for some tables. Then pw and ph stay 0 and the ghost
                // falls back to a corner cross of CoaxialDupM × UnitsPerPaperMm, e.g. 20 × 2 = 40
                // units.
                probe.GenerateLayout();
                pw = probe.Width * k;
                ph = probe.Height * k;
            }
            catch { /* no layout: cross ghost */ }
            var ghost = pw > 0 && ph > 0
                ? PlaceJig.Box(pw, ph, "", s.ToUnits(s.TextHeightM))
                : PlaceJig.Corner(CoaxialDupM * k, "", s.ToUnits(s.TextHeightM));
            var pick = PlaceJig.Pick(doc.Editor,
                "Вкажіть положення таблиці (ліва межа): ", ghost);
            if (pick == null)
            {
                probe.Dispose();
                return;
            }
            pt = pick.Value;
        }
        Tables.ConvertOldSheetFrames(doc.Database);
        var tr = doc.Database.TransactionManager.StartTransaction();
        try
        {
            var before = Tables.Snapshot(doc.Database, tr);
            var title = "";
            try
            {
                // The title is the top-left cell's text. If that cell is missing or throws, the
                // title stays empty and the sheet summary gets an empty title.
                title = Regex.Replace(probe.Cells[0, 0].TextString ?? "", "", "").Trim();
            }
            catch { }
            int pages;
            Tables.AskShort = true;
            try
            {
                pages = Tables.InsertPaged(doc.Database, tr, probe, pt, s,
                    out _, out _, out _, null, null, 0, "", live, 0).Count;
            }
            finally
            {
                Tables.AskShort = false;
            }
            Tables.ToView(doc.Database, tr, before, pt);
            tr.Commit();
            // The summary is built after the commit. A missing-layer message takes precedence, so
            // the page-count note appears only when no layers are missing.
            var missing = BuildSheetSummary(title);
            if (missing != null && missing.Length > 0)
                App.Message("Нарузка: у таблиці плюс два аркуші відсутні шари: "
                    + missing);
            else if (pages > 1)
                App.Message($"Нарузка: таблиця займає {pages} аркуші(в) "
                    + "одиничного формату, які вже розташовані в одну лінію.");
        }
        finally
        {
            tr.Dispose();
        }
    }

    internal static void Report(string text)
    {
        // The message log stays in every mode; outside the console the
        // dialog is shown too.
        App.Message(text);
        if (!App.IsConsole) ShowInfo(text);
    }

    static void ShowInfo(string text)
    {
        Dialogs.Info(text);
    }

    /// <summary>
    /// In console mode every confirmation counts as yes.
    /// </summary>
    static bool Confirm(string text)
    {
        // Console/tests: confirm without a dialog.
        return App.IsConsole || ShowConfirm(text);
    }

    static bool ShowConfirm(string text)
    {
        return Dialogs.Confirm(text);
    }

    /// <summary>Checklist dialog for bulk drawing operations.</summary>
    static bool ShowPreview(string title, string[] headers,
        List<string[]> rows, List<bool> skip, List<string> checked_)
    {
        return Dialogs.Preview(title, headers, rows, skip, checked_, null);
    }

    [CommandMethod("NZ_SELFTEST")]
    public void SelfTest()
    {
        ErrorLog.Run("Нарузка: самоперевірка", RunSelfTest);
    }
}
