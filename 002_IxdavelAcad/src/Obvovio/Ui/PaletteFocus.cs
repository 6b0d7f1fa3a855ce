using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obvovio.Ui;

/// <summary>
/// Возврат фокуса с WPF-палитры на чертёж после действия в палитре:
/// клик по кнопке, двойной клик, выбор в списке/таблице/дереве,
/// выбор в ComboBox, закрытие контекстного меню.
/// </summary>
public static class PaletteFocus {
    /// <summary>
    /// Действие, переводящее фокус на чертёж (задаёт хозяин палитры).
    /// </summary>
    public static Action ToDrawing { get; set; }

    /// <summary>Сколько раз фокус возвращён на чертёж</summary>
    public static int Returned { get; private set; }

    /// <summary>
    /// Weak references let closed palettes be collected. Entries are never removed from this list.
    /// </summary>
    private static readonly List<WeakReference<FrameworkElement>> Views =
        new List<WeakReference<FrameworkElement>>();

    /// <summary>
    /// Подписать окно палитры: обработчики ловят и уже обработанные события.
    /// Класс-обработчик закрытия контекстного меню регистрируется один раз.
    /// </summary>
    public static void Attach(FrameworkElement view) {
        // The handler is registered for the ContextMenu class across the whole application, so
        // this runs only for the first palette.
        if (Views.Count == 0)
            EventManager.RegisterClassHandler(typeof(ContextMenu),
                ContextMenu.ClosedEvent, new RoutedEventHandler(OnMenuClosed));
        Views.Add(new WeakReference<FrameworkElement>(view));
        // handledEventsToo is true, so the return to the drawing still happens when a control has
        // already marked the click as handled.
        view.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((_, _) => Bounce(view)), true);
        view.AddHandler(Control.MouseDoubleClickEvent,
            new MouseButtonEventHandler((_, _) => Bounce(view)), true);
        view.AddHandler(Selector.SelectionChangedEvent,
            new SelectionChangedEventHandler(PaletteSelectionChanged), true);
        // Uses the preview event, because item containers may handle MouseUp themselves.
        view.AddHandler(UIElement.PreviewMouseUpEvent,
            new MouseButtonEventHandler(PaletteMouseUp), true);
    }

    /// <summary>Контекстное меню закрылось - фокус возвращается на чертёж,
    /// если меню принадлежит одной из подписанных палитр.</summary>
    private static void OnMenuClosed(object sender, RoutedEventArgs e) {
        // Menus with no placement target cannot be tied to a palette and are ignored.
        DependencyObject origin = (sender as ContextMenu)?.PlacementTarget;
        if (origin == null) return;
        foreach (var wr in Views) {
            FrameworkElement view;
            if (wr.TryGetTarget(out view) && view.IsAncestorOf(origin)) {
                Bounce(view);
                return;
            }
        }
    }

    /// <summary>Отложить возврат до завершения обработки события.</summary>
    private static void Bounce(FrameworkElement view) =>
        view.Dispatcher.BeginInvoke((Action)(() => Now(view)), DispatcherPriority.Background);

    /// <summary>Фокус на чертёж, если это уместно сейчас.</summary>
    public static bool Now(FrameworkElement view) {
        if (ToDrawing == null || !WantsDrawing(view)) return false;
        // Returned counts only successful calls. An exception from the host action is swallowed
        // and reported as false.
        try { ToDrawing(); Returned++; return true; }
        catch { return false; }
    }

    /// <summary>
    /// Не возвращать при модальности, захвате мыши, фокусе вне палитры
    /// и при вводе текста.</summary>
    private static bool WantsDrawing(FrameworkElement b) {
        // Never move focus during a modal dialog or a mouse capture, for example while a drag is
        // in progress.
        if (ComponentDispatcher.IsThreadModal || Mouse.Captured != null) return false;
        var f = Keyboard.FocusedElement as DependencyObject;
        // With no keyboard focus anywhere, moving it to the drawing cannot take anything away.
        if (f == null) return true;
        // Focus held by another window or control outside this palette is left alone.
        if (!b.IsKeyboardFocusWithin) return false;
        return !IsTextInput(f);
    }

    /// <summary>Элемент или его предок - поле ввода текста, открытый список или меню</summary>
    public static bool IsTextInput(DependencyObject d) {
        for (var n = d; n != null; n = Parent(n)) {
            if (n is TextBox
                || n is PasswordBox
                || (n is ComboBox cb && (cb.IsEditable || cb.IsDropDownOpen))
                || (n is ContextMenu cm && cm.IsOpen))
                return true;
        }
        return false;
    }

    /// <summary>Визуальный родитель, иначе логический.</summary>
    private static DependencyObject Parent(DependencyObject d) {
        // Content inside templates and popups has no usable visual parent. The logical parent then
        // lets the walk continue up.
        var v = d is Visual || d is System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(d) : null;
        return v ?? LogicalTreeHelper.GetParent(d);
    }

    /// <summary>Левый клик по строке списка, таблицы или дерева.</summary>
    private static void PaletteMouseUp(object sender, MouseButtonEventArgs e) {
        if (e.ChangedButton != MouseButton.Left) return;
        // The walk stops at the palette itself, so rows outside it are not matched.
        for (var origin = e.OriginalSource as DependencyObject;
             origin != null && origin != sender;
             origin = Parent(origin)) {
            if (origin is ListBoxItem || origin is DataGridRow || origin is TreeViewItem) {
                Bounce((FrameworkElement)sender);
                return;
            }
        }
    }

    /// <summary>Выбор в нередактируемом ComboBox с закрытым списком.</summary>
    private static void PaletteSelectionChanged(object sender, SelectionChangedEventArgs e) {
        var cb = e.OriginalSource as ComboBox;
        // An editable combo box or an open dropdown means the user is still choosing. Only a
        // finished pick returns focus.
        if (cb != null && !cb.IsEditable && !cb.IsDropDownOpen)
            Bounce((FrameworkElement)sender);
    }
}
