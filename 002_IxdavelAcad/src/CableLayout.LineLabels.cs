/*
 * Creates and refreshes cable line labels in model space, either as a leader block reference or,
 * when no block is available, as an MText placed next to the tip. Each label stores its tip point,
 * block position and side as invariant-culture string values through NzStore, tied to an owner or
 * link object. RefreshLabel and RelocateLabel read those values back and snap the tip to the
 * nearest point on the link entity. They rewrite text, leader and stored values only when
 * something changed, and return whether it did. LinesAt and GroupLines build the line list that
 * group labels show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;
/// <summary>Cable line labels: leaders or texts that list the lines at a point, kept in step with the
/// link they are attached to.</summary>
public static partial class CableLayout {
    /// <summary>
    /// Returns true when the leader or text changed. For a block reference the tip comes from the
    /// stored values and falls back to the block position when they are missing or unparsable. For
    /// MLeader and MText only the text is compared and replaced.
    /// </summary>
    internal static bool RefreshLabel(Database db, Transaction tr, ObjectId entity, ObjectId dim, LabelItem item) {
        DBObject entObj = tr.GetObject(entity, OpenMode.ForRead);
        if (entObj is BlockReference br) {
            var xd = NzStore.Read(tr, br) ?? new Dictionary<string, string>();
            double ox = double.TryParse(xd.GetValueOrDefault(StringTable.TipXKey()), NumberStyles.Float, Inv, out var tipX) ? tipX : br.Position.X;
            double oy = double.TryParse(xd.GetValueOrDefault(StringTable.TipYKey()), NumberStyles.Float, Inv, out var tipY) ? tipY : br.Position.Y;
            string side = Labels.IsFlippedFlagSet(br) ? StringTable.GetString13() : StringTable.GetString342();
            // The label counts as manual only when the stored block position matches the current
            // one within a relative tolerance and the stored side equals the current flip state. A
            // stored position of (1000, 2000) allows a summed offset of 1e-7 * 3000 = 0.0003; near
            // the origin the floor of 1 gives 1e-7.
            bool manual = double.TryParse(xd.GetValueOrDefault(StringTable.BlockXKey()), NumberStyles.Float, Inv, out var bx) && double.TryParse(xd.GetValueOrDefault(StringTable.BlockYKey()), NumberStyles.Float, Inv, out var by)
                && System.Math.Abs(br.Position.X - bx) + System.Math.Abs(br.Position.Y - by) <= 1e-7 * System.Math.Max(1, System.Math.Abs(bx) + System.Math.Abs(by))
                && xd.GetValueOrDefault(StringTable.SideKey()) == side;
            Point3d tip = new Point3d(ox, oy, 0);
            // For a manual label, a tip point on the block more than 2.5 times the X scale away
            // from the stored tip replaces it. With scale 1, a tip 3 units away is used and one 2
            // units away is ignored.
            if (manual && Labels.GetTipPoint(br) is { } anchor && System.Math.Sqrt(System.Math.Pow(anchor.X - ox, 2) + System.Math.Pow(anchor.Y - oy, 2)) > 2.5 * System.Math.Abs(br.ScaleFactors.X))
                tip = new Point3d(anchor.X, anchor.Y, 0);
            var snapped = NearestPointOnEntity(tr, dim, tip);
            // A summed axis offset above 1e-9 between the snapped point and the stored tip counts
            // as a move.
            bool moved = System.Math.Abs(snapped.X - ox) + System.Math.Abs(snapped.Y - oy) > 1e-9;
            bool leaderChanged = Labels.UpdateLeader(db, tr, br, snapped, item.Top, item.Bottom);
            if (moved || !manual) {
                // An existing Text786 value is kept, and item.What only fills it in when it is
                // absent. The link kind, point and param keys are dropped, and the values are
                // written with dim in the place where CreateLabel passes owner.
                xd[StringTable.Text786()] = xd.GetValueOrDefault(StringTable.Text786()) ?? item.What;
                xd[StringTable.TipXKey()] = snapped.X.ToString(StringTable.CoordFormat(), Inv); xd[StringTable.TipYKey()] = snapped.Y.ToString(StringTable.CoordFormat(), Inv);
                xd[StringTable.BlockXKey()] = br.Position.X.ToString(StringTable.CoordFormat(), Inv); xd[StringTable.BlockYKey()] = br.Position.Y.ToString(StringTable.CoordFormat(), Inv);
                xd[StringTable.SideKey()] = side;
                xd.Remove(StringTable.LinkKindKey()); xd.Remove(StringTable.LinkPointKey()); xd.Remove(StringTable.LinkParamKey());
                NzStore.Write(tr, br, StringTable.StoreAppName(), xd, dim);
            }
            return leaderChanged;
        }
        // Bottom goes on a second line only when it is not empty. Cleaning happens before the
        // comparison, so an unchanged text is not rewritten.
        string txt = item.Bottom.Length > 0 ? item.Top + StringTable.LineBreak() + item.Bottom : item.Top;
        txt = FontSafe.Clean(txt);
        if (entObj is MLeader ml) {
            var mt = ml.MText; bool changed = mt.Contents != txt;
            // The leader's MText is edited as a copy and assigned back, and it is disposed whether
            // or not it changed.
            if (changed) { ml.UpgradeOpen(); mt.Contents = txt; ml.MText = mt; }
            mt.Dispose(); return changed;
        }
        if (entObj is MText mtext && mtext.Contents != txt) { mtext.UpgradeOpen(); mtext.Contents = txt; return true; }
        // Any other entity type is left untouched.
        return false;
    }
    /// <summary>Lines under the point, sorted by name.</summary>
    public static List<KlLineRecord> LinesAt(Transaction tr, KlPlan plan, Point3d p, ProjectSettings s) {
        // The tolerance is one meter in drawing units plus 1e-9. With MetersPerUnit 0.001 it is
        // 1000 units, and a missing setting counts as 1.
        double tol = 1.0 / (s.MetersPerUnit ?? 1.0) + 1e-9;
        var at = new Point2d(p.X, p.Y);
        // Only records that open as Polyline are tested. The distance is measured in 2D from the
        // closest point at the polyline's elevation, so the Z of p is ignored.
        return plan.Lines.Where(r => tr.GetObject(r.Id, OpenMode.ForRead) is Polyline pl
                && new Point2d(pl.GetClosestPointTo(new Point3d(at.X, at.Y, pl.Elevation), false).X, pl.GetClosestPointTo(new Point3d(at.X, at.Y, pl.Elevation), false).Y).GetDistanceTo(at) <= tol)
            .OrderBy(r => r.Name, NaturalComparer.Instance).ToList();
    }

    /// <summary>Display lines of a label: one text per line, or with namesOnly the sorted names, four per row.</summary>
    public static List<string> GroupLines(KlPlan plan, IEnumerable<KlLineRecord> lines, bool namesOnly) {
        // Without namesOnly there is one entry per line, in input order: the name, a separator
        // string, then the cable text.
        if (!namesOnly) return lines.Select(r => r.Name + StringTable.GetString53() + r.CableText(Reference)).ToList();
        var names = lines.Select(r => r.Name).OrderBy(n => n, NaturalComparer.Instance).ToList();
        // Rows are (Count + 3) / 4, rounded up. 9 names give rows of 4, 4 and 1, and no names give
        // an empty list.
        return Enumerable.Range(0, (names.Count + 4 - 1) / 4).Select(c => string.Join(StringTable.GetString223(), names.Skip(c * 4).Take(4))).ToList();
    }

    internal static bool IsGroupLabel(Transaction tr, ObjectId id) {
        var data = NzStore.Read(tr, tr.GetObject(id, OpenMode.ForRead));
        // An object with no stored values returns false. The compared value is the group marker
        // that CreateGroupLabel writes.
        return data?.GetValueOrDefault(StringTable.Text786()) == StringTable.GetString41();
    }

    /// <summary>Label for a line group: same leader as a normal label, the text is the line list from
    /// <see cref="GroupLines"/>; the label is tagged so it can be refreshed.</summary>
    public static ObjectId CreateGroupLabel(Database db, Transaction tr, ProjectSettings s, KlPlan plan, ObjectId owner, Point3d tip, IReadOnlyList<KlLineRecord> lines, List<Extents3d> boxes = null) {
        // Model space is opened for write because the new entity is appended to it.
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        var groups = GroupLines(plan, lines, s.KlLabelNamesOnly);
        Entity rec;
        // When Labels.MeterBlockAvailable is false, an MText is created bottom-left aligned at the
        // tip, offset by DrawingMath.RotateOffset from the text height and view angle.
        if (Labels.MeterBlockAvailable(db, tr))
            rec = Labels.CreateLeader(db, tr, ms, tip, string.Join(StringTable.LineBreak(), groups), StringTable.GetString30(), s, false, StringTable.LabelLayerName(), 7, 3.5, boxes ?? Labels.LeaderBoxes(db, tr), false, null, null, StringTable.GroupLabelStyle());
        else {
            double h = s.ToUnits(s.TextHeightM), unit = DrawingMath.GetViewAngle(db);
            var mt = DrawingMath.WithTextAngle(new MText { Contents = FontSafe.Clean(string.Join(StringTable.LineBreak(), groups)), TextHeight = h, TextStyleId = Labels.EnsureTextStyle(tr, db), Attachment = AttachmentPoint.BottomLeft, Location = tip + DrawingMath.RotateOffset(h, h, unit), LayerId = Drawing.EnsureLayer(db, tr, StringTable.LabelLayerName(), 7) }, unit);
            ms.AppendEntity(mt); tr.AddNewlyCreatedDBObject(mt, true); rec = mt;
        }
        // Every group label stores the group marker and the ManualKey flag. Block position and
        // side, the values RefreshLabel compares, are stored only for block references.
        var xd = new Dictionary<string, string> { [StringTable.Text786()] = StringTable.GetString41(), [StringTable.TipXKey()] = tip.X.ToString(StringTable.CoordFormat(), Inv), [StringTable.TipYKey()] = tip.Y.ToString(StringTable.CoordFormat(), Inv), [StringTable.ManualKey()] = StringTable.GetString13() };
        if (rec is BlockReference groupBlock) {
            xd[StringTable.BlockXKey()] = groupBlock.Position.X.ToString(StringTable.CoordFormat(), Inv); xd[StringTable.BlockYKey()] = groupBlock.Position.Y.ToString(StringTable.CoordFormat(), Inv);
            xd[StringTable.SideKey()] = Labels.IsFlippedFlagSet(groupBlock) ? StringTable.GetString13() : StringTable.GetString342();
        }
        NzStore.Write(tr, rec, StringTable.StoreAppName(), xd, owner);
        return rec.ObjectId;
    }

    /// <summary>Refresh one group label: the stored tip is snapped to the link again and the line list
    /// under it rewritten.</summary>
    internal static bool RelocateLabel(Database db, Transaction tr, ProjectSettings s, KlPlan plan, ObjectId id, ObjectId dim) {
        var rec = tr.GetObject(id, OpenMode.ForRead);
        var xdr = NzStore.Read(tr, rec) ?? new Dictionary<string, string>();
        // Without a parsable stored tip the label is not touched and false is returned.
        if (!double.TryParse(xdr.GetValueOrDefault(StringTable.TipXKey()), NumberStyles.Float, Inv, out double tx) || !double.TryParse(xdr.GetValueOrDefault(StringTable.TipYKey()), NumberStyles.Float, Inv, out double ty)) return false;
        var ipNew = NearestPointOnEntity(tr, dim, new Point3d(tx, ty, 0));
        var lines = LinesAt(tr, plan, ipNew, s);
        // If no line lies within tolerance of the snapped point, the label keeps its old text and
        // position.
        if (lines.Count == 0) return false;
        var groups = GroupLines(plan, lines, s.KlLabelNamesOnly);
        bool txtChanged;
        // Block references take this branch only when the first Labels.A check holds. Other block
        // references fall to the final else and return false.
        if (rec is BlockReference br && Labels.A(tr, br)) {
            txtChanged = Labels.A(db, tr, br, groups);
            bool moved = System.Math.Abs(ipNew.X - tx) + System.Math.Abs(ipNew.Y - ty) > 1e-9;
            // A moved tip forces the update even with unchanged text, and txtChanged is then set
            // so the stored tip is rewritten too.
            if (txtChanged || moved) {
                if (!br.IsWriteEnabled) { br.UpgradeOpen(); }
                Labels.A(tr, br, ipNew, 0);
                txtChanged = true;
            }
        } else if (rec is MText mtx) {
            string clean = FontSafe.Clean(string.Join(StringTable.LineBreak(), groups));
            txtChanged = mtx.Contents != clean;
            if (txtChanged) { mtx.UpgradeOpen(); mtx.Contents = clean; }
        } else return false;
        // Stored values are written only after a change, and they drop the same link keys as
        // RefreshLabel.
        if (txtChanged) {
            xdr[StringTable.TipXKey()] = ipNew.X.ToString(StringTable.CoordFormat(), Inv); xdr[StringTable.TipYKey()] = ipNew.Y.ToString(StringTable.CoordFormat(), Inv);
            xdr.Remove(StringTable.LinkKindKey()); xdr.Remove(StringTable.LinkPointKey()); xdr.Remove(StringTable.LinkParamKey());
            NzStore.Write(tr, rec, StringTable.StoreAppName(), xdr, dim);
        }
        return txtChanged;
    }

    /// <summary>
    /// Follows the same fallback as CreateGroupLabel, but checks Labels.BlockAvailable and uses the
    /// item's top and bottom text, left flag and rise. The near flag is passed only to the leader,
    /// and ManualKey is stored only when manual is true.
    /// </summary>
    public static ObjectId CreateLabel(Database db, Transaction tr, ProjectSettings s, ObjectId owner, Point3d tip, LabelItem item, List<Extents3d> boxes = null, bool manual = false, bool near = false) {
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
        Entity rec;
        if (Labels.BlockAvailable(db, tr)) rec = Labels.CreateLeader(db, tr, ms, tip, item.Top, item.Bottom, s, item.Left, StringTable.LabelLayerName(), 7, item.Rise, boxes ?? Labels.LeaderBoxes(db, tr), near, null, null, StringTable.LabelStyle());
        else {
            double h = s.ToUnits(s.TextHeightM), unit = DrawingMath.GetViewAngle(db);
            var mt = DrawingMath.WithTextAngle(new MText { Contents = FontSafe.Clean(item.Bottom.Length > 0 ? item.Top + StringTable.LineBreak() + item.Bottom : item.Top), TextHeight = h, TextStyleId = Labels.EnsureTextStyle(tr, db), Attachment = AttachmentPoint.BottomLeft, Location = tip + DrawingMath.RotateOffset(h, h, unit), LayerId = Drawing.EnsureLayer(db, tr, StringTable.LabelLayerName(), 7) }, unit);
            ms.AppendEntity(mt); tr.AddNewlyCreatedDBObject(mt, true); rec = mt;
        }
        var xd = new Dictionary<string, string> { [StringTable.Text786()] = item.What, [StringTable.TipXKey()] = tip.X.ToString(StringTable.CoordFormat(), Inv), [StringTable.TipYKey()] = tip.Y.ToString(StringTable.CoordFormat(), Inv) };
        if (rec is BlockReference blockRef) {
            xd[StringTable.BlockXKey()] = blockRef.Position.X.ToString(StringTable.CoordFormat(), Inv); xd[StringTable.BlockYKey()] = blockRef.Position.Y.ToString(StringTable.CoordFormat(), Inv);
            xd[StringTable.SideKey()] = Labels.IsFlippedFlagSet(blockRef) ? StringTable.GetString13() : StringTable.GetString342();
        }
        if (manual) xd[StringTable.ManualKey()] = StringTable.GetString13();
        NzStore.Write(tr, rec, StringTable.StoreAppName(), xd, owner);
        return rec.ObjectId;
    }

    /// <summary>Span text of a pipe run: both end points (the left one first) and the run length.</summary>
    internal static string FormatPipeRunSpan(Transaction tr, PipeRun run, double mpu) {
        // The struct carries the meters-per-unit value and is passed by ref to every FormatMeters
        // call.
        MarginHolder scale;
        scale.Margin = mpu;
        // A missing polyline or one with zero length gives GetString30 instead of span text.
        if (tr.GetObject(run.Line.Id, OpenMode.ForRead) is not Polyline pl || pl.Length <= 0) return StringTable.GetString30();
        // Meter distances are converted to drawing units and clamped to [0, Length]. With mpu 0.5
        // and length 100, FromM 60 gives 120, which is clamped to 100.
        var p1 = pl.GetPointAtDist(System.Math.Max(0, System.Math.Min(pl.Length, run.FromM / scale.Margin)));
        var p2 = pl.GetPointAtDist(System.Math.Max(0, System.Math.Min(pl.Length, run.ToM / scale.Margin)));
        // The points are swapped so the smaller X comes first. When the X values are within 1e-9,
        // the smaller Y comes first.
        if (p1.X > p2.X + 1e-9 || (System.Math.Abs(p1.X - p2.X) <= 1e-9 && p1.Y > p2.Y)) (p1, p2) = (p2, p1);
        string sep = StringTable.Separator();
        // The result has five separated fields: x1, y1, x2, y2, and the run length in
        // LengthFormat.
        return $"{FormatMeters(p1.X, ref scale)}{sep}{FormatMeters(p1.Y, ref scale)}{sep}{FormatMeters(p2.X, ref scale)}{sep}{FormatMeters(p2.Y, ref scale)}{sep}{run.LengthM.ToString(StringTable.LengthFormat(), Inv)}";
    }
    /// <summary>
    /// Maps a key to each model space insert whose stored link kind equals LabelKindValue.
    /// </summary>
    private static Dictionary<string, ObjectId> IndexLabelsByKey(Database db, Transaction tr) {
        Dictionary<string, ObjectId> index = new Dictionary<string, ObjectId>(StringComparer.Ordinal);
        var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId objectId in modelSpace)
        {
            // Only objects with the insert DXF name are read, which skips opening every other
            // entity.
            if (!(objectId.ObjectClass.DxfName != StringTable.InsertDxfName()))
            {
                Dictionary<string, string> values = NzStore.Read(tr, tr.GetObject(objectId, OpenMode.ForRead));
                if (values != null && !(values.GetValueOrDefault(StringTable.LinkKindKey()) != StringTable.LabelKindValue()))
                {
                    string text = values.GetValueOrDefault(StringTable.LabelKeyName()) ?? StringTable.GetString30();
                    // The first object with a given non-empty key keeps it. A later duplicate, or
                    // an object with a missing or empty key, falls back to HandlePrefix plus its
                    // handle.
                    if (text.Length > 0 && !index.ContainsKey(text))
                    {
                        index[text] = objectId;
                        continue;
                    }
                    index[StringTable.HandlePrefix() + HandleOf(objectId)] = objectId;
                }
            }
        }
        return index;
    }
}
