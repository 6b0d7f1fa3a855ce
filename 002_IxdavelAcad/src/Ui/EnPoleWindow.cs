/*
 * Builds the pole card: cascading lists for series, height, bracket, foundation, entry panel,
 * phase lock and luminaire, a live info block, and the write-back of the selections into the given
 * EnPoleRecord. The series and height decide what the other lists offer: Fill(height) rebuilds the
 * heights for the selected series, and Fill(bracket, foundation, panel) rebuilds the three
 * dependent lists from Series and Size. Recalculate turns the current selections into the
 * description and the "Проверить" warnings. The _loading flag mutes the selection handlers while
 * lists are refilled in code, and each refill saves and restores it so that nested refills keep it
 * set. Take checks the text fields and copies everything into the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixdavel.Core.En;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad.Ui;

/// <summary>Вставка/редактирование опоры освещения: серия, высота, кронштейн, основание, ввод и светильник.
/// Основание по умолчанию подбирается под башмак выбранной высоты.</summary>
public sealed class EnPoleWindow : KlWindowBase
{
    /// <summary>
    /// The value of every "none" item in the lists, and the text of a blank field.
    /// </summary>
    private const string Empty = "";
    /// <summary>
    /// Forwards to the base Line; extra is null for rows that have no side note or button.
    /// </summary>
    private UIElement Row(string label, FrameworkElement box, FrameworkElement extra) => Line(label, box, extra);

    private readonly EnPoleRecord _p;
    private readonly EnReference _rf;
    private readonly int _cableCores;
    private readonly double _cableMm2;
    private readonly bool _edit;
    private readonly TextBox _number, _lampW, _cos, _rise;
    private readonly ComboBox _series, _height, _bracket, _foundation, _panel, _phase, _lamp;
    private readonly TextBlock _info;
    private readonly Button _sheet;

    /// <summary>Перечень светильников чертежа; кнопка «Добавить / заменить светильник» подменяет его
    /// отредактированным.</summary>
    private IReadOnlyList<LampMark> _marks;
    /// <summary>
    /// Returns the edited luminaire list, or null when the user cancels; the delegate itself may be
    /// null, which the click handler treats as a cancel.
    /// </summary>
    private readonly Func<IReadOnlyList<LampMark>> _editList;
    /// <summary>
    /// While true, the selection handlers return at once, so filling one combo in code does not
    /// start another refill or recalculation.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// The pole card as the placement commands open it: <paramref name="count"/> poles edited at
    /// once (0 — a new pole), the line's cable described above the rows.
    /// </summary>
    public EnPoleWindow(EnPoleRecord p, EnReference rf, int count, int cableCores, double cableMm2, string cableText,
        IReadOnlyList<LampMark> lamps, Func<IReadOnlyList<LampMark>> editList)
        : this(p, rf, lamps, cableCores, cableMm2, count > 0, editList)
    {
        // The base constructor has already added the rows, so the cable hint goes at index 1,
        // after the first child, or at 0 when Body is empty; with count 3 the text becomes
        // "<cableText> · 3", and counts of 0 or 1 get no suffix.
        Body.Children.Insert(Math.Min(1, Body.Children.Count), Hint(cableText + (count > 1 ? " · " + count : "")));
    }

    /// <summary>
    /// edit picks the window title and whether Take applies the typed pole number.
    /// </summary>
    public EnPoleWindow(EnPoleRecord p, EnReference rf, IReadOnlyList<LampMark> lamps, int cableCores,
        double cableMm2, bool edit, Func<IReadOnlyList<LampMark>> editList)
        : base(edit ? "Параметры опоры" : "Вставка опоры")
    {
        _p = p;
        _rf = rf;
        _marks = lamps;
        _editList = editList;
        _cableCores = cableCores;
        _cableMm2 = cableMm2;
        _edit = edit;
        Width = 560;
        MinHeight = 500;
        _number = new TextBox { Width = 140 };
        // Power and cos φ are shown only when they are positive, so a stored 0 shows as blank,
        // meaning "take it from the luminaire"; the suspension height is shown whenever it is set,
        // 0 included.
        _lampW = new TextBox { Width = 140, Text = p.LampW is double w && w > 0 ? FormatOrDefault(w) : Empty };
        _cos = new TextBox { Width = 140, Text = p.CosPhi is double k && k > 0 ? FormatOrDefault(k) : Empty };
        _rise = new TextBox { Width = 140, Text = p.RiseM is double r ? FormatOrDefault(r) : Empty };
        _series = new ComboBox { DisplayMemberPath = nameof(Choice.Label), Width = 380 };
        _height = new ComboBox { DisplayMemberPath = nameof(Choice.Label), Width = 140 };
        _bracket = new ComboBox { DisplayMemberPath = nameof(Choice.Label), Width = 380 };
        _foundation = new ComboBox { DisplayMemberPath = nameof(Choice.Label), Width = 380 };
        _panel = new ComboBox { DisplayMemberPath = nameof(Choice.Label), Width = 380 };
        _phase = new ComboBox { DisplayMemberPath = nameof(Choice.Label), Width = 140 };
        _lamp = new ComboBox { DisplayMemberPath = nameof(Choice.Label), Width = 380 };
        // Runs before any handler is attached, so selecting the stored luminaire does not call
        // Preset and does not overwrite the stored power or cos φ.
        Lamps(p.Lamp);
        var add = new Button
        {
            Content = "Добавить / заменить светильник…", Width = 260, Height = 26,
            HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 2, 0, 4),
            ToolTip = "Задать перечень светильников чертежа; выбранный в него не входит — другой светильник опоры подставится вручную"
        };
        add.Click += (_, _) =>
        {
            var edited = _editList?.Invoke();
            if (edited is null) return;
            // The current key is read before _marks is replaced, so the same luminaire is selected
            // again if it is still in the edited list.
            var key = Value<string>(_lamp);
            _marks = edited;
            Lamps(key);
            // Copies power and cos φ from the luminaire now selected, replacing any values typed
            // by hand.
            Preset();
        };

        _info = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0), Foreground = System.Windows.Media.Brushes.DimGray };
        _sheet = new Button { Content = "Открыть лист серии", Width = 160, Height = 26, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(20, 2, 0, 0) };
        _sheet.Click += (_, _) => ShowSheet();

        Body.Children.Add(Row("№ опоры:", _number, new TextBlock { Text = "для учёта в перечне, на чертёж не выносится (пусто — авто)", Foreground = System.Windows.Media.Brushes.DimGray, Margin = new Thickness(6, 0, 0, 0) }));
        Body.Children.Add(Row("Серия опоры:", _series, _sheet));
        Body.Children.Add(Row("Высота опоры, м:", _height, null));
        Body.Children.Add(Row("Кронштейн:", _bracket, null));
        Body.Children.Add(Row("Основание:", _foundation, null));
        Body.Children.Add(Row("Ввод:", _panel, new TextBlock { Text = "ВРУ-Н — не несёт светильник сам, поэтому на опоре с встроенным светильником выбирать нельзя", Foreground = System.Windows.Media.Brushes.DimGray, Margin = new Thickness(6, 0, 0, 0) }));
        Body.Children.Add(Row("Изоляция линии ввода:", _phase, null));
        Body.Children.Add(Row("Светильник опоры:", _lamp, null));
        Body.Children.Add(add);
        Body.Children.Add(Row("Мощность лампы, Вт:", _lampW, new TextBlock { Text = "пусто — по выбранному светильнику", Foreground = System.Windows.Media.Brushes.DimGray, Margin = new Thickness(6, 0, 0, 0) }));
        Body.Children.Add(Row("cos φ:", _cos, new TextBlock { Text = "пусто — по выбранному светильнику", Foreground = System.Windows.Media.Brushes.DimGray, Margin = new Thickness(6, 0, 0, 0) }));
        Body.Children.Add(Row("Высота подвеса, м:", _rise, new TextBlock { Text = "выше вершины опоры — светильник отводится на кронштейне вылетом 0,5 м", Foreground = System.Windows.Media.Brushes.DimGray, Margin = new Thickness(6, 0, 0, 0) }));
        Body.Children.Add(_info);
        _loading = false;

        // Each label is the name, then fixing (on a foundation or buried), then build (bracket
        // built in, tubular or rolled), then the manufacturer; the item value is the series key.
        _series.ItemsSource = _rf.Series.Select(d => new Choice(d.Name + ", " + (d.Flange ? "на фундаменте" : "закапывается")
            + (d.Builtin ? ", кронштейн встроен" : d.Kind == "труба" ? ", трубчатая" : ", из проката") + " — " + d.Manufacturer, d.Key)).ToArray();
        Select(_series, p.Series);
        // "Авто" has the Empty value, and A, B and C lock the phase; the stored phase is selected
        // only when PhaseLock is set, otherwise "Авто" is.
        _phase.ItemsSource = new[] { new Choice("Авто", Empty) }
            .Concat(new[] { "A", "B", "C" }.Select(d => new Choice("Фаза " + PoleLayout.PhaseName(d) + " — закреплена", d))).ToArray();
        Select(_phase, p.PhaseLock ? p.Phase : Empty);
        // Order matters: the height list can only be built once a series is selected, and the
        // bracket, foundation and panel lists need Size, which needs the height selected on the
        // next line.
        Fill(null);
        Select(_height, p.HeightM);
        Fill(p.Bracket, p.Foundation, p.Panel);
        _series.SelectionChanged += (_, _) =>
        {
            if (_loading) return;
            // Keeps the current height when the new series has it. The nulls then reset bracket
            // and panel to "none" and let the foundation be picked again to match the new base
            // block.
            Fill(Value<double>(_height));
            Fill(null, null, null);
        };
        _height.SelectionChanged += (_, _) =>
        {
            // A new height keeps the chosen bracket and panel, but passes a null foundation so the
            // foundation is picked again to match the new size's block.
            if (!_loading) Fill(Value<string>(_bracket), null, Value<string>(_panel));
        };
        _bracket.SelectionChanged += (_, _) =>
        {
            if (!_loading) Recalculate();
        };
        _foundation.SelectionChanged += (_, _) =>
        {
            if (!_loading) Recalculate();
        };
        _panel.SelectionChanged += (_, _) =>
        {
            if (!_loading) Recalculate();
        };
        _lamp.SelectionChanged += (_, _) =>
        {
            if (!_loading) Preset();
        };
    }

    /// <summary>
    /// The luminaire whose key equals the selected value; it is null when nothing matches, as with
    /// an empty list whose only item carries Empty.
    /// </summary>
    private LampMark Mark => _marks.FirstOrDefault(d => d.Key == (Value<string>(_lamp) ?? Empty));

    /// <summary>Список светильников; при пустом перечне — единственный пункт «Светильника опоры нет».</summary>
    private void Lamps(string select)
    {
        // The previous flag value is restored at the end, so a call made while another refill is
        // running leaves _loading set.
        var loading = _loading;
        _loading = true;
        // With an empty list the combo gets a single "no luminaire" item and is disabled.
        // Otherwise each label is the mark, plus the power when it is positive (e.g. "X, 100 Вт"),
        // plus "(без файла)" when the mark has no photometry.
        _lamp.ItemsSource = _marks.Count == 0
            ? new[] { new Choice("Светильника опоры нет", Empty) }
            : _marks.Select(d => new Choice(d.Mark + (d.PowerW > 0 ? ", " + FormatOrDefault(d.PowerW) + " Вт" : Empty)
                + (d.HasPhotometry ? Empty : " (без файла)"), d.Key)).ToArray();
        _lamp.ToolTip = "Какой светильник крепится на этой опоре; светильник «под чертёж» показывается рядом с опорой";
        _lamp.IsEnabled = _marks.Count > 0;
        Select(_lamp, select ?? Empty);
        _loading = loading;
    }

    /// <summary>Выбранный светильник заполняет мощность и cos φ.</summary>
    private void Preset()
    {
        var mark = Mark;
        if (mark is not null)
        {
            // A field is overwritten only when the mark has a value for it; a zero power or a
            // missing cos φ leaves the typed text as it is.
            if (mark.PowerW > 0)
                _lampW.Text = FormatOrDefault(mark.PowerW);
            if (mark.CosPhi is { } c)
                _cos.Text = FormatOrDefault(c);
        }
        Recalculate();
    }

    /// <summary>
    /// Null when no series is selected or the key is not found; Size is then null as well.
    /// </summary>
    private PoleSeries Series => _rf.SeriesByKey(Value<string>(_series) ?? Empty);
    private PoleSize Size => Series?.Size(Value<double>(_height));

    private void Fill(double? height)
    {
        var loading = _loading;
        _loading = true;
        _height.ItemsSource = Series?.Sizes.Select(d => new Choice(FormatOrDefault(d.HeightM) + " м", d.HeightM)).ToArray() ?? Array.Empty<Choice>();
        // Selects the given height again if the new list contains it.
        Select(_height, height);
        _loading = loading;
    }

    /// <summary>
    /// A null argument means the default, and any string, Empty included, is selected as given. For
    /// bracket and panel the default is the "none" item; for the foundation it is the first mark
    /// that PoleCatalogRules.Same matches with size.Block, or "none" if no mark matches.
    /// </summary>
    private void Fill(string bracket, string foundation, string panel)
    {
        var series = Series;
        var size = Size;
        var loading = _loading;
        _loading = true;
        // The first item is always the "none" choice. Its label reads "built into the tube" for
        // built-in series, and the combo is disabled for those series.
        var brackets = new List<Choice> { new(series?.Builtin == true ? "Кронштейн встроен в трубу серии" : "Кронштейна нет", Empty) };
        if (series is not null && !series.Builtin)
            brackets.AddRange(PoleCatalogRules.Brackets(_rf, series)
                .Select(d => new Choice(d.Item.Mark + ", " + d.Item.Arms + " шт., вылет " + FormatOrDefault(d.Item.ReachM) + " м"
                    + (d.Fits ? Empty : " — для " + d.Item.ForSeries), d.Item.Mark)));
        _bracket.ItemsSource = brackets.ToArray();
        _bracket.IsEnabled = series is not null && !series.Builtin;
        Select(_bracket, bracket ?? Empty);

        var foundations = new List<Choice> { new(series is not null && !series.Flange ? "Не требуется — стойка закапывается" : "Нет", Empty) };
        // Foundations are offered only for flange series of a known size; an item with several
        // marks gives one choice per mark, and items that do not fit are marked as made for
        // another base plate.
        if (series is not null && series.Flange && size is not null)
            foreach (var item in PoleCatalogRules.Foundations(_rf, series, size))
                foreach (var mark in item.Item.Marks)
                    foundations.Add(new Choice(mark + ", " + (item.Item.Kind == EnReference.KindOf ? "ФО-1 под стойку из труб" : item.Item.Kind == EnReference.KindDf ? "ЖБФ под балку из швеллера/двутавра" : "фундамент") + (item.Fits ? Empty : " (под другой башмак)"), mark));
        _foundation.ItemsSource = foundations.ToArray();
        _foundation.IsEnabled = series is not null && series.Flange;
        Select(_foundation, foundation ?? (series is null || !series.Flange || size is null ? Empty : foundations.Select(d => d.Value as string ?? Empty).FirstOrDefault(d => PoleCatalogRules.Same(d, size.Block)) ?? Empty));

        var panels = new List<Choice> { new("Нет", Empty) };
        if (series is not null && size is not null)
            panels.AddRange(PoleCatalogRules.Panels(_rf, series, size, _cableCores, _cableMm2)
                .Select(d => new Choice(d.Item.Mark + ", " + (d.Item.Protection == EnReference.KindRcd ? "с УЗО" : "без УЗО")
                    + (d.Item.RatedA is { } a ? ", " + FormatOrDefault(a) + " А" : Empty)
                    + (d.Item.Devices > 1 ? ", " + d.Item.Devices : Empty)
                    + ", входов " + d.Item.Terminals + (d.Fits ? Empty : " (слабее расчётного)"), d.Item.Mark)));
        _panel.ItemsSource = panels.ToArray();
        Select(_panel, panel ?? Empty);
        _loading = loading;
        // Runs after the flag is restored, so the info text matches the lists that were just
        // built.
        Recalculate();
    }

    private void Recalculate()
    {
        var series = Series;
        var size = Size;
        if (series is null || size is null)
        {
            _info.Text = "Выберите серию и высоту";
            // The sheet button stays disabled until both a series and a height are chosen.
            _sheet.IsEnabled = false;
            return;
        }

        // The sheet button is enabled only when the page image of the series resolves to a path.
        _sheet.IsEnabled = App.SheetPath(EnReference.PageImage(series.PagesDir, series.Page)) is not null;
        var lines = new List<string>
        {
            series.MarkOf(size) + ": " + series.Shape + ", " + (series.Flange ? "на фундаменте" : "закапывается на " + FormatOrDefault(size.BuriedM) + " м")
                + (size.MassKg is { } m ? ", масса " + FormatOrDefault(m) + " кг" : Empty)
                + (series.HatchMm.Length > 0 ? " патрон МЧМ " + series.HatchMm + " мм" : Empty)
                + (size.BottomDiameterMm is { } d ? ", основание Ø" + FormatOrDefault(d) + " мм" : Empty)
                + "\r\n" + series.Manufacturer + ", лист " + series.Page + (series.Tu.Length > 0 ? ", " + series.Tu : Empty) + "."
        };
        if (series.Flange)
        {
            if (size.Anchor.Length > 0 || size.Block.Length > 0)
                lines.Add("анкеры " + size.Anchor + " под башмак " + size.Block + ".");
        }

        if (series.Builtin && series.BuiltinLuminaire.Length > 0)
            lines.Add(series.BuiltinLuminaire + ".");
        // A throw-away record built from the current selections, so the record's own logic gives
        // the luminaire count and the bracket details without touching _p.
        var probe = new EnPoleRecord { Series = series.Key, HeightM = size.HeightM, Bracket = Value<string>(_bracket) ?? Empty, Foundation = Value<string>(_foundation) ?? Empty, Panel = Value<string>(_panel) ?? Empty };
        lines.Add("светильников: " + probe.Lamps + ".");
        var warnings = new List<string>();
        // Non-fitting choices do not block anything; their remarks only gather into the
        // "Проверить" line at the end.
        if (probe.Bracket.Length > 0)
        {
            var bracket = PoleCatalogRules.Brackets(_rf, series).FirstOrDefault(d => d.Item.Mark == probe.Bracket);
            if (bracket is not null && !bracket.Fits)
                warnings.Add(bracket.Remark);
        }

        if (probe.Foundation.Length > 0)
        {
            var foundation = PoleCatalogRules.Foundations(_rf, series, size).FirstOrDefault(d => d.Item.Marks.Contains(probe.Foundation));
            if (foundation is not null)
            {
                if (!foundation.Fits)
                    warnings.Add(foundation.Remark);
                // With a concrete volume the line gives the full pit and concrete data; with only
                // a depth it gives the depth; with neither, no foundation line is added.
                if (foundation.Item.ConcreteM3 is { } v)
                    lines.Add("фундамент " + probe.Foundation + ", котлован Ø" + FormatOrDefault(foundation.Item.BoreDiameterMm) + " мм на " + FormatOrDefault(foundation.Item.DepthMm) + " мм, бетон " + foundation.Item.ConcreteClass + ", расчётный объём " + FormatOrDefault(v) + " м³, лист " + foundation.Item.Page + ".");
                else if (foundation.Item.DepthMm is { } h)
                    lines.Add("фундамент " + probe.Foundation + ", заглубление " + FormatOrDefault(h) + " мм, лист " + foundation.Item.Page + '.');
            }
        }

        if (probe.Panel.Length > 0)
        {
            var panel = PoleCatalogRules.Panels(_rf, series, size, _cableCores, _cableMm2).FirstOrDefault(d => d.Item.Mark == probe.Panel);
            if (panel is not null && !panel.Fits)
                warnings.Add("ввод " + probe.Panel + ": " + panel.Remark);
        }

        var mark = Mark;
        if (mark is not null)
        {
            lines.Add("светильник: " + LampCatalog.Text(mark) + (mark.CosPhi is { } c ? ", cos φ " + FormatOrDefault(c) : ", cos φ не задан") + (mark.HasPhotometry ? Empty : ", входит в шифр — без файла IES") + ".");
            // The spigot check runs only when a bracket is chosen and the record resolves its
            // details; it compares the luminaire with the bracket tip size.
            if (probe.Bracket.Length > 0 && probe.BracketInfo is { } k)
            {
                var spigot = LampCatalog.SpigotRemark(mark, k.TipMm);
                if (spigot is not null)
                    warnings.Add(spigot);
            }
        }

        if (warnings.Count > 0)
            lines.Add("Проверить: " + string.Join("; ", warnings) + '.');
        _info.Text = string.Join("\r\n", lines);
    }

    private void ShowSheet()
    {
        var series = Series;
        if (series is null) return;
        // The path is looked up again at click time and nothing opens if it no longer resolves.
        var path = App.SheetPath(EnReference.PageImage(series.PagesDir, series.Page));
        if (path is not null) Ui.Dialogs.ShowSheet(path, series.Name + ", " + series.Manufacturer + ", лист " + series.Page);
    }

    /// <summary>Складывает выбранное в запись опоры.</summary>
    private bool Take()
    {
        var series = Series;
        var size = Size;
        if (series is null || size is null)
        {
            Status.Text = "Выберите серию и высоту";
            return false;
        }

        var lamp = 0d;
        // A blank field stands for 0, meaning "from the luminaire"; typed text must parse to a
        // value above 0, and on failure the status names the field and nothing is written.
        if (_lampW.Text.Trim().Length > 0 && (!Number(_lampW.Text, out lamp) || lamp <= 0))
        {
            Status.Text = "Мощность лампы";
            return false;
        }

        var cos = 0d;
        // cos φ is either blank (0) or within (0, 1]; 1 is accepted and 1.01 is rejected.
        if (_cos.Text.Trim().Length > 0 && (!Number(_cos.Text, out cos) || cos <= 0 || cos > 1))
        {
            Status.Text = "cos φ";
            return false;
        }

        // The suspension height must parse and lie between 0 and 20 m inclusive.
        if (!Number(_rise.Text, out var rise) || rise < 0 || rise > 20)
        {
            Status.Text = "Высота подвеса, м";
            return false;
        }

        _p.Series = series.Key;
        _p.HeightM = size.HeightM;
        // The bracket is cleared for built-in series and the foundation for buried ones, whatever
        // their disabled combos still hold.
        _p.Bracket = series.Builtin ? Empty : Value<string>(_bracket) ?? Empty;
        _p.Foundation = series.Flange ? Value<string>(_foundation) ?? Empty : Empty;
        _p.Panel = Value<string>(_panel) ?? Empty;
        _p.LampW = lamp;
        _p.CosPhi = cos;
        _p.RiseM = rise;
        var mark = Mark;
        _p.Lamp = mark?.Key ?? Empty;
        _p.LampInfo = mark;
        // Мощность и cos помечаются ручными, если они заданы в окне или отличаются от светильника
        _p.LampWManual = mark is null ? lamp > 0 : LampCatalog.Differs(lamp, mark.PowerW);
        _p.CosManual = mark is null ? cos > 0 : LampCatalog.Differs(cos, mark.CosPhi ?? 0);
        // The number is written only in edit mode and only when it is not blank, so a blank field
        // keeps the record's number.
        if (_edit && _number.Text.Trim().Length > 0)
            _p.Number = _number.Text.Trim();
        if (_phase.Items.Count > 0)
        {
            var fix = Value<string>(_phase) ?? Empty;
            // "Авто" clears the lock but leaves the stored phase as it was; a letter locks the
            // phase and stores it.
            _p.PhaseLock = fix.Length > 0;
            if (fix.Length > 0)
                _p.Phase = fix;
        }

        return true;
    }
}
