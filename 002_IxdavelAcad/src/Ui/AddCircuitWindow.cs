using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixdavel.Core.Placement;
using System;

namespace Ixdavel.Acad.Ui;
/// <summary>Диалог ЦПС: название + участок + действие на промежуточных.
/// Существующие прогоны не трогаются (Д-223): только существующие завершаются на
/// граничных опорах и строится новый. Промежуточные опоры — только «Под провод».</summary>
public sealed class AddCircuitWindow : KlWindowBase
{
    /// <summary>
    /// Fields are assigned once in the constructor; Refresh reads them on every selection change,
    /// so it must not run before the combos and hint exist.
    /// </summary>
    readonly TextBox _name;
    readonly ComboBox _section;
    readonly ComboBox _action;
    readonly StackPanel _changes;
    readonly TextBlock _actionHint;
    readonly HashSet<string> _used;
    readonly IReadOnlyDictionary<int, CircuitPlan> _plans;
    readonly IReadOnlyDictionary<int, List<string>>? _sectionNotes;
    public string NameText { get; private set; } = "";
    /// <summary>Номер участка (автомаршрут) или 0 (ручной).</summary>
    public int Section { get; private set; }
    public CircuitPoleAction Action { get; private set; }

    /// <summary>Показываемый план: выбранный участок. У автомаршрута план
    /// вычислен к открытию и из окна не меняется — те же числа, что у утверждения.</summary>
    CircuitPlan? Plan => _plans.TryGetValue(Value<int>(_section), out var p) ? p : null;

    /// <summary>Перечень изменений по плану выбранного участка. Строки, помеченные
    /// «подготовка», — служебная переподвеска (промежуточные на смежных прогонах), а не
    /// действие оператора по выбранному режиму.</summary>
    void Refresh()
    {
        _changes.Children.Clear();
        // With no plan for the selected key, the list shows a single line and the action hint is
        // replaced, so the action text is never computed without a plan.
        if (Plan is not { } p)
        {
            _changes.Children.Add(Para("Участок не выбран", warn: false));
            _actionHint.Text = "Указано «Авто — маршрут» построить замкнутый маршрут нельзя.";
            return;
        }
        foreach (var (line, warn) in CircuitTexts.Describe(p))
            _changes.Children.Add(Para("• " + line, warn));
        // Section notes are optional and always shown as warnings after the plan lines.
        if (_sectionNotes != null && _sectionNotes.TryGetValue(Value<int>(_section), out var notes))
            foreach (var n in notes)
                _changes.Children.Add(Para("• " + n, warn: true));
        // «кабельное вдавление» = новая анкерная длинная, проложенная по живому приёму:
        // провод кладётся в канал, а не меняет опору (Д-200).
        int extra = p.ExtraStations.Count, notches = p.LongSpans.Count();
        // For AddPoles a count of zero switches to a separate sentence instead of showing zero;
        // any action other than AddPoles or Replace falls to the anchored-span text.
        _actionHint.Text = Value<CircuitPoleAction>(_action) switch
        {
            CircuitPoleAction.AddPoles => extra <= 0
                ? "На приёмах нужных промежуточных опор нет — провода устанавливаются без опорных укрупнений."
                : $"На смежных приёмах устанавливается опорных укрупнений: {extra}.",
            CircuitPoleAction.Replace => "Короткие опоры режима заменяются на анкерные длинные "
                + "(новый объект анкерной длинной в точном положении короткой). Список строится "
                + "при нажатии «Заменить на длинные?»; здесь — стратегия замены при фиксации. "
                + "Замцикл для Б’(л3)→B’ идёт по горизонталям: две пары там дают угол 51° и 59° "
                + "(на сrosse их укрупнения стоят на той же прямой, но на 1083 и 725 мм ближе к "
                + "хвосту) — длинная в середине маршрута должна держать угол 45±8", 
            _ => notches <= 0
                ? "Анкерных пролётов нет — вдавление провода в канал не требуется."
                : $"Кабельное вдавление: новых анкерных длинных {notches}: провод закладывается в "
                  + "канал, своя опорная длинная не ставится, короткая опора анкерами не трогается."
        };
    }

    /// <summary>New-режим с автомаршрутом: выбор участка, сразу с перечнем
    /// изменений по плану этого участка.</summary>
    public AddCircuitWindow(IEnumerable<string> usedNames,
        IReadOnlyDictionary<int, CircuitPlan> plans,
        IReadOnlyDictionary<int, string> sections,
        IReadOnlyDictionary<int, List<string>>? sectionNotes = null)
        : base($"Добавление утverждаемого ЦПС · утверждено {plans.Count} из {sections.Count}", 380)
    {
        // Names are compared case-insensitively under the current culture after trimming, so a
        // name differing from an existing circuit only in letter case is rejected.
        _used = new HashSet<string>(usedNames, StringComparer.CurrentCultureIgnoreCase);
        _plans = plans;
        _sectionNotes = sectionNotes;
        UI.Add(Para($"Доступно для утверждения {plans.Count} из {sections.Count} замкнутых " +
            "участков. Перечень изменений обновляется по выбранному участку; действие на " +
            "промежуточных — по решению оператора; свой провод — всегда «вдавление провода в канал»."));
        (_name, _) = Field("Название цепи");
        // The section list holds only sections that have a plan, and the first planned key starts
        // selected, so the constructor throws if plans is empty or a plan key is missing from
        // sections.
        _section = Combo(plans.Keys.Select(k => new Choice(sections[k], k)), plans.Keys.First());
        Row("Участок", _section);
        // Any change of section or action rebuilds the whole change list and hint, since both
        // texts depend on the plan and the chosen action together.
        _section.SelectionChanged += (_, _) => Refresh();
        _action = Combo([
            new Choice("Под провод", CircuitPoleAction.SetTo),
            new Choice("Ставить опорные укрупнения на приёмах, а вдавливать провод (кабельное вдавление) в анкерную длинную", CircuitPoleAction.AddPoles),
            new Choice("Заменить короткие опоры режима на анкерные длинные, а на приёмах укрупнения не ставятся", CircuitPoleAction.Replace)
        ]);
        _action.SelectionChanged += (_, _) => Refresh();
        Row("На промежуточных", _action);
        // The hint block must exist before the first Refresh below, which writes its text.
        UI.Add(_actionHint = Para(""));
        var changes = new Border { BorderThickness = new Thickness(1), Margin = new Thickness(0, 10, 0, 0) };
        _changes = new StackPanel();
        UI.Add(changes);
        changes.Child = _changes;
        // This first call fills the list for the initially selected section; the selection
        // handlers only fire on later changes.
        Refresh();
        Footer(() => { if (TryClose()) OkVoid(); });
    }

    /// <summary>
    /// The form as the circuit command opens it: where the route starts, the span and risk notes,
    /// the suggested name and section preselected; sections are shown by their cross-section.
    /// </summary>
    public AddCircuitWindow(string venue, string spanHint, IEnumerable<string> takenNames, string suggestedLine,
        IReadOnlyList<int> sections, int suggestedSection, IReadOnlyDictionary<int, CircuitPlan> plans,
        string riskHint, IReadOnlyDictionary<int, List<string>> sectionWarnings)
        : this(takenNames, plans, sections.ToDictionary(s => s, s => s + " мм²"), sectionWarnings)
    {
        int at = 1;
        foreach (var note in new[] { venue, spanHint, riskHint })
            if (!string.IsNullOrEmpty(note)) UI.Insert(at++, Para(note, note == riskHint));
        _name.Text = suggestedLine ?? "";
        if (plans.ContainsKey(suggestedSection)) Select(_section, suggestedSection);
    }

    bool TryClose()
    {
        // The name is trimmed before both the empty check and the duplicate check, so surrounding
        // spaces neither pass as a name nor dodge a duplicate.
        string n = _name.Text.Trim();
        int sec = Value<int>(_section);
        if (n.Length == 0) { Status.Text = "Укажите название"; return false; }
        if (_used.Contains(n)) { Status.Text = $"Цепь «{n}» уже есть"; return false; }
        // A key of zero or less, or one without a plan, is refused, so a successful close always
        // carries a positive section that has a plan.
        if (sec <= 0 || Plan == null) { Status.Text = "Участок не выбран"; return false; }
        // Results are set only after every check passes, so a rejected attempt leaves the public
        // properties unchanged.
        NameText = n;
        Section = sec;
        Action = Value<CircuitPoleAction>(_action);
        return true;
    }
}
