/*
 * Shows the found crossings as check boxes, each labelled by its line name and by its Pipe flag,
 * along with a masks box and one reserve row per crossing. The longer constructor chains to the
 * shorter one, which builds every control, and then adds the skipped and width-less lines and the
 * reserve rule around them. The confirm callback checks the reserve counts first and then rebuilds
 * Accepted from the checked rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
namespace Ixdavel.Acad.Ui;
public sealed class AutoCrossWindow : KlWindowBase
{
    private readonly List<(CheckBox Box, AutoCrossing Item)> _rows = new();
    private readonly CheckBox _masks;
    private readonly List<(AutoCrossing Item, CheckBox Box, TextBox Count)> _reserve = new();

    public List<AutoCrossing> Accepted { get; }

    public bool Masks { get; private set; }

    /// <summary>
    /// The found crossings with what was left out: lines skipped and lines without a width are
    /// listed above the rows, the reserve rule under them; the masks box starts as given.
    /// </summary>
    public AutoCrossWindow(IEnumerable<AutoCrossing> found, List<string> skip, List<string> noWidth, bool masks, string reserveRule)
        : this(found)
    {
        _masks.IsChecked = masks;
        Masks = masks;
        int at = 1;
        // at starts at 1 and grows after each insert, so skip lines and then noWidth lines land in
        // list order after Body's first child and ahead of the boxes the chained constructor added
        // after it.
        foreach (var s in skip) Body.Children.Insert(at++, Para("• " + s, true));
        foreach (var s in noWidth) Body.Children.Insert(at++, Para("• " + s, true));
        if (!string.IsNullOrEmpty(reserveRule)) Body.Children.Add(Hint(reserveRule));
    }

    public AutoCrossWindow(IEnumerable<AutoCrossing> found) : base("Перспективные переходы", 620, 10, 10)
    {
        // Accepted starts as a copy of found so that rows and reserve rows can be built from it;
        // the confirm callback later clears and refills it.
        Accepted = new List<AutoCrossing>(found);
        Body.Children.Add(Hint("Отметьте трубопроводы/кабели, под которые создать переходы."));
        var all = new CheckBox { Content = "Все", Foreground = Text, FontWeight = FontWeights.SemiBold, IsChecked = true, Margin = new Thickness(0, 6, 0, 4) };
        // Sets every row box to the state of the Все box. The reserve boxes are left alone, and
        // clicking a single row does not change Все.
        all.Click += (_, _) => { foreach (var r in _rows) r.Box.IsChecked = all.IsChecked == true; };
        Body.Children.Add(all);
        _rows.AddRange(Accepted.Select(x => (new CheckBox
        {
            Content = x.LineName + (x.Pipe ? "  (прямая буровая навивка)" : "  (дистанционная схватка)"),
            Foreground = Text, IsChecked = true, Margin = new Thickness(0, 4, 0, 0)
        }, x)));
        foreach (var r in _rows) Body.Children.Add(r.Box);

        _masks = new CheckBox { Content = "Залить перспективные трубопроводы под проект",
            Foreground = Text, IsChecked = false, Margin = new Thickness(0, 12, 0, 0) };
        Body.Children.Add(_masks);
        Body.Children.Add(Hint("Контуры на слое переходов, цветом кода рассечки. Слоты между ними "
            + "доступны буровой для бурения под существующий трубопровод. Перекрытие контуров - ошибка сборки."));

        // Reserve — у каждого перехода свой свободный остаток, поэтому вводится отдельно.
        Body.Children.Add(new TextBlock { Text = "Свободный остаток (оставить несколько нечётных значений):",
            Foreground = Text, FontSize = 11, Margin = new Thickness(0, 12, 0, 2), TextWrapping = TextWrapping.Wrap });
        foreach (var x in Accepted)
        {
            var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            var on = new CheckBox { Content = x.LineName, Foreground = Text, Width = 360 };
            var count = new TextBox { Text = "", Width = 120, IsEnabled = false };
            // The count box can be edited only while its box is checked; checking it with an empty
            // count fills in 3.
            on.Click += (_, _) => { count.IsEnabled = on.IsChecked == true;
                if (on.IsChecked == true && count.Text.Trim().Length == 0) count.Text = "3"; };
            sp.Children.Add(on);
            sp.Children.Add(count);
            _reserve.Add((x, on, count));
            Body.Children.Add(sp);
        }

        Finish("Создать", () =>
        {
            Masks = _masks.IsChecked == true;
            foreach (var r in _reserve)
            {
                // Each reserve is reset to 0 first, so an unchecked row ends at 0. On an early
                // return, items after the failing one keep their earlier values.
                r.Item.Reserve = 0;
                if (r.Box.IsChecked != true) continue;
                // Passes a parsed whole number from 1 to 20: "7" gives Reserve 7, while "7.5",
                // "0", "21" or text that Number cannot read set Status and stop.
                if (!Number(r.Count.Text, out double v) || v < 1 || v > 20
                    || Math.Abs(v - Math.Round(v)) > 1e-9)
                { Status.Text = "Остаток, оставляемый в " + r.Item.Title
                    + " - нечётное число от 1 до 20."; return false; }
                r.Item.Reserve = (int)Math.Round(v);
            }
            Accepted.Clear();
            // Only checked rows are kept, in the order of found.
            Accepted.AddRange(_rows.Where(r => r.Box.IsChecked == true).Select(r => r.Item));
            if (Accepted.Count == 0) { Status.Text = "Не выбран ни один трубопровод."; return false; }
            return true;
        });
    }
}
