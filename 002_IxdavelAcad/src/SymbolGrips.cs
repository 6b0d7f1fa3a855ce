/*
 * Adds a rotation grip to carrier-sign block references on three layers, turns them as the grip is
 * dragged using AngleMath snapping, and later writes the rotation into the records behind them.
 * GetGripPoints builds a GripState holding the grip point, centre, view angle and nearest line.
 * MoveGripPointsAt hands that state to RotateToGrip, which turns the reference and adds its id to
 * the shared Turned set. Apply must then be called with a transaction to drain that set per
 * database and rewrite the records. Stock reuses the same grip path to turn a reference to a given
 * angle from code.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadTools;
using App.Text;

namespace Ixdavel.Acad;

/// <summary>grip поворота на условном знаке</summary>
public sealed class SymbolGrips : HeldGripsOverrule
{
    /// <summary>
    /// This is the single registered instance; Start leaves it null if registration fails, so a
    /// later call can retry.
    /// </summary>
    static SymbolGrips? _instance;

    /// <summary>знаки, повёрнутые мышью; Apply переносит их угол в записи</summary>
    static readonly HashSet<ObjectId> Turned = new();

    /// <summary>кэш габаритного радиуса блока по X</summary>
    static readonly Dictionary<ObjectId, double> Reach = new();

    public static void Start()
    {
        // Repeated calls do nothing once registration has succeeded.
        if (_instance != null) return;
        try
        {
            _instance = new SymbolGrips();
            // The overrule is registered for every BlockReference; the custom filter lets
            // IsApplicable narrow it, and Overruling switches overrules on globally.
            Overrule.AddOverrule(RXObject.GetClass(typeof(BlockReference)),
                                 _instance, false);
            _instance.SetCustomFilter();
            Overrule.Overruling = true;
        }
        catch (System.Exception ex)
        {
            ErrorLog.Note(ex, StringTable.cQd(), StringTable.DwC());
            _instance = null;
        }
    }

    static bool Eq(string? a, string b) =>
        string.Equals(a, b, System.StringComparison.OrdinalIgnoreCase);

    public override bool IsApplicable(RXObject o)
    {
        try
        {
            // Layer names compare case-insensitively, and any exception while reading the layer
            // counts as not applicable.
            return o is BlockReference b
                && (Eq(b.Layer, StringTable.CZz()) || Eq(b.Layer, StringTable.CZZ()) || Eq(b.Layer, StringTable.CMB()));
        }
        catch { return false; }
    }

    /// <summary>вид носителя знака из словаря вставки, если знак из поворачиваемых; иначе null</summary>
    static string? CarrierKind(BlockReference b)
    {
        try
        {
            if (b.Database == null || b.ExtensionDictionary.IsNull) return null;
            // The kind is read in a separate open-close transaction that is committed at once.
            using var t = b.Database.TransactionManager.StartOpenCloseTransaction();
            var k = NzStore.Kind(t, b);
            t.Commit();
            // Only four kinds are rotatable. Any other kind, a missing dictionary or a failure
            // gives null, and the reference gets no grip.
            return (k == StringTable.aif() || k == StringTable.aiF() || k == StringTable.BsQ() || k == StringTable.bGs()) ? k : null;
        }
        catch { return null; }
    }

    /// <summary>наибольший |X| габаритов примитивов блока, не меньше 1</summary>
    static double BlockReach(Transaction t, ObjectId id)
    {
        // The result is cached per block definition id, so each definition's entities are scanned
        // only once while the process runs.
        if (Reach.TryGetValue(id, out double r)) return r;
        r = 1.0;
        try
        {
            foreach (ObjectId oid in (BlockTableRecord)t.GetObject(id, OpenMode.ForRead)!)
            {
                // Attribute definitions are left out, so attribute text does not push the grip
                // outward.
                if (t.GetObject(oid, OpenMode.ForRead) is not Entity e || e is AttributeDefinition) continue;
                try
                {
                    var ext = e.GeometricExtents;
                    // Only X matters because the grip is placed on the block's local X axis.
                    r = System.Math.Max(r, System.Math.Max(System.Math.Abs(ext.MinPoint.X),
                                                            System.Math.Abs(ext.MaxPoint.X)));
                }
                catch { }
            }
        }
        catch { }
        Reach[id] = r;
        return r;
    }

    /// <summary>точка grip'а у края знака, центр поворота, угол вида и направление ближайшей линии</summary>
    internal static GripState BuildGripState(BlockReference b, string kind)
    {
        Database db = b.Database;
        using var t = db.TransactionManager.StartOpenCloseTransaction();
        ProjectSettings s = ProjectSettings.Load(db);
        double scale = System.Math.Abs(b.ScaleFactors.X);
        // The grip distance is (reach + 0.6) times the absolute X scale; for example, reach 2 at
        // scale 1.5 puts the grip 3.9 units from the insertion point.
        double reach = (BlockReach(t, b.BlockTableRecord) + 0.6) * scale;
        // Two of the four kinds search within ToUnits(6) and also accept one tagged kind of curve;
        // the others search three pole diameters and accept untagged curves only.
        bool onLine = kind == StringTable.BsQ() || kind == StringTable.bGs();
        double? line = onLine
            ? AngleMath.FindNearestCurveAngle(db, t, b.Position, s.ToUnits(6), b.ObjectId, StringTable.CfH())
            : AngleMath.FindNearestCurveAngle(db, t, b.Position, 3 * s.ToUnits(s.PoleDiameterM), b.ObjectId, null);
        t.Commit();
        return new GripState
        {
            GripPoint = b.Position + DrawingMath.RotateOffset(reach, 0, b.Rotation),
            Center = b.Position,
            Theta = DrawingMath.GetViewAngle(db),
            Line = line,
        };
    }

    /// <summary>точка grip'а, центр поворота, угол вида и направление ближайшей линии</summary>
    internal sealed class GripState
    {
        public Point3d GripPoint, Center;
        public double Theta;
        public double? Line;
    }

    sealed class SymbolGrip : GripData { public GripState State = new(); }

    /// <summary>добавляет носителям знака grip поворота</summary>
    public override void GetGripPoints(Entity entity, GripDataCollection grips,
        double curViewUnitSize, int gripSize, Vector3d curViewDir, GetGripPointsFlags bitFlags)
    {
        // The base grips are kept, and the rotation grip is added beside them.
        base.GetGripPoints(entity, grips, curViewUnitSize, gripSize, curViewDir, bitFlags);
        try
        {
            if (entity is BlockReference b && CarrierKind(b) is string kind && !Busy(entity))
            {
                var p = BuildGripState(b, kind);
                if (p != null)
                {
                    grips.Add(new SymbolGrip { GripPoint = p.GripPoint, State = p });
                    Held(entity);
                }
            }
        }
        catch { }
    }

    public override void MoveGripPointsAt(Entity entity, GripDataCollection grips,
        Vector3d offset, MoveGripPointsFlags bitFlags)
    {
        // When no rotation grip is among the moved grips, the move falls to the base, so ordinary
        // grip edits keep working.
        var g = grips.OfType<SymbolGrip>().FirstOrDefault();
        if (g == null || entity is not BlockReference b)
        {
            base.MoveGripPointsAt(entity, grips, offset, bitFlags);
            return;
        }
        try { RotateToGrip(b, g.State, offset); } catch { }
    }

    /// <summary>поворачивает вставку вокруг центра к смещённому grip'у, с прилипанием к осям вида
    /// и ближайшей линии, и запоминает её как повёрнутую мышью</summary>
    internal static void RotateToGrip(BlockReference b, GripState p, Vector3d offset)
    {
        // The dragged grip position relative to the centre gives the target direction.
        Vector3d src = p.GripPoint + offset - p.Center;
        if (src.Length < 1e-9) return;
        // The snapped absolute angle minus the current rotation is the turn to apply; for example,
        // a target of 93° snaps to 90°, and a current rotation of 30° gives a 60° turn.
        double a = AngleMath.SnapRotation(System.Math.Atan2(src.Y, src.X), p.Theta, p.Line, out _) - b.Rotation;
        // A turn of whole revolutions changes nothing and is skipped, so the reference is neither
        // opened for write nor recorded.
        if (System.Math.Abs(System.Math.IEEERemainder(a, 2 * System.Math.PI)) < 1e-12) return;
        if (!b.IsWriteEnabled) b.UpgradeOpen();
        // The rotation is about the stored centre, which was the insertion point when the grip
        // state was built.
        b.TransformBy(Matrix3d.Rotation(a, Vector3d.ZAxis, p.Center));
        // Only references that live in a database are recorded; the lock guards the shared set.
        if (!b.ObjectId.IsNull && b.Database != null)
            lock (Turned) { Turned.Add(b.ObjectId); }
    }

    /// <summary>переносит угол повёрнутых мышью знаков этого чертежа в записи ВРУ и ТП
    /// и помечает поворот ручным</summary>
    /// <returns>true, если хоть одна запись переписана</returns>
    public static bool Apply(Database db, Transaction tr, ProjectSettings s)
    {
        List<ObjectId> ids;
        lock (Turned)
        {
            // Ids of this database are taken and removed under the lock, so each mouse rotation is
            // applied once and other drawings' entries stay queued.
            ids = Turned.Where(o => o.Database == db).ToList();
            foreach (var o in ids) Turned.Remove(o);
        }
        bool again = false;
        foreach (var id in ids)
        {
            if (id.IsErased || !id.IsValid) continue;                    // стёрли/переключили файл
            // A distribution-board record gets both the rotation and the manual flag; a FeedChecks
            // record gets only the flag.
            var v = DistributionBoard.Read(tr, id);
            if (v != null && tr.GetObject(id, OpenMode.ForRead) is BlockReference br)
            {
                v.SymbolRotation = br.Rotation; v.ManualRotation = true;
                DistributionBoard.Write(db, tr, v, s);
                again = true;
            }
            else if (FeedChecks.Read(tr, id) is { } tp)
            {
                tp.ManualRotation = true;
                FeedChecks.Write(db, tr, tp, s);
                again = true;
            }
        }
        return again;
    }

    /// <returns>1 — знак повёрнут к заданному углу, 0 — вставка не носитель знака; и итоговый поворот вставки</returns>
    internal static (int n, double stock) Stock(BlockReference br, double src)
    {
        string? k = CarrierKind(br);
        if (k == null) return (0, br.Rotation);
        var p = BuildGripState(br, k);
        if (p == null) return (0, br.Rotation);
        // Stock turns a target angle into a grip offset: a point at the grip's distance from the
        // centre in direction src, minus the grip point. RotateToGrip then sees direction src and
        // snaps it as a drag would, so the returned rotation may differ from src by up to SnapDeg,
        // and the id is added to Turned.
        double r = (p.GripPoint - p.Center).Length;
        RotateToGrip(br, p, p.Center + DrawingMath.RotateOffset(r, 0, src) - p.GripPoint);
        return (1, br.Rotation);
    }
}
