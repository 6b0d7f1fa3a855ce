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
using static Ixdavel.Acad.Ui.Dialogs;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{

    private static void ExportSubstationReport(Database db, ProjectSettings settings, TpRecord tp, string path)
    {
        StringBuilder report = new StringBuilder(StringTable.LoadString11324());
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            string id = CableLayout.HandleOf(tp.Id);
            NetCalc.CalculateAll(db, tr, settings);
            // whole stays null when the substation has no whole-network result.
            NetCalc.Whole.TryGetValue(id, out SubstationResult whole);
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
            OneLineModel model = EkScheme.Model(db, tr, settings, FeedChecks.Read(tr, tp.Id), plan,
                EkScheme.Calc(db, tr, settings, FeedChecks.Read(tr, tp.Id), plan));
            report.Append(StringTable.LoadString11332());
            string format = StringTable.GetString1718();
            foreach (OneLineFeeder feeder in model.Feeders.OrderBy(f => f.Name, NaturalComparer.Instance))
            {
                // Missing emergency values print as the empty cell, while missing normal kW and
                // current print as 0.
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
            // Aborting discards any change made in this transaction; the report only reads the
            // drawing.
            tr.Abort();
            // UTF-8 without a byte-order mark.
            File.WriteAllText(path, report.ToString(), new UTF8Encoding(false));
        }
    }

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
            // A kerb polyline needs at least two points; cancelling or picking fewer does nothing.
            List<Point3d> points = CollectRoutePoints(ed, settings, null, null,
                StringTable.LoadString11354(), StringTable.LoadString11355(), StringTable.LoadString11356(),
                40, null, null);
            if (points == null || points.Count < 2)
            {
                return;
            }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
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
        if (kerbs.Count == 0)
        {
            Report(notes.Count > 0 ? string.Join(StringTable.GetString63(), notes) : StringTable.LoadString11357());
            return;
        }
        string place = StringTable.GetString4131();
        string build = StringTable.GetString4132();
        string curb = StringTable.GetString4133();
        // If the dialog is cancelled, the default values are kept and still written to every kerb.
        if (!App.IsConsole)
        {
            KerbWindow window = new KerbWindow(GeoScan.VliData, place, build, curb, kerbs.Count);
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
                // The cast assumes every collected id is a polyline; any other entity throws here.
                Polyline polyline = (Polyline)tr.GetObject(id, OpenMode.ForWrite);
                Dictionary<string, string> data = NzStore.Read(tr, polyline);
                Kerbs.Write(tr, polyline, Kerbs.Source(db, data.GetValueOrDefault(StringTable.LoadString9707())),
                    place, build, curb, null);
            }
            tr.Commit();
        }
        // No norm line is shown when there is no reference data or no matching road case.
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

    [CommandMethod("NZ_KROMKA", CommandFlags.UsePickSet)]
    public void KerbPick() => ErrorLog.Run(StringTable.LoadString11350(), SetPickMode);

    [CommandMethod("NZ_KROMKA_NACHERTIT")]
    public void KerbDraw() => ErrorLog.Run(StringTable.LoadString11351(), SetDrawMode);

    [CommandMethod("NZ_KROMKA_SLOI", CommandFlags.UsePickSet)]
    public void KerbLayer() => ErrorLog.Run(StringTable.LoadString11352(), SetLayerMode);

    [CommandMethod("NZ_KROMKA_CHAST")]
    public void KerbPart() => ErrorLog.Run(StringTable.LoadString11353(), SetPartMode);

}
