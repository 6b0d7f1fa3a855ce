/*
 * Holds one specification line: item key, name, designation, unit, note, source and clamp note,
 * all defaulting to C(). It also holds a numeric quantity and a nullable mass.
 */
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Spec;

public sealed class SpecLine
{
    public string ItemKey { get; set; } = CoreStringTable.C();
    public string Name { get; set; } = CoreStringTable.C();
    public string Designation { get; set; } = CoreStringTable.C();
    public string Unit { get; set; } = CoreStringTable.C();
    public string Note { get; set; } = CoreStringTable.C();
    /// <summary>Источник (конструкторский документ).</summary>
    public string Source { get; set; } = CoreStringTable.C();
    public double Qty { get; set; }
    public double? MassKg { get; set; }
    public string ClampNote { get; set; } = CoreStringTable.C();
}
