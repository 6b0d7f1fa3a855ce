/*
 * Hold the outputs of GnbPipeCalc.Calc and GnbPipeCalc.Trench: error messages, the intermediate
 * and required values, and a ready summary text. Both methods fill them and, on an error, return
 * with the numbers left at 0.
 */
using System.Collections.Generic;

namespace Ixdavel.Core.Kl;

public sealed class GnbPipeResult
{
    public List<string> Errors { get; } = new();
    /// <summary>
    /// Ok needs no errors and both checks passed. StiffOk and PullOk default to false, so a result
    /// that stopped on an error is never Ok.
    /// </summary>
    public bool Ok => Errors.Count == 0 && StiffOk && PullOk;
    public string Source { get; set; } = "";
    public double EquivalentMm { get; set; }
    public double ReamerMm { get; set; }
    public double ArchM { get; set; }
    public double FrictionKn { get; set; }
    public double PullNeedKn { get; set; }
    public double Sn1 { get; set; }
    public double Sn2 { get; set; }
    public double Sn3 { get; set; }
    public double SnNeed { get; set; }
    public double SnStandard { get; set; }
    public double PipeSn { get; set; }
    public double PipePullKn { get; set; }
    public bool StiffOk { get; set; }
    public bool PullOk { get; set; }
    public string Text { get; set; } = "";
}

/// <summary>Узкая траншея под кабель в трубе: давление и жесткость от
/// глубины; подбор трубы делают по ближайшей SN большей или равной требуемой.</summary>
public sealed class TrenchPipeResult
{
    public List<string> Errors { get; } = new();
    public string Source { get; set; } = "";
    public double DepthM { get; set; }
    public double PressureKPa { get; set; }
    public double SoilModulusMPa { get; set; }
    public double SnNeed { get; set; }
    public double SnStandard { get; set; }
    public string Text { get; set; } = "";
}
