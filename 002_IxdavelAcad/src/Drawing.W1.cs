namespace Ixdavel.Acad;

public static partial class Drawing
{
    /// <summary>
    /// The support class of a route: its number of circuits (at least 1) and the post code of the
    /// main support for that many circuits in the reference (empty when the reference has none).
    /// </summary>
    public static (int circuits, string post) SupportClass(RouteInfo route)
    {
        int circuits = System.Math.Max(1, route?.Circuits.Count ?? 1);
        return (circuits, App.Reference.PostOf(circuits)?.PostCode ?? "");
    }
}
