/*
 * Builds a dialog listing cable section candidates as a radio group, one button per candidate
 * showing its currents, voltage drop and short-circuit current, with failure and warning notes
 * beneath it. The first usable candidate is the recommendation: it is bold, tagged and
 * preselected. When no candidate is usable, candidates marked Current are preselected instead. On
 * confirm, the checked button's section is stored in Chosen; if nothing is checked, a status
 * message appears and the callback returns false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Выбор кабельного сечения для линии. По каждому варианту окно показывает
/// токи, длительно допустимый ток, потерю напряжения и ток КЗ, а также замечания.
/// Рекомендуемый вариант выделен и отмечен заранее.
/// </summary>
public sealed class SectionPickWindow : KlWindowBase
{
    /// <summary>
    /// Stays 0 unless the confirm callback succeeds.
    /// </summary>
    public int Chosen { get; private set; }
    /// <summary>
    /// Pairs each radio button with its candidate's section, in list order, so the confirm callback
    /// can map the checked button back to a section.
    /// </summary>
    private readonly List<(RadioButton rb, int section)> _options = new();

    public SectionPickWindow(string lineName, IReadOnlyList<CableLayout.SectionCandidate> list)
        : base("Lansaren — ПОДБОР КАБЕЛЯ: " + lineName, 980, 230, 190)
    {
        // Null when no candidate is usable. The recommendation is later matched by reference, so
        // an equal but separate entry is not treated as recommended.
        var rec = list.FirstOrDefault(z => z.Usable);
        Body.Children.Add(Hint("КАБЕЛЬ ИЗ БАЗЫ ПОДБИРАЕТСЯ АВТОМАТИЧЕСКИ (по времени отключения и режиму) — прораб " +
            "подтверждает параметры автомата, инженер сверяет мощности. Выбор сечения вручную " +
            "делает инженер (через /klvalidate), иначе эталон и ОСС рассинхронизируются."));
        // The flag passed is true only when there is no recommendation, the same flag later used
        // for failure notes.
        Body.Children.Add(Para(rec == null ? "Подходящего кабеля нет ни в одном режиме."
            : "Выбор записывается как «" + rec.Cable + "» — станет образцом линейки.", rec == null));
        foreach (var c in list)
        {
            // The emergency current is appended after "<" only when present. For example, 120 with
            // emergency 150 reads "120 А < 150".
            string results = App.Num(c.CurrentA, StringTable.qB()) + " А" +
                (c.CurrentEmergencyA.HasValue ? " < " + App.Num(c.CurrentEmergencyA.Value, StringTable.qB()) : "") +
                (c.AllowableA.HasValue ? " · доп. " + App.Num(c.AllowableA.Value, StringTable.eX()) + " А" : "");
            string drop = c.DeltaUPercent.HasValue
                ? " · ΔU " + App.Num(c.DeltaUPercent.Value, StringTable.tl()) + "%" +
                  (c.DeltaUEmergencyPercent.HasValue ? " / " + App.Num(c.DeltaUEmergencyPercent.Value, StringTable.tl()) + "%" : "")
                : "";
            string shortCircuit = c.Ik1A.HasValue
                ? " · Ik1 " + App.Num(c.Ik1A.Value, StringTable.GetString342()) + " А"
                : "";
            var rb = new RadioButton
            {
                GroupName = "SEC_PICK",
                Foreground = Text,
                Margin = new Thickness(0, 8, 0, 0),
                FontWeight = ReferenceEquals(c, rec) ? FontWeights.SemiBold : FontWeights.Normal,
                IsChecked = rec != null ? ReferenceEquals(c, rec) : c.Current,
                Content = new TextBlock
                {
                    Text = $"{c.Cable}{(c.Current ? " — ТЕКУЩИЙ" : "")}{(ReferenceEquals(c, rec) ? " · ВОЗМОЖНЫЙ" : "")} — {results}{drop}{shortCircuit}",
                    TextWrapping = TextWrapping.Wrap,
                },
            };
            Body.Children.Add(rb);
            var sub = new StackPanel { Margin = new Thickness(22, 0, 0, 0) };
            foreach (var note in c.Fails) sub.Children.Add(Para("✖ " + note, true));
            // Every failure is listed, but at most the first three open notes.
            foreach (var note in c.Open.Take(3))
                sub.Children.Add(new TextBlock { Text = "⚠ " + note, Foreground = Muted, FontSize = 11, TextWrapping = TextWrapping.Wrap });
            // The indented panel is added only when it holds notes.
            if (sub.Children.Count > 0) Body.Children.Add(sub);
            _options.Add((rb, c.Section));
        }
        Finish("ВЫБРАТЬ → ТАКТ", () =>
        {
            // When nothing is checked, FirstOrDefault returns a default tuple whose rb is null,
            // which the next line tests.
            var chosen = _options.FirstOrDefault(o => o.rb.IsChecked == true);
            if (chosen.rb == null) { Status.Text = "Выберите вариант."; return false; }
            Chosen = chosen.section;
            return true;
        });
    }
}
