/*
 * Lets the user assign each drawing item to one of a feeder's lines, and shows per-line current,
 * voltage loss and cable checks from the caller's `_evaluate` callback. Every combo change
 * rebuilds the summary. `Load` sets many boxes at once under `_loading`, so the summary is
 * recomputed only once. The recalculation button asks `_suggest` for a split and offers it only
 * when its worst loss beats the current one. Applying it, or restoring the drawing's layout, goes
 * back through `Load`. The caller reads the result from `Assignment`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixdavel.Core;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad.Ui
{
    /// <summary>Расклад светильников по линиям фидера. Берет на себя все, что считает чистый <see cref="LineSplit"/>:
    /// ручной план, предложение алгоритма, кнопка перерасчета.</summary>
    public sealed class SplitWindow : KlWindowBase
    {
        /// <summary>
        /// One assignable element. Key identifies it across the boxes and the assignment, and
        /// Circuit is the line it has in the drawing.
        /// </summary>
        public sealed class Item
        {
            public string Key = ""; public string Pole = ""; public string Title = ""; public string Load = "";
            public int PoleIndex, Circuit;
            public bool Lighting;
        }

        private readonly List<Item> _rows;
        private readonly List<(int Key, string Name)> _lines;
        /// <summary>
        /// Turns an item-key → line-key map into one summary per line; it may throw, and both
        /// `Refresh` and `OnApply` catch that.
        /// </summary>
        private readonly Func<IReadOnlyDictionary<string, int>, List<SplitSummary>> _evaluate;
        private readonly Func<LineSplit.Suggestion?> _suggest;
        private readonly Dictionary<string, ComboBox> _boxes = new();
        private readonly StackPanel _summary;
        private readonly TextBlock _hint;
        private readonly Button _applyHint;
        private LineSplit.Suggestion? _suggestion;
        private bool _loading;
        /// <summary>Формат киловатт и ампер в итогах.</summary>
        private const string Pitch = "0.#";
        /// <summary>Формат потери напряжения, %.</summary>
        private const string Percent = "0.00";

        /// <summary>
        /// Окно расклада: откуда питается сеть, ее линии (цепь, имя), строки элементов,
        /// расчет итогов по раскладу и предложение алгоритма.
        /// </summary>
        public SplitWindow(string source, List<(int Key, string Name)> lines, List<Item> rows,
            Func<IReadOnlyDictionary<string, int>, List<SplitSummary>> evaluate, Func<LineSplit.Suggestion?> suggest)
            : base("Распределение по линиям", 760, 330, 190)
        {
            _rows = rows; _lines = lines; _evaluate = evaluate; _suggest = suggest;
            UI.Add(Para(source));
            foreach (var row in _rows)
            {
                var box = Combo(_lines.Select(l => new Choice(l.Name, l.Key)), row.Circuit);
                box.SelectionChanged += OnChanged;
                _boxes[row.Key] = box;
                // Lighting items are labelled by title alone, others by pole and title; the load
                // column is left out when Load is empty.
                Row(row.Lighting ? row.Title : "оп. " + row.Pole + " — " + row.Title, box, row.Load.Length > 0 ? row.Load + " кВт" : null);
            }
            _summary = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            _hint = Para("");
            _applyHint = new Button { Content = "Применить предложение", Height = 26, Padding = new Thickness(10, 0, 10, 0), Margin = new Thickness(0, 4, 0, 0), HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
            _applyHint.Click += OnApplySuggestion;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(Control("Как в чертеже", OnAssign));
            buttons.Children.Add(Control("Перерасчет", OnApply));
            Pinned = new StackPanel { Children = { _summary, buttons, _hint, _applyHint } };
            // Starts from the drawing's own circuits.
            Load(_rows.ToDictionary(r => r.Key, r => r.Circuit));
            Footer(OkVoid);
        }
        public Dictionary<string, int> Assignment => _rows.ToDictionary(r => r.Key, r => Value<int>(_boxes[r.Key]) is var v && v > 0 ? v : r.Circuit);

        /// <summary>
        /// Keeps the text before the first space, e.g. "L1 north" gives "L1".
        /// </summary>
        private static string Loss(string name) => name.Split(' ')[0];

        private void Load(IReadOnlyDictionary<string, int> assignment)
        {
            // Suppresses `OnChanged` while boxes are set one by one; keys without a box are
            // skipped.
            _loading = true;
            foreach (var (k, line) in assignment)
                if (_boxes.TryGetValue(k, out var box)) Select(box, line);
            _loading = false;
            Refresh();
        }

        private void Refresh()
        {
            _summary.Children.Clear();
            List<SplitSummary> result;
            // An evaluation error replaces the whole summary with its message.
            try { result = _evaluate(Assignment); }
            catch (Exception ex) { _summary.Children.Add(Para("Не получилось рассчитать: " + ex.Message, true)); return; }
            foreach (var s in result)
            {
                var now = s.AllowableA is { } a
                    ? $"{App.Num(s.CurrentA, Pitch)} А из {App.Num(a, Pitch)} А"
                    : $"{App.Num(s.CurrentA, Pitch)} А";
                var cable = s.Result.Checks.Where(c => c.Status == CheckStatus.Fail).Select(c => c.Name).ToList();
                // Precedence: no segments means the calculation failed; otherwise failed checks,
                // then items with no wire data, then all in order.
                var checks = s.Result.Segments.Count == 0 ? "расчет не удался"
                    : cable.Count > 0 ? "нужен другой кабель: " + string.Join(", ", cable)
                    : s.NoData > 0 ? $"провод не подобран ({s.NoData})"
                    : "по проводу в норме";
                // At most the first two problems are listed.
                var careful = s.Result.Problems.Count > 0 ? "\r\nПроверьте: " + string.Join(", ", s.Result.Problems.Take(2)) + "." : "";
                _summary.Children.Add(Para($"{Loss(s.LineName)} — {App.Num(s.Kw, Pitch)} кВт, {now}, потеря {App.Num(s.MaxLossPercent, Percent)} %: {checks}." + careful, cable.Count > 0));
            }
        }

        private int Line(Item row) => Value<int>(_boxes[row.Key]) is var n && n > 0 ? n : row.Circuit;

        private void OnChanged(object sender, SelectionChangedEventArgs e) { if (!_loading) Refresh(); }

        private void OnAssign(object sender, RoutedEventArgs e) => Load(_rows.ToDictionary(r => r.Key, r => r.Circuit));

        private void OnApply(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            double now;
            try
            {
                _suggestion = _suggest();
                // The worst current loss over all lines, or 0 when the evaluation returns no
                // lines.
                now = _evaluate(Assignment).Select(s => s.MaxLossPercent).DefaultIfEmpty(0).Max();
            }
            catch (Exception ex) { _suggestion = null; _hint.Text = "Перерасчет не получился: " + ex.Message; _applyHint.Visibility = Visibility.Collapsed; return; }
            finally { Mouse.OverrideCursor = null; }

            if (_suggestion is null)
            {
                _hint.Text = "Одной границей между линиями не обойтись — распределите светильники по линиям вручную.";
                _applyHint.Visibility = Visibility.Collapsed;
                return;
            }
            // The suggestion must beat the current worst loss by more than 1e-9. Example: current
            // 2.50 % and suggested 2.50 % is rejected, and the stored suggestion is dropped, so
            // the apply button has nothing to load.
            if (_suggestion.WorstLossPercent >= now - 1e-9)
            {
                _hint.Text = "Предложение не лучше текущего: наихудшая потеря " + App.Num(now, Percent) + " %. Проверьте расклад еще раз.";
                _applyHint.Visibility = Visibility.Collapsed; _suggestion = null;
                return;
            }
            // An empty boundary list is reported as the same split.
            var cut = string.Join(", ", _suggestion.Boundaries.Select(Crosscheck));
            _hint.Text = "Расчет дает " + (cut.Length > 0 ? "границы " + cut : "то же распределение") + ": наихудшая потеря "
                + App.Num(_suggestion.WorstLossPercent, Percent) + " % (" + string.Join(", ", _suggestion.Summaries.Select(s => Loss(s.LineName) + " " + App.Num(s.MaxLossPercent, Percent) + " %")) + "). Применить?";
            _applyHint.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// An unknown line key gives a default tuple, so the line name appears blank.
        /// </summary>
        private string Crosscheck((int Line, string Pole) b) => "после " + b.Pole + " — " + _lines.FirstOrDefault(l => l.Key == b.Line).Name;

        private void OnApplySuggestion(object sender, RoutedEventArgs e)
        {
            // Loading the suggested assignment refreshes the summary through `Load`.
            if (_suggestion is not null) Load(_suggestion.Assignment);
        }
    }
}
