/*
 * Lets the user pick one or more luminaire entries from a list that narrows as search words are
 * typed, and returns them in Chosen. The constructor merges the theme dictionary, builds the
 * controls and runs Filter once; each text change reruns Filter, which rebuilds _shown and the
 * list rows. The accept button and a double-click both go through Accept, and DialogResult becomes
 * true only when at least one row is selected. Escape and the cancel button close the window
 * without calling Accept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Obvovio.Core.Lighting;
namespace Ixdavel.Acad.Ui;
/// <summary>База светильников — выбор нескольких записей библиотеки, с поиском.</summary>
public sealed class LampBaseWindow : Window
{
    readonly IReadOnlyList<LuminaireEntry> _all;
    readonly ListBox _list;
    readonly TextBox _search;
    readonly TextBlock _status;
    List<LuminaireEntry> _shown = new();
    public List<LuminaireEntry> Chosen { get; } = new();

    /// <summary>
    /// Pairs an entry with its caption; ToString returns the caption, which the ListBox shows as
    /// the row text.
    /// </summary>
    private sealed record LuminaireItem(LuminaireEntry Entry, string Text) {
        public override string ToString() => Text;
    }
    // Приводим к виду, в котором записи видны в списке.
    static string Describe(LuminaireEntry e)
    {
        // Parts are joined with " · " in ru-RU format: a favorite named A with series S, variant
        // V, 10 W, 800.5 lm, no cos φ and mount 50 to 50 gives "★ A · S · V · 10 Вт · 800,5 лм · —
        // · Ø 50 мм". A missing cos φ still adds "—", while zero power or flux is left out.
        var parts = new List<string> { e.Name };
        if (e.Series.Length > 0)
            parts.Add(e.Series + (string.IsNullOrEmpty(e.Variant) ? "" : " · " + e.Variant));
        if (e.PowerW > 0) parts.Add(e.PowerW.ToString("0.#", Ru) + " Вт");
        if (e.FluxLm > 0) parts.Add(e.FluxLm.ToString("0.#", Ru) + " лм");
        parts.Add(e.CosPhi is { } c ? "cos φ " + c.ToString("0.##", Ru) : "—");
        // Only bounds with a value take part, and Distinct folds equal ones, so 40 and 60 give "Ø
        // 40…60 мм" and a single known bound prints alone.
        var d = new[] { e.MountDiameterMinMm, e.MountDiameterMaxMm }.Where(v => v.HasValue);
        if (d.Any()) parts.Add("Ø " + string.Join("…", d.Select(v => v!.Value.ToString("0.#", Ru)).Distinct()) + " мм");
        if (!e.Usable) parts.Add("исключён");
        return (e.Favorite ? "★ " : "") + string.Join(" · ", parts);
    }
    static readonly System.Globalization.CultureInfo Ru = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");

    public LampBaseWindow(IReadOnlyList<LuminaireEntry> items, string root)
    {
        Title = "База светильников (csv)"; Width = 760; SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize; WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ShowInTaskbar = false;
        // The Uri names this assembly, so it resolves inside a host process too; the brush and
        // style lookups below need this dictionary to be merged first.
        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new System.Uri("/" + typeof(LampBaseWindow).Assembly.GetName().Name + ";component/Resources/Theme.xaml", System.UriKind.Relative) });
        var bg = (Brush)Resources["BrushWindow"];
        var text = (Brush)Resources["BrushText"];
        var sub = (Brush)Resources["BrushTextMuted"];
        Background = bg; FontFamily = new System.Windows.Media.FontFamily("Segoe UI"); FontSize = 12.5;
        _status = new TextBlock { Foreground = (Brush)Resources["BrushAccentWarn"], TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0), MinHeight = 18 };
        // Extended selection lets Ctrl and Shift pick several rows, and Accept reads all of them.
        _list = new ListBox { Height = 300, SelectionMode = System.Windows.Controls.SelectionMode.Extended,
            Background = bg, Foreground = text };
        _search = new TextBox { Height = 24 };
        var body = new StackPanel();
        body.Children.Add(new TextBlock { Text = "Выбор светильников", FontSize = 15, FontWeight = FontWeights.SemiBold, Foreground = text, Margin = new Thickness(0, 0, 0, 6) });
        // root is joined to the file name with no separator added between them.
        body.Children.Add(new TextBlock { Text = "Из " + root + "luminaires.csv. Выбранные записи помечаются в столбце; опоры ставятся по ним в расстановке. ★ — из избранного.", Foreground = sub, FontSize = 11, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
        var search = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
        var lbl = new TextBlock { Text = "Поиск:", Foreground = text, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
        DockPanel.SetDock(lbl, Dock.Left);
        search.Children.Add(lbl); search.Children.Add(_search);
        body.Children.Add(search); body.Children.Add(_list); body.Children.Add(_status);
        var ok = new Button { Content = "К опорам", Height = 28, Padding = new Thickness(16, 0, 16, 0), Margin = new Thickness(0, 0, 8, 0), IsDefault = true, Style = (Style)Resources["BtnAccent"] };
        var cancel = new Button { Content = "Отмена", Height = 28, Padding = new Thickness(16, 0, 16, 0), IsCancel = true, Style = (Style)Resources["BtnSecondary"] };
        var bar = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
        bar.Children.Add(ok); bar.Children.Add(cancel);
        body.Children.Add(bar);
        Content = new Border { Padding = new Thickness(16), Background = bg, Child = body };
        // _all and _search must both be set before the closing Filter call, which reads them.
        _all = items;
        _search.TextChanged += (_, _) => Filter();
        // Setting DialogResult closes a window shown with ShowDialog.
        _list.MouseDoubleClick += (_, _) => { if (Accept()) DialogResult = true; };
        ok.Click += (_, _) => { if (Accept()) DialogResult = true; };
        KeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Escape) Close(); };
        Filter();
    }

    void Filter()
    {
        // The search text is lowercased and split on spaces. An empty search gives no words, and
        // All over no words is true, so every entry shows. "led 12" keeps entries whose combined
        // name, series and variant contain both "led" and "12" anywhere.
        var words = _search.Text.ToLowerInvariant().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        // Сначала избранное, внутри группы — по серии, варианту и названию.
        _shown = _all.Where(e => words.All(w => (e.Name + " " + e.Series + " " + e.Variant).ToLowerInvariant().Contains(w)))
            .OrderByDescending(e => e.Favorite).ThenBy(e => e.Series, System.StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(e => e.Variant, System.StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(e => e.Name, System.StringComparer.CurrentCultureIgnoreCase).ToList();
        // New row objects are made on each call, so any earlier selection is dropped when the
        // search changes.
        _list.ItemsSource = _shown.Select(e => new LuminaireItem(e, Describe(e))).ToList();
        // An empty library and an empty search result get different messages; otherwise the status
        // line is cleared.
        _status.Text = _all.Count == 0 ? "В библиотеке нет записей с напряжением 12 или 24 В."
            : _shown.Count == 0 ? "Ничего не нашлось."
            : "";
    }

    bool Accept()
    {
        // Chosen is cleared first, so a failed attempt leaves it empty.
        Chosen.Clear();
        foreach (var r in _list.SelectedItems) if (r is LuminaireItem row) Chosen.Add(row.Entry);
        if (Chosen.Count == 0) { _status.Text = "Выберите хотя бы одну запись."; return false; }
        return true;
    }
}
