/*
 * Saves a self-test report to disk and prints a one-line status for it in the AutoCAD command
 * line; a second self-test command runs Z through ErrorLog.Run under its own title.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

using Ixdavel.Core;
using App.Text;

namespace Ixdavel.Acad
{
    /// <summary>AutoCAD‑команды интеграционного слоя наружки.</summary>
    public partial class Commands
    {
        /// <summary>Пишет отчёт в файл и сообщает статус в командную строку.</summary>
        private static void SaveReport(Document document, StringBuilder report, string name)
        {
            // The directory comes from an environment variable and falls back to the temp path
            // when that variable is unset; UTF8Encoding(true) writes a byte-order mark, and an
            // existing file is overwritten.
            File.WriteAllText(
                Path.Combine(Environment.GetEnvironmentVariable(StringTable.GetReportDirectoryVariable()) ?? Path.GetTempPath(), name + StringTable.GetReportExtension()),
                report.ToString(), new UTF8Encoding(true));
            // The status shown depends only on whether the report text contains the marker string.
            document.Editor.WriteMessage(StringTable.GetString63() + name + StringTable.GetStatusSeparator() + (report.ToString().Contains(StringTable.GetStatusMarker()) ? StringTable.GetString337() : StringTable.GetAlternateStatus()) + StringTable.GetString63());
        }

        /// <summary>Дополнительная самопроверка.</summary>
        [CommandMethod("NZ_SELFTEST2")]
        public void SelfTest2() =>
            ErrorLog.Run(StringTable.GetSelfTest2Title(), Z);
    }
}
