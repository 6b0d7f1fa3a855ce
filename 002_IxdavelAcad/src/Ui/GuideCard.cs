/*
 * Drives the training hint card in a WPF window. Show puts a step's text and command button on the
 * card, then looks for the window's own button with the same command in its Tag. It expands that
 * button's Expander and outlines the button with Mark. Before anything else, Show clears the
 * previous outline, so at most one button is marked at a time. The card collapses when the step is
 * null or UiState.Training is off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obvovio.Ui;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Карточка подсказки обучения: текст шага, кнопка его команды и подсветка
/// кнопки шага в окне, найденной по тому же Tag.
/// </summary>
public sealed class GuideCard
{
    private static readonly Brush Mark = Solid(0x3F, 0xB5, 0x6B);

    private static Brush Solid(byte a, byte b, byte d)
    {
        SolidColorBrush s = new SolidColorBrush(Color.FromRgb(a, b, d));
        // Freezing makes the shared static brush immutable, so every card and thread can use it.
        s.Freeze();
        return s;
    }

    private readonly Expander[] _steps;
    private readonly Border _card;
    private readonly TextBlock _text;
    private readonly Button _action;
    /// <summary>
    /// This remembers the outlined button, so the next Show can restore its border.
    /// </summary>
    private Button _marked;

    public GuideCard(Expander[] steps, Border card, TextBlock text, Button action,
        Button off, TextBlock status)
    {
        _steps = steps;
        _card = card;
        _text = text;
        _action = action;
        // Handled stops the click from bubbling further. The card itself stays visible until the
        // next Show sees that Training is off.
        off.Click += (_, e) =>
        {
            e.Handled = true;
            UiState.Training = false;
            status.Text = StringTable.daQ();
        };
    }

    /// <summary>Показать подсказку; null — скрыть карточку.</summary>
    public void Show(GuideStep step)
    {
        if (_marked != null)
        {
            // ClearValue returns the border to its style or default value instead of setting a
            // fixed one.
            _marked.ClearValue(Control.BorderBrushProperty);
            _marked.ClearValue(Control.BorderThicknessProperty);
            _marked = null;
        }

        // Обучение выключено — подсказка убирается.
        if (step == null || !UiState.Training)
        {
            _card.Visibility = Visibility.Collapsed;
            return;
        }

        _card.Visibility = Visibility.Visible;
        _text.Text = step.Text;
        HelpEntry e = CommandHelp.Get(step.Command);
        // With an empty command, the action button is hidden, its Tag is cleared, and Show returns
        // before searching.
        _action.Visibility = step.Command.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        _action.Tag = step.Command.Length > 0 ? step.Command : null;
        // The button shows the help title if one exists, otherwise the raw command text.
        _action.Content = e?.Title ?? step.Command;
        if (step.Command.Length > 0)
            CommandHelp.Attach(_action, step.Command);
        if (step.Command.Length == 0)
            return;
        // Кнопка шага в окне ищется по тому же Tag: её группа раскрывается, сама она подсвечивается.
        foreach (Expander band in _steps)
        {
            // Only the first Expander that contains a match is expanded and marked. Later matches
            // are ignored.
            Button marked = Find(band, step.Command);
            if (marked == null)
                continue;
            band.IsExpanded = true;
            marked.BorderBrush = Mark;
            marked.BorderThickness = new Thickness(2);
            _marked = marked;
            return;
        }
    }

    /// <summary>
    /// Walks the logical tree depth-first and returns the first Button whose string Tag equals the
    /// tag, or null if there is none.
    /// </summary>
    private static Button Find(DependencyObject root, string tag)
    {
        if (root is Button b && b.Tag is string s && s == tag)
            return b;
        foreach (object child in LogicalTreeHelper.GetChildren(root))
            if (child is DependencyObject d && Find(d, tag) is Button f)
                return f;
        return null;
    }
}
