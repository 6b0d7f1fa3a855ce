using System.Collections.Generic;
using Obvovio.Ui;

namespace Ixdavel.Acad.Ui;

/// <summary>Справка команд — общий механизм Obvovio.Ui.CommandHelp. Здесь только каталог
/// текстов плагина; формат и поведение общие для всех плагинов.</summary>
public static class CommandHelp
{
    /// <summary>Минимум — то, что нужно, чтобы не потерять расширение с объектом,
    /// выбор сделан неверно, или отражение не сработало; знаток снимает регулировкой.</summary>
    public const int ShowDelayMs = 1000;
    /// <summary>На весь 2-минутный сеанс. Короче слетала при всяком движении — это выводило
    /// справку из игры вместо того, чтобы в ней участвовать (урок Г-107); 120 с и возобнов-
    /// ление при наведении уже с пользой держат её под рукой, пока работают вручную.</summary>
    public const int ShowDurationMs = 120000;

    /// <summary>
    /// Every member forwards to the shared implementation; this class only fixes the plugin's entry
    /// point and constants.
    /// </summary>
    public static IReadOnlyDictionary<string, HelpEntry> All => Obvovio.Ui.CommandHelp.All;
    public static HelpEntry Get(string command) => Obvovio.Ui.CommandHelp.Get(command);
    /// <summary>
    /// The short form is always requested with the flag set to true, so callers here cannot choose
    /// the other variant.
    /// </summary>
    public static string Short(HelpEntry e) => Obvovio.Ui.CommandHelp.Short(e, true);
    public static string Expanded(HelpEntry e) => Obvovio.Ui.CommandHelp.Expanded(e);
    public static System.Windows.FrameworkElement Tip(HelpEntry e) => Obvovio.Ui.CommandHelp.Tip(e);
    /// <summary>
    /// The overload without a flag leaves the detail level to the shared implementation; this one
    /// lets the caller pick full or short content.
    /// </summary>
    public static System.Windows.FrameworkElement Tip(HelpEntry e, bool full) => Obvovio.Ui.CommandHelp.Tip(e, full);
    public static void Attach(System.Windows.FrameworkElement element, string command) =>
        Obvovio.Ui.CommandHelp.Attach(element, command);
    public static void Apply(System.Windows.DependencyObject root) => Obvovio.Ui.CommandHelp.Apply(root);
}
