using Autodesk.AutoCAD.DatabaseServices;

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

/// <summary>Номера опор ответвления.</summary>
public static class PoleMaker
{
    /// <summary>
    /// Index of a branch pole number under its prefix: "3A-7" under "3A-" gives 7. A number
    /// without the prefix, or with no plain integer after it, gives 0.
    /// </summary>
    public static int BranchIndex(string number, string prefix) =>
        number != null && number.StartsWith(prefix, System.StringComparison.Ordinal)
        && int.TryParse(number.Substring(prefix.Length), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var n)
            ? n : 0;
}

public static partial class Drawing
{
    /// <summary>Where a point stands on a route: its distance along the route from the start, in metres.</summary>
    static string Location(Polyline pl, Autodesk.AutoCAD.Geometry.Point3d p, double mpu) =>
        App.Num(pl.GetDistAtPoint(pl.GetClosestPointTo(p, false)) * mpu, "0.#") + " м";
}

public static partial class Drawing
{
    /// <summary>Title of the support (pole) card in the properties host.</summary>
    public static string RuSupport => global::App.Text.StringTable.bLf();

    /// <summary>Title of the cable-line card in the properties host (the card of kind "kl").</summary>
    public static string RuKl => global::App.Text.StringTable.Pd();

    /// <summary>Title of the building (distribution board) card in the properties host.</summary>
    public static string RuEquipmentLegacy => global::App.Text.StringTable.bLg();

    /// <summary>Layer-name prefix of the overhead line routes.</summary>
    public const string RuL_ = LayerRoute;
}

public static partial class Drawing
{
    /// <summary>
    /// Table span of a route for the sections of its circuits (one section per circuit), by the
    /// project's regions; null when the tables give none.
    /// </summary>
    public static Ixdavel.Core.Reference.SpanLookup SpanLookup(Database db, Transaction tr, ObjectId routeId,
        System.Collections.Generic.IReadOnlyList<int> sections, ProjectSettings s) => MaxSpanForSections(sections, s);
}
