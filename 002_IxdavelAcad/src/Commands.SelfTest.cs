using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad;

public partial class Commands
{

    [CommandMethod("NZ_SELFTEST_P175")]
    public void SelfTestP175()
    {
        var db = Doc.Database;
        var sb = new StringBuilder();
        try
        {
            var s = ProjectSettings.Load(db);
            var errs = new List<string>();
            using var tr = db.TransactionManager.StartTransaction();
            // The P175 helpers work in this transaction and drawing.
            var p175 = new RunContextP175 { ActiveTransaction = tr, Settings = s };
            var p175Db = new DatabaseWrapper { db = db };
            // The fixture must start with PairsCat2Apart off. Each mode change is saved and the
            // layers are synced before the next call.
            if (s.PairsCat2Apart) errs.Add("Исходный self-test занял режим PairsCat2Apart");
            s.PairsCat2Apart = true;
            s.Save(db);
            SyncDrawingLayers(db, s);

            var src = p175.GetLineAtDepth(-60, 0, ref p175Db);
            var dst = p175.GetLineAtDepth(-60, 1, ref p175Db);
            if (p175.FindTrench(src.Id, dst.Id, ref p175Db) != null)
                errs.Add("P175: фикстура не должна включать отдельную резервную трассу перед проверяемым вызовом");
            // Vertex snapshots. ResolveReservePair must leave the geometry of both polylines
            // unchanged.
            var priorViolationSignDetail = p175.FormatPolylineVertices(src.Id);
            var priorReserveSignDetail = p175.FormatPolylineVertices(dst.Id);
            p175.SwapReserveIds(dst, src);
            // Re-read after SwapReserveIds so the call gets the stored line.
            dst = CableLayout.ReadLine(tr, dst.Id);
            // Cleared before each call so a note left by an earlier call cannot pass. If the note
            // stays null, the Contains checks throw and the run ends in ОШИБКА.
            LastReserveNote = null;
            ResolveReservePair(db, tr, dst, s, null);
            var reservePath = p175.FindTrench(src.Id, dst.Id, ref p175Db);
            var reserveNote = LastReserveNote;
            if (p175.FormatPolylineVertices(dst.Id) != priorReserveSignDetail || p175.FormatPolylineVertices(src.Id) != priorViolationSignDetail)
                errs.Add("P175 должен игнорировать включённые экранной графикой подписи и носить зависимый символ выбранной линии: " + p175.FormatPolylineVertices(dst.Id));
            if (reservePath == null)
                errs.Add("Несовместимого мостика трансформатор↔секция больше нет после новой червонной резервной линии");
            // The note must contain all five labels.
            if (new[] { "Авто-резерв", "08кВ/н", "Дв.пара", "Обесточ.", "ИНМ" }.Any(label => !reserveNote!.Contains(label)))
                errs.Add("Большой червонный путь не даёт в PlanNote прямое условие линии: " + reserveNote);
            sb.AppendLine($"Несовместимая микрошина: новый резерв {(reservePath != null ? "найден" : "не нужен")}; {reserveNote} — ok");

            s.PairsCat2Apart = false;
            s.Save(db);
            SyncDrawingLayers(db, s);
            LastReserveNote = null;
            ResolveReservePair(db, tr, CableLayout.ReadLine(tr, dst.Id), s, null);
            var unpairedNote = LastReserveNote;
            if (!unpairedNote!.Contains("паралл. 2-КЛ") || !unpairedNote.Contains("Обесточ.") || p175.FormatPolylineVertices(dst.Id) != priorReserveSignDetail)
                errs.Add("Сбой без двойной линии не увёл существующий резерв в червонное и не объяснил пару: " + unpairedNote);
            sb.AppendLine($"Микрошина без двойной линии: {unpairedNote} — ok");

            // The CategoryI case. Layers are synced again after the write, and the flag is reset
            // afterwards.
            s.PairsCat2Apart = true;
            s.Save(db);
            SyncDrawingLayers(db, s);
            var sourcePlusNoLoad = CableLayout.ReadLine(tr, dst.Id);
            sourcePlusNoLoad.CategoryI = true;
            CableLayout.WriteLine(tr, sourcePlusNoLoad);
            SyncDrawingLayers(db, s);
            LastReserveNote = null;
            ResolveReservePair(db, tr, CableLayout.ReadLine(tr, dst.Id), s, null);
            var noLoadNote = LastReserveNote;
            if (!noLoadNote!.Contains("ИнфПост 2") || !noLoadNote.Contains("Обесточ.") || p175.FormatPolylineVertices(dst.Id) != priorReserveSignDetail)
                errs.Add("Сбой ИнфПост 2 не увёл видимый существующий резерв и не объяснил элемент 8.59: " + noLoadNote);
            sb.AppendLine($"Микрошина c ИнфПост 2: {noLoadNote} — ok");
            sourcePlusNoLoad = CableLayout.ReadLine(tr, dst.Id);
            sourcePlusNoLoad.CategoryI = false;
            CableLayout.WriteLine(tr, sourcePlusNoLoad);

            var dropSource = p175.GetLineAtDepth(-80, 0, ref p175Db);
            var dropSink = p175.GetLineAtDepth(-80.5, 0, ref p175Db);
            p175.SwapReserveIds(dropSink, dropSource);
            dropSink = CableLayout.ReadLine(tr, dropSink.Id);
            ResolveReservePair(db, tr, dropSink, s, 3);
            var dropPl = (Polyline)tr.GetObject(dropSink.Id, OpenMode.ForRead);
            // Measures from the midpoint of the sink polyline to the closest point on the source,
            // without extending the source. The message scales by MetersPerUnit (default 1), so 30
            // units at 0.001 reads "0.03 м".
            var dropDist = ((Curve)(Polyline)tr.GetObject(dropSource.Id, OpenMode.ForRead))
                .GetClosestPointTo(dropPl.GetPointAtDist(dropPl.Length / 2), false).DistanceTo(dropPl.GetPointAtDist(dropPl.Length / 2));
            if (dropDist > s.ToUnits(0.05) || p175.FindTrench(dropSource.Id, dropSink.Id, ref p175Db) == null)
                errs.Add($"P175 red-удлинитель не ограничен обычной линией: dist={dropDist * s.MetersPerUnit.GetValueOrDefault(1):F2} м, путь={(p175.FindTrench(dropSource.Id, dropSink.Id, ref p175Db) != null ? "найден" : "не нужен")}");
            sb.AppendLine($"Специализированный red-удлинитель от выводов проекта: dist={dropDist * s.MetersPerUnit.GetValueOrDefault(1):F2} м, путь={(p175.FindTrench(dropSource.Id, dropSink.Id, ref p175Db) != null ? "найден" : "не нужен")}; {LastReserveNote} — ok");

            var fresh = p175.GetLineAtDepth(-100, 0, ref p175Db);
            var remote = p175.GetLineAtDepth(-101, 0, ref p175Db);
            var remoteSignDetail = p175.FormatPolylineVertices(remote.Id);
            p175.SwapReserveIds(remote, fresh);
            remote = CableLayout.ReadLine(tr, remote.Id);
            // Here the call must return false, keep the vertices and create no trench between the
            // two lines.
            if (ResolveReservePair(db, tr, remote, s, null) || p175.FormatPolylineVertices(remote.Id) != remoteSignDetail || p175.FindTrench(fresh.Id, remote.Id, ref p175Db) != null)
                errs.Add("P175 подмена прямой резервной линии от выводов: экранная подпись/изоляция мостика не выдержана");
            sb.AppendLine("P175 прямая резервная линия без соседства с сервисом — ok");

            if (errs.Count > 0) throw new InvalidOperationException(string.Join("; ", errs));
            tr.Commit();
            sb.AppendLine("ИТОГО: OK");
        }
        catch (System.Exception ex)
        {
            sb.AppendLine("ОШИБКА: " + ex);
        }

        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("TEMP") ?? Path.GetTempPath(), "ixdavel-selftest-p175.txt"), sb.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage("\nIxdavel self-test результат сохранён в %TEMP%\\ixdavel-selftest-p175.txt: " + (sb.ToString().Contains("ИТОГО: OK") ? "OK" : "FAIL") + "\n");
    }
}
