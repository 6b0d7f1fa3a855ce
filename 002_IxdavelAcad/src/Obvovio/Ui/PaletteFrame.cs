/*
 * Builds a WPF palette panel with three rows: a header holding a section button and a build line,
 * a wrapping row of section chips, and a body with a scrollable page rail on the left and the
 * chosen page's view on the right. The constructor lays out these controls once. After that,
 * Refresh rebuilds the chips and rail from Sections and PalettePages and swaps the content view.
 * Section, lock and page notifications reach Refresh through QueueRefresh, which merges a burst of
 * them into one dispatcher-posted pass. Chip and rail clicks call Sections.Show or
 * PalettePages.Select without touching the UI, so the panel only changes when a subscribed
 * notification arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using App.Text;
using Obvovio.Core.Support;
using Obvovio.Ui.Controls;

namespace Obvovio.Ui;

/// <summary>Каркас палитры: вкладки-разделы сверху, рейл страниц слева,
/// содержимое — справа.</summary>
public sealed class PaletteFrame : Border
{
    /// <summary>
    /// Rail items are RailWidth - 6 wide, which is 66 for 72. That matches the rail panel's 3-pixel
    /// left and right margins, so an item fills the rail without a horizontal scroll bar.
    /// </summary>
    public const double RailWidth = 72;

    /// <summary>
    /// Owner-supplied callback run by the header button. Exceptions from it are reported in
    /// OnOpenSection and do not propagate.
    /// </summary>
    private readonly Action _choose;
    private readonly WrapPanel _chips = new() { Margin = new Thickness(8, 0, 8, 6) };
    private readonly StackPanel _rail = new() { Margin = new Thickness(3, 6, 3, 6) };
    private readonly ContentControl _content = new() { Focusable = false };
    private readonly Button _section;
    private readonly TextBlock _build = new()
    {
        FontSize = 10.5,
        TextTrimming = TextTrimming.CharacterEllipsis,
        Margin = new Thickness(0, 1, 6, 0),
        ToolTip = StringTable.Text835()
    };
    /// <summary>
    /// Identifies the lock state that _locked was built for. Refresh compares it against a fresh
    /// stamp to decide whether a new LockedPage is needed.
    /// </summary>
    private string _lockStamp = StringTable.GetString30();
    /// <summary>
    /// Cached lock view. It is reused across refreshes while the stamp is unchanged, so the same
    /// instance stays in _content.
    /// </summary>
    private LockedPage? _locked;
    /// <summary>
    /// True from the moment a refresh is posted until it starts running. It keeps repeated
    /// notifications from posting more than one RefreshQueued.
    /// </summary>
    private bool _pending;

    public PaletteFrame(Action choose)
    {
        _choose = choose;
        // Merging the dark dictionary here lets the SetResourceReference calls below resolve their
        // keys inside this panel's subtree.
        Resources.MergedDictionaries.Add(UiTheme.Dark);
        SetResourceReference(BackgroundProperty, StringTable.Text767());
        TextElement.SetForeground(this, UiTheme.Brush(StringTable.Text768()));
        UseLayoutRounding = true;
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var top = new DockPanel { Margin = new Thickness(10, 7, 8, 6), LastChildFill = true };
        _section = new Button { Content = StringTable.GetString120(), Padding = new Thickness(8, 2, 8, 2), Focusable = false, ToolTip = StringTable.Text836() };
        // The navigation style is applied only if the dictionary entry is actually a Style;
        // otherwise the button keeps its default look.
        if (UiTheme.Dark[StringTable.Text837()] is Style navStyle) _section.Style = navStyle;
        _section.Click += OnOpenSection;
        DockPanel.SetDock(_section, Dock.Right);
        top.Children.Add(_section);
        var title = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        title.Children.Add(new TextBlock { Text = StringTable.GetString50(), FontWeight = FontWeights.SemiBold, FontSize = 13 });
        _build.SetResourceReference(TextBlock.ForegroundProperty, StringTable.Text772());
        title.Children.Add(_build);
        top.Children.Add(title);
        Grid.SetRow(top, 0);
        grid.Children.Add(top);

        var chipsBorder = new Border { Child = _chips, BorderThickness = new Thickness(0, 0, 0, 1) };
        chipsBorder.SetResourceReference(Border.BorderBrushProperty, StringTable.Text838());
        Grid.SetRow(chipsBorder, 1);
        grid.Children.Add(chipsBorder);

        var body = new Grid();
        body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var railScroll = new ScrollViewer
        {
            Content = _rail,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Focusable = false
        };
        var railBorder = new Border
        {
            Child = railScroll,
            BorderThickness = new Thickness(0, 0, 1, 0)
        };
        railBorder.SetResourceReference(Border.BorderBrushProperty, StringTable.Text838());
        Grid.SetColumn(railBorder, 0);
        body.Children.Add(railBorder);
        Grid.SetColumn(_content, 1);
        body.Children.Add(_content);
        Grid.SetRow(body, 2);
        grid.Children.Add(body);

        Child = grid;

        // Notifications go through QueueRefresh, while the direct Refresh call fills the panel
        // immediately instead of waiting for the first change.
        Sections.Subscribe(_ => QueueRefresh());
        Sections.SubscribeLocks(QueueRefresh);
        PalettePages.Subscribe(QueueRefresh);
        Refresh();
    }

    private void QueueRefresh()
    {
        // Example: three notifications in one dispatcher turn set the flag on the first, return
        // early on the next two, and produce a single Refresh.
        if (_pending) return;
        _pending = true;
        Dispatcher.BeginInvoke(new Action(RefreshQueued));
    }

    private void RefreshQueued()
    {
        // The flag is cleared before Refresh runs, so a notification raised during the rebuild
        // queues another pass instead of being lost.
        _pending = false;
        Refresh();
    }

    /// <summary>
    /// Visible sections that have at least one page. If none qualify, it falls back to every
    /// section id with pages, and that list can still be empty.
    /// </summary>
    private static List<string> Shown()
        => Sections.Visible.Where(i => PalettePages.Of(i).Count > 0).ToList() is { Count: > 0 } visible
            ? visible
            : Sections.Ids.Where(i => PalettePages.Of(i).Count > 0).ToList();

    /// <summary>Раздел, страницы которого показывает палитра: текущий, если он
    /// показан, иначе первый показанный.</summary>
    public static string Primary()
    {
        var shown = Shown();
        // Example: with shown = [a, b] and current section c, the result is a. When shown is
        // empty, the StringTable fallback is returned, and Refresh then skips the section-specific
        // lookups.
        if (shown.Contains(Sections.Current)) return Sections.Current;
        return shown.FirstOrDefault() ?? StringTable.GetString30();
    }

    /// <summary>
    /// Clears and recreates every chip and rail item on each call. Any exception is reported to
    /// ErrorJournal rather than escaping the dispatcher callback.
    /// </summary>
    public void Refresh()
    {
        try
        {
            var shown = Shown();
            string current = Primary();

            _section.Content = StringTable.GetString120();
            // Sections.Build is queried only for a non-empty section id. The build line reads
            // title, separator, build, and is collapsed when there is no build text.
            string build = current.Length > 0 ? Sections.Build(current) : StringTable.GetString30();
            _build.Text = build.Length > 0 ? Sections.Title(current) + StringTable.GetString313() + build : StringTable.GetString30();
            _build.Visibility = build.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            _chips.Children.Clear();
            foreach (string section in shown)
                _chips.Children.Add(Chip(section, section == current, shown));

            _rail.Children.Clear();
            bool common = PalettePages.CommonShown;
            // While common pages are shown, the selection comes from the common-page key;
            // otherwise it comes from the primary section.
            string selected = common ? PalettePages.Selected(StringTable.GetString30())
                : current.Length > 0 ? PalettePages.Selected(current) : StringTable.GetString30();
            // Pages of a locked section are still listed and stay clickable. They are dimmed to
            // 0.45 opacity and their tooltip gets a lock suffix.
            bool locked = current.Length > 0 && Sections.Locked(current);
            foreach (string page in PalettePages.Of(current))
            {
                var rail = RailItem(page, page == selected);
                if (locked)
                {
                    rail.Opacity = 0.45;
                    if (rail is FrameworkElement f) f.ToolTip = PalettePages.Caption(page) + StringTable.Text839();
                }
                _rail.Children.Add(rail);
            }
            // Common pages go below a 1-pixel divider, and only when there are some. They are
            // never dimmed, because the lock applies to the section's own pages.
            var commonPages = PalettePages.Of(StringTable.GetString30());
            if (commonPages.Count > 0)
            {
                var divider = new Border { Height = 1, Margin = new Thickness(6, 4, 6, 6) };
                divider.SetResourceReference(Border.BackgroundProperty, StringTable.Text838());
                _rail.Children.Add(divider);
                foreach (string page in commonPages) _rail.Children.Add(RailItem(page, page == selected));
            }

            object? view;
            // The lock view replaces the page view only when the common pages are not being shown,
            // so a selected common page stays usable in a locked section.
            if (!common && locked)
            {
                string lockStamp = current + StringTable.GetString150() + Sections.LockReason(current) + StringTable.GetString150()
                    + Sections.CanRequest(current).ToString();
                // The stamp joins the section id, the lock reason and the request flag. A change
                // in any of them rebuilds the LockedPage; otherwise the cached one is kept.
                if (_locked == null || lockStamp != _lockStamp)
                {
                    _locked = new LockedPage(current);
                    _lockStamp = lockStamp;
                }
                view = _locked;
            }
            else
            {
                view = selected.Length > 0 ? PalettePages.View(selected) : null;
            }
            // Content is assigned only when the view object differs, so a refresh that keeps the
            // same view does not reset the presenter.
            if (!ReferenceEquals(_content.Content, view)) _content.Content = view;
        }
        catch (Exception e)
        {
            ErrorJournal.Report(StringTable.Text840(), e);
        }
    }

    // Вкладка раздела: кликом панель переключается на него.
    private UIElement Chip(string sectionId, bool selected, List<string> shown)
    {
        // The selected chip gets no hover or click handlers, so clicking the current section does
        // nothing.
        bool locked = Sections.Locked(sectionId);
        var title = new TextBlock
        {
            Text = Sections.Title(sectionId),
            FontSize = 11.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        title.SetResourceReference(TextBlock.ForegroundProperty,
            selected ? StringTable.Text768() : StringTable.Text834());
        var content = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(7, 3, 7, 3) };
        if (locked)
        {
            var icon = new Ico
            {
                Kind = StringTable.Text824(),
                Size = 11,
                Margin = new Thickness(0, 0, 3, 0)
            };
            icon.SetResourceReference(Ico.ForegroundProperty, StringTable.Text825());
            content.Children.Add(icon);
        }
        content.Children.Add(title);
        var chip = new Border
        {
            Child = content,
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(0, 0, 3, 0),
            Cursor = Cursors.Hand
        };
        chip.ToolTip = Sections.Description(sectionId) + (locked ? StringTable.Text842() : StringTable.Text841());
        chip.SetResourceReference(Border.BackgroundProperty,
            selected ? StringTable.Text843() : StringTable.Text767());
        if (!selected)
        {
            chip.MouseEnter += (_, _) => chip.SetResourceReference(Border.BackgroundProperty, StringTable.HoverBackground());
            chip.MouseLeave += (_, _) => chip.SetResourceReference(Border.BackgroundProperty, StringTable.Text767());
            chip.MouseLeftButtonUp += (_, _) =>
            {
                // Passes the current visible list when it is non-empty; otherwise it passes the
                // shown list captured when this chip was built.
                try { Sections.Show(Sections.Visible.Count > 0 ? Sections.Visible.ToList() : shown, sectionId); }
                catch (Exception e) { ErrorJournal.Report(StringTable.SectionSwitchError(), e); }
            };
        }
        return chip;
    }

    /// <summary>
    /// Builds an icon-over-caption tile. Its background follows the selection, and non-selected
    /// tiles get hover feedback.
    /// </summary>
    private UIElement RailItem(string id, bool selected)
    {
        var icon = new Ico
        {
            Kind = PalettePages.Icon(id),
            Size = 20,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        icon.SetResourceReference(Ico.ForegroundProperty,
            selected ? StringTable.Text844() : StringTable.Text772());
        var label = new TextBlock
        {
            Text = PalettePages.Caption(id),
            FontSize = 10,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 2, 0, 0)
        };
        label.SetResourceReference(TextBlock.ForegroundProperty,
            selected ? StringTable.Text768() : StringTable.Text834());

        var body = new StackPanel { Margin = new Thickness(2, 5, 2, 5) };
        string badge = PalettePages.Badge(id);
        // A non-empty badge becomes a pill that shares the icon's Grid cell. The pill is
        // right-aligned and lifted 3 pixels by its negative top margin.
        if (badge.Length > 0)
        {
            var dot = new Border
            {
                CornerRadius = new CornerRadius(7),
                MinWidth = 14,
                Height = 14,
                Padding = new Thickness(3, 0, 3, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, -3, 8, 0)
            };
            dot.SetResourceReference(Border.BackgroundProperty, StringTable.Text780());
            dot.Child = new TextBlock
            {
                Text = badge,
                FontSize = 9,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            var iconHost = new Grid();
            iconHost.Children.Add(icon);
            iconHost.Children.Add(dot);
            body.Children.Add(iconHost);
        }
        else
        {
            body.Children.Add(icon);
        }
        body.Children.Add(label);

        var item = new Border
        {
            Child = body,
            Width = RailWidth - 6,
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(0, 0, 0, 2),
            Cursor = Cursors.Hand,
            ToolTip = PalettePages.Caption(id)
        };
        item.SetResourceReference(Border.BackgroundProperty,
            selected ? StringTable.Text843() : StringTable.Text767());
        if (!selected)
        {
            item.MouseEnter += (_, _) => item.SetResourceReference(Border.BackgroundProperty, StringTable.HoverBackground());
            item.MouseLeave += (_, _) => item.SetResourceReference(Border.BackgroundProperty, StringTable.Text767());
            // Only records the selection; the rail is rebuilt when PalettePages notifies its
            // subscribers.
            item.MouseLeftButtonUp += (_, _) => PalettePages.Select(id);
        }
        return item;
    }

    private void OnOpenSection(object s, RoutedEventArgs e)
    {
        // Reports a failing chooser callback to ErrorJournal so the click handler never throws.
        try { _choose(); }
        catch (Exception x) { ErrorJournal.Report(StringTable.Text845(), x); }
    }
}
