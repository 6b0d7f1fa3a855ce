/*
 * Adds custom grips to closed polylines with at least four vertices on the profile layer, based on
 * a type read from each polyline's stored key/value data. A pipe shape gets two end grips and a
 * four-vertex bed shape gets one centre grip. Each grip records which part it drives, and dragging
 * it shifts only the matching vertices. Any other polyline, or one whose data cannot be read, gets
 * the base grips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

namespace Ixdavel.Acad;

/// <summary>
/// Grips for closed profile polylines on the profile layer: a pipe shape gets one grip at each end,
/// a four-vertex bed shape gets one grip at its centre. Dragging a grip moves the matching vertices.
/// </summary>
public sealed class KlGripOverrule : HeldGripsOverrule
{
    private sealed class PipeGripData : GripData
    {
        /// <summary>
        /// 0 is the first pipe end, 1 the other pipe end, 2 the bed centre.
        /// </summary>
        public int Part;
        /// <summary>
        /// Vertex index where the second pipe end starts, used as the cut when moving.
        /// </summary>
        public int Side;
    }

    /// <summary>
    /// Only one overrule is registered. Start does nothing while this is set, and it is reset to
    /// null when registration fails so a later call can retry.
    /// </summary>
    private static KlGripOverrule _instance;

    public static void Start()
    {
        if (_instance != null) return;
        try
        {
            _instance = new KlGripOverrule();
            Overrule.AddOverrule(RXObject.GetClass(typeof(Polyline)), _instance, false);
            _instance.SetCustomFilter();
            Overrule.Overruling = true;
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.GripOverruleSource(), StringTable.StartFailedText());
            _instance = null;
        }
    }

    public override bool IsApplicable(RXObject overruledSubject)
    {
        try
        {
            if (overruledSubject is not Polyline p) return false;
            return p.Closed && p.NumberOfVertices >= 4
                && string.Equals(p.Layer, StringTable.ProfileLayerName(), StringComparison.OrdinalIgnoreCase);
        }
        catch { return false; }
    }

    /// <summary>
    /// Opens its own open-close transaction, so it works while the grip is being drawn. Returns
    /// null when there is no database or extension dictionary, or when any read fails.
    /// </summary>
    private static Dictionary<string, string> ReadIfAny(Polyline p)
    {
        try
        {
            if (p.Database == null || p.ExtensionDictionary.IsNull) return null;
            var tr = p.Database.TransactionManager.StartOpenCloseTransaction();
            try { var d = NzStore.Read(tr, p); tr.Commit(); return d; }
            finally { tr.Dispose(); }
        }
        catch { return null; }
    }

    public override void GetGripPoints(Entity entity, GripDataCollection grips, double curViewUnitSize, int gripSize, Vector3d curViewDir, GetGripPointsFlags bitFlags)
    {
        if (Busy(entity)) return;
        try
        {
            if (entity is Polyline p)
            {
                var d = ReadIfAny(p);
                // Without stored data the type falls back to a default, which matches neither
                // shape unless it equals one of their type strings.
                string type = d?.GetValueOrDefault(StringTable.TypeKey()) ?? StringTable.GetString30();
                int side = KlPlanEdits.Side(d);
                if (type == StringTable.PipeType())
                {
                    var ends = KlPlanEdits.PipeEnds(p, side);
                    if (ends.HasValue)
                    {
                        var (a, b) = ends.Value;
                        grips.Add(new PipeGripData { GripPoint = new Point3d(a.X, a.Y, p.Elevation), Part = 0, Side = side });
                        grips.Add(new PipeGripData { GripPoint = new Point3d(b.X, b.Y, p.Elevation), Part = 1, Side = side });
                        Held(entity);
                        return;
                    }
                }
                // The grip sits at the mean of the four vertices, e.g. (0,0), (4,0), (4,2), (0,2)
                // gives (2,1).
                if (type == StringTable.BedType() && p.NumberOfVertices == 4)
                {
                    double sx = 0, sy = 0;
                    for (int i = 0; i < 4; i++) { var v = p.GetPoint2dAt(i); sx += v.X / 4.0; sy += v.Y / 4.0; }
                    grips.Add(new PipeGripData { GripPoint = new Point3d(sx, sy, p.Elevation), Part = 2 });
                    Held(entity);
                    return;
                }
            }
        }
        catch { }
        // Reached when no custom shape matched or an exception was swallowed.
        base.GetGripPoints(entity, grips, curViewUnitSize, gripSize, curViewDir, bitFlags);
    }

    public override void MoveGripPointsAt(Entity entity, GripDataCollection grips, Vector3d offset, MoveGripPointsFlags bitFlags)
    {
        var flagged = grips.OfType<PipeGripData>().ToList();
        if (flagged.Count == 0 || entity is not Polyline p)
        {
            base.MoveGripPointsAt(entity, grips, offset, bitFlags);
            return;
        }
        try
        {
            int n = p.NumberOfVertices;
            // cut index = the grips' side vertex (for pipe end adjustments)
            int cut = flagged.Max(g => g.Side);
            // Keeps cut-1 and cut as inner vertices. For example, n = 8 with side 1 gives cut 4,
            // so vertices 3 and 4 move.
            if (cut < 2 || cut > n - 2) cut = n / 2;
            var delta = new Vector2d(offset.X, offset.Y);
            // A set, so a vertex shared by several dragged grips is shifted only once.
            var moved = new HashSet<int>();
            foreach (var g in flagged)
            {
                if (g.Part == 2) { for (int i = 0; i < n; i++) moved.Add(i); } // whole bed region
                else if (g.Part == 0) { moved.Add(0); moved.Add(n - 1); }     // pipe one end
                else { moved.Add(cut - 1); moved.Add(cut); }                  // pipe other end
            }
            // Only X and Y of the offset are applied, so elevation is unchanged.
            foreach (int i in moved) p.SetPointAt(i, p.GetPoint2dAt(i) + delta);
        }
        catch { }
    }
}
