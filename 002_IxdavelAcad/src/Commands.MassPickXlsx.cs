/*
 * Builds a one-sheet workbook from the mass-pick rows, asks where to save it, writes it and offers
 * to open it through the shell. A cancelled save prompt (null path) ends the export before
 * anything is built, and an IOException while writing is shown as a warning instead of being
 * thrown on.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Export;
using Obvovio.Core.Licensing;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Saves the rows of a mass cable pick to a workbook beside the drawing (one row a line: name,
    /// end, cable now, proposed cable, result, reason) and offers to open it, the way the CT
    /// calculation export does.
    /// </summary>
    private static void ExportMassPickXlsx(Window owner, Database db, string tpName, List<CableLayout.MassPickRow> rows)
    {
        // When the drawing has no file name, the StringTable fallback is used for both the name
        // and the folder.
        string name = Path.GetFileNameWithoutExtension(db.Filename ?? StringTable.GetString30());
        string folder = Path.GetDirectoryName(db.Filename ?? StringTable.GetString30());
        // The suggested name is the drawing name, a separator and the pick name; the separator is
        // added only when the drawing name is not empty.
        string path = PromptSavePath(Path.ChangeExtension((name.Length > 0 ? name + StringTable.FileNameSeparator() : StringTable.GetString30()) + tpName, StringTable.aAx()), folder);
        if (path == null)
            return;
        // The cells keep the order of the row fields.
        var sheet = new XlsxSheet { Name = tpName };
        foreach (CableLayout.MassPickRow row in rows)
            sheet.Rows.Add(new object[] { row.Name, row.To, row.Now, row.Proposed, row.Would, row.Reason });
        try
        {
            var book = new XlsxBook
            {
                Title = tpName,
                HeaderLeft = name,
                Program = StringTable.ProgramNamePrefix() + LicenseManager.VersionText,
            };
            // The file is written before the question, so the message names a file already on
            // disk.
            XlsxWriter.Write(path, new[] { sheet }, book);
            // The workbook is opened through the shell only on Yes.
            if (MessageBox.Show(owner, StringTable.ExportSavedPrefix() + path + StringTable.ExportOpenQuestion(), StringTable.ExportCaption(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (IOException ex)
        {
            // Only IOException is caught; any other exception leaves the method.
            MessageBox.Show(owner, StringTable.ExportFailedPrefix() + ex.Message + StringTable.ExportFailedSuffix(), StringTable.ExportCaption(),
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
