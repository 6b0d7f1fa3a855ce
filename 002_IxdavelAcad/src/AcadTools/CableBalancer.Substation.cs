using Ixdavel.Core.Calc;

namespace AcadTools;

internal sealed partial class CableBalancer
{
    /// <summary>
    /// A bus section of the network calculation that belongs to this balancer's substation
    /// (NetCalc keys its substations by the feed point's handle).
    /// </summary>
    public bool Same(SubstationResult sub) => sub.Id == TransformerRecord.Id.Handle.ToString();
}
