/*
 * Runs a bulk cable pick and lets the user confirm which results to write. ReRun copies the filter
 * combos into the shared options object, calls the injected pick function and hands its rows to
 * Fill. Fill rebuilds the fixed-width table from scratch, with one checkbox per row and text
 * explaining each result. Every unlock toggle changes the options and calls ReRun again, so the
 * table, the row highlight and the explanation text are rebuilt each time. OnApply copies the
 * checked rows into Chosen and sets DialogResult, and the caller then reads Chosen and Options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static Ixdavel.Acad.CableLayout;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Массовый подбор: строка, текущий провод, предлагаемый,
/// ток, ΔU%, Ik1. Чекбоксы, выбор/исключение строк, пояснения.
/// Запись только явным подтверждением.
/// </summary>
public sealed class MassPickWindow : KlWindowBase
{
	/// <summary>
	/// Pick function: gets the options and whether only the selection is used (the `_sel` radio),
	/// and returns the rows that Fill renders.
	/// </summary>
	private readonly Func<MassPickOptions, bool, List<MassPickRow>> _pick;
	/// <summary>
	/// Export callback: gets this window and the rows last rendered, whether or not they are
	/// checked.
	/// </summary>
	private readonly Action<Window, List<MassPickRow>> _excel;

	private readonly MassPickOptions _o;
	private readonly RadioButton _all, _sel; // объект выборка: всё / выделенные
	private readonly ComboBox _mark, _cores, _from, _to, _maker; // маркировка, жильность, диапазон сечений
	private readonly StackPanel _table; private readonly CheckBox _unz; private readonly TextBlock _why, _count, _inputHint;
	/// <summary>
	/// Pairs each rendered checkbox with its row, so OnApply can collect the checked rows without
	/// searching the visual tree.
	/// </summary>
	private readonly List<(CheckBox cb, MassPickRow row)> _rows = new();
	/// <summary>
	/// Replaced on every Fill; `Shown` and the Excel export return this same list.
	/// </summary>
	private List<MassPickRow> _last = new();
	public List<MassPickRow> Chosen { get; } = new();
	public MassPickOptions Options => _o;
	public List<MassPickRow> Shown => _last;
	private Border? _selected;
	private readonly CheckBox _unlockCable, _unlockFeeder;

	/// <summary>
	/// If a combo has no selection, the section bounds keep their previous values, while mark,
	/// cores and maker are overwritten even when empty. The `finally` restores the cursor even if
	/// the pick function throws.
	/// </summary>
	private void ReRun()
	{
		_o.Mark = Value<string>(_mark);
		_o.Cores = (_cores.SelectedItem as Choice)?.Value as int?;
		_o.MinSection = (_from.SelectedItem as Choice)?.Value as int? ?? _o.MinSection;
		_o.MaxSection = (_to.SelectedItem as Choice)?.Value as int? ?? _o.MaxSection;
		// Example: from 95 to 50 shows this message and returns before the pick runs, so the
		// previous table stays on screen.
		if (_o.MinSection > _o.MaxSection) { Status.Text = "Начальное выше конечного."; return; }
		_o.Maker = Value<string>(_maker) ?? "";
		_o.WithUnz = _unz.IsChecked == true;
		Status.Text = "";
		Cursor = Cursors.Wait;
		try { Fill(_pick(_o, _sel.IsChecked == true)); }
		finally { Cursor = null; }
	}

	/// <summary>
	/// Nine column widths, matching the nine cells Fill builds: checkbox, name, target, current,
	/// present wire, proposal, ΔU, Ik1, details.
	/// </summary>
	private static readonly double[] W = { 26, 78, 160, 58, 196, 254, 56, 112, 250 };

	/// <summary>Строка таблицы с колонками фиксированной ширины.</summary>
	private Border Row(IReadOnlyList<object> cells, bool bold, Brush? color, out Grid grid)
	{
		grid = new Grid();
		for (int i = 0; i < W.Length; i++)
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(W[i]) });

		// Cells beyond the ninth are ignored, and missing trailing cells leave their columns
		// empty.
		for (int i = 0; i < cells.Count && i < W.Length; i++)
		{
			UIElement cell;
			// Controls such as checkboxes and panels are placed as they are; any other value
			// becomes wrapped text, with null shown as empty.
			if (cells[i] is UIElement el) cell = el;
			else
			{
				var b = new System.Windows.Controls.TextBlock
				{
					Text = cells[i]?.ToString() ?? "",
					TextWrapping = System.Windows.TextWrapping.Wrap,
					Foreground = color ?? (bold ? Muted : Text),
					FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
					FontSize = bold ? 11.5 : 12,
					Margin = new Thickness(0, 2, 6, 2),
					VerticalAlignment = VerticalAlignment.Center
				};
				cell = b;
			}
			Grid.SetColumn(cell, i);
			grid.Children.Add(cell);
		}
		// A transparent background, unlike a null one, makes the whole row respond to mouse hits,
		// so a click anywhere on the row reaches OnRowClick.
		var br = new Border
		{
			Child = grid,
			BorderBrush = Muted,
			BorderThickness = new Thickness(0, 0, 0, 0.5),
			Padding = new Thickness(0, 2, 0, 2),
			Background = System.Windows.Media.Brushes.Transparent
		};
		return br;
	}

	private static string OnlyAmp(string value)
	{
		// Keeps only the last number followed by the letter "А". For example "Iн 63 А; Iз 40,5 А"
		// gives "40,5 А", while "0,5 кА" does not match because "к" comes between. With no match
		// it returns "—".
		var m = Regex.Matches(value, @"(\d+(?:[.,]\d+)?\s*А)");
		return m.Count > 0 ? m[m.Count - 1].Groups[1].Value.Trim() : "—";
	}

	private void Fill(List<MassPickRow> rows)
	{
		// The old borders are discarded here, so the highlight reference must be dropped with
		// them.
		_last = rows;
		_table.Children.Clear();
		_rows.Clear();
		_why.Text = "";
		_selected = null;
		var bad = new SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 107, 107)); bad.Freeze();
		int ok = 0, fail = 0, skip = 0;

		const string SectionName = "Сечение жилы, мм²";
		const string FeederName = "Провод питающей линии";

		foreach (var r in rows)
		{
			// A row can only be ticked if it passes, is not skipped and changes something; such
			// rows start ticked. `ok` counts them, `fail` counts non-skipped rows that do not
			// pass, and `skip` counts skipped rows.
			var cb = new CheckBox { VerticalAlignment = VerticalAlignment.Center, IsEnabled = r.Passes && !r.Skipped && r.Changes, IsChecked = r.Passes && !r.Skipped && r.Changes };
			if (cb.IsChecked == true) ok++;
			if (r.Skipped) skip++; else if (!r.Passes) fail++;

			string locks = r.SectionLocked && r.FeederLocked ? "заблокированы — подобрать включая заблокированные"
				: r.SectionLocked ? "сечение жилы заблокировано"
				: r.FeederLocked ? "провод питания заблокирован" : "";

			var detail = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 2, 6, 2) };

			// A skipped row shows only its reason, a failing row shows its reason in red plus any
			// lock text, and a passing row shows whether it differs, its locks, its set name and
			// any warning.
			if (r.Skipped)
				detail.Children.Add(new TextBlock { Text = "Пропущено: " + r.Reason, Foreground = Muted, TextWrapping = System.Windows.TextWrapping.Wrap });
			else if (!r.Passes)
				detail.Children.Add(new TextBlock { Text = r.Reason + (locks.Length > 0 ? "; " + locks : ""), Foreground = bad, TextWrapping = System.Windows.TextWrapping.Wrap });
			else
			{
				detail.Children.Add(new TextBlock { Text = (r.Changes ? "Отличается, " : "Без изменений") + (locks.Length > 0 ? "; " + locks : "") + (r.PairName.Length > 0 ? "; комплект " + r.PairName : ""), Foreground = Text, TextWrapping = System.Windows.TextWrapping.Wrap });
				if (r.Warn.Length > 0)
					detail.Children.Add(new TextBlock { Text = r.Warn, Foreground = Warn, FontSize = 11, TextWrapping = System.Windows.TextWrapping.Wrap });
			}

			// Явные ручные разблокировки кабелей для конкретной строки
			if (r.CableManual || r.FeederManual)
			{
				var locksPanel = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					Margin = new Thickness(0, 2, 0, 0)
				};

				locksPanel.Children.Add(new TextBlock
				{
					Text = "Только эту строку:",
					Foreground = Text2,
					FontSize = 11,
					VerticalAlignment = VerticalAlignment.Center,
					Margin = new Thickness(0, 0, 6, 0)
				});

				// IsChecked is set in the initializer before the handlers are attached, so
				// building the row does not fire ReRun. While an unlock-all flag is on, the box is
				// ticked and disabled. Unticking removes the key from both the per-kind set and
				// the shared Unlocked set.
				void AddCheck(string text, bool enabled, bool forced, HashSet<string> set)
				{
					var cb = new CheckBox
					{
						Content = text,
						Foreground = Text2,
						FontSize = 11,
						Margin = new Thickness(0, 0, 8, 0),
						IsChecked = forced || _o.Unlocked.Contains(r.Key) || set.Contains(r.Key),
						IsEnabled = !forced
					};

					cb.Checked += (_, _) =>
					{
						set.Add(r.Key);
						ReRun();
					};

					cb.Unchecked += (_, _) =>
					{
						set.Remove(r.Key);
						_o.Unlocked.Remove(r.Key);
						ReRun();
					};

					// Handlers are attached even when the box is not added, but a box that is not
					// in the panel cannot be toggled.
					if (enabled)
						locksPanel.Children.Add(cb);
				}

				AddCheck(SectionName, r.CableManual, _o.UnlockAllCable, _o.UnlockedCable);
				AddCheck(FeederName, r.FeederManual, _o.UnlockAllFeeder, _o.UnlockedFeeder);

				detail.Children.Add(locksPanel);
			}


			// Proposal column: a passing row shows Proposed plus Would when Would is non-empty and
			// different; a failing row shows "было " plus Would, or "—"; a skipped row shows
			// nothing.
			var cells = new object[] { cb, r.Name, r.To,
				r.CurrentA > 0 ? App.Num(r.CurrentA, "А") : "—",
				r.Now, r.Skipped ? "" : r.Passes ? r.Proposed + (r.Would.Length > 0 && r.Would != r.Proposed ? " " + r.Would : "") : r.Would.Length > 0 ? "было " + r.Would : "—",
				r.Passes && r.DeltaU is double d ? App.Num(d, "%") : "—",
				r.Passes && r.Ik1 is double ik ? App.Num(ik, "кА") + "; " + OnlyAmp(r.Need) : "—",
				detail };

			var br = Row(cells, false, r.Skipped ? Muted : null, out _);
			// The handler captures this iteration's border and row, so each click reports its own
			// row.
			br.MouseLeftButtonUp += (_, _) => OnRowClick(br, r);

			_table.Children.Add(br);
			_rows.Add((cb, r));
		}
		_count.Text = $"Отобрано {rows.Count}; к записи {ok}; без изменений или нужна разблокировка {fail}; пропущено {skip}.";
		_inputHint.Text = InputHint(rows);
		_inputHint.Visibility = _inputHint.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
	}

	/// <summary>Пояснение для строк, где подбор не прошёл по входным данным.</summary>
	public static string InputHint(IEnumerable<MassPickRow> rows)
	{
		// Only passing, non-skipped rows are scanned, and each is matched by substrings of its
		// Warn text. For example, missing = 2 and extreme = 0 give "2 выброшены «Мощность
		// расчётная» — …"; the upper-casing only affects the text if its first character is a
		// letter.
		var problems = rows.Where(r => r.Passes && !r.Skipped).ToList();
		int missing = problems.Count(r => r.Warn.Contains("Нет входной мощности"));
		int extreme = problems.Count(r => r.Warn.Contains("ΔU расчётного вывода"));
		int shadowed = problems.Count(r => r.Warn.Contains("Другому вводному проставлен провод"));
		var keys = new List<string>();
		if (missing > 0) keys.Add($"{missing} {Plural(missing)} «Мощность расчётная»");
		if (extreme > 0) keys.Add($"{extreme} {Plural(extreme)} «{"нагрузка по выводу, %"}»");
		var h = keys.Count > 0 ? char.ToUpper(keys[0][0]) + string.Join("; ", keys).Substring(1) + " — значения не заданы или нагрузка вывода аномальна." : "";
		// Same agreement rule as Plural: 1 or 21 take the singular, while 11 takes the plural.
		if (shadowed > 0) h += (h.Length > 0 ? " " : "") + $"{shadowed} пропущены: {(shadowed % 10 == 1 && shadowed % 100 != 11 ? "это не вводный" : "это не вводные")}.";
		// Returns empty when nothing matched, and Fill then collapses the hint.
		return h.Length > 0 ? h + " Проставьте их во входном слое." : "";
	}

	private static string Plural(int n) => (n % 10 == 1 && n % 100 != 11) ? "выброшена" : "выброшены";

	private void OnRowClick(Border border, MassPickRow row)
	{
		// Only one row stays highlighted; the previous one returns to transparent so it can still
		// be clicked.
		if (_selected != null) _selected.Background = Brushes.Transparent;
		_selected = border;
		border.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(40, 120, 160, 220));

		var why = new List<string>();
		if (row.Skipped)
			why.Add("Пропущено: " + row.Reason + ".");
		why.AddRange(row.Why.Select(w => "• " + w));
		if (row.Would.Length > 0)
			why.Add("Предложено: " + row.Would + ".");
		if (row.Need.Length > 0)
			why.Add("Условия: " + row.Need + ".");
		if (!row.Passes && !row.Skipped)
			why.Add("Почему отказ: " + row.Reason + ".");

		_why.Text = $"{row.Name} — {string.Join(" ", why)}";
	}

	private void OnRecalc(object? sender, RoutedEventArgs e) => ReRun();

	/// <summary>
	/// The unlock-all flags force every row's matching checkbox to be ticked and disabled on the
	/// next Fill, and relocking clears that again.
	/// </summary>
	private void OnUnlockAllCable(object? sender, RoutedEventArgs e)
	{
		_o.UnlockAllCable = true;
		ReRun();
	}

	private void OnRelockAllCable(object? sender, RoutedEventArgs e)
	{
		_o.UnlockAllCable = false;
		ReRun();
	}

	private void OnUnlockAllFeeder(object? sender, RoutedEventArgs e)
	{
		_o.UnlockAllFeeder = true;
		ReRun();
	}

	private void OnRelockAllFeeder(object? sender, RoutedEventArgs e)
	{
		_o.UnlockAllFeeder = false;
		ReRun();
	}

	/// <summary>Одно подтверждение: применяет отмеченное и закрывает окно.</summary>
	private void OnApply(object? sender, RoutedEventArgs e)
	{
		Chosen.Clear();
		Chosen.AddRange(_rows.Where(x => x.cb.IsChecked == true).Select(x => x.row));
		// Closing with nothing ticked is allowed only when some manual unlock is set in the
		// options; otherwise the window stays open and shows a status message.
		if (Chosen.Count == 0 && !_o.AnyUnlock)
		{
			Status.Text = "Ничего не отмечено и ручных разблокировок нет.";
			return;
		}
		DialogResult = true;
	}
	/// <summary>
	/// Exports whatever the last Fill rendered, ignoring the checkboxes.
	/// </summary>
	private void OnExcel(object? sender, RoutedEventArgs e) => _excel(this, _last);
}
