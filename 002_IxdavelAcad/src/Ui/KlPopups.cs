/*
 * Two modal dialogs collect input for a profile item at a given station: one takes a single bottom
 * level, the other edits an obstacle record. Each constructor adds its rows to the base window's
 * Body, builds a "pick text" button and an "add" button, and hands FinishAction with that button
 * panel to the base Finish helper. The add button validates, sets Action to Finish and closes with
 * DialogResult true. The pick-text button closes with Action set to PickText. After the dialog
 * closes, callers read Action together with ElevM or Obstacle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Asks for one numeric level. ElevM changes only after a successful parse; the pick-text path
/// leaves it as it was.
/// </summary>
public sealed class ProfilePointWindow : KlWindowBase
{
    public double ElevM { get; private set; }
    public PointAction Action { get; private set; }
    private readonly TextBox _z = new() { Height = 24 };

    public ProfilePointWindow(double stationM, string value = "", string from = "")
        : base("Точка профиля", 440, 150, 110)
    {
        Body.Children.Add(Hint($"Станция {App.Num(stationM)} м. Уровень дна."));
        _z.Text = value;
        // The note names the source section, cut to 24 characters plus an ellipsis. A 30-character
        // name shows its first 24 characters and "…". An empty name gives no note.
        Row("Уровень дна", _z, from.Length > 0 ? $"сечение {(from.Length > 24 ? from[..24] + "…" : from)}" : "");
        Button text = new() { Content = "Короткая линия по тексту", Height = 24, Padding = new Thickness(10, 0, 10, 0), Margin = new Thickness(0, 6, 8, 0), Style = (Style)Resources["Btn"], ToolTip = "Закрыть окно и пересечь текст до левого края" };
        text.Click += PickText;
        Button add = new() { Content = "Добавить", Height = 24, Padding = new Thickness(10, 0, 10, 0), Margin = new Thickness(0, 6, 0, 0), Style = (Style)Resources["Btn"], ToolTip = "Поставить точку профиля" };
        add.Click += Finish;
        StackPanel buttons = new() { Orientation = Orientation.Horizontal };
        buttons.Children.Add(text);
        buttons.Children.Add(add);
        Finish("Готово", FinishAction, buttons);
        // Focusing and selecting all once loaded lets typing replace the prefilled value directly.
        Loaded += delegate { _z.Focus(); _z.SelectAll(); };
    }

    private bool FinishAction()
    {
        // On a parse failure the status line explains why and false is returned, so Finish does
        // not close the window.
        if (!Number(_z.Text, out double z))
        {
            Status.Text = "Введите уровень числом.";
            return false;
        }
        ElevM = z;
        return true;
    }

    /// <summary>
    /// Closes without validating the typed level, so a blank or bad entry does not block picking
    /// from text.
    /// </summary>
    private void PickText(object? sender, RoutedEventArgs e)
    {
        Action = PointAction.PickText;
        DialogResult = true;
    }

    private void Finish(object? sender, RoutedEventArgs e)
    {
        if (FinishAction())
        {
            Action = PointAction.Finish;
            DialogResult = true;
        }
    }
}

/// <summary>
/// Edits a copy of a ProfileObstacle draft. Class, measurement mode, axis reference, level, size
/// and required clearance are turned back into a new ProfileObstacle on finish.
/// </summary>
public sealed class ProfileObstacleWindow : KlWindowBase
{
    private readonly ComboBox _kind = new() { Height = 24 };
    private readonly ComboBox _by = new() { Height = 24 };
    private readonly ComboBox _ref = new() { Height = 24 };
    private readonly TextBox _name = new() { Height = 24 };
    private readonly TextBox _value = new() { Height = 24 };
    private readonly TextBox _size = new() { Height = 24 };
    private readonly TextBox _clear = new() { Height = 24 };
    private readonly IReadOnlyList<ObstacleKind> _kinds;
    /// <summary>
    /// Stays true while the constructor fills the fields, so selecting the draft's kind does not
    /// overwrite the draft's clearance with the kind default.
    /// </summary>
    private bool _loading = true;
    public ProfileObstacle Obstacle { get; private set; }
    private readonly double _stationM;
    public PointAction Action { get; private set; }

    /// <summary>
    /// Matches the selected kind string against the supplied kinds. The result is null when nothing
    /// is selected or nothing matches.
    /// </summary>
    private ObstacleKind? Kind => _kinds.FirstOrDefault(b => b.Kind == Value<string>(_kind));

    public ProfileObstacleWindow(ProfileObstacle draft, IReadOnlyList<ObstacleKind> kinds, string from = "")
        : base("Препятствие профиля", 480, 170, 250)
    {
        _kinds = kinds;
        _stationM = draft.StationM;
        Obstacle = draft;
        Body.Children.Add(Hint("Станция " + App.Num(draft.StationM) + " м. Класс задает предел просвета по правилам паспорта."));
        _kind.ItemsSource = kinds.Select(b => new Choice(b.Kind, b.Kind)).ToArray();
        Select(_kind, draft.Kind);
        _by.ItemsSource = new Choice[]
        {
            new("цвет вдоль оси", false),
            new("вдоль оси", true)
        };
        Select(_by, draft.ByDepth);
        _ref.ItemsSource = new[] { "Наружные", "Внутренние", "Точка" }
            .Select(b => new Choice(ObstacleRefs.Title(b), b)).ToArray();
        Select(_ref, ObstacleRefs.Normalize(draft.Ref));
        _name.Text = draft.Name;
        // The level is shown only when the draft marks it Known, and the size only when it is
        // positive. Otherwise these boxes start empty.
        _value.Text = draft.Known ? FormatOrDefault(draft.Value) : "";
        _size.Text = draft.SizeMm > 0 ? FormatOrDefault(draft.SizeMm) : "";
        _clear.Text = FormatOrDefault(draft.ClearanceM);
        Row("Вид", _kind);
        Row("Название", _name);
        Row("Замер", _by);
        Row("Отметка", _value, from.Length > 0 ? "вычислено по линии" : "");
        Row("Относительно оси", _ref);
        Row("Размер, мм", _size);
        Row("Просвет нужен, м", _clear);
        _kind.SelectionChanged += KindChanged;
        Button text = new() { Content = "Короткая линия по тексту", Height = 24, Padding = new Thickness(10, 0, 10, 0), Margin = new Thickness(0, 6, 8, 0), Style = (Style)Resources["Btn"], ToolTip = "Только отметка; класс и название уже заполнены" };
        text.Click += PickText;
        Button add = new() { Content = "Добавить", Height = 24, Padding = new Thickness(10, 0, 10, 0), Margin = new Thickness(0, 6, 0, 0), Style = (Style)Resources["Btn"], ToolTip = "Поставить препятствие профиля" };
        add.Click += Finish;
        StackPanel buttons = new() { Orientation = Orientation.Horizontal };
        buttons.Children.Add(text);
        buttons.Children.Add(add);
        Finish("Готово", FinishAction, buttons);
        _loading = false;
        UpdateEnabled();
        Loaded += delegate { _value.Focus(); _value.SelectAll(); };
    }

    private void UpdateEnabled()
    {
        bool surface = Kind?.Surface ?? false;
        // Surface kinds disable the axis reference and size fields. An unknown kind counts as not
        // surface.
        _ref.IsEnabled = _size.IsEnabled = !surface;
    }

    private void KindChanged(object? sender, SelectionChangedEventArgs? e)
    {
        if (_loading) return;
        // A user-driven kind change replaces the clearance with that kind's default. A kind with
        // no default gets whatever FormatOrDefault shows for null.
        _clear.Text = FormatOrDefault(Kind?.ClearanceM);
        UpdateEnabled();
    }

    private bool FinishAction() => FinishAction(true);

    /// <summary>
    /// Builds a fresh obstacle from the fields. When strict, the first bad field writes a status
    /// message and returns false, leaving Obstacle as it was. When not strict, a bad level only
    /// clears Known, and a bad size or clearance is left at the new object's default.
    /// </summary>
    private bool FinishAction(bool strict)
    {
        ObstacleKind? rule = Kind;
        ProfileObstacle b = new()
        {
            StationM = _stationM,
            Kind = Value<string>(_kind) ?? "",
            Name = _name.Text.Trim(),
            ByDepth = Value<bool>(_by),
            Ref = Value<string>(_ref) ?? "Наружные",
            Surface = rule?.Surface ?? false,
            Known = _value.Text.Trim().Length > 0
        };
        if (b.Known)
        {
            if (!Number(_value.Text, out double z))
            {
                if (strict)
                {
                    Status.Text = "Введите отметку числом.";
                    return false;
                }
                b.Known = false;
            }
            else b.Value = z;
        }
        // Size is ignored for surface kinds and must lie in 0..5000 inclusive. For example, 6000
        // is rejected.
        if (_size.Text.Trim().Length > 0 && !b.Surface)
        {
            if (!Number(_size.Text, out double size) || size < 0 || size > 5000)
            {
                if (strict)
                {
                    Status.Text = "Размер, мм: число от 0 до 5000.";
                    return false;
                }
            }
            else b.SizeMm = size;
        }
        if (_clear.Text.Trim().Length > 0)
        {
            if (!Number(_clear.Text, out double clear) || clear < 0)
            {
                if (strict)
                {
                    Status.Text = "Просвет нужен, м: неотрицательное число.";
                    return false;
                }
            }
            else
            {
                // The source is copied only when the entered clearance equals the rule's full or
                // reduced value within 1e-9. A missing rule value becomes NaN, and the comparison
                // against NaN always fails, so it never matches. For example, rule 1.5 with entry
                // 1.5 copies the source, while entry 1.6 does not.
                b.ClearanceM = clear;
                // Keep the paragraph source on a normalized default.
                if (rule is not null && (Math.Abs((rule.ClearanceM ?? double.NaN) - clear) < 1e-9 ||
                                         Math.Abs((rule.ReducedM ?? double.NaN) - clear) < 1e-9))
                    b.ClearanceSource = rule.Source;
            }
        }
        Obstacle = b;
        return true;
    }

    /// <summary>
    /// Saves leniently and ignores the result, so the kind and name chosen so far reach the caller
    /// even when the level is blank or malformed.
    /// </summary>
    private void PickText(object? sender, RoutedEventArgs e)
    {
        FinishAction(false);
        Action = PointAction.PickText;
        DialogResult = true;
    }

    private void Finish(object? sender, RoutedEventArgs e)
    {
        if (FinishAction())
        {
            Action = PointAction.Finish;
            DialogResult = true;
        }
    }
}
