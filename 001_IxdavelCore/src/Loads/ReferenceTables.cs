/*
 * Loads optional JSON reference tables from a directory and answers lookups on them. Load fills
 * the SP and STP row lists and the wire span tables, and any missing file leaves its list empty.
 * Span lookups find a row by core count and section, then pick the column at the position of the
 * ice region in ReferenceData.Regions. HouseDefaults uses the loaded rows to fill in empty layout
 * choices on residential consumers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Ixdavel.Core.Reference;

namespace Ixdavel.Core.Loads
{
    /// <summary>
    /// Пользовательские справочники нагрузок: типовые планировки СТП/СП и
    /// допустимые длины пролётов воздушных линий. Справочных файлов может не быть —
    /// тогда возвращаются пустые коллекции; проект всё же открывается.
    /// </summary>
    public sealed class ReferenceTables
    {
        /// <summary>
        /// Rows from sp/sp71.json and sp/sp72.json; only Load writes them, and SpRows chooses
        /// between them.
        /// </summary>
        readonly List<TableRow> _sp71 = new List<TableRow>();
        readonly List<TableRow> _sp72 = new List<TableRow>();

        public string Sp71Title { get; private set; } = "";
        public string Sp72Title { get; private set; } = "";

        /// <summary>Типовые планировки СТП.</summary>
        public List<TableRow> StpRows { get; } = new List<TableRow>();

        /// <summary>
        /// Service-line span limits: each entry holds a core count, a section and one allowed span
        /// per ice-region column.
        /// </summary>
        public List<(int Cores, int Section, double[] BySlash)> ServiceWires { get; } = new();
        /// <summary>
        /// Source label appended to warnings; it stays empty when wires.json is absent.
        /// </summary>
        public string ServiceSource { get; private set; } = "";

        /// <summary>
        /// Branch span limits with the same layout as ServiceWires, taken from rows of kind
        /// "branch".
        /// </summary>
        public List<(int Cores, int Section, double[] BySlash)> BranchWires { get; } = new();

        /// <summary>Допустимый габарит ветви: по числу жил и сечению, по колонке зоны гололёда.
        /// null — для этого региона/сечения в справочнике нет.</summary>
        public double? BranchMaxSpanM(int cores, int section, string iceRegion)
        {
            // Without a region no column can be chosen.
            if (iceRegion == null)
                return null;
            int r = Array.IndexOf(ReferenceData.Regions, iceRegion);
            // When nothing matches, FirstOrDefault returns the default tuple, whose BySlash is
            // null, and the next line turns that into null.
            var row = BranchWires.FirstOrDefault(w => w.Cores == cores && w.Section == section);
            return r >= 0 && row.BySlash != null && r < row.BySlash.Length ? row.BySlash[r] : null;
        }

        /// <summary>Сечения ВЛ из справочника, по возрастанию.</summary>
        public List<int> ServiceSections =>
            ServiceWires.Select(w => w.Section).Distinct().OrderBy(d => d).ToList();

        /// <summary>Строки справочника СП для заданной степени.</summary>
        public IReadOnlyList<TableRow> SpRows(string degree) =>
            degree == "71" ? _sp72 : _sp71;

        /// <summary>Допустимый габарит ВЛ: по числу жил и сечению,
        /// по колонке зоны гололёда проекта. null — для этого сечения в справочнике нет.</summary>
        public double? ServiceMaxSpanM(int cores, int section, string iceRegion)
        {
            if (iceRegion == null)
                return null;
            int r = Array.IndexOf(ReferenceData.Regions, iceRegion);
            var row = ServiceWires.FirstOrDefault(w => w.Cores == cores && w.Section == section);
            return r >= 0 && row.BySlash != null && r < row.BySlash.Length ? row.BySlash[r] : null;
        }

        public string ServiceWarning(Consumer c, string iceRegion)
        {
            // Nothing is checked unless length, section and region are all set.
            if (c.ServiceLengthM is not double L || c.ServiceSection is not int sec || iceRegion is null)
                return null;
            int r = Array.IndexOf(ReferenceData.Regions, iceRegion);
            // Three-phase consumers are looked up as 4-core wire, all others as 2-core.
            int cores = c.Phases == 3 ? 4 : 2;
            var row = ServiceWires.FirstOrDefault(w => w.Cores == cores && w.Section == sec);
            if (r < 0 || row.BySlash == null || r >= row.BySlash.Length)
                return null;
            double lim = row.BySlash[r];
            // A 0.005 m tolerance absorbs rounding: a 40.01 m line against a 40 m limit gives a
            // warning, while 40.004 m does not.
            return L > lim + 0.005
                ? string.Format("ВЛ: длина {0} м превышает допустимый габарит {1} м " +
                  "(параметры: {2}-ж × {3} мм², зона: {4}). {5}.",
                  L.ToString("0.##", CultureInfo.GetCultureInfo("ru")),
                  lim.ToString("0.##", CultureInfo.GetCultureInfo("ru")),
                  cores, sec, iceRegion, ServiceSource)
                : null;
        }

        /// <summary>Заполнение строки из планировки — только для жилого объекта.</summary>
        public Consumer HouseDefaults(Consumer c, string stpRow = null, string spRow = null)
        {
            // Only houses and apartment buildings get defaults; any other consumer is returned
            // untouched.
            if (c.Kind != ConsumerKind.House && c.Kind != ConsumerKind.ApartmentBuilding)
                return c;
            // Records whether anything was filled, so that RowDefault is set only in that case.
            bool filled = false;
            if (c.StpRow.Length == 0 && StpRows.Count > 0)
            {
                // An empty STP choice takes the requested key when that key exists, and otherwise
                // the first row.
                c.StpRow = StpRows.Any(d => d.Key == stpRow) ? stpRow : StpRows[0].Key;
                filled = true;
            }
            if (c.SpRow.Length == 0 && _sp71.Count > 0)
            {
                // An empty or "71" degree becomes "72".
                if (c.SpDegree.Length == 0 || c.SpDegree == "71")
                    c.SpDegree = "72";
                // After the step above the degree is never "71", so SpRows returns _sp71; that
                // list was just checked to be non-empty, so indexing [0] cannot fail.
                c.SpRow = SpRows(c.SpDegree).Any(d => d.Key == spRow) ? spRow : SpRows(c.SpDegree)[0].Key;
                filled = true;
            }
            if (filled)
                c.RowDefault = true;
            return c;
        }

        /// <summary>Чтение справочников из каталога; отсутствующий файл пропускается.</summary>
        public static ReferenceTables Load(string referenceDir)
        {
            var t = new ReferenceTables();

            // Reads one row file. A file without a top-level "rows" array makes GetProperty throw.
            void ReadRows(string relPath, List<TableRow> rows, Action<string> title = null)
            {
                string path = Path.Combine(referenceDir, relPath);
                if (!File.Exists(path))
                    return;
                using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    if (title != null && doc.RootElement.TryGetProperty("title", out var titleElement))
                        title(titleElement.GetString() ?? "");
                    foreach (var row in doc.RootElement.GetProperty("rows").EnumerateArray())
                    {
                        // The label joins type and name, skipping empty parts, and puts the code
                        // in front with a dash when there is one.
                        string text = string.Join(" ", new[] { Str(row, "type"), Str(row, "name") }.Where(s => s.Length > 0));
                        string code = Str(row, "code");
                        var item = new TableRow { Key = Str(row, "id"), Label = code.Length > 0 ? code + " — " + text : text };
                        // First is set only when the first entry of values is a number.
                        if (row.TryGetProperty("values", out var values) && values.GetArrayLength() > 0
                            && values[0].ValueKind == JsonValueKind.Number)
                            item.First = values[0].GetDouble();
                        rows.Add(item);
                    }
                }
            }

            ReadRows(Path.Combine("sp", "sp71.json"), t._sp71, s => t.Sp71Title = s);
            ReadRows(Path.Combine("sp", "sp72.json"), t._sp72, s => t.Sp72Title = s);
            ReadRows(Path.Combine("stp", "stp.json"), t.StpRows);

            string wiresPath = Path.Combine(referenceDir, "loads", "wires.json");
            if (File.Exists(wiresPath))
            {
                using (var doc = JsonDocument.Parse(File.ReadAllText(wiresPath)))
                {
                    // The source label is set as soon as the file exists, even if none of its rows
                    // is usable.
                    t.ServiceSource = "Справочник допустимых пролётов ВЛ";
                    foreach (var row in doc.RootElement.GetProperty("rows").EnumerateArray())
                    {
                        string kind = row.GetProperty("kind").GetString() ?? "";
                        // Only "branch" and "service" rows are kept.
                        if (kind != "branch" && kind != "service")
                            continue;
                        // The mark gives cores and section separated by a Latin x, a Cyrillic х or
                        // ×; for example, "4х16" yields 4 cores and 16 mm². Marks without this
                        // pattern are skipped.
                        var m = Regex.Match(row.GetProperty("mark").GetString() ?? "", @"(\d+)\s*[xх×]\s*(\d+)");
                        if (!m.Success)
                            continue;
                        var list = kind == "branch" ? t.BranchWires : t.ServiceWires;
                        int cores = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                        int section = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                        // Spans are stored in file order, so their positions must follow the order
                        // of ReferenceData.Regions.
                        list.Add((cores, section, row.GetProperty("spans").EnumerateArray().Select(v => v.GetDouble()).ToArray()));
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Missing or non-string properties read as empty strings.
        /// </summary>
        static string Str(JsonElement row, string name) =>
            row.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
    }
}
