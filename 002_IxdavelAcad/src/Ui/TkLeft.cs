/*
 * Builds the text of a three-button prompt that lists the numbered rows being added and asks where
 * their measurements go. The prompt is then shown either as a blocking choice or as a window. Each
 * choice comes back as one of the integer constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Ixdavel.Acad.Ui;

/// <summary>Where to draw the cells measured next.</summary>
public static class TkLeft
{
	/// <summary>
	/// Sets the order of the buttons; Actions keeps this order.
	/// </summary>
	public static readonly int[] Order = { Continue, Insert, After };

	public static string Title(int n) => $"Добавляется сечений: {n}";

	public static string Text(IReadOnlyList<(string Rule, string What, string Size)> rows, int firstRule, int lastRule)
	{
		// Lists at most 12 rows. With 15 rows the list ends with "…и ещё 3".
		string list = string.Join($"; {Environment.NewLine}",
			rows.Take(12).Select(r => $"выреза {r.Size} номер {r.Rule}, {r.What}"));
		return $"Нумерация проекта: {list}{(rows.Count > 12 ? $" …и ещё {rows.Count - 12}" : "")}.{Environment.NewLine}{Environment.NewLine}"
			+ "Куда поставить обмеры выносок?"
			+ $" Сам добавляет в выноске номера {firstRule}"
			+ (lastRule > firstRule ? $"-{lastRule}" : "")
			+ "." + Environment.NewLine + Environment.NewLine
			+ "Для продолжения нажмите «!1» или клавишу «-». Для новой группы — «!3», для следующей страницы — «!2», отмена — «Esc».";
	}

	public const int Continue = 1, Insert = 3, After = 2;

	public static List<(string Label, int Value)> Actions() =>
		Order.Select(a => a switch
		{
			Continue => ("!1 Continue group", Continue),
			Insert => ("!3 New group", Insert),
			_ => ("!2 New sheet", After),
		}).ToList();

	public static int? Ask(IReadOnlyList<(string Rule, string What, string Size)> rows, int firstRule, int lastRule) =>
		Dialogs.Buttons(Title(rows.Count), Text(rows, firstRule, lastRule), Actions());

	public static System.Windows.Window Window(IReadOnlyList<(string Rule, string What, string Size)> rows, int firstRule, int lastRule) =>
		Dialogs.ButtonsWindow(Title(rows.Count), Text(rows, firstRule, lastRule), Actions(), out _);
}
