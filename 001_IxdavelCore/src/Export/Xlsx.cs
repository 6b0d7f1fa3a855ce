using System.Collections.Generic;

namespace Ixdavel.Core.Export
{
    /// <summary>Стиль ячейки: шрифт, заливка, рамка, выравнивание, числовой
    /// формат — общий слой для всех выгрузок.</summary>
    public sealed class XlsxStyle
    {
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public double Size { get; set; } = 10;
        public string Color { get; set; } = "";
        public string Fill { get; set; } = "";
        public bool Border { get; set; }

        /// <summary>Горизонтальное и вертикальное выравнивание (left, center, right,
        /// justify; top, center, bottom). Пусто — нормальное.</summary>
        public string HAlign { get; set; } = "";
        public string VAlign { get; set; } = "center";
        public bool Wrap { get; set; } = true;

        /// <summary>Утолщённая нижняя и верхняя граница.</summary>
        public bool BottomMedium { get; set; }
        public bool TopMedium { get; set; }

        /// <summary>Формат числа (#,##0.0, #,##0.###, # ##0.00) — пусто: как есть.</summary>
        public string Format { get; set; } = "";

        /// <summary>Отступ содержимого от края, уровней.</summary>
        public int Indent { get; set; }

        /// <summary>
        /// A separator character that is unlikely to appear in colours or formats keeps different
        /// field combinations from producing the same key.
        /// </summary>
        internal string FontKey => string.Join("\u25aa",
            Size.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture),
            Bold, Italic, Underline, Color);
        internal string BorderKey => string.Join("\u25aa", Border, BottomMedium, TopMedium);
        /// <summary>
        /// Equal keys mean identical formatting, so styles can be shared by key instead of by
        /// reference.
        /// </summary>
        internal string Key => string.Join("\u25aa", FontKey, Fill, BorderKey,
            HAlign, VAlign, Wrap, Indent, Format);

        /// <summary>
        /// A shallow copy is enough, because every field is a value type or an immutable string.
        /// </summary>
        public XlsxStyle Clone() => (XlsxStyle)MemberwiseClone();

        /// <summary>Стиль-вариант, не меняя исходный.</summary>
        public XlsxStyle With(System.Action<XlsxStyle> change)
        {
            var c = Clone();
            change(c);
            return c;
        }
    }

    /// <summary>Ячейка с формулой и её кешированным значением.</summary>
    public sealed class XlsxFormula
    {
        public XlsxFormula(string formula, double value)
        {
            Formula = formula;
            Value = value;
        }

        public string Formula { get; }
        public double Value { get; }
    }

    /// <summary>Свойства книги.</summary>
    public sealed class XlsxBook
    {
        public string Title { get; set; } = "";

        /// <summary>Левая часть шапки листа для печати.</summary>
        public string HeaderLeft { get; set; } = "";
        public string Program { get; set; } = "";
        public System.DateTime Created { get; set; } = System.DateTime.Now;
    }

    public sealed class XlsxSheet
    {
        public string Name { get; set; } = "Лист";
        public List<object[]> Rows { get; } = new List<object[]>();
        public HashSet<int> BoldRows { get; } = new HashSet<int>();
        public List<double> ColumnWidths { get; } = new List<double>();
        public List<(int R1, int C1, int R2, int C2)> Merges { get; } =
            new List<(int R1, int C1, int R2, int C2)>();

        /// <summary>Высота строки, пунктов.</summary>
        public Dictionary<int, double> RowHeights { get; } = new Dictionary<int, double>();

        /// <summary>Ссылки ячеек: (строка, столбец) → адрес.</summary>
        public Dictionary<(int, int), string> Links { get; } =
            new Dictionary<(int, int), string>();

        public int FreezeRows { get; set; }
        public int FreezeColumns { get; set; }
        public bool ShowGrid { get; set; } = true;

        /// <summary>Строки заголовка, повторяемые на каждой печатной странице.</summary>
        public (int From, int To)? PrintTitleRows { get; set; }

        /// <summary>Диапазон автофильтра.</summary>
        public (int R1, int C1, int R2, int C2)? AutoFilter { get; set; }

        /// <summary>Задать параметры печати листа.</summary>
        public bool PageSetup { get; set; }
        public int PaperSize { get; set; } = 9;
        public bool Landscape { get; set; }

        /// <summary>Цвет ярлыка листа.</summary>
        public string TabColor { get; set; } = "";

        private readonly Dictionary<int, Dictionary<int, XlsxStyle>> _styles =
            new Dictionary<int, Dictionary<int, XlsxStyle>>();

        public void Add(params object[] cells) => Rows.Add(cells);

        public void AddBold(params object[] cells)
        {
            // The row index is recorded before the row is added, so it equals the index the new
            // row gets.
            BoldRows.Add(Rows.Count);
            Rows.Add(cells);
        }

        /// <summary>Строка с индексом — для последующего оформления.</summary>
        public int AddRow(params object[] cells)
        {
            Rows.Add(cells);
            return Rows.Count - 1;
        }

        /// <summary>Строка со стилем на каждой ячейке — шапка и итоги вывода.</summary>
        public int AddStyled(XlsxStyle style, params object[] cells)
        {
            Rows.Add(cells);
            // A style is set only for the cells passed in; cells beyond the array stay unstyled.
            for (int k = 0; k < cells.Length; k++) Style(Rows.Count - 1, k, style);
            return Rows.Count - 1;
        }

        public void Style(int row, int col, XlsxStyle style)
        {
            if (!_styles.TryGetValue(row, out var r))
                _styles[row] = r = new Dictionary<int, XlsxStyle>();
            r[col] = style;
        }

        public XlsxStyle StyleAt(int row, int col) =>
            _styles.TryGetValue(row, out var r) && r.TryGetValue(col, out var s) ? s : null;

        /// <summary>
        /// The span is the highest styled column index plus one, not the cell count of the row. A
        /// row with no styles gives 0.
        /// </summary>
        internal int ColumnSpan(int row) =>
            _styles.TryGetValue(row, out var r) && r.Count > 0
                ? System.Linq.Enumerable.Max(r.Keys) + 1 : 0;

        internal IEnumerable<XlsxStyle> AllStyles =>
            System.Linq.Enumerable.SelectMany(_styles.Values, a => a.Values);

        /// <summary>Объединение ячеек строки; стиль, если задан, ставится на
        /// каждую ячейку диапазона.</summary>
        public void Merge(int row, int c1, int c2, XlsxStyle style = null)
        {
            // A single-cell range (c2 == c1) is not recorded as a merge, but its style is still
            // applied.
            if (c2 > c1) Merges.Add((row, c1, row, c2));
            if (style is null) return;
            for (int c = c1; c <= c2; c++) Style(row, c, style);
        }

        /// <summary>Высота строки по длине текста: число строк считается по
        /// ширине столбца и размеру шрифта, каждый фрагмент после «\n»
        /// начинает новую строку.</summary>
        public static double HeightFor(string text, double widthChars,
            double size = 10, bool bold = false)
        {
            const double lh = 1.3;
            // Characters per line are scaled from the 10-point base and floored at 4. Example:
            // width 21 at size 10 gives 20 characters.
            double perLine = System.Math.Max(4, (widthChars - 1) * 10 / size);

            int lines = 0;
            foreach (var paragraph in (text ?? "").Split('\n'))
                lines += System.Math.Max(1, (int)System.Math.Ceiling(
                    paragraph.Length * (bold ? 1.25 : 1.15) / perLine));

            // The height is at least 1.5 × size and at most 409.5 pt, which is the largest row
            // height a spreadsheet row accepts.
            return System.Math.Min(409.5, System.Math.Max(
                size * 1.5, lines * size * lh + 4));
        }
    }
}
