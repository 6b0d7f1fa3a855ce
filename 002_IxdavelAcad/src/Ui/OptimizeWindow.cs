/*
 * A modal WPF dialog lets the user pick conductor cross-section variants for the lines of one
 * substation and approve one for the drawing. The constructor builds every control, and each
 * change to the loss limit, the condition check boxes or the per-line check boxes calls
 * Recalculate. Recalculate reads the controls into the optimizer options, locks the nodes of
 * unticked lines, asks SectionOptimizer.Variants for variants, and fills the grid, the message
 * summary and the status line. It then selects a default row, and ShowDetails renders that row's
 * report with Describe and enables Apply only for a feasible variant that has a mode. Apply stores
 * the variant in Chosen and sets DialogResult, so the caller reads Chosen, LossLimit, InSettlement
 * and KeepSpans after ShowDialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App.Text;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;
using Brush = System.Windows.Media.Brush;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;

namespace Ixdavel.Acad.Ui;

/// <summary>Окно подбора сечений: таблица вариантов и отчёт по выбранному варианту.</summary>
public sealed class OptimizeWindow : Window
{
    /// <summary>Исходные данные для оптимизатора.</summary>
    public sealed class Setup
    {
        /// <summary>
        /// Each entry gets one check box in the constructor, in this order; Recalculate passes the
        /// entry as it is or with its nodes locked.
        /// </summary>
        public List<CalcInput> Lines = new();
        /// <summary>
        /// Its LossLimitPercent, KeepSpans and FixServices seed the controls; Recalculate then
        /// overwrites the limit, the minimum section and both flags on every run before handing the
        /// options to the optimizer.
        /// </summary>
        public OptimizeOptions Options = new();
        public bool InSettlement = true;
        /// <summary>
        /// The settlement check box chooses between this value and MinOutside for opt.MinSection.
        /// </summary>
        public int MinInSettlement;
        public int MinOutside;
        /// <summary>
        /// Shown in the conditions text and the loss tooltip only while the window's limit equals
        /// NormLossLimit.
        /// </summary>
        public string NormLossSource = "";
        /// <summary>
        /// Fallback limit when the text box holds no positive number; a typed value equal to it
        /// leaves LossLimit null.
        /// </summary>
        public double NormLossLimit;
        /// <summary>
        /// Only displayed in the conditions text; no calculation here reads it.
        /// </summary>
        public double DeltaUTempC;
        /// <summary>
        /// Appended to the conditions text only when greater than zero.
        /// </summary>
        public double GrowthPercent;
        /// <summary>
        /// A positive count adds a note next to the line check boxes; zero or less adds nothing.
        /// </summary>
        public int FreeRoutes;
        /// <summary>
        /// Shown only in the window heading.
        /// </summary>
        public string TpName = "";
    }

    /// <summary>
    /// Kept for the whole dialog; Recalculate reads its lines, limits and minimum sections on every
    /// run.
    /// </summary>
    private readonly Setup _setup;
    /// <summary>
    /// Its Variants method is called once per Recalculate with the current line list and options.
    /// </summary>
    private readonly SectionOptimizer _optimizer;

    /// <summary>Выбранный вариант (для применения на чертеже).</summary>
    public OptimizedVariant? Chosen { get; private set; }

    // Элементы управления условиями (читаются при расчёте).
    private readonly DataGrid _grid;
    /// <summary>
    /// Report text for the selected row, placed in the star-sized bottom row so it takes whatever
    /// height remains.
    /// </summary>
    private readonly TextBlock _details = new()
        { TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
    /// <summary>
    /// Full conditions text, hidden inside the collapsed _conditionsBox; its short form goes into
    /// the expander header.
    /// </summary>
    private readonly TextBlock _conditions = new()
        { TextWrapping = System.Windows.TextWrapping.Wrap, FontSize = 11.5, Margin = new Thickness(0, 6, 0, 0) };
    /// <summary>
    /// Parsed by TryPositive whenever Recalculate runs, so an invalid entry is replaced by the norm
    /// value.
    /// </summary>
    private readonly TextBox _loss = new() { Width = 60, Height = 24 };
    private readonly System.Windows.Controls.CheckBox _settlement = new();
    private readonly System.Windows.Controls.CheckBox _keepSpans = new();
    private readonly System.Windows.Controls.CheckBox _fixServices = new();
    /// <summary>итоговое предложение по поиску — сразу над таблицей вариантов</summary>
    private readonly System.Windows.Controls.TextBlock _why = new()
        { TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new Thickness(0, 2, 6, 2) };
    /// <summary>
    /// Pairs each line check box with its input line; Recalculate walks this list in order to
    /// decide which lines the optimizer may change.
    /// </summary>
    private readonly List<(System.Windows.Controls.CheckBox Box, CalcInput Line)> _lines = new();
    /// <summary>
    /// Enabled only by ShowDetails, and only for a feasible variant that has a mode.
    /// </summary>
    private readonly System.Windows.Controls.Button _apply;
    /// <summary>
    /// Starts collapsed; its header carries a one-line summary that Recalculate rewrites.
    /// </summary>
    private readonly Expander _conditionsBox = new() { IsExpanded = false, Margin = new Thickness(0, 6, 0, 0) };
    /// <summary>
    /// Hidden entirely when Messages reports a count of zero.
    /// </summary>
    private readonly Expander _messages = new() { IsExpanded = true, Margin = new Thickness(0, 6, 0, 0) };
    /// <summary>
    /// The 160 limit holds only until the first ApplyHeights call, which recomputes it from the
    /// available height.
    /// </summary>
    private readonly ScrollViewer _messagesScroll = new()
    {
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        MaxHeight = 160
    };
    /// <summary>
    /// Shows the time of the last calculation and the counts of computed and suitable variants.
    /// </summary>
    private readonly TextBlock _status = new()
    {
        VerticalAlignment = System.Windows.VerticalAlignment.Center,
        Margin = new Thickness(10, 0, 0, 0), FontSize = 11.5
    };
    /// <summary>
    /// First row of _main; its ActualHeight is subtracted from the total when ApplyHeights shares
    /// out space.
    /// </summary>
    private readonly System.Windows.Controls.StackPanel _top;
    /// <summary>
    /// Four rows: conditions, messages, variant grid and a star row for the report.
    /// </summary>
    private readonly System.Windows.Controls.Grid _main;

    /// <summary>потолок в экранных единицах — во весь рабочий стол</summary>
    private const double ContentMax = 1700;

    /// <summary>Рабочая область экрана в экранных единицах (без панели задач).</summary>
    private static System.Windows.Rect Work =>
        System.Windows.SystemParameters.WorkArea;

    /// <summary>Высота верхней части (условия и сводка).</summary>
    private double TopHeight => _top.ActualHeight;

    /// <summary>Населённый пункт.</summary>
    public bool InSettlement => _settlement.IsChecked == true;
    /// <summary>Сохранять пролёт целиком.</summary>
    public bool KeepSpans => _keepSpans.IsChecked == true;
    /// <summary>Лимит потери, заданный в окне (null — по нормам).</summary>
    public double? LossLimit { get; private set; }

    /// <summary>
    /// Ширина — до 95% рабочей области (не более <see cref="ContentMax"/>), высота — 92% рабочей области.
    /// </summary>
    public OptimizeWindow(Setup setup, SectionOptimizer optimizer)
    {
        // Width example: a 1920-wide work area gives 1824, which is capped to 1700; a 1280-wide
        // area gives 1216.
        _setup = setup;
        _optimizer = optimizer;
        Title = "Оптимизация сечений · Кабельный расчет";
        Width = Math.Min(ContentMax, Work.Width * 0.95);
        Height = Work.Height * 0.92;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ShowInTaskbar = false;

        // The palette must be merged before the brush and style lookups that follow, because they
        // index the window's Resources by key.
        Resources.MergedDictionaries.Add(new ResourceDictionary
            { Source = new Uri("Ui/Palette.xaml", UriKind.Relative) });
        Brush bg  = (Brush)Resources[StringTable.Text767()];
        Brush surf = (Brush)Resources[StringTable.Text877()];
        Brush ink = (Brush)Resources[StringTable.Text768()];
        Brush mut = (Brush)Resources[StringTable.Text834()];
        Brush bdr = (Brush)Resources[StringTable.Text838()];
        Brush hero = (Brush)Resources[StringTable.Text825()];
        Background = bg;
        FontFamily = new System.Windows.Media.FontFamily(StringTable.Text769());
        FontSize = 12.5;
        _details.Foreground = mut;
        _conditions.Foreground = mut;

        // The action bar is added to this DockPanel first and docked to the bottom, so _main,
        // added last, fills the remaining space.
        DockPanel root = new() { Margin = new Thickness(14, 10, 14, 12), Background = bg };
        _status.Foreground = mut;

        // Верхняя часть — условия оптимизации и сводка; таблица вариантов идёт под ней во всю ширину.
        _top = new StackPanel();

        TextBlock head = new()
        {
            Text = "Оптимизация сечений ВЛ 6–10 кВ — " + setup.TpName, FontSize = 15,
            FontWeight = FontWeights.SemiBold, Foreground = ink
        };
        _top.Children.Add(head);
        _top.Children.Add(new TextBlock
        {
            Text = "Перебор сечений по линиям: поиск допустимого варианта без резервирования насосной " +
                   "и с резервированием; для лучшего критерия — отчёт с расчётом ВЛ по ПУЭ 2.5.57 "
                 + "(вольтодобавка по ПУЭ 2.5.58–2.5.59; допустимый ток и предельная длина — по отраслевой "
                 + "таблице вместо пересчёта на каждое сечение).",
            Foreground = mut, TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 8)
        });

        WrapPanel cond = new();
        cond.Children.Add(new TextBlock
        {
            Text = "Лимит потери U для расчёта и перебора:", Foreground = ink,
            VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0)
        });
        // The initial text is the limit already held in the options, not necessarily the norm.
        _loss.Text = App.Num(setup.Options.LossLimitPercent);
        _loss.ToolTip = "Один и тот же лимит потери напряжения во всех режимах." +
                        Environment.NewLine +
                        "Если его изменить в этом окне — пересчитаются и режимы, и таблица вариантов. " +
                        Environment.NewLine +
                        $"В нормах: {App.Num(setup.NormLossLimit)}% ({setup.NormLossSource}).";
        cond.Children.Add(_loss);
        _settlement.Content = $"Населённый пункт (в нём сечение {setup.MinInSettlement} мм²)";
        _settlement.IsChecked = setup.InSettlement;
        _settlement.Foreground = ink;
        _settlement.Margin = new Thickness(18, 0, 0, 0);
        _settlement.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        _settlement.ToolTip = Norms385.L($"Вне населённого пункта минимум — {setup.MinOutside} мм². " +
                              "От этой отметки поиск идёт только вверх, вязкое состояние всегда сохраняется.");
        cond.Children.Add(_settlement);
        _keepSpans.Content = "Сохранять пролёт целиком";
        _keepSpans.IsChecked = setup.Options.KeepSpans;
        _keepSpans.Foreground = ink;
        _keepSpans.Margin = new Thickness(18, 0, 0, 0);
        _keepSpans.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        _keepSpans.ToolTip = "Если пролёт (линия со своими проводами независимо от других ответвлений) " +
                             "невозможно разрезать на одном сечении, — отметка в построчной сводке. " +
                             "Подбор идёт без разрезания выбранных линий.";
        cond.Children.Add(_keepSpans);
        Button recalc = new()
        {
            Content = "Обновить расчёт", Height = 28, Padding = new Thickness(16, 0, 16, 0),
            Style = (Style)Resources[StringTable.Text770()],
            ToolTip = "Расчёт ВЛ и перебор вариантов заново по указанным условиям."
        };
        // Every condition control leads to a full recalculation; there is no partial update.
        recalc.Click += (_, _) => Recalculate();
        _settlement.Click += (_, _) => Recalculate();
        _keepSpans.Click += (_, _) => Recalculate();
        _fixServices.Content = "Не менять служебные СИ и провода";
        _fixServices.IsChecked = setup.Options.FixServices;
        _fixServices.Foreground = ink;
        _fixServices.Margin = new Thickness(18, 0, 0, 0);
        _fixServices.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        _fixServices.ToolTip =
            "Отключает замену сечения у ответвлений, присоединений, точек пересечения, направлений " +
            "ветвей, мест резкого изменения нагрузки и монтажных проводов ТТ — они остаются на сечениях " +
            "из нормативных отраслевых таблиц с их обоснованием (отклонений они не вызывают). " +
            "Сечения здесь — только поиск: расчётный ток для сечения провода не обязателен.";
        _fixServices.Click += (_, _) => Recalculate();
        cond.Children.Add(_fixServices);
        // Leaving the box recalculates with the typed value, and Enter does the same without
        // leaving the box.
        _loss.LostFocus += (_, _) => Recalculate();
        _loss.KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Enter) Recalculate(); };
        _top.Children.Add(cond);

        WrapPanel linesPanel = new() { Margin = new Thickness(0, 6, 0, 0) };
        linesPanel.Children.Add(new TextBlock
        {
            Text = "Менять сечения только у линий:", Foreground = ink,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        });
        // Every line starts ticked, so the first calculation may change sections on all lines.
        foreach (CalcInput line in setup.Lines)
        {
            System.Windows.Controls.CheckBox check = new()
            {
                Content = line.LineName, IsChecked = true, Foreground = ink,
                Margin = new Thickness(0, 0, 14, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                ToolTip = "Отметьте, у каких линий перебор сечений менять.\nОстальные линии будут рассчитаны с " +
                          "сечениями, уже внесёнными в схему."
            };
            check.Click += (_, _) => Recalculate();
            linesPanel.Children.Add(check);
            _lines.Add((check, line));
        }
        // Routes without design loads get no check box; only their count is shown.
        if (setup.FreeRoutes > 0)
        {
            linesPanel.Children.Add(new TextBlock
            {
                Text = $"  ответвлений без расчётных нагрузок: {setup.FreeRoutes} (пропущены)",
                Foreground = hero,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                TextWrapping = System.Windows.TextWrapping.Wrap
            });
        }
        _top.Children.Add(linesPanel);
        _conditionsBox.Foreground = ink;
        _conditionsBox.Content = _conditions;
        _top.Children.Add(_conditionsBox);
        _why.Foreground = hero;
        _messagesScroll.Content = _why;
        _messages.Content = new Border
        {
            BorderBrush = bdr, BorderThickness = new Thickness(1),
            Padding = new Thickness(8, 4, 2, 4), Margin = new Thickness(0, 4, 0, 0),
            Child = _messagesScroll
        };
        _messages.Foreground = hero;
        _messages.FontWeight = FontWeights.SemiBold;
        _why.FontWeight = FontWeights.Normal;
        // Expanding or collapsing either expander changes the height of the top rows, so the grid
        // and message limits are recomputed.
        _messages.Expanded += (_, _) => ApplyHeights();
        _messages.Collapsed += (_, _) => ApplyHeights();
        _conditionsBox.Expanded += (_, _) => ApplyHeights();
        _conditionsBox.Collapsed += (_, _) => ApplyHeights();

        // With LastChildFill off, no button stretches: the recalc button and status sit on the
        // left, and close and then apply dock right, leaving apply just left of close.
        DockPanel actions = new() { Margin = new Thickness(0, 10, 0, 0), LastChildFill = false };
        _apply = new Button
        {
            Content = "Применить на листе", Height = 28, Padding = new Thickness(16, 0, 16, 0),
            Margin = new Thickness(0, 0, 8, 0), IsEnabled = false,
            Style = (Style)Resources[StringTable.Text771()]
        };
        // IsCancel lets Escape press this button even without the handler below.
        Button close = new()
        {
            Content = "Закрыть", Height = 28, Padding = new Thickness(16, 0, 16, 0),
            IsCancel = true, Style = (Style)Resources[StringTable.Text770()],
            ToolTip = "Закрыть без применения изменений."
        };
        _apply.Click += Apply;
        DockPanel.SetDock(recalc, Dock.Left);
        actions.Children.Add(recalc);
        DockPanel.SetDock(_status, Dock.Left);
        actions.Children.Add(_status);
        DockPanel.SetDock(close, Dock.Right);
        actions.Children.Add(close);
        DockPanel.SetDock(_apply, Dock.Right);
        actions.Children.Add(_apply);
        DockPanel.SetDock(actions, Dock.Bottom);
        root.Children.Add(actions);

        // The Escape key is caught in the preview phase and marked handled, so the window closes
        // before the focused control can react to it.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        };

        // Read-only single-row selection: the grid only displays rows, and the selected row drives
        // the report and the Apply state.
        _grid = new DataGrid
        {
            AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column,
            CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single,
            Background = bg, RowBackground = surf,
            AlternatingRowBackground = surf, Foreground = ink, BorderBrush = bdr,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            HorizontalGridLinesBrush = bdr, VerticalGridLinesBrush = bdr,
            SelectionUnit = DataGridSelectionUnit.FullRow,
            Margin = new Thickness(0, 8, 0, 8), MaxHeight = 230,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        Style header = new(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
        header.Setters.Add(new Setter(Control.BackgroundProperty, Resources[StringTable.Text1023()]));
        header.Setters.Add(new Setter(Control.ForegroundProperty, mut));
        header.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(6, 5, 6, 5)));
        header.Setters.Add(new Setter(Control.BorderBrushProperty, bdr));
        header.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
        header.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
        _grid.ColumnHeaderStyle = header;
        // Eight columns bound to Cells[0] through Cells[7]; every Row built in Recalculate must
        // supply eight strings in this order.
        string[] titles = { "Вариант", "Режим", "Ik1min, A", "Потеря max, %", "Объём, дм³", "Пересечения, шт", "Сравнение", "Примечание" };
        for (int i = 0; i < titles.Length; i++)
        {
            DataGridTextColumn column = new()
            {
                Header = titles[i], Binding = new System.Windows.Data.Binding($"Cells[{i}]"),
                Width = i == 0 ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto
            };
            Style attach = new(typeof(TextBlock));
            attach.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
            attach.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(5, 3, 5, 3)));
            // Недопустимый вариант (Kind=2) — цветом предупреждения, вариант без линий (Kind=3) — приглушённо.
            System.Windows.DataTrigger overload = new()
            {
                Binding = new System.Windows.Data.Binding("Kind"), Value = 2
            };
            overload.Setters.Add(new Setter(TextBlock.ForegroundProperty, hero));
            attach.Triggers.Add(overload);
            System.Windows.DataTrigger muted = new()
            {
                Binding = new System.Windows.Data.Binding("Kind"), Value = 3
            };
            muted.Setters.Add(new Setter(TextBlock.ForegroundProperty, mut));
            attach.Triggers.Add(muted);
            column.ElementStyle = attach;
            _grid.Columns.Add(column);
        }
        // Every selection change, including the one made in code by Recalculate, rebuilds the
        // report and the Apply state.
        _grid.SelectionChanged += (_, _) => ShowDetails();

        // The first three rows size to their content, which ApplyHeights caps through MaxHeight;
        // the fourth takes the rest for the report.
        _main = new System.Windows.Controls.Grid();
        _main.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
        _main.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
        _main.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
        _main.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        System.Windows.Controls.Grid.SetRow(_top, 0);
        _main.Children.Add(_top);
        System.Windows.Controls.Grid.SetRow(_messages, 1);
        _main.Children.Add(_messages);
        System.Windows.Controls.Grid.SetRow(_grid, 2);
        _main.Children.Add(_grid);
        ScrollViewer _detailsScroll = new()
        {
            Content = _details,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        System.Windows.Controls.Grid.SetRow(_detailsScroll, 3);
        _main.Children.Add(_detailsScroll);
        root.Children.Add(_main);
        Content = root;
        // Resizing the window changes the space available, so the height caps follow the size of
        // _main.
        _main.SizeChanged += (_, _) => ApplyHeights();
        // The selection is made before the window is loaded, so it is scrolled into view again
        // once layout exists.
        Loaded += (_, _) =>
        {
            if (_grid.SelectedItem != null) _grid.ScrollIntoView(_grid.SelectedItem);
        };

        // Runs last because it reads and fills the grid, text blocks, expanders and Apply button
        // created above.
        Recalculate();
    }

    /// <summary>Ограничивает высоту замечаний и таблицы по доступному месту.</summary>
    private void ApplyHeights()
    {
        // Before the first layout pass ActualHeight is zero, so nothing is changed until a real
        // size is known.
        double total = _main.ActualHeight;
        if (total <= 0) return;
        // Example: a 900 high main area with a 300 high top leaves 600; the grid cap is min(230,
        // 240) = 230, and the messages cap is at most 240.
        double available = Math.Max(0, total - TopHeight);
        // The root panel's height is preferred, and the window's own height is used only before
        // the root has been laid out.
        double dialogHeight = Content is FrameworkElement content && content.ActualHeight > 0
            ? content.ActualHeight
            : this.ActualHeight;
        // The 60 and 96 floors keep both areas usable when little space is left: with 150
        // available, 0.4 gives 60, and the grid falls back to 96.
        _messagesScroll.MaxHeight = Math.Max(60, Math.Min(dialogHeight * 0.4, available * 0.4));
        _grid.MaxHeight = Math.Max(96, Math.Min(230, available * 0.4));
    }

    /// <summary>Положительное число из поля ввода (точка или запятая как разделитель).</summary>
    private static bool TryPositive(string text, out double value) =>
        double.TryParse(text.Trim().Replace('.', ','), System.Globalization.NumberStyles.Float, App.Ru, out value)
        && value > 0;

    /// <summary>Подпись линии с током защитного аппарата.</summary>
    private static string LineLabel(CalcInput line)
    {
        // The trip current takes precedence over the nominal current; when both are null, the
        // label says the current is not set.
        double? trip = line.TripA ?? line.NominalA;
        if (trip is not { } current)
            return line.LineName + ": ток аппарата не задан";
        return line.LineName + ": " + App.Num(current) + " А";
    }

    private void Recalculate()
    {
        OptimizeOptions opt = _setup.Options;
        // Example: with a norm of 5, typing "5,0" sets the limit to 5 and LossLimit to null, while
        // typing "6" sets both to 6.
        if (TryPositive(_loss.Text, out double loss))
        {
            opt.LossLimitPercent = loss;
            LossLimit = Math.Abs(loss - _setup.NormLossLimit) < 1e-9 ? null : loss;
        }
        else
        {
            // An empty, zero, negative or unparsable entry falls back to the norm and is written
            // back into the box.
            opt.LossLimitPercent = _setup.NormLossLimit;
            LossLimit = null;
            _loss.Text = App.Num(opt.LossLimitPercent); // только осмысленное значение
        }

        // The settlement check box alone decides which of the two minimum sections applies to this
        // run.
        opt.MinSection = InSettlement ? _setup.MinInSettlement : _setup.MinOutside;
        opt.MinSectionSource = Norms385.L(InSettlement ? "расчётное сечение для населённого пункта " : "расчётное сечение вне населённого пункта ");
        opt.KeepSpans = KeepSpans;
        opt.FixServices = _fixServices.IsChecked == true;
        // One label per setup line, ticked or not, listing the protective device current used in
        // the conditions text.
        List<string> lineNames = _setup.Lines.Select(LineLabel).ToList();
        _conditions.Text =
            $"Минимальное сечение: {opt.MinSection} мм2 ({opt.MinSectionSource}); " +
            $"потеря U в режимах и переборе: {App.Num(opt.LossLimitPercent)}% " +
            (LossLimit == null ? $"({_setup.NormLossSource})" : $"(изменён в этом окне, норма {App.Num(_setup.NormLossLimit)})") + "; " +
            $"перегрев допустимого тока: {App.Num(_setup.DeltaUTempC)} °C; " +
            $"порог защищённости: Ik1min ≥ {App.Num(NetCalc.Reference.ProtectionMultiple)}·Iн (No79 пп.1–7, Е.8.1.1); " +
            $"допустимый ток по отраслевой таблице: {string.Join("; ", lineNames)}; " +
            $"потолок сечения: {opt.MaxSections} типоразм. вверх ({opt.MaxSectionsSource})" +
            (_setup.GrowthPercent > 0
                ? $"; рост ТП к сроку службы +{App.Num(_setup.GrowthPercent)}%"
                : string.Empty);
        // Uses the same trip-then-nominal rule as LineLabel, so the header warning matches the
        // labels.
        bool anyWithoutTrip = _setup.Lines.Any(l => (l.TripA ?? l.NominalA) == null);
        _conditionsBox.Header = "Условия и объём: мин. " + opt.MinSection + " мм², лимит потери U " +
                        App.Num(opt.LossLimitPercent) + "%, до " + opt.MaxSections + " типоразм. вверх" +
                        (anyWithoutTrip ? " · есть линии без тока аппарата" : "") + " · только вверх";

        // Линии вне области поиска идут с фиксированными сечениями: проставляются из схемы.
        List<CalcInput> lines = new();
        // Ticked lines go to the optimizer unchanged; for unticked lines, the WithSections result
        // with an empty map has every node that has a parent locked, so only the root stays free.
        foreach ((System.Windows.Controls.CheckBox box, CalcInput line) in _lines)
        {
            if (box.IsChecked == true)
                lines.Add(line);
            else
            {
                CalcInput work = line.WithSections(new Dictionary<string, int>());
                foreach (CalcNode node in work.Nodes)
                    if (node.ParentId != null) node.Locked = true;
                lines.Add(work);
            }
        }
        if (lines.Count == 0) lines.AddRange(_setup.Lines);
        // Every variant returned here becomes exactly one grid row, in the optimizer's order.
        List<OptimizedVariant> variants = _optimizer.Variants(lines, opt);

        List<Row> rows = new();
        foreach (OptimizedVariant v in variants)
        {
            // A variant without lines shows dashes in its numeric cells; the note takes the first
            // matching case: no lines, infeasible, service issues, then service changes.
            bool ok = v.Lines.Count > 0;
            string note = !ok ? "линии без сетевых нагрузок"
                : !v.Feasible ? "не допустим"
                : v.ServiceIssues.Count > 0 ? "не помещается (служебное)"
                : v.ServiceChanges.Count > 0 ? "служебное внесено"
                : "";
            // Kind 3 marks a variant without lines, 1 a feasible one and 2 any other, which drives
            // the row colour triggers.
            rows.Add(new Row(new[]
            {
                v.Title,
                ok ? string.Join(", ", v.DistinctSections.Select(s => "S" + s)) : "—",
                v.MinIk1A is { } ik ? App.Num(ik, "F0") : "—",
                ok ? App.Num(v.MaxLossPercent, "F1") : "—",
                ok ? App.Num(v.VolumeDm3, "F1") : "—",
                ok && v.Mode != null ? v.AnchorPoles.ToString(App.Ru) : "—",
                ok ? v.SpansOverMax.ToString(App.Ru) : "—",
                note
            }, !ok ? 3 : v.Feasible ? 1 : 2, v));
        }
        _grid.ItemsSource = rows;
        // Сводка замечаний по всем вариантам.
        (string reasons, int count) = Messages(variants, KeepSpans);
        _why.Text = reasons;
        // The header wording depends on whether any variant with a mode is feasible; a zero count
        // blanks the header and hides the expander.
        _messages.Header = count != 0
            ? variants.Any(v => v.Mode != null && v.Feasible) ? $"Условия расчёта ({count})" : $"Замечания и служебные изменения ({count})"
            : "";
        _messages.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Suitable means having a mode and being feasible; the computed count leaves out probe
        // variants and variants without a mode.
        int feasible = rows.Count(r => r.Variant.Mode != null && r.Variant.Feasible);
        _status.Text = $"{DateTime.Now:HH:mm} · рассчитано вариантов: " +
                       $"{rows.Count(r => r.Variant.Mode != null && !r.Variant.IsProbe)}, подходящих: {feasible}.";
        // The message text and grid contents have just changed, so the height caps are recomputed
        // now rather than waiting for a resize.
        ApplyHeights();
        // Выделяется допустимый вариант в режиме Combined, иначе любой допустимый, затем пробный,
        // затем вариант без режима, иначе первая строка.
        Row? selected = rows.FirstOrDefault(r => r.Variant.Mode == SectionChangeMode.Combined && r.Variant.Feasible)
                        ?? rows.FirstOrDefault(r => r.Variant.Mode != null && r.Variant.Feasible)
                        ?? rows.FirstOrDefault(r => r.Variant.IsProbe)
                        ?? rows.FirstOrDefault(r => r.Variant.Mode == null) ?? rows.FirstOrDefault();
        // The selection order above prefers feasible variants with a mode; with no rows, the
        // selection is cleared.
        _grid.SelectedItem = selected;
        if (selected != null) _grid.ScrollIntoView(selected);
        // Called explicitly so the report and Apply state are refreshed even when the assignment
        // does not raise SelectionChanged.
        ShowDetails();
    }

    /// <summary>Сводка замечаний по всем подобранным вариантам и их число.</summary>
    public static (string Text, int Count) Messages(IReadOnlyList<OptimizedVariant> variants,
        bool keepSpans)
    {
        // Parts are joined with blank lines at the end; count adds one for each failure, service
        // change and service issue listed, and not for the added hint.
        List<string> parts = new();
        int count = 0;
        // Failures are listed only when no variant with a mode is feasible; once a usable variant
        // exists, they are left out.
        bool found = variants.Any(v => v.Mode != null && v.Feasible);

        if (!found)
        {
            // Only variants that have a mode but no lines contribute their failure texts, with
            // duplicates removed across variants.
            List<string> forbidden = variants.Where(v => v.Mode != null && v.Lines.Count == 0)
                .SelectMany(v => v.Failures).Distinct().ToList();
            if (forbidden.Count > 0)
            {
                System.Text.StringBuilder failure = new("Участки линии, для которых изменить сечения нельзя: ");
                foreach (string name in forbidden)
                {
                    failure.Append("\r\n• ").Append(name);
                    count++;
                }
                // The hint to clear the keep-spans flag is added only while that flag is on and
                // some failure text mentions a kept span or a forbidden change.
                if (keepSpans && forbidden.Any(s => s.Contains("сохраняется") || s.Contains("нельзя")))
                {
                    failure.Append("\r\n• участок сохраняется целиком - снимите флаг Сохранять пролёт целиком");
                }
                parts.Add(failure.ToString());
            }
        }

        // Служебные изменения по всем рассчитанным вариантам, по одному на узел.
        List<ServiceChange> changes = variants
            .Where(v => v.Mode != null)
            .SelectMany(v => v.ServiceChanges)
            .GroupBy(s => s.Title)
            .Select(g => g.First())
            .ToList();
        // Changes are kept once per node title across variants: if two variants change the same
        // node, only the first entry is listed and counted.
        if (changes.Count > 0)
        {
            parts.Add("Служебные изменения:\r\n" + string.Join("\r\n",
                changes.Select(s => "• " + s.Title + ": " + s.From + " → " + s.To + " (" + s.Reason + ")")));
            count += changes.Count;
        }

        // Issues come only from the first variant that has no mode and is not a probe; an issue is
        // dropped when it starts with a listed change's title followed by " (", so one node is not
        // reported twice.
        List<string> service = (variants.FirstOrDefault(v => v.Mode == null && !v.IsProbe)?.ServiceIssues
                                ?? new List<string>())
            .Where(x => !changes.Any(s => x.StartsWith(s.Title + " (", StringComparison.Ordinal)))
            .Select(x => x.Replace("сечение недопустимо", "")
                .Replace("ТТ полностью исключается", ": "))
            .Distinct().ToList();
        // Each remaining distinct issue adds one to the count and one bullet to the text.
        if (service.Count > 0)
        {
            parts.Add($"Служебные узлы не помещаются на любом сечении ({service.Count}). " +
                         "Проставлены сечения: " + string.Join("\r\n", service.Select(x => "• " + x)) +
                         ". Включите «Не менять служебные СИ и провода»");
            count += service.Count;
        }
        // With nothing to report, the text is empty and the count is zero, which hides the
        // messages expander.
        return (string.Join("\r\n\r\n", parts), count);
    }

    /// <summary>Текстовый отчёт по варианту.</summary>
    public static string Describe(OptimizedVariant v)
    {
        // The variant's failures and notes come first, followed by one block per line, with a
        // blank line before each block only if something is already written.
        System.Text.StringBuilder b = new();
        foreach (string f in v.Failures) b.AppendLine("• " + f);
        foreach (string n in v.Notes) b.AppendLine(n);
        foreach (OptimizedLine line in v.Lines)
        {
            if (b.Length > 0) b.AppendLine();
            b.AppendLine($"— {line.LineName}");
            // Sections are listed from largest to smallest, each with its value formatted to one
            // decimal, followed by the line total.
            b.AppendLine("Сечения: " + string.Join(", ", line.LengthBySection
                .OrderByDescending(s => s.Key).Select(s => s.Key + " мм²: " + App.Num(s.Value, "F1") + " дм³")) +
                         ", объём " + App.Num(line.VolumeDm3, "F1") + " дм³");
            // Node ids must be unique, since ToDictionary throws on a duplicate key; every
            // ParentId looked up below must also be a node of this line.
            Dictionary<string, CalcNode> byId = line.Input.Nodes
                .ToDictionary(n => n.Id);
            // A jump is a node whose parent is not the root, where neither node has FixedWire and
            // their sections differ; it is listed as the parent and child names with both
            // sections.
            List<string> jumps = line.Input.Nodes
                .Where(n => n.ParentId != null && !n.FixedWire && byId[n.ParentId].ParentId != null
                            && !byId[n.ParentId].FixedWire && byId[n.ParentId].Section != n.Section)
                .Select(n => byId[n.ParentId!].Name + " → " + n.Name + " (" +
                             byId[n.ParentId!].Section + "→" + n.Section)
                .ToList();
            if (jumps.Count > 0)
                b.AppendLine("ПУЭ 2.3.13 п.а — скачок сечения по магистрали. " +
                             "Переходы: " + string.Join(", ", jumps) + ".");
            b.AppendLine("Потеря " + App.Num(line.MaxLossPercent, "F1") + "% у " + line.MaxLossAt + ".");
            // The short-circuit check is compared with the trip current, or the nominal current
            // when no trip current is set; the conductor current prints 0 when MaxApparatusA is
            // null.
            if (line.MinIk1A is { } ik)
            {
                double? trip = line.Input.TripA ?? line.Input.NominalA;
                b.AppendLine("Ik1min=" + App.Num(ik, "F0") + " A (" + line.MinIk1At + ")" +
                             (trip is { } current
                                 ? " ≥ допустимый " + App.Num(current) + " А, проводника " +
                                   App.Num(line.MaxApparatusA ?? 0, "F0") + " А."
                                 : ", проводника " + App.Num(line.MaxApparatusA ?? 0, "F0") + " А."));
            }
            else
                b.AppendLine("Ток КЗ в узлах линии не считался.");
            // Pole strength notes appear only for variants with a mode, even if the line lists
            // anchor poles.
            if (v.Mode != null && line.AnchorPoles.Count > 0)
                b.AppendLine("Прочностной расчёт опор: " + string.Join(", ", line.AnchorPoles) + ".");
            if (line.SpansOverMax.Count > 0)
                b.AppendLine("Длина пролётов более 200 м - отметка в столбце Примечания ПУЭ: " +
                             string.Join(", ", line.SpansOverMax) + ".");
            // The line's own failures, service issues and service changes close its block, in that
            // order.
            foreach (string f in line.Failures) b.AppendLine("Отказ: " + f + ".");
            foreach (string i in line.ServiceIssues) b.AppendLine("Служебный узел: " + i);
            foreach (ServiceChange sc in line.ServiceChanges)
                b.AppendLine($"Служебный узел {sc.Title}: {sc.From} → {sc.To} - {sc.Reason}.");
        }
        // TrimEnd removes the trailing line break left by the last AppendLine.
        return b.ToString().TrimEnd();
    }

    /// <summary>Отчёт и доступность применения для выбранной строки.</summary>
    private void ShowDetails()
    {
        // Any selected item that is not a Row, or no selection at all, gives an empty report and a
        // disabled Apply.
        OptimizedVariant? variant = (_grid.SelectedItem as Row)?.Variant;
        _details.Text = variant == null ? "" : Describe(variant);
        _apply.IsEnabled = variant is { Mode: not null, Feasible: true };
        // The probe case is checked first, so a probe variant gets its tooltip even though Apply
        // may stay disabled for it.
        _apply.ToolTip = variant == null ? null : variant.IsProbe
            ? "Пробный вариант: проставить выбранное сечение у узлов выбранных линий и пересчитать схему."
            : variant.Mode == null
            ? "По вариантам с ошибками ввода схему менять нельзя."
            : variant.Feasible
                ? "Проставить выбранное сечение у узлов выбранных линий и пересчитать схему."
                : "Вариант с нарушениями — сечение проставить нельзя. Выберите другой.";
    }

    /// <summary>
    /// Reached only while the button is enabled, so the selected row holds a feasible variant with
    /// a mode; setting DialogResult closes the dialog shown with ShowDialog.
    /// </summary>
    private void Apply(object sender, System.Windows.RoutedEventArgs e)
    {
        // Применяется выбранный вариант — рекомендованный, из пробы или любой другой;
        // поиск сам ничего не проставляет.
        Chosen = (_grid.SelectedItem as Row)?.Variant;
        DialogResult = true;
    }

    /// <summary>Строка таблицы вариантов — значения и вид (1 — допустимый, 2 — недопустимый, 3 — без линий).</summary>
    public sealed class Row
    {
        /// <summary>
        /// Kind must be 1, 2 or 3 to match the grid triggers, and cells must hold eight strings in
        /// column order.
        /// </summary>
        public Row(string[] cells, int kind, OptimizedVariant variant)
        {
            Cells = cells;
            Kind = kind;
            Variant = variant;
        }

        public string[] Cells { get; }
        public int Kind { get; }
        public OptimizedVariant Variant { get; }
    }
}
