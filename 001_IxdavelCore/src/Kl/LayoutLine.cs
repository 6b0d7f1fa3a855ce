/*
 * Describes one cable line fed to the layout: its id, name, cable count (1 unless set), category
 * flag, partner id and length.
 */
using Ixdavel.Core.Text;
namespace Ixdavel.Core.Kl;
/// Входные данные раскладки — кабельная линия.
public sealed class LayoutLine {
	public string Id  { get; set; } = CoreStringTable.C();
	public string Name { get; set; } = CoreStringTable.C();
	public int Cables { get; set; } = 1;
    public bool CategoryI { get; set; }
    public string PartnerId { get; set; } = CoreStringTable.C();
    public double LengthM { get; set; }
}
