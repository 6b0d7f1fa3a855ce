using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Запись текста, который AutoCAD не отрисовывает шрифтом объекта.
///
/// Символы, которых нет в шрифте, AutoCAD печатает знаком-заглушкой.
/// Такие символы заменяются отображаемым текстом.
/// </summary>
public static class FontSafe
{
    // Кэш символов шрифта. Разбор шрифта дорогой, а Clean зовётся
    // на каждую запись текста — шрифт разбирается один раз.
    private static HashSet<int> _glyphs;
    /// <summary>
    /// Set before parsing so a failed or missing font is tried only once. Not thread-safe:
    /// concurrent first calls may both parse.
    /// </summary>
    private static bool _loaded;

    /// <summary>
    /// Символы шрифта. null — шрифт не найден или не разобран,
    /// тогда применяется прежний перечень безопасного диапазона.
    /// </summary>
    private static HashSet<int> LoadGlyphs()
    {
        // Once loaded, the result is reused, including null when the font could not be read.
        if (_loaded) return _glyphs;
        _loaded = true;

        try
        {
            var path = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts), StringTable.GlyphFontFile());

            // A missing font file also leads to the fallback range, and it is not logged.
            if (!System.IO.File.Exists(path)) return null;

            var typeface = new GlyphTypeface(new Uri(path));
            _glyphs = new HashSet<int>(typeface.CharacterToGlyphMap.Keys);
        }
        catch (Exception ex)
        {
            // Не удалось разобрать шрифт — остаётся запасной диапазон.
            ErrorLog.Note(ex);
            _glyphs = null;
        }
        return _glyphs;
    }

    /// <summary>
    /// Символ, который рисуется шрифтом AutoCAD-а: есть в шрифте, а без
    /// шрифта — входит в диапазон ASCII, кириллицы и чертёжных значков.
    /// </summary>
    public static bool IsSafe(char ch)
    {
        // Line breaks must pass through unchanged, whatever the glyph set contains.
        if (ch == '\n' || ch == '\r') return true;

        // Символы из таблицы замен всегда заменяются, даже если глиф есть.
        if (Map.ContainsKey(ch)) return false;

        var glyphs = LoadGlyphs();
        // When the font was read, only its glyph map decides; the fallback range below is not
        // consulted.
        if (glyphs != null) return glyphs.Contains(ch);

        return ch == '\n' || ch == '\r'
            || ch >= ' ' && ch <= '~'                // ASCII
            || ch >= '\u0400' && ch <= '\u045F'      // кириллица
            || StringTable.DrawingSymbols().IndexOf(ch) >= 0;     // чертёжные значки
    }

    /// <summary>Буква с диакритикой — её ASCII-основа; иначе — знак-заглушка.</summary>
    private static string StripMarks(char a)
    {
        // Разложение: буква + отдельные диакритические знаки, знаки отбрасываются.
        var base1 = new string(a.ToString().Normalize(NormalizationForm.FormD)
            .Where(d => CharUnicodeInfo.GetUnicodeCategory(d)
                != UnicodeCategory.NonSpacingMark).ToArray());

        // Example: 'é' decomposes to 'e' plus a combining accent, which gives "e". A letter whose
        // base is still non-ASCII gets the placeholder text.
        return base1.Length > 0 && base1.All(d => d < 128) ? base1 : StringTable.UnknownCharText();
    }
    // ─────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Подменяет недоступные символы на отображаемые.
    /// Строка без несовместимых символов возвращается как есть — объект не пересоздаётся.
    /// </summary>
    public static string Clean(string text)
    {
        // Null and empty strings come back unchanged.
        if (string.IsNullOrEmpty(text)) return text;

        var changed = false;
        foreach (var ch in text)
            if (!IsSafe(ch) && !char.IsSurrogate(ch)) { changed = true; break; }
        // The first pass only detects a change, so an unchanged string is returned as the same
        // instance without allocating.
        if (!changed) return text;

        var sb = new StringBuilder(text.Length);
        foreach (var ch in text)
        {
            if (IsSafe(ch) || char.IsSurrogate(ch)) { sb.Append(ch); continue; }
            // Order of choice: the Map entry, then the More entry if every char of it is drawable
            // ('%' is allowed as well), then StripMarks.
            sb.Append(Map.TryGetValue(ch, out var fix) ? fix
                : More.TryGetValue(ch, out var extra) && extra.All(d => IsSafe(d) || d == '%')
                    ? extra : StripMarks(ch));
        }
        return sb.ToString();
    }

    /// <summary>Символ для журнала: сам знак и его код, например «№» U+2116.</summary>
    public static string Explain(char ch) => "«" + ch + "» U+" + ((int)ch).ToString("X4", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Несовместимые символы — для проверки и журнала.</summary>
    public static IEnumerable<char> Unsafe(string text)
        => (text ?? StringTable.GetString30()).Where(ch => !IsSafe(ch) && !char.IsSurrogate(ch) && ch != '\t');

    /// <summary>
    /// Entries here are always replaced, even when the font has the glyph, because IsSafe checks
    /// this table first.
    /// </summary>
    private static readonly Dictionary<char, string> Map = new()
    {
        ['\u00A0'] = StringTable.GetString53(), // NO-BREAK SPACE
        ['\u202F'] = StringTable.GetString53(), ['\u2009'] = StringTable.GetString53(),
        ['\u2007'] = StringTable.GetString53(), ['\u2002'] = StringTable.GetString53(),
        ['\u2003'] = StringTable.GetString53(), ['\u2004'] = StringTable.GetString53(),
        ['\u2005'] = StringTable.GetString53(), ['\u2006'] = StringTable.GetString53(),
        ['\u2008'] = StringTable.GetString53(), ['\u200A'] = StringTable.GetString53(),
        ['\u200B'] = StringTable.GetString30(),       // пробел нулевой ширины
        ['\u2011'] = StringTable.GetString163(), // NO-BREAK HYPHEN
        ['→'] = StringTable.RightArrowText(),  // стрелка
        ['←'] = StringTable.LeftArrowText(),
        ['\t'] = StringTable.GetString53(),
    };

    // Замены для символов, которых может не быть в шрифте. Замена берётся,
    // только если сама она рисуется шрифтом.
    private static readonly Dictionary<char, string> More = new()
    {
        ['↔'] = StringTable.BothArrowText(),  // стрелка
        ['▸'] = StringTable.PointerText(),  // треугольник, 0x25B8
        ['►'] = StringTable.PointerText(),
        ['●'] = StringTable.FilledBulletText(),     // маркер
        ['○'] = StringTable.HollowBulletText(),
        ['✓'] = StringTable.Text1012(),
        ['✗'] = StringTable.CrossText(),
        ['✔'] = StringTable.Text1012(),
        ['✘'] = StringTable.CrossText(),
        ['＋'] = StringTable.Text1012(),
        ['⅀'] = StringTable.SumText(),     // сумма
        ['∑'] = StringTable.SumText(),
        ['≅'] = StringTable.ApproxText(),
        ['≃'] = StringTable.ApproxText(),
        ['⩾'] = StringTable.GreaterEqualText(),
        ['⩽'] = StringTable.LessEqualText(),
        ['∙'] = StringTable.DotText(),
        ['⋅'] = StringTable.DotText(),
        ['‐'] = StringTable.GetString163(),
        ['‒'] = StringTable.FigureDashText(),
        ['―'] = StringTable.BarText(),
        ['′'] = StringTable.PrimeText(),
        ['″'] = StringTable.DoublePrimeText(),
        ['‘'] = StringTable.PrimeText(),
        ['‚'] = StringTable.GetString149(),
        ['‹'] = StringTable.LeftAngleText(),
        ['›'] = StringTable.PointerText(),
        ['…'] = StringTable.EllipsisText(),
        ['∅'] = StringTable.DiameterText(),
        ['⌀'] = StringTable.DiameterText(),
        ['Ø'] = StringTable.DiameterText(),
        ['ø'] = StringTable.DiameterText(),
        ['℃'] = StringTable.CelsiusText(),
        ['№'] = StringTable.NumeroText(),
        ['\u00AD'] = StringTable.GetString30(),   // мягкий перенос
    };
}
