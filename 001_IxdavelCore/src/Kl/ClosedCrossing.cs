/*
 * Holds the parameters of a closed crossing and its two pits, and converts them to and from one
 * line of text. ClosedCrossing.Serialize writes its fields in a fixed order, nesting each pit
 * through PitSize.Serialize. Parse splits the line on ';', reads each field by position and falls
 * back to a default when a field is missing or does not parse, handing the pit fields to
 * PitSize.Parse. Numbers are written and read with the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Kl;

/// <summary>Razmery kotlovana: dlina, shirina, glubina.</summary>
public sealed class PitSize
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly CultureInfo Ru = CultureInfo.GetCultureInfo(CoreStringTable.f());

    public double LengthM { get; set; }
    public double WidthM { get; set; }
    public double DepthM { get; set; }

    /// <summary>
    /// A pit counts as given only when all three sizes are positive; volume, text and serialized
    /// form depend on this.
    /// </summary>
    public bool Set => LengthM > 0 && WidthM > 0 && DepthM > 0;

    public double VolumeM3 => Set ? LengthM * WidthM * DepthM : 0;

    public string Text
        => Set
            ? LengthM.ToString(CoreStringTable.Nd(), Ru) + CoreStringTable.Pm() + WidthM.ToString(CoreStringTable.Nd(), Ru) + CoreStringTable.Pm()
              + DepthM.ToString(CoreStringTable.Nd(), Ru) + CoreStringTable.gV()
            : CoreStringTable.C();

    public string Serialize()
        => Set
            ? string.Join(CoreStringTable.PN(), new[] { LengthM, WidthM, DepthM }.Select(x => x.ToString(CoreStringTable.cN(), Inv)))
            : CoreStringTable.C();

    public static PitSize Parse(string text)
    {
        // Null text is treated as the table default. Only three 'x'-separated numbers, such as
        // 3x2x1.5, fill the pit; otherwise every size stays 0 and Set is false.
        var parts = (text ?? CoreStringTable.C()).Split('x');
        var pit = new PitSize();
        if (parts.Length == 3
            && double.TryParse(parts[0], NumberStyles.Float, Inv, out var length)
            && double.TryParse(parts[1], NumberStyles.Float, Inv, out var width)
            && double.TryParse(parts[2], NumberStyles.Float, Inv, out var depth))
        {
            pit.LengthM = length;
            pit.WidthM = width;
            pit.DepthM = depth;
        }
        return pit;
    }
}

/// <summary>Parametry zakrytogo perekhoda, khranimye odnoy strokoy.</summary>
public sealed class ClosedCrossing
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public string Method { get; set; } = CoreStringTable.PK();
    public double? DepthM { get; set; }
    public int Reserve { get; set; }
    public PitSize PitStart { get; set; } = new PitSize();
    public PitSize PitEnd { get; set; } = new PitSize();
    public int Cables { get; set; } = 1;
    public string ProfileId { get; set; } = CoreStringTable.C();

    public string Serialize()
        => string.Join(CoreStringTable.FS(), new[]
        {
            ClosedMethods.Normalize(Method),
            DepthM is { } depth && depth > 0 ? depth.ToString(CoreStringTable.cN(), Inv) : CoreStringTable.C(),
            Math.Max(0, Reserve).ToString(Inv),
            PitStart.Serialize(),
            PitEnd.Serialize(),
            Math.Max(1, Cables).ToString(Inv),
            new string(ProfileId.Where(char.IsLetterOrDigit).ToArray()),
        });

    public static ClosedCrossing? Parse(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        var parts = text.Split(';');
        var crossing = new ClosedCrossing { Method = ClosedMethods.Normalize(parts[0]) };
        crossing.DepthM = parts.Length > 1 && double.TryParse(parts[1], NumberStyles.Float, Inv, out var depth) && depth > 0
            ? depth
            : null;
        // NumberStyles.None accepts digits only, so a sign or spaces give 0, as does an explicit
        // 0.
        crossing.Reserve = parts.Length > 2 && int.TryParse(parts[2], NumberStyles.None, Inv, out var reserve) && reserve > 0
            ? reserve
            : 0;
        crossing.PitStart = PitSize.Parse(parts.Length > 3 ? parts[3] : CoreStringTable.C());
        crossing.PitEnd = PitSize.Parse(parts.Length > 4 ? parts[4] : CoreStringTable.C());
        // Cable count falls back to 1 when missing, unparsable or not positive. Example:
        // prokol;1.5;2 gives method Prokol, depth 1.5 m, reserve 2, unset pits and 1 cable.
        crossing.Cables = parts.Length > 5 && int.TryParse(parts[5], NumberStyles.None, Inv, out var cables) && cables > 0
            ? cables
            : 1;
        crossing.ProfileId = parts.Length > 6 ? parts[6] : CoreStringTable.C();
        return crossing;
    }
}
