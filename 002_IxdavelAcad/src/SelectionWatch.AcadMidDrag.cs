/*
 * Queues keyed actions and runs them on AutoCAD's Idle event once no WPF or Win32 mouse capture,
 * command or object selection is detected. Defer stores the action, replacing an earlier one with
 * the same key, and subscribes to Idle only once. OnIdle returns early while anything is busy and
 * logs that once per wait. When nothing is busy, it unsubscribes, takes and clears the queue, and
 * runs each action with its exceptions logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Ixdavel.Acad;

/// Отложенная работа: выполняется на Idle AutoCAD, когда нет захвата мыши
/// (ни WPF Mouse.Captured, ни нативного GetCapture) и не идёт команда.
public static class SelectionWatch
{
    /// <summary>
    /// One action per key.
    /// </summary>
    private static readonly Dictionary<string, Action> Pending = new(StringComparer.Ordinal);
    private static bool _hooked;   // Idle подключен

    private static bool _waitLogged;   // лог ожидания раз, не за каждый идл
    /// Test-only: принудительный признак активной команды.
    internal static bool? CommandActiveOverride;

    public static void Defer(string key, Action action)
    {
        Pending[key] = action;
        // _hooked keeps Idle from being subscribed twice.
        if (!_hooked)
        {
            _hooked = true;
            Application.Idle += OnIdle;
        }
    }

    /// <summary>
    /// True only if d is among the open documents and not disposed; an enumeration error gives
    /// false.
    /// </summary>
    internal static bool IsDocumentLive(Document d)
    {
        try
        {
            foreach (Document x in Application.DocumentManager)
                if (x == d)
                    return !x.IsDisposed;
            return false;
        }
        catch { return false; }
    }

    internal static bool IsPointerBusy()
    {
        // An exception counts as not busy.
        try { return Mouse.Captured != null || GetCapture() != IntPtr.Zero; }
        catch { return false; }
    }

    [DllImport("user32.dll")]
    private static extern IntPtr GetCapture();

    internal static string DescribeState()
    {
        try
        {
            return "M=" + (Mouse.Captured?.GetType().Name ?? "null") + " N=" + (GetCapture() != IntPtr.Zero ? "in" : "null");
        }
        catch (Exception ex)
        {
            return StringTable.cAT() + ex.Message;
        }
    }

    /// AutoCAD занят командой или выбором объекта (GETNOUN).
    internal static bool IsCommandBusy()
    {
        // A forced value from tests skips the AutoCAD checks.
        if (CommandActiveOverride is { } forced) return forced;
        try
        {
            var d = Application.DocumentManager.MdiActiveDocument;
            // Busy when a command name is non-empty or GETNOUN is non-zero. With no active
            // document it is not busy.
            return d != null && ((d.CommandInProgress ?? "").Length > 0 ||
                   Convert.ToInt32(Application.GetSystemVariable("GETNOUN"), System.Globalization.CultureInfo.InvariantCulture) != 0);
        }
        catch { return false; }
    }

    internal static IReadOnlyCollection<string> PendingKeys => Pending.Keys.ToList();

    /// Tests: drain deferred immediately.
    internal static void RunIdle() => OnIdle(null, EventArgs.Empty);

    private static void OnIdle(object sender, EventArgs d)
    {
        // The subscription stays, so the next idle retries.
        if (IsPointerBusy())
        {
            if (!_waitLogged)
            { _waitLogged = true; TraceLog.Write("wait: inner-drag, идл снят" + DescribeState()); }
            return;
        }
        if (IsCommandBusy()) // команда в работе
        {
            if (!_waitLogged)
            { _waitLogged = true; TraceLog.Write("wait: команда, идл снят" + DescribeState()); }
            return;
        }
        // Clearing the flag lets the next wait be logged again.
        _waitLogged = false;
        // Снять подключение до выполнения: работа может снова вызвать Defer.
        Application.Idle -= OnIdle;
        _hooked = false;
        // Actions that call Defer add to the emptied queue and a new subscription, so they run on
        // a later idle, not in this pass.
        var work = Pending.ToList();
        Pending.Clear();
        foreach (var kv in work)
        {
            TraceLog.Write("SelectionWatch → деферред: " + kv.Key + ", N=" + DescribeState());
            // An exception in one action is logged and the remaining actions still run.
            try { kv.Value(); }
            catch (Exception ex) { ErrorLog.Note(ex, "SelectionWatch", "деферред"); }
        }
    }
}
