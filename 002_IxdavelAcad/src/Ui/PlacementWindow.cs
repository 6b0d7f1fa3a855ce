/*
 * Lets the user pick one placement option from a Setup, or type a manual value, and previews each
 * pick through the Setup's Evaluate callback. Refresh stores the latest preview in _last. It
 * reruns when the checked radio changes, when the manual text changes while a manual option is
 * checked, and when Recalculate is pressed. TryAccept lets OK through only when _last holds a
 * result with an empty Error. After closing, the caller reads Chosen, ManualM and Remember, or the
 * OpenSettings and RemoveSlack flags set by the two buttons that close with a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Text;

namespace Ixdavel.Acad.Ui;

public sealed class PlacementWindow : KlWindowBase
{
    /// <summary>
    /// One selectable placement. Manual options take their value from the text box, and a
    /// ReserveSteps above 1 adds the reserve note and switches the preview to the warning colour.
    /// </summary>
    public sealed class Option
    {
        public string Title = "";
        public double StepM;
        public int? ReserveSection;
        public bool Manual;
        public int ReserveSteps;        // сколько наборов запаса занимает этот вариант
    }

    public sealed class Stay
    {
        public string Key = "";
        public string Number = "";
        public string Reason = "";
        public bool Move;
    }

    /// <summary>
    /// Outcome of Evaluate. A non-empty Error blocks OK, while a non-empty Text is only shown as a
    /// failing note and does not block accepting.
    /// </summary>
    public sealed class Result
    {
        public int Poles;
        public double MaxSpanM;
        public string Text = "";
        public string Error = "";       // непустая — ответ нельзя
    }

    public sealed class Setup
    {
        public string What = "";
        public string Route = "";
        public string Wire = "";
        public string Conditions = "";
        public string MaxSource = "";
        public List<Option> Options = new();
        /// <summary>
        /// Upper bound for a manual value, compared with a 1e-9 tolerance, so a value equal to MaxM
        /// within that margin still passes.
        /// </summary>
        public double MaxM;
        public int Section;
        public int Current;
        public double ManualM = 30;
        public string Before = "";
        public List<Stay> Stays = new();
        public string Slack = "";
        /// <summary>
        /// Called with the checked option and the parsed manual value (0 when unparsable), also for
        /// non-manual options; when it is null no preview appears and OK is refused.
        /// </summary>
        public Func<Option, double, Result>? Evaluate;
        public bool SlackTooLong;
    }

    public Option? Chosen { get; private set; }
    public double ManualM { get; private set; } = 30;
    public bool Remember { get; private set; }
    public bool OpenSettings { get; private set; }
    public bool RemoveSlack { get; private set; }

    private readonly Setup _s;
    private readonly List<RadioButton> _radios;
    private readonly TextBox _manual;
    private readonly TextBlock _result;
    private readonly CheckBox _remember;
    /// <summary>
    /// Latest Evaluate result for the current selection; it is null whenever the manual value was
    /// rejected, which TryAccept treats as not acceptable.
    /// </summary>
    private Result? _last;

    public PlacementWindow(Setup s) : base(s.What, 620, 200, 200)
    {
        _s = s;
        ManualM = s.ManualM;
        UI.Add(Para(s.Route));
        if (s.Wire.Length > 0) UI.Add(Para(s.Wire));
        if (s.Conditions.Length > 0) UI.Add(Para(s.Conditions));
        if (s.MaxSource.Length > 0) UI.Add(Hint(s.MaxSource));
        if (s.Before.Length > 0) UI.Add(Para(s.Before));
        // One radio per option; the option at Current starts checked (the first when out of range).
        _radios = s.Options.Select((o, i) => new RadioButton
        {
            Content = o.Title, Tag = o, GroupName = "placement", Foreground = Text,
            IsChecked = i == (s.Current >= 0 && s.Current < s.Options.Count ? s.Current : 0),
            Margin = new Thickness(0, 4, 0, 0)
        }).ToList();
        foreach (var r in _radios)
        {
            // Checked fires only on the radio becoming selected, so each switch recomputes once.
            r.Checked += (_, _) => Refresh();
            UI.Add(r);
        }
        _manual = new TextBox { Text = FormatOrDefault(s.ManualM), Width = 80, Height = 24, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(24, 2, 0, 0) };
        _manual.TextChanged += OnManualTextChanged;
        _manual.GotKeyboardFocus += OnManualFocus;
        UI.Add(_manual);
        _result = Para("");
        UI.Add(_result);
        foreach (var st in s.Stays)
            UI.Add(Para("№ " + st.Number + (st.Reason.Length > 0 ? " — " + st.Reason : ""), st.Move));
        var extra = new List<UIElement> { Control("Пересчитать", OnRefreshClick), Control("Настройки…", OnSettingsClick) };
        // The slack line and its remove button appear only when Slack text is given.
        if (s.Slack.Length > 0)
        {
            UI.Add(Para(s.Slack, s.SlackTooLong));
            extra.Add(Control("Убрать запас", OnRemoveSlackClick));
        }
        _remember = new CheckBox { Content = "Запомнить выбор для проекта", Foreground = Text, Margin = new Thickness(0, 8, 0, 0) };
        UI.Add(_remember);
        Finish(StringTable.OkText(), TryAccept, extra.ToArray());
        // Computes the preview up front so the preselected option shows a result from the start.
        Refresh();
    }

    private Option? Selected() => _radios.FirstOrDefault(b => b.IsChecked == true)?.Tag as Option;

    private void Refresh()
    {
        var o = Selected();
        if (o == null) return;
        Status.Text = "";
        // Unparsable text counts as 0, which a manual option then rejects in the next check.
        double v = Number(_manual.Text, out var n) ? n : 0;
        if (o.Manual && v <= 0)
        {
            _result.Text = "";
            Status.Text = "Вид кнопкой OK не появится";
            _last = null;
            return;
        }
        if (o.Manual && v > _s.MaxM + 1e-9)
        {
            _result.Text = "";
            Status.Text = "Не больше " + FormatOrDefault(_s.MaxM) + " м — дальше опор не будет";
            _last = null;
            return;
        }
        _last = _s.Evaluate?.Invoke(o, v);
        if (_last == null)
        {
            _result.Text = "";
            return;
        }
        if (_last.Error.Length > 0)
        {
            _result.Text = "";
            Status.Text = _last.Error;
            return;
        }

        // The reserve note appears only for two or more reserve steps; for example, 3 steps with
        // Section 2 and ReserveSection 5 mention "3 набора" and "2.5".
        string more = o.ReserveSteps <= 1
            ? ""
            : " Будет занято " + o.ReserveSteps + " " + Падеж(o.ReserveSteps) + " для запаса — из других наборов, сделай " + _s.Section + "." + o.ReserveSection +
              " плюс две за краем. Красных линий не будет — шаг из каждого набора " + _s.Section + ".";
        // The longest span is shown only with at least two poles and is rounded to one decimal, so
        // 37.46 shows as 37.5.
        _result.Text = "Опор: " + _last.Poles + (_last.Poles >= 2 ? " · самый длинный пролёт " + FormatOrDefault(Math.Round(_last.MaxSpanM, 1)) + " м." : ".") +
                       more + (_last.Text.Length > 0 ? "\nЭтот вариант не проходит: " + _last.Text : "");
        _result.Foreground = o.ReserveSteps > 1 ? Warn : Text2;
    }

    /// <summary>
    /// Picks the word form by the last digits: 1 and 21 give "набор", 3 and 23 give "набора", 11 to
    /// 14 and 25 give "наборов".
    /// </summary>
    private static string Падеж(int n) => n % 10 == 1 && n % 100 != 11 ? "набор" : n % 10 is >= 2 and <= 4 && (n % 100 < 12 || n % 100 > 14) ? "набора" : "наборов";

    private bool TryAccept()
    {
        var o = Selected();
        if (o == null) { Status.Text = "Выбери, какой расстановкой решать"; return false; }
        // The manual value is checked again with the same bounds Refresh uses, so OK cannot slip
        // past an out-of-range entry.
        if (o.Manual && !(Number(_manual.Text, out var v) && v > 0 && v <= _s.MaxM + 1e-9))
        {
            Status.Text = "Целое число опор не больше " + FormatOrDefault(_s.MaxM) + " м.";
            return false;
        }
        // A null _last covers a missing Evaluate callback as well as a rejected manual value.
        if (_last == null || _last.Error.Length > 0)
        {
            Status.Text = _last?.Error is { Length: > 0 } e ? e : "Эта расстановка не решает вилку целиком";
            return false;
        }
        Chosen = o;
        // Falls back to the Setup's starting value when the text does not parse.
        ManualM = Number(_manual.Text, out var m) ? m : _s.ManualM;
        Remember = _remember.IsChecked.GetValueOrDefault();
        return true;
    }

    private void OnSettingsClick(object sender, RoutedEventArgs e)
    {
        OpenSettings = true;
        // Setting DialogResult closes the dialog with false; the caller tells this apart from a
        // cancel by the OpenSettings flag.
        DialogResult = false;
    }

    private void OnRemoveSlackClick(object sender, RoutedEventArgs e)
    {
        RemoveSlack = true;
        DialogResult = false;
    }

    private void OnRefreshClick(object sender, RoutedEventArgs e)
    {
        Refresh();
    }

    private void OnManualTextChanged(object sender, TextChangedEventArgs e)
    {
        // Text edits matter only while a manual option is checked; otherwise the current preview
        // stays.
        if (Selected()?.Manual == true) Refresh();
    }

    private void OnManualFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Focusing the box checks the first manual radio, whose Checked handler then refreshes; if
        // it was already checked, nothing fires.
        var manual = _radios.FirstOrDefault(b => ((Option)b.Tag).Manual);
        if (manual != null) manual.IsChecked = true;
    }
}
