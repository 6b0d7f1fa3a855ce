using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ixdavel.Acad;

/// <summary>
/// Справочник узлов учёта: стандартные первичные токи трансформаторов тока и счётчики (прямого
/// включения и через ТТ). Читается из раздела «Metering» файла справочника схем; нет файла или
/// раздела — справочник пуст.
/// </summary>
public sealed class MeteringReference
{
    /// <summary>Стандартные первичные токи ТТ, А.</summary>
    public List<double> PrimaryA { get; } = new();

    /// <summary>Счётчики: тип и признак включения через ТТ.</summary>
    public List<(string Type, bool ViaCt)> Meters { get; } = new();

    /// <summary>Типы счётчиков для включения через ТТ (<paramref name="viaCt"/>) или прямого.</summary>
    public IEnumerable<string> MetersFor(bool viaCt) => Meters.Where(m => m.ViaCt == viaCt).Select(m => m.Type);

    /// <summary>Коэффициент трансформации «первичный/вторичный».</summary>
    public static string Ratio(string primary, string secondary) => (primary ?? "").Trim() + "/" + (secondary ?? "").Trim();

    /// <summary>Части коэффициента трансформации «100/5»: (первичный, вторичный); без «/» вторичный пуст.</summary>
    public static (string Primary, string Secondary) Split(string ratio)
    {
        var t = (ratio ?? "").Trim();
        int at = t.IndexOf('/');
        return at < 0 ? (t, "") : (t.Substring(0, at).Trim(), t.Substring(at + 1).Trim());
    }

    public static MeteringReference Load(string path)
    {
        var r = new MeteringReference();
        if (!File.Exists(path)) return r;
        using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
        if (!doc.RootElement.TryGetProperty("Metering", out var m) || m.ValueKind != JsonValueKind.Object) return r;
        if (m.TryGetProperty("PrimaryA", out var p) && p.ValueKind == JsonValueKind.Array)
            foreach (var e in p.EnumerateArray()) if (e.ValueKind == JsonValueKind.Number) r.PrimaryA.Add(e.GetDouble());
        if (m.TryGetProperty("Meters", out var ms) && ms.ValueKind == JsonValueKind.Array)
            foreach (var e in ms.EnumerateArray())
                r.Meters.Add((e.TryGetProperty("Type", out var t) ? t.GetString() ?? "" : "",
                    e.TryGetProperty("ViaCt", out var v) && v.ValueKind == JsonValueKind.True));
        return r;
    }
}

/// <summary>
/// Размеры условных графических обозначений однолинейной схемы, мм (по имени), и код обозначения
/// трансформатора. Читается из раздела «Ugo» файла справочника схем; недостающие размеры берутся
/// по умолчанию.
/// </summary>
public sealed class UgoReference : Dictionary<string, double>
{
    public UgoReference() : base(StringComparer.Ordinal) { }

    public string CodeTransformer { get; set; } = "T";
    public string MeterText { get; set; } = "Wh";

    double Get(string name, double fallback) => TryGetValue(name, out var v) ? v : fallback;

    public double ModuleMm => Get(nameof(ModuleMm), 2.0);
    public double DeviceSlotMm => Get(nameof(DeviceSlotMm), 10.0);
    public double ContactFixed => Get(nameof(ContactFixed), 2.0);
    public double ContactProjection => Get(nameof(ContactProjection), 2.0);
    public double ContactDeviation => Get(nameof(ContactDeviation), 1.0);
    public double ArrowAngleDeg => Get(nameof(ArrowAngleDeg), 30.0);
    public double ArrowLengthMm => Get(nameof(ArrowLengthMm), 3.0);
    public double FuseLengthMm => Get(nameof(FuseLengthMm), 10.0);
    public double FuseWidthMm => Get(nameof(FuseWidthMm), 4.0);
    public double MeterHeightMm => Get(nameof(MeterHeightMm), 10.0);
    public double MeterWidthMm => Get(nameof(MeterWidthMm), 15.0);
    public double MeterTopMm => Get(nameof(MeterTopMm), 3.0);
    public double WindingDiameterMm => Get(nameof(WindingDiameterMm), 10.0);
    public double LineWidthMm => Get(nameof(LineWidthMm), 0.5);
    public double BusWidthMm => Get(nameof(BusWidthMm), 1.0);

    public static UgoReference Load(string path)
    {
        var r = new UgoReference();
        if (!File.Exists(path)) return r;
        using var doc = JsonDocument.Parse(File.ReadAllText(path), new JsonDocumentOptions { AllowTrailingCommas = true });
        if (!doc.RootElement.TryGetProperty("Ugo", out var u) || u.ValueKind != JsonValueKind.Object) return r;
        foreach (var e in u.EnumerateObject())
        {
            if (e.Value.ValueKind == JsonValueKind.Number) r[e.Name] = e.Value.GetDouble();
            else if (e.Name == nameof(CodeTransformer)) r.CodeTransformer = e.Value.GetString() ?? r.CodeTransformer;
            else if (e.Name == nameof(MeterText)) r.MeterText = e.Value.GetString() ?? r.MeterText;
        }
        return r;
    }
}
