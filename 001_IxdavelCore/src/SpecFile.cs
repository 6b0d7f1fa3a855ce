/*
 * Declares two plain row types. BomRow is a bill-of-materials row that carries a nesting level, a
 * number, the quantity both as a number and as text, a nullable mass, a supplier and a sort rank.
 * PoleListRow is a summary row for poles sharing one mark, holding a title, a drawing, a count and
 * a Numbers string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Spec;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Spec;

public sealed partial class BomRow
{
    public int Level { get; set; }
    public string Number { get; set; } = CoreStringTable.C();
    public string Name { get; set; } = CoreStringTable.C();
    public string Designation { get; set; } = CoreStringTable.C();
    public double Qty { get; set; }
    public string Unit { get; set; } = CoreStringTable.C();
    public double? MassKg { get; set; }
    public string Note { get; set; } = CoreStringTable.C();
    public string Supplier { get; set; } = CoreStringTable.C();
    public int Rank { get; set; }             // для сортировки
    /// <summary>Количество текстом.</summary>
    public string QtyText { get; set; } = CoreStringTable.C();
}

/// <summary>Строка перечня столбов с таким же типом опоры.</summary>
public sealed class PoleListRow
{
    public string Mark { get; set; } = CoreStringTable.C();
    public string Title { get; set; } = CoreStringTable.C();
    public string Drawing { get; set; } = CoreStringTable.C();
    public int Count { get; set; }
    public string Numbers { get; set; } = CoreStringTable.C();
}
