/*
 * Adds AutoCAD commands and helpers for cable lines. One helper finds where a line runs beside
 * other lines and lays the second cable with them or apart. Another joins the lines that meet at a
 * picked point into one trench. Three commands edit the second-group panel of a picked ТП, draw
 * its cable-network scheme and tabulate pipe lengths. Each step reads or writes inside its own
 * short transaction, and layouts are described only after that transaction is committed. Every
 * path that changes the drawing ends with SyncDrawingLayers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Ixdavel.Acad.Ui;
using static Ixdavel.Acad.Scheme;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Builds the report for a line that has neighbours and acts on the chosen option. Code 3 keeps
    /// the group, 1 lays the cable beside its neighbours or in their trench, 2 lays it apart and 0
    /// does nothing. When choice is null, a dialog asks, except in the console, where 0 is used.
    /// Every exit that does nothing returns At.Wl.
    /// </summary>
    internal static string BuildLineReport(
        Database db,
        ProjectSettings settings,
        ObjectId lineId,
        int? choice = default)
    {
        // When the scale is unset, drawing units count as metres.
        double metersPerUnit = settings.MetersPerUnit ?? 1.0;
        var candidates = CollectNearbyLines(db, settings, lineId, out var line, out var trench, out var plan);
        if (line == null || candidates.Count == 0) {
            return At.Wl;
        }
        // Sorting by the second tuple item, shown as the shared length in metres, makes the
        // candidate with the longest shared run the reference line.
        candidates = candidates.OrderByDescending(c => c.Item2).ToList();
        var nearest = candidates[0].Item1;
        // The order is reference, this line, then the rest. The reference comes first because the
        // later layout calls take it as the base line.
        var lines = new List<KlLineRecord> { nearest, line };
        lines.AddRange(candidates.Skip(1).Select(c => c.Item1));
        // The from and to bounds span all candidates and appear only in the message text.
        var from = candidates.Min(c => c.Item3);
        var to = candidates.Max(c => c.Item4);
        var text = $"Додаткова пара лінії {line.Name}: поруч {string.Join("; ", candidates.Select(c => c.Item1.Name))}, "
            + $"спільно до {App.Num(candidates.Max(c => c.Item2), At.By())} м, "
            + $"від {App.Num(from, At.By())} до {App.Num(to, At.By())} м. "
            + $"Округ «{line.Name}».";
        double start = 0.0;
        var end = 0.0;
        using (var tr = db.TransactionManager.StartTransaction()) {
            var nearestPolyline = (Polyline)tr.GetObject(nearest.Id, OpenMode.ForRead);
            var polyline = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
            // Tolerances are given in metres and converted to units. The overlap span runs from
            // the smallest range start to the largest range end, and stays 0 to 0 when nothing
            // overlaps.
            var overlaps = KlStack.Near(nearestPolyline, polyline,
                settings.ToUnits(1),
                settings.ToUnits(0.25),
                settings.ToUnits(1), settings.ToUnits(5));
            if (overlaps.Count > 0) {
                start = overlaps.Min(o => o.Item1);
                end = overlaps.Max(o => o.Item2);
            }
            // Widening applies only to a non-empty span and only when the reference is not this
            // line's own reserve.
            if (end > start && line.ReserveId != nearest.Id)
                (start, end) = KlStack.Widen(
                    nearestPolyline,
                    polyline,
                    settings.ToUnits(1),
                    settings.ToUnits(0.25), start, end);
            tr.Commit();
        }
        if (trench != null) {
            var reserveId = line.ReserveId;
            // A trench that already holds this line's reserve is dropped, so the cable is laid
            // along the overlap span instead.
            if (!reserveId.IsNull && trench.Members.Contains(line.ReserveId)) {
                trench = null;
            }
        }
        // Without a trench the length comes from the span. For example, 10 to 50 units at 0.5 m
        // per unit gives 20 m.
        var lengthM = trench?.LengthM ?? (end - start) * metersPerUnit;
        var info = BuildJointLayingInfo(
            plan,
            trench == null ? lines : new List<KlLineRecord> { line },
            trench,
            lengthM,
            text,
            settings,
            null,
            At.Wl);
        // Laying together is offered only when BuildJointLayingInfo reports no blocking reason.
        var canLayTogether = info.OneBlocked.Length == 0;
        var options = new List<(string, int)> {
            ("Зберегти", 3),
        };
        if (canLayTogether)
            options.Add((trench != null
                ? "Знайти свою трубу й додати другий кабель поруч: "
                  + CableLayout.TrenchShown(db, settings, trench)
                : "Знайти спільну трасу й додати другий кабель поруч.",
                1));
        options.Add(("Окремо від своєї групи: додати віддалений кабель, а далі обидві лінії в одну трубу.", 2));
        options.Add(("Не виконувати", 0));
        // An explicit choice skips the dialog entirely.
        var chosen = choice
            ?? (App.IsConsole
                ? 0
                : ChooseOption(
                    "Додаткова пара",
                    text
                    + (canLayTogether
                        ? "; " + info.One
                        : " Разом укласти не можна: " + info.OneBlocked + "."),
                    "Вирішення",
                    options,
                    null));
        // Keeping the group returns the DescribeLeadRun report alone, without the layout-info
        // suffix.
        if (chosen.GetValueOrDefault() == 3) {
            var report = DescribeLeadRun(
                db,
                settings,
                lines.Select(l => l.Id).ToList(),
                nearest.Id);
            SyncDrawingLayers(db, settings);
            return report;
        }
        // A null choice (dialog closed) or an unknown code stops here. Code 1 is refused when
        // laying together is blocked, even if it was passed in explicitly.
        if (!(chosen == 1 || chosen == 2) || chosen == 1 && !canLayTogether) {
            return At.Wl;
        }
        var together = chosen == 1;
        string result;
        // In the trench case only this line is laid. The span arguments are zero and the trench
        // length is used.
        if (trench != null && together) {
            result = DescribeLayout(db, settings, new List<KlLineRecord> { line }, line, 0, 0,
                trench.LengthM, true,
                trench,
                out _, Math.Max(5.0, 1.1), null, null, false, false);
        } else if (!(end > start) && together) {
            // Laying together needs a positive overlap span. Laying apart (code 2) still reaches
            // the last branch without one.
            result = At.Wl;
        } else {
            result = DescribeLayout(db, settings, lines, nearest, start, end,
                (end - start) * metersPerUnit, together, null,
                out _, Math.Max(5.0, 1.1), null, null, false, false);
        }
        SyncDrawingLayers(db, settings);
        // An empty layout description counts as nothing done. Otherwise the together or beside
        // note is appended.
        if (result.Length <= 0)
            return At.Wl;
        return result + "; " + (together ? info.One : info.Beside);
    }

    /// <summary>
    /// Returns lines whose polylines pass within 0.1 m of the point in plan. The line itself is
    /// skipped, and so are its reserve pairing in either direction and lines marked Beside in
    /// either direction. Lines already cabled in the segment are skipped too.
    /// </summary>
    internal static List<KlLineRecord> FindNeighbourLines(
        Transaction tr,
        KlPlan plan,
        ObjectId lineId,
        Point3d point,
        Ixdavel.Core.Kl.TrenchSegment segment,
        ProjectSettings settings)
    {
        var nearby = new List<KlLineRecord>();
        var line = plan.Line(lineId);
        // A line unknown to the plan gives an empty list.
        if (line == null)
            return nearby;

        foreach (var l in plan.Lines) {
            if (l.Id == lineId) continue;
            if (l.Id == line.ReserveId) continue;
            if (l.ReserveId == lineId) continue;
            if (line.Beside.Contains(l.Id)) continue;
            if (l.Beside.Contains(lineId)) continue;
            if (segment != null && segment.Cables.Any(c => c.LineId == CableLayout.HandleOf(l.Id))) continue;
            if (tr.GetObject(l.Id, OpenMode.ForRead) is not Polyline polyline) continue;
            // The point is lifted to the polyline's elevation and the distance is measured in 2D,
            // so height differences do not exclude a line.
            var closest = polyline.GetClosestPointTo(new Point3d(point.X, point.Y, polyline.Elevation), false);
            if (new Point2d(closest.X, closest.Y).GetDistanceTo(new Point2d(point.X, point.Y)) <= settings.ToUnits(0.1))
                nearby.Add(l);
        }

        var result = new List<KlLineRecord>();
        // A line is dropped when its reserve already has a cable in the segment. When both lines
        // of a reserve pair are nearby, only the one met first is kept.
        foreach (var l in nearby)
            if (!segment.Cables.Any(c => c.LineId == CableLayout.HandleOf(l.ReserveId)) && !result.Any(o => o.Id == l.ReserveId))
                result.Add(l);

        return result;
    }

    internal static string DescribeJoinedTrench(
        Database db,
        ProjectSettings settings,
        ObjectId lineId,
        Point3d point,
        List<ObjectId> otherIds)
    {
        // Starting from the extreme values makes the first accepted overlap set both ends. If
        // nothing is accepted, the check end <= start below ends the method.
        double start = double.MaxValue;
        var end = double.MinValue;
        KlLineRecord line;
        var joined = new List<KlLineRecord>();
        TrenchRecord trench = null;
        string result;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var plan = CableLayout.Plan(db, tr, settings);
            line = plan.Line(lineId);
            var polyline = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
            // The station is the distance along the picked line to the point, in drawing units.
            var station = CableLayout.DistAt(polyline, new Point2d(point.X, point.Y));
            if (plan.Layout.TryGetValue(lineId, out var layout))
            {
                // The trench is taken from the layout piece that contains the picked station
                // (pieces are in metres, the station in drawing units).
                var shared = layout.Pieces.FirstOrDefault(p => p.FromM <= station * (settings.MetersPerUnit ?? 1.0) && p.ToM >= station * (settings.MetersPerUnit ?? 1.0))?.Shared;
                if (shared != null) trench = shared.Trench;
            }
            foreach (var otherId in otherIds)
            {
                var other = plan.Line(otherId);
                if (other == null) continue;
                if (tr.GetObject(otherId, OpenMode.ForRead) is not Polyline otherPolyline) continue;
                // Only overlap ranges that contain the station count. From each other line, only
                // the first such range extends the span.
                var overlaps = KlStack.Near(polyline, otherPolyline,
                    settings.ToUnits(0.1),
                    settings.ToUnits(0.25), settings.ToUnits(1), 0)
                    .Where(r => r.Item1 <= station && station <= r.Item2).ToList();
                if (overlaps.Count == 0) continue;
                start = Math.Min(start, overlaps[0].Item1);
                end = Math.Max(end, overlaps[0].Item2);
                joined.Add(other);
            }
            tr.Commit();
        }
        // Returns At.Wl when the line is unknown or no other line overlaps at the station.
        if (line == null || joined.Count == 0 || end <= start)
            return At.Wl;
        if (trench != null)
        {
            // An existing trench receives only the other lines, and the first of them is the
            // reference. The picked line is not added again.
            result = DescribeLayout(db, settings, joined, joined[0], 0, 0, trench.LengthM, true, trench,
                out _, 5, null, null, false, false);
        }
        else
        {
            // Without a trench, the picked line leads the list and is the reference. The length is
            // the span converted to metres.
            joined.Insert(0, line);
            result = DescribeLayout(db, settings, joined, line, start, end,
                (end - start) * (settings.MetersPerUnit ?? 1.0), true, null,
                out _, 5, null, null, false, false);
        }
        SyncDrawingLayers(db, settings);
        return result;
    }

    [Autodesk.AutoCAD.Runtime.CommandMethod(
        "NZ_TP_RU",
        Autodesk.AutoCAD.Runtime.CommandFlags.UsePickSet)]
    public void TpRu() =>
        ErrorLog.Run("«ТП–РУ»", () =>
        {
            // Collects the second-group panel data for the picked ТП and shows it in RuWindow.
            // Only when the window is confirmed is the ТП written back, followed by a summary of
            // the panel.
            var doc = Doc;
            var db = doc.Database;
            var settings = ProjectSettings.Load(db);
            var tp = PickTp(doc, "РУ другої групи");
            if (tp == null)
                return;
            Dictionary<int, List<double?>> sections;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                sections = CollectFeederSections(db, tr, settings, tp);
                tr.Commit();
            }
            // In the console the sections are collected, but nothing is shown or written.
            if (App.IsConsole) return;
            var shown = Modal.Show(new RuWindow(tp, sections));
            // A false or null dialog result leaves the drawing untouched.
            if (shown != true)
                return;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                FeedChecks.Write(db, tr, tp, settings);
                tr.Commit();
            }
            var ru = tp.RuOrDefault();
            var remarks = ru.Remarks();
            // The summary counts sections, sources and couplers and adds the remarks when there
            // are any.
            App.Message(
                $"{tp.Name}, намальовано. У РУ секцій: {ru.Sections}, джерел: {ru.Sources.Count}, переходів: {ru.Couplers.Count}.\r\n{ru.AtsText}."
                + (remarks.Count > 0 ? $"\r\n{string.Join("; ", remarks)}" : At.Wl));
        });

    /// <summary>
    /// Groups nominal currents by bus. Keys 1 and 2 always exist, and any bus other than 2 goes to
    /// key 1. Entries come from plan lines when the scale is set and from feeder lines when the
    /// settings are complete. When both hold, both sources add entries.
    /// </summary>
    internal static Dictionary<int, List<double?>> CollectFeederSections(
        Database db,
        Transaction tr,
        ProjectSettings settings,
        TpRecord tp)
    {
        var sections = new Dictionary<int, List<double?>>
        {
            [1] = new List<double?>(),
            [2] = new List<double?>(),
        };
        if (settings.MetersPerUnit.HasValue)
            foreach (var line in EkScheme.LinesOf(CableLayout.Plan(db, tr, settings), tp))
                sections[line.Bus == 2 ? 2 : 1].Add(line.Feeder.NominalA);
        // Only feeder lines whose feeder has a positive bus index are counted.
        if (settings.IsComplete)
            foreach (var feederLine in FeedChecks.FeederLines(db, tr, tp.Id, settings).Where(l => FeedChecks.ReadFeeder(tr, l).Bus > 0))
            {
                // The feeder is read a second time here, after the filter has read it once.
                var feeder = FeedChecks.ReadFeeder(tr, feederLine);
                sections[feeder.Bus == 2 ? 2 : 1].Add(feeder.NominalA);
            }
        return sections;
    }

    [Autodesk.AutoCAD.Runtime.CommandMethod(
        "NZ_KL_SHEMA",
        Autodesk.AutoCAD.Runtime.CommandFlags.UsePickSet)]
    public void KlScheme() =>
        ErrorLog.Run("«Схема кабельної мережі»", () =>
        {
            // Builds the cable-network scheme of the picked ТП. The window can edit lines before
            // the scheme is calculated from the stored data and then updated in place or placed
            // with a jig.
            var doc = Doc;
            var ed = doc.Editor;
            var db = doc.Database;
            var settings = ProjectSettings.Load(db);
            if (!EnsureMetersPerUnit(settings)) {
                return;
            }
            var tp = PickTp(doc, "ТП із двома групами кабелів");
            if (tp == null)
                return;
            if (!App.IsConsole && tp.Transformer2 != null)
            {
                var note = BuildBusSplitNote(db, settings, tp, true, false);
                if (note != null && note.Length > 0)
                    App.Message(note);
            }
            var handle = CableLayout.HandleOf(tp.Id);
            var targets = new Dictionary<ObjectId, string>();
            List<KlLineRecord> lines;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                lines = EkScheme.LinesOf(CableLayout.Plan(db, tr, settings), tp);
                foreach (var l in lines)
                {
                    var vru = DistributionBoard.Read(tr, l.EndId);
                    string target;
                    if (vru == null)
                    {
                        // Without a readable distribution board, the target is the line's end
                        // text, or a fixed default when that text is empty.
                        target = l.EndText.Length > 0 ? l.EndText : "вул. Прикладна, 1";
                    }
                    else
                    {
                        var caption = DistributionBoard.Caption(vru);
                        target = caption != null && caption.Length > 0 ? caption : "ВРУ";
                    }
                    targets[l.Id] = target;
                }
                tr.Commit();
            }
            // A ТП with no lines gets a report and nothing is drawn.
            if (lines.Count == 0)
            {
                Report($"До «{tp.Name}» не підключено жодної лінії.");
                return;
            }
            // The console skips both the window and the write-back, so the scheme is built from
            // what the drawing already holds.
            if (!App.IsConsole)
            {
                var window = new EkSchemeWindow(tp, lines, CableLayout.Reference, l => targets[l.Id]);
                var shown = Modal.Show(window);
                if (!shown.GetValueOrDefault())
                {
                    if (window.OpenTpLines)
                    {
                        // The ТП is made the implied selection so that ShowTpLines acts on it.
                        ed.SetImpliedSelection(new[] { tp.Id });
                        ShowTpLines();
                    }
                    return;
                }
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    FeedChecks.Write(db, tr, tp, settings);
                    foreach (var l in lines)
                        CableLayout.WriteLine(tr, l);
                    tr.Commit();
                }
            }
            OneLineDrawing drawing;
            List<OneLineTable> tables;
            int existingCount;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The ТП and plan are re-read so that values written by the window are used.
                tp = FeedChecks.Read(tr, tp.Id);
                var plan = CableLayout.Plan(db, tr, settings);
                var calc = EkScheme.Calc(db, tr, settings, tp, plan);
                drawing = OneLineLayout.Build(EkScheme.Model(db, tr, settings, tp, plan, calc), EkScheme.Rules());
                tables = EkScheme.CalcTables(tp, plan, calc);
                existingCount = EkScheme.Existing(db, tr, handle).Count;
                tr.Commit();
            }
            var notes = drawing.Notes.Count > 0 ? "; " + string.Join("; ", drawing.Notes) : At.Wl;
            if (existingCount > 0)
            {
                var options = new List<(string, int)> { ("Оновити наявну", 0), ("Вставити нову", 1) };
                var chosen = ChooseOption(
                    "Схема кабельної мережі " + tp.Name,
                    "Схема цієї ТП вже є в кресленні. Оновити її чи вставити нову?",
                    "Вирішення",
                    options,
                    null);
                // Closing the dialog leaves the existing scheme as it is.
                if (!chosen.HasValue)
                    return;
                if (chosen.Value == 0)
                {
                    EkScheme.UpdateResult update;
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        // An in-place update reports the change count and whether the scheme's
                        // composition changed.
                        update = EkScheme.Update(db, tr, settings, handle, drawing, tables, null);
                        tr.Commit();
                    }
                    Report($"Схема {tp.Name} оновлена, змін: {update.Changed}."
                        + (update.SameComposition ? At.Wl : " Склад схеми змінився.")
                        + notes);
                    return;
                }
            }
            // Paper millimetres are converted to drawing units for the jig.
            var unitsPerMm = settings.UnitsPerPaperMm;
            // The frame widens by the calculation tables, which stand 12 paper mm right of the
            // diagram (EkScheme places them so), by the widest of them.
            var jig = new EkSchemeJig(
                drawing,
                unitsPerMm,
                tables.Count == 0 ? 0.0 : GeoCorridorM + tables.Max(t => t.Widths.Sum()),
                settings.ToUnits(settings.TextHeightM),
                "Схема кабельної мережі " + tp.Name,
                AcadTools.DrawingMath.GetViewAngle(db));
            // A cancelled drag returns before anything is erased.
            if (ed.Drag(jig).Status != PromptStatus.OK)
                return;
            int inserted;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // An existing scheme with this handle is erased before insertion, whichever option
                // was chosen.
                if (existingCount > 0)
                    EkScheme.Erase(db, tr, handle);
                // The snapshot taken before insertion lets ToView handle only the tables added by
                // the insert.
                var before = Tables.Snapshot(db, tr);
                inserted = EkScheme.Insert(db, tr, settings, handle, drawing, tables, jig.Target, null);
                Tables.ToView(db, tr, before, jig.Target, null);
                tr.Commit();
            }
            Report($"Схема кабельної мережі {tp.Name} вставлена, ліній: {inserted}." + notes);
        });

    [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_KL_TRUBY")]
    public void KlPipes() =>
        ErrorLog.Run("«Довжина труб»", () =>
        {
            // Calculates pipe lengths, previews the table and places it in the drawing.
            var doc = Doc;
            var db = doc.Database;
            var settings = ProjectSettings.Load(db);
            if (!EnsureMetersPerUnit(settings)) {
                return;
            }
            DocTable table;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                table = CableLayout.Pipes(db, tr, settings);
                tr.Commit();
            }
            // An empty table is reported and not placed.
            if (table.Rows.Count == 0) {
                Report("Довжину труб не пораховано: у документі немає жодного кабелю.");
                return;
            }
            // Declining the preview stops the command before anything is placed.
            if (!ShowPreview(table)) return;
            PlaceDocTable(doc, settings, table, "Довжина труб", null);
        });
}
