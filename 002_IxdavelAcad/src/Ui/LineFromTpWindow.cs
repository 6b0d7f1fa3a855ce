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
        private readonly List<(StackPanel, TextBox, ComboBox)> _rows = new();
        /// <summary>Кабель выбранной в строке расчётной магистрали (видима, только когда выходят кабелем).</summary>
        private readonly List<ComboBox> _cables = new();
        /// <summary>Магистраль строки выбрали <i>руками</i> — пересчёт её не перетягивает, пока она есть в серии.</summary>
        private readonly List<bool> _cableManual = new();
        private readonly IReadOnlyList<(string Title, IReadOnlyList<int> Sections)> _cableMarks;
        private readonly List<UIElement> _markRow = new();
        private readonly TextBlock _cableHint;
        private readonly bool _stepUp;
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
        /// Fewer than one line is never used: a zero, negative or empty count reads as 1.
        /// </summary>
        private int Count { get { var n = Value<int>(_count); return n < 1 ? 1 : n; } }
        private string MarkNow => _mark.SelectedItem is Choice c ? (string)c.Value : "";
        /// <summary>
        /// A mark that is not in the list gives a default tuple whose Sections is null, so this
        /// falls back to an empty series.
        /// </summary>
        private IReadOnlyList<int> SeriesNow => _cableMarks.FirstOrDefault(m => m.Title == MarkNow).Sections ?? System.Array.Empty<int>();

        private void SetExitMode()
        {
            // The cable column shows only when the exit is by cable and at least one cable mark is
            // known.
            var visibility = Value<bool>(_exit) && _cableMarks.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            foreach (var cable in _cables) cable.Visibility = visibility;
            foreach (var row in _markRow) row.Visibility = visibility;
            _cableHint.Visibility = visibility;
        }

        /// <summary>Заполняет список магистралей строки по серии выбранной марки; ручной выбор, который есть в серии, сохраняется.</summary>
        private void FillCableChoice(int row, bool keepManual = true)
        {
            var series = SeriesNow;
            // With an empty series the row's list and selection are left as they were.
            if (series.Count == 0) return;
            // The flag is raised while the list is rebuilt and selected in code. It is cleared in
            // finally so a failure cannot leave it raised.
            _filling = true;
            try
            {
                // Read the old section before ItemsSource is replaced, because replacing it drops
                // the current selection.
                var old = Value<int>(_cables[row]);
                _cables[row].ItemsSource = series.Select(CableChoice).ToArray();
                var load = Value<int>(_rows[row].Item3);
                // A manual choice survives only if that section still exists in the new mark's
                // series. Otherwise the section is worked out again from the row's load.
                var keep = keepManual && _cableManual[row] && series.Contains(old);
                var section = keep ? old : Ixdavel.Core.Kl.ExitCable.Section(load, series, _stepUp);
                // Clearing the flag lets later refills recalculate this row instead of holding a
                // section the series no longer has.
                if (!keep) _cableManual[row] = false;
                Select(_cables[row], section);
            }
            finally
            {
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
            // Rows past the count are hidden, not removed, so their names and loads come back if
            // the count is raised again.
            for (var i = 0; i < _rows.Count; i++) _rows[i].Item1.Visibility = i < n ? Visibility.Visible : Visibility.Collapsed;
            var loads = _rows.Take(n).Select(r => Value<int>(r.Item3)).ToList();
            // One line with zero fixtures stops the span estimate, since length is derived from
            // the loads.
            if (loads.Any(l => l <= 0))
            {
                _info.Text = "Укажите число светильников в каждой линии — длина считается по ним же.";
                _three.Text = "";
                return;
            }
            var note = n > 1 ? " Recipient: load; " + CircuitTexts.PolesText(n) + "." : "";
            // The first line's load is passed apart from the rest when working out the sections
            // for the span lookup.
            _info.Text = CircuitTexts.MaxSpan(loads, _maxSpan(Core.Placement.CircuitRules.SpanSections(loads[0], loads.Skip(1)))) + note;
            _three.Text = n >= 3 ? _threeNote : "";
        }

        private bool CollectAndClose()
        {
            Lines.Clear();
            var n = Count;
            // Seeded with names already in use, so a new line may not repeat an existing name or
            // another row's name.
            var seen = new HashSet<string>(_used);
            for (var i = 0; i < n; i++)
            {
                var name = _rows[i].Item2.Text.Trim();
                var load = Value<int>(_rows[i].Item3);
                if (name.Length == 0) { Status.Text = $"Укажите имя для линии {i + 1}."; return false; }
                if (!seen.Add(name)) { Status.Text = $"Имя '{name}' уже занято. Выберите другое."; return false; }
                if (load <= 0) { Status.Text = $"Укажите число светильников для линии {name}."; return false; }
                Lines.Add((name, load));
            }
            CableExit = Value<bool>(_exit);
            CableSpecs.Clear();
            // Specs are filled only for a cable exit with known marks. They hold one entry per
            // line, in line order, all with the current mark.
            if (CableExit && _cableMarks.Count > 0)
                for (var i = 0; i < n; i++)
                    CableSpecs.Add((MarkNow, Value<int>(_cables[i])));
            return true;
        }

        private Choice CableChoice(int section) => new Choice($"{MarkNow} — {section}", section);
    }
}
