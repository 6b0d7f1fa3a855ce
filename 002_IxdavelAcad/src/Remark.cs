/*
 * Holds one mutable entry: two flags, text fields defaulting to empty, and a list of long values.
 */
namespace Ixdavel.Acad;

public sealed class Remark
{
	public bool Accepted { get; set; }
	public bool Info { get; set; }
	public string Key { get; set; } = "";
	public string Where { get; set; } = "";
	public string Text { get; set; } = "";
	public string Basis { get; set; } = "";
	/// <summary>
	/// Get-only, so the list is never replaced; callers fill it in place.
	/// </summary>
	public System.Collections.Generic.List<long> Places { get; } = new();
	public string Note { get; set; } = "";
	public string Date { get; set; } = "";
}
