/*
 * Loads command hints on first use from two embedded JSON resources into one case-insensitive
 * dictionary keyed by command, reading the core resource before the module one so the core entry
 * wins on a clash. Text helpers and the WPF `Tip` builder turn an entry into a short or full view.
 * `Attach` and `Apply` put tooltips on elements and then set their timing. `Problems` checks the
 * loaded entries against the length limits and for leftover formatting marks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Text.Json;
using Obvovio.Core.Support;

namespace Obvovio.Ui;

/// <summary>Подсказки к командам: каждая «что это и куда нажимать»</summary>
public static class CommandHelp {
    /// <summary>Появление ч/з 1 с, показ 2 мин</summary>
    public const int ShowDelayMs = 1000;
    /// <summary>
    /// 120000 ms keeps an open tooltip on screen for two minutes.
    /// </summary>
    public const int ShowDurationMs = 120000;

    /// <summary>Грани, чтобы подсказка оставалась краткой</summary>
    public const int MaxWhat = 160, MaxBefore = 140, MaxResult = 160, MaxNext = 100;
    /// <summary>
    /// `Problems` uses these limits to report entries; loading and display never cut text to fit
    /// them.
    /// </summary>
    public const int MaxSteps = 4, MaxStep = 110;

    private const string Resource = "podskazki.json";

    /// <summary>Внутренние подсказки фундамента</summary>
    public const string CoreResource = "obvovio.podskazki.json";

    /// <summary>
    /// A frozen grey brush, created once and shared by every heading line of every tooltip.
    /// </summary>
    private static readonly Brush HeadBrush = Br(107, 116, 128);

    /// <summary>
    /// Null until first read; after that it holds the cached result, even an empty one, and `Load`
    /// is not called again.
    /// </summary>
    private static Dictionary<string, HelpEntry> _all;

    public static IReadOnlyDictionary<string, HelpEntry> All =>
        _all ?? (_all = Load());

    /// <summary>
    /// A null or unknown command gives null, and callers skip the tooltip in that case.
    /// </summary>
    public static HelpEntry Get(string command) =>
        command != null && All.TryGetValue(command, out var e) ? e : null;

    /// <summary>JSON → словарь команды → подсказка</summary>
    private static Dictionary<string, HelpEntry> Load() {
        // Because the comparer ignores case, "Export" and "export" count as one command.
        var dict = new Dictionary<string, HelpEntry>(System.StringComparer.OrdinalIgnoreCase);
        // Два источника: фундамент и модули
        foreach (var res in new[] { CoreResource, Resource })
            try {
                // A resource that is missing gives a null stream and is skipped without any
                // report; a resource that fails to parse is reported, and loading goes on with the
                // next one.
                using var s = typeof(CommandHelp).Assembly.GetManifestResourceStream(res);
                if (s != null) Read(s, dict);
            } catch (System.Exception ex) { ErrorJournal.Report("Подсказки: " + res, ex); }
        return dict;
    }

    /// <summary>JSON → подсказки в словарь (запись есть - не заменяем)</summary>
    public static void Read(Stream s, Dictionary<string, HelpEntry> into) {
        // The root must hold an "items" array; without it `GetProperty` throws, and `Load` logs
        // that.
        using var doc = JsonDocument.Parse(s);
        foreach (var it in doc.RootElement.GetProperty("items").EnumerateArray()) {
            // A missing or non-string field becomes an empty trimmed string, so every text field
            // of an entry is non-null.
            string str(string k) => it.TryGetProperty(k, out var v)
                && v.ValueKind == JsonValueKind.String ? (v.GetString() ?? "").Trim() : "";
            var e = new HelpEntry {
                Command = str("command"),
                Title = str("title"),
                What = str("what"),
                Before = str("before"),
                Result = str("result"),
                Next = str("next"),
            };
            // Non-string and blank steps are dropped. For example, ["Pick", 5, " "] becomes
            // ["Pick"].
            if (it.TryGetProperty("steps", out var st) && st.ValueKind == JsonValueKind.Array)
                e.Steps = st.EnumerateArray()
                    .Select(x => x.ValueKind == JsonValueKind.String
                        ? (x.GetString() ?? "").Trim() : "")
                    .Where(x => x.Length > 0).ToArray();
            // Entries with no command are discarded. If a command repeats, the first one read is
            // kept.
            if (e.Command.Length > 0 && !into.ContainsKey(e.Command))
                into[e.Command] = e;
        }
    }

    /// <summary>Шаги для вывода: номер цифрой + сам шаг.
    /// Единственный шаг выводится без номера.</summary>
    public static IEnumerable<string> StepLines(HelpEntry e) =>
        e.Steps.Length == 1 ? e.Steps
            : e.Steps.Select((x, i) => (i + 1) + ". " + x);

    /// <summary>Короткий ярлык: в режиме обучения к нему добавляется «перед запуском»</summary>
    public static string Short(HelpEntry e, bool training) =>
        training && e.Before.Length > 0 ? e.What + "\nПеред запуском: " + e.Before : e.What;

    /// <summary>Развёрнутый вид: шаги, результат, дальше</summary>
    public static string Expanded(HelpEntry e) {
        // Each non-empty part becomes its own block, and the blocks are separated by a blank line.
        // With every part empty, the result is "".
        var lines = new List<string>();
        if (e.Steps.Length > 0)
            lines.Add("Что делать:\n" + string.Join("\n", StepLines(e)));
        if (e.Result.Length > 0) lines.Add("Результат: " + e.Result);
        if (e.Next.Length > 0) lines.Add("Дальше: " + e.Next);
        return string.Join("\n\n", lines);
    }

    /// <summary>Проблемы данных подсказок: пустые поля, превышение граней,
    /// неотформатированный текст.</summary>
    public static IReadOnlyList<string> Problems() {
        var res = new List<string>();
        // Matches a double asterisk at the start of the text or after whitespace or "(". "a **b"
        // matches, "a**b" does not.
        var mark = new System.Text.RegularExpressions.Regex(@"(^|[\s(])\*\*");
        foreach (var e in All.Values) {
            if (e.Title.Length == 0) res.Add(e.Command + ": нет заголовка");
            if (e.What.Length == 0) res.Add(e.Command + ": нет «что это»");
            if (e.Result.Length == 0) res.Add(e.Command + ": нет ожидаемого результата");
            Cap("что", e.What, MaxWhat, res, e); Cap("перед запуском", e.Before, MaxBefore, res, e);
            Cap("результат", e.Result, MaxResult, res, e); Cap("дальше", e.Next, MaxNext, res, e);
            // A list that is too long is reported once, and each step is still checked for length
            // below.
            if (e.Steps.Length > MaxSteps)
                res.Add(e.Command + ": шагов больше " + MaxSteps);
            foreach (var st in e.Steps) Cap("шаг", st, MaxStep, res, e);
            // Before and Next are checked even when empty; an empty string never matches.
            foreach (var txt in new[] { e.What, e.Before, e.Result, e.Next }.Concat(e.Steps))
                if (mark.IsMatch(txt) || txt.Contains("&&") || txt.Contains("`")
                    || txt.Contains("Настройки для этого"))
                    res.Add(e.Command + ": подсказка не отформатирована: « " + txt + " »");
        }
        return res;
    }

    /// <summary>
    /// Only a length strictly over the limit is reported. A 161-char What against 160 gives
    /// "…длиннее 160 симв. (161)".
    /// </summary>
    private static void Cap(string k, string v, int max, List<string> r, HelpEntry e) {
        if (v.Length > max)
            r.Add(e.Command + ": " + k + " длиннее " + max + " симв. (" + v.Length + ")");
    }

    /// <summary>Подсказка: полная в режиме обучения, иначе короткая</summary>
    public static FrameworkElement Tip(HelpEntry e) => Tip(e, TrainingMode.Enabled);

    private static Brush Br(byte r, byte g, byte b) {
        var br = new SolidColorBrush(Color.FromRgb(r, g, b));
        // A frozen brush is read-only and can be read from any thread, which lets one static
        // instance serve every tooltip.
        br.Freeze();
        return br;
    }

    /// <summary>Заголовок и ярлык; при full - ещё перед запуском / шаги / результат / дальше.</summary>
    public static FrameworkElement Tip(HelpEntry e, bool full) {
        var panel = new StackPanel { MaxWidth = 320, Margin = new Thickness(2) };
        panel.Children.Add(new TextBlock {
            Text = e.Title, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock {
            Text = e.What, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 3, 0, 0) });
        // Short mode shows only the title and What.
        if (!full) return panel;
        // Adds a small grey heading and then the value. An empty value adds nothing, so with no
        // steps the "Что делать" line is left out.
        void line(string h, string v) {
            if (v.Length == 0) return;
            panel.Children.Add(new TextBlock { Text = h, FontSize = 10,
                Foreground = HeadBrush, Margin = new Thickness(0, 7, 0, 1) });
            panel.Children.Add(new TextBlock { Text = v, TextWrapping = TextWrapping.Wrap });
        }
        line("Перед запуском:", e.Before);
        line("Что делать:", string.Join("\n", StepLines(e)));
        line("Результат:", e.Result);
        line("Дальше:", e.Next);
        return panel;
    }

    /// <summary>Навесить подсказку по имени команды и задать тайминг.</summary>
    public static void Attach(FrameworkElement element, string command) {
        // With no entry, any tooltip the element already has stays, and `Timing` applies only if
        // one exists.
        var e = Get(command);
        if (e != null) element.ToolTip = Tip(e);
        Timing(element);
    }

    /// <summary>Тайминг подсказки: появление ч/з 1 с, показ 2 мин.</summary>
    public static void Timing(FrameworkElement element) {
        if (element.ToolTip == null) return;
        ToolTipService.SetInitialShowDelay(element, ShowDelayMs);
        ToolTipService.SetShowDuration(element, ShowDurationMs);
        // Moving to another element within 300 ms shows its tooltip without the one-second delay.
        ToolTipService.SetBetweenShowDelay(element, 300);
    }

    /// <summary>Навесить подсказки по Tag кнопок во всём логическом дереве</summary>
    public static void Apply(DependencyObject root) {
        if (root is FrameworkElement el) {
            // Only button tags are read; for any other element `t` is null, `Get` returns null and
            // the tooltip is left as it is.
            string t = (el as System.Windows.Controls.Primitives.ButtonBase)?.Tag as string;
            // "f:Export" is looked up as "Export".
            if (t != null && t.StartsWith("f:", System.StringComparison.Ordinal)) t = t.Substring(2);
            if (Get(t) is { } e) el.ToolTip = Tip(e);
            Timing(el);
        }
        // Walks the whole logical tree and skips children that are not dependency objects, such as
        // string content.
        foreach (var child in LogicalTreeHelper.GetChildren(root))
            if (child is DependencyObject d) Apply(d);
    }
}
