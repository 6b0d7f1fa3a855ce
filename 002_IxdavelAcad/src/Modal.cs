/*
 * Places and shows WPF windows relative to the AutoCAD main window, then hands keyboard focus back
 * to the drawing. Failures while placing or refocusing are logged, not thrown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using App.Text;
using Autodesk.AutoCAD.Internal;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Ixdavel.Acad;

public static class Modal
{
    /// <summary>
    /// Ставит окно у правого края главного окна AutoCAD с заданным отступом сверху.
    /// </summary>
    public static void PlaceRight(Window window, double topOffset = 90.0)
    {
        try
        {
            Autodesk.AutoCAD.Windows.Window mainWindow = Application.MainWindow;
            Point deviceIndependentLocation = mainWindow.DeviceIndependentLocation;
            Size deviceIndependentSize = mainWindow.DeviceIndependentSize;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // Puts the window's right edge 14 units inside the main window's right edge, but never
            // left of the main window's left edge. For example, a main window at X 100 that is
            // 1000 wide, with a 300-wide window, gives Left 786.
            window.Left = Math.Max(
                deviceIndependentLocation.X,
                (deviceIndependentLocation.X + deviceIndependentSize.Width) -
                window.Width - 14.0);
            window.Top = deviceIndependentLocation.Y + topOffset;
        }
        catch (System.Exception ex)
        {
            ErrorLog.Note(ex, StringTable.WindowPlacementContext(), StringTable.ModalSource());
        }
    }

    /// <summary>
    /// Показывает модальное окно поверх главного окна AutoCAD и после его закрытия
    /// возвращает фокус на чертёж.
    /// </summary>
    public static bool? Show(Window window)
    {
        IntPtr handle = Application.MainWindow.Handle;
        try
        {
            return Application.ShowModalWindow(handle, window, false);
        }
        finally
        {
            // Runs in finally, so the drawing regains focus even when the modal call throws.
            FocusDrawing();
        }
    }

    /// <summary>
    /// Возвращает клавиатурный фокус на вид чертежа.
    /// </summary>
    public static void FocusDrawing()
    {
        // A console session has no drawing view to focus, so nothing is done.
        if (App.IsConsole)
        {
            return;
        }

        try
        {
            FocusDwgView();
        }
        catch (System.Exception ex)
        {
            ErrorLog.Note(ex, StringTable.FocusContext(), StringTable.ModalSource());
        }
    }

    /// <summary>
    /// Because this method is not inlined, a failure to resolve the Internal call is raised at the
    /// call inside FocusDrawing's try, where it is logged.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void FocusDwgView()
    {
        Utils.SetFocusToDwgView();
    }
}
