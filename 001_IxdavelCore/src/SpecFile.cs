using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;

namespace Ixdavel.Core.Spec;

/// <summary>
/// One bill-of-materials row; Level gives the nesting depth.
/// </summary>
public sealed partial class BomRow
{
    public int Level { get; set; }
    public string Number { get; set; } = aea.ahu.C();
    public string Name { get; set; } = aea.ahu.C();
    public string Designation { get; set; } = aea.ahu.C();
    /// <summary>
    /// Qty is the number; QtyText is a separate text form and is not derived from it here.
    /// </summary>
    public double Qty { get; set; }
    public string Unit { get; set; } = aea.ahu.C();
    /// <summary>
    /// Null when no mass is known.
    /// </summary>
    public double? MassKg { get; set; }
    public string Note { get; set; } = aea.ahu.C();
    public string Supplier { get; set; } = aea.ahu.C();
    /// <summary>
    /// Used only as a sort key; it has no meaning of its own.
    /// </summary>
    public int Rank { get; set; }             // для сортировки
    /// <summary>Количество текстом.</summary>
    public string QtyText { get; set; } = aea.ahu.C();
}

/// <summary>Строка перечня столбов с таким же типом опоры.</summary>
public sealed class PoleListRow
{
    public string Mark { get; set; } = aea.ahu.C();
    public string Title { get; set; } = aea.ahu.C();
    public string Drawing { get; set; } = aea.ahu.C();
    public int Count { get; set; }
    /// <summary>
    /// Numbers of all poles in the group, kept as one text; Count is stored separately and is not
    /// checked against it.
    /// </summary>
    public string Numbers { get; set; } = aea.ahu.C();
}
