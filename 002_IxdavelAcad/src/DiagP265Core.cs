using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Spec;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Ixdavel.Acad;

/// <summary>
/// Диагностика П-265: муфты кабельных линий. Put расставляет муфты заново и пишет их места,
/// Verify проверяет расстановку, Joint — муфты разных линий ближе допустимого сдвига, Dump —
/// линии с длинами, муфтами и примечаниями. Отчёт пишется во временную папку.
/// </summary>
internal static class DiagP265Core
{
    public static void Put() => Run("Ixdavel_P265_put.txt", (plan, log, errors) =>
    {
        CableLayout.PlaceJoints(plan, CableLayout.Reference, null);
        foreach (var lay in Layouts(plan))
            log.AppendLine($"{lay.Line.Name}: муфт {CableLayout.JointsOf(plan, lay.Line).Count}  " +
                string.Join(", ", CableLayout.JointsOf(plan, lay.Line).Select(j => $"№{j.Number} @{F(j.AtM)}")));
    });

    public static void Verify() => Run("Ixdavel_P265_selftest.txt", (plan, log, errors) =>
    {
        foreach (var lay in Layouts(plan))
        {
            var joints = CableLayout.JointsOf(plan, lay.Line);
            // Joints lie inside the line, numbered 1..N in the order they come along it.
            for (int i = 0; i < joints.Count; i++)
            {
                var j = joints[i];
                if (j.Number != i + 1) errors.Add($"{lay.Line.Name}: муфта @{F(j.AtM)} под номером {j.Number} вместо {i + 1}");
                if (j.AtM <= 0 || j.AtM >= lay.LengthM) errors.Add($"{lay.Line.Name}: муфта @{F(j.AtM)} вне линии 0…{F(lay.LengthM)}");
                if (i > 0 && j.AtM <= joints[i - 1].AtM) errors.Add($"{lay.Line.Name}: муфта @{F(j.AtM)} не после @{F(joints[i - 1].AtM)}");
            }
            log.AppendLine($"{lay.Line.Name}: {F(lay.LengthM)} м, муфт {joints.Count}");
        }
    });

    public static void Joint() => Run("Ixdavel_P265_joint.txt", (plan, log, errors) =>
    {
        double shift = CableLayout.Reference.Norms.JointShiftMinM;
        var all = new List<(string Line, ObjectId Id, double AtM, RoutePoint At)>();
        foreach (var lay in Layouts(plan))
        {
            // Drawing units per metre of the line, to put a joint's plan position on its route.
            double k = lay.LengthM > 0 ? RouteGeometry.Length(lay.Points) / lay.LengthM : 0;
            foreach (var j in CableLayout.JointsOf(plan, lay.Line))
                all.Add((lay.Line.Name, lay.Line.Id, j.AtM, RouteGeometry.PointAt(lay.Points, j.AtM * k)));
        }
        log.AppendLine($"муфт {all.Count}, сдвиг не менее {F(shift)} м");
        for (int a = 0; a < all.Count; a++)
            for (int b = a + 1; b < all.Count; b++)
            {
                if (all[a].Id == all[b].Id) continue;
                double d = Math.Sqrt(Math.Pow(all[a].At.X - all[b].At.X, 2) + Math.Pow(all[a].At.Y - all[b].At.Y, 2));
                if (d < shift - 1e-6) errors.Add($"{all[a].Line} @{F(all[a].AtM)} и {all[b].Line} @{F(all[b].AtM)} — {F(d)} м");
            }
    });

    public static void Dump() => Run("Ixdavel_P265_diag.txt", (plan, log, errors) =>
    {
        foreach (var lay in Layouts(plan))
        {
            log.AppendLine($"{lay.Line.Name} ({lay.Line.Handle}): {F(lay.LengthM)} м, участков {lay.Pieces.Count}, в общей траншее {lay.Shared.Count}");
            foreach (var j in CableLayout.JointsOf(plan, lay.Line)) log.AppendLine($"    муфта №{j.Number} @{F(j.AtM)}");
            if (plan.JointNotes.TryGetValue(lay.Line.Id, out var notes))
                foreach (var note in notes) log.AppendLine("    прим.: " + note);
        }
    });

    private static IEnumerable<LineLayout> Layouts(KlPlan plan) =>
        plan.Layout.Values.OrderBy(l => l.Line.Name, NaturalComparer.Instance);

    private static string F(double v) => v.ToString("F2", CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds the cable plan in a transaction that is aborted (the drawing is not changed), runs
    /// the step and writes the report with its findings; "ok" only when there are none.
    /// </summary>
    private static void Run(string file, Action<KlPlan, StringBuilder, List<string>> step)
    {
        Document doc = AcApp.DocumentManager.MdiActiveDocument;
        var log = new StringBuilder();
        var errors = new List<string>();
        try
        {
            var db = doc.Database;
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, ProjectSettings.Load(db));
            step(plan, log, errors);
            tr.Abort();
            foreach (var e in errors) log.AppendLine("! " + e);
            if (errors.Count == 0) log.AppendLine("ok");
        }
        catch (Exception ex) { log.AppendLine("ОШИБКА: " + ex); }
        string path = Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), file);
        File.WriteAllText(path, log.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage("\nДиагностика П-265: " + path + "\n");
    }
}
