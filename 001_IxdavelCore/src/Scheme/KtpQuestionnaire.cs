/*
 * Builds the questionnaire drawing for a substation switchgear. General collects parameter and
 * value pairs from the sheet model. PanelRow turns each column into eleven cells, and WrapCell and
 * Breakable wrap each cell's text in advance. Build places the general table and the panel table
 * on pages set side by side in x. Build's closures share a cursor (page, x0, y, yMin): newPage
 * resets it and draws the frame, and addSections splits a table across pages, repeating its
 * header, when the row heights estimated by Lines would pass yMin.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Scheme {
  /// <summary>Компоновка опросного листа: заголовок, общая часть и по строке на панель.</summary>
  public static class KtpQuestionnaire {

    /// <summary>
    /// Pages sit 220 apart in x, so there is a 10-unit space between them. Gap is also the width of
    /// the "№" column and the space added above each table.
    /// </summary>
    public const double PageW = 210, PageH = 297, Gap = 10;
    /// <summary>
    /// Margins of the inner border. The usable width is 210 - 20 - 5 = 185, which both tables'
    /// column widths add up to.
    /// </summary>
    private const double Left = 20, Top = 5, Right = 5, Bottom = 5;
    /// <summary>
    /// StampFirst and StampNext reserve a strip at the bottom of the first page and of later pages.
    /// TitleH is the drop under the title and also the minimum header row height.
    /// </summary>
    private const double StampFirst = 40, StampNext = 15, TitleH = 14;

    /// <summary>Общая часть: показатели ТП и сводные надписи о системах и блоках.</summary>
    public static List<(string a, string b)> General(KtpSheetModel m, IReadOnlyList<KtpColumn> cols) {
      RuConfig ru = m.Ru;
      // Sources not flagged Generator become one entry each. Empty parts are dropped before
      // joining, so a missing power leaves no doubled "; ".
      var gens = m.Sources.Where(s => !s.Generator).Select(s => {
        string[] parts = {
          s.Designation + "," + s.Type,
          s.SnKva != null ? OneLineLayout.N(s.SnKva.Value, "{0}") + "кВА" : "",
          s.Voltage,
          s.Connection
        };
        return string.Join("; ", parts.Where(p => p.Length > 0));
      });
      // Sources flagged Generator are listed as blocks, each ending with its bus section number
      // after "СШ".
      var blocks = m.Sources.Where(s => s.Generator).Select(s => {
        string snB = s.SnKva == null ? "" : "; " + OneLineLayout.N(s.SnKva.Value, "{0}") + "кВА";
        return s.Designation + snB + "; СШ" + s.Section;
      }).ToList();
      // The highest panel number stands for the panel total. It is 0 when there are no columns,
      // because Max would throw on an empty list.
      int maxPanel = cols.Count == 0 ? 0 : cols.Max(c => c.Panel);
      // The section count is clamped to 1..2, so Sections 0 gives 1 and Sections 3 gives 2.
      int sects = Math.Max(1, Math.Min(2, m.Sections));
      // Each section takes its panel line count, or 4 when the count is missing or not positive.
      // For example, PanelLines {1:5} with two sections gives "5-4".
      string numArr = string.Join("-", Enumerable.Range(1, sects).Select(s =>
        (m.PanelLines.TryGetValue(s, out int n) && n > 0 ? n : 4).ToString(CultureInfo.InvariantCulture)));
      return new List<(string, string)> {
        ("Опросный лист №", "ОЛ-"),
        ("Система силовых распределительных секций", S(string.Join(", ", gens), "нет данных")),
        ("Количество секций", sects.ToString(CultureInfo.InvariantCulture)),
        ("Номинальный ток секционного выключателя, А",
          ru.BusA != null ? OneLineLayout.N(ru.BusA.Value, "{0}") : "—"),
        ("Материал шин", S(ru.BusMaterial, "—")),
        ("Количество проводов", S(m.Conductors, "указать")),
        ("Сегрегация вводов", S(ru.Segregation, "указать")),
        ("Схема учёта электроэнергии", S(ru.MeteringScheme, "указать")),
        ("Автоматический ввод резерва", m.Ats
          ? string.Format("предусмотрен — {0} (мгновенный перевод при {1} вводах и {2} секционном выключателе)",
              ru.AtsVariant, m.Sources.Count, m.Couplers.Count)
          : "Нет"),
        ("Блоки «генератор — выключатель»",
          blocks.Count > 0 ? string.Join(", ", blocks) : "Нет"),
        ("Узел выключателя генератора",
          m.Shn.Length == 0 ? "—" : m.Shn == "Нет" ? "Нет" : KtpSheetLayout.ShnText(m.Shn)),
        ("Система телемеханики", S(ru.Telemechanics, "указать")),
        ("Исполнение", Execution(m, cols)),
        ("Количество панелей на ТП",
          string.Format("всего {0} (секций — {1}", maxPanel, numArr) + (sects == 2 ? ", вводных — {3})" : "")),
        ("Размещение", S(m.PanelType, "—"))
      };
    }

    /// <summary>
    /// WrapCell picks each width by position, so the order here must match the eleven cells
    /// returned by PanelRow. The widths add up to 185.
    /// </summary>
    public static readonly (string name, double w)[] PanelColumns = {
        ("Пан.", 11.0), ("Поз.", 15.0),
        ("Назначение", 35.0),
        ("Тип и устройство", 28.0),
        ("Мощн.", 10.0), ("Ток", 11.0),
        ("Трансф.", 13.0), ("ТН/АВР", 14.0),
        ("Защиты ввода", 18.0),
        ("Выдержка времени", 15.0),
        ("Пер. в рем.", 15.0)
      };

    /// <summary>Строка панели; обозначение панели указывается только в первой строке группы.</summary>
    public static string[] PanelRow(KtpSheetModel m, IReadOnlyList<KtpColumn> cols, KtpColumn c, bool firstOfPanel) {
      OneLineFeeder feeder = c.Feeder;
      KtpSource notation = c.Source;
      // Feeder rows are prefixed with the feeder name. Other kinds show the cell text only.
      string desig = c.Kind == "feeder" ? feeder.Name + ": " + Cell("Назначение", m, cols, c) :
                                          Cell("Назначение", m, cols, c);
      // An explicit Withdrawable on the column wins. Otherwise feeder and generator columns use
      // their source, couplers use the coupler, and anything else falls back to the model-wide
      // flag.
      bool withdrawable = c.Withdrawable ?? (c.Kind == "feeder" || c.Kind == "generator" ? notation.Withdrawable :
                          c.Kind == "coupler" ? c.Coupler.Withdrawable : m.FeedersWithdrawable);
      // Only feeder, generator and coupler columns can carry a motor drive. For all other kinds it
      // is false.
      bool motorDrive = c.Kind == "feeder" || c.Kind == "generator" ? notation.MotorDrive :
                        c.Kind == "coupler" ? c.Coupler.MotorDrive : false;
      OneLineDevice device = KtpSheetLayout.DeviceOf(c);
      string type = device.Type.Trim();
      RuApparatus release = KtpSheetLayout.ReleaseOf(c);
      // These are the description parts of the device cell. A fuse is never called withdrawable,
      // and empty parts are removed before the "; " join.
      string[] bits = {
        type,
        withdrawable && device.Kind != "fuse" ? "выкатное" : "",
        motorDrive ? "с моторным приводом" : "",
        release != null ? ("(" + release.DelayText()).Trim() : "",
        c.Kind == "feeder" && notation.Rkn ? "с реле контроля напряжения" : "",
        feeder != null && feeder.Unz ? "с ЗМУ" : ""
      };
      string dev = string.Join("; ", bits.Where(s => s.Length > 0));
      // The panel number appears only on the first row of its group. Empty cells become a dash,
      // and each cell is wrapped to its own column width.
      return new[] {
        firstOfPanel ? c.Panel.ToString(CultureInfo.InvariantCulture) : "",
        c.Pos,
        desig,
        dev,
        Dash(Cell("Мощность", m, cols, c)),
        Dash(Cell("Ток", m, cols, c)),
        Dash(Cell("Трансформаторы", m, cols, c)),
        Dash(Cell("АВР/ТН", m, cols, c)),
        Dash(Cell("Защиты", m, cols, c)),
        Dash(Cell("Приём команд", m, cols, c)),
        Dash(Cell("Присоединения комплектного устройства управления и защиты", m, cols, c))
      }.Select((s, i) => WrapCell(s, PanelColumns[i].w)).ToArray();
    }

    /// <summary>Разбивает текст на строки с учётом ширины ячейки.</summary>
    public static string WrapCell(string text, double width) {
      // The characters per line are estimated as (width - 3) / 2, with a minimum of 3. For
      // example, width 35 gives 16.
      int per = Math.Max(3, (int)Math.Floor((width - 3) / 2.0));
      var lines = new List<string>();
      // The first pass glues operator tokens, and any token that follows one ending in "№", onto
      // the previous token. The glued result is then packed as one unit and never split.
      foreach (string token in Breakable(text, width).Split(' ').Where(s => s.Length > 0)) {
        bool join = lines.Count > 0 && (token == "x" || token == "×" || token == "+" || token == "±" ||
                    token == "-" || lines[lines.Count - 1].EndsWith("№", StringComparison.Ordinal));
        if (join) {
          lines[lines.Count - 1] += OneLineLayout.NM + token;
        } else {
          lines.Add(token);
        }
      }
      // The second pass packs greedily up to per. No separator is added after a line ending in
      // "-". A unit longer than per gets its own line unbroken.
      var wrapped = new List<string>();
      string cur = "";
      foreach (string token in lines) {
        string sep = cur.EndsWith("-", StringComparison.Ordinal) ? "" : OneLineLayout.NM;
        if (cur.Length == 0) cur = token;
        else if (cur.Length + sep.Length + token.Length <= per) cur = cur + sep + token;
        else { wrapped.Add(cur); cur = token; }
      }
      if (cur.Length > 0) wrapped.Add(cur);
      return string.Join("\n", wrapped);
    }

    /// <summary>Разрешает перенос слишком длинных слов после дефиса.</summary>
    public static string Breakable(string text, double width) {
      // Uses a divisor of 1.85, so per is slightly larger than WrapCell's. Only words longer than
      // per that have a hyphen neither first nor last get the replacement after their hyphens.
      int per = Math.Max(3, (int)Math.Floor((width - 3) / 1.85));
      return string.Join(OneLineLayout.NM, text.Split(' ').Select(t =>
        t.Length > per && t.IndexOf('-') > 0 && t.IndexOf('-') < t.Length - 1 ? t.Replace("-", "-​") : t));
    }

    /// <summary>Число строк, на которые заполнится ячейка при заданной высоте текста.</summary>
    private static int Lines(string s, double cellW, double textH) {
      // Estimates the row count for height only, independently of WrapCell. For example, cellW 35
      // and textH 2.5 give 33 / 2 = 16 characters.
      int per = Math.Max(3, (int)Math.Floor((cellW - 2) / (textH * 0.8)));
      int n = 0;
      foreach (string para in s.Replace("\n", " ").Split('\n')) {
        int cur = 0, lines = 1;
        foreach (string w in para.Split(' ')) {
          int len = w.Length;
          if (cur == 0) cur = len;
          else if (cur + 1 + len <= per) cur += 1 + len;
          else { lines++; cur = len; }
          // A word longer than per adds extra lines. With per 16, a 40-character word adds two
          // lines and leaves cur at 8.
          while (cur > per) { lines++; cur -= per; }
        }
        n += lines;
      }
      return Math.Max(1, n);
    }

    /// <summary>Компоновка таблицы по листам: заголовок, общая часть и панели.</summary>
    public static OneLineDrawing Build(KtpSheetModel m, IReadOnlyList<KtpColumn> cols, OneLineRules rules = null) {
      // When no rules are given, a default OneLineRules supplies the text height.
      OneLineRules r = rules ?? new OneLineRules();
      var d = new OneLineDrawing();
      double h = r.TextH;
      int page = -1;
      double x0 = 0, y = 0, yMin = 0;
      // Each call moves x0 on by 220 and draws the outer frame and the inner border. It also
      // resets y to just under the top margin and sets yMin above the stamp: -250 on the first
      // page and -275 on later pages.
      Action newPage = () => {
        page++;
        x0 = page * 220;
        var frame = new OneLineWire { Style = "frame", Closed = true };
        frame.Points.AddRange(new[] { (x0, 0.0), (x0 + PageW, 0.0), (x0 + PageW, -PageH), (x0, -PageH) });
        var border = new OneLineWire { Style = "border", Closed = true };
        border.Points.AddRange(new[] {
          (x0 + Left, -Top), (x0 + PageW - Right, -Top),
          (x0 + PageW - Right, -(PageH - Bottom)), (x0 + Left, -(PageH - Bottom))});
        d.Wires.Add(frame); d.Wires.Add(border);
        y = -(Top + 4);
        yMin = -(PageH - Bottom - (page == 0 ? StampFirst : StampNext)) + 2;
        // The title is drawn on the first page only. It is centred at Left + 92.5, the middle of
        // the 185-wide area.
        if (page == 0) {
          d.Texts.Add(new OneLineText {
            Role = "title", X = x0 + Left + 92.5, Y = y - 3,
            Text = ("Опросный лист на трёхрядное распределительное устройство" + ((m.TpName.Length > 0 ? OneLineLayout.NM + m.TpName : ""))),
            Align = "center", Scale = 1.4});
          y -= TitleH;
        }
      };
      newPage();
      double texth = h;
      // The tallest cell sets the row height: 8 for one line plus 4.2 per extra line. For example,
      // three lines give 16.4.
      Func<string[], IReadOnlyList<double>, double> rowH = (strs, widths) => {
        int maxL = 1;
        for (int ci = 0; ci < strs.Length; ci++)
          maxL = Math.Max(maxL, Lines(strs[ci], widths[ci], texth));
        return 8 + (maxL - 1) * 4.2;
      };
      Action<string, string, IReadOnlyList<(string head, double w)>,
             IReadOnlyList<string[]>, IReadOnlyCollection<int>> addSections =
        (role, title, columns, rows, left) => {
          var widths = columns.Select(c => c.w).ToList();
          string[] heads = columns.Select(c => c.head).ToArray();
          double headH = Math.Max(TitleH, rowH(heads, widths));
          int idx = 0, part = 0;
          // The part == 0 test makes even an empty row list produce one table holding just the
          // header.
          while (idx < rows.Count || part == 0) {
            // This reserves the gap, the header and the next row. A new page is started first when
            // they would cross yMin.
            double need = Gap + headH + (idx < rows.Count ? rowH(rows[idx], widths) : 0);
            if (y - need < yMin) newPage();
            var t = new OneLineTable { Role = role + "." + part, X = x0 + Left, Y = y,
              Title = part == 0 ? title : title + " (окончание)", HeadRows = 1 };
            t.Widths.AddRange(widths);
            t.Left.AddRange(left);
            t.Rows.Add(heads);
            double hUsed = Gap + headH;
            // Rows are added while the running height, which starts at Gap + headH, stays above
            // yMin.
            while (idx < rows.Count && y - (hUsed + rowH(rows[idx], widths)) >= yMin) {
              t.Rows.Add(rows[idx]);
              hUsed += rowH(rows[idx], widths);
              idx++;
            }
            d.Tables.Add(t);
            // Moves the cursor below the table and leaves 6 more units before the next one.
            y -= hUsed + 6;
            part++;
            // A page break follows only when rows remain for the next part.
            if (idx < rows.Count) newPage();
          }
        };
      var pairs = General(m, cols);
      // Rows are numbered from 1. Column indexes 1 and 2 are passed to the table's Left list.
      addSections("gen", "ОБЩАЯ ЧАСТЬ",
        new[] { (head: "№", w: Gap), (head: "Параметр", w: 70.0),
                         (head: "Значение", w: 105.0) },
        pairs.Select((p, i) => new[] { (i + 1).ToString(CultureInfo.InvariantCulture), p.a, p.b }).ToList(), new[] { 1, 2 });
      // панели
      var panelRows = new List<string[]>();
      // Starting prev at -1 makes the first column always open a group. After that, a group starts
      // whenever Panel changes from the previous column.
      int prev = -1;
      foreach (var c0 in cols) {
        panelRows.Add(PanelRow(m, cols, c0, c0.Panel != prev));
        prev = c0.Panel;
      }
      addSections("pan", "ПАРАМЕТРЫ ЯЧЕЕК",
        PanelColumns.Select(p => (head: p.name, w: p.w)).ToList(), panelRows, new[] { 2, 3 });
      d.Notes.Add(string.Format("Лист {0} из {1}; панелей — {2}", page + 1, cols.Count, cols.Count == 0 ? 0 : cols.Max(c => c.Panel)));
      // The total width spans every page. For example, two pages give 220 + 210 = 430.
      d.Width = page * 220 + PageW;
      d.Height = PageH;
      return d;
    }

    // --- служебное --------------------------------------------------------

    internal static string S(string v, string fill) { return v.Trim().Length > 0 ? v.Trim() : fill; }

    /// <summary>
    /// Looks up a column's text through KtpSheetLayout.CellText by its header name.
    /// </summary>
    private static string Cell(string head, KtpSheetModel m, IReadOnlyList<KtpColumn> cols, KtpColumn c) {
      return KtpSheetLayout.CellText(m, cols, c, head);
    }

    internal static string Dash(string v) { return v.Length > 0 ? v : "–"; }

    private static string Execution(KtpSheetModel m, IReadOnlyList<KtpColumn> cols) {
      // Only feeder and input columns whose device is a breaker are counted.
      var withdPanels = cols.Where(c2 => (c2.Kind == "feeder" || c2.Kind == "input") &&
                                         KtpSheetLayout.DeviceOf(c2).Kind == "breaker").ToList();
      var known = withdPanels.Where(c2 => c2.Withdrawable ?? m.FeedersWithdrawable).ToList();
      // Handles the uniform case, where all or none are withdrawable. With no counted columns, the
      // model-wide flag decides.
      if (known.Count == 0 || known.Count == withdPanels.Count) {
        if (withdPanels.Count == 0 ? m.FeedersWithdrawable : known.Count > 0)
          return "выкатной по трёхпозиционному приводу";
        return "стационарный";
      }
      // In the mixed case the majority sets the base wording and the minority positions are
      // listed. A tie gives "стационарный".
      var fixedPanels = withdPanels.Except(known).ToList();
      if (known.Count > fixedPanels.Count)
        return "выкатной по трёхпозиционному приводу, кроме панелей " + string.Join("; ", fixedPanels.Select(c2 => c2.Pos)) + " (стационарные)";
      return "стационарный, кроме панелей " + string.Join("; ", known.Select(c2 => c2.Pos)) + " (выкатные по трёхпозиционному приводу)";
    }
  }
}
