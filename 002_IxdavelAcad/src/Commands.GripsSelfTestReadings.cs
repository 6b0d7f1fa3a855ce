using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands
{
    // A live ground device (the conductor polyline GroundDevice.Sync draws for a board).
    private static bool IsGroundDevice(Transaction tr, ObjectId id) =>
        !id.IsErased && NzStore.Kind(tr, id) == GroundDevice.Kind;

    // The full recalculation of the ground devices: they are synced with the boards again.
    private static void PrE8(Database db, Transaction tr) => GroundDevice.Sync(db, tr, ProjectSettings.Load(db));

    // The pass over the boards: the ground device quantities of every board are worked out.
    private static void Log8(Database db, Transaction tr)
    {
        var s = ProjectSettings.Load(db);
        foreach (var vru in DistributionBoard.All(db, tr)) _ = GroundDevice.Of(db, tr, s, vru.Id);
    }
}

/// <summary>
/// What the P241 self-test reads of an entity after each stage: its base point (B), its stored
/// data (S), and printed from them its position (P) and its data (Q).
/// </summary>
internal static class P241Readings
{
    /// <summary>The entity's base point as it is held: insertion point, first vertex or extents' low corner.</summary>
    public static Point3d B(this ProjectSettings s, Entity e) => e switch
    {
        BlockReference br => br.Position,
        Curve c => c.StartPoint,
        _ => e.GeometricExtents.MinPoint,
    };

    /// <summary>The base point read afresh through the transaction.</summary>
    public static Point3d B(this ProjectSettings s, Transaction tr, Entity e) =>
        s.B((Entity)tr.GetObject(e.ObjectId, OpenMode.ForRead));

    /// <summary>The entity's stored data, read in the running transaction.</summary>
    public static Dictionary<string, string> S(this ProjectSettings s, Entity e) =>
        NzStore.Read(e.Database.TransactionManager.TopTransaction, e) ?? new Dictionary<string, string>();

    /// <summary>The stored data read afresh through the transaction.</summary>
    public static Dictionary<string, string> S(this ProjectSettings s, Transaction tr, Entity e) =>
        NzStore.Read(tr, e.ObjectId) ?? new Dictionary<string, string>();

    /// <summary>The position for the log, in drawing units to two decimals.</summary>
    public static string P(this ProjectSettings s, Point3d b, Dictionary<string, string> data) =>
        b.X.ToString("F2", CultureInfo.InvariantCulture) + "," + b.Y.ToString("F2", CultureInfo.InvariantCulture);

    /// <summary>The stored data for the log, key=value pairs in key order.</summary>
    public static string Q(this ProjectSettings s, Point3d b, Dictionary<string, string> data) =>
        string.Join(";", data.OrderBy(kv => kv.Key, System.StringComparer.Ordinal).Select(kv => kv.Key + "=" + kv.Value));
}
