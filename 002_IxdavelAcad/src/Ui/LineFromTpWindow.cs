/*
 * Runs a dialog for up to three lines leaving a substation, each row holding a name, a wire
 * section and, when the exit is by cable, a trunk cable section. Changing the wire section or the
 * cable mark refills the cable lists from the selected mark's series of sections. `_filling` and
 * `_cableManual` make sure only the user's own picks in a row count as manual and survive a
 * refill. Each change also redraws the span and warning texts through `Update`. On OK,
 * `CollectAndClose` checks the rows and fills `Lines`, `CableExit` and `CableSpecs` for the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ixdavel.Acad.Ui
{
    /// <summary>Диалог «Линия от ТП».</summary>
    public sealed class LineFromTpWindow : KlWindowBase
    {
        private readonly ComboBox _count, _exit, _mark;
        /// <summary>
        /// One entry per row, always three. Item1 is the row panel whose visibility `Update`
        /// toggles, Item2 the name box and Item3 the wire box whose value feeds both the span text
        /// and the cable choice.
        /// </summary>
        private readonly List<(StackPanel, TextBox, ComboBox)> _rows = new();
        /// <summary>Кабель выбранной в строке расчётной магистрали (видима, только когда выходят кабелем).</summary>
        private readonly List<ComboBox> _cables = new();
        /// <summary>Магистраль строки выбрали <i>руками</i> — пересчёт её не перетягивает, пока она есть в серии.</summary>
        private readonly List<bool> _cableManual = new();
        private readonly IReadOnlyList<(string Title, IReadOnlyList<int> Sections)> _cableMarks;
        private readonly List<UIElement> _markRow = new();
        private readonly TextBlock _cableHint;
        private readonly bool _stepUp;
        /// <summary>
        /// Set while `FillCableChoice` replaces or selects cable items, so the cable box's
        /// SelectionChanged handler does not take those programmatic changes for a manual pick.
        /// </summary>
        private bool _filling;
        private readonly TextBlock _info, _three;
        private readonly HashSet<string> _used;
        private readonly Func<IReadOnlyList<int>, Core.Reference.SpanLookup> _maxSpan;
        private readonly string _threeNote;
        private readonly TextBlock _steps;
        public List<(string Title, int Count)> CableSpecs { get; } = new();
        public List<(string Name, int Count)> Lines { get; } = new();
        public bool CableExit { get; private set; }
        /// <summary>
        /// Any value below 1 becomes 1, so at least one row is always shown and collected.
        /// </summary>
        private int Count { get { var n = Value<int>(_count); return n < 1 ? 1 : n; } }
        private string MarkNow => _mark.SelectedItem is Choice c ? (string)c.Value : "";
        /// <summary>
        /// When no mark matches, FirstOrDefault yields a default tuple whose Sections is null, and
        /// the result falls back to an empty series.
        /// </summary>
        private IReadOnlyList<int> SeriesNow => _cableMarks.FirstOrDefault(m => m.Title == MarkNow).Sections ?? System.Array.Empty<int>();

        /// <summary>
        /// Up to three lines from substation <paramref name="tpName"/>: a name and a wire section per
        /// line (names offered from <paramref name="freeNames"/>), the exit overhead or by cable with
        /// the cable mark and each line's trunk section.
        /// </summary>
        public LineFromTpWindow(string tpName, IEnumerable<string> used, IReadOnlyList<string> freeNames, IReadOnlyList<int> sections, int section,
            Func<IReadOnlyList<int>, Core.Reference.SpanLookup> maxSpan, string threeNote,
            IReadOnlyList<(string Title, IReadOnlyList<int> Sections)> cableMarks, string exitMark, bool stepUp)
            : base("Линия от " + tpName, 860, 230, 190)
        {
            _used = new HashSet<string>(used);
            _maxSpan = maxSpan;
            _threeNote = threeNote;
            _cableMarks = cableMarks;
            _stepUp = stepUp;
            _count = new ComboBox { Height = 24, ItemsSource = new[] { 1, 2, 3 }.Select(i => new Choice(i.ToString(), i)).ToArray() };
            Select(_count, 1);
            Row("Линий:", _count);
            _exit = new ComboBox { Height = 24, ItemsSource = new[] { new Choice("воздушной линией", false), new Choice("кабелем", true) } };
            Select(_exit, false);
            Row("Выход из ТП:", _exit);
            _mark = new ComboBox { Height = 24, ItemsSource = cableMarks.Select(m => new Choice(m.Title, m.Title)).ToArray() };
            Select(_mark, exitMark);
            Row("Марка кабеля выхода:", _mark);
            // The mark row's label, box and hint are the grid's last three children.
            _markRow.AddRange(Grid.Children.Cast<UIElement>().Skip(Grid.Children.Count - 3));
            _cableHint = Hint(stepUp ? "магистраль — на ступень выше по сечению провода" : "магистраль — по сечению провода");
            UI.Add(_cableHint);
            for (var i = 0; i < 3; i++)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 3) };
                var name = new TextBox { Width = 160, Height = 24, Text = i < freeNames.Count ? freeNames[i] : "" };
                var wire = new ComboBox { Width = 110, Height = 24, Margin = new Thickness(8, 0, 0, 0), ItemsSource = sections.Select(s => new Choice(s + " мм²", s)).ToArray() };
                Select(wire, section);
                var cable = new ComboBox { Width = 200, Height = 24, Margin = new Thickness(8, 0, 0, 0) };
                row.Children.Add(name);
                row.Children.Add(wire);
                row.Children.Add(cable);
                _rows.Add((row, name, wire));
                _cables.Add(cable);
                _cableManual.Add(false);
                var index = i;
                // Marks the row as manual only for changes made while no refill is running.
                cable.SelectionChanged += (_, _) => { if (!_filling) _cableManual[index] = true; };
                // A new wire section can change the computed trunk, so the row's cable list is
                // refilled before the texts are redrawn.
                wire.SelectionChanged += (_, _) => { FillCableChoice(index); Update(); };
                UI.Add(row);
            }
            _info = Para("");
            _three = Para("", true);
            _steps = Hint("");
            UI.Add(_info);
            UI.Add(_three);
            UI.Add(_steps);
            _count.SelectionChanged += (_, _) => Update();
            _exit.SelectionChanged += (_, _) => SetExitMode();
            // A new mark brings a new series; manual picks that also exist in the new series are
            // kept.
            _mark.SelectionChanged += (_, _) => FillCableChoices(true);
            // The initial fill ignores manual flags, so every row starts from the computed trunk
            // section.
            FillCableChoices(false);
            SetExitMode();
            Update();
            Finish(global::App.Text.StringTable.OkText(), CollectAndClose);
        }

        private void SetExitMode()
        {
            // Cable boxes, the mark row and its hint show only when the exit is by cable and at
            // least one cable mark exists.
            var visibility = Value<bool>(_exit) && _cableMarks.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            foreach (var cable in _cables) cable.Visibility = visibility;
            foreach (var row in _markRow) row.Visibility = visibility;
            _cableHint.Visibility = visibility;
        }

        /// <summary>Заполняет список магистралей строки по серии выбранной марки; ручной выбор, который есть в серии, сохраняется.</summary>
        private void FillCableChoice(int row, bool keepManual = true)
        {
            var series = SeriesNow;
            // With no series the row's cable list and selection are left as they were.
            if (series.Count == 0) return;
            _filling = true;
            try
            {
                // The old section is read before the items are replaced, so a manual pick can be
                // restored.
                var old = Value<int>(_cables[row]);
                _cables[row].ItemsSource = series.Select(CableChoice).ToArray();
                var load = Value<int>(_rows[row].Item3);
                // Example: the user picked 70 by hand and the new series is {50, 95}. Since 70 is
                // not in it, the section is computed again from the wire value, the series and
                // `_stepUp`, and the manual flag is cleared.
                var keep = keepManual && _cableManual[row] && series.Contains(old);
                var section = keep ? old : Ixdavel.Core.Kl.ExitCable.Section(load, series, _stepUp);
                if (!keep) _cableManual[row] = false;
                Select(_cables[row], section);
            }
            finally
            {
                // Reset in finally so an exception during the fill cannot leave manual tracking
                // switched off.
                _filling = false;
            }
        }

        private void FillCableChoices(bool keepManual)
        {
            for (var i = 0; i < _cables.Count; i++) FillCableChoice(i, keepManual);
        }

        private void Update()
        {
            var n = Count;
            // Rows past the chosen count are collapsed but keep their values, so raising the count
            // again brings them back unchanged.
            for (var i = 0; i < _rows.Count; i++) _rows[i].Item1.Visibility = i < n ? Visibility.Visible : Visibility.Collapsed;
            var loads = _rows.Take(n).Select(r => Value<int>(r.Item3)).ToList();
            // Any non-positive value in a visible row replaces the span text with a prompt and
            // skips the span lookup.
            if (loads.Any(l => l <= 0))
            {
                _info.Text = "Укажите число светильников в каждой линии — длина считается по ним же.";
                _three.Text = "";
                return;
            }
            var note = n > 1 ? " Recipient: load; " + CircuitTexts.PolesText(n) + "." : "";
            // The span lookup is made for the sections from `SpanSections`, with the first row's
            // value passed apart from the rest.
            _info.Text = CircuitTexts.MaxSpan(loads, _maxSpan(Core.Placement.CircuitRules.SpanSections(loads[0], loads.Skip(1)))) + note;
            // The extra note appears only when three lines are chosen.
            _three.Text = n >= 3 ? _threeNote : "";
        }

        private bool CollectAndClose()
        {
            Lines.Clear();
            var n = Count;
            // The check set starts with the names already in use, so a name is rejected whether it
            // clashes with an existing line or with an earlier row of this dialog.
            var seen = new HashSet<string>(_used);
            for (var i = 0; i < n; i++)
            {
                var name = _rows[i].Item2.Text.Trim();
                var load = Value<int>(_rows[i].Item3);
                // Checks stop at the first bad row and return false, with the reason shown in
                // Status.
                if (name.Length == 0) { Status.Text = $"Укажите имя для линии {i + 1}."; return false; }
                if (!seen.Add(name)) { Status.Text = $"Имя '{name}' уже занято. Выберите другое."; return false; }
                if (load <= 0) { Status.Text = $"Укажите число светильников для линии {name}."; return false; }
                Lines.Add((name, load));
            }
            CableExit = Value<bool>(_exit);
            CableSpecs.Clear();
            // Cable specs are written only for a cable exit with at least one mark: one per line,
            // each with the current mark and that row's trunk section.
            if (CableExit && _cableMarks.Count > 0)
                for (var i = 0; i < n; i++)
                    CableSpecs.Add((MarkNow, Value<int>(_cables[i])));
            return true;
        }

        /// <summary>
        /// Shown as "mark — section"; the section is the value that `Select` and `Value&lt;int&gt;`
        /// work with.
        /// </summary>
        private Choice CableChoice(int section) => new Choice($"{MarkNow} — {section}", section);
    }
}
