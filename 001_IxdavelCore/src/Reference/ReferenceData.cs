/*
 * Loads a directory of JSON reference files into one in-memory object and answers the lookups the
 * calculators make against it: supports, specification rows, span and sag tables, installations,
 * building entries, grounding, SIP marks, meter sets, climate maps and transformers. Load must run
 * first. It creates supports from the first file and then attaches drawing data, notes and
 * specification variants to them from later files, so the read order matters. Seven files are
 * required and throw when absent; the rest are read only if they exist. Small static helpers turn
 * missing or mistyped JSON properties into null, empty strings or empty sequences, so most odd
 * fields become defaults rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Ixdavel.Core.Reference;

/// <summary>
/// Все справочники из каталога структурированных данных: опоры, сметные таблицы пролётов, трансформаторы.
/// Грузится один раз; калькулятор ничего не хардкодит.
/// </summary>
public sealed class ReferenceData
{
    /// <summary>Порядок районов в строках таблиц.</summary>
    public static readonly string[] Regions = { "east", "center", "northwest", "south" };

    /// <summary>
    /// Set by Load to the directory it was given; stays empty on an instance not built by Load.
    /// </summary>
    public string RootDir { get; private set; } = "";

    /// <summary>
    /// Keyed by the support's id. A later record with the same id replaces the earlier one, and the
    /// drawing, notes and specification files look supports up here by that id.
    /// </summary>
    public Dictionary<string, SupportInfo> Supports { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by the item key from the specification file; a repeated key keeps the last record
    /// read.
    /// </summary>
    public Dictionary<string, ItemInfo> Items { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds the two single-circuit tables from the first span file, then the tables from the two
    /// multi-circuit files, in read order; MaxSpan takes the first table that matches.
    /// </summary>
    public List<SpanTable> SpanTables { get; } = new();

    /// <summary>Раздел спецификации по ключу позиции.</summary>
    public Dictionary<string, string> SpecSections { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Section titles in file order; a title listed twice appears twice here.
    /// </summary>
    public List<string> SpecSectionOrder { get; } = new();
    /// <summary>
    /// Transformers in file order, after Load has dropped exact duplicates and disambiguated keys
    /// that differ only in short-circuit losses.
    /// </summary>
    public List<TransformerInfo> Transformers { get; } = new();
    /// <summary>Ограничения на вывод линии от КТП.</summary>
    public KtpOutletLimits? KtpOutlet { get; private set; }

    /// <summary>Указание монтажной схемы щита для провода освещения: (указание, источник).</summary>
    public (string Instr, string Ref)? LightingWireRule { get; private set; }

    /// <summary>Указания монтажной схемы щита по номеру линии: номер → (указание, источник).</summary>
    public Dictionary<int, (string Instr, string Ref)> CircuitNotes { get; } = new();
    /// <summary>
    /// Only maps that passed the link-prefix check in Load are stored.
    /// </summary>
    public List<ClimateMap> ClimateMaps { get; } = new();

    /// <summary>Вводы в строение: (жил, сечение с, сечение по, ключ изделия, вариант).</summary>
    public List<(int cores, int from, int to, string key, string Variant)> WallEntries { get; } = new();

    /// <summary>Кабельные вводы: (вариант, ключ изделия, название).</summary>
    public List<(string key, string itemKey, string title)> CableEntries { get; } = new();
    /// <summary>Заземление опоры: (вариант, ключ изделия, название).</summary>
    public List<(string variant, string itemKey, string title)> PoleGrounds { get; } = new();

    /// <summary>Вводы проводом: (вариант, название).</summary>
    public List<(string variant, string title)> AirEntries { get; } = new();

    /// <summary>Заземление комплекта ввода: (вариант, ключ изделия, название).</summary>
    public List<(string variant, string itemKey, string title)> EntryGrounds { get; } = new();
    /// <summary>Расстояние между заземлителями по варианту заземления ввода, м.</summary>
    public Dictionary<string, double> EntryGroundSpacingM { get; } = new(StringComparer.Ordinal);

    /// <summary>Марки СИП из каталога кабелей — диаметр и масса провода на километр.</summary>
    public List<SipMark> SipMarks { get; } = new();

    /// <summary>Изделия с чертежами: состав и смета на изделие.</summary>
    public Dictionary<string, InstallationInfo> Installations { get; } = new(StringComparer.Ordinal);

    /// <summary>Эталонные позиции узла учёта по ключу.</summary>
    public Dictionary<string, InstallationRow> MeterParts { get; } = new(StringComparer.Ordinal);

    /// <summary>Комплекты узла учёта: заголовок и количество позиций в составе.</summary>
    public Dictionary<string, (string title, Dictionary<string, double> counts)> MeterSets { get; } = new(StringComparer.Ordinal);

    /// <summary>Номера сметных таблиц пролётов для заданного числа цепей.</summary>
    public string SpanTableNumbers(int circuits) =>
        string.Join(", ", SpanTables.Where(t => t.Circuits == circuits).Select(t => t.Table).Distinct());

    /// <summary>Стойка основной опоры для заданного числа цепей: (код, название) — или null.</summary>
    public (string PostCode, string Post)? PostOf(int circuits) =>
        Supports.Values.Where(s => s.Circuits == circuits && s.TypeCode == "arma" && s.Extra == null)
            .OrderBy(s => s.Sheet)
            .Select(s => ((string, string)?)(s.PostCode, s.Post))
            .FirstOrDefault();

    /// <summary>
    /// Scans in insertion order and returns the item key of the first entry whose variant matches
    /// by ordinal equality, or null. Later entries with the same variant are never reached.
    /// </summary>
    public string? CableEntryKey(string variant)
    {
        foreach (var entry in CableEntries)
            if (entry.key == variant) return entry.itemKey;
        return null;
    }

    /// <summary>
    /// Same first-match-or-null scan as CableEntryKey, over pole grounding variants.
    /// </summary>
    public string? PoleGroundKey(string variant)
    {
        foreach (var entry in PoleGrounds)
            if (entry.variant == variant) return entry.itemKey;
        return null;
    }

    /// <summary>
    /// Same first-match-or-null scan, over entry grounding variants.
    /// </summary>
    public string? EntryGroundKey(string variant)
    {
        foreach (var entry in EntryGrounds)
            if (entry.variant == variant) return entry.itemKey;
        return null;
    }

    /// <summary>
    /// An entry matches when the core count is equal and the section lies in the inclusive range
    /// from..to. A null variant is compared as the empty string, which is what Load stores when
    /// entry_variant is absent. Example: cores 4, section 25, no variant matches an entry (4, 16,
    /// 35, key, "").
    /// </summary>
    public string? WallEntryKey(int cores, int section, string? variant = null)
    {
        foreach (var entry in WallEntries)
            if (entry.cores == cores && section >= entry.from && section <= entry.to && entry.Variant == (variant ?? ""))
                return entry.key;
        return null;
    }

    /// <summary>
    /// When auxCores is 0, the auxiliary section is not compared. Any mark with no auxiliary
    /// conductor then matches, whatever auxSection is passed.
    /// </summary>
    public bool HasSipMark(int cores, int section, int auxCores, int auxSection) =>
        SipMarks.Any(m => m.MainCores == cores && m.Section == section && m.AuxCores == auxCores &&
            (auxCores == 0 || m.AuxSection == auxSection));

    /// <summary>Пролёт по сметной таблице для сечений, ветрового и гололёдного района — или null.</summary>
    public SpanLookup? MaxSpan(IReadOnlyList<int> sectionsMm2, string windRegion, string iceRegion, bool builtUp)
    {
        // The ice region's position in Regions selects the column in each wind array, so Regions
        // order must match the column order in the files. An unknown wind or ice region throws
        // instead of returning null.
        var ri = Array.IndexOf(Regions, iceRegion);
        if (ri < 0 || Array.IndexOf(Regions, windRegion) < 0) throw new ArgumentException("Неизвестный район");
        // Sorting descending makes {35, 50} and {50, 35} the same key. This matches the rows,
        // whose Sections were stored in descending order at load.
        var key = sectionsMm2.OrderByDescending(s => s).ToArray();
        // The circuit count is taken from the number of sections, so passing two sections searches
        // only two-circuit tables. The first table in SpanTables order with the right construction
        // wins.
        var table = SpanTables.FirstOrDefault(t => t.Circuits == key.Length && t.BuiltUp == builtUp);
        var row = table?.Rows.FirstOrDefault(r => r.Sections.SequenceEqual(key));
        // A missing table, a missing row for these sections, or a wind region absent from the row
        // gives null rather than an exception.
        if (table == null || row == null || !row.ByWind.TryGetValue(windRegion, out var values)) return null;
        // Example: ice region "center" is index 1, so the second value of the chosen wind array is
        // used.
        var span = values[ri];
        // A null cell, which came from a non-numeric JSON value, also yields null, the same as a
        // missing table.
        return span is { } s
            ? new SpanLookup
            {
                SpanM = s,
                Source = $"Таблица «{table.Table}», {(builtUp ? "СИП" : "провод ВЛ 0,4 кВ")}, сечения " +
                         $"{string.Join("+", key.Select(v => "S" + v))} мм², ветровой район {windRegion}, ледяная стенка {iceRegion}",
            }
            : null;
    }

    /// <summary>Стрела провеса ответвления, м.</summary>
    public double? BranchSagM { get; private set; }
    /// <summary>
    /// Empty until a sag file with a branch-sag object is loaded.
    /// </summary>
    public string BranchSagSource { get; private set; } = "";
    /// <summary>
    /// Wire names the branch sag applies to, in file order.
    /// </summary>
    public List<string> BranchSagWires { get; } = new();
    /// <summary>
    /// Only tables with at least one row and consistent temperature columns are kept, so Sag can
    /// index Rows[0] safely.
    /// </summary>
    public List<SagTable> SagTables { get; } = new();

    /// <summary>Стрелы провеса по сечению, гололёдному району и длине пролёта — с интерполяцией между строками таблицы.</summary>
    public SagLookup Sag(int sectionMm2, string iceRegion, double spanM, bool singleCircuit = true)
    {
        // The wire label appears only in the messages and is chosen from singleCircuit, mirroring
        // how Load set SingleCircuit.
        string wire = singleCircuit ? "СИП без нулевой" : "СИП с нулевой";
        // Exactly one table must match. Zero or several matches return a SagLookup carrying only
        // Reason, with no Table, Source or values.
        var hits = SagTables.Where(t => t.Section == sectionMm2 && t.IceRegion == iceRegion && t.SingleCircuit == singleCircuit).ToList();
        if (hits.Count == 0) return new SagLookup
        {
            Reason = $"В таблице стрел приложения 11 нет строки для сечения {sectionMm2} мм², района по гололёду {iceRegion}, провода «{wire}».",
        };
        if (hits.Count > 1) return new SagLookup
        {
            Reason = $"В таблице стрел приложения 11 несколько строк для сечения {sectionMm2} мм², района по гололёду {iceRegion}, провода «{wire}» ({string.Join(", ", hits.Select(t => t.Table))}).",
        };
        var table = hits[0];
        // From here on, every result carries the table and its source, even when the span is
        // rejected.
        var source = $"Таблица стрел провисания «{table.Table}», приложение 11, лист {table.Sheet}";
        // Rows are sorted by X at load, so this is the smallest tabulated span.
        var (x0, _, _) = table.Rows[0];
        // The largest tabulated span, for the same reason.
        var (x1, _, _) = table.Rows[table.Rows.Count - 1];
        var ru = CultureInfo.GetCultureInfo("ru-RU");
        // A tolerance of 0.005 m is allowed at each end. With x0 = 20, a span of 19.996 passes and
        // is clamped to 20, while 19.99 is rejected with a Reason and no SagM.
        if (spanM < x0 - 0.005) return new SagLookup { Table = table, Source = source,
            Reason = $"Длина пролёта меньше первого значения «{table.Table}» ({x0.ToString("0.##", ru)} м)." };
        if (spanM > x1 + 0.005) return new SagLookup { Table = table, Source = source,
            Reason = $"Длина пролёта превышает последнее значение «{table.Table}» ({x1.ToString("0.##", ru)} м)." };
        // Clamping brings spans inside the tolerance band exactly onto the table ends.
        double x = Math.Min(Math.Max(spanM, x0), x1);
        // Finds the first row at or above x, starting at 1 so the bracket is (hi−1, hi) and capped
        // at the last index. Example: rows 20, 30, 40 and span 34 stop at hi = 2, so the bracket
        // is 30..40 and k = 0.4.
        int hi = 1;
        while (hi < table.Rows.Count - 1 && table.Rows[hi].X < x) hi++;
        // With a single row, both bracket ends become row 0 and k becomes 0, so that row's values
        // are returned unchanged.
        if (table.Rows.Count == 1) hi = 0;
        var (xa, saga, icea) = table.Rows[Math.Max(0, hi - 1)];
        var (xb, sagb, iceb) = table.Rows[hi];
        // Two rows with the same X would divide by zero, so k falls back to 0 and the lower row's
        // values are used.
        double k = xb > xa ? (x - xa) / (xb - xa) : 0;
        // Sag is interpolated per temperature column; Load guaranteed that every row has as many
        // values as TemperaturesC. Ice sag is interpolated only when both bracketing rows have it;
        // otherwise it is null.
        return new SagLookup
        {
            Table = table,
            Source = source,
            SagM = saga.Select((v, i) => v + (sagb[i] - v) * k).ToArray(),
            IceM = icea.HasValue && iceb.HasValue ? icea + (iceb - icea) * k : null,
        };
    }

    /// <summary>
    /// Разбирает справочник из <paramref name="referenceDir"/> (каталог с подкаталогом data/).
    /// Необязательные файлы пропускаются, если их нет.
    /// </summary>
    public static ReferenceData Load(string referenceDir)
    {
        // Everything below fills this single instance, which is returned at the end.
        var r = new ReferenceData { RootDir = referenceDir };
        // Most required files sit under data/; several optional ones come from sibling
        // subdirectories of the root.
        var data = Path.Combine(referenceDir, "data");

        // Опоры
        using (var doc = Read(Path.Combine(data, "opory.json")))
            foreach (var s in doc.RootElement.GetProperty("records").EnumerateArray())
            {
                // A missing sheet or circuit count defaults to 0. Extra stays null when absent,
                // and that null is what PostOf and FindSupport filter on.
                var support = new SupportInfo
                {
                    Mark = Get(s, "id"), Title = Get(s, "title"), Sheet = GetInt(s, "sheet") ?? 0,
                    PageImage=Get(s,"сtlg_page"),TypeCode = Get(s, "typeCode"), TypeName = Get(s, "typeName"),
                    Circuits = GetInt(s, "circuits") ?? 0, PostCode = Get(s, "post"), Post = Get(s, "post_title"),
                    Extra = GetStr(s, "extra"),
                };
                // Must run before the three following files, which attach data to supports by id.
                r.Supports[support.Mark] = support;
            }
        // Each id here must already exist from the first file; otherwise the indexer throws
        // KeyNotFoundException and Load fails.
        using (var doc = Read(Path.Combine(data, "opory_chertezh.json")))
            foreach (var s in doc.RootElement.GetProperty("records").EnumerateArray())
            {
                var support = r.Supports[Get(s, "id")];
                support.WireHeightMm = GetInt(s, "wire_height_mm");
                support.EmbedmentMm = GetInt(s, "embed_mm");
                support.MaxLineAngleDeg = GetInt(s, "max_line_angle_deg");
                support.MaxBranchDeviationDeg = GetInt(s, "max_branch_dev_deg");
                support.StrutPlacement = Get(s, "strut");
                support.StrutPlacementText = Get(s, "strut_note");
                // The strut offset may be a number or an array whose first element is a number.
                // Any other shape leaves StrutBaseMm unset.
                if (s.TryGetProperty("strut_from_pole_mm", out var off))
                {
                    if (off.ValueKind == JsonValueKind.Number) support.StrutBaseMm = off.GetInt32();
                    else if (off.ValueKind == JsonValueKind.Array && off.GetArrayLength() > 0 &&
                        off[0].ValueKind == JsonValueKind.Number) support.StrutBaseMm = off[0].GetInt32();
                }
            }
        // Notes are appended, so a repeated id accumulates notes, while the flags are overwritten
        // and default to false when absent.
        using (var doc = Read(Path.Combine(data, "opory_primechaniya.json")))
            foreach (var s in doc.RootElement.GetProperty("records").EnumerateArray())
            {
                var support = r.Supports[Get(s, "id")];
                support.Notes.AddRange(GetList(s, "notes"));
                support.CrampedConditionsOnly = GetBool(s, "cramped_conditions_only");
                support.ConcretingRequired = GetBool(s, "concreting_required");
                support.SectionChange = GetStr(s, "section_change");
                support.NoBreakAllowed = GetBool(s, "no_break_allowed");
            }

        // Комплектующие
        using (var doc = Read(Path.Combine(data, "spetsifikaciya.json")))
        {
            foreach (var s in doc.RootElement.GetProperty("records").EnumerateArray())
            {
                var support = r.Supports[Get(s, "id")];
                // List accepts either a single object or an array of variants.
                foreach (JsonElement v in List(s, "variants"))
                {
                    var variant = new SpecVariant { Name = GetStr(v, "variant") };
                    foreach (JsonElement row in List(v, "rows"))
                    {
                        // HasNoBreak is derived from the note's leading text. The no-break
                        // quantities are read whether or not that prefix is present.
                        string note = Get(row, "note");
                        variant.Rows.Add(new SpecRow
                        {
                            Pos=GetInt(row,"pos"),Designation = Get(row, "designation"), Name = Get(row, "name"),
                            ItemKey = Get(row, "item"), QtyText = Get(row, "qty"), Qty = GetNum(row, "qty_num"),
                            QtyInBrackets = GetNum(row, "qty_br"),
                            Unit = Get(row, "unit"), MassText = Get(row, "mass"), Note = note,
                            HasNoBreak = note.StartsWith("См. раздел", StringComparison.Ordinal),
                            NoBreakQty = GetNum(row, "nb_qty"),
                            NoBreakQtyInBrackets=GetNum(row,"nb_br"),
                        });
                    }
                    support.Variants.Add(variant);
                }
            }
            // The item catalogue is a second array in the same required file; a missing items
            // property throws.
            foreach (var s in doc.RootElement.GetProperty("items").EnumerateArray())
            {
                // AlsoSupport is true only for a literal JSON true, not for strings or numbers.
                var item = new ItemInfo
                {
                    Key = Get(s, "key"), MassKg = GetNum(s, "mass_kg"), MassSource = GetStr(s, "mass_source"),
                    Fixing = Get(s, "fixing"), SectionFromMm2 = GetInt(s, "section_from_mm2"),
                    SectionToMm2 = GetInt(s, "section_to_mm2"), SectionSource = Get(s, "section_source"),
                    AlsoSupport = s.TryGetProperty("also_support", out var also) && also.ValueKind == JsonValueKind.True,
                };
                item.Names.AddRange(GetList(s, "names"));
                // A repeated key replaces the earlier item, including its names.
                r.Items[item.Key] = item;
            }
        }

        // Пролёты
        using (var doc = Read(Path.Combine(data, "tablitsy_vl04.json")))
            foreach (var key in new[] { "СИП, одноцепная линия", "ACSR, одноцепная линия" })
            {
                // Both fixed table names must exist in this file, or GetProperty throws. Both
                // tables are single-circuit, and only the SIP one is marked BuiltUp.
                var root = doc.RootElement.GetProperty(key);
                var table = new SpanTable { Table = Get(root, "table"), Circuits = 1, BuiltUp = key == "СИП, одноцепная линия" };
                foreach (var row in List(root, "rows"))
                {
                    // The section is parsed from the mark text by SectionOf, taking the number
                    // after the last x-like separator. For example, a "4x50"-style mark gives 50.
                    var spanRow = new SpanRow { Sections = new[] { SectionOf(Get(row, "S_mm2")) } };
                    ReadSpanRow(row, spanRow);
                    table.Rows.Add(spanRow);
                }
                r.SpanTables.Add(table);
            }
        // Both multi-circuit files are required. Each table states its own circuit count,
        // defaulting to 0 when absent.
        foreach (var file in new[] { "tablitsy_svch.json", "tablitsy_svchm.json" })
            using (var doc = Read(Path.Combine(data, file)))
                foreach (var root in doc.RootElement.GetProperty("tables").EnumerateArray())
                {
                    var table = new SpanTable
                    {
                        Table = Get(root, "table"), Circuits = GetInt(root, "circuits") ?? 0,
                        BuiltUp = Get(root, "construction") == "СИП",
                    };
                    foreach (var row in List(root, "rows"))
                    {
                        // Sections are sorted descending so they compare equal to the key MaxSpan
                        // builds. A non-numeric element makes GetInt32 throw.
                        var spanRow = new SpanRow { Sections = List(row, "sections")
                            .Select(s => s.GetInt32()).OrderByDescending(s => s).ToArray() };
                        ReadSpanRow(row, spanRow);
                        table.Rows.Add(spanRow);
                    }
                    r.SpanTables.Add(table);
                }

        // Разделы спецификации: раздел каждой позиции.
        string sectionsPath = Path.Combine(referenceDir, "izdeliya_setej_transformatornyh_podstancij", "spetsifikaciya_razdely.json");
        // The section mapping is optional and is read from another subdirectory of the root.
        if (File.Exists(sectionsPath)) using (var doc = Read(sectionsPath))
            foreach (JsonElement sec in doc.RootElement.GetProperty("sections").EnumerateArray())
            {
                string title = Get(sec, "name");
                r.SpecSectionOrder.Add(title);
                // An item key listed under two sections ends up mapped to the last one.
                foreach (string key in GetList(sec, "items"))
                    r.SpecSections[key] = title;
            }

        // Монтажные схемы щитов: указания по назначению или номеру линии.
        string lightingRulePath = Path.Combine(data, "montazhnye_skhemy.json");
        // Rows with an empty cover text are ignored entirely.
        if (File.Exists(lightingRulePath)) using (var doc = Read(lightingRulePath))
            foreach (JsonElement row in List(doc.RootElement, "rows"))
            {
                if (Get(row, "cover").Length == 0) continue;
                // The fixed lighting key sets the single lighting rule, and a later row with that
                // key replaces it. Other rows count only if they carry an integer circuit number,
                // with the last note per number winning.
                if (Get(row, "key") == "lighting-wire-16mm2") r.LightingWireRule = (Get(row, "cover"), Get(row, "source"));
                else if (GetInt(row, "circuits") is int circuit) r.CircuitNotes[circuit] = (Get(row, "cover"), Get(row, "source"));
            }

        // Монтаж КТП: ограничения на вывод линии, состав и смета по листам чертежей.
        string installationPath = Path.Combine(data, "izdeliya_ktp.json");
        if (File.Exists(installationPath)) using (var doc = Read(installationPath))
            foreach (JsonElement s in List(doc.RootElement, "records"))
            {
                // KtpOutlet is set only when a record has an outlet object with a numeric maximum
                // distance, and the last such record wins. The minimum end-support distance
                // defaults to 0, and the other limits may stay null.
                if (s.TryGetProperty("ktp_outlet", out var outlet) && outlet.ValueKind == JsonValueKind.Object &&
                    GetNum(outlet, "max_distance_ktp_to_support_m") is { } k)
                    r.KtpOutlet = new KtpOutletLimits
                    {
                        MaxDistanceKtpToSupportM = k,
                        MinDistanceBetweenEndSupportsM = GetNum(outlet, "min_distance_between_end_supports_m") ?? 0,
                        MinSagZeroSpanM = GetNum(outlet, "min_sag_zero_span_m"),
                        ForbiddenSectorHalfAngleDeg = GetNum(outlet, "forbidden_sector_half_angle_deg"),
                        Source = $"Каталог чертежей ТП.1300.8, лист {GetInt(s, "sheet")}",
                    };
                // A record without a sheet can still supply KtpOutlet but produces no
                // installation.
                int sheet = GetInt(s, "sheet") ?? 0;
                if (sheet == 0) continue;
                // Installations from this file are keyed by the sheet number as invariant text, so
                // sheet 12 gives key "12". Later files using the same key overwrite the entry.
                InstallationInfo info = new() { Key = sheet.ToString(CultureInfo.InvariantCulture), Sheet = sheet,
                    Title = Get(s, "title"), Kind = Get(s, "kind"), InstalledOn = Get(s, "installed_on"),
                    PageImage = Get(s, "сtlg_page"), Source = $"Каталог чертежей ТП.1300.8, лист {sheet}", Note = string.Join("\n", GetList(s, "notes")) };
                foreach (JsonElement row in List(s, "rows"))
                    info.Rows.Add(new InstallationRow { Group = Get(row, "g"), Pos = Get(row, "pos"),
                        Designation = Get(row, "designation"), Name = Get(row, "name"), Qty = GetNum(row, "qty_num"),
                        Unit = Get(row, "unit"), MassKg = GetNum(row, "mass_kg"), Note = Get(row, "note") });
                r.Installations[info.Key] = info;
            }

        // Изделия с заземлением опоры.
        string installPath = Path.Combine(referenceDir, "izdeliya_setej_transformatornyh_podstancij", "izdeliya_ktp.json");
        // A file with the same name in the sibling directory is keyed by its own key field rather
        // than by sheet.
        if (File.Exists(installPath)) using (var doc = Read(installPath))
            foreach (JsonElement s in List(doc.RootElement, "records"))
            {
                // Source falls back to the note text when the record has no source.
                InstallationInfo info = new() { Key = Get(s, "key"), Sheet = GetInt(s, "sheet") ?? 0,
                    Title = Get(s, "title"), Kind = Get(s, "kind"), InstalledOn = Get(s, "installed_on"),
                    Symbol = Get(s, "symbol"), PageImage = Get(s, "сtlg_page"), Note = Get(s, "note"),
                    Source = GetStr(s, "source") ?? Get(s, "note") };
                foreach (JsonElement row in List(s, "rows"))
                    info.Rows.Add(new InstallationRow { Pos = Get(row, "pos"),
                        Designation = Get(row, "designation"), Name = Get(row, "name"), Qty = GetNum(row, "qty_num"),
                        Unit = Get(row, "unit"), MassKg = GetNum(row, "mass_kg"), Note = Get(row, "note") });
                r.Installations[info.Key] = info;
                // Only records naming a pole variant become pole grounding options. The label
                // falls back to the installation title when empty.
                string pole = Get(s, "pole");
                if (pole.Length > 0)
                {
                    string label = Get(s, "label");
                    r.PoleGrounds.Add((pole, info.Key, label.Length > 0 ? label : info.Title));
                }
            }

        // Вводы в здание: изделия, варианты и заземление комплектов ввода.
        string entriesPath = Path.Combine(referenceDir, "podvody_vl_vli", "vvody_vli.json");
        // The wall-inlet file feeds four collections: Installations, WallEntries, CableEntries and
        // EntryGrounds.
        if (File.Exists(entriesPath)) using (var doc = Read(entriesPath))
        {
            // The album sentence prefixes the Source of every wall inlet, followed by its sheet.
            string album = Get(doc.RootElement, "max_distance_sentence");
            foreach (JsonElement row in List(doc.RootElement, "air_entries"))
                r.AirEntries.Add((Get(row, "variant"), Get(row, "label")));
            foreach (JsonElement row in List(doc.RootElement, "wall_inlets"))
            {
                int sheet = GetInt(row, "sheet") ?? 0;
                InstallationInfo info = new() { Key = Get(row, "key"), Sheet = sheet, Title = Get(row, "title"),
                    Kind = Get(row, "kind"), InstalledOn = "стена здания", PageImage = Get(row, "сtlg_page"),
                    Source = $"{album}, лист {sheet}", Note = string.Join("\n", GetList(row, "notes")) };
                foreach (JsonElement part in List(row, "rows"))
                    info.Rows.Add(new InstallationRow { Pos = Get(part, "pos"),
                        Designation = Get(part, "designation"), Name = Get(part, "name"), Qty = GetNum(part, "qty_num"),
                        Unit = Get(part, "unit"), MassKg = GetNum(part, "mass_kg"), Note = Get(part, "note") });
                r.Installations[info.Key] = info;
                // All three integers must be present for the inlet to be selectable by
                // WallEntryKey, though it is still stored in Installations.
                if (GetInt(row, "cores") is int cores && GetInt(row, "section_from_mm2") is int fromMm2 &&
                    GetInt(row, "section_to_mm2") is int toMm2)
                    r.WallEntries.Add((cores, fromMm2, toMm2, info.Key, Get(row, "entry_variant")));
                string cable = Get(row, "cable_entry");
                if (cable.Length > 0)
                {
                    string label = Get(row, "label");
                    r.CableEntries.Add((cable, info.Key, label.Length > 0 ? label : info.Title));
                }
                string ground = Get(row, "entry_ground");
                // An inlet can be both a cable entry and an entry grounding option, and each label
                // falls back to the title.
                if (ground.Length > 0)
                {
                    string label = Get(row, "label");
                    r.EntryGrounds.Add((ground, info.Key, label.Length > 0 ? label : info.Title));
                    // Spacing is converted from mm to m only when it is positive; for example,
                    // 2500 becomes 2.5.
                    if (GetNum(row, "spacing_mm") is double mm && mm > 0)
                        r.EntryGroundSpacingM[ground] = mm / 1000;
                }
            }
        }

        // Марки СИП из каталога кабелей.
        string cableCatalogPath = Path.Combine(referenceDir, "data", "cable-catalog.json");
        // If this file exists it must contain the SIP property, or GetProperty throws.
        if (File.Exists(cableCatalogPath)) using (JsonDocument cables = Read(cableCatalogPath))
            foreach (JsonElement row in List(cables.RootElement.GetProperty("СИП"), "rows"))
            {
                string mark = Get(row, "id");
                // Ids that do not fit the cores-by-section pattern, with an optional auxiliary
                // part, are skipped. The main core count is a single digit.
                Match m = Regex.Match(mark, @"^(\d)х(\d+)(?:\+(\d)х(\d+))?$");
                if (!m.Success) continue;
                CultureInfo c = CultureInfo.InvariantCulture;
                // Example: a mark of four 50 mm² cores plus one 25 mm² core gives MainCores 4,
                // Section 50, AuxCores 1 and AuxSection 25. Without the auxiliary part, both
                // auxiliary fields are 0. A missing diameter or mass becomes 0.
                r.SipMarks.Add(new SipMark { Mark = mark.Replace('x', 'х'),
                    MainCores = int.Parse(m.Groups[1].Value, c), Section = int.Parse(m.Groups[2].Value, c),
                    AuxCores = m.Groups[3].Success ? int.Parse(m.Groups[3].Value, c) : 0,
                    AuxSection = m.Groups[4].Success ? int.Parse(m.Groups[4].Value, c) : 0,
                    OuterDiameterMm = GetNum(row, "od_mm") ?? 0, MassKgPerKm = GetNum(row, "mass_kg_per_km") ?? 0 });
            }

        // Узел учёта: эталонные позиции и комплекты.
        string meterPath = Path.Combine(referenceDir, "podvody_vl_vli", "uzel_ucheta_sostav.json");
        if (File.Exists(meterPath)) using (var doc = Read(meterPath))
        {
            // Parts and sets are each read only when present as JSON objects.
            if (doc.RootElement.TryGetProperty("parts", out var parts) && parts.ValueKind == JsonValueKind.Object)
                foreach (JsonProperty part in parts.EnumerateObject())
                    r.MeterParts[part.Name] = new InstallationRow { Designation = Get(part.Value, "designation"),
                        Name = Get(part.Value, "name"), Unit = Get(part.Value, "unit"),
                        MassKg = GetNum(part.Value, "mass_kg"), Note = Get(part.Value, "note") };
            if (doc.RootElement.TryGetProperty("sets", out var sets) && sets.ValueKind == JsonValueKind.Object)
                foreach (JsonProperty set in sets.EnumerateObject())
                {
                    var counts = new Dictionary<string, double>(StringComparer.Ordinal);
                    // Only numeric counts are kept; other values are dropped silently.
                    if (set.Value.TryGetProperty("items", out var items) && items.ValueKind == JsonValueKind.Object)
                        foreach (JsonProperty it in items.EnumerateObject())
                            if (it.Value.ValueKind == JsonValueKind.Number) counts[it.Name] = it.Value.GetDouble();
                    // The set's source field is stored as the first tuple element.
                    r.MeterSets[set.Name] = (Get(set.Value, "source"), counts);
                }
        }

        // Таблицы стрел провисания и стрела ответвления.
        string sagsPath = Path.Combine(referenceDir, "data", "tablitsy_stray_provisaniya.json");
        if (File.Exists(sagsPath)) using (var doc = Read(sagsPath))
        {
            foreach (JsonElement root in List(doc.RootElement, "tables"))
            {
                // SingleCircuit is true when the records field equals the same label Sag reports
                // for single-circuit lookups. Missing numbers default to 0.
                SagTable table = new() { Table = GetInt(root, "table") ?? 0, Sheet = GetInt(root, "sheet") ?? 0,
                    Section = GetInt(root, "section") ?? 0, IceRegion = Get(root, "prim_z_l"), SingleCircuit = Get(root, "records") == "СИП без нулевой",
                    TemperaturesC = List(root, "temps_c").Select(v => v.GetDouble()).ToArray() };
                foreach (JsonElement row in List(root, "rows"))
                {
                    double? span = GetNum(row, "x_m");
                    // Rows without a numeric span are dropped. Ice sag stays null when absent.
                    if (span is double value) table.Rows.Add((value, List(row, "z_n_m").Select(v => v.GetDouble()).ToArray(), GetNum(row, "f_n_m")));
                }
                // Sag relies on this ascending order to find its first and last spans and its
                // bracketing pair.
                table.Rows.Sort((x, y) => x.X.CompareTo(y.X));
                table.Flags.AddRange(GetList(root, "flags"));
                // A table is kept only if it has rows and every row's sag count equals the
                // temperature count; otherwise it is discarded silently.
                if (table.Rows.Count > 0 && table.Rows.All(x => x.Z.Length == table.TemperaturesC.Length)) r.SagTables.Add(table);
            }
            // The branch sag is optional. BranchSagM stays null when the object lacks a numeric
            // value.
            if (doc.RootElement.TryGetProperty("растяжка", out var branchSag) && branchSag.ValueKind == JsonValueKind.Object)
            {
                r.BranchSagM = GetNum(branchSag, "z_n_m");
                r.BranchSagSource = Get(branchSag, "source");
                r.BranchSagWires.AddRange(GetList(branchSag, "wires"));
            }
        }

        // Климатические карты.
        string mapsPath = Path.Combine(referenceDir, "izdeliya_setej_transformatornyh_podstancij", "maps_fonari.json");
        if (File.Exists(mapsPath)) using (var doc = Read(mapsPath))
            foreach (JsonElement row in List(doc.RootElement, "climate_maps"))
            {
                // The publisher is read from the document root and is the same for every map.
                var map = new ClimateMap { Key = Get(row, "key"), Button = Get(row, "button"), Appendix = Get(row, "appendix"),
                    Title = Get(row, "title"), UsedFor = Get(row, "used_for"), Url = Get(row, "url"),
                    Publisher= Get(doc.RootElement, "publisher") };
                map.Legend.AddRange(GetList(row, "legend"));
                // Directories are stripped from the source path. FilePath is set only when that
                // file exists under climate_maps in the root.
                string file = Path.GetFileName(Get(row, "source"));
                if (file.Length > 0 && File.Exists(Path.Combine(referenceDir, "climate_maps", file)))
                    map.FilePath = Path.Combine(referenceDir, "climate_maps", file);
                // Only maps whose link starts with a fixed prefix, compared case-insensitively,
                // are added; the rest are dropped.
                if (map.Url.StartsWith("https://altep.ru/", StringComparison.OrdinalIgnoreCase)) r.ClimateMaps.Add(map);
            }

        // Трансформаторы (необязательно: без файла справочник грузится без них).
        string transformersPath = Path.Combine(referenceDir, "katalog_trans_fonari", "trans_fonari.json");
        if (File.Exists(transformersPath)) using (var doc = Read(transformersPath))
        {
            // Tracks keys already used, so that each stored transformer has a distinct Key.
            var keys = new HashSet<string>(StringComparer.Ordinal);
            // The root of this file must be a JSON array.
            foreach (JsonElement s in doc.RootElement.EnumerateArray())
            {
                var tinfo = new TransformerInfo
                {
                    Series = Get(s, "series"), Type = Get(s, "type"),
                    SnKva = GetNum(s, "sn_kva") ?? 0, U1Kv = GetNum(s, "u1_kv") ?? 0,
                    U2Kv = GetNum(s, "u2_kv") ?? 0, UkPercent = GetNum(s, "uk_percent") ?? 0,
                    PkW = GetNum(s, "pk_w"), P0W = GetNum(s, "p0_w"),
                    Connection = Get(s, "connection"), Insulation = Get(s, "insulation"),
                    Source = Get(s, "source"), Checked = GetBool(s, "checked"),
                    Execution = Get(s, "execution"), Note = Get(s, "note"),
                    PkRefTempC = GetNum(s, "pk_ref_temp_c"), MassKg = GetNum(s, "mass_kg"),
                    OilMassKg = GetNum(s, "oil_mass_kg"),
                };
                if (s.TryGetProperty("dims", out var dims) && dims.ValueKind == JsonValueKind.Object)
                    foreach (JsonProperty dim in dims.EnumerateObject())
                        if (dim.Value.ValueKind == JsonValueKind.Number) tinfo.Dims[dim.Name] = dim.Value.GetDouble();
                if (s.TryGetProperty("on_sheet", out var onSheet) && onSheet.ValueKind == JsonValueKind.Object)
                    foreach (JsonProperty dim in onSheet.EnumerateObject())
                        if (dim.Value.ValueKind == JsonValueKind.Number) tinfo.OnSheet[dim.Name] = dim.Value.GetDouble();
                // Page numbers are truncated to int, and Row stays null unless exactly four
                // numbers are given.
                if (s.TryGetProperty("sheets", out var sheets) && sheets.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement sheet in sheets.EnumerateArray())
                        tinfo.Sheets.Add(new TransformerSheet { What = Get(sheet, "what"), Catalog = Get(sheet, "catalog"),
                            Page = (int)(GetNum(sheet, "page") ?? 0), Row = GetFour(sheet, "row") });
                if (s.TryGetProperty("picture", out var picture) && picture.ValueKind == JsonValueKind.Object)
                    tinfo.Picture = new TransformerSheet { What = "Изображение", Catalog = Get(picture, "catalog"),
                        Page = (int)(GetNum(picture, "page") ?? 0), Row = GetFour(picture, "frame") };
                // The base key joins type and connection with a newline.
                tinfo.Key = tinfo.Type + "\n" + tinfo.Connection;
                // On a key collision, a transformer is skipped if one with the same type,
                // connection, impedance and both losses was already stored. Otherwise the
                // load-loss watts are appended to the key. If even that key is taken, the record
                // is skipped.
                if (!keys.Add(tinfo.Key))
                {
                    if (r.Transformers.Any(t => t.Type == tinfo.Type && t.Connection == tinfo.Connection &&
                        t.UkPercent == tinfo.UkPercent && t.PkW == tinfo.PkW && t.P0W == tinfo.P0W)) continue;
                    tinfo.Key += $" ({tinfo.PkW} Вт)";
                    if (!keys.Add(tinfo.Key)) continue;
                }
                r.Transformers.Add(tinfo);
            }
        }

        // Optional files that were absent leave their collections empty and their nullable
        // properties null.
        return r;
    }

    /// <summary>Опора по коду типа, числу цепей и коду стойки — без дополнительного исполнения.</summary>
    public SupportInfo? FindSupport(string typeCode, int circuits, string postCode) =>
        Supports.Values.FirstOrDefault(s => s.TypeCode == typeCode && s.Circuits == circuits &&
            s.PostCode == postCode && s.Extra == null);

    /// <summary>
    /// Each wind region name maps to an array of values, one per ice region. Non-numeric cells
    /// become null so positions stay aligned with Regions. A row without by_wind throws.
    /// </summary>
    static void ReadSpanRow(JsonElement row, SpanRow spanRow)
    {
        JsonElement byWind = row.GetProperty("by_wind");
        foreach (JsonProperty wind in byWind.EnumerateObject())
            spanRow.ByWind[wind.Name] = wind.Value.EnumerateArray()
                .Select(v => v.ValueKind == JsonValueKind.Number ? (double?)v.GetDouble() : null)
                .ToArray();
    }

    static int SectionOf(string mark)
    {
        // If no separator is found, i is −1 and the whole text is parsed. int.Parse uses the
        // current culture and throws on any non-numeric remainder.
        int i = mark.LastIndexOfAny(new[] { 'x', 'х' });
        return int.Parse(mark.Substring(i + 1).Trim());
    }

    static JsonDocument Read(string path)
    {
        // Gives the required files a clear error naming the path, instead of a bare I/O exception.
        if (!File.Exists(path)) throw new FileNotFoundException("Нет файла справочника: " + path, path);
        // The whole file is read into memory, and trailing commas are tolerated. Callers dispose
        // the document with using.
        return JsonDocument.Parse(File.ReadAllText(path),
            new JsonDocumentOptions { AllowTrailingCommas = true });
    }

    /// <summary>
    /// Missing or non-text values become an empty string, so callers can test Length instead of
    /// null.
    /// </summary>
    static string Get(JsonElement e, string name) => GetStr(e, name) ?? "";

    static string? GetStr(JsonElement e, string name)
    {
        if (!e.TryGetProperty(name, out var v)) return null;
        // Numbers come back as their raw JSON text; for example, 12.50 stays "12.50". Booleans,
        // objects, arrays and null give null.
        return v.ValueKind switch
        {
            JsonValueKind.String => v.GetString(),
            JsonValueKind.Number => v.GetRawText(),
            _ => null,
        };
    }

    /// <summary>
    /// The value is rounded with Math.Round's default to-even midpoint, so 2.5 becomes 2, 3.5
    /// becomes 4 and 3.6 becomes 4. Non-numbers give null.
    /// </summary>
    static int? GetInt(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? (int?)Math.Round(v.GetDouble()) : null;

    /// <summary>
    /// Numeric strings are not parsed; only JSON numbers count.
    /// </summary>
    static double? GetNum(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : null;

    /// <summary>
    /// Only a literal JSON true counts; a missing property, false or the text "true" all give
    /// false.
    /// </summary>
    static bool GetBool(JsonElement e, string name) =>
        e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;

    /// <summary>Массив ровно из четырёх чисел — или null.</summary>
    static double[]? GetFour(JsonElement e, string name)
    {
        if (!e.TryGetProperty(name, out var v) || v.ValueKind != JsonValueKind.Array) return null;
        // Non-numbers are dropped before counting, so [1, "a", 2, 3, 4] still yields four values.
        var values = v.EnumerateArray().Where(x => x.ValueKind == JsonValueKind.Number).Select(x => x.GetDouble()).ToArray();
        return values.Length == 4 ? values : null;
    }

    /// <summary>Одно значение или массив — всегда как последовательность элементов.</summary>
    static IEnumerable<JsonElement> List(JsonElement e, string name)
    {
        if (!e.TryGetProperty(name, out var v)) return Enumerable.Empty<JsonElement>();
        // The array is copied into a list so the result does not depend on later enumeration of
        // the element.
        if (v.ValueKind == JsonValueKind.Array) return v.EnumerateArray().ToList();
        // Explicit null is treated like a missing property.
        if (v.ValueKind == JsonValueKind.Null || v.ValueKind == JsonValueKind.Undefined) return Enumerable.Empty<JsonElement>();
        // A single scalar or object is wrapped as a one-element sequence.
        return new[] { v };
    }

    /// <summary>
    /// Non-string elements are dropped, so a mixed array yields only its strings.
    /// </summary>
    static IEnumerable<string> GetList(JsonElement e, string name) =>
        List(e, name).Where(v => v.ValueKind == JsonValueKind.String).Select(v => v.GetString()!);
}
