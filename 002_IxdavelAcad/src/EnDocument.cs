/*
 * Holds the values kept for each pole of a line and for each line section. EnPoleRecord stores
 * plain fields and works out catalog data on each read. It takes the series from the Series key,
 * the size from HeightM within that series, and the bracket from its mark. From these it derives
 * the lamp count, installed power and mark. Nothing is cached, so every read repeats the lookups
 * in PoleLayout.Reference. EnLineData carries the settings of one line section.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Linq;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.En;

namespace Ixdavel.Acad;

/// <summary>
/// Опора линии одного документа.
/// </summary>
public sealed partial class EnPoleRecord
{
    public ObjectId Id { get; set; }
    public Point3d Position { get; set; }
    public double Rotation { get; set; }
    public ObjectId LineId { get; set; }
    public string Number { get; set; } = "";
    public string Series { get; set; } = "";
    public string Bracket { get; set; } = "";
    public string Foundation { get; set; } = "";
    public string Panel { get; set; } = "";
    public string Phase { get; set; } = "";
    public string Lamp { get; set; } = "";        // выбранный светильник
    public string Mode { get; set; } = "";
    public string LeadMark { get; set; } = "";
    public double HeightM { get; set; }             // высота, по которой взят типоразмер
    public double RiseM { get; set; }
    public Point3d? Synced { get; set; }
    public bool PhaseLock { get; set; }
    public int? SectionAfter { get; set; }
    public double LampW { get; set; }
    public double CosPhi { get; set; }
    public bool LampWManual { get; set; }
    public bool CosManual { get; set; }
    public LampMark LampInfo { get; set; }
    /// <summary>Серия опоры из справочника.</summary>
    public PoleSeries SeriesInfo => PoleLayout.Reference.SeriesByKey(Series);
    /// <summary>Типоразмер по высоте.</summary>
    public PoleSize SizeInfo => SeriesInfo?.Size(HeightM);
    /// <summary>Кронштейн опоры из справочника.</summary>
    public Bracket BracketInfo
    {
        get
        {
            // With no series found, there is no group to match, so the bracket is null even when
            // its mark exists.
            var s = SeriesInfo;
            if (s == null) return null;
            // A bracket whose mark and group both match the series is preferred. Otherwise the
            // first bracket with that mark in any group is used, and null is returned if none has
            // it.
            return PoleLayout.Reference.Brackets.FirstOrDefault(b => b.Mark == Bracket
                                    && b.Group == s.BracketGroup)
                ?? PoleLayout.Reference.Brackets.FirstOrDefault(b => b.Mark == Bracket);
        }
    }
    /// <summary>Светильников на опоре - по кронштейну.</summary>
    public int Lamps { get { var s = SeriesInfo; return s == null ? 1 : PoleCatalogRules.LampPlaces(s, BracketInfo); } }
    /// <summary>
    /// Lamps falls back to 1 when the series is unknown. A 150 W lamp then gives 150 W, and a
    /// bracket with two places gives 300 W.
    /// </summary>
    public double PowerW => LampW * Lamps;          // установленная мощность опоры
    /// <summary>Марка опоры.</summary>
    public string Mark
    {
        // The mark is empty when the series is unknown or when it has no size for HeightM.
        get { var s = SeriesInfo; var sz = s?.Size(HeightM); return sz == null ? "" : s.MarkOf(sz); }
    }
}

/// <summary>
/// Параметры участка линии.
/// </summary>
public sealed class EnLineData
{
    public string Phase { get; set; } = "";
    /// <summary>
    /// A new section counts as three-phase until this flag is set to false.
    /// </summary>
    public bool ThreePhase { get; set; } = true;
    public double RiseStartM { get; set; }
    public double? DeltaUMax { get; set; }
    public string FromPole { get; set; } = "";       // номер опоры от которой считать
    public string Verts { get; set; } = "";
}
