/*
 * Reads a JSON norms file into slope tables and answers queries from them. Load fills the vertical
 * limits, the depth columns in DepthsUpToM, one Run array per soil row, and the default settings.
 * Any section or field that is absent leaves the fallback string, zero or an empty array. Run
 * finds a soil row and returns the value of the first depth column that covers the depth. Default
 * and DefaultTitle build on Run through DefaultSoilRow, and neither gives table values until
 * Loaded holds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Text;
using System.IO;
using System.Text.Json;

namespace Ixdavel.Core.Kl;

/// <summary>
/// Крутизна откоса «1:n» по грунту и глубине, вертикальные пределы по материалам
/// и крутизна по умолчанию, читаемые из JSON-файла норм.
/// </summary>
public sealed class SlopeNorms {
	static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(CoreStringTable.f());
	/// <summary>
	/// Uses the same case-insensitive name match as Run, so DefaultTitle and Run pick the same row.
	/// </summary>
	bool IsDefaultRow((string Soil, double[] Run) r) => string.Equals(r.Soil, DefaultSoilRow, StringComparison.OrdinalIgnoreCase);
    public string Document { get; private set; } = CoreStringTable.C();
    public string VerticalSource { get; private set; } = CoreStringTable.C();
    public string SteepnessSource { get; private set; } = CoreStringTable.C();
	/// <summary>Материал → предельная высота вертикального откоса, м.</summary>
    public List<(string Soil, double Height)> VerticalLimits { get; } = new();
    public double[] DepthsUpToM { get; private set; } = System.Array.Empty<double>();
    public List<(string Soil, double[] Run)> Rows { get; } = new();
	public double DefaultVerticalUpToM { get; private set; }
    public string DefaultSoilRow { get; private set; } = CoreStringTable.C();
    public string DefaultSource { get; private set; } = CoreStringTable.C();
    public string VolumesNote { get; private set; } = CoreStringTable.C();
    /// <summary>
    /// Needs both the soil rows and the depth columns, because Run reads values by column index.
    /// </summary>
    public bool Loaded => Rows.Count > 0 && DepthsUpToM.Length > 0;
	/// <summary>
	/// A value of zero or less, which is what Default returns for vertical walls, shows the tA text
	/// instead of a number.
	/// </summary>
	public static string Text(double m) => m <= 0 ? CoreStringTable.tA() : CoreStringTable.Tz() + m.ToString(CoreStringTable.Db(), Ru);
    /// <summary>
    /// The smallest height over all materials, or 0 when no limits were loaded.
    /// </summary>
    public double VerticalAnySoilM => VerticalLimits.Count > 0 ? VerticalLimits.Min(x => x.Height) : 0;
    public double VerticalMaxM => VerticalLimits.Count > 0 ? VerticalLimits.Max(x => x.Height) : 0;
    public string VerticalLimitsText => string.Join(CoreStringTable.L(), VerticalLimits.Select(x => CoreStringTable.XD() + x.Height.ToString(CoreStringTable.Db(), Ru) + CoreStringTable.py() + x.Soil));
    /// <summary>1:n для грунта и глубины.</summary>
    public double? Run(string soil, double depthM) {
        // On a miss, FirstOrDefault on a value tuple gives a default tuple whose Run is null, and
        // the next line catches that.
        var row = Rows.FirstOrDefault(r => string.Equals(r.Soil, soil, StringComparison.OrdinalIgnoreCase));
        if (row.Run == null) return null;
        // The loop is bounded by both lengths, so a short row cannot index past its array.
        // Example: with columns {1.5, 3} and row {0, 0.5}, depth 2 passes 1.5 and returns 0.5.
        // Depth 1.5 returns 0 because of the 1e-9 tolerance.
        for (int i = 0; i < DepthsUpToM.Length && i < row.Run.Length; i++)
            if (depthM <= DepthsUpToM[i] + 1e-9) return row.Run[i];
        return null;	// глубже максимума колонок — предельного угла нет
    }

    /// Крутизна по умолчанию: до DefaultVerticalUpToM — вертикальные стенки,
    /// глубже — по строке грунта по умолчанию.
    public double? Default(double depthM, out string why) {
        // When nothing is loaded, the result is 0 with the fallback reason, which is the same
        // value as vertical walls.
        if (!Loaded) { why = CoreStringTable.C(); return 0; }
		// A DefaultVerticalUpToM of 0 skips the vertical case entirely.
		if (DefaultVerticalUpToM > 0 && depthM <= DefaultVerticalUpToM + 1e-9) {
            why = CoreStringTable.ta() + DefaultVerticalUpToM.ToString(CoreStringTable.Db(), Ru) + CoreStringTable.tB() + VerticalSource + CoreStringTable.tb();
            return 0;
        }
        var a = Run(DefaultSoilRow, depthM);
        // Null means the depth lies past the last column or the default row is missing. Max is
        // safe here because Loaded guarantees at least one column.
        if (a == null) { why = CoreStringTable.tC() + DepthsUpToM.Max().ToString(CoreStringTable.Db(), Ru) + CoreStringTable.tc(); return null; }
        // The vertical-limit prefix appears only when such a limit is set.
        why = (DefaultVerticalUpToM > 0 ? CoreStringTable.tD() + DefaultVerticalUpToM.ToString(CoreStringTable.Db(), Ru) + CoreStringTable.td() : CoreStringTable.C()) + CoreStringTable.tE() + DefaultSoilRow + CoreStringTable.te() + SteepnessSource + CoreStringTable.tb();
        return a;
    }
    /// Подпись крутизны по умолчанию по строке грунта по умолчанию.
    public string DefaultTitle {
        get {
            if (!Loaded) return CoreStringTable.tF();
            var row = Rows.FirstOrDefault(r => IsDefaultRow(r));
            if (row.Run == null || row.Run.Length == 0) return CoreStringTable.tF();
            // The shallow part quotes the first column. Indexing [0] is safe after the Loaded and
            // length checks above.
            var shallow = Text(row.Run[0]) + CoreStringTable.tf() + DepthsUpToM[0].ToString(CoreStringTable.Db(), Ru) + CoreStringTable.gV();
            var deep = row.Run.Length > 1 && DepthsUpToM.Length > 1 ? CoreStringTable.tG() + Text(row.Run[1]) : CoreStringTable.C();
            return DefaultVerticalUpToM > 0
                ? CoreStringTable.tH() + DefaultVerticalUpToM.ToString(CoreStringTable.Db(), Ru) + CoreStringTable.th() + Text(Run(DefaultSoilRow, DefaultVerticalUpToM + 0.01) ?? 0)
                : CoreStringTable.tg() + shallow + deep;
        }
    }
    /// Все крутизны таблицы откоса, сгруппированные по значению 1:n.
    public List<(double Run, string Materials)> Choices() {
        var res = new List<(double Run, string Materials)>();
        if (!Loaded) return res;
        // Groups rows by their first-column run only, skips rows with no values, and orders the
        // groups from smallest to largest n.
        foreach (var g in Rows.Where(r => r.Run.Length > 0).GroupBy(r => r.Run[0]).OrderBy(g => g.Key))
            res.Add((g.Key, Text(g.Key) + CoreStringTable.tI() + string.Join(CoreStringTable.L(), g.Select(r => r.Soil.ToLower(Ru)))));
        return res;
    }

    public static SlopeNorms Load(string path) {
        var n = new SlopeNorms();
        // A missing file yields an empty instance whose Loaded is false.
        if (!File.Exists(path)) return n;
        // Trailing commas are accepted. Invalid JSON makes Parse throw a JsonException. The
        // document is disposed at the end of Load, after all values have been copied out.
        using var j = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
        var root = j.RootElement;
        // If the first key yields an empty Document, a second key is tried.
        n.Document = Str(root, CoreStringTable.rL()); if (n.Document.Length == 0) n.Document = Str(root, CoreStringTable.KR());
        if (root.TryGetProperty(CoreStringTable.ti(), out var v)) {
            n.VerticalSource = Str(v, CoreStringTable.CH());
			if (v.TryGetProperty(CoreStringTable.KL(), out var lim)) foreach (var c in lim.EnumerateArray()) n.VerticalLimits.Add((Str(c, CoreStringTable.SI()), Num(c, CoreStringTable.tJ())));
		}
        if (root.TryGetProperty(CoreStringTable.tj(), out var s)) {
            n.SteepnessSource = Str(s, CoreStringTable.CH());
            // GetDouble throws if an entry is not a number.
            if (s.TryGetProperty(CoreStringTable.tK(), out var d)) n.DepthsUpToM = d.EnumerateArray().Select(x => x.GetDouble()).ToArray();
            if (s.TryGetProperty(CoreStringTable.Ch(), out var rows)) foreach (var r in rows.EnumerateArray())
                n.Rows.Add((Str(r, CoreStringTable.SI()), r.TryGetProperty(CoreStringTable.tk(), out var rr) ? rr.EnumerateArray().Select(x => x.GetDouble()).ToArray() : System.Array.Empty<double>()));
			}
        if (root.TryGetProperty(CoreStringTable.tL(), out var t)) {
            n.DefaultVerticalUpToM = Num(t, CoreStringTable.tl()); n.DefaultSoilRow = Str(t, CoreStringTable.tM()); n.DefaultSource = Str(t, CoreStringTable.CH());
			}
        if (root.TryGetProperty(CoreStringTable.tm(), out var w)) n.VolumesNote = Str(w, CoreStringTable.ix());
		return n;
    }

    /// <summary>
    /// Returns the C() fallback when the property is missing or is not a string.
    /// </summary>
    internal static string Str(JsonElement o, string p) => o.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? CoreStringTable.C() : CoreStringTable.C();
    /// <summary>
    /// Returns 0 when the property is missing or is not a number.
    /// </summary>
    internal static double Num(JsonElement o, string p) => o.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : 0;
}
