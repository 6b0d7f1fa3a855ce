using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    [CommandMethod("NZ_SELFTEST_UPD2")]
    public void SelfTestUpd2() => ErrorLog.Run(StringTable.bwS(), RunUpdate);


    [CommandMethod("NZ_PEREMYCHKA_PROLET", CommandFlags.UsePickSet)]
    public void SlackSpan() => ErrorLog.Run(StringTable.bwV(), ToggleSpanAtPoint);

    private void RunSlackEdit(bool make)
    {
        var doc = Doc;
        var database = doc.Database;
        var settings = ProjectSettings.Load(database);
        if (!CheckSettingsComplete(settings))
            return;
        var routeId = PickRouteId(doc.Editor, database, settings);
        if (routeId.IsNull) return;
        string message;
        try
        {
            // The edit is committed before topology sync runs, so the sync works on the changed
            // drawing.
            using var tr = database.TransactionManager.StartTransaction();
            message = make
                ? Slack.Make(database, tr, routeId, settings)
                : Slack.Remove(database, tr, routeId, settings);
            tr.Commit();
        }
        catch (InvalidOperationException ex)
        {
            // On InvalidOperationException the transaction is disposed without commit, which rolls
            // the edit back. The sync and the final message are then skipped.
            Report(ex.Message);
            return;
        }
        var warnings = new List<string>();
        Topology.SyncAll(database, settings,
            Confirm,
            Report,
            warning => warnings.Add(warning));
        // Sync warnings are appended after the edit's own message.
        message += (make ? StringTable.yQ() : "") +
            (warnings.Count > 0 ? StringTable.SE() + string.Join("; ", warnings) : "") +
            StringTable.TM();
        Report(message);
    }


    [CommandMethod("NZ_PEREMYCHKA", CommandFlags.UsePickSet)]
    public void MakeSlack() => ErrorLog.Run(StringTable.bwU(), EnableMode);

    [CommandMethod("NZ_PEREMYCHKA_SNYAT", CommandFlags.UsePickSet)]
    public void RemoveSlack() => ErrorLog.Run(StringTable.bwu(), DisableMode);

}
