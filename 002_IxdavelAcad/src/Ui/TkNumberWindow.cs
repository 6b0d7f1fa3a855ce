/*
 * A modal dialog where the user picks how the cells are numbered: by the leader numbers already in
 * the drawings, or by a run of their own numbers starting from a typed value. Every radio,
 * text-box or click event calls Refresh, which re-parses the box through GapFree. Refresh then
 * updates the explanation lines and the OK button. On OK the choice is stored in Numbers and the
 * dialog closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows; using System.Windows.Controls; using System.Windows.Media; using Obvovio.Ui;

namespace Ixdavel.Acad.Ui;

/// <summary>Asks where the cells carry their numbers: at the leaders, or numbers of their own.</summary>
public sealed class TkNumberWindow : Window
{
	private readonly RadioButton _rule, _own;
	private readonly TextBox _box;
	private readonly TextBlock _hint, _pair;
	private readonly Button _ok;
	/// <summary>
	/// Kept at least 1, so GapFree always yields one or more numbers even when current is empty.
	/// </summary>
	private readonly int _count;
	/// <summary>
	/// Gets the proposed numbers and returns warning text; an empty string means nothing to warn
	/// about.
	/// </summary>
	private readonly Func<List<int>, string> _describe;

	/// <summary>
	/// Null after OK means the leader numbers were chosen. It also stays null if the dialog is
	/// cancelled, so callers must check DialogResult first.
	/// </summary>
	public List<int>? Numbers { get; private set; }

	public TkNumberWindow(string what, IReadOnlyList<int> current, bool pinned, Func<List<int>, string> describe)
	{
		_count = Math.Max(1, current.Count);
		_describe = describe;
		Title = "Обмеры";
		Width = 520; SizeToContent = SizeToContent.Height; ResizeMode = ResizeMode.NoResize;
		WindowStartupLocation = WindowStartupLocation.CenterScreen;
		ShowInTaskbar = false;
		Loaded += (_, _) => DialogFit.Fit(this);
		Resources.MergedDictionaries.Add(Dialogs.LoadResources());
		Background = (Brush)Resources["Bg"];
		Brush fg = (Brush)Resources["Fg"], dim = (Brush)Resources["FgDim"];

		var panel = new StackPanel { Background = Background };
		panel.Children.Add(new TextBlock { Text = "Где поставить обмеры выносок?", FontSize = 15, FontWeight = FontWeights.SemiBold, Foreground = fg, Margin = new Thickness(16, 16, 16, 8) });
		panel.Children.Add(new TextBlock { Text = what, Foreground = fg, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16, 0, 16, 4) });
		panel.Children.Add(new TextBlock
		{
			Text = pinned
				? "В выпуске уже пронумерованы выноски: без этого обмеры теперь не сказать, что именно вынесено."
				: "Напротив вырезов номеров не нарисовано: стоит добавить и обмеры выносок.",
			Foreground = dim, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16, 0, 16, 12),
		});

		// When the numbers are already pinned, the own-numbers option starts selected instead.
		_rule = new RadioButton { Content = "В выноску", GroupName = "w", Foreground = fg, IsChecked = !pinned, Margin = new Thickness(16, 0, 16, 2) };
		panel.Children.Add(_rule);
		panel.Children.Add(new TextBlock
		{
			Text = "Номера с чертежей: эти же, с которых обмеры пойдут в организовку. Нумерация чертежей не меняется.",
			Foreground = dim, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(36, 0, 16, 10),
		});

		var own = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16, 0, 16, 4) };
		_own = new RadioButton { Content = _count > 1 ? "Собственные, начиная с" : "Собственные, номер", GroupName = "w", Foreground = fg, IsChecked = pinned, VerticalAlignment = VerticalAlignment.Center };
		// Prefilled with the first current number, or left empty if there is none.
		_box = new TextBox { Width = 70, Height = 24, Margin = new Thickness(6, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center, Text = current.Count > 0 ? current[0].ToString(System.Globalization.CultureInfo.InvariantCulture) : "" };
		own.Children.Add(_own); own.Children.Add(_box);
		panel.Children.Add(own);
		_pair = new TextBlock { Foreground = dim, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(36, 0, 16, 4), Visibility = _count > 1 ? Visibility.Visible : Visibility.Collapsed };
		panel.Children.Add(_pair);

		_hint = new TextBlock { Foreground = dim, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16, 6, 16, 12), Visibility = Visibility.Collapsed };
		panel.Children.Add(_hint);

		var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(16, 4, 16, 16) };
		_ok = new Button { Content = "OK", Height = 28, Padding = new Thickness(16, 0, 16, 0), Margin = new Thickness(0, 0, 8, 0), IsDefault = true, Style = (Style)Resources["Btn"] };
		var cancel = new Button { Content = "Отмена", Height = 28, Padding = new Thickness(16, 0, 16, 0), IsCancel = true, Style = (Style)Resources["BtnSub"] };
		buttons.Children.Add(_ok); buttons.Children.Add(cancel);
		panel.Children.Add(buttons);

		Content = panel;
		_rule.Checked += (_, _) => Refresh();
		// Puts the caret in the box and selects its text, unless the box already has focus.
		_own.Checked += (_, _) => { Refresh(); if (!_box.IsKeyboardFocusWithin) { _box.Focus(); _box.SelectAll(); } };
		// Typing a number implies the own-numbers choice, so that option is selected
		// automatically.
		_box.TextChanged += (_, _) => { if (_own.IsChecked != true) _own.IsChecked = true; Refresh(); };
		_box.GotFocus += (_, _) => _box.SelectAll();
		// Closes only for the leader choice or a parseable start number. An invalid number leaves
		// the dialog open.
		_ok.Click += (_, _) => { Numbers = _rule.IsChecked == true ? null : GapFree(); if (_rule.IsChecked == true || Numbers != null) DialogResult = true; };
		// Runs once so the texts and button state are set before the window is shown.
		Refresh();
	}

	private List<int>? GapFree()
	{
		// Strips the "%%c" and "Ø" prefixes, then accepts only plain digits (NumberStyles.None
		// rejects signs and separators) in 1..9999. For example, "%%c5" with three cells gives 5,
		// 6, 7.
		if (!int.TryParse(_box.Text.Trim().Replace("%%c", "").Replace("Ø", ""), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int first) || first <= 0 || first > 9999) return null;
		return Enumerable.Range(first, _count).ToList();
	}

	private void Refresh()
	{
		string hint;
		bool warn = false, valid = true;
		if (_rule.IsChecked == true) hint = "";
		else
		{
			List<int>? want = GapFree();
			if (want == null) { hint = "Номер труб должен быть один числом, больше нуля."; valid = false; }
			else { hint = _describe(want); warn = hint.Length > 0; }
		}
		// Falls back to 1..count when the box is invalid, so the line still shows one number per
		// cell.
		List<int> pair = GapFree() ?? [.. Enumerable.Range(1, _count)];
		_pair.Text = $"Всего их {_count}, на чертежах они записаны на {string.Join(", ", pair.Select(n => "%%c" + n.ToString(System.Globalization.CultureInfo.InvariantCulture)))}.";
		_hint.Text = hint;
		_hint.Visibility = hint.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
		// A warning only relabels OK and leaves it enabled; only an unparseable number disables
		// it.
		_ok.Content = warn ? "Добавить все равно" : "OK";
		_ok.IsEnabled = valid;
	}
}
