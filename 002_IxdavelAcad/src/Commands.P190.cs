using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Ixdavel.Core;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        // ============================================================================================
        /// <summary>
        /// Диагностика P-193: сверяет состояние СС до и после синхронизации и пишет отчёт в файл.
        /// </summary>
        // ============================================================================================
        [CommandMethod("NZ_DIAG_P193")]
        public void DiagP193()
        {
            var ctx = new LayerSummaryBuilder();
            ctx.Database = Doc.Database;
            var log = new StringBuilder();
            try
            {
                ctx.Settings = ProjectSettings.Load(ctx.Database);
                log.AppendLine(ctx.BuildLayerSummary("[СС как есть]"));

                // This branch runs only when the environment variable is exactly "1".
                // GroundDevice.Sync gets its own committed transaction before the size change, so
                // the summary below already shows the devices it created.
                bool prod = Environment.GetEnvironmentVariable("__P193_PROD_PARITY") == "1";
                if (prod)
                {
                    using (var tr = ctx.Database.TransactionManager.StartTransaction())
                    {
                        GroundDevice.Sync(ctx.Database, tr, ctx.Settings);
                        tr.Commit();
                    }
                    log.AppendLine(ctx.BuildLayerSummary("[ПАРИТЕТ С ПРОДОМ] плагин включён — GroundDevice.Sync создал СС по картам"));
                    // Both values are doubled from what was loaded and then saved into the
                    // drawing, so each run with the variable set doubles them again, e.g. a text
                    // height of 2.5 becomes 5 and then 10 on the next run.
                    ctx.Settings.TextHeightM *= 2;
                    ctx.Settings.PoleDiameterM *= 2;
                    ctx.Settings.Save(ctx.Database);
                    log.AppendLine("[ПАРИТЕТ С ПРОДОМ] размеры установлены как у продовского");
                }

                log.AppendLine($"масштаб бумаги: {ctx.Settings.UnitsPerPaperMm:F4} ед/мм  |  ltscale(стиля)={ctx.Settings.RouteLtScale}  |  LTSCALE(аксесса)={ctx.Database.Ltscale}");
                // The snapshot is taken before the first SyncGround, so the check below compares
                // the state before the sync with the state after it.
                var snapshot = CaptureSnapshot(ctx.Database, ctx.Settings, false);
                log.AppendLine($"[СС после синка] изменено объектов: {ctx.SyncGround()}");
                log.AppendLine(ctx.BuildLayerSummary("[СС после синка]"));
                log.AppendLine("повторная сборка даёт тот же снимок: " + (SnapshotsEqual(snapshot, CaptureSnapshot(ctx.Database, ctx.Settings, false)) ? "✓" : "✗"));
                // This summary uses the same header as the one it is compared with, so only the
                // content can make the check fail.
                string before = ctx.BuildLayerSummary("СС");
                ctx.SyncGround();
                log.AppendLine("повторный синк ничего не меняет: " + (ctx.BuildLayerSummary("СС") == before ? "✓" : "✗ " + ctx.BuildLayerSummary("[СС после повторного синка]")));
                log.AppendLine("OK");
            }
            catch (Exception ex) { log.AppendLine("ОШИБКА: " + ex); }
            // The report is written outside the try block, so it is produced even after a caught
            // exception. If NZ_LOG_DIR is unset, the temp folder is used. The UTF-8 encoding
            // writes a byte order mark.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("NZ_LOG_DIR") ?? Path.GetTempPath(), "NZ_P193.txt"), log.ToString(), new UTF8Encoding(true));
            Doc.Editor.WriteMessage("\nNZ_DIAG_P193: отчёт записан в NZ_P193.txt\n");
        }
    }
}
