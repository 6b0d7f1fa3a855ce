/*
 * Lets the user pick which kinds of labels to place and returns their keys in What. The last
 * confirmed pick is kept in the static _last, so each new window starts with the boxes checked as
 * last time, or with wells, marks and texts before any pick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
namespace Ixdavel.Acad.Ui;
// Подписи объектов: какие знаки расставить.
public sealed class LabelsWindow : KlWindowBase
{
    private static readonly (string Key, string Name, string Text)[] Kinds =
    {
        ("wells", "Глубина колодцев", "отметка дна и глубина под поверхностью — на каждом колодце"),
        ("marks", "Отметки в угловых точках", "полное и дроби; высоту ставите через Д, фонарём поверх чертежа"),
        ("texts", "Подписи объектов", "назначение снаружи перспективного контура и установка внутри него"),
        ("leaders", "Выноски узлов", "ведомая выноска лучом, со стрелкой, в рамку на слое таблиц"),
        ("lengths", "Длина участков", "на каждой связке под трубопровод и кабель — автоматически подбирается расшифровка между"),
    };
    // Запоминаем последний выбор.
    private static HashSet<string> _last = new() { "wells", "marks", "texts" };

    private readonly List<(CheckBox Box, string Key)> _boxes = new();
    public HashSet<string> What { get; } = new();

    public LabelsWindow() : base("Подписи объектов", 620, 10, 10)
    {
        Body.Children.Add(Hint("Подписи ставятся поверх существующих — повторная расстановка "
            + "не дублирует, проверка проекта их не считает."));
        foreach (var (key, name, text) in Kinds)
        {
            // Each box starts checked when its key is in _last; the key, not the caption, is what
            // reaches What.
            var box = new CheckBox { IsChecked = _last.Contains(key), Foreground = Text,
                Margin = new Thickness(0, 6, 0, 0),
                Content = new TextBlock { Text = name + " — " + text, TextWrapping = TextWrapping.Wrap, Foreground = Text } };
            _boxes.Add((box, key));
            Body.Children.Add(box);
        }
        Finish("Расставить", () =>
        {
            // What is rebuilt from scratch on each confirm. An empty pick sets Status and returns
            // false before _last is touched.
            What.Clear();
            foreach (var (box, key) in _boxes) if (box.IsChecked == true) What.Add(key);
            if (What.Count == 0) { Status.Text = "Не выбрано ни одного вида подписей."; return false; }
            // A copy, so later changes to What leave the remembered pick as it was.
            _last = new HashSet<string>(What);
            return true;
        });
    }
}
