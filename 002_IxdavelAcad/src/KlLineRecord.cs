using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>Кабельная линия сети на построенной схеме и её параметры.</summary>
public sealed partial class KlLineRecord
{
    public ObjectId Id { get; set; }
    /// <summary>Id of the line's own trench in the plan's sections and segments.</summary>
    public string TrenchId => StringTable.Cfi() + CableLayout.HandleOf(Id);
    /// <summary>Handle of the line's polyline as text.</summary>
    public string Handle => CableLayout.HandleOf(Id);
    public ObjectId StartId { get; set; }
    public ObjectId EndId { get; set; }
    public string Name { get; set; } = StringTable.GetString30();

    public bool SectionManual { get; set; }

    public bool FeederManual { get; set; }

    public bool CategoryI { get; set; }

    public bool Overload { get; set; }

    public double? SlackPercent { get; set; }

    public double EndsExtraM { get; set; }

    public double PoleRiseM { get; set; }

    public ObjectId ReserveId { get; set; }

    public int VruInput { get; set; }

    public double? SwitchA { get; set; }

    public int HeadSection { get; set; }

    /// <summary>
    /// The head section exists only when the meter is through-connected, the head length is
    /// positive and both the head mark and the head section are set.
    /// </summary>
    public bool HasHead => Meter.Present && Meter.HeadLengthM > 0
                           && HeadMark.Length > 0 && HeadSection > 0;

    /// <summary>Надпись головного участка.</summary>
    public string HeadText(Ixdavel.Core.Kl.KlReference rf) => HeadMark.Length > 0 && HeadSection > 0
        ? rf.Cable(HeadMark)?.Text(HeadCores, HeadSection) ?? $"{HeadMark}{StringTable.GetString53()}{HeadCores}{StringTable.SectionSeparator()}{HeadSection}"
        : StringTable.GetString30();
    public int Cores { get; set; } = 4;
    public int Section { get; set; } = 95;
    public int Parallel { get; set; } = 1;
    public int VliCircuit { get; set; } = 1;

    public bool Copied { get; set; }

    public bool Moved { get; set; }

    public bool ReducedNeutral { get; set; }

    /// <summary>Сечение уменьшенной нулевой жилы; null, если она не уменьшена.</summary>
    public int? NeutralSection(Ixdavel.Core.Kl.KlReference rf) =>
        ReducedNeutral && rf.Ampacity is { } a && Cores == a.ReducedNeutralCores
            ? a.ReducedNeutral(Section) : null;

    /// <summary>Название одного кабеля — с уменьшенной нулевой жилой при ReducedNeutral.</summary>
    public string CableOne(Ixdavel.Core.Kl.KlReference rf)
    {
        if (NeutralSection(rf) is not { } n)
            return rf.Cable(Mark)?.Text(Cores, Section) ?? $"{Mark}{StringTable.GetString53()}{Cores}{StringTable.SectionSeparator()}{Section}";
        // With a reduced neutral, one core is listed apart: 4 cores of 95 become 3 cores of 95
        // plus the neutral section.
        return $"{Mark}{StringTable.GetString53()}{Cores - 1}{StringTable.SectionSeparator()}{Section}{StringTable.NeutralSeparator()}{n}";
    }

    /// <summary>Название кабеля с числом параллельных кабелей участка.</summary>
    public string CableText(Ixdavel.Core.Kl.KlReference rf) =>
        CableOne(rf) + (Parallel <= 1 ? StringTable.GetString30() : $"{StringTable.ParallelSeparator()}{Parallel}");

    public string StartText { get; set; } = StringTable.GetString30();
    public string EndText { get; set; } = StringTable.GetString30();
    public string Mark { get; set; } = StringTable.DefaultCableMark();

    public bool HighVoltage(Ixdavel.Core.Kl.KlReference rf) => rf.Cable(Mark)?.HighVoltage ?? false;
    public int VoltageKv(Ixdavel.Core.Kl.KlReference rf) => rf.Cable(Mark)?.VoltageKv ?? 0;

    public int Cables(Ixdavel.Core.Kl.KlReference rf) =>
        Math.Max(1, Parallel) * (rf.Cable(Mark)?.PhaseCables(Cores) ?? 1);

    public int PhaseCables(Ixdavel.Core.Kl.KlReference rf) => rf.Cable(Mark)?.PhaseCables(Cores) ?? 1;

    /// <summary>Пометки прокладки вдоль трассы по порядку.</summary>
    public List<LayingMark> Laying { get; } = new();
    public string PoleRiseText { get; set; } = StringTable.GetString30();

    public List<ObjectId> Beside { get; } = new();

    public TrenchSettings Own { get; set; } = new();

    public FeederData Feeder { get; set; } = new();

    public int Bus { get; set; } = 1;

    public string VruFrom { get; set; } = StringTable.GetString30();

    public bool SwitchOn { get; set; } = true;

    public string SwitchType { get; set; } = StringTable.GetString30();

    public Ixdavel.Core.Scheme.OneLineMeter Meter { get; set; } = new();

    public string HeadMark { get; set; } = StringTable.GetString30();
    public int HeadCores { get; set; } = 4;

    public Dictionary<string, string> Extra { get; } = new(StringComparer.Ordinal);
}

/// <summary>Участок трассы линии, общий с траншеей.</summary>
public sealed class SharedSpan
{
    /// <summary>
    /// Set by the code that creates the span; the default null is only a placeholder until then.
    /// </summary>
    public TrenchRecord Trench { get; set; } = null!;

    /// <summary>Границы в метрах вдоль трассы линии.</summary>
    public double FromM { get; set; }
    public double ToM { get; set; }

    /// <summary>Те же границы в метрах вдоль траншеи.</summary>
    public double TrenchFromM { get; set; }

    public double TrenchToM { get; set; }

    public bool OnAxis { get; set; }

    /// <summary>Место метра трассы линии на траншее.</summary>
    public double TrenchAt(double m) => ToM - FromM < 1e-9
        ? TrenchFromM
        : TrenchFromM + (m - FromM) / (ToM - FromM) * (TrenchToM - TrenchFromM);
}

/// <summary>Кусок трассы линии — общий с траншеей или вне её.</summary>
public sealed partial class LinePiece
{
    public double FromM { get; set; }
    public double ToM { get; set; }

    /// <summary>
    /// Reversed bounds give a length of 0, not a negative one.
    /// </summary>
    public double Length => Math.Max(0, ToM - FromM);
    /// <summary>Length of the piece in metres.</summary>
    public double LengthM => Length;
    /// <summary>The piece runs in a shared trench.</summary>
    public bool OnTrench => Shared != null;
    /// <summary>The piece runs in the line's own trench (no shared trench).</summary>
    public bool Own => Shared == null;

    public Ixdavel.Core.Kl.LayingSpan Laying { get; set; } = new();

    public SharedSpan? Shared { get; set; }
}
