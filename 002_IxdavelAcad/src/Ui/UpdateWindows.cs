using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>Одна строка отчёта об обновлении; Warn — предупреждение.</summary>
public sealed class UpdateLine
{
    public string Text { get; set; } = "";
    public bool Warn { get; set; }
}

/// <summary>Отчёт об обновлении одного документа: заголовок, где он, строки.</summary>
public sealed class UpdateReport
{
    public string Title { get; set; } = "";
    public string Where { get; set; } = "";
    public List<UpdateLine> Lines { get; set; } = new();

    /// <summary>
    /// Plain text of the report for logs and files: the title (with the place after a dash), then
    /// one line per entry, warnings marked with "!".
    /// </summary>
    public string Text()
    {
        var sb = new StringBuilder(Title);
        if (Where.Length > 0) sb.Append(" — ").Append(Where);
        foreach (var l in Lines)
            sb.AppendLine().Append(l.Warn ? "  ! " : "    ").Append(l.Text);
        return sb.ToString();
    }
}

/// <summary>Окно итогов обновления: отчёты по документам и итоговая строка.</summary>
public sealed class UpdateReportWindow : KlWindowBase
{
    public UpdateReportWindow(IReadOnlyList<UpdateReport> reports, string summary)
        : base(StringTable.GetString30(), 760, 10, 10)
    {
        foreach (var r in reports)
        {
            UI.Add(Header(r.Title, r.Where));
            foreach (var l in r.Lines)
                UI.Add(Para(l.Text, l.Warn));
        }
        if (reports.Count == 0) UI.Add(Para(StringTable.GetString30()));
        UI.Add(Para(summary));
        Finish(StringTable.OkText(), () => true);
    }
}

/// <summary>
/// Выбор документов к обновлению: флажок на строку; строки, которые обновить нельзя, только
/// показываются. «Показать» закрывает окно без обновления и называет строку.
/// </summary>
public sealed class UpdateDocsWindow : KlWindowBase
{
    /// <summary>Строка перечня документов.</summary>
    public sealed class DocRow
    {
        public string Group { get; set; } = "";
        public string Title { get; set; } = "";
        public string How { get; set; } = "";
        public string Status { get; set; } = "";
        public string Kind { get; set; } = "";
        public string HandWarn { get; set; } = "";
        public bool Checked { get; set; }
        public bool Enabled { get; set; }
    }

    private readonly List<(int Index, CheckBox Box)> _boxes = new();

    /// <summary>Номера отмеченных строк, в порядке перечня.</summary>
    public IReadOnlyList<int> Chosen { get; private set; } = Array.Empty<int>();

    /// <summary>Строка, которую просили показать на чертеже; -1 — никакая.</summary>
    public int ShowRow { get; private set; } = -1;

    public UpdateDocsWindow(string title, IReadOnlyList<DocRow> rows) : base(title, 900, 10, 10)
    {
        string group = null;
        for (int i = 0; i < rows.Count; i++)
        {
            var r = rows[i];
            // A heading is written each time the group changes, so rows keep the caller's order.
            if (r.Group.Length > 0 && r.Group != group) UI.Add(Header(r.Group, null));
            group = r.Group;
            var line = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
            var box = new CheckBox { IsChecked = r.Checked && r.Enabled, IsEnabled = r.Enabled, Foreground = Text, VerticalAlignment = VerticalAlignment.Center,
                Content = new TextBlock { Text = r.Title + (r.Kind.Length > 0 ? " · " + r.Kind : ""), TextWrapping = TextWrapping.Wrap } };
            int index = i;
            var show = Control("…", (_, _) => { ShowRow = index; DialogResult = false; });
            show.Margin = new Thickness(8, 0, 0, 0);
            DockPanel.SetDock(show, Dock.Right);
            line.Children.Add(show);
            line.Children.Add(box);
            UI.Add(line);
            if (r.How.Length > 0 || r.Status.Length > 0) UI.Add(Hint(string.Join(" · ", new[] { r.How, r.Status }.Where(s => s.Length > 0))));
            if (r.HandWarn.Length > 0) UI.Add(Para(r.HandWarn, true));
            _boxes.Add((i, box));
        }
        Finish(StringTable.OkText(), Store);
    }

    private bool Store()
    {
        Chosen = _boxes.Where(b => b.Box.IsEnabled && b.Box.IsChecked == true).Select(b => b.Index).ToList();
        return true;
    }
}

/// <summary>Строка окна наведения порядка (траншеи, подписи, документы).</summary>
public sealed class TidyRow
{
    public string Key { get; set; } = "";
    /// <summary>Раздел окна: 1 — лишнее, 2 — предлагаемое, 3 — оформление.</summary>
    public int Section { get; set; }
    public bool Checked { get; set; }
    public bool Enabled { get; set; }
    /// <summary>Можно оценить изменение объёма (кнопка «Оценить»).</summary>
    public bool Measurable { get; set; }
    /// <summary>Можно показать на чертеже.</summary>
    public bool CanShow { get; set; }
    public string What { get; set; } = "";
    public string Where { get; set; } = "";
    /// <summary>Изменение объёма, м³; null — ещё не оценено.</summary>
    public double? DeltaM3 { get; set; }
}

/// <summary>
/// Окно наведения порядка: строки по разделам с действиями «Оценить» и «Показать»; «Применить»
/// выполняет отмеченные строки. Result и Key говорят, чем закрыто окно.
/// </summary>
public sealed class TidyWindow : KlWindowBase
{
    public enum Act { Close, Apply, Measure, Show }

    public Act Result { get; private set; } = Act.Close;
    /// <summary>Ключ строки, к которой относится действие.</summary>
    public string Key { get; private set; } = "";

    private readonly List<(TidyRow Row, CheckBox Box)> _boxes = new();

    public TidyWindow(List<TidyRow> rows, double totalM) : base(StringTable.GetString30(), 900, 10, 10)
    {
        UI.Add(Para(totalM.ToString("#,0.#", CultureInfo.CurrentCulture)));
        foreach (var section in rows.GroupBy(r => r.Section).OrderBy(g => g.Key))
        {
            Divider();
            foreach (var r in section)
            {
                var line = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                var box = new CheckBox { IsChecked = r.Checked && r.Enabled, IsEnabled = r.Enabled, Foreground = Text, VerticalAlignment = VerticalAlignment.Center,
                    Content = new TextBlock { Text = r.What + (r.DeltaM3 is double d ? " (" + d.ToString("+0.##;-0.##;0", CultureInfo.CurrentCulture) + ")" : ""), TextWrapping = TextWrapping.Wrap } };
                var key = r.Key;
                if (r.CanShow)
                {
                    var show = Control("…", (_, _) => Close(Act.Show, key));
                    DockPanel.SetDock(show, Dock.Right);
                    line.Children.Add(show);
                }
                if (r.Measurable)
                {
                    var measure = Control("Δ", (_, _) => Close(Act.Measure, key));
                    DockPanel.SetDock(measure, Dock.Right);
                    line.Children.Add(measure);
                }
                line.Children.Add(box);
                UI.Add(line);
                if (r.Where.Length > 0) UI.Add(Hint(r.Where));
                _boxes.Add((r, box));
            }
        }
        Finish(StringTable.OkText(), Store);
    }

    private void Close(Act act, string key)
    {
        Result = act;
        Key = key;
        DialogResult = true;
    }

    /// <summary>Отметки переносятся в строки; закрытие с Apply.</summary>
    private bool Store()
    {
        foreach (var (row, box) in _boxes) row.Checked = box.IsEnabled && box.IsChecked == true;
        Result = Act.Apply;
        return true;
    }
}
