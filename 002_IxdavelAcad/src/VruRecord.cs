/*
 * Holds one supply point's editable settings: cable, phases, load, metering and building stamp
 * fields. Computed getters turn these into flags and label text, so they always reflect the
 * current setter values.
 */
using System.Collections.Generic;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

/// <summary>
/// Данные ВРУ: кабель/нагрузка/точка питания.
/// </summary>
public sealed class VruRecord
{
    public ObjectId Id { get; set; }
    public Point3d Position { get; set; }
    public ObjectId PoleId { get; set; }
    public bool Cable { get; set; }
    public int CableCores { get; set; }
    public bool PhasesManual { get; set; }
    public double? TuKw { get; set; }
    /// <summary>Вид блока вставки; дефолт 0.</summary>
    public double ViewAngle { get; set; }
    /// <summary>Угол поворота блока ВРУ в радианах; null — ещё не посчитан.</summary>
    public double? SymbolRotation { get; set; }
    /// <summary>Ручной поворот: авторасчёт не перетирает SymbolRotation, пока флаг поднят.</summary>
    public bool ManualRotation { get; set; }
    /// <summary>Средняя Kмежд группы ВРУ; null — не из чего выбрать.</summary>
    public double? GroupKo { get; set; }
    public string GroupKoSource { get; set; } = "";

    public string LoadScope { get; set; } = "";
    /// <summary>
    /// True only when LoadScope exactly equals the entire-branch constant, so the empty default
    /// yields false.
    /// </summary>
    public bool LoadCoversFed => LoadScope == Q.LoadScope.EntireBranch;

    public string InputMode { get; set; } = "";
    public bool Split => InputMode == Q.InputMode.Split;
    /// <summary>
    /// Split also counts as sectioned input, so whenever Split is true, BySections is true as well.
    /// </summary>
    public bool BySections => InputMode is Q.InputMode.Sections13 or Q.InputMode.Split;
    public int WorkInput { get; set; }

    // ЭМ на вводе, кВт; split — два ЭМ.
    public double? Em1Kw { get; set; }
    public double? Em2Kw { get; set; }
    public double? EmTotalKw { get; set; }
    public double? EmCos { get; set; }                 // cosφ
    public double? EmKu { get; set; }
    public bool Estate { get; set; }

    /// <summary>
    /// Em1 must be positive and Em2 non-null and at least zero. The total is required only outside
    /// Split mode, and cosφ must lie in (0, 1]. For example, Em1=5, Em2=0, total null and cos 0.9
    /// pass only in Split mode.
    /// </summary>
    public bool HasEm => Em1Kw is > 0 && Em2Kw is >= 0
        && (Split || EmTotalKw is > 0)
        && EmCos is > 0 and <= 1;

    /// <summary>Есть данные здания для подписей штампа.</summary>
    public bool IsBuilding => Building.Length + GpNumber.Length + Board.Length > 0;
    public ObjectId MeterPoleId { get; set; }

    public string WireText
    {
        get
        {
            // Three phases give 4 cores; any other phase count, including the default of 1, gives
            // 2.
            int cores = Phases == 3 ? 4 : 2;
            if (!Cable)
                return $"{StringTable.WirePrefix()}{cores}{StringTable.CoresSeparator()}{Section}";

            // A non-blank CableMark wins after trimming; otherwise the mark is chosen by comparing
            // Material with the alternate material.
            string mark = CableMark.Trim().Length > 0
                ? CableMark.Trim()
                : Material == StringTable.AlternateMaterial() ? StringTable.AlternateCableMark() : StringTable.DefaultCableMark();
            // A positive CableCores overrides the phase-derived count. For example, Phases=3,
            // CableCores=0 and Section=16 gives the mark, then 4, the separator and 16.
            return $"{mark}{StringTable.GetString53()}{(CableCores > 0 ? CableCores : cores)}{StringTable.CoresSeparator()}{Section}";
        }
    }

    public string Name { get; set; } = "";
    public int Section { get; set; } = 16;
    public int Phases { get; set; } = 1;
    public string Material { get; set; } = Q.Material.Aluminum;
    public string CableMark { get; set; } = "";
    public bool InGround { get; set; } = true;
    public string CableEntry { get; set; } = "";
    public string EntryGround { get; set; } = "";
    public int Circuit { get; set; } = 1;
    public string Meter { get; set; } = Q.InputMode.Split;
    public List<Consumer> Consumers { get; set; } = new();
    public string End { get; set; } = Q.VruEnd.Name;

    public bool SeparateHeat { get; set; } = true;
    public int HeatPhases { get; set; } = 3;
    public int HeatSection { get; set; } = 16;

    public string Building { get; set; } = "";
    public string GpNumber { get; set; } = "";
    public string Board { get; set; } = "";
}
