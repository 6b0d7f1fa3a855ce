using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Правила листа для размещения спецификации: размеры листа, поля внутренней рамки и высоты
/// штампа первого и следующих листов. Читаются из файла настроек в папке программы.
/// </summary>
public sealed class SheetRules
{
    public double WidthMm, HeightMm, Left, Right, Top, Bottom;

    public double StampFirst, StampNext;

    public bool BigAll;

    public const double StampW = 185;

    static SheetRules? _loaded;
    static bool _tried;

    /// <summary>высота под спецификацию на первом и последующих листах</summary>
    public double FirstH => HeightMm - Top - Bottom - StampFirst;
    /// <summary>
    /// Next-page height uses StampNext in place of StampFirst; for a 297 mm sheet with margins of 5
    /// and 5 and stamps of 55 and 15, FirstH is 232 and NextH is 272.
    /// </summary>
    public double NextH => HeightMm - Top - Bottom - StampNext;

    /// <summary>поле, куда рисуется спецификация: лист минус поля внутренней рамки</summary>
    public double FieldW => WidthMm - Left - Right;
    public double FieldH => HeightMm - Top - Bottom;

    /// <summary>влезут ли две колонки таблицы на поле листа</summary>
    public bool TwoColumns(double tableWmm) =>
        2 * tableWmm + 10 <= FieldW + 1e-6 && tableWmm <= StampW + 1e-6;

    /// <summary>место части таблицы: (страница, сдвиг от левого края поля, доступная высота).
    /// Одна колонка — часть на страницу; две — нечётная часть справа, чётная слева.</summary>
    public (int page, double dx, double h) Slot(int p, double tableWmm)
    {
        if (!TwoColumns(tableWmm))
            return (p, 0, p == 0 ? FirstH : NextH);
        // In two-column mode, parts 2k and 2k+1 share page k.
        int page = p / 2;
        // The odd part sits against the right edge above the stamp, so it gets the stamp-reduced
        // height.
        if (p % 2 != 0) return (page, FieldW - tableWmm, page == 0 ? FirstH : NextH);
        // The even part on the left keeps the full field height.
        return (page, 0, FieldH);
    }

    public static SheetRules? Current
    {
        get
        {
            // The file is read only once; a missing or invalid file leaves null for the rest of
            // the session.
            if (_tried) return _loaded;
            _tried = true;
            try
            {
                string f = System.IO.Path.Combine(App.RootDir, StringTable.GetString190(), StringTable.CNw(), StringTable.cIi());
                if (!System.IO.File.Exists(f)) return null;
                using var doc = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(f));
                var r = new SheetRules
                {
                    WidthMm = N(doc, StringTable.cIJ()),
                    HeightMm = N(doc, StringTable.cIj()),
                    Left = N(doc, StringTable.cIK()),
                    Right = N(doc, StringTable.cIk()),
                    Top = N(doc, StringTable.cIL()),
                    Bottom = N(doc, StringTable.cIl()),
                    StampFirst = N(doc, StringTable.cIM()),
                    StampNext = N(doc, StringTable.cIm()),
                    GapMm = N(doc, StringTable.cIN()),
                    SpecHeaderMm = N(doc, StringTable.cIn()),
                };
                // Settings are rejected unless the first page leaves more than 50 mm and later
                // pages are at least as tall as the first.
                if (r.FirstH > 50 && r.NextH >= r.FirstH) _loaded = r;
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, StringTable.cIO(), StringTable.cIo());
            }
            return _loaded;
        }
    }

    static double N(System.Text.Json.JsonDocument doc, string name) =>
        doc.RootElement.GetProperty(name).GetDouble();

    /// <summary>
    /// Defaults for any instance; both values are overwritten from the file when it loads.
    /// </summary>
    public double GapMm = 20, SpecHeaderMm = 32;
}
