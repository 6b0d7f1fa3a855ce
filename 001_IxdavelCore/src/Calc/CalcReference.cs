using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ixdavel.Core.Calc
{
    /// <summary>
    /// Справочные данные расчёта сети: напряжения, провода, таблицы удельных нагрузок СТП и СП,
    /// коэффициенты участия, сопротивления трансформаторов, нормы проверки защиты. Загружается из
    /// каталога справочника (calc/calc_reference.json); без файла все таблицы пусты.
    /// </summary>
    public sealed class CalcReference
    {
        // ---- Напряжение ----
        /// <summary>Линейное и фазное напряжения, кВ.</summary>
        public double ULineKv { get; set; } = 0.4;
        public double UPhaseKv { get; set; } = 0.23;
        public string VoltageLabel { get; set; } = "";
        public string VoltageSource { get; set; } = "";
        /// <summary>Предельные потери напряжения в линии, %.</summary>
        public double VoltageLossLimitPercent { get; set; }
        public string VoltageLossSource { get; set; } = "";
        public string CableDeltaUSource { get; set; } = "";

        // ---- Провода ----
        /// <summary>Провода по сечению, мм².</summary>
        public Dictionary<int, WireData> Wires { get; } = new Dictionary<int, WireData>();
        /// <summary>Кабели по материалу жил и сечению, мм².</summary>
        public Dictionary<(string Material, int Section), CableData> Cables { get; } = new Dictionary<(string Material, int Section), CableData>();
        /// <summary>Марки кабелей и материал их жил.</summary>
        public List<(string Mark, string Material)> CableMarks { get; } = new List<(string Mark, string Material)>();

        /// <summary>
        /// Данные кабеля как провода участка: сопротивление, реактанс и допустимый ток по документу
        /// (<see cref="AmpacityDoc"/>), прокладке (в земле / на воздухе) и числу нагруженных жил; null — кабеля нет.
        /// </summary>
        public WireData CableWire(string material, int section, bool inGround, int phases, string ampacityDoc)
        {
            if (material == null || !Cables.TryGetValue((material, section), out var c)) return null;
            double allowable = ampacityDoc == AmpacityDoc.Pue
                ? phases == 3 ? (inGround ? c.PueThreeGround : c.PueThreeAir) : (inGround ? c.PueTwoGround : c.PueTwoAir)
                : inGround ? c.GostGround : c.GostAir;
            return new WireData
            {
                Section = section, R20 = c.R20, X0TwoCore = c.X, X0FourCore = c.X,
                AllowableA = allowable, AllowableSource = AmpacityDoc.Title(ampacityDoc),
            };
        }
        /// <summary>Коэффициент мощности по умолчанию для нагрузок без паспортного значения.</summary>
        public double DefaultCosPhi { get; set; }

        // ---- Нагрузки по СТП ----
        /// <summary>Удельные нагрузки домов (табл. А.1) по числу домов.</summary>
        public CountTable StpA1 { get; set; } = new CountTable();
        /// <summary>Коэффициент спроса плит по установленной мощности (табл. А.4): (кВт, коэффициент).</summary>
        public List<(double Kw, double K)> StpA4 { get; } = new List<(double Kw, double K)>();
        /// <summary>Коэффициенты одновременности (табл. 5.2) по числу домов.</summary>
        public CountTable Stp52 { get; set; } = new CountTable();
        public HashSet<string> StpElectricRows { get; } = new HashSet<string>(StringComparer.Ordinal);
        public HashSet<string> StpHeatingRows { get; } = new HashSet<string>(StringComparer.Ordinal);
        public HashSet<string> StpWaterRows { get; } = new HashSet<string>(StringComparer.Ordinal);
        public HashSet<string> StpNoKieRows { get; } = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>Строка табл. 5.2 для ГВС.</summary>
        public string StpHotWaterRow { get; set; } = "";
        public double StpCosElectric { get; set; } = 1;
        public double StpCosGas { get; set; } = 1;
        public double StpDayGasified { get; set; }
        public double StpDayNotGasified { get; set; }
        /// <summary>Площадь дома, сверх которой растёт удельная нагрузка, м², прирост на м² и предел, %.</summary>
        public double StpAreaBase { get; set; }
        public double StpAreaPercentPerM2 { get; set; }
        public double StpAreaMaxPercent { get; set; }

        // ---- Нагрузки по СП ----
        public CountTable Sp71 { get; set; } = new CountTable();
        public CountTable Sp72 { get; set; } = new CountTable();
        public CountTable Sp73 { get; set; } = new CountTable();
        public List<(double Kw, double K)> Sp74 { get; } = new List<(double Kw, double K)>();
        public CountTable Sp75 { get; set; } = new CountTable();
        public double SpCosElectric { get; set; } = 1;
        public double SpCosGas { get; set; } = 1;
        public double SpDayElectric { get; set; }
        public double SpDayGas { get; set; }
        public double SpHeatingKc { get; set; } = 1;
        public double SpHeatingKo { get; set; } = 1;

        // ---- Коэффициенты участия в максимуме ----
        /// <summary>(категория строки максимума, категория другой строки) → коэффициент.</summary>
        public Dictionary<(string Max, string Other), double> ParticipationTable { get; } = new Dictionary<(string Max, string Other), double>();
        /// <summary>Коэффициенты участия для цехов: до максимума, кВт → (коэффициент, строка).</summary>
        public List<(double UpToKw, double K, string Row)> ShopTable { get; } = new List<(double UpToKw, double K, string Row)>();

        // ---- Вводы ----
        public double SinglePhaseInputMaxKw { get; set; }
        public string SinglePhaseInputRef { get; set; } = "";
        public string SinglePhaseInputSource { get; set; } = "";
        public string KieEstateRef { get; set; } = "";
        public string KieEstateSource { get; set; } = "";

        // ---- Трансформаторы ----
        /// <summary>Zт/3 трансформаторов Y/Yн по мощности, кВА: (Ом, признак проверки).</summary>
        public Dictionary<double, (double, int)> Zt3StarStar { get; } = new Dictionary<double, (double, int)>();
        public string Zt3StarStarSource { get; set; } = "";
        public string Zt3DeltaStarSource { get; set; } = "";

        // ---- Защита ----
        /// <summary>Кратность тока КЗ к номинальному току аппарата.</summary>
        public double ProtectionMultiple { get; set; } = 3;
        public string ProtectionSource { get; set; } = "";
        public double ProtectionInstantMargin { get; set; } = 1;
        public double DisconnectionTimeS { get; set; } = 0.4;
        public string DisconnectionTimeSource { get; set; } = "";
        public double InstantSpreadDefaultUpTo100A { get; set; } = 1;
        public double InstantSpreadDefaultOver100A { get; set; } = 1;
        public double MakerCurveMargin { get; set; } = 1;
        public string Multiple5sSource { get; set; } = "";
        /// <summary>Характеристика → (нижняя граница мгновенного расцепления, кратность для времени отключения).</summary>
        public Dictionary<string, (double InstantMin, double Multiple)> Curves { get; } =
            new Dictionary<string, (double InstantMin, double Multiple)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Буквы характеристик расцепления из справочника.</summary>
        public List<string> CurveLetters => Curves.Keys.ToList();

        // ---- Аппараты ----
        /// <summary>Автоматические выключатели каталога.</summary>
        public List<BreakerInfo> Breakers { get; } = new List<BreakerInfo>();
        /// <summary>Стандартный ряд номинальных токов, А.</summary>
        public List<double> StandardRatingsA { get; } = new List<double>();
        /// <summary>Токи мгновенного расцепления по серии: номинал, А → токи, А.</summary>
        public Dictionary<string, Dictionary<double, List<double>>> InstantOptions { get; } =
            new Dictionary<string, Dictionary<double, List<double>>>(StringComparer.Ordinal);
        /// <summary>Разброс тока мгновенного расцепления по серии и его источник.</summary>
        public Dictionary<string, double> InstantSpreadOf { get; } = new Dictionary<string, double>(StringComparer.Ordinal);
        public Dictionary<string, string> InstantSpreadSourceOf { get; } = new Dictionary<string, string>(StringComparer.Ordinal);
        public string InstantSpreadSource { get; set; } = "";
        /// <summary>Время-токовые характеристики изготовителей.</summary>
        public List<MakerCurve> MakerCurves { get; } = new List<MakerCurve>();

        /// <summary>То же, что <see cref="InstantSpreadOf"/>.</summary>
        public Dictionary<string, double> InstantSpread => InstantSpreadOf;
        /// <summary>Коэффициенты перехода к расчётной нагрузке (табл. 5.1): строка, вечерний и дневной коэффициенты.</summary>
        public List<(string Row, double Evening, double Day)> Stp51 { get; } = new List<(string Row, double Evening, double Day)>();
        /// <summary>Графы табл. 5.4 (категории нагрузок).</summary>
        public List<string> Stp54Columns { get; } = new List<string>();
        /// <summary>Источники норм заземления по ключу.</summary>
        public Dictionary<string, string> GroundingSources { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>Разброс тока мгновенного расцепления серии; null — не задан.</summary>
        public double? SpreadFor(string series) =>
            series != null && InstantSpreadOf.TryGetValue(series, out var v) ? v : null;

        /// <summary>Характеристика изготовителя для выключателя: по серии и диапазону номинальных токов; null — нет.</summary>
        /// <summary>Характеристика изготовителя по серии и номинальному току; null — нет.</summary>
        public MakerCurve CurveFor(string series, double? nominalA) => series == null ? null
            : MakerCurves.FirstOrDefault(c => c.Series.Contains(series)
                && (c.InMaxA <= 0 || nominalA is not double n || n >= c.InMinA - 1e-9 && n <= c.InMaxA + 1e-9));

        public MakerCurve CurveFor(BreakerInfo breaker) => breaker == null ? null
            : MakerCurves.FirstOrDefault(c => (c.Series.Contains(breaker.Name) || c.Series.Contains(breaker.TypeText))
                && (c.InMaxA <= 0 || breaker.InMaxA >= c.InMinA - 1e-9 && breaker.InMaxA <= c.InMaxA + 1e-9));

        // ---- Нормы проектирования ----
        /// <summary>Наименьшие сечения магистрали: в населённой местности и по районам гололёда, мм².</summary>
        public int MinSectionSettlement { get; set; }
        public int MinSectionIceI { get; set; }
        public int MinSectionIceII { get; set; }
        public string MinSectionSource { get; set; } = "";
        /// <summary>Предельные потери напряжения в кабельной линии, %.</summary>
        public double VoltageLossLimitCablePercent { get; set; }
        /// <summary>Рост нагрузки: общий и для отопления, %.</summary>
        public double GrowthGeneralPercent { get; set; }
        public double GrowthHeatingPercent { get; set; }
        /// <summary>Наименьшая расчётная нагрузка дома, кВт.</summary>
        public double MinHouseLoadKw { get; set; }
        public string MinHouseLoadSource { get; set; } = "";
        public string GrowthSource { get; set; } = "";
        /// <summary>Рекомендуемая загрузка трансформатора, % (от и до).</summary>
        public double LoadingFrom { get; set; }
        public double LoadingTo { get; set; }
        public string LoadingSource { get; set; } = "";
        /// <summary>Мощность, выше которой ввод по СТП трёхфазный, кВт.</summary>
        public double ThreePhaseInputStpKw { get; set; }
        public string ThreePhaseInputStpSource { get; set; } = "";
        /// <summary>Ответвление к вводу: наименьшее сечение, мм², и наибольший пролёт, м.</summary>
        public int MinSectionServiceDrop { get; set; }
        public double ServiceDropMaxSpanM { get; set; }
        public string ServiceDropMaxSpanSource { get; set; } = "";
        /// <summary>Наибольшее число разных сечений в линиях одной ТП.</summary>
        public int MaxSectionsPerSubstation { get; set; } = 3;
        /// <summary>Источник данных проводов.</summary>
        public string WireSource { get; set; } = "";
        /// <summary>Время срабатывания мгновенного расцепителя по серии, с.</summary>
        public Dictionary<string, double> InstantTripTimeS { get; } = new Dictionary<string, double>(StringComparer.Ordinal);
        /// <summary>Сопротивление повторных заземлений: общее и каждого, Ом.</summary>
        public double GroundingResistanceTotalOhm { get; set; }
        public double GroundingResistanceEachOhm { get; set; }
        /// <summary>Повторные заземления: интервал, у концов, у опор вводов, длина ответвления, м.</summary>
        public double GroundingIntervalM { get; set; }
        public double GroundingEndDistanceM { get; set; }
        public double GroundingServicePoleDistanceM { get; set; }
        public double GroundingBranchRepeatLengthM { get; set; }

        /// <summary>Кратность тока к номинальному для времени отключения по характеристике; null — не задана.</summary>
        public double? Curve5sMultiple(string curve) =>
            curve != null && Curves.TryGetValue(curve.Trim(), out var c) ? c.Multiple : null;

        /// <summary>Нижняя граница зоны мгновенного расцепления, кратность к номинальному; null — не задана.</summary>
        public double? CurveInstantMin(string curve) =>
            curve != null && Curves.TryGetValue(curve.Trim(), out var c) ? c.InstantMin : null;

        /// <summary>Коэффициент участия строки категории <paramref name="other"/> при максимуме у <paramref name="max"/>.</summary>
        public double? Participation(string max, string other) =>
            ParticipationTable.TryGetValue((max ?? "", other ?? ""), out var k) ? k : null;

        /// <summary>Коэффициент участия цеховой нагрузки по максимуму, кВт: первая строка, до которой он не превышает.</summary>
        public (double, string)? ShopParticipation(double maxKw)
        {
            foreach (var row in ShopTable.OrderBy(r => r.UpToKw))
                if (maxKw <= row.UpToKw + 1e-9) return (row.K, row.Row);
            return null;
        }

        /// <summary>
        /// Коэффициент по установленной мощности: линейно между строками, за краями — крайнее
        /// значение; пустая таблица — 1. Например, (10; 0,8) и (20; 0,6) при 15 кВт дают 0,7.
        /// </summary>
        public static double ByPower(List<(double Kw, double K)> table, double kw)
        {
            if (table.Count == 0) return 1;
            var rows = table.OrderBy(r => r.Kw).ToList();
            if (kw <= rows[0].Kw) return rows[0].K;
            for (int i = 1; i < rows.Count; i++)
                if (kw <= rows[i].Kw)
                    return rows[i - 1].K + (rows[i].K - rows[i - 1].K) * (kw - rows[i - 1].Kw) / (rows[i].Kw - rows[i - 1].Kw);
            return rows[rows.Count - 1].K;
        }

        /// <summary>Строка таблицы одновременности для плит: с электроплитами или газовыми (по подписи строки).</summary>
        public static string StoveRow(CountTable table, bool electric)
        {
            foreach (var key in table.Rows.Keys)
            {
                var label = (table.Labels.TryGetValue(key, out var l) ? l : "") + " " + key;
                if (label.IndexOf("электр", StringComparison.OrdinalIgnoreCase) >= 0 == electric) return key;
            }
            return table.Rows.Keys.FirstOrDefault() ?? "";
        }

        /// <summary>
        /// Читает справочник из <paramref name="referenceDir"/>/calc/calc_reference.json; без файла —
        /// пустой справочник с напряжениями по умолчанию.
        /// </summary>
        public static CalcReference Load(string referenceDir)
        {
            var r = new CalcReference();
            var path = Path.Combine(referenceDir, "calc", "calc_reference.json");
            if (!File.Exists(path)) return r;
            using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
            var root = doc.RootElement;

            foreach (var p in typeof(CalcReference).GetProperties())
            {
                if (!p.CanWrite || !root.TryGetProperty(p.Name, out var v)) continue;
                if (p.PropertyType == typeof(double) && v.ValueKind == JsonValueKind.Number) p.SetValue(r, v.GetDouble());
                else if (p.PropertyType == typeof(int) && v.ValueKind == JsonValueKind.Number) p.SetValue(r, v.GetInt32());
                else if (p.PropertyType == typeof(string) && v.ValueKind == JsonValueKind.String) p.SetValue(r, v.GetString());
                else if (p.PropertyType == typeof(CountTable) && v.ValueKind == JsonValueKind.Object) p.SetValue(r, ReadTable(v));
            }
            foreach (var (name, set) in new[] { ("StpElectricRows", r.StpElectricRows), ("StpHeatingRows", r.StpHeatingRows),
                         ("StpWaterRows", r.StpWaterRows), ("StpNoKieRows", r.StpNoKieRows) })
                if (root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array)
                    foreach (var e in v.EnumerateArray()) set.Add(e.GetString());
            foreach (var (name, list) in new[] { ("StpA4", r.StpA4), ("Sp74", r.Sp74) })
                if (root.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array)
                    foreach (var e in v.EnumerateArray()) list.Add((e[0].GetDouble(), e[1].GetDouble()));
            if (root.TryGetProperty("Wires", out var wires))
                foreach (var w in wires.EnumerateArray())
                {
                    var wire = new WireData
                    {
                        Section = w.GetProperty("Section").GetInt32(), R20 = Num(w, "R20") ?? 0, R90 = Num(w, "R90"),
                        RDeltaU = Num(w, "RDeltaU"), RNeutral20 = Num(w, "RNeutral20"), RNeutral90 = Num(w, "RNeutral90"),
                        X0TwoCore = Num(w, "X0TwoCore") ?? 0, X0FourCore = Num(w, "X0FourCore") ?? 0,
                        AllowableA = Num(w, "AllowableA") ?? 0,
                        AllowableSource = w.TryGetProperty("AllowableSource", out var s) ? s.GetString() : null,
                    };
                    r.Wires[wire.Section] = wire;
                }
            if (root.TryGetProperty("Stp51", out var stp51) && stp51.ValueKind == JsonValueKind.Array)
                foreach (var e in stp51.EnumerateArray()) r.Stp51.Add((e[0].GetString(), e[1].GetDouble(), e[2].GetDouble()));
            if (root.TryGetProperty("Stp54Columns", out var stp54) && stp54.ValueKind == JsonValueKind.Array)
                foreach (var e in stp54.EnumerateArray()) r.Stp54Columns.Add(e.GetString());
            if (root.TryGetProperty("GroundingSources", out var gs) && gs.ValueKind == JsonValueKind.Object)
                foreach (var e in gs.EnumerateObject()) r.GroundingSources[e.Name] = e.Value.GetString();
            if (root.TryGetProperty("Cables", out var cables) && cables.ValueKind == JsonValueKind.Array)
                foreach (var c in cables.EnumerateArray())
                    r.Cables[(Str(c, "Material"), c.GetProperty("Section").GetInt32())] = new CableData
                    {
                        R20 = Num(c, "R20") ?? 0, X = Num(c, "X") ?? 0, GostAir = Num(c, "GostAir") ?? 0, GostGround = Num(c, "GostGround") ?? 0,
                        PueTwoAir = Num(c, "PueTwoAir") ?? 0, PueTwoGround = Num(c, "PueTwoGround") ?? 0,
                        PueThreeAir = Num(c, "PueThreeAir") ?? 0, PueThreeGround = Num(c, "PueThreeGround") ?? 0,
                    };
            if (root.TryGetProperty("CableMarks", out var marks) && marks.ValueKind == JsonValueKind.Array)
                foreach (var m in marks.EnumerateArray()) r.CableMarks.Add((Str(m, "Mark"), Str(m, "Material")));
            if (root.TryGetProperty("Participation", out var part))
                foreach (var e in part.EnumerateArray())
                    r.ParticipationTable[(e.GetProperty("Max").GetString(), e.GetProperty("Other").GetString())] = e.GetProperty("K").GetDouble();
            if (root.TryGetProperty("Shop", out var shop))
                foreach (var e in shop.EnumerateArray())
                    r.ShopTable.Add((e.GetProperty("UpToKw").GetDouble(), e.GetProperty("K").GetDouble(), e.GetProperty("Row").GetString()));
            if (root.TryGetProperty("Zt3StarStar", out var zt))
                foreach (var e in zt.EnumerateArray())
                    r.Zt3StarStar[e.GetProperty("SnKva").GetDouble()] = (e.GetProperty("Ohm").GetDouble(), e.TryGetProperty("Checked", out var c) ? c.GetInt32() : 2);
            if (root.TryGetProperty("Curves", out var curves))
                foreach (var e in curves.EnumerateObject())
                    r.Curves[e.Name] = (e.Value.GetProperty("InstantMin").GetDouble(), e.Value.GetProperty("Multiple").GetDouble());
            if (root.TryGetProperty("StandardRatingsA", out var ratings))
                foreach (var e in ratings.EnumerateArray()) r.StandardRatingsA.Add(e.GetDouble());
            if (root.TryGetProperty("Breakers", out var breakers))
                foreach (var e in breakers.EnumerateArray())
                    r.Breakers.Add(new BreakerInfo
                    {
                        Maker = Str(e, "Maker"), Name = Str(e, "Name"), InMinA = Num(e, "InMinA") ?? 0, InMaxA = Num(e, "InMaxA") ?? 0,
                        BreakingKa = Num(e, "BreakingKa") ?? 0, IcsKa = Num(e, "IcsKa"), Curves = Str(e, "Curves"),
                        Source = Str(e, "Source"), Modular = e.TryGetProperty("Modular", out var m) && m.ValueKind == JsonValueKind.True,
                    });
            if (root.TryGetProperty("InstantOptions", out var instant))
                foreach (var series in instant.EnumerateObject())
                    r.InstantOptions[series.Name] = series.Value.EnumerateObject()
                        .ToDictionary(x => double.Parse(x.Name, CultureInfo.InvariantCulture), x => x.Value.EnumerateArray().Select(v => v.GetDouble()).ToList());
            if (root.TryGetProperty("InstantTripTimeS", out var tripTimes) && tripTimes.ValueKind == JsonValueKind.Object)
                foreach (var series in tripTimes.EnumerateObject()) r.InstantTripTimeS[series.Name] = series.Value.GetDouble();
            if (root.TryGetProperty("InstantSpread", out var spread))
                foreach (var series in spread.EnumerateObject())
                {
                    r.InstantSpreadOf[series.Name] = series.Value.GetProperty("Spread").GetDouble();
                    if (series.Value.TryGetProperty("Source", out var src)) r.InstantSpreadSourceOf[series.Name] = src.GetString();
                }
            if (root.TryGetProperty("MakerCurves", out var makerCurves))
                foreach (var e in makerCurves.EnumerateArray())
                {
                    var c = new MakerCurve
                    {
                        Id = Str(e, "Id"), Figure = Str(e, "Figure"), Source = Str(e, "Source"), Note = Str(e, "Note"),
                        InMinA = Num(e, "InMinA") ?? 0, InMaxA = Num(e, "InMaxA") ?? 0, InstantUpperMultiple = Num(e, "InstantUpperMultiple"),
                    };
                    if (e.TryGetProperty("Series", out var ser)) c.Series.AddRange(ser.EnumerateArray().Select(x => x.GetString()));
                    if (e.TryGetProperty("Points", out var pts))
                        foreach (var pt in pts.EnumerateArray()) c.Points.Add((pt[0].GetDouble(), pt[1].GetDouble()));
                    r.MakerCurves.Add(c);
                }
            return r;
        }

        private static string Str(JsonElement e, string name) =>
            e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";

        private static double? Num(JsonElement e, string name) =>
            e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : null;

        /// <summary>Таблица по числу домов: {"Name", "Columns": [[min, max?]…], "Rows": {ключ: {"Label", "Name", "Values": […]}}}.</summary>
        private static CountTable ReadTable(JsonElement e)
        {
            var t = new CountTable { Name = e.TryGetProperty("Name", out var n) ? n.GetString() : "" };
            foreach (var c in e.GetProperty("Columns").EnumerateArray())
                t.Columns.Add((c[0].GetInt32(), c.GetArrayLength() > 1 && c[1].ValueKind == JsonValueKind.Number ? c[1].GetInt32() : null));
            foreach (var row in e.GetProperty("Rows").EnumerateObject())
            {
                t.Rows[row.Name] = row.Value.GetProperty("Values").EnumerateArray().Select(x => x.GetDouble()).ToArray();
                t.Labels[row.Name] = row.Value.TryGetProperty("Label", out var l) ? l.GetString() : row.Name;
                t.Names[row.Name] = row.Value.TryGetProperty("Name", out var name) ? name.GetString() : t.Labels[row.Name];
            }
            return t;
        }
    }
}
