/*
 * Builds a dialog, on the KlWindowBase base, where the user picks which table kinds to process and
 * which removable table parts to leave out of auto-binding. The constructor seeds each checkbox
 * from the caller's kinds and off sets and keeps every box paired with its key in two lists. Two
 * bulk buttons rewrite those boxes in place. The confirm callback handed to Finish rebuilds
 * SelectedKinds and Off from the lists and returns false with a Status message when nothing usable
 * is ticked. The caller reads both sets after that callback has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Вибір типів таблиць і знімних часток таблиці для автоприв'язки.
/// </summary>
public sealed class CalcTablesWindow : KlWindowBase
{
    /// <summary>Короткие названия типов таблиц.</summary>
    private static class Abbr { public const string Tp = "ТП"; }

    /// <summary>
    /// Kind keys that end up in SelectedKinds and are matched against the incoming kinds set; the
    /// first bulk button compares against KindTp.
    /// </summary>
    public const string KindTp = "tp";
    public const string KindChecks = "checks";
    public const string KindSegs = "segs";
    public const string KindServices = "svc";

    /// <summary>Тип таблиці, коротка назва, назва, довідка.</summary>
    public static readonly (string Kind, string Name, string Title, string Tip)[] Kinds =
    {
        (KindTp, Abbr.Tp, "Табличні частини (позначення ліній-перемичок)",
            "Очищення, фундамент, ізолятор, пристрій РДЗ, таблички"),
        (KindChecks, "Перевірки", "Таблиці перевірок відтяжек і фундаментів",
            "опори № …: висота кута, відстань кута до фундаменту…"),
        (KindSegs, "Анкерні лінії", "Таблиці анкерних і кутових ліній",
            "проліт, довжина траси, марка опори, кут повороту"),
        (KindServices, "Спільна таблиця присвоєння позначень", "Спільна таблиця присвоєння позначень",
            "ярлик типу 2 — номер опори і її тип; її зберігає Ніколаєв"),
    };

    /// <summary>
    /// Each kind key paired with its checkbox, in Kinds order; the bulk buttons write to it and the
    /// confirm callback reads it.
    /// </summary>
    private readonly List<(string kind, CheckBox box)> _kinds = new();
    /// <summary>
    /// Holds group header boxes, keyed by the raw group title, and item boxes, keyed by item text,
    /// so one Off set covers both levels; a title equal to an item text would share one key.
    /// </summary>
    private readonly List<(string part, CheckBox box)> _parts = new();

    /// <summary>
    /// Filled only by the confirm callback, so it is empty until the user confirms.
    /// </summary>
    public HashSet<string> SelectedKinds { get; } = new();

    /// <summary>Частки, що НЕ опрацьовуються автоприв'язкою (вимкнені чекбокси).</summary>
    public HashSet<string> Off { get; } = new();

    /// <summary>
    /// groups decide the part checkboxes; kinds and off only set the initial tick state and are
    /// read, not modified.
    /// </summary>
    public CalcTablesWindow(IReadOnlyList<(string Title, List<string> Parts)> groups,
        ISet<string> kinds, ISet<string> off) : base(App.Version, 760, 240, 260)
    {
        Body.Children.Add(Hint("Постійні імена списків і полів у креслення Ніколаєва не вносяться. " +
             "★ — типи таблиць: слід ознак таблиць креслень Шриваліва "
             + "(СУПРОВОДЖ №23-26): штрихованого переліку позначень "
             + "(CALCULATION_TABLE_* … TABLE_HATCHED) або суцільної поверненої таблиці "
             + "(…FULLY_TURNED_*), бо обидві мають виглядати однаково. Контур "
             + "штрих-таблиці завжди такий: ПРИХОВАНІ ЛІНІЇ (вид штриха ACAD_ISO02W100)"
             + " КОЛЬОРУ BYLAYER, товщина не нульова і не ByLayer. Суцільна поверна має: "
             + "сині лінії ПОСУВІ, штрих-пунктів (ACAD_ISO10W100), колір"
             + " 5 (синій «Шар 45») або червоний (1), товщина не ByLayer. Інший контур"
             + " — не фірмова таблиця (або перемарковку виконано для креслення Ніколаєва)."));

        // One row per Kinds entry: the checkbox shows Title, and a muted text beside it repeats
        // Tip with a star; Name is not used here.
        foreach (var (kind, _, title, tip) in Kinds)
        {
            var box = new CheckBox
            {
                Content = title, IsChecked = kinds.Contains(kind), Foreground = Text,
                Margin = new Thickness(0, 4, 0, 0), ToolTip = tip,
            };
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(box);
            row.Children.Add(new TextBlock
            {
                Text = "★ " + tip, Foreground = Muted, FontSize = 11,
                Margin = new Thickness(8, 5, 0, 0), TextWrapping = System.Windows.TextWrapping.Wrap,
            });
            Body.Children.Add(row);
            _kinds.Add((kind, box));
        }

        var bulk = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 4) };
        var kinkPlan = new Button
        {
            Content = "Цикл: кут опори → фаза → план", Height = 26,
            Padding = new Thickness(12, 0, 12, 0),
            Style = (Style)Resources[StringTable.Text770()],
            ToolTip = "Без AutoCAD: з ACAD_TABLE «DRAWING SETTINGS» і ACAD_TABLE "
                + "«СПИСОК ОПОР» бере крок початку вводу, синю дужку ключа, направляючу, "
                + "стовбур, кут і черговий план, бокові планки зсуву й денну таблицю; локальні "
                + "глибини, зсуви неповтореного типу показу, кути поточної та двох сусідніх опор",
        };
        var preset = new Button
        {
            Content = "Усі частки і типи таблиць", Height = 26,
            Padding = new Thickness(12, 0, 12, 0), Margin = new Thickness(8, 0, 0, 0),
            Style = (Style)Resources[StringTable.Text770()],
            ToolTip = "Прапорці повертаються до типового вибору",
        };
        kinkPlan.Click += (_, _) =>
        {
            // Ticks only the KindTp kind and every part; with the four kinds that leaves one kind
            // ticked.
            foreach (var (kind, box) in _kinds) box.IsChecked = kind == KindTp;
            foreach (var (_, box) in _parts) box.IsChecked = true;
        };
        preset.Click += (_, _) =>
        {
            // Ticks every kind and every part, whatever the caller passed in.
            foreach (var (_, box) in _kinds) box.IsChecked = true;
            foreach (var (_, box) in _parts) box.IsChecked = true;
        };
        bulk.Children.Add(kinkPlan);
        bulk.Children.Add(preset);
        Body.Children.Add(bulk);

        Body.Children.Add(new TextBlock
        {
            Text = "Лінії-перемички (знімні частки таблиці)", Foreground = Text,
            FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 8, 0, 2),
        });
        foreach (var (title, items) in groups)
        {
            // The visible label drops " (вид 1)", but the key in _parts and the lookup in off use
            // the unstripped title, so Off entries stay comparable with the caller's set.
            var head = new CheckBox
            {
                Content = title.Replace(" (вид 1)", ""),
                IsChecked = !off.Contains(title), Foreground = Text,
                Margin = new Thickness(0, 4, 0, 0),
                ToolTip = "Вимкнути — автоприв'язка не позначатиме цю лінію; частки таблиці лишаться, як є",
            };
            Body.Children.Add(head);
            _parts.Add((title, head));
            // Item boxes are stored on their own, so unticking a header does not untick its items;
            // each lands in Off separately.
            foreach (var item in items)
            {
                var box = new CheckBox
                {
                    Content = item, IsChecked = !off.Contains(item), Foreground = Text,
                    Margin = new Thickness(22, 3, 0, 0),
                };
                Body.Children.Add(box);
                _parts.Add((item, box));
            }
        }

        Finish(null, () =>
        {
            // Both sets are cleared before refilling, so a failed attempt followed by another
            // confirm leaves no stale entries.
            SelectedKinds.Clear();
            Off.Clear();
            // IsChecked is a nullable bool, so == true and != true count an indeterminate box as
            // unticked.
            foreach (var (kind, box) in _kinds) if (box.IsChecked == true) SelectedKinds.Add(kind);
            foreach (var (part, box) in _parts) if (box.IsChecked != true) Off.Add(part);
            // At least one kind must stay ticked; the sets are already filled when this returns
            // false.
            if (SelectedKinds.Count == 0) { Status.Text = "Оберіть хоча б один тип таблиць"; return false; }
            // With no groups at all there is nothing to untick, so this check is skipped.
            if (_parts.Count > 0 && _parts.All(p => p.box.IsChecked != true)) { Status.Text = "Не залишилося жодної лінії-перемички"; return false; }
            // Reaching here means at least one kind and, when parts exist, at least one part is
            // ticked.
            return true;
        });
    }
}
