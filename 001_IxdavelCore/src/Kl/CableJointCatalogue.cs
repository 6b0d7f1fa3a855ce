using System.Linq;

namespace Ixdavel.Core.Kl;

/// <summary>One joint mark in the compatibility catalogue.</summary>
public sealed class JointMark
{
    public string Id { get; set; } = "";
    public string Mark { get; set; } = "";
    public string Maker { get; set; } = "";
    public string Kind { get; set; } = "";
    public int VoltageKv { get; set; }
    public int Cores { get; set; }
    /// <summary>Section range as given; a mark for one size has min = max.</summary>
    public int SectionMinMm2 { get; set; }
    public int SectionMaxMm2 { get; set; }
    /// <summary>Insulations the joint is made for.</summary>
    public string[] Insulation { get; set; } = System.Array.Empty<string>();
    /// <summary>Sections the joint takes.</summary>
    public int[] SectionsMm2 { get; set; } = System.Array.Empty<int>();
    /// <summary>«любая» fits any cable, «бронированная ВН» armoured ones, anything else unarmoured ones.</summary>
    public string Armour { get; set; } = "любая";
    public string Screen { get; set; } = "";
    /// <summary>Empty means any place.</summary>
    public string Mount { get; set; } = "";
    public int Phases { get; set; } = 1;
    public string Standard { get; set; } = "";
    public string SpecName { get; set; } = "";
    public string Origin { get; set; } = "";
    public string Source { get; set; } = "";

    /// <summary>True when the joint may be mounted at the place; an empty Mount fits any place.</summary>
    public bool MountsAt(string place) =>
        Mount.Length == 0 || Mount.IndexOf(place, System.StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>
    /// Insulation names of the cable the joint's insulation list is compared with.
    /// </summary>
    public static string[] InsulationOf(CableMark cable) =>
        cable.Insulation.IndexOf(KlDocuments.Tu, System.StringComparison.OrdinalIgnoreCase) >= 0
            ? new[] { Kl.Materials.IsXlpeGost }
            : !cable.Xlpe
                ? new[] { cable.Insulation }
                : cable.VoltageKv > 1
                    ? new[] { Kl.Materials.IsXlpe }
                    : new[] { Kl.Materials.IsXlpe, Kl.Materials.IsXlpeGost };

    /// <summary>
    /// Whether this joint matches the cable: voltage, insulation, core count, section, armour and screen.
    /// </summary>
    public bool Fits(CableMark cable, int cores, int sectionMm2, out string reason)
    {
        reason = "";
        // Checks run in a fixed order and stop at the first mismatch, so the reason names only one
        // mismatch.
        if (VoltageKv != cable.VoltageKv)
        {
            reason = string.Format("не на {0} кВ (кабель {1} кВ)", VoltageKv, cable.VoltageKv);
            return false;
        }
        if (!Insulation.Intersect(InsulationOf(cable), System.StringComparer.OrdinalIgnoreCase).Any())
        {
            reason = string.Format("изоляция {0}: муфта на {1}",
                cable.Insulation, string.Join("/", Insulation));
            return false;
        }
        if (Cores != cores)
        {
            reason = string.Format("{0} жил (цепь {1} жил)", Cores, cores);
            return false;
        }
        // Membership is tested against the explicit list, not the min..max range, which appears
        // only in the message.
        if (!SectionsMm2.Contains(sectionMm2))
        {
            reason = string.Format("сечение {0}–{1} мм² (цепь {2})", SectionMinMm2, SectionMaxMm2, sectionMm2);
            return false;
        }
        // Any value other than the two named ones demands an unarmoured cable.
        if (Armour != "любая" && (Armour == "бронированная ВН") != cable.Armoured)
        {
            reason = "броня муфты не та: " + Armour;
            return false;
        }
        // Any non-empty Screen text requires a screened cable; an unscreened joint still fits a
        // screened cable.
        if (Screen.Length > 0 && !cable.Screen)
        {
            reason = "медный экран адресован экранированному кабелю";
            return false;
        }
        return true;
    }
}

/// <summary>A joint maker with the standard his joints are delivered under.</summary>
public sealed class JointMaker
{
    public string Key { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>Delivery standard or ТУ of the maker's joints.</summary>
    public string Standard { get; set; } = "";
}
