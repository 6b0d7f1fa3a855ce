using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

/// <summary>Matching step of the self-test: the drawing's poles matched to their labels.</summary>
internal static class DrawingStore
{
    /// <summary>Number of poles that have at least one label linked to them.</summary>
    public static int Match(Database db)
    {
        var map = Labels.Map(db);
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        return Drawing.ReadPoles(db, tr).Count(p => map.ContainsKey(p.Id));
    }
}

/// <summary>Report of the drawing; without settings (no environment) the drawing's own are read.</summary>
internal static class Report
{
    public static string Build(Database db, ProjectSettings s)
    {
        s ??= ProjectSettings.Load(db);
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        return string.Join("\n", Drawing.ReadPoles(db, tr).Select(p => p.Number));
    }
}

/// <summary>Street table: pole numbers a contractor gave outside the plain numbering.</summary>
internal static class StreetTable
{
    /// <summary>A number that is not all digits (e.g. "7а", "12/1") is a contractor's candidate line.</summary>
    public static bool CandidateLine(string number) =>
        !string.IsNullOrEmpty(number) && !number.All(char.IsDigit);
}
