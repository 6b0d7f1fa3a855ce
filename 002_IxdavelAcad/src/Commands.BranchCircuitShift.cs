using System.Collections.Generic;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// A branch route taken off a circuit the route did not have before the new one was added goes
    /// back to circuit 1, as the boards and consumers of such circuits do; the stored value is
    /// dropped, which reads as circuit 1.
    /// </summary>
    private static void ShiftFromCircuit(Dictionary<string, string> data)
    {
        data.Remove(NzStore.KeyFromCircuit);
    }
}
