using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad;

/// <summary>Pf: в по-разному непровисающем пролёте данные ламп двух РТ ЧЕРЕЗНЕДО — расхождение → желтый.</summary>
public sealed class EnOutLampRecord
{
    public ObjectId Id { get; set; }                  // блок лампы наружки (Kind "eomap")
    public string Lamp { get; set; } = "";            // подпись световой (3мК220 и т.п.)
    public Point3d Position { get; set; }
    public double Rotation { get; set; }              // рад (провисшая оказия — по проводу)
    /// <summary>
    /// Suspension height in metres.
    /// </summary>
    public double HeightM { get; set; }               // H_подвеса м — OUT L по проекции (горизонт.)
    public double ArmM { get; set; }
    public double TiltDeg { get; set; }
    /// <summary>
    /// Catalogue source of the lamp record.
    /// </summary>
    public string Source { get; set; } = "";          // каталог обеих (с -N — обе; РТ vs обе — пара блоков)
    public LampMark? LampInfo { get; set; }
    public string Note { get; set; } = "";
    /// <summary>
    /// Label shown for the lamp, in the form given above.
    /// </summary>
    public string Label { get; set; } = "";           // №РТ-pN
    /// <summary>OUT L параллельной АЛС. OUT остаётся РТ (подпись выноски сравнима с lamp-шиной).</summary>
    public string LeadMark { get; set; } = "";
}
