/*
 * Holds one pole of the project: its number and mark, its options, a list of installation keys
 * with quantities, and the assembly list built for it.
 */
using System.Collections.Generic;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Text;

namespace Ixdavel.Core.Spec;

/// <summary>Один столб проекта и его сборки.</summary>
public sealed class PoleEntry
{
    public bool Branch { get; set; }                 // отпаечный столб
    public string Number { get; set; } = CoreStringTable.C();
    public string Mark { get; set; } = CoreStringTable.C();  // марка опоры
    public PoleOptions Options { get; set; } = new();
    public List<(string Key, int Qty)> Installations { get; } = new();
    public List<InstallationInfo> Assemblies { get; } = new();
}
