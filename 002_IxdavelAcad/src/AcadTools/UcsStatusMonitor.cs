/*
 * Builds a status line from the UCS X direction, the UCS name and the viewport twist, and pushes
 * it to bound WPF text blocks. HookSystemVariables subscribes once to system variable changes. A
 * change to a name in Watched goes through RefreshOnSelection, which defers the rebuild through
 * SelectionWatch and then raises Changed with the new text. BindTextBlock shows the current text
 * at once and adds its own handler to Changed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadTools;

internal static class UcsStatusMonitor
{
    private static bool _hooked;

    public static event Action<string>? Changed;

    public static void HookSystemVariables()
    {
        if (_hooked) return;
        // The flag is set before subscribing, so later calls do not retry a subscription that
        // failed.
        _hooked = true;
        try { Application.SystemVariableChanged += static (_, e) => { if (Watched.Contains(e.Name)) RefreshOnSelection(); }; }
        catch (System.Exception ex) { Ixdavel.Acad.ErrorLog.Note(ex, StringTable.HookErrorTitle(), StringTable.HookErrorDetail()); }
    }

    // Строка состояния системы координат: обновляется при изменении отслеживаемых системных переменных.
    public static void BindTextBlock(System.Windows.Controls.TextBlock text)
    {
        // Empty text is ignored, so the previous status stays on screen.
        void Show(string s) { if (s.Length > 0) text.Text = s; }
        void Update(string s) // обращение к UI — через диспетчер
        {
            try
            {
                if (text.Dispatcher.CheckAccess()) Show(s);
                else text.Dispatcher.Invoke(delegate { Show(s); });
            }
            catch { }
        }
        try { Show(GetStatusText()); } catch { }
        // Each bound block adds its own handler, so every bound block receives each refresh.
        Changed += Update;
    }

    public static void RefreshOnSelection() => Ixdavel.Acad.SelectionWatch.Defer(StringTable.StatusRefreshKey(), () =>
    {
        // The text is built inside the deferred action, so it reflects the drawing at the moment
        // the action runs.
        var s = GetStatusText();
        Changed?.Invoke(s);
    });

    public static string GetStatusText()
    {
        try
        {
            var db = Application.DocumentManager.MdiActiveDocument?.Database;
            // If there is no active document, or if any exception occurs, the GetString30 text is
            // returned.
            return db is null ? StringTable.GetString30() : BuildStatusText(db);
        }
        catch (System.Exception ex)
        {
            TraceLog.Write(StringTable.StatusTextError() + ex.Message);
            return StringTable.GetString30();
        }
    }

    public static string BuildStatusText(Database db)
    {
        var ux = db.Ucsxdir;
        // The UCS X angle is given in degrees through Norm360. A near-zero X direction counts as
        // 0.
        var ucs0 = Math.Abs(ux.X) + Math.Abs(ux.Y) < 1e-12
            ? 0.0 : Ixdavel.Core.Geo.ViewRotation.Norm360(Math.Atan2(ux.Y, ux.X) * 180.0 / Math.PI);
        var ucsName = StringTable.GetString30();
        var twist = 0.0;
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            ViewportTableRecord? vp = (db.CurrentViewportTableRecordId.IsNull
                ? null : tr.GetObject(db.CurrentViewportTableRecordId, OpenMode.ForRead) as ViewportTableRecord);
            if (vp is not null)
            {
                // ViewTwist is in radians and is converted to degrees here.
                twist = vp.ViewTwist * 180.0 / Math.PI;
                if (!vp.UcsName.IsNull)
                {
                    if (tr.GetObject(vp.UcsName, OpenMode.ForRead) is UcsTableRecord u) ucsName = u.Name;
                }
            }
            tr.Commit();
        }
        // This is true only when the UCS name is empty, the X angle is exactly 0, the origin lies
        // within 1e-9 of the world origin and the X direction has no Z part.
        var ucs = ucsName.Length == 0 && ucs0 == 0.0
            && db.Ucsorg.DistanceTo(Autodesk.AutoCAD.Geometry.Point3d.Origin) < 1e-9 && Math.Abs(ux.Z) < 1e-12;
        // When TileMode is false, PaperSpaceMark is appended.
        return Ixdavel.Core.Geo.ViewRotation.StatusText(ucsName, ucs0, ucs, twist) + (db.TileMode ? StringTable.GetString30() : StringTable.PaperSpaceMark());
    }

    /// <summary>
    /// The names are compared case-insensitively when the SystemVariableChanged handler checks
    /// them.
    /// </summary>
    private static readonly HashSet<string> Watched = new(StringComparer.OrdinalIgnoreCase)
    {
        StringTable.WatchedVariable1(), StringTable.WatchedVariable2(), StringTable.WatchedVariable3(),
        StringTable.ViewAngleVariable(), StringTable.GetString332(), StringTable.WatchedVariable4(), StringTable.WatchedVariable5()
    };
}
