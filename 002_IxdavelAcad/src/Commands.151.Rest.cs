using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad;

namespace Ixdavel.Acad;

public partial class Commands
{

    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Диагностики по фактическому состоянию чертежа (обратный путь: проекция из DWG в модель + сверка решений).
        /// Ничего не меняет и не обновляет слои — только анализ. Отчёт — в zaboiKl.txt.
        /// </summary>
        internal void ExportPlanReport2()
        {
            var db = Commands.Doc.Database;
            ProjectSettings set = ProjectSettings.Load(db);
            var sb = new StringBuilder();

            using var tr = db.TransactionManager.StartTransaction();

            var lookup = new LineNameLookup { plan = CableLayout.Plan(db, tr, set) };
            // With no MetersPerUnit set, lengths are printed in drawing units as if they were
            // meters.
            double mpu = set.MetersPerUnit ?? 1;

            foreach (KlLineRecord rec in lookup.plan.Lines)
            {
                var pl = (Polyline)tr.GetObject(rec.Id, OpenMode.ForRead);
                sb.AppendLine($"К {rec.Name}  id={rec.Id.Handle}  {(PoleLayout.IsLine(rec) ? "линия" : "кабель")}  калибр {rec.CableText(CableLayout.Reference)}  {pl.Length * mpu:F1} м  резерв {(rec.ReserveId.IsNull ? "—" : lookup.plan.Line(rec.ReserveId)?.Name)}  рядом {string.Join(", ", rec.Beside.Select(lookup.NameSelector ??= lookup.GetLineName))}");
            }
            foreach (TrenchRecord rec in lookup.plan.Trenches)
                sb.AppendLine($"Т {rec.Name}  id={rec.Id.Handle}  контура: {string.Join(", ", rec.Members.Select(lookup.HandleNameSelector ??= lookup.GetLineNameOrHandle))}");
            foreach (Ixdavel.Core.Kl.TrenchSegment seg in lookup.plan.Segments)
                sb.AppendLine($"Сегмент {seg.Title}: траншея {seg.TrenchName}{(seg.Own ? " (своя)" : "")}  {seg.FromM:F1}–{seg.ToM:F1} м  кабели: {string.Join(", ", seg.Cables.Select(CableLabelSelector ??= Instance.FormatCableLabel))}  угольник: {seg.Type?.Name}");

            // орфаны: блоки бортика и угольники без записи в модели
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (id.IsErased || tr.GetObject(id, OpenMode.ForRead) as BlockReference is not { } br) continue;
                Dictionary<string, string> attrs = NzStore.Read(tr, br);
                if (attrs is not null && attrs.GetValueOrDefault(NzStore.Tag) == NzStore.EdgeKind)
                    sb.AppendLine($"Орфан бортика id={id.Handle} точки {attrs.GetValueOrDefault(NzStore.Num)}/{attrs.GetValueOrDefault("MLAST")}");
            }

            // пары, обдёрнутые не точно
            var lines = lookup.plan.Lines;
            // Each unordered pair of lines is checked once, so cost grows with the square of the
            // line count.
            for (int i = 0; i < lines.Count; i++)
                for (int j = i + 1; j < lines.Count; j++)
                {
                    var a = (Polyline)tr.GetObject(lines[i].Id, OpenMode.ForRead);
                    var b = (Polyline)tr.GetObject(lines[j].Id, OpenMode.ForRead);
                    // Tolerances are given in meters and converted to drawing units. Pairs with no
                    // near stretches are not reported.
                    List<(double A, double B)> inset = KlStack.Near(a, b, set.ToUnits(1.05), set.ToUnits(0.25), set.ToUnits(2));
                    if (inset.Count == 0) continue;
                    // The minimum distance is taken only over the near stretches, then converted
                    // to meters.
                    double floor = KlStack.MinDistance(a, b, inset, set.ToUnits(0.25)) * mpu;
                    sb.AppendLine($"ТРЕВОГА обдёртые не точно: {lines[i].Name} ↔ {lines[j].Name}, отрезков {inset.Count}, {inset.Sum(SegmentLengthSelector ??= Instance.FirstItemIsBql) * mpu:F1} м, дальше {floor:F2} м");
                }

            tr.Commit();

            string folder = Environment.GetEnvironmentVariable(StringTable.DiagFolderVariable());
            string path = Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, "zaboiKl.txt");
            File.WriteAllText(path, sb.ToString(), new System.Text.UTF8Encoding(true));
            App.Message($"Диагностика в {path}");
        }
    }
}
