/*
 * Pairs a from-to span on an axis with a from-to span on a line, and flags when the line runs
 * opposite the axis.
 */
namespace Ixdavel.Core.Kl; using System.Collections.Generic; using Ixdavel.Core.Text;
public sealed class AxisLay {
	public double AxisFromM { get; set; }
    public double AxisToM { get; set; }
    public double LineFromM { get; set; }
    public double LineToM { get; set; }
	public bool Reversed { get; set; }	// обратно оси
}
