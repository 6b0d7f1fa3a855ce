/*
 * Builds a summary window that shows one row per cable-line calculation result, with a stack of
 * notices on top, a line filter, a read-only grid and a details pane below it. The constructor
 * turns each CalcResult into a Row through RowOf, pairing it with the substation whose Id equals
 * the result's SourceId. It then fills the filter combo and finally calls Apply with the requested
 * focus line. Apply picks the rows for the current filter, restores a selection and calls Show,
 * which renders the blocks returned by the detailsOf callback for the selected result. Row.Kind
 * drives cell colouring: 2 marks failing rows and 3 marks muted ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Wpf = System.Windows.Media;

using App.Text;
using Ixdavel.Core.Calc;

using static Ixdavel.Acad.Ui.Dialogs;

namespace Ixdavel.Acad.Ui
{
    using Windows = System.Windows;

    /// <summary>Сводка по всем линиям расчёта.</summary>
    public sealed class CalcSummaryWindow : Windows.Window
    {
        /// <summary>
        /// Apply matches these sentinels by string equality before it tries substation names, so a
        /// substation whose name equals one of them would be handled by the sentinel branch.
        /// </summary>
        public const string FilterAll = "Все линии";
        public const string FilterFailed = "Только не проходящие";

        /// <summary>
        /// Built once in the constructor and never changed; each filter builds a new list from it,
        /// so choosing FilterAll again brings back every row in the original order.
        /// </summary>
        private readonly List<Row> _all;
        private readonly DataGrid _grid;
        private readonly ComboBox _filter;
        private readonly StackPanel _details;
        private readonly TextBlock _detailsHead;
        /// <summary>
        /// Called on every selection change in Show, so the details are rebuilt from scratch each
        /// time rather than cached.
        /// </summary>
        private readonly Func<CalcResult, List<ReportBlock>> _detailsOf;
        private readonly Grid _main;
        private readonly StackPanel _top;

        /// <summary>
        /// Null when the grid has no selected row, for example after a filter that leaves the list
        /// empty.
        /// </summary>
        public CalcResult? Selected => (_grid.SelectedItem as Row)?.Result;
        /// <summary>
        /// Counts only the rows left after the current filter.
        /// </summary>
        public int VisibleRows => _grid.Items.Count;

        /// <summary>
        /// focus is a line name to preselect, matched against LineName. freeRoutes is shown as a
        /// warning only when it is positive.
        /// </summary>
        public CalcSummaryWindow(List<CalcResult> results, IReadOnlyList<SubstationResult> subs,
                                 Func<CalcResult, List<ReportBlock>> detailsOf, string? focus,
                                 int freeRoutes)
        {
            // ═══════════════════════════ оболочка ════════════════════════════
            _filter = new ComboBox
            {
                Height = 26, MinWidth = 200
            };
            _details = new StackPanel();
            _detailsHead = new TextBlock
            {
                FontSize = 14, FontWeight = Windows.FontWeights.SemiBold,
                Margin = new Windows.Thickness(0, 4, 0, 2),
                TextWrapping = Windows.TextWrapping.Wrap
            };
            _top = new StackPanel();
            _detailsOf = detailsOf;

            Title = "Сводка расчёта";
            {
                var wa = Windows.SystemParameters.WorkArea;
                // Width is the smaller of 1500 and 92% of the work area: a 1920-wide area gives
                // 1500, while a 1366-wide area gives about 1256.7.
                Width = Math.Min(1500, wa.Width * 0.92);
                wa = Windows.SystemParameters.WorkArea;
                Height = wa.Height * 0.9;
            }
            WindowStartupLocation = Windows.WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Resources.MergedDictionaries.Add(new Windows.ResourceDictionary
            {
                Source = new Uri(StringTable.Text765(), UriKind.Relative)
            });
            // These lookups depend on the dictionary merged just above, so they must stay after
            // that Add.
            var bg = (Wpf.Brush)Resources[StringTable.Text767()];
            var grid = (Wpf.Brush)Resources[StringTable.Text877()];
            var fg = (Wpf.Brush)Resources[StringTable.Text768()];
            var dim = (Wpf.Brush)Resources[StringTable.Text834()];
            var line = (Wpf.Brush)Resources[StringTable.Text838()];
            var warn = (Wpf.Brush)Resources[StringTable.Text825()];
            Background = bg;
            FontFamily = new Wpf.FontFamily(StringTable.Text769());
            FontSize = 12.5;
            _detailsHead.Foreground = fg;

            // A result with no matching substation gets null here, and RowOf then uses an empty
            // substation name.
            _all = results.Select(r => RowOf(r, subs.FirstOrDefault(s => s.Id == r.SourceId))).ToList();

            var root = new DockPanel
            {
                Margin = new Windows.Thickness(14, 10, 14, 12),
                Background = bg
            };
            var close = new Button
            {
                Content = "Закрыть", Height = 28,
                Padding = new Windows.Thickness(18, 0, 18, 0),
                IsCancel = true,
                HorizontalAlignment = Windows.HorizontalAlignment.Right,
                Margin = new Windows.Thickness(0, 10, 0, 0),
                Style = (Windows.Style)Resources[StringTable.Text770()],
                ToolTip = "Esc тоже закрывает окно"
            };
            // Close is docked to the bottom before _main is added, so _main, as the DockPanel's
            // last child, fills the remaining space.
            DockPanel.SetDock(close, Windows.Controls.Dock.Bottom);
            root.Children.Add(close);
            // Handling Escape in the tunnelling preview stage closes the window even when a
            // focused child such as the grid or the combo would otherwise consume the key.
            PreviewKeyDown += (_, e) =>
            {
                if (e.Key == Windows.Input.Key.Escape)
                {
                    e.Handled = true;
                    Close();
                }
            };

            _top.Children.Add(new TextBlock
            {
                Text = $"Расчёт по кабельным линиям — {results.Count}",
                FontSize = 15, FontWeight = Windows.FontWeights.SemiBold, Foreground = fg
            });
            _top.Children.Add(new TextBlock
            {
                Text = "По линии выпишем документы по её ID: форма 1 (ТУ), запрос на приобретение, заключение, протокол СИЗ.",
                Foreground = dim, TextWrapping = Windows.TextWrapping.Wrap,
                Margin = new Windows.Thickness(0, 4, 0, 6)
            });
            // Each substation becomes its name followed by its check name, passed through
            // LowAcronym, and the check value. The texts are joined with semicolons into one
            // notice.
            var badSubs = subs.Select(s => $"{s.Name} ({LowAcronym(s.Check.Name)}: {s.Check.Value}").ToList();
            if (badSubs.Count > 0)
                _top.Children.Add(new TextBlock
                {
                    Text = string.Join("; ", badSubs),
                    Foreground = fg, TextWrapping = Windows.TextWrapping.Wrap,
                    Margin = new Windows.Thickness(0, 0, 0, 6)
                });
            // Missing outdoor-lighting kW is summed over all results. The reasons are deduplicated
            // and empty ones dropped, so the notice lists each distinct reason once.
            var over = results.Sum(r => r.Total.OutdoorLightMissing);
            if (over > 0)
            {
                var why = results.Select(r => r.Total.OutdoorLightMissingWhy)
                    .Where(s => s.Length > 0).Distinct();
                _top.Children.Add(new TextBlock
                {
                    Text = $"На Уличное освещение мощность не распределена ({App.Num(over, "#,0.#")} кВт) — " +
                        string.Join(", ", why) + ", и суммы ЖБР на ПС расходятся на эти кВт.",
                    Foreground = warn, TextWrapping = Windows.TextWrapping.Wrap,
                    Margin = new Windows.Thickness(0, 0, 0, 6)
                });
            }
            foreach (var r in results.Where(r => r.LightWire is not null))
            {
                var lw = r.LightWire!;
                // The 1e-9 tolerance keeps a drop equal to its limit unflagged: 5.0 against a
                // limit of 5.0 stays in the normal colour, while any non-empty Problem always
                // turns the line to the warning colour.
                bool bad = lw.Problem.Length > 0 || lw.DeltaUPercent > lw.LimitPercent + 1e-9;
                _top.Children.Add(new TextBlock
                {
                    Text = $"{r.LineName}: {lw.Text}",
                    Foreground = bad ? warn : fg, TextWrapping = Windows.TextWrapping.Wrap,
                    Margin = new Windows.Thickness(0, 0, 0, 6)
                });
            }
            if (freeRoutes > 0)
                _top.Children.Add(new TextBlock
                {
                    Text = $"В обозначениях есть {freeRoutes} трасс без нагрузок — для них расчёт не запускался.",
                    Foreground = warn, TextWrapping = Windows.TextWrapping.Wrap,
                    Margin = new Windows.Thickness(0, 0, 0, 6)
                });
            var filterRow = new StackPanel { Orientation = Windows.Controls.Orientation.Horizontal, Margin = new Windows.Thickness(0, 2, 0, 0) };
            filterRow.Children.Add(new TextBlock
            {
                Text = "Линии:", Foreground = fg, VerticalAlignment = Windows.VerticalAlignment.Center,
                Margin = new Windows.Thickness(0, 0, 8, 0)
            });
            // The list holds FilterAll, then the distinct non-empty substation names in row order,
            // then FilterFailed. Rows with an empty substation cell can be reached only through
            // the two sentinels.
            _filter.ItemsSource = new[] { FilterAll }
                .Concat(_all.Select(r => r.Cells[0]).Where(s => s.Length > 0).Distinct())
                .Concat(new[] { FilterFailed })
                .ToList();
            // The handler is attached after the index is set because _grid is still null at this
            // point, and Apply would dereference it.
            _filter.SelectedIndex = 0;
            _filter.SelectionChanged += (_, _) => Apply(null);
            filterRow.Children.Add(_filter);
            _top.Children.Add(filterRow);

            // ═══════════════════════════ таблица ══════════════════════════════
            _grid = new DataGrid
            {
                AutoGenerateColumns = false, IsReadOnly = true,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                CanUserAddRows = false,
                SelectionMode = DataGridSelectionMode.Single,
                Background = bg,
                RowBackground = grid,
                AlternatingRowBackground = grid,
                Foreground = fg,
                BorderBrush = line,
                GridLinesVisibility = DataGridGridLinesVisibility.All,
                HorizontalGridLinesBrush = line,
                VerticalGridLinesBrush = line,
                SelectionUnit = DataGridSelectionUnit.FullRow,
                Margin = new Windows.Thickness(0, 8, 0, 6),
                MaxHeight = 260,
                VerticalScrollBarVisibility = Windows.Controls.ScrollBarVisibility.Auto
            };
            var headerStyle = new Windows.Style(typeof(DataGridColumnHeader));
            headerStyle.Setters.Add(new Windows.Setter(BackgroundProperty, Resources[StringTable.Text1023()]));
            headerStyle.Setters.Add(new Windows.Setter(ForegroundProperty, dim));
            headerStyle.Setters.Add(new Windows.Setter(PaddingProperty, new Windows.Thickness(6, 5, 6, 5)));
            headerStyle.Setters.Add(new Windows.Setter(BorderBrushProperty, line));
            headerStyle.Setters.Add(new Windows.Setter(BorderThicknessProperty, new Windows.Thickness(0, 0, 1, 1)));
            headerStyle.Setters.Add(new Windows.Setter(FontWeightProperty, Windows.FontWeights.SemiBold));
            _grid.ColumnHeaderStyle = headerStyle;
            // One text column is made per Head entry and bound by index into Row.Cells. The last
            // column takes the remaining width and the others size to their content. RowOf always
            // builds exactly Head.Length cells.
            for (int c = 0; c < Head.Length; c++)
            {
                var col = new DataGridTextColumn
                {
                    Header = Head[c],
                    Binding = new Windows.Data.Binding($"Cells[{c}]"),
                    Width = c == Head.Length - 1 ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto
                };
                var ts = new Windows.Style(typeof(TextBlock));
                ts.Setters.Add(new Windows.Setter(TextBlock.TextWrappingProperty, Windows.TextWrapping.Wrap));
                ts.Setters.Add(new Windows.Setter(Windows.FrameworkElement.MarginProperty, new Windows.Thickness(5, 3, 5, 3)));
                // Both triggers read Row.Kind. Kind 2 uses the warning brush, 3 uses the dim
                // brush, and 0 keeps the grid foreground.
                var trWarn = new Windows.DataTrigger { Binding = new Windows.Data.Binding("Kind"), Value = 2 };
                trWarn.Setters.Add(new Windows.Setter(TextBlock.ForegroundProperty, warn));
                ts.Triggers.Add(trWarn);
                var trMute = new Windows.DataTrigger { Binding = new Windows.Data.Binding("Kind"), Value = 3 };
                trMute.Setters.Add(new Windows.Setter(TextBlock.ForegroundProperty, dim));
                ts.Triggers.Add(trMute);
                col.ElementStyle = ts;
                _grid.Columns.Add(col);
            }
            _grid.SelectionChanged += (_, _) => Show();

            // The grid has four rows: notices, table, details heading, and the scrolling details,
            // which take all the remaining height.
            _main = new Grid();
            _main.RowDefinitions.Add(new RowDefinition { Height = Windows.GridLength.Auto });
            _main.RowDefinitions.Add(new RowDefinition { Height = Windows.GridLength.Auto });
            _main.RowDefinitions.Add(new RowDefinition { Height = Windows.GridLength.Auto });
            _main.RowDefinitions.Add(new RowDefinition { Height = new Windows.GridLength(1, Windows.GridUnitType.Star) });
            Grid.SetRow(_top, 0);
            _main.Children.Add(_top);
            Grid.SetRow(_grid, 1);
            _main.Children.Add(_grid);
            Grid.SetRow(_detailsHead, 2);
            _main.Children.Add(_detailsHead);
            var scroll = new ScrollViewer
            {
                Content = _details,
                VerticalScrollBarVisibility = Windows.Controls.ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = Windows.Controls.ScrollBarVisibility.Disabled
            };
            Grid.SetRow(scroll, 3);
            _main.Children.Add(scroll);

            // The table's max height is 40% of the space below the notices, clamped to 100..300.
            // With a 900 main area and a 200 top it is 280; with 400 and 300 it comes to 40 and is
            // raised to 100. The initial 260 applies until the first resize.
            _main.SizeChanged += (_, _) =>
                _grid.MaxHeight = Math.Max(100, Math.Min(300, (_main.ActualHeight - _top.ActualHeight) * 0.4));

            root.Children.Add(_main);
            Content = root;
            // This repeats the scroll from Apply, because at that point the window was not laid
            // out yet and ScrollIntoView had no effect.
            Loaded += (_, _) =>
            {
                if (_grid.SelectedItem is not null)
                    _grid.ScrollIntoView(_grid.SelectedItem);
            };
            // Runs last because it needs both _grid and the filled filter.
            Apply(focus);
        }

        /// <summary>
        /// Первую букву пишем в нижнем регистре, если за ней идёт строчная; аббревиатуры не трогаем.
        /// </summary>
        private static string LowAcronym(string s)
        {
            // The text is returned unchanged when it is one character or shorter, or when its
            // first two characters are not upper then lower, so "ТУ" is kept while "Ток" becomes
            // "ток".
            if (s.Length <= 1 || !char.IsUpper(s[0]) || !char.IsLower(s[1])) return s;
            char c = char.ToLower(s[0], App.Ru);
            return c + s[1..];
        }
        /// <summary>Строка сводки по результату линии и её ПС.</summary>
        public static Row RowOf(CalcResult r, SubstationResult? sub)
        {
            string subName = sub?.Name ?? "";
            string name = subName.Length > 0 && r.LineName.EndsWith("-" + subName, StringComparison.Ordinal)
                ? r.LineName[..^(subName.Length + 4)] : r.LineName;
            string verdict = Documents.Verdict(r);
            // Any check with status No gives 2. Otherwise any Empty check or an idle line gives 3,
            // and everything else gives 0, so No takes priority over Empty.
            int kind = r.Checks.Any(k => k.Status == CheckStatus.No) ? 2
                : r.Checks.Any(k => k.Status == CheckStatus.Empty) || Documents.Idle(r) ? 3
                : 0;
            // Idle lines show dashes in every numeric column and are always Kind 3, even when a
            // check failed.
            if (Documents.Idle(r))
                return new Row(new[] { subName, name, "—", "—", "—", "—", "—", verdict }, 3, r);

            // The worst drop is the largest source-relative drop over both segments and services.
            // NaN, which is shown as a dash, appears only when both lists are empty.
            double worstDu = r.Segments.Select(s => s.DeltaUFromSourcePercent)
                .Concat(r.Services.Select(v => v.DeltaUFromSourcePercent)).DefaultIfEmpty(double.NaN).Max();
            // Entries without Ik1 are skipped. The cell shows the smallest remaining value, or a
            // dash when none is left.
            var ikMins = r.Segments.Where(s => s.Ik1A.HasValue).Select(s => s.Ik1A!.Value)
                .Concat(r.Services.Where(v => v.Ik1A.HasValue).Select(v => v.Ik1A!.Value)).ToList();
            var su = r.Checks.FirstOrDefault(k => k.Name.StartsWith("ТУ-2.5.1.1", StringComparison.Ordinal));
            // Without segments, current comes from total apparent power as S/(√3·U). For example,
            // with a 10 kV reference, 173.2 kVA gives about 10 A.
            double trunkI = r.Segments.Count > 0 ? r.Segments[0].CurrentA
                : r.Total.Kva / (Math.Sqrt(3) * NetCalc.Reference.ULineKv);
            return new Row(new[]
            {
                subName, name,
                App.Num(r.Total.Kw, "0.0"), App.Num(trunkI, "0.0"),
                double.IsNaN(worstDu) ? "—" : App.Num(worstDu, "0.00"),
                ikMins.Count == 0 ? "—" : App.Num(ikMins.Min(), "0"),
                su is null ? "—" : su.Value + " — " + su.StatusText,
                verdict
            }, kind, r);
        }

        private void Apply(string? focus)
        {
            // A null combo selection falls back to showing every line.
            string show = _filter.SelectedItem as string ?? FilterAll;
            var items = show == FilterAll ? _all
                : show == FilterFailed ? _all.Where(r => r.Kind == 2).ToList()
                : _all.Where(r => r.Cells[0] == show).ToList();
            // The old selection is read before ItemsSource is replaced, because a new source drops
            // the grid's selection.
            var was = Selected;
            _grid.ItemsSource = items;
            // The choice goes to the focus line first, then the previously selected result, then
            // the first row. The previous result is compared by reference, which works because
            // every list holds Row objects from _all. An empty list leaves nothing selected.
            _grid.SelectedItem = items.FirstOrDefault(r => focus is not null && r.Result.LineName == focus)
                                 ?? items.FirstOrDefault(r => r.Result == was)
                                 ?? items.FirstOrDefault();
            if (_grid.SelectedItem is not null) _grid.ScrollIntoView(_grid.SelectedItem);
            // Show is called explicitly so the details refresh even when the selection does not
            // change, for example when it stays empty.
            Show();
        }

        /// <summary>Пояснение выбранной линии.</summary>
        private void Show()
        {
            // Old blocks are cleared first so that no stale details remain when the selection
            // becomes null.
            _details.Children.Clear();
            var r = Selected;
            if (r is null)
            {
                // The empty-filter message appears only when no rows are visible. A visible list
                // with no selection leaves the heading blank.
                _detailsHead.Text = _grid.Items.Count == 0
                    ? "Нет линий по выбранному фильтру"
                    : "";
                return;
            }
            _detailsHead.Text = "Линия: " + r.LineName;
            Dialogs.RenderBlocks(_details, _detailsOf(r), this);
        }

        /// <summary>
        /// The order must match the cell order that RowOf writes, because columns bind by index.
        /// </summary>
        public static readonly string[] Head =
        {
            "ПС", "Линия", "P, кВт", "Iл, А", "Пов. падение U, %", "Ik1 min, A (ш°)", "ТУ-2.5.1.1", "Проверка"
        };

        /// <summary>
        /// Immutable row: Cells holds the display strings, Kind is 0, 2 or 3 for colouring and
        /// failed-filter membership, and Result links the row back to its calculation.
        /// </summary>
        public sealed class Row
        {
            public Row(string[] cells, int kind, CalcResult result)
            {
                Cells = cells;
                Kind = kind;
                Result = result;
            }

            public string[] Cells { get; }
            public int Kind { get; }
            public CalcResult Result { get; }
        }
    }
}
