namespace Ixdavel.Core.Calc
{
    public sealed partial class NetworkCalculator
    {
    }
}
