/*
 * Shows a single modeless reference window inside AutoCAD with two tabs of norms. The first tab
 * lists cable-laying distances from CableLayout.Reference.Distances, and the second is a tree
 * section loaded lazily from a JSON file under App.RootDir. The left side holds the tab buttons, a
 * search box and a list, and the right side is a scrolling card describing the selected list item.
 * A tab switch or each search keystroke calls Fill, which rebuilds the list and selects its first
 * data item; that selection change then calls FillCard to rebuild the card. The road item has its
 * own interactive card whose choice buttons redraw it in place, and the window's position and size
 * are saved on close and restored on open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;
using Obvovio.Core.Support;
using Shapes = System.Windows.Shapes;

namespace Ixdavel.Acad.Ui;

public sealed class NormsWindow : Window
{
    /// <summary>
    /// Holds the one open window; the Closed handler clears it so the next Open builds a fresh
    /// instance.
    /// </summary>
    private static NormsWindow? _open;

    /// <summary>
    /// Reuses the open window if there is one, switching it to the requested tab through the
    /// private Show(string) overload and bringing it forward. Otherwise it creates the window and
    /// hands it to AutoCAD as a modeless window.
    /// </summary>
    public static void Open(string tab)
    {
        if (_open is not null)
        {
            _open.Show(tab);
            _open.Activate();
            return;
        }

        _open = new NormsWindow(tab);
        _open.Closed += (_, _) => _open = null;
        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModelessWindow(_open);
    }

    /// <summary>
    /// Maps record Situation keys to longer phrases for display; keys not listed are shown as they
    /// stand through GetValueOrDefault.
    /// </summary>
    private static readonly Dictionary<string, string> Situations = new()
    {
        ["Внутри"] = "при пересечении магистрали и ввода",
        ["Вдоль магистрали"] = "при строительстве ввода вдоль магистралей",
        ["Рядом"] = "от подземных коммуникаций, не входящих в ввод"
    };

    /// <summary>
    /// Brushes read from the merged theme in the constructor and shared by every row, header and
    /// card line.
    /// </summary>
    private readonly Brush _text;
    private readonly Brush _text2;
    private readonly Brush _muted;
    private readonly Brush _warn;
    private readonly Brush _accent;

    private readonly TextBox _search = new() { Height = 24, Margin = new Thickness(0, 0, 0, 6) };
    private readonly ListBox _list = new();
    private readonly StackPanel _card = new() { Margin = new Thickness(12, 0, 0, 0) };
    private readonly Button _vli = new() { Content = "ДЕРЕВО", Height = 24, Padding = new Thickness(14, 0, 14, 0) };
    private readonly Button _kl = new() { Content = "ПРОКЛАДКА", Height = 24, Padding = new Thickness(14, 0, 14, 0), Margin = new Thickness(4, 0, 0, 0) };
    /// <summary>
    /// Current tab, either "ДЕРЕВО" or "ПРОКЛАДКА" once Show has normalised it.
    /// </summary>
    private string _tab;
    /// <summary>
    /// Road-card choices live on the instance, so they survive list refills and card redraws while
    /// the window stays open.
    /// </summary>
    private string _place = "Внутри";
    private string _build = "ЗДАН";
    private string _curb = "НЕПОЛН";

    public NormsWindow(string tab)
    {
        _tab = tab;
        Title = "Нормативы";
        // The theme must be merged before the brush lookups below and the style lookups in Show,
        // since all of them read from Resources by key.
        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri($"/{typeof(NormsWindow).Assembly.GetName().Name};component/Ui/Theme.xaml", UriKind.Relative) });
        _text = (Brush)Resources["TextBrush"];
        _text2 = (Brush)Resources["Text2Brush"];
        _muted = (Brush)Resources["MutedBrush"];
        _warn = (Brush)Resources["WarnBrush"];
        _accent = (Brush)Resources["AccentBrush"];
        Background = (Brush)Resources["BgBrush"];
        FontFamily = new FontFamily("Segoe UI Variable Text");
        FontSize = 12.5;
        Width = 900;
        Height = 560;
        MinWidth = 560;
        MinHeight = 320;
        ShowInTaskbar = false;
        // RestoreBounds runs after MinWidth and MinHeight are set because it clamps saved sizes to
        // them. It also switches the startup location back to centred unless the saved bounds are
        // usable.
        WindowStartupLocation = WindowStartupLocation.Manual;
        RestoreBounds();
        _search.ToolTip = "Поиск по нормативам";
        _list.Background = Background;
        _list.BorderBrush = _muted;
        _list.Foreground = _text;
        foreach (var b in new[] { _vli, _kl })
        {
            b.Style = (Style)Resources["GhostBtn"];
        }

        _vli.Click += (_, _) => Show("ДЕРЕВО");
        _kl.Click += (_, _) => Show("ПРОКЛАДКА");
        var tabs = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
        tabs.Children.Add(_vli);
        tabs.Children.Add(_kl);
        DockPanel.SetDock(tabs, Dock.Top);
        var left = new DockPanel();
        var head = new DockPanel();
        var searchLabel = new TextBlock
        {
            Text = "ХОД",
            Foreground = _text2,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 4, 8, 0)
        };
        DockPanel.SetDock(searchLabel, Dock.Left);
        head.Children.Add(searchLabel);
        head.Children.Add(_search);
        DockPanel.SetDock(head, Dock.Top);
        left.Children.Add(tabs);
        left.Children.Add(head);
        left.Children.Add(_list);
        var grid = new Grid { Margin = new Thickness(0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(38, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(62, GridUnitType.Star) });
        var scroll = new ScrollViewer
        {
            Content = _card,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        Grid.SetColumn(left, 0);
        Grid.SetColumn(scroll, 1);
        grid.Children.Add(left);
        grid.Children.Add(scroll);
        Content = new Border { Background = Background, Padding = new Thickness(12), Child = grid };
        // Each keystroke rebuilds the list, and each selection change, including the one Fill
        // makes itself, rebuilds the card.
        _search.TextChanged += (_, _) => Fill();
        _list.SelectionChanged += (_, _) => FillCard();
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
        Closing += (_, _) => SaveBounds();
        // Runs last so the handlers above are already attached when Fill selects the first item.
        Show(_tab);
    }

    /// <summary>
    /// Tag of the road list item; the same string also serves as the out-of-city place value and as
    /// the name of the road drawing scheme.
    /// </summary>
    private const string RoadTag = "road";

    /// <summary>
    /// Any value other than exactly "ПРОКЛАДКА" selects the tree tab. The active tab's button gets
    /// the accent style and the other gets the ghost style.
    /// </summary>
    private void Show(string tab)
    {
        _tab = tab == "ПРОКЛАДКА" ? "ПРОКЛАДКА" : "ДЕРЕВО";
        _vli.Style = (Style)Resources[_tab == "ДЕРЕВО" ? "AccentBtn" : "GhostBtn"];
        _kl.Style = (Style)Resources[_tab == "ПРОКЛАДКА" ? "AccentBtn" : "GhostBtn"];
        Fill();
    }

    /// <summary>
    /// Rebuilds the list for the current tab. Group headers and messages are disabled items with no
    /// Tag, so selecting the first tagged item skips them and triggers FillCard through
    /// SelectionChanged. FillCard is called directly only when nothing is selectable.
    /// </summary>
    private void Fill()
    {
        _list.Items.Clear();
        if (_tab == "ДЕРЕВО")
        {
            FillVli();
            return;
        }

        // Without loaded reference data, the list shows a single disabled warning and the card
        // shows its fallback text.
        var kl = CableLayout.Reference.Distances;
        if (kl is null)
        {
            _list.Items.Add(new ListBoxItem { Content = Line("Проверка требует загрузки справочников", _warn), IsEnabled = false });
            FillCard();
            return;
        }

        var q = _search.Text.Trim();
        var group = "";
        // An empty trimmed query keeps every record; otherwise the query is matched
        // case-insensitively anywhere in the joined text from Label.
        foreach (var r in kl.Records.Where(x => q.Length == 0 || NormsWindow.Label(x).IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0))
        {
            // A header is emitted only when Group differs from the previous record's group, so
            // records of one group must be adjacent to share one header.
            if (r.Group != group)
            {
                group = r.Group;
                _list.Items.Add(new ListBoxItem
                {
                    Content = new TextBlock
                    {
                        Text = (group.Length > 0 ? group : "ПРОЧЕЕ").ToUpper(CultureInfo.GetCultureInfo("ru-RU")),
                        Foreground = _accent,
                        FontSize = 11,
                        Margin = new Thickness(0, 6, 0, 2)
                    },
                    IsEnabled = false,
                    Focusable = false
                });
            }

            var row = new DockPanel();
            var dims = new TextBlock
            {
                Text = Dims(r),
                Foreground = _text,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(8, 0, 0, 0)
            };
            DockPanel.SetDock(dims, Dock.Right);
            row.Children.Add(dims);
            row.Children.Add(new TextBlock
            {
                Text = $"{r.Object} · {Situations.GetValueOrDefault(r.Situation, r.Situation)}",
                Foreground = _text2,
                TextWrapping = TextWrapping.Wrap
            });
            _list.Items.Add(new ListBoxItem
            {
                Content = row,
                Tag = r,
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            });
        }

        var first = _list.Items.OfType<ListBoxItem>().FirstOrDefault(x => x.Tag is not null);
        if (first is not null)
        {
            _list.SelectedItem = first;
            return;
        }

        FillCard();
    }

    /// <summary>
    /// Joins all searchable fields, including the formatted distance, so searching for a distance
    /// text such as "табл." also finds records.
    /// </summary>
    private static string Label(KlDistance r) => string.Join(" ", [r.Group, r.Object, r.Measure, r.Condition, r.ReducedCondition, r.Protection, r.Source, Dims(r)]);
    /// <summary>
    /// A numeric value is formatted with "0.#" plus a metre suffix. With no number, the measure
    /// "только ЯБР" is shown as such, and anything else reads "табл.".
    /// </summary>
    private static string Dims(KlDistance r) => r.ValueM is { } m ? App.Num(m, "0.#") + " м" : r.Measure == "только ЯБР" ? "только ЯБР" : "табл.";

    private void FillCard()
    {
        _card.Children.Clear();
        if (_tab == "ДЕРЕВО")
        {
            FillVliCard();
            return;
        }

        // Reached when no tagged item is selected; the message then depends only on whether the
        // list holds any items at all.
        if (_list.SelectedItem is not ListBoxItem { Tag: KlDistance r })
        {
            _card.Children.Add(Line(_list.Items.Count == 0 ? "Нет нормативов для дерева" : "Ничего не найдено", _muted));
            return;
        }

        _card.Children.Add(Line($"{r.Object} · {Situations.GetValueOrDefault(r.Situation, r.Situation)}", _text2));
        _card.Children.Add(Line(Dims(r), _text, 22, true));
        if (r.Measure.Length > 0 && r.Measure != "только ЯБР") _card.Children.Add(Line(r.Measure, _muted, 11));
        _card.Children.Add(Line(r.Source, _muted, 11));
        Row("Условия", r.Condition);
        // Combines the reduced distance and the reduced condition. Both present gives "value м ·
        // condition", either one alone gives just that part, and neither gives "нет данных" so the
        // row still appears.
        Row("Стеснённо", r.ReducedM is not null || r.ReducedCondition.Length > 0 ? (r.ReducedM is { } m ? App.Num(m, "0.#") + " м" : "") + (r.ReducedCondition.Length > 0 ? (r.ReducedM is not null ? " · " : "") + r.ReducedCondition : "") : "нет данных");
        Row("Защита", r.Protection);
        Row("Где применяется", r.Applies);
        _card.Children.Add(Line("Таблица 74. Прокладка — не справочник наружных сетей. Проверка нужна только для вводов Т≤250 °C, 3ГПа, 15 тыс/год; ГОСТ Р 59432 до 2,5 ГПа.", _muted, 11));
    }

    /// <summary>
    /// Loads the tree norms once and caches the result in static fields shared by every window.
    /// After a successful load or a recorded error, it returns the cached value without touching
    /// the file again. A missing file or a failed parse is therefore not retried by later calls or
    /// later windows.
    /// </summary>
    private static VliNorms? Vli
    {
        get
        {
            if (_vliNorms is not null || _vliError.Length > 0) return _vliNorms;
            var path = Path.Combine(App.RootDir, "Reference", "ДЕРЕВО", "normy_vli.json");
            try
            {
                // A missing file raises no exception; it leaves the norms null and sets a fixed
                // error text.
                _vliNorms = File.Exists(path) ? VliNorms.Load(path) : null;
                if (_vliNorms is null) _vliError = "Нет данных дерева";
            }
            catch (Exception exception)
            {
                ErrorLog.Note(exception, "NormsWindow", "Vli");
                _vliError = exception.Message;
            }

            return _vliNorms;
        }
    }
    private static VliNorms? _vliNorms;
    private static string _vliError = "";

    /// <summary>
    /// Switches to the tree tab, which rebuilds the list and selects its first item, then moves the
    /// selection to the norm with the given Id. An unknown Id leaves that first item selected.
    /// </summary>
    public void SelectVli(string id)
    {
        Show("Дерево");
        var item = _list.Items.OfType<ListBoxItem>().FirstOrDefault(x => x.Tag is VliNorm n && n.Id == id);
        if (item is not null)
        {
            _list.SelectedItem = item;
            _list.ScrollIntoView(item);
        }
    }

    /// <summary>
    /// Builds the tree list, starting with the road item when it matches the search. Each group
    /// with at least one matching record follows, with "Устранимые трубы" placed first and the
    /// others kept in their order because OrderBy is stable.
    /// </summary>
    private void FillVli()
    {
        var norms = Vli;
        if (norms is null)
        {
            _list.Items.Add(new ListBoxItem { Content = Line("Нет дерева. " + _vliError, _warn), IsEnabled = false });
            FillCard();
            return;
        }

        var q = _search.Text.Trim();
        // An empty query matches everything; otherwise this is a case-insensitive substring test
        // under the current culture.
        bool Match(string value) => q.Length == 0 || value.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0;
        void Group(string name)
        {
            _list.Items.Add(new ListBoxItem
            {
                Content = new TextBlock
                {
                    Text = name.ToUpper(CultureInfo.GetCultureInfo("ru-RU")),
                    Foreground = _accent,
                    FontSize = 11,
                    Margin = new Thickness(0, 6, 0, 2)
                },
                IsEnabled = false,
                Focusable = false
            });
        }
        // The road item is searchable by its title, its explanation, and the value, measure and
        // main text of every road case.
        if (Match(norms.RoadTitle + " " + norms.RoadWhy + " " + string.Join(" ", norms.RoadCases.Select(x => x.Value + " " + x.Measure + " " + x.Main))))
        {
            Group("Асфальтированные магистрали");
            _list.Items.Add(new ListBoxItem
            {
                Content = new TextBlock { Text = norms.RoadTitle, Foreground = _text, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap },
                Tag = RoadTag
            });
        }

        foreach (var g in norms.Groups.OrderBy(x => x.Name == "Устранимые трубы" ? 0 : 1))
        {
            var records = norms.Records.Where(x => x.Group == g.Name && Match(string.Join(" ", [x.Group, x.Object, x.Value, x.Measure, x.Main, x.Second, x.Pue, x.Reduced, x.Note, string.Join(" ", x.Points)]))).ToList();
            // Skips groups with no matches so that no empty header is shown.
            if (records.Count == 0) continue;
            Group(g.Name);
            foreach (var r in records)
            {
                var row = new DockPanel();
                // Records with Points are conditional norms, so the list shows "УСЛОВИЯ" in the
                // warning brush instead of a single value.
                var condition = r.Points.Count > 0;
                var dims = new TextBlock
                {
                    Text = condition ? "УСЛОВИЯ" : r.Value,
                    Foreground = condition ? _warn : _text,
                    FontWeight = FontWeights.SemiBold,
                    Margin = new Thickness(8, 0, 0, 0),
                    MaxWidth = 130,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = TextAlignment.Right
                };
                DockPanel.SetDock(dims, Dock.Right);
                row.Children.Add(dims);
                row.Children.Add(new TextBlock
                {
                    Text = r.Object + (r.Unverified ? " · проверить источник" : ""),
                    Foreground = _text2,
                    TextWrapping = TextWrapping.Wrap
                });
                _list.Items.Add(new ListBoxItem
                {
                    Content = row,
                    Tag = r,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch
                });
            }
        }

        var first = _list.Items.OfType<ListBoxItem>().FirstOrDefault(x => x.Tag is not null);
        if (first is not null)
        {
            _list.SelectedItem = first;
            return;
        }

        FillCard();
    }

    /// <summary>
    /// Fills the tree-tab card as the road card, a conditional norm with a bullet list of points,
    /// or a single-value norm. Group data found by name fills the "Почему" row and the fallback
    /// "Стеснённо" text. A missing group yields empty text, which Row hides.
    /// </summary>
    private void FillVliCard()
    {
        var norms = Vli;
        var item = _list.SelectedItem as ListBoxItem;
        var tag = item?.Tag;
        if (norms is null || tag is null)
        {
            // When the list is not empty but nothing is selected, the general Rules text is shown
            // if present.
            _card.Children.Add(Line(_list.Items.Count != 0 ? norms?.Rules ?? "Ничего не найдено" : "Нет нормативов для дерева", _muted));
            return;
        }

        // Matches only a string tag equal to RoadTag.
        if (tag is string and RoadTag)
        {
            FillRoad(norms);
            return;
        }

        if (tag is not VliNorm r)
        {
            return;
        }

        var g = norms.Group(r.Group);
        _card.Children.Add(Line(r.Object, _text2));
        if (r.Points.Count > 0)
        {
            _card.Children.Add(Line("Условия норматива", _warn, 15, true));
            foreach (var p in r.Points)
            {
                _card.Children.Add(Line("• " + p, _text));
            }

            if (r.Pue.Length > 0) _card.Children.Add(Line("ПУЭ: " + r.Pue, _muted, 11));
            Row("Примечание", r.Note);
            Row("Почему", g?.Why ?? "");
        }
        else
        {
            _card.Children.Add(Line(r.Value, _text, 22, true));
            if (r.Measure.Length > 0) _card.Children.Add(Line(r.Measure, _muted, 11));
            _card.Children.Add(Line(r.Main, _text, 11.5));
            if (r.Second.Length > 0) _card.Children.Add(Line(r.Second, _muted, 11));
            if (r.Pue.Length > 0) _card.Children.Add(Line("ПУЭ: " + r.Pue, _muted, 11));
            if (r.Unverified) _card.Children.Add(Line("Число пока не из скана — перепроверить по источнику", _warn, 11));
            // The record's own reduced text is used first; an empty one falls back to the group's
            // Cramped text.
            Row("Стеснённо", r.Reduced.Length > 0 ? r.Reduced : g?.Cramped ?? "");
            Row("Почему", g?.Why ?? "");
            Row("Примечание", r.Note);
        }

        _card.Children.Add(Line("Этот раздел пока не используется КЛАДКА-плагином: только нормативная выписка.", _muted, 11));
    }

    /// <summary>
    /// Draws the road card. The building-type row is enabled only for the in-city place, and the
    /// kerb row only when buildings are also chosen; inactive rows are drawn disabled. All three
    /// stored values are still passed to norms.Road, and a null result shows a warning instead of
    /// values.
    /// </summary>
    private void FillRoad(VliNorms norms)
    {
        _card.Children.Add(Line(norms.RoadTitle, _text, 14, true));
        _card.Children.Add(Line(norms.RoadWhy, _text2, 11.5));
        var inside = _place == "Внутри";

        // Picking a button stores the value and redraws the whole card, so inside and the enabled
        // states are recomputed on the next pass.
        Choice("Где проходит", _place, new[] { ("Внутри", "в городе"), (RoadTag, "вне города") }, s => _place = s);
        Choice("Под сами плиты", _build, new[] { ("ЗДАН", "зданий"), ("ТРОТ", "тротуары") }, s => _build = s, inside);
        Choice("Бордюр", _curb, new[] { ("ПОЛН", "полный"), ("НЕПОЛН", "неполный") }, s => _curb = s, inside && _build == "ЗДАН");

        var c = norms.Road(_place, _build, _curb);
        if (c is null)
        {
            _card.Children.Add(Line("Не хватает данных: проверь по п. 3.7.5", _warn));
            return;
        }

        _card.Children.Add(Line(c.Value, _text, 22, true));
        _card.Children.Add(Line(c.Measure, _text2, 11.5));
        _card.Children.Add(Line(c.Main, _text, 11.5));
        if (c.Second.Length > 0) _card.Children.Add(Line(c.Second, _muted, 11));
        // Unverified cases show the note as a warning line instead of an ordinary Примечание row.
        if (c.Unverified) _card.Children.Add(Line(c.Note, _warn, 11));
        else Row("Примечание", c.Note);
        if (FenceImage(c) is { } figure) _card.Children.Add(figure);
        Row("Стеснённо", c.Reduced);
        if (c.Fence) Row("Ограждение", norms.RoadFence);
        // The kerb note appears only for the in-city, partial-kerb combination.
        if (inside && _curb == "НЕПОЛН") _card.Children.Add(Line(norms.RoadKerbNote, _muted, 11));
        var samples = new StackPanel();
        // Lists every road case regardless of the current choices, inside a collapsed expander.
        foreach (var x in norms.RoadCases)
        {
            var grid = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var value = new TextBlock { Text = x.Value, Foreground = _text, FontWeight = FontWeights.SemiBold, Width = 100 };
            DockPanel.SetDock(value, Dock.Left);
            grid.Children.Add(value);
            grid.Children.Add(new TextBlock { Text = $"{Short(x)} · {x.Measure} · {x.Main}", Foreground = _text2, FontSize = 11.5, TextWrapping = TextWrapping.Wrap });
            samples.Children.Add(grid);
        }

        _card.Children.Add(new Expander { Header = new TextBlock { Text = "Как получились значения", Foreground = _text2 }, Content = samples, Margin = new Thickness(0, 10, 0, 0), Foreground = _text });
        _card.Children.Add(Line("Помечена сторона поворота ось-ось: минимальное расстояние от этой оси уже размещённой плиты до оси только что размещённой.", _muted, 11));
    }

    /// <summary>
    /// Returns a 360 by 120 sketch for the three listed schemes and null for any other, in which
    /// case the card omits the picture. Each sketch draws the slab line, the axis, a narrow upright
    /// box, and a dimension between them labelled with the case value.
    /// </summary>
    private FrameworkElement? FenceImage(RoadCase r)
    {
        if (r.Scheme is not ("90 градусов" or "Тротуарная плита" or RoadTag)) return null;
        var canvas = new Canvas { Width = 360, Height = 120, Margin = new Thickness(0, 10, 0, 4), HorizontalAlignment = HorizontalAlignment.Left };
        // Shadows the static Line helper inside this method; here it draws a stroke on the canvas.
        void Line(double x1, double y1, double x2, double y2, Brush brush, double stroke = 1.5)
        {
            canvas.Children.Add(new Shapes.Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = brush, StrokeThickness = stroke });
        }
        void Label(string text, double x, double y, Brush brush)
        {
            var t = new TextBlock { Text = text, Foreground = brush, FontSize = 11 };
            Canvas.SetLeft(t, x); Canvas.SetTop(t, y);
            canvas.Children.Add(t);
        }
        // Draws a rectangle 10 wide from top y down to bottom h; for example, Box(300, 4, 92) is
        // 88 high, spanning 4 to 92.
        void Box(double x, double y, double h)
        {
            var rect = new Shapes.Rectangle { Width = 10, Height = h - y, Stroke = _text, StrokeThickness = 1.5 };
            Canvas.SetLeft(rect, x); Canvas.SetTop(rect, y);
            canvas.Children.Add(rect);
        }
        // Draws a dimension between x positions a and b at height y, with 8-unit end ticks and the
        // text roughly centred 16 units above. For example, Check(120, 300, 106, v) places v at x
        // 196, y 90.
        void Check(double a, double b, double y, string text)
        {
            Line(a, y, b, y, _accent, 1);
            Line(a, y - 4, a, y + 4, _accent, 1);
            Line(b, y - 4, b, y + 4, _accent, 1);
            Label(text, (a + b) / 2 - 14, y - 16, _accent);
        }
        if (r.Scheme == RoadTag)
        {
            Line(0, 60, 120, 60, _text2, 3);
            Label("плита", 10, 64, _muted);
            Line(120, 60, 165, 92, _text2);
            Line(165, 92, 360, 92, _text2);
            Label("ось", 102, 40, _muted);
            Box(300, 4, 92);
            Check(120, 300, 106, r.Value);
        }
        else if (r.Scheme == "90 градусов")
        {
            Line(0, 84, 150, 84, _text2, 3);
            Label("плита", 10, 88, _muted);
            var key = new Shapes.Rectangle { Width = 12, Height = 22, Stroke = _text2, StrokeThickness = 1.5 };
            Canvas.SetLeft(key, 150); Canvas.SetTop(key, 70);
            canvas.Children.Add(key);
            Line(162, 72, 360, 72, _text2);
            Label("ось", 120, 50, _muted);
            Box(196, 4, 72);
            Check(150, 196, 100, r.Value);
        }
        else
        {
            Line(0, 84, 150, 84, _text2, 3);
            Label("плита", 10, 88, _muted);
            Line(150, 84, 360, 84, _muted);
            Label("ось", 132, 62, _muted);
            Box(196, 4, 84);
            Check(150, 196, 100, r.Value);
        }

        return canvas;
    }

    /// <summary>
    /// Adds one labelled row of option buttons, with the current value accented. When the row is
    /// inactive, the label is muted and the buttons are disabled. A click stores the option through
    /// set and rebuilds the tree card, which re-enters FillRoad while the road item stays selected.
    /// </summary>
    private void Choice(string label, string current, (string Value, string Label)[] options, Action<string> set, bool active = true)
    {
        var panel = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        panel.Children.Add(new TextBlock { Text = label, Foreground = active ? _text2 : _muted, Width = 130, VerticalAlignment = VerticalAlignment.Center });
        foreach (var option in options)
        {
            var button = new Button { Content = option.Label, Height = 24, Padding = new Thickness(10, 0, 10, 0), Margin = new Thickness(0, 0, 4, 2), IsEnabled = active, Style = (Style)Resources[option.Value == current ? "AccentBtn" : "GhostBtn"] };
            button.Click += (_, _) =>
            {
                set(option.Value);
                _card.Children.Clear();
                FillVliCard();
            };
            panel.Children.Add(button);
        }

        _card.Children.Add(panel);
    }

    private void Row(string label, string value)
    {
        // Blank or whitespace-only values produce no row at all, header included.
        if (value.Trim().Length == 0) return;
        _card.Children.Add(new TextBlock { Text = label.ToUpper(CultureInfo.GetCultureInfo("ru-RU")), Foreground = _accent, FontSize = 11, Margin = new Thickness(0, 10, 0, 2) });
        _card.Children.Add(Line(value, _text));
    }

    /// <summary>
    /// Gives a short description of a road case for the expander: out-of-city, in-city sidewalks,
    /// or in-city buildings by kerb type.
    /// </summary>
    private static string Short(RoadCase r)
    {
        if (r.Place == RoadTag) return "вне города";
        return "Городские условия · " + (r.Build == "ТРОТ" ? "тротуары" : "здания " + (r.Curb == "ПОЛН" ? "с полным бордюром" : "с неполным бордюром"));
    }

    private static string StatePath => Path.Combine(ModuleData.Folder, "norma_window.txt");

    /// <summary>
    /// Starts centred and switches to Manual only when the saved file holds at least four parsable
    /// numbers forming a rectangle that touches the screen. Width and height are raised to the
    /// minimums, so "100;50;300;200" becomes 560 by 320 at 100, 50. Any read or parse failure is
    /// swallowed and the window stays centred.
    /// </summary>
    private void RestoreBounds()
    {
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        try
        {
            if (!File.Exists(StatePath)) return;
            var values = File.ReadAllText(StatePath).Split(';').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            if (values.Length < 4) return;
            // Uses the whole virtual desktop across monitors, or the primary work area when no
            // virtual width is reported.
            var screen = SystemParameters.VirtualScreenWidth > 0 ? new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight) : SystemParameters.WorkArea;
            var bounds = new Rect(values[0], values[1], Math.Max(MinWidth, values[2]), Math.Max(MinHeight, values[3]));
            if (!screen.IntersectsWith(bounds)) return;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = bounds.Left; Top = bounds.Top; Width = bounds.Width; Height = bounds.Height;
        }
        catch { }
    }

    /// <summary>
    /// Writes "left;top;width;height" with invariant culture so RestoreBounds can parse it on any
    /// locale. Failures are logged and closing continues.
    /// </summary>
    private void SaveBounds()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StatePath)!);
            File.WriteAllText(StatePath, string.Join(";", new[] { Left, Top, Width, Height }.Select(x => x.ToString(CultureInfo.InvariantCulture))));
        }
        catch (Exception exception)
        {
            ErrorLog.Note(exception, "NormsWindow", "Vli");
        }
    }

    /// <summary>
    /// Creates a shared wrapping text line for list messages and card content, defaulting to size
    /// 12.5 at normal weight.
    /// </summary>
    private static TextBlock Line(string text, Brush brush, double size = 12.5, bool semibold = false)
    {
        return new TextBlock
        {
            Text = text,
            Foreground = brush,
            FontSize = size,
            FontWeight = semibold ? FontWeights.SemiBold : FontWeights.Normal,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 2, 0, 2)
        };
    }
}
