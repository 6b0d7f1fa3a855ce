/*
 * Carries one pipe calculation's inputs to GnbPipeCalc.Calc; a zero stiffness or pull force makes
 * Calc compute them from the diameters.
 */
namespace Ixdavel.Core.Kl;

public sealed class GnbPipeInput
{
    public double PipeOuterMm { get; set; }
    public double PipeInnerMm { get; set; }
    public double PipePullForceKn { get; set; }
    public double PipeSn { get; set; }
    public int Pipes { get; set; } = 1;
    public double LengthM { get; set; }
    public double MinDepthM { get; set; }
    public double MaxDepthM { get; set; }
    public string Soil { get; set; } = "";
    public string Transport { get; set; } = "трасса 0,4 кВ";
}
