/*
 * Provides the coordinate-binding, coordinate-table and kerb commands, plus two helpers that
 * measure entity extents and one that writes a substation report to a file. GeoBindInteractive
 * turns a picked cross and the typed coordinates into a shift, optionally checks it against a
 * second cross, and stores the result in ProjectSettings; GeoTableReport needs that stored binding
 * and runs the binding first when it is missing. Every kerb command routes through RunKerbCommand,
 * which gathers polylines by one of four modes and then writes the same three attribute strings to
 * all of them. ExportSubstationReport runs the network calculation inside a transaction that it
 * aborts, so only the output file is written.
 */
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
using App.Text;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;
using static Ixdavel.Acad.Ui.Dialogs;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Builds an HTML report (names pass through EncodeHtml) with one table per bus section of the
    /// substation, followed by a feeder table, and overwrites the file at path with it.
    /// </summary>
    private static void ExportSubstationReport(Database db, ProjectSettings settings, TpRecord tp, string path)
    {
        StringBuilder report = new StringBuilder(StringTable.LoadString11324());
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            string id = CableLayout.HandleOf(tp.Id);
            // NetCalc.Whole, NetCalc.Substations and NetCalc.WholeProblems are read right after
            // this call, so the calculation has to run before them.
            NetCalc.CalculateAll(db, tr, settings);
            // If the substation has no entry in Whole, the out value stays null and LoadTable
            // receives null.
            NetCalc.Whole.TryGetValue(id, out SubstationResult whole);
            // The substation may have several bus sections, and each produces its own block,
            // ordered by section number.
            foreach (SubstationResult substation in NetCalc.Substations
                .Where(s => s.Id == id)
                .OrderBy(s => s.BusSection))
            {
                ReportBlock block = LoadTable(substation, NetCalc.Reference.ULineKv, whole,
                    NetCalc.WholeProblems.GetValueOrDefault(id));
                report.Append(StringTable.LoadString11325())
                    .Append(EncodeHtml(substation.Name))
                    .Append(StringTable.LoadString11326())
                    .Append(string.Concat((block.Head ?? Array.Empty<string>()).Select(cell => DelegateCache.Instance.WrapRowText(cell))))
                    .Append(StringTable.LoadString11327());
                for (int i = 0; i < block.Rows.Count; i++)
                {
                    report.Append(StringTable.LoadString11328())
                        .Append(block.Sections.Contains(i) ? StringTable.LoadString11329() : StringTable.GetString30())
                        .Append(StringTable.LoadString11330())
                        .Append(string.Concat(block.Rows[i].Select((cell, index) => DelegateCache.Instance.DescribeBusRow(cell, index))))
                        .Append(StringTable.LoadString11327());
                }
                report.Append(StringTable.LoadString11331());
            }
            KlPlan plan = CableLayout.Plan(db, tr, settings);
            // FeedChecks.Read runs twice, once for EkScheme.Calc and once for EkScheme.Model, and
            // both use the same cable plan.
            OneLineModel model = EkScheme.Model(db, tr, settings, FeedChecks.Read(tr, tp.Id), plan,
                EkScheme.Calc(db, tr, settings, FeedChecks.Read(tr, tp.Id), plan));
            report.Append(StringTable.LoadString11332());
            string format = StringTable.GetString1718();
            // Feeders are sorted with NaturalComparer, so a name with a 2 comes before a name with
            // a 10.
            foreach (OneLineFeeder feeder in model.Feeders.OrderBy(f => f.Name, NaturalComparer.Instance))
            {
                // Emergency values are nullable and print as the filler string when missing.
                // Normal Kw and CurrentA print as 0 when missing, through GetValueOrDefault.
                string emergencyKw = feeder.KwEmergency is double kwEmergency
                    ? App.Num(kwEmergency, format)
                    : StringTable.GetString30();
                string emergencyA = feeder.CurrentEmergencyA is double currentEmergency
                    ? App.Num(currentEmergency, format)
                    : StringTable.GetString30();
                report.Append(StringTable.LoadString11333())
                    .Append(EncodeHtml(feeder.Name))
                    .Append(StringTable.LoadString11334())
                    .Append(feeder.Bus)
                    .Append(StringTable.LoadString11335())
                    .Append(EncodeHtml(feeder.TargetName))
                    .Append(StringTable.LoadString11334())
                    .Append(App.Num(feeder.Kw.GetValueOrDefault(), format))
                    .Append(StringTable.LoadString11334())
                    .Append(App.Num(feeder.CurrentA.GetValueOrDefault(), format))
                    .Append(StringTable.LoadString11334())
                    .Append(emergencyKw)
                    .Append(StringTable.LoadString11334())
                    .Append(emergencyA)
                    .Append(StringTable.LoadString11335())
                    .Append(EncodeHtml(feeder.NoCalc))
                    .Append(StringTable.LoadString11336());
            }
            report.Append(StringTable.LoadString11331());
            // The transaction is aborted rather than committed, so anything the calculation wrote
            // to the database is discarded. The report text is already in memory at this point.
            tr.Abort();
            File.WriteAllText(path, report.ToString(), new UTF8Encoding(false));
        }
    }

    /// <summary>
    /// Finds the smallest box aligned to angle that holds the entities. Each point is rotated by
    /// -angle, the axis-aligned box is taken in that frame, and two of its corners are rotated
    /// back. With angle 90°, the point (1,0) becomes (0,-1). Returns null when no entity gave a
    /// point.
    /// </summary>
    private static string GetRotatedBoundsText(Transaction tr, IEnumerable<ObjectId> ids, double angle)
    {
        Matrix3d rotation = Matrix3d.Rotation(-angle, Vector3d.ZAxis, Point3d.Origin);
        Matrix3d back = Matrix3d.Rotation(angle, Vector3d.ZAxis, Point3d.Origin);
        // The start values are chosen so that the first point sets all four bounds, and x0 > x1
        // afterwards means nothing was added.
        double x0 = double.MaxValue;
        double y0 = double.MaxValue;
        double x1 = double.MinValue;
        double y1 = double.MinValue;

        void ExpandBounds(Point3d point)
        {
            Point3d rotated = point.TransformBy(rotation);
            x0 = Math.Min(x0, rotated.X);
            y0 = Math.Min(y0, rotated.Y);
            x1 = Math.Max(x1, rotated.X);
            y1 = Math.Max(y1, rotated.Y);
        }

        foreach (ObjectId id in ids)
        {
            if (id.IsErased)
            {
                continue;
            }
            if (tr.GetObject(id, OpenMode.ForRead) is not Entity entity)
            {
                continue;
            }
            if (entity is Table table)
            {
                try
                {
                    // The table is opened for write and its layout regenerated so that Width and
                    // Height are current. If this fails, the table is measured as it stands.
                    table.UpgradeOpen();
                    table.GenerateLayout();
                }
                catch
                {
                }
                Vector3d along = table.Direction.GetNormal();
                Vector3d side = new Vector3d(-along.Y, along.X, 0);
                // The table is measured to the side of its direction opposite to side, and at
                // least 1.5 times its width deep. Width 100 and height 40 give a depth of 150.
                double depth = Math.Max(table.Height, 1.5 * table.Width);
                foreach (Point3d corner in new[]
                {
                    table.Position,
                    table.Position + along * table.Width,
                    table.Position - side * depth,
                    table.Position + along * table.Width - side * depth
                })
                {
                    ExpandBounds(corner);
                }
            }
            else
            {
                try
                {
                    // All four corners of the extents are added, not just min and max, because
                    // after rotation any corner can be an extreme. Entities whose extents throw
                    // are skipped.
                    Extents3d extents = entity.GeometricExtents;
                    ExpandBounds(extents.MinPoint);
                    ExpandBounds(extents.MaxPoint);
                    ExpandBounds(new Point3d(extents.MinPoint.X, extents.MaxPoint.Y, 0));
                    ExpandBounds(new Point3d(extents.MaxPoint.X, extents.MinPoint.Y, 0));
                }
                catch
                {
                }
            }
        }
        if (x0 > x1)
        {
            return null;
        }
        // The margin is 2% of the longer side: a 200 by 100 box is widened by 4 on each side.
        double margin = 0.02 * Math.Max(x1 - x0, y1 - y0);
        // The two returned points are opposite corners of the rotated box. When angle is not zero
        // they do not bound the box in WCS.
        Point3d lower = new Point3d(x0 - margin, y0 - margin, 0).TransformBy(back);
        Point3d upper = new Point3d(x1 + margin, y1 + margin, 0).TransformBy(back);
        string format = StringTable.GetString516();
        return StringTable.LoadString8110()
            + lower.X.ToString(format)
            + StringTable.GetString149()
            + lower.Y.ToString(format)
            + StringTable.GetString150()
            + upper.X.ToString(format)
            + StringTable.GetString149()
            + upper.Y.ToString(format);
    }

    /// <summary>
    /// Returns the minimum and maximum corners of the combined WCS extents of the entities, or null
    /// when none of them are live entities with measurable extents.
    /// </summary>
    private static (Point3d, Point3d)? GetExtentsCorners(Transaction tr, List<ObjectId> ids)
    {
        Extents3d? bounds = null;
        foreach (ObjectId id in ids)
        {
            if (id.IsErased)
            {
                continue;
            }
            if (tr.GetObject(id, OpenMode.ForRead) is not Entity entity)
            {
                continue;
            }
            try
            {
                Extents3d extents = entity.GeometricExtents;
                if (bounds is Extents3d current)
                {
                    // Extents3d is a struct, so the pattern variable is a copy. The enlarged copy
                    // has to be stored back into bounds.
                    current.AddExtents(extents);
                    bounds = current;
                }
                else
                {
                    bounds = extents;
                }
            }
            catch
            {
            }
        }
        if (bounds is not Extents3d result)
        {
            return null;
        }
        return (result.MinPoint, result.MaxPoint);
    }

    [CommandMethod("NZ_KOORD_PRIVYAZKA")]
    public void GeoBind() => ErrorLog.Run("Привязка координат", GeoBindInteractive);

    /// <summary>
    /// Binds the drawing to survey coordinates. The user picks a cross, and the difference between
    /// its typed coordinates and its drawing position scaled to metres is stored as GeoDx/GeoDy. A
    /// second cross can be picked to check the shift.
    /// </summary>
    private void GeoBindInteractive()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        // Everything below scales drawing units to metres, so the command stops when MetersPerUnit
        // cannot be ensured.
        if (!EnsureMetersPerUnit(settings))
        {
            return;
        }
        double units = settings.MetersPerUnit ?? 1.0;
        PromptPointResult pick = ed.GetPoint("\nПеревязка подложки. Укажите запаленный крест на проекте");
        if (pick.Status != PromptStatus.OK)
        {
            return;
        }
        GeoCross cross;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            cross = Geo.ReadCross(db, tr, settings,
                pick.Value.TransformBy(ed.CurrentUserCoordinateSystem));
            tr.Commit();
        }
        double? xProject = cross.X;
        double? yProject = cross.Y;
        string systemName = settings.GeoName;
        // In console mode there is no dialog, so the coordinates read from the cross itself are
        // used.
        if (!App.IsConsole)
        {
            GeoWindow input = new GeoWindow("Привязка координат", cross, units, systemName, false);
            if (Modal.Show(input) is not true)
            {
                return;
            }
            xProject = input.X;
            yProject = input.Y;
            systemName = input.SystemName;
        }
        if (xProject is null || yProject is null)
        {
            Report("Значения не введены — привязка не выполнена");
            return;
        }
        // Axes are crossed: the survey X is matched against the drawing Y and the survey Y against
        // the drawing X. With 0.001 m per unit, drawing Y 5000000 is 5000 m, so an entered X of
        // 5012.3 gives dx = 12.3.
        double dx = xProject.Value - cross.Point.Y * units;
        double dy = yProject.Value - cross.Point.X * units;
        // Shifts under 5 mm are rounded to zero.
        if (Math.Abs(dx) < 0.005)
        {
            dx = 0;
        }
        if (Math.Abs(dy) < 0.005)
        {
            dy = 0;
        }
        string format = StringTable.GetString2051();
        bool consistent = false;
        string status = "Координаты привязаны";
        PromptPointOptions second = new PromptPointOptions(
            "\n2-й запаленный крест для контроля (Enter — без контроля)")
        {
            AllowNone = true
        };
        PromptPointResult secondPick = ed.GetPoint(second);
        if (secondPick.Status == PromptStatus.OK)
        {
            GeoCross check;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                check = Geo.ReadCross(db, tr, settings,
                    secondPick.Value.TransformBy(ed.CurrentUserCoordinateSystem));
                tr.Commit();
            }
            double? xCheck = check.X;
            double? yCheck = check.Y;
            if (!App.IsConsole)
            {
                GeoWindow checkInput = new GeoWindow(
                    "Привязка координат — контроль", check, units, systemName, true);
                if (Modal.Show(checkInput) is true)
                {
                    xCheck = checkInput.X;
                    yCheck = checkInput.Y;
                }
                else
                {
                    xCheck = null;
                    yCheck = null;
                }
            }
            if (xCheck is null || yCheck is null)
            {
                status = "во 2-м кресте координаты не введены не введены";
            }
            else if (Math.Sqrt(Math.Pow(check.Point.X - cross.Point.X, 2)
                + Math.Pow(check.Point.Y - cross.Point.Y, 2)) * units < 1.0)
            {
                status = "контроль пропущен — тот же крест";
            }
            else
            {
                // The error is the second cross's position predicted by the shift minus its typed
                // value. Each axis must be within 5 cm.
                double errX = check.Point.Y * units + dx - xCheck.Value;
                double errY = check.Point.X * units + dy - yCheck.Value;
                consistent = Math.Abs(errX) <= 0.05 && Math.Abs(errY) <= 0.05;
                status = consistent
                    ? $"координаты верны — расхождение "
                    + $"{App.Num(Math.Abs(errX), format)} м {App.Num(Math.Abs(errY), format)} м"
                    : $"координаты не верны — расхождение "
                    + $"{App.Num(errX, format)} м {App.Num(errY, format)} м";
            }
        }
        // The binding is saved whatever the check found. GeoChecked records only whether the check
        // passed.
        settings.GeoBound = true;
        settings.GeoDx = dx;
        settings.GeoDy = dy;
        settings.GeoChecked = consistent;
        settings.GeoName = systemName;
        settings.Save(db);
        string shiftFormat = StringTable.LoadString11119();
        string shift = dx != 0 || dy != 0
            ? $"Подложка сдвинута: X+{App.Num(dx, shiftFormat)} Y+{App.Num(dy, shiftFormat)} м. "
            : "Подложку сдвигать не потребовалось. ";
        Report(shift
            + $"Крест 1: X {App.Num(xProject.Value, format)} м Y {App.Num(yProject.Value, format)} м — {status}."
            + StringTable.LoadString11125());
    }

    [CommandMethod("NZ_KOORD_VEDOMOST", CommandFlags.UsePickSet)]
    public void GeoTable() => ErrorLog.Run("Ведомость координат", GeoTableReport);

    /// <summary>
    /// Builds the coordinate table for the preselected lines. If there is no preselection, null is
    /// passed to Geo.Lines instead of ids. The binding runs first when it is missing.
    /// </summary>
    private void GeoTableReport()
    {
        Document doc = Doc;
        Editor ed = doc.Editor;
        Database db = doc.Database;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(settings))
        {
            return;
        }
        // The pick-first set is captured before any binding prompts run.
        PromptSelectionResult selection = ed.SelectImplied();
        if (!settings.GeoBound)
        {
            if (App.IsConsole)
            {
                Report("Подложка не привязана — сначала команда привязки");
                return;
            }
            if (!ShowConfirm("Подложка не привязана. Сдвинуть подложку по запаленным крестам сейчас?"))
            {
                return;
            }
            GeoBindInteractive();
            // GeoBindInteractive saves through its own settings object, so the settings are loaded
            // again to see the new binding.
            settings = ProjectSettings.Load(db);
            if (!settings.GeoBound)
            {
                return;
            }
        }
        DocTable table;
        List<(ObjectId entity, string farsId, Point3d point)> labels;
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            List<ObjectId> lines = Geo.Lines(db, tr,
                selection.Status == PromptStatus.OK ? selection.Value.GetObjectIds() : null);
            table = Geo.Table(db, tr, settings, lines, out labels);
            tr.Commit();
        }
        // A table with no rows is reported and nothing is drawn or labelled.
        if (table.Rows.Count == 0)
        {
            Report("Ведомость не построена: линий нет, либо крестов привязки / ползунка не нашлось в DOC");
            return;
        }
        // The preview is shown outside any transaction. Labels are written only after it is
        // accepted, in a second transaction.
        if (!ShowPreview(table))
        {
            return;
        }
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            Geo.Label(db, tr, settings, labels);
            tr.Commit();
        }
        // The table is placed after the labels are written and their transaction is committed.
        PlaceDocTable(doc, settings, table, null, null);
        if (!settings.GeoChecked)
        {
            App.Message("Координаты не проверены вторым крестом (команда NZKOORDPRIVYAZKA)");
        }
    }

    [CommandMethod("NZ_KROMKA", CommandFlags.UsePickSet)]
    public void KerbPick() => ErrorLog.Run(StringTable.LoadString11350(), SetPickMode);

    [CommandMethod("NZ_KROMKA_NACHERTIT")]
    public void KerbDraw() => ErrorLog.Run(StringTable.LoadString11351(), SetDrawMode);

    [CommandMethod("NZ_KROMKA_SLOI", CommandFlags.UsePickSet)]
    public void KerbLayer() => ErrorLog.Run(StringTable.LoadString11352(), SetLayerMode);

    [CommandMethod("NZ_KROMKA_CHAST")]
    public void KerbPart() => ErrorLog.Run(StringTable.LoadString11353(), SetPartMode);

    /// <summary>
    /// Gathers kerb polylines by mode, lets the user choose three attribute strings in one dialog,
    /// writes those strings to every gathered kerb and reports the road norm that matches them.
    /// Draw creates a new polyline. Pick and Layer collect existing ones. Every other mode goes to
    /// CutKerbSegment.
    /// </summary>
    private void RunKerbCommand(KerbMode mode)
    {
        Document doc = Doc;
        Database db = doc.Database;
        Editor ed = doc.Editor;
        ProjectSettings settings = ProjectSettings.Load(db);
        if (!EnsureMetersPerUnit(settings))
        {
            return;
        }
        List<ObjectId> kerbs = new List<ObjectId>();
        List<string> notes = new List<string>();
        if (mode == KerbMode.Draw)
        {
            List<Point3d> points = CollectRoutePoints(ed, settings, null, null,
                StringTable.LoadString11354(), StringTable.LoadString11355(), StringTable.LoadString11356(),
                40, null, null);
            // A kerb needs at least two points, so a shorter route ends the command without
            // creating anything.
            if (points == null || points.Count < 2)
            {
                return;
            }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The drawn polyline is created with the default strings at once, and they are
                // rewritten below.
                kerbs.Add(Kerbs.Add(db, tr, points.Select(p => new Point2d(p.X, p.Y)).ToList(), ObjectId.Null,
                    StringTable.GetString4131(), StringTable.GetString4132(), StringTable.GetString4133()));
                tr.Commit();
            }
        }
        else if (mode == KerbMode.Pick)
        {
            if (!CollectKerbs(doc, kerbs, notes))
            {
                return;
            }
        }
        else if (mode == KerbMode.Layer)
        {
            if (!CollectSingleKerbLayer(doc, kerbs, notes))
            {
                return;
            }
        }
        else if (!CutKerbSegment(doc, kerbs))
        {
            return;
        }
        // When no kerbs were gathered, the collected notes are reported, or the default message if
        // there are none.
        if (kerbs.Count == 0)
        {
            Report(notes.Count > 0 ? string.Join(StringTable.GetString63(), notes) : StringTable.LoadString11357());
            return;
        }
        string place = StringTable.GetString4131();
        string build = StringTable.GetString4132();
        string curb = StringTable.GetString4133();
        if (!App.IsConsole)
        {
            KerbWindow window = new KerbWindow(GeoScan.VliData, place, build, curb, kerbs.Count);
            // Cancelling the dialog keeps the default strings and still applies them, and the
            // command goes on.
            if (Modal.Show(window) is true)
            {
                place = window.Place;
                build = window.Build;
                curb = window.Curb;
            }
        }
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in kerbs)
            {
                // Each gathered id is cast to Polyline, and the cast throws for any other entity
                // type.
                Polyline polyline = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
                Dictionary<string, string> data = NzStore.Read(tr, polyline);
                // The stored value under the LoadString9707 key is resolved through Kerbs.Source
                // and written back together with the new strings.
                Kerbs.Write(tr, polyline, Kerbs.Source(db, data.GetValueOrDefault(StringTable.LoadString9707())),
                    place, build, curb, null);
            }
            tr.Commit();
        }
        // road is null when GeoScan.VliData is null or Road returns null. The norm part of the
        // report then becomes the filler string.
        RoadCase road = GeoScan.VliData?.Road(place, build, curb);
        string head = $"{StringTable.LoadString11358()}{kerbs.Count}{StringTable.LoadString11359()}"
            + $"{StringTable.LoadString11360()}{StringTable.LoadString11361()}";
        string norm = road == null
            ? StringTable.GetString30()
            : $"{StringTable.LoadString11362()}{road.Value}{StringTable.GetString1344()}{road.Measure}"
            + $"{StringTable.Text710()}{road.Main}{StringTable.GetString1475()}";
        Report(head + norm
            + (notes.Count > 0 ? StringTable.GetString63() + string.Join(StringTable.GetString63(), notes) : StringTable.GetString30())
            + StringTable.LoadString11363());
    }
}
