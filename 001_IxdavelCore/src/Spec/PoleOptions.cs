/*
 * Plain settable options for one pole. The ice region defaults from the string table, both section
 * lists start empty, and the core count starts at four.
 */
using System.Collections.Generic;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Spec;

/// <summary>Настройки опоры.</summary>
public sealed class PoleOptions
{
    /// <summary>Освещение.</summary>
    public bool Lighting { get; set; }

    public bool NoBreak { get; set; }

    public int VariantIndex { get; set; }

    public string IceRegion { get; set; } = CoreStringTable.BX();

    public List<int> MainSections { get; set; } = new();
    public List<int> BranchSections { get; set; } = new();

    public int Cores { get; set; } = 4;
}
