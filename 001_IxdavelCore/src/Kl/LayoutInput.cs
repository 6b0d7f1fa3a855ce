using System.Collections.Generic;
namespace Ixdavel.Core.Kl; using System; using System.Linq;
public sealed class LayoutInput {
	/// <summary>
	/// When set, all lines go in one trench.
	/// </summary>
	public bool OneTrench { get; set; }
    public List<LayoutLine> Lines    { get; } = new();
    /// Группы линий по идентификаторам.
    public List<HashSet<string>> Groups { get; } = new();
    /// Закреплённые слоты линий по идентификатору.
	public Dictionary<string, int> Pins { get; } = new(StringComparer.Ordinal);
}
