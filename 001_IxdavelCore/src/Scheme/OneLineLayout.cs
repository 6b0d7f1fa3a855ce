/*
 * Lays out two views of a 0.4 kV switchgear from plain models. OneLineLayout.Build turns a
 * OneLineModel into a OneLineDrawing. It first assigns feeder columns to bus sections and measures
 * each bus span. It then draws transformers above the buses, an optional coupler between them, and
 * device chains below each column, and finishes with a feeder table under the lowest item.
 * KtpSheetLayout.Build orders a KtpSheetModel into panel columns with panel.cell positions and
 * height bands, then hands the columns to KtpQuestionnaire.Build for the graphics; CellText fills
 * each cell from the column kind and the band heading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Scheme
{
    /// <summary>
    /// Компоновка однолинейной схемы РУ-0,4 кВ: трансформаторы и вводные аппараты сверху, шины
    /// секций, под шинами — колонки отходящих линий с аппаратами, учётом и кабелем, внизу —
    /// таблица линий.
    /// </summary>
    public static class OneLineLayout
    {
        /// <summary>Неразрывный пробел: склеивает слова, которые нельзя разнести по строкам.</summary>
        public const string NM = "\u00A0";

        /// <summary>
        /// Every label on both layouts is formatted with this culture, so fractions use a comma:
        /// N(2.5, "0.##") gives "2,5".
        /// </summary>
        private static readonly CultureInfo Ru = CultureInfo.GetCultureInfo("ru-RU");

        /// <summary>Число в ru-RU: по формату числа («0.##») или по составному формату («{0}»).</summary>
        public static string N(double v, string format) =>
            format.Contains('{') ? string.Format(Ru, format, v) : v.ToString(format, Ru);

        /// <summary>Порядок колонок: по секциям шин, внутри секции — как заданы.</summary>
        public static List<OneLineFeeder> Order(OneLineModel model) =>
            model.Feeders.Select((f, i) => (f, i)).OrderBy(p => p.f.Bus).ThenBy(p => p.i).Select(p => p.f).ToList();

        /// <summary>Схема по модели: обозначения, шины, линии, надписи и таблица отходящих линий.</summary>
        public static OneLineDrawing Build(OneLineModel model, OneLineRules rules = null)
        {
            var r = rules ?? new OneLineRules();
            var d = new OneLineDrawing();
            var feeders = Order(model);
            // The bus count is held between 1 and 2. It is taken from the larger of the
            // transformer count and the highest feeder Bus, so extra transformers beyond two are
            // not drawn.
            int buses = Math.Max(1, Math.Min(2, Math.Max(model.Transformers.Count, feeders.Count == 0 ? 1 : feeders.Max(f => f.Bus))));
            // Y grows upward from the bus at 0, and every device level is two text rows apart: 16
            // mm with the default RowH of 8.
            double slot = r.DeviceSlot, busY = 0, deviceStep = r.RowH * 2;
            double x = slot;
            var busSpan = new Dictionary<int, (double From, double To)>();
            var columns = new List<(OneLineFeeder Feeder, double X)>();
            // Columns are one slot apart and each bus reaches half a slot past its outer columns.
            // With the default slot of 25 and three feeders on bus 1, the columns sit at 25, 50
            // and 75 and the span runs from 12.5 to 87.5.
            for (int bus = 1; bus <= buses; bus++)
            {
                double from = x - slot / 2;
                // A feeder whose Bus is outside 1..buses is clamped onto the nearest section
                // rather than dropped.
                var onBus = feeders.Where(f => Math.Max(1, Math.Min(buses, f.Bus)) == bus).ToList();
                // A section without lines still gets room for its transformer.
                int width = Math.Max(onBus.Count, (int)Math.Ceiling(r.TransformerSlot / slot));
                foreach (var f in onBus) { columns.Add((f, x)); x += slot; }
                // Pads a short section with empty slots. An empty bus 2 gets ceil(40 / 25) = 2
                // slots, so with bus 1 as above its span is 112.5 to 162.5 and x ends at 175.
                x += (width - onBus.Count) * slot;
                busSpan[bus] = (from, x - slot / 2);
                // A one-slot gap is left between sections; the coupler is drawn in it.
                if (bus < buses) x += slot;
            }

            // Трансформаторы и вводные аппараты.
            for (int bus = 1; bus <= buses; bus++)
            {
                var (from, to) = busSpan[bus];
                double tx = (from + to) / 2;
                // Transformers pair with sections by list index, so a section beyond the list gets
                // a bus without a transformer.
                var t = bus - 1 < model.Transformers.Count ? model.Transformers[bus - 1] : null;
                if (t != null)
                {
                    // The chain sits above the bus: the transformer at three steps, its protection
                    // at two and its input device at one. A single power wire joins the
                    // transformer to the bus, drawn even when a device is absent.
                    var te = new OneLineElement { Role = "transformer", Symbol = "T", X = tx, Y = busY + 3 * deviceStep };
                    te.Attributes["DESIGNATION"] = t.Designation;
                    te.Attributes["TYPE"] = t.Type;
                    te.Attributes["SN"] = t.SnKva is double sn ? N(sn, "0.##") + " кВА" : "";
                    te.Attributes["CONNECTION"] = t.Connection;
                    d.Elements.Add(te);
                    AddDevice(d, t.Protection, "input", tx, busY + 2 * deviceStep);
                    AddDevice(d, t.Input, "input", tx, busY + deviceStep);
                    AddWire(d, "power", (tx, busY + 3 * deviceStep), (tx, busY));
                }
                AddWire(d, "bus", (from, busY), (to, busY));
                d.Texts.Add(new OneLineText { Role = "bus", X = from, Y = busY + 1, Text = (model.VoltageLabel.Length > 0 ? model.VoltageLabel + ", " : "") + "СШ" + bus });
            }
            // A coupler is drawn only when there are two sections and it has some data. Its wire
            // bridges the gap between the spans, and the device sits at the gap midpoint (100 in
            // the example above).
            if (buses == 2 && model.Coupler.Present)
            {
                double cx = (busSpan[1].To + busSpan[2].From) / 2;
                AddWire(d, "bus", (busSpan[1].To, busY), (busSpan[2].From, busY));
                AddDevice(d, model.Coupler, "coupler", cx, busY);
            }

            // Отходящие линии.
            double bottom = busY;
            foreach (var (f, fx) in columns)
            {
                // Each column grows downward from one step below the bus. A device that is absent
                // leaves no gap because AddDevice returns false and y stays put.
                double y = busY - deviceStep;
                if (AddDevice(d, f.Switch, "switch", fx, y)) y -= deviceStep;
                if (AddDevice(d, f.Protection, "protection", fx, y)) y -= deviceStep;
                if (f.Meter.Present)
                {
                    // A meter via current transformers uses the "CT" symbol, otherwise "PI". The
                    // CT attribute is filled only in the first case.
                    var me = new OneLineElement { Role = "meter", Symbol = f.Meter.ViaCt ? "CT" : "PI", X = fx, Y = y };
                    me.Attributes["TYPE"] = f.Meter.MeterType;
                    me.Attributes["CT"] = f.Meter.ViaCt ? (f.Meter.CtRatio + " " + f.Meter.CtClass).Trim() : "";
                    me.Attributes["PLACE"] = f.Meter.Place;
                    d.Elements.Add(me);
                    y -= deviceStep;
                }
                var ce = new OneLineElement { Role = "cable", Symbol = "W", X = fx, Y = y };
                ce.Attributes["NAME"] = f.Name;
                ce.Attributes["CABLE"] = f.Cable;
                ce.Attributes["LENGTH"] = f.LengthM > 0 ? N(f.LengthM, "0") + " м" : "";
                ce.Attributes["TARGET"] = f.TargetName;
                d.Elements.Add(ce);
                // The wire runs from the bus to the cable symbol, so it spans whatever devices
                // were placed. The feeder name sits one row below the cable.
                AddWire(d, "power", (fx, busY), (fx, y));
                d.Texts.Add(new OneLineText { Role = "feeder", X = fx, Y = y - r.RowH, Text = f.Name, Align = "center" });
                // bottom tracks the lowest name label over all columns so the table starts below
                // every column.
                bottom = Math.Min(bottom, y - r.RowH);
            }

            // Таблица отходящих линий.
            if (columns.Count > 0)
            {
                // The table has 8 widths, one for each heading cell below. Only the line name and
                // cable columns (0 and 2) are left-aligned.
                var t = new OneLineTable { Role = "feeders", Title = "Отходящие линии", X = 0, Y = bottom - r.RowH, HeadRows = 1 };
                t.Widths.AddRange(new[] { 25.0, 30, 40, 12, 12, 12, 12, 14 });
                t.Left.Add(0);
                t.Left.Add(2);
                t.Rows.Add(new[] { "Линия", "Аппарат", "Кабель", "L, м", "P, кВт", "I, А", "ΔU, %", "Ik1, А" });
                foreach (var (f, _) in columns)
                    t.Rows.Add(new[]
                    {
                        f.Name, (f.Protection.Type + (f.Protection.NominalA is double a ? " " + N(a, "0.#") + " А" : "")).Trim(), f.Cable,
                        f.LengthM > 0 ? N(f.LengthM, "0") : "", Opt(f.Kw, "0.##"), Opt(f.CurrentA, "0.#"),
                        Opt(f.DeltaUPercent, "0.##"), Opt(f.Ik1A, "0"),
                    });
                // Feeders with a NoCalc reason get a note naming the line. Their empty calculated
                // cells are then explained.
                foreach (var f in feeders.Where(f => f.NoCalc.Length > 0))
                    t.Notes.Add(f.Name + ": " + f.NoCalc);
                d.Tables.Add(t);
                // The table height is estimated as one RowH per row, header included.
                bottom = t.Y - r.RowH * t.Rows.Count;
            }
            d.Notes.AddRange(model.Notes);
            d.Width = x;
            // The top edge is four steps above the bus: one step of margin over the transformer at
            // three. Width is the last x, which already includes half a slot of margin past the
            // final bus end.
            d.Height = busY + 4 * deviceStep - bottom;
            return d;
        }

        /// <summary>
        /// A missing value prints as an empty cell rather than a zero.
        /// </summary>
        private static string Opt(double? v, string format) => v is double d ? N(d, format) : "";

        /// <summary>
        /// Places a device symbol and reports whether it did, so callers can advance their y only
        /// for devices that are present.
        /// </summary>
        private static bool AddDevice(OneLineDrawing d, OneLineDevice device, string role, double x, double y)
        {
            if (device == null || !device.Present) return false;
            // An empty Kind falls back to the generic "device" symbol; otherwise Kind names the
            // symbol.
            var e = new OneLineElement { Role = role, Symbol = device.Kind.Length > 0 ? device.Kind : "device", X = x, Y = y };
            e.Attributes["TYPE"] = device.Type;
            e.Attributes["NOMINAL"] = device.NominalA is double a ? N(a, "0.#") + " А" : "";
            d.Elements.Add(e);
            return true;
        }

        private static void AddWire(OneLineDrawing d, string style, (double, double) a, (double, double) b)
        {
            var w = new OneLineWire { Style = style };
            w.Points.Add(a);
            w.Points.Add(b);
            d.Wires.Add(w);
        }
    }

    /// <summary>Компоновка листа КТП (опросного листа): колонки панелей по секциям и текст их ячеек.</summary>
    public static class KtpSheetLayout
    {
        /// <summary>Аппарат колонки: ввода или генератора, секционный, защиты линии; у резерва — пустой.</summary>
        public static OneLineDevice DeviceOf(KtpColumn c) => c.Kind switch
        {
            KtpColumn.Input or KtpColumn.Generator => c.Source?.Apparatus ?? new OneLineDevice(),
            KtpColumn.Tie => c.Coupler?.Apparatus ?? new OneLineDevice(),
            KtpColumn.Line => c.Feeder?.Protection ?? new OneLineDevice(),
            _ => new OneLineDevice { Kind = "breaker", NominalA = c.ReserveA },
        };

        /// <summary>Расцепитель колонки ввода, генератора или секционного; у прочих — null.</summary>
        public static RuApparatus ReleaseOf(KtpColumn c) => c.Kind switch
        {
            KtpColumn.Input or KtpColumn.Generator => c.Source?.Release,
            KtpColumn.Tie => c.Coupler?.Release,
            _ => null,
        };

        /// <summary>Выключатель нагрузки шкафа по номиналу.</summary>
        public static string ShnText(string shn) => "выключатель нагрузки " + shn.Trim() + " А";

        /// <summary>Текст ячейки колонки под заголовком графы опросного листа.</summary>
        public static string CellText(KtpSheetModel m, IReadOnlyList<KtpColumn> cols, KtpColumn c, string head)
        {
            // The device resolves even for headings that ignore it. A reserve column gets a
            // breaker carrying only its ReserveA.
            var device = DeviceOf(c);
            switch (head)
            {
                case "Назначение":
                    return c.Kind switch
                    {
                        KtpColumn.Input => "Ввод " + (c.Source?.Designation ?? "") + ", СШ" + c.Section,
                        KtpColumn.Generator => "Генератор " + (c.Source?.Designation ?? "") + ", СШ" + c.Section,
                        KtpColumn.Tie => "Секционный СШ" + c.Coupler.SectionA + "–СШ" + c.Coupler.SectionB,
                        KtpColumn.Line => c.Feeder.TargetName.Length > 0 ? c.Feeder.TargetName : "отходящая линия",
                        _ => "Резерв, СШ" + c.Section,
                    };
                // Inputs and generators show rated kVA and lines their kW. Only a tie column shows
                // the kW of the first load record for its section. A reserve column gets an empty
                // cell.
                case "Мощность":
                    if (c.Kind is KtpColumn.Input or KtpColumn.Generator)
                        return c.Source?.SnKva is double sn ? OneLineLayout.N(sn, "0.##") + " кВА" : "";
                    if (c.Kind == KtpColumn.Line) return c.Feeder.Kw is double kw ? OneLineLayout.N(kw, "0.##") + " кВт" : "";
                    var load = m.Loads.FirstOrDefault(l => l.Section == c.Section);
                    return c.Kind == KtpColumn.Tie && load?.Kw is double lk ? OneLineLayout.N(lk, "0.##") + " кВт" : "";
                case "Ток":
                    return device.NominalA is double a ? OneLineLayout.N(a, "0.#") + " А" : "";
                case "Трансформаторы":
                    if (c.Kind is KtpColumn.Input or KtpColumn.Generator && c.Source?.Meter is { } im && im.CtRatio.Length > 0)
                        return (im.CtRatio + " " + im.CtClass).Trim();
                    if (c.Kind == KtpColumn.Line && c.Feeder.Meter.ViaCt)
                        return (c.Feeder.Meter.CtRatio + " " + c.Feeder.Meter.CtClass).Trim();
                    return "";
                case "АВР/ТН":
                    // ATS is marked only on input and tie columns, and only when the model has it
                    // switched on.
                    return m.Ats && (c.Kind is KtpColumn.Input or KtpColumn.Tie) ? "АВР " + m.Ru.AtsVariant : "";
                case "Защиты":
                    var release = ReleaseOf(c);
                    // A release's settings take priority. A line without them shows "ЗМУ" only
                    // when Unz is set, with UnzA appended when known.
                    if (release != null && release.SettingsText().Length > 0) return release.SettingsText();
                    return c.Kind == KtpColumn.Line && c.Feeder.Unz ? "ЗМУ" + (c.Feeder.UnzA is double u ? " " + OneLineLayout.N(u, "0.##") + " А" : "") : "";
                case "Приём команд":
                    // For inputs and generators a missing source counts as no motor drive. For a
                    // tie the coupler's flag is read directly.
                    var drive = c.Kind is KtpColumn.Input or KtpColumn.Generator ? c.Source?.MotorDrive == true
                        : c.Kind == KtpColumn.Tie && c.Coupler.MotorDrive;
                    return drive ? "телеуправление" : "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Колонки листа: по каждой секции вводы и генераторы, отходящие линии, резервные
        /// ячейки; между секциями — секционный аппарат. Панели нумеруются подряд по числу линий
        /// на панель секции; лист опросного листа строится по колонкам.
        /// </summary>
        public static KtpSheet Build(KtpSheetModel m, OneLineRules rules = null, KtpGraphics graphics = null)
        {
            var sheet = new KtpSheet();
            // Sections are clamped to 1..2 the same way as bus sections on the one-line diagram.
            int sections = Math.Max(1, Math.Min(2, m.Sections));
            double width = rules?.DeviceSlot ?? 25, x = 0;
            int panel = 0;
            for (int s = 1; s <= sections; s++)
            {
                var sectionCols = new List<KtpColumn>();
                // Sources and feeders with an out-of-range section are clamped onto the nearest
                // one. Reserves are matched only on their exact Section.
                foreach (var src in m.Sources.Where(v => Math.Max(1, Math.Min(sections, v.Section)) == s))
                    sectionCols.Add(new KtpColumn { Kind = src.Generator ? KtpColumn.Generator : KtpColumn.Input, Source = src,
                        Withdrawable = src.Withdrawable });
                foreach (var f in m.Feeders.Where(v => Math.Max(1, Math.Min(sections, v.Bus)) == s))
                    // A line panel carries the drive flags of the feeder panels in a source record.
                    sectionCols.Add(new KtpColumn { Kind = KtpColumn.Line, Feeder = f, Withdrawable = m.FeedersWithdrawable,
                        Source = new KtpSource { Withdrawable = m.FeedersWithdrawable, Section = s } });
                foreach (var res in m.Reserves.Where(v => v.Section == s))
                    for (int i = 0; i < res.Count; i++)
                        sectionCols.Add(new KtpColumn { Kind = KtpColumn.Reserve, ReserveA = res.NominalA, Withdrawable = m.FeedersWithdrawable });
                // A missing or non-positive per-section setting falls back to
                // RuConfig.DefaultPanelLines.
                int perPanel = m.PanelLines.TryGetValue(s, out var n) && n > 0 ? n : RuConfig.DefaultPanelLines;
                // Starting full forces the first line cell of each section to open a new panel.
                int inPanel = perPanel;
                foreach (var c in sectionCols)
                {
                    // Inputs and generators take a panel of their own; line and reserve cells fill
                    // panels of perPanel cells.
                    bool own = c.Kind is KtpColumn.Input or KtpColumn.Generator;
                    // Trace with perPanel = 3, one input and four lines: the input takes panel 1
                    // as "1.1", lines fill "2.1", "2.2" and "2.3", and the fourth opens "3.1". The
                    // panel counter carries over into the next section.
                    if (own || inPanel >= perPanel) { panel++; inPanel = 0; }
                    // After an input, inPanel is set to full, so the next line cell cannot share
                    // the input's panel.
                    inPanel = own ? perPanel : inPanel + 1;
                    c.Section = s;
                    c.Panel = panel;
                    c.Pos = panel.ToString(CultureInfo.InvariantCulture) + "." + (own ? 1 : inPanel).ToString(CultureInfo.InvariantCulture);
                    c.Left = x;
                    c.Width = width;
                    c.X = x + width / 2;
                    x += width;
                    sheet.Columns.Add(c);
                }
                if (s < sections)
                {
                    // With two sections the first coupler in the model is used, or an empty one
                    // when none is given. The tie takes a panel of its own and is tagged with the
                    // section to its left.
                    var cpl = m.Couplers.FirstOrDefault() ?? new KtpCoupler();
                    panel++;
                    sheet.Columns.Add(new KtpColumn { Kind = KtpColumn.Tie, Coupler = cpl, Section = s, Panel = panel,
                        Pos = panel.ToString(CultureInfo.InvariantCulture) + ".1", Left = x, Width = width, X = x + width / 2,
                        Withdrawable = cpl.Withdrawable });
                    x += width;
                }
            }
            sheet.ColumnsLeft = 0;
            sheet.ColumnsRight = x;
            // One height band is added per questionnaire heading, each RowH tall (8 by default).
            // Band Y values step downward from 0.
            foreach (var (name, _) in KtpQuestionnaire.PanelColumns)
                sheet.Rows.Add(new KtpBand { Key = name, Title = name, H = rules?.RowH ?? 8 });
            double y = 0;
            foreach (var band in sheet.Rows) { band.Y = y; y -= band.H; }
            // The graphics are built after all columns are positioned, because
            // KtpQuestionnaire.Build receives the finished column list.
            sheet.Drawing = KtpQuestionnaire.Build(m, sheet.Columns, rules);
            return sheet;
        }
    }
}
