using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using App.Text;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad.Ui
{
    /// <summary>Ручное размещение линий по траншеям. В ручном режиме связанные линии одной группы, если одна из них
    /// категории I, не должны попадать в одну траншею, иначе размещение не принимается.</summary>
    public sealed class LayoutWindow : KlWindowBase
    {
              private readonly List<LayoutLine>     _lines;
        private readonly List<HashSet<string>> _groups;
        private readonly LayoutRules           _rules;
        private readonly ComboBox              _mode = new() { Height = 24 };
        /// <summary>
        /// Maps each line id to its trench combo, using ordinal matching. Apply iterates this map
        /// for both pins and display.
        /// </summary>
        private readonly Dictionary<string, ComboBox> _slots = new(StringComparer.Ordinal);
        private readonly TextBlock   _summary = new() { TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        /// <summary>
        /// Set by Apply when manual pins produce a clash, and read by Finalize to refuse closing.
        /// </summary>
        private bool _blocked;
        /// <summary>
        /// True while the combos are being filled or set in code, so their SelectionChanged
        /// handlers do not re-enter Apply. It starts true so the constructor's own Select calls are
        /// ignored.
        /// </summary>
        private bool _loading = true;
        private const int Auto = 0, One = 1, Manual = 2;

        public bool OneTrench { get; private set; }
        public Dictionary<string, int> Pins { get; } = new(StringComparer.Ordinal);

        private int Mode => Value<int>(_mode);

        public LayoutWindow(string title, IReadOnlyList<LayoutLine> lines, IReadOnlyList<HashSet<string>> groups,
            LayoutRules rules, bool oneTrench, IReadOnlyDictionary<string, int> pins,
            IReadOnlyDictionary<string, string> cables) : base(StringTable.dER() + title, 860, 200, 260)
        {
            _lines = [.. lines];
            _groups = [.. groups];
            _rules = rules;
            _summary.Foreground = Text2;
                        Body.Children.Add(Hint(Norms385.L(StringTable.dEr() + (rules.Cat2Apart ? StringTable.dEs() : StringTable.dES()) + StringTable.dET() + rules.MaxCables + StringTable.dEt())));
            _mode.ItemsSource = new[] { new Choice(StringTable.TQ(), Auto), new Choice(StringTable.BvJ(), One), new Choice(StringTable.Tq(), Manual) };
            // The initial mode is single-trench if requested, otherwise manual when any pins were
            // passed, otherwise automatic.
            Select(_mode, oneTrench ? One : pins.Count > 0 ? Manual : Auto);
            Row(StringTable.dEU(), _mode, StringTable.dEu());

            // Offers at least one trench per line, even when the rules allow fewer slots.
            var capacity = Math.Max(_rules.MaxSlots, _lines.Count);
            foreach (var l in _lines.OrderBy(d => d.Name, NaturalComparer.Instance))
            {
                var cmb = new ComboBox { Height = 24 };
                // Shows trench numbers starting at 1 but stores zero-based slot indexes. For
                // example, with a capacity of 3 the items are 1, 2 and 3 with values 0, 1 and 2.
                cmb.ItemsSource = Enumerable.Range(1, capacity).Select(n => new Choice(StringTable.TY() + n, n - 1)).ToArray();
                cmb.SelectionChanged += (_, _) => { if (!_loading) Apply(); };
                _slots[l.Id] = cmb;

                // A partner link counts in either direction, so a line is paired whether it names
                // the other or is named by it.
                var partner = _lines.FirstOrDefault(d => d.Id == l.PartnerId || d.PartnerId == l.Id);
                var link = (cables.TryGetValue(l.Id, out var c) ? c : StringTable.GetString30()) + (l.Cables > 1 ? StringTable.agO() + l.Cables : StringTable.GetString30())
                         + (partner is null ? StringTable.GetString30() : StringTable.GetString10908() + partner.Name + (l.CategoryI || partner.CategoryI ? StringTable.dEV() : StringTable.BFR()));
                Row(l.Name, cmb, link);
                if (pins.TryGetValue(l.Id, out var p))
                {
                    Select(cmb, p);
                }
            }

            _mode.SelectionChanged += (_, _) => { if (!_loading) Apply(); };
            Finish(StringTable.Text913(), Finalize, _summary);
            // The handlers become live only from here on, and the single Apply below shows the
            // first layout.
            _loading = false;
            Apply();
        }

        /// <summary>Перекладывает значения комбо на свойства, проверяет тройки и показывает сводку.</summary>
        private void Apply()
        {
            _loading = true;
            try
            {
                var input = new LayoutInput { OneTrench = Mode == One };
                input.Lines.AddRange(_lines);
                input.Groups.AddRange(_groups);
                if (Mode == Manual)
                {
                    foreach (var kv in _slots)
                    {
                        // Every line has a combo, so in manual mode every line is pinned. The
                        // clash check below relies on this when it indexes Pins.
                        input.Pins[kv.Key] = Value<int>(kv.Value);
                    }
                }

                _blocked = false;
                var clash = new List<string>();
                if (Mode == Manual)
                {
                    // Each unordered pair is checked once, since only the line with the smaller
                    // ordinal id is taken as the first member.
                    foreach (var l in _lines)
                    foreach (var other in _lines.Where(d => string.CompareOrdinal(l.Id, d.Id) < 0 && (l.PartnerId == d.Id || d.PartnerId == l.Id)
                        && (l.CategoryI || d.CategoryI) && input.Pins[l.Id] == input.Pins[d.Id]
                        && _groups.Any(set => set.Contains(l.Id) && set.Contains(d.Id))))
                    {
                        clash.Add(l.Name + StringTable.sh() + other.Name);
                    }
                }

                var result = TrenchLayout.Assign(input, _rules);
                foreach (var kv in _slots)
                {
                    // Outside manual mode the combos are read-only and only mirror the slots
                    // computed by the layout.
                    kv.Value.IsEnabled = Mode == Manual;
                    if (Mode != Manual && result.Slot.TryGetValue(kv.Key, out var s))
                    {
                        Select(kv.Value, s);
                    }
                }

                if (clash.Count > 0)
                {
                    _blocked = true;
                    Status.Text = Norms385.L(StringTable.dEv() + string.Join(StringTable.Fc(), clash) + StringTable.dEW());
                }
                else
                {
                    // Each warning gets its first letter capitalised and a full stop appended.
                    Status.Text = string.Join(StringTable.GetString63(), result.Warnings.Select(d => char.ToUpper(d[0]) + d[1..] + '.'));
                }

                // Groups lines by assigned slot in slot order and prints the 1-based trench
                // number. For example, slot 0 becomes trench 1, and its line names are sorted
                // naturally.
                var sections = result.Slot.GroupBy(d => d.Value).OrderBy(d => d.Key)
                    .Select(d => StringTable.TY() + (d.Key + 1) + StringTable.mV() + string.Join(StringTable.GetString223(), d.Select(e => _lines.First(l => l.Id == e.Key).Name).OrderBy(n => n, NaturalComparer.Instance)));
                _summary.Text = StringTable.dEw() + result.Count + StringTable.FM() + string.Join(StringTable.Fc(), sections) + StringTable.dEX();
            }
            finally { _loading = false; }
        }

        private bool Finalize()
        {
            // Runs Apply again so the blocked flag matches the current combos, not an earlier
            // state.
            Apply();
            if (_blocked)
            {
                return false;
            }

            OneTrench = Mode == One;
            // Pins is cleared first, so it stays empty unless the mode is manual.
            Pins.Clear();
            if (Mode == Manual)
            {
                foreach (var kv in _slots)
                {
                    Pins[kv.Key] = Value<int>(kv.Value);
                }
            }

            return true;
        }
    }
}
