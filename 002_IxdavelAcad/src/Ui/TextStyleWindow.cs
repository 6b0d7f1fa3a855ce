using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>Один текстовый стиль чертежа в окне выбора стилей к замене.</summary>
public sealed class TextStyleRow
{
    /// <summary>Handle of the style, as text.</summary>
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    public string Font { get; set; } = "";
    public double ObliqueDeg { get; set; }
    /// <summary>Texts in the style.</summary>
    public int Count { get; set; }
    /// <summary>Texts whose own font or slant overrides the style.</summary>
    public int Overrides { get; set; }
    /// <summary>The style is already the target one.</summary>
    public bool Target { get; set; }
}

/// <summary>
/// Which text styles are brought to the target styles: one box per style, the styles that are not
/// the target ticked; Chosen holds the keys of the ticked ones.
/// </summary>
public sealed class TextStyleWindow : KlWindowBase
{
    private readonly List<(TextStyleRow Row, CheckBox Box)> _boxes = new();

    public HashSet<string> Chosen { get; } = new();

    public TextStyleWindow(IReadOnlyList<TextStyleRow> rows, string textStyle, string projectStyle)
        : base(textStyle + " / " + projectStyle, 760, 10, 10)
    {
        foreach (var r in rows)
        {
            var box = new CheckBox
            {
                IsChecked = !r.Target, IsEnabled = !r.Target, Foreground = Text, Margin = new Thickness(0, 3, 0, 0),
                Content = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    Text = r.Name + " — " + r.Font + (r.ObliqueDeg != 0 ? ", " + r.ObliqueDeg.ToString("0.#", CultureInfo.CurrentCulture) + "°" : "")
                        + ": " + r.Count + (r.Overrides > 0 ? " (" + r.Overrides + ")" : ""),
                },
            };
            _boxes.Add((r, box));
            UI.Add(box);
        }
        Finish(StringTable.OkText(), Store);
    }

    private bool Store()
    {
        Chosen.Clear();
        foreach (var (row, box) in _boxes.Where(b => b.Box.IsChecked == true)) Chosen.Add(row.Key);
        return true;
    }
}
