using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Kl;

/// <summary>One nominal size of one mark; any of the three may be absent where the company did not print it.</summary>
public sealed class CableSize
{
    public int SectionMm2 { get; set; }
    public double? DiameterMm { get; set; }
    public double? MassKgPerKm { get; set; }
    /// <summary>строительная длина кабеля по выбранному каталогу; null — поставщик не дал.</summary>
    public double? ConstructionLengthM { get; set; }
    /// <summary>cores → diameter and mass, where the size list is fixed by core count.</summary>
    public Dictionary<int, (double? Diameter, double? Mass)> ByCores { get; } = new();
    public Dictionary<int, int> ScreenByCores { get; } = new();
}

public sealed class CableMark
{
    public string Mark { get; set; } = "";
    public string? Maker { get; set; }
    public string Standard { get; set; } = "";
    public string StandardSource { get; set; } = "";
    public string Material { get; set; } = "";
    public string Insulation { get; set; } = "";
    /// <summary>"" when unarmoured, else the armour code text.</summary>
    public string Armour { get; set; } = "";
    public string Sheath { get; set; } = "";
    /// <summary>Allowed core counts.</summary>
    public int[] CoresOptions { get; set; } = System.Array.Empty<int>();
    /// <summary>Typical core count for spec text.</summary>
    public int DefaultCores { get; set; } = 4;
    /// <summary>Source text for the bend-radius factor.</summary>
    public string BendRadiusSource { get; set; } = "";
    /// <summary>Minimum permissible bend radius = BendRadiusD × D.</summary>
    public double BendRadiusD { get; set; }
    public string? Note { get; set; }

    /// <summary>One nominal size per section this line buys; an empty list is a mark by identity alone.</summary>
    public List<CableSize> Sizes { get; } = new();

    /// <summary>The nominal size of one row, or null for a section this mark does not come in; where
    /// the company fixed the size list by core count, a row with an entry for the given core count
    /// comes back with that row's own diameter and mass rather than the generic ones.</summary>
    public CableSize? Size(int sectionMm2) =>
        Sizes.FirstOrDefault(b => b.SectionMm2 == sectionMm2);
    /// <summary>
    /// Returns the stored row itself when nothing needs filling, otherwise a new instance, so
    /// callers must not rely on getting the same object back.
    /// </summary>
    public CableSize? Size(int sectionMm2, int cores)
    {
        var b = Size(sectionMm2);
        if (b is null)
            return null;
        if (!b.ByCores.TryGetValue(cores, out (double? Diameter, double? Mass) specific))
        {
            // The length fallback applies only when the mark has a diameter table; otherwise the
            // stored size goes back unchanged.
            if (LengthByDiameter.Count != 0)
                return new CableSize
                {
                    SectionMm2 = b.SectionMm2,
                    DiameterMm = b.DiameterMm,
                    MassKgPerKm = b.MassKgPerKm,
                    ConstructionLengthM = b.ConstructionLengthM ?? LengthFor(b.DiameterMm),
                };
            return b;
        }
        // Values for a core count override the generic ones field by field; a null in the entry
        // keeps the generic value.
        double? diameter = specific.Diameter ?? b.DiameterMm;
        return new CableSize
        {
            SectionMm2 = b.SectionMm2,
            DiameterMm = diameter,
            MassKgPerKm = specific.Mass ?? b.MassKgPerKm,
            ConstructionLengthM = b.ConstructionLengthM ?? LengthFor(diameter),
        };
    }

    /// <summary>Construction length of the smallest tabulated diameter not below the given one.</summary>
    private double? LengthFor(double? diameterMm)
    {
        // With no diameter the length cannot be looked up, so it stays null.
        if (diameterMm is not double d)
            return null;
        // The 1e-9 tolerance keeps a diameter equal to a tabulated one from missing by rounding. A
        // 31.0 mm cable against rows 30 and 35 takes the length of 35; a diameter above every row
        // gives null.
        return LengthByDiameter
            .Where(x => x.DiameterMm + 1e-9 >= d)
            .OrderBy(x => x.DiameterMm)
            .Select(x => (double?)x.LengthM)
            .FirstOrDefault();
    }

    public string? SizesFrom { get; set; }
    public string SizesSource { get; set; } = "";

    public int VoltageKv { get; set; }
    public bool HighVoltage => VoltageKv > 1;
    /// <summary>A single-core high-voltage cable is laid as three, one per phase.</summary>
    public int PhaseCables(int cores) => HighVoltage && cores == 1 ? 3 : 1;
    /// <summary>Copper screen in the cable.</summary>
    public bool Screen { get; set; }

    public string? ElectricalFrom { get; set; }
    /// <summary>
    /// Only these two source values count as having electrical data; null or anything else is
    /// false.
    /// </summary>
    public bool HasElectrical => ElectricalFrom == KlDocuments.Gost || ElectricalFrom == KlDocuments.Tu;
    /// <summary>XLPE (сшитый полиэтилен) insulation.</summary>
    public bool Xlpe => Insulation.IndexOf("CSPE", System.StringComparison.OrdinalIgnoreCase) >= 0
        || Insulation.IndexOf("XLPE", System.StringComparison.OrdinalIgnoreCase) >= 0;
    /// <summary>Source for construction lengths taken from LengthByDiameter.</summary>
    public string ConstructionLengthSource { get; set; } = "";
    /// <summary>(diameter, nominal length) — source for a missing nominal construction length.</summary>
    public List<(double DiameterMm, double LengthM)> LengthByDiameter { get; } = new();

    /// <summary>
    /// An armour text starting with a dash counts as unarmoured, the same as an empty one.
    /// </summary>
    public bool Armoured => Armour.Length > 0 && !Armour.StartsWith("-", System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Text of a cable-specification row or sketch label at the given core count and section.
    /// </summary>
    public string Text(int cores, int sectionMm2)
    {
        // The screen section is printed only for high voltage and only where the size has an entry
        // for this core count. For example, 3 cores of 240 with a 25 screen at 10 kV print "Mark,
        // 3×240+25, 10 кВ".
        if (HighVoltage
            && Size(sectionMm2) is CableSize s
            && s.ScreenByCores.TryGetValue(cores, out int screened))
            return string.Format("{0}, {1}×{2}+{3}, {4} кВ", Mark, cores, sectionMm2, screened, VoltageKv);
        if (!HighVoltage)
            return string.Format("{0} {1}×{2}", Mark, cores, sectionMm2);
        return string.Format("{0} {1}×{2}, {3} кВ", Mark, cores, sectionMm2, VoltageKv);
    }

    /// <summary>Spec-cell text of the cable at the given core count and section.</summary>
    public string SpecName(int cores, int sectionMm2)
    {
        string mat = Material == KlMaterials.Tinned ? "/и" : Material == KlMaterials.Hot ? "/ф" : "";
        // Uses the same condition as Text, so a spec cell shows a screen only where a label would.
        string rows = HighVoltage
            && Size(sectionMm2) is CableSize s
            && s.ScreenByCores.TryGetValue(cores, out int screened)
            ? string.Format("жил {0}×{1}, медь {2}", cores, sectionMm2, screened)
            : string.Format("жил {0}×{1}", cores, sectionMm2);
        return Mark + " " + mat + (Armoured ? "-Б" : "") + " " + rows + ".";
    }

    /// <summary>
    /// The mark as the cable specification prints it: with its voltage where one is set, else as written.
    /// </summary>
    public string SpecMark => VoltageKv > 0
        ? Mark + "-" + VoltageKv + "к"
        : Mark;

    /// <summary>Minimum permissible bend radius, m =BendRadiusD × construction diameter. null where the size has no diameter.</summary>
    public double? MinBendRadiusM(int sectionMm2) =>
        Size(sectionMm2)?.DiameterMm is double d ? BendRadiusD * d / 1000 : null;
    /// <summary>
    /// Diameter here goes through the per-core lookup, so the radius may differ from the
    /// one-argument overload. With factor 15 and 40 mm it gives 0.6 m.
    /// </summary>
    public double? MinBendRadiusM(int sectionMm2, int cores) =>
        Size(sectionMm2, cores)?.DiameterMm is double d ? BendRadiusD * d / 1000 : null;
}
