/*
 * Holds the cable-laying norms: trench types and the trench selection table, brick, slab and tape
 * protection, reserve, joint and pipe limits, ampacity correction tables, and the source citation
 * texts that go with them. Nearly all members are settable data filled from outside. Two methods
 * look up correction factors: AmpacityFactor for cables laid in parallel and SoilFactor for a soil
 * group. Each returns null with an empty source on a miss. On a hit it builds a citation headed by
 * Document.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Kl;

/// <summary>
/// One trench cross-section. The cubic-metre figures are per 100 metres of trench length.
/// </summary>
public sealed class TrenchType
{
    public string Name { get; set; } = "";
    /// <summary>bottom width of the trench, mm</summary>
    public int WidthMm { get; set; }
    public int DepthMm { get; set; }
    /// <summary>excavated soil per 100 metres of trench</summary>
    public double DigM3Per100m { get; set; }
    /// <summary>of it returned back as covering soil</summary>
    public double BackfillM3Per100m { get; set; }
    /// <summary>sand per 100 metres</summary>
    public double SandM3Per100m { get; set; }
    public int CableDepthMm { get; set; }
    public string? Flag { get; set; }
}

/// <summary>
/// One row of the trench selection table, keyed by a width in millimetres.
/// </summary>
public sealed class TrenchSelectionRow
{
    public int WidthMm { get; set; }
    public string[] Types { get; set; } = System.Array.Empty<string>();
    public int?[] Cables { get; set; } = System.Array.Empty<int?>();
}

public sealed class KlNorms
{
    /// <summary>Source texts of the joints-per-kilometre limit and of sizes borrowed from another cable.</summary>
    public const string T = "ТКП 339-2022, ";
    public const string Tbl17 = "таблица 17";
    public const string Tbl17Note4 = "таблица 17, примечание 4";
    public const string TzNorms = "размеры по кабелю ";

    public string Document { get; set; } = "";
    public string DocumentTitle { get; set; } = "";
    public string PueSource { get; set; } = "";

    public double NormalDepthM { get; set; }
    public double StreetDepthM { get; set; }
    public double ArableDepth10kVM { get; set; }
    public double ReducedDepthM { get; set; }
    public double ReducedMaxLengthM { get; set; }
    public double TrenchBottomBelowCableM { get; set; }
    public int MaxCablesInTrench { get; set; }
    public double BetweenParallelTrenchesM { get; set; }
    public double BeddingM { get; set; }
    public double ProtectedZoneEachSideM { get; set; }
    public string DepthSource { get; set; } = "";

    public List<TrenchType> TrenchTypes { get; } = new();
    public int[] DiametersUpToMm { get; set; } = System.Array.Empty<int>();
    public List<TrenchSelectionRow> Selection { get; } = new();
    public string TrenchSource { get; set; } = "";
    public string SelectionSource { get; set; } = "";

    public int BeyondWallGapMm { get; set; }
    public int BeyondStepMm { get; set; }
    public int BeyondMinWidthMm { get; set; }
    public string BeyondSource { get; set; } = "";
    public List<(string[] Laying, int Cables)> BricksPer100m { get; } = new();
    public List<(string[] Laying, string Glove, int Cables)> SlabsPer100m { get; } = new();
    public string ProtectionSource { get; set; } = "";

    public string BrickRule { get; set; } = "";
    public string TapeRule { get; set; } = "";
    /// <summary>signal tape widths, mm</summary>
    public int[] TapeWidthsMm { get; set; } = System.Array.Empty<int>();
    public string TapeWidthsSource { get; set; } = "";
    public string TapeSource { get; set; } = "";

    public string SectionDepthSource { get; set; } = "";
    public string SectionSandSource { get; set; } = "";
    public string SectionClearSource { get; set; } = "";
    public List<(string[] Types, int WidthMm)> BrickStripMm { get; } = new();
    public List<(string[] Types, int WidthMm)> SlabStripMm { get; } = new();
    public string SectionStripSource { get; set; } = "";

    public string TapeName { get; set; } = "Лента сигнальная, сигнализационная «Внимание! Кабель!»";
    public string TapeDesignation { get; set; } = "";
    public string TapeSpecName { get; set; } = "";
    public string TapeMark { get; set; } = "";
    public string TapeLimitsNote { get; set; } = "";
    public string ReserveRule { get; set; } = "";

    /// <summary>(construction, joints per kilometre)</summary>
    public List<(string Construction, int PerKm)> JointsPerKm { get; } = new();
    public string LayingSource { get; set; } = "";

    /// <summary>(soil group, permissible current A, factor)</summary>
    public List<(string GroundType, double I, double C)> AmpacityBySoil { get; } = new();
    /// <summary>Numbers of cables laid in parallel, one per factor column.</summary>
    public int[] AmpacityCounts { get; set; } = System.Array.Empty<int>();
    /// <summary>(clear spacing, mm) → factors per number of cables.</summary>
    public List<(int ClearMm, double[] Factor)> AmpacityByCount { get; } = new();
    public string AmpacitySource { get; set; } = "";

    /// <summary>
    /// For example, group 2 gives "Грунты группы 2".
    /// </summary>
    public static string SoilGroupText(int group) =>
        string.Format("Грунты группы {0}", group);
    /// <summary>mm in clear, the minimum distance</summary>
    public int CableClearMinMm { get; set; }

    /// <summary>The reduction factor for cables laid in parallel; null when the laying fits none of the columns.</summary>
    /// <param name="source">The citation, empty on a miss.</param>
    public double? AmpacityFactor(int count, int clearMm, out string source)
    {
        // The source is cleared first, so each null return leaves it empty.
        source = "";
        // nearest tabulated clear spacing
        var bucket = AmpacityByCount.OrderBy(r => System.Math.Abs(r.ClearMm - clearMm)).FirstOrDefault();
        // An empty AmpacityByCount gives a default tuple whose Factor is null, and that case ends
        // here. With equally near spacings, OrderBy is stable, so the earlier row in the list
        // wins.
        if (bucket.Factor is null || AmpacityCounts.Length == 0)
            return null;
        // The count is clamped to the range 1 to the largest tabulated count before an exact
        // lookup. With counts {1,2,3,4,5,6}, a count of 8 becomes 6 and gives column 5, and a
        // count of 0 becomes 1 and gives column 0. With counts {1,2,4}, a count of 3 is not found,
        // and the method returns null.
        int column = System.Array.IndexOf(AmpacityCounts,
            System.Math.Max(1, System.Math.Min(count, AmpacityCounts.Max())));
        if (column < 0 || column >= bucket.Factor.Length)
            return null;
        // The text shows the caller's unclamped count. The noun follows it: 1 gives кабель, below
        // 5 gives кабеля, 5 and above gives кабелей. The factor is printed with a ru-RU decimal
        // comma, so 0.85 appears as 0,85.
        source = string.Format("{0}, приложение А.18 — {1} в темли, в свету {2} ({3} мм — принятое расстояние, ближе ко второму): коэффициент {4}",
            Document, count, count == 1 ? "кабель" : count < 5 ? "кабеля" : "кабелей", bucket.ClearMm,
            bucket.Factor[column].ToString("0.00", CultureInfo.GetCultureInfo("ru-RU")));
        return bucket.Factor[column];
    }

    /// <summary>The soil group's factor; null when the soil is empty or not in the table.</summary>
    public double? SoilFactor(string? soil, out string source)
    {
        source = "";
        // Both null and "" count as no soil.
        if (string.IsNullOrEmpty(soil))
            return null;
        // The match is exact and case-sensitive. With no matching row, the default tuple has a
        // null GroundType, which the next check catches.
        var row = AmpacityBySoil.FirstOrDefault(r => r.GroundType == soil);
        if (row.GroundType is null)
            return null;
        // The current is written with the invariant culture and a point, for example 250.0. The
        // ratio is written with a ru-RU comma, for example 1,05.
        source = Document + ", приложение А.17 — " + row.GroundType + " ({0}) при " + row.I.ToString("0.0", CultureInfo.InvariantCulture)
            + " А: отношение к приложению А.15 — " + row.C.ToString("0.00", CultureInfo.GetCultureInfo("ru-RU"));
        return row.C;
    }

    public double SlabAboveCableMinM { get; set; }
    public int TapeMaxLines { get; set; }
    public int TapeMaxVoltageKv { get; set; }
    public bool TapeNotForCategoryIAbove1kV { get; set; }
    public double TapeForbiddenAroundCrossingsM { get; set; }
    public double TapeForbiddenAroundJointsM { get; set; }
    public double TapeForbiddenNearSwitchgearM { get; set; }
    public string PipeSource { get; set; } = "";

    public string NumberingRule { get; set; } = "";
    public double TapeAboveCablesM { get; set; }
    public double TapeOverhangM { get; set; }
    public double TapeOverlapM { get; set; }
    public DepthReference SectionDepthTo { get; set; }
    public double SlackPercentFrom { get; set; }
    public double SlackPercentTo { get; set; }
    public double JointShiftMinM { get; set; }
    public double JointEndReserveM { get; set; }
    public int TurnsPerDrumLengthMax { get; set; }
    public double JointClearanceM { get; set; }
    public double PipeInnerToCableStranded { get; set; }
    public double PipeInnerToCableSolidAl { get; set; }
    public int PipeMinInnerUpTo5mMm { get; set; }
    public int PipeMinInnerLongerMm { get; set; }
    public int RoadCurbMm { get; set; }
    public string ReserveSource { get; set; } = "";
    public double ReserveBetweenTrenchesM { get; set; }
    public double ReserveBetweenTrenchesCrampedM { get; set; }
    public double ReserveSpecialGroupAxesM { get; set; }

    /// <summary>
    /// Starts as an empty SlopeNorms, so it is never null unless it is set to null.
    /// </summary>
    public SlopeNorms Slopes { get; set; } = new();

    /// <summary>Numbered soil groups.</summary>
    public List<int> SoilGroups { get; } = new();
    public string SoilGroupsSource { get; set; } = "";
    public string CableClearSource { get; set; } = "";
    public string ReserveText { get; set; } = "";
}
