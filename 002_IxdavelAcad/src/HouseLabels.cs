/*
 * Keeps house-service labels in model space in step with distribution-board records: branch labels
 * along each branch polyline, and meter labels at each pole. Sync first indexes the tagged labels
 * already in the drawing and erases duplicates and orphans. It then updates, moves or creates
 * branch leader blocks, and afterwards groups meter lines by pole to update, convert or create
 * meter labels. Newly created labels are queued in static collections that FitNew drains later in
 * its own transaction, and TakeNotes drains the notes recorded when automatic placement was not
 * clean. FindFreeLabelSpot scores candidate positions around a pole against busy directions,
 * nearby label boxes and route segments.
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

public static class HouseLabels
{
    /// <summary>
    /// Static list of notes built when Labels.LastPlacementClean is false after a branch leader is
    /// created. It is shared across databases and persists between Sync calls until TakeNotes
    /// empties it.
    /// </summary>
    private static readonly List<string> ManualNotes = new();
    /// <summary>
    /// IDs of branch leader blocks created by SyncLabels. FitNew removes only those belonging to
    /// the database it is given and re-saves their geometry.
    /// </summary>
    private static readonly HashSet<ObjectId> NewLeaders = new();
    /// <summary>
    /// Meter label blocks created by CreateMeterLabel, each mapped to the centre its box should end
    /// up at. FitNew consumes these entries per database.
    /// </summary>
    private static readonly Dictionary<ObjectId, Point3d> NewMeters = new();
    internal const string MeterKind = "meterlabel";
    internal const string BranchKind = "svclabel";

    /// <summary>
    /// Walks model space and returns the first live label linked to poleId whose stored kind is
    /// StringTable.WQ(), the tag SyncLabels treats as a meter label. An MText-content MLeader
    /// yields its contents with IsBlock false. A block reference yields the contents of its first
    /// multiline attribute with IsBlock true. A matching block with no multiline attribute is
    /// passed over and the scan goes on. Returns null when nothing matches.
    /// </summary>
    internal static (ObjectId Id, string Text, bool IsBlock)? FindLabelText(Database db, Transaction tr, ObjectId poleId)
    {
        foreach (ObjectId id in
                 (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
                     OpenMode.ForRead))
        {
            // Erased entries still appear when iterating a block table record, so they are dropped
            // before anything is opened.
            if (id.IsErased)
                continue;
            // The DXF class name is read from the ObjectId itself, so objects of other classes are
            // rejected without opening them.
            if (id.ObjectClass.DxfName != StringTable.Wp() && id.ObjectClass.DxfName != StringTable.fn())
                continue;
            DBObject obj = tr.GetObject(id, OpenMode.ForRead);
            if (NzStore.Kind(tr, obj) != StringTable.WQ())
                continue;
            if (NzStore.ReadLink(tr, obj) != poleId)
                continue;
            if (obj is MLeader leader && leader.ContentType == ContentType.MTextContent)
            {
                using MText mtext = leader.MText;
                string contents = mtext.Contents;
                return (id, contents, false);
            }

            // Only multiline attributes are considered, so single-line attributes never supply the
            // text.
            if (obj is BlockReference block)
                foreach (ObjectId attId in block.AttributeCollection)
                {
                    AttributeReference att = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    if (att != null && att.IsMTextAttribute)
                        return (id, att.MTextAttribute.Contents, true);
                }
        }

        return null;
    }

    /// <summary>
    /// Drops records whose Meter equals StringTable.pp() or that MeterOnPole rejects, then sorts by
    /// name in natural order. Each remaining record is expanded into one line per meter node: a
    /// prefix chosen by the Meter value, the node number, the trimmed name (or "0" when blank), and
    /// an optional suffix. Example: Meter "стояк", Name " 12 ", node (3, "со") gives "В-3-12МКС".
    /// Any other Meter value with a node (5, "x") and an empty name gives "ВР-5-0".
    /// </summary>
    public static List<string> MeterLines(IEnumerable<VruRecord> vrus)
        => vrus.Where(a => a.Meter != StringTable.pp() && DistributionBoard.MeterOnPole(a.Meter)).OrderBy(a => a.Name, NaturalComparer.Instance).SelectMany(a => DistributionBoard.MeterNodes(a).Select(m => $"{(a.Meter == "стояк" ? "В" : "ВР")}-{m.Item1.ToString(CultureInfo.InvariantCulture)}-{(a.Name.Trim().Length > 0 ? a.Name.Trim() : "0")}{(m.Item2 == "со" ? "МКС" : "")}")).ToList();

    /// <summary>
    /// Joins the wire and length parts from BranchTexts with a fixed separator, so both methods
    /// always agree on the wording.
    /// </summary>
    public static string BranchText(VruRecord v, DistributionBoard.Branch b, double lengthM, ProjectSettings s)
    {
        (string wire, string len) = BranchTexts(v, b, lengthM, s);
        return wire + StringTable.GetString223() + len;
    }

    /// <summary>
    /// The wire text comes from BranchWire with "Ø" swapped for "⌀". The length is multiplied by
    /// one plus WireReservePercent divided by 100, formatted through App.Num, and suffixed with
    /// "м".
    /// </summary>
    public static (string Wire, string Len) BranchTexts(VruRecord v, DistributionBoard.Branch b, double lengthM, ProjectSettings s)
        => (DistributionBoard.BranchWire(v, b).Replace("Ø", "⌀"),
            $"{App.Num(lengthM * (1 + s.WireReservePercent / 100), StringTable.GetString342())}м");

    /// <summary>
    /// Finds the visual centre of a leader's text. It explodes the leader into temporary parts,
    /// merges the extents of every MText part, and returns the centre of that box at Z 0. If
    /// exploding throws or no MText part gives extents, it estimates the size from the text rows
    /// and treats TextLocation as the top-left corner.
    /// </summary>
    private static Point3d LeaderTextCenter(MLeader leader, double textHeight)
    {
        try
        {
            var parts = new DBObjectCollection();
            // Explode fills the collection with new objects that are not in the database, so each
            // part is disposed inside the loop whether or not it was text.
            leader.Explode(parts);
            Extents3d? box = null;
            foreach (DBObject part in parts)
            {
                if (part is MText partText)
                    try
                    {
                        Extents3d partExtents = partText.GeometricExtents;
                        if (box is null)
                            box = partExtents;
                        else
                        {
                            // Extents3d is a struct held in a nullable, so it is copied, grown
                            // with AddExtents and written back.
                            Extents3d merged = box.Value;
                            merged.AddExtents(partExtents);
                            box = merged;
                        }
                    }
                    catch
                    {
                    }

                part.Dispose();
            }

            if (box is { } found)
            {
                Point3d corner = found.MinPoint;
                double minX = corner.X;
                corner = found.MaxPoint;
                double centerX = (minX + corner.X) / 2;
                corner = found.MinPoint;
                double minY = corner.Y;
                corner = found.MaxPoint;
                return new Point3d(centerX, (minY + corner.Y) / 2, 0);
            }
        }
        catch (Exception ex)
        {
            // The failure is logged and control falls through to the size estimate below instead
            // of aborting the sync.
            ErrorLog.Note(ex, StringTable.CPK(), StringTable.CPk());
        }

        MText mtext = leader.MText;
        // StringTable.Fr() is the same separator used to join label lines, so the split gives one
        // entry per displayed row.
        string[] rows = mtext.Contents.Split(new[] { StringTable.Fr() }, StringSplitOptions.None);
        mtext.Dispose();
        (double width, double height) = InstallLabels.TextSize(rows, textHeight, 0);
        Point3d location = leader.TextLocation;
        // Example: TextLocation (10, 20) with a measured size of 6 by 4 gives the centre (13, 18).
        return new Point3d(location.X + width / 2, location.Y - height / 2, location.Z);
    }

    /// <summary>
    /// The SymbolEdits.Program() scope is disposed by the using statement even when SyncLabels
    /// throws.
    /// </summary>
    public static void Sync(Database db, Transaction tr, ProjectSettings s)
    {
        using (SymbolEdits.Program())
            SyncLabels(db, tr, s);
    }

    /// <summary>
    /// Runs in three phases: index the existing labels, reconcile the branch labels of every record
    /// that has a pole, then reconcile the meter labels per pole. Model space is opened for read
    /// and upgraded only when an entity has to be appended.
    /// </summary>
    private static void SyncLabels(Database db, Transaction tr, ProjectSettings settings)
    {
        // Keys of labels marked hidden. Branch labels use the key built at hideKey, and meter
        // labels use "pl:" plus the pole handle.
        HashSet<string> hidden = SymbolEdits.Hidden(db, tr);
        BlockTableRecord ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
            OpenMode.ForRead);
        Dictionary<ObjectId, ObjectId> meterLabels = new Dictionary<ObjectId, ObjectId>();
        Dictionary<(ObjectId, string), ObjectId> branchLabels = new Dictionary<(ObjectId, string), ObjectId>();
        // Builds two indexes: branch labels keyed by (linked record, branch part), and meter
        // labels keyed by linked pole.
        foreach (ObjectId id in ms)
        {
            if (id.IsErased)
                continue;
            if (id.ObjectClass.DxfName != StringTable.Wp() && id.ObjectClass.DxfName != StringTable.BSq() &&
                id.ObjectClass.DxfName != StringTable.fn())
                continue;
            DBObject obj = tr.GetObject(id, OpenMode.ForRead);
            Dictionary<string, string> data = NzStore.Read(tr, obj);
            // NzStore.Read may return null. The kind then becomes null and the object is neither
            // indexed nor erased.
            string kind = data?.GetValueOrDefault(StringTable.Nw());
            // For branch labels, a missing part falls back to StringTable.GetString30(). The first
            // label met for a key is kept and any later one with the same key is erased, so at
            // most one survives per key.
            if (kind == StringTable.aPA())
            {
                (ObjectId, string) key = (NzStore.ReadLink(tr, obj),
                    data!.GetValueOrDefault(StringTable.BSz()) ?? StringTable.GetString30());
                if (branchLabels.ContainsKey(key))
                {
                    obj.UpgradeOpen();
                    obj.Erase();
                }
                else branchLabels[key] = id;
            }
            else if (kind == StringTable.WQ())
            {
                // A meter label is dropped when its link is null, erased, invalid or in another
                // database, or when an earlier label already claimed that pole.
                ObjectId linked = NzStore.ReadLink(tr, obj);
                if (linked.IsNull || linked.IsErased || !linked.IsValid || linked.Database != db || meterLabels.ContainsKey(linked))
                {
                    obj.UpgradeOpen();
                    obj.Erase();
                }
                else meterLabels[linked] = id;
            }
        }

        // Records without a pole get neither branch nor meter labels.
        List<VruRecord> vrus = DistributionBoard.All(db, tr).Where(v => !v.PoleId.IsNull).ToList();
        // Disposed by hand once the branch phase ends, so the timing covers only that phase.
        IDisposable branchScope = TraceLog.MeasureScope(StringTable.CPL());
        double textHeight = settings.ToUnits(settings.TextHeightM);
        ObjectId styleId = Labels.EnsureTextStyle(tr, db);
        HashSet<ObjectId> kept = new HashSet<ObjectId>();
        // Obstacle boxes and route segments require scanning the whole drawing. They stay null
        // until the first new leader actually needs them, and are then reused for every later
        // creation in this run.
        List<Extents3d>? boxes = null;
        List<(double X0, double Y0, double X1, double Y1)>? segments = null;
        bool blockAvailable = Labels.BlockAvailable(db, tr);
        foreach (VruRecord vru in vrus)
        foreach ((DistributionBoard.Branch branch, ObjectId lineId) in DistributionBoard.BranchLines(db, tr, vru))
        {
            Polyline line = (Polyline)tr.GetObject(lineId, OpenMode.ForRead);
            // A zero-length line would divide by zero when the ratio is computed and would give no
            // usable anchor.
            if (line.Length < 1e-9)
                continue;
            // The default anchor is the line midpoint. It is replaced when an existing label
            // supplies a stored ratio.
            Point3d anchor = line.GetPointAtDist(line.Length / 2);
            (string wire, string len) = BranchTexts(vru, branch, line.Length * (settings.MetersPerUnit ?? 1), settings);
            string poleHandle = vru.PoleId.Handle.ToString();
            // An existing label that is stored against a different pole handle, and carries
            // neither the moved flag (bRz) nor the tip-edited flag (bru), is erased. It is also
            // removed from the index, so the creation path below places a fresh one.
            if (branchLabels.TryGetValue((vru.Id, branch.Part), out var oldId) &&
                tr.GetObject(oldId, OpenMode.ForRead) is BlockReference old)
            {
                Dictionary<string, string> oldData = NzStore.Read(tr, old);
                if (oldData != null)
                {
                    string oldPole = oldData.GetValueOrDefault(StringTable.aiV());
                    if (oldPole is { Length: > 0 } && oldPole != poleHandle && !oldData.ContainsKey(StringTable.bRz()) &&
                        !oldData.ContainsKey(StringTable.bru()))
                    {
                        old.UpgradeOpen();
                        old.Erase();
                        branchLabels.Remove((vru.Id, branch.Part));
                    }
                }
            }
            // The hide key combines the record handle and the branch part, so each branch of a
            // record can be hidden on its own.
            string hideKey = StringTable.CPl() + vru.Id.Handle + StringTable.GetString150() + branch.Part;
            // Only a block reference that Labels.IsLeader accepts is reused. Anything else under
            // this key is left out of kept and is erased after the loop.
            if (branchLabels.TryGetValue((vru.Id, branch.Part), out var labelId) &&
                tr.GetObject(labelId, OpenMode.ForRead) is BlockReference label &&
                Labels.IsLeader(tr, label))
            {
                kept.Add(labelId);
                // A label that still exists is no longer treated as hidden, so its hide entry is
                // cleared.
                if (hidden.Contains(hideKey)) SymbolEdits.Unhide(db, tr, x => x == hideKey);
                Dictionary<string, string> data = NzStore.Read(tr, label) ?? new Dictionary<string, string>();
                // The stored ratio is clamped to [0, 1], and a missing or unparsable value gives
                // 0.5, the midpoint.
                double ratio = Math.Max(0,
                    Math.Min(1,
                        ReadDouble(data, StringTable.aYv(), 0.5)));
                Point3d position = label.Position;
                (double Length, double Angle)? tip =
                    Labels.GetTipPolar(label);
                // Stored data counts as complete only when all six position, tip and anchor keys
                // exist. Otherwise changed starts true so the data is rewritten.
                bool complete = data.ContainsKey(StringTable.brs()) && data.ContainsKey(StringTable.brT()) &&
                                data.ContainsKey(StringTable.brt()) && data.ContainsKey(StringTable.brU()) &&
                                data.ContainsKey(StringTable.bSh()) && data.ContainsKey(StringTable.bSI());
                Point3d? storedAnchor = null;
                bool changed = !complete;
                Point3d newAnchor;
                // Incomplete data or an unreadable tip: the anchor comes from the actual tip
                // point, or from the ratio when there is no tip. Without a stored ratio, the ratio
                // is recomputed by projecting that point onto the line; for example, a tip
                // projecting 10 units along a 40-unit line gives 0.25. storedAnchor keeps the
                // on-line point for saving.
                if (!complete || !tip.HasValue)
                {
                    Point3d? tipPoint = Labels.GetTipPoint(label);
                    newAnchor = tipPoint ?? line.GetPointAtDist(ratio * line.Length);
                    if (!data.ContainsKey(StringTable.aYv()))
                    {
                        Point3d closest = line.GetClosestPointTo(new Point3d(newAnchor.X, newAnchor.Y, line.Elevation), false);
                        ratio = Math.Max(0, Math.Min(1, line.GetDistAtPoint(closest) / line.Length));
                    }

                    storedAnchor = line.GetPointAtDist(ratio * line.Length);
                }
                else
                {
                    // Missing saved coordinates default to the midpoint anchor, which makes the
                    // shift test below see no move.
                    var savedAnchor = new Point3d(ReadDouble(data, StringTable.bSh(), anchor.X), ReadDouble(data, StringTable.bSI(), anchor.Y), anchor.Z);
                    // The label counts as moved by the user when its position differs from the
                    // stored one by more than 0.005 m converted to drawing units.
                    bool moved = new Point2d(position.X, position.Y).GetDistanceTo(new Point2d(
                        ReadDouble(data, StringTable.brs(), position.X),
                        ReadDouble(data, StringTable.brT(), position.Y))) > settings.ToUnits(0.005);
                    double savedLength = ReadDouble(data, StringTable.brt(), tip.Value.Length);
                    double savedAngle = ReadDouble(data, StringTable.brU(), tip.Value.Angle);
                    // IEEERemainder folds the angle difference into [-π, π]. An angle just below
                    // 2π and a saved angle of 0 therefore differ by about 1e-7, which is not
                    // counted as an edit.
                    double angleDiff = Math.Abs(Math.IEEERemainder(tip.Value.Angle - savedAngle, 2 * Math.PI));
                    // The length tolerance is relative, 1e-6 times the saved length, with a floor
                    // of 1e-6 for short tips.
                    bool tipEdited =
                        Math.Abs(tip.Value.Length - savedLength) > 1e-6 * Math.Max(1, savedLength) ||
                        angleDiff > 1e-6;
                    // A tip edited by the user sets the ratio from its projection onto the line
                    // and sets the bru flag. That flag also stops the pole-change erase above from
                    // discarding the label.
                    if (tipEdited)
                    {
                        Point3d? tipPoint = Labels.GetTipPoint(label);
                        if (tipPoint.HasValue)
                        {
                            Point3d tipAt = tipPoint.Value;
                            Point3d closest = line.GetClosestPointTo(new Point3d(tipAt.X, tipAt.Y, line.Elevation), false);
                            ratio = Math.Max(0, Math.Min(1, line.GetDistAtPoint(closest) / line.Length));
                            data[StringTable.bru()] = StringTable.GetString13();
                            changed = true;
                        }
                    }

                    if (moved)
                    {
                        data[StringTable.bRz()] = StringTable.GetString13();
                        changed = true;
                    }

                    // The anchor is re-derived from the ratio on the current line, so reshaping
                    // the polyline moves the anchor along with it.
                    newAnchor = line.GetPointAtDist(ratio * line.Length);
                    // Only an untouched label follows its anchor, moved as a whole so the leader
                    // keeps its offset. Example: saved anchor (100, 50) and new anchor (103, 46)
                    // give a displacement of (3, -4).
                    if (!tipEdited && !moved)
                    {
                        var shift = newAnchor - savedAnchor;
                        if (shift.Length > 1e-9)
                        {
                            label.UpgradeOpen();
                            label.TransformBy(Matrix3d.Displacement(new Vector3d(shift.X, shift.Y, 0)));
                            changed = true;
                        }
                    }
                }

                // The result is used as the text-changed flag. The call receives the new anchor
                // even when nothing else changed.
                bool textChanged = Labels.UpdateLeader(db, tr, label, newAnchor, wire, len);
                anchor = newAnchor;
                bool poleChanged = data.GetValueOrDefault(StringTable.aiV()) != poleHandle;
                // Stored data is rewritten only when text, geometry or the linked pole changed,
                // which avoids modifying untouched objects.
                if (!(textChanged | changed | poleChanged)) continue;
                if (!label.IsWriteEnabled) label.UpgradeOpen();
                (double Length, double Angle)? newTip = Labels.GetTipPolar(label);
                // The incomplete-data path saves the on-line point at the ratio. The other path
                // saves the recomputed anchor.
                Point3d savedAt = storedAnchor ?? anchor;
                data.Remove(StringTable.Nw());
                data.Remove(StringTable.WR());
                data[StringTable.BSz()] = branch.Part;
                data[StringTable.bSh()] = ToInvariantText(savedAt.X);
                data[StringTable.bSI()] = ToInvariantText(savedAt.Y);
                data[StringTable.aiV()] = poleHandle;
                data[StringTable.brs()] = ToInvariantText(label.Position.X);
                data[StringTable.brT()] = ToInvariantText(label.Position.Y);
                data[StringTable.aYv()] = ToInvariantText(ratio);
                if (newTip.HasValue)
                {
                    (double Length, double Angle) polar = newTip.Value;
                    data[StringTable.brt()] = ToInvariantText(polar.Length);
                    data[StringTable.brU()] = ToInvariantText(polar.Angle);
                }

                // The label is stored with kind aPA and linked to the record, matching the key the
                // index phase builds on the next run.
                NzStore.Write(tr, label, StringTable.aPA(), data, vru.Id);
                continue;
            }

            // Creation needs the leader block. Without it, an existing label that was not reused
            // is erased after the loop, and no replacement is made.
            if (!blockAvailable) continue;
            // A branch with a hide entry and no label is not recreated.
            if (hidden.Contains(hideKey)) continue;
            if (boxes == null)
                using (TraceLog.MeasureScope(StringTable.CPM()))
                    boxes = Labels.LeaderBoxes(db, tr).Concat(LeaderTextBoxes(tr, ms, textHeight)).ToList();
            if (segments == null)
                using (TraceLog.MeasureScope(StringTable.CPm()))
                    segments = CollectRouteSegments(db, tr);
            // Shelf offsets in text heights: 10 m in units divided by the text height, minus 2,
            // with a minimum of 1. If ToUnits(10) is 10 and the text height is 0.25, maxShelf is
            // 38 and the shelves run 0, 0.5, … 38 (77 values).
            double maxShelf = Math.Max(1, settings.ToUnits(10) / textHeight - 2);
            double[] shelves = Enumerable.Range(0, (int)Math.Floor(maxShelf / 0.5) + 1).Select(a => a * 0.5).ToArray();
            BlockReference created;
            using (TraceLog.MeasureScope(StringTable.CPN()))
                created = Labels.CreateLeader(db, tr, EnsureWritableModelSpace(), anchor, wire, len, settings, false, StringTable.bpI(),
                    7, 2, boxes, false, shelves, segments, StringTable.bpi());
            // LastPlacementClean is read straight after CreateLeader. When it is false, a note
            // naming the wire text and the pole number (or a fallback) is queued for TakeNotes.
            if (!Labels.LastPlacementClean)
                ManualNotes.Add(StringTable.CPn() + wire + StringTable.CPO() + (Drawing.ReadPole(tr, vru.PoleId)?.Number ?? StringTable.qd()) +
                                StringTable.CPo());
            // Queued so that FitNew can re-save the geometry of the new leader later.
            NewLeaders.Add(created.ObjectId);
            (double Length, double Angle)? createdTip = Labels.GetTipPolar(created);
            Dictionary<string, string> createdData = new Dictionary<string, string>
            {
                [StringTable.BSz()] = branch.Part,
                [StringTable.bSh()] = ToInvariantText(anchor.X),
                [StringTable.bSI()] = ToInvariantText(anchor.Y),
                [StringTable.aiV()] = poleHandle,
                [StringTable.brs()] = ToInvariantText(created.Position.X),
                [StringTable.brT()] = ToInvariantText(created.Position.Y),
                [StringTable.aYv()] = StringTable.CPP()
            };
            if (createdTip.HasValue)
            {
                (double Length, double Angle) polar = createdTip.Value;
                createdData[StringTable.brt()] = ToInvariantText(polar.Length);
                createdData[StringTable.brU()] = ToInvariantText(polar.Angle);
            }

            NzStore.Write(tr, created, StringTable.aPA(), createdData, vru.Id);
            kept.Add(created.ObjectId);
        }

        // Branch labels neither reused nor created in this run are erased, which includes labels
        // of records or branches that no longer exist.
        foreach (ObjectId id in branchLabels.Values.Where(a => !kept.Contains(a)))
            tr.GetObject(id, OpenMode.ForWrite).Erase();
        branchScope.Dispose();
        using IDisposable meterScope = TraceLog.MeasureScope(StringTable.CPp());
        // Each record is mapped to the pole its meter belongs to, as given by MeterPole, which may
        // differ from the record's own PoleId.
        Dictionary<ObjectId, ObjectId> meterPole =
            vrus.ToDictionary(a => a.Id, a => DistributionBoard.MeterPole(tr, a, settings));
        // Records are grouped by meter pole, de-duplicated through DistributionBoard.Distinct and
        // turned into text lines. A group may end up with no lines.
        Dictionary<ObjectId, List<string>> byPole =
            vrus.GroupBy(a => meterPole[a.Id])
                .ToDictionary(a => a.Key, a => MeterLines(DistributionBoard.Distinct(a, settings)));
        // Meter labels whose pole has no group or no lines are erased. ToList fixes the selection
        // before any erasure happens.
        foreach (var stale in meterLabels.Where(a => !byPole.TryGetValue(a.Key, out var poleLines) || poleLines.Count == 0).ToList())
            tr.GetObject(stale.Value, OpenMode.ForWrite).Erase();
        // Block-style meter labels are used only when both the leader block and the meter block
        // are available.
        bool meterBlocks = blockAvailable && Labels.MeterBlockAvailable(db, tr);
        double poleRadius = settings.ToUnits(settings.PoleDiameterM) / 2;
        // Per pole, the cases are tried in this order: a block accepted by Labels.A is updated in
        // place; a leader-style block is replaced; an MLeader is converted to a block; with
        // blocks, a new block is created; without blocks, an existing MLeader is updated or a new
        // one is made.
        foreach ((ObjectId poleId, List<string> lines) in byPole.Select(a => (a.Key, a.Value)))
        {
            if (lines.Count == 0)
                continue;
            PoleRecord pole = Drawing.ReadPole(tr, poleId);
            if (pole == null)
                continue;
            string meterKey = "pl:" + poleId.Handle;
            // A hidden pole stays unlabelled unless a label still exists. In that case the hide
            // entry is cleared and the label is processed.
            if (hidden.Contains(meterKey))
            {
                if (!meterLabels.ContainsKey(poleId))
                    continue;
                SymbolEdits.Unhide(db, tr, x => x == meterKey);
            }

            // The cleaned, joined text is compared and written only by the MLeader paths. The
            // block paths pass the raw lines.
            string text = FontSafe.Clean(string.Join(StringTable.Fr(), lines));
            if (meterBlocks && meterLabels.TryGetValue(poleId, out ObjectId blockId) &&
                tr.GetObject(blockId, OpenMode.ForRead) is BlockReference block && Labels.A(tr, block))
            {
                Dictionary<string, string> data =
                    NzStore.Read(tr, block) ?? new Dictionary<string, string>();
                Point3d savedPole = new Point3d(ReadDouble(data, StringTable.bSh(), pole.Position.X),
                    ReadDouble(data, StringTable.bSI(), pole.Position.Y), pole.Position.Z);
                // A label with no stored position counts as changed. One moved by the user gets
                // the Ws flag and is not dragged along with the pole.
                bool hasPosition = data.ContainsKey(StringTable.brs()) && data.ContainsKey(StringTable.brT());
                bool moved = hasPosition &&
                             new Point2d(block.Position.X, block.Position.Y).GetDistanceTo(new Point2d(
                                 ReadDouble(data, StringTable.brs(), block.Position.X), ReadDouble(data, StringTable.brT(), block.Position.Y))) >
                             settings.ToUnits(0.005);
                bool changed = !hasPosition | moved;
                if (moved) data[StringTable.Ws()] = StringTable.GetString13();
                // When the pole itself moved and the label was not moved by hand, the block is
                // displaced by the pole shift.
                Vector3d shift = pole.Position - savedPole;
                if (hasPosition && !moved && shift.Length > 1e-9)
                {
                    block.UpgradeOpen();
                    block.TransformBy(Matrix3d.Displacement(new Vector3d(shift.X, shift.Y, 0)));
                    changed = true;
                }

                // Opened for write before the Labels.A calls below, and the result of the first
                // call feeds changed.
                if (!block.IsWriteEnabled) block.UpgradeOpen();
                if (Labels.A(db, tr, block, lines))
                    changed = true;
                // The tip is compared before and after the call at the next line. A movement above
                // 1e-6 units counts as a change that must be saved.
                Point3d? tipBefore = Labels.GetTipPoint(block);
                Labels.A(tr, block, pole.Position, poleRadius);
                if (tipBefore.HasValue)
                {
                    Point3d before = tipBefore.Value;
                    Point3d? tipAfter = Labels.GetTipPoint(block);
                    if (tipAfter.HasValue)
                    {
                        Point3d after = tipAfter.Value;
                        if (before.DistanceTo(after) > 1e-6) changed = true;
                    }
                }

                if (!changed) continue;
                WriteMeterLink(block, data, pole);
                continue;
            }

            // A label that is a leader-style block is rebuilt as a meter block. Its centre comes
            // from Labels.C extents, or from its position when those are missing, and its flip
            // state is kept.
            if (meterBlocks && meterLabels.TryGetValue(poleId, out ObjectId leaderBlockId) &&
                tr.GetObject(leaderBlockId, OpenMode.ForRead) is BlockReference leaderBlock && Labels.IsLeader(tr, leaderBlock))
            {
                Dictionary<string, string> data =
                    NzStore.Read(tr, leaderBlock) ?? new Dictionary<string, string>();
                Extents3d? extents = Labels.C(tr, leaderBlock);
                Point3d center = extents.HasValue
                    ? new Point3d((extents.Value.MinPoint.X + extents.Value.MaxPoint.X) / 2,
                        (extents.Value.MinPoint.Y + extents.Value.MaxPoint.Y) / 2, 0)
                    : leaderBlock.Position;
                bool flipped = Labels.IsFlippedFlagSet(leaderBlock);
                leaderBlock.UpgradeOpen();
                leaderBlock.Erase();
                BlockReference created = CreateMeterLabel(pole, lines, center, flipped);
                WriteMeterLink(created, data, pole);
                continue;
            }

            // A plain MLeader is converted to a block. The label is flipped when the text centre
            // lies left of the pole.
            if (meterBlocks && meterLabels.TryGetValue(poleId, out ObjectId meterLeaderId) &&
                tr.GetObject(meterLeaderId, OpenMode.ForRead) is MLeader meterLeader)
            {
                Dictionary<string, string> data = NzStore.Read(tr, meterLeader) ?? new Dictionary<string, string>();
                Point3d center = LeaderTextCenter(meterLeader, textHeight);
                bool flipped = center.X < pole.Position.X;
                BlockReference created = CreateMeterLabel(pole, lines, center, flipped);
                meterLeader.UpgradeOpen();
                meterLeader.Erase();
                WriteMeterLink(created, data, pole);
                continue;
            }

            // No reusable label exists. Any remaining linked object is erased, and a spot is
            // chosen from estimated sizes: 0.7 text heights per character of the longest line, and
            // 1.6 per line. Three lines of at most 12 characters at height 2 give 16.8 by 9.6.
            if (meterBlocks)
            {
                if (meterLabels.TryGetValue(poleId, out ObjectId staleId) && !staleId.IsErased)
                    tr.GetObject(staleId, OpenMode.ForWrite).Erase();
                Point3d spot = FindFreeLabelSpot(db, tr, settings, pole, vrus.Where(a => meterPole[a.Id] == poleId),
                    lines.Max(a => a.Length) * textHeight * 0.7, lines.Count * textHeight * 1.6, textHeight);
                (double Width, double Height) size = InstallLabels.TextSize(lines, textHeight, 0);
                double width = size.Width;
                double height = size.Height;
                // FindFreeLabelSpot returns a top-left corner, so half the measured size is added
                // to reach the centre.
                Point3d center = new Point3d(spot.X + width / 2, spot.Y - height / 2, spot.Z);
                BlockReference created = CreateMeterLabel(pole, lines, center, center.X < pole.Position.X);
                WriteMeterLink(created, new Dictionary<string, string>(), pole);
                continue;
            }

            // Without meter blocks, an existing MLeader is rewritten only when its text, its pole
            // position or its mask setting differs.
            if (meterLabels.TryGetValue(poleId, out ObjectId existingId) &&
                tr.GetObject(existingId, OpenMode.ForRead) is MLeader existing)
            {
                Dictionary<string, string> data = NzStore.Read(tr, existing) ?? new Dictionary<string, string>();
                var savedPole = new Point3d(ReadDouble(data, StringTable.bSh(), pole.Position.X), ReadDouble(data, StringTable.bSI(), pole.Position.Y),
                    pole.Position.Z);
                Vector3d shift = pole.Position - savedPole;
                MText mtext = existing.MText;
                if (mtext.Contents != text || shift.Length > 1e-9 || mtext.BackgroundFill != settings.LabelMasks)
                {
                    existing.UpgradeOpen();
                    // The text location is captured before the content changes and re-applied
                    // after the MText is assigned back, shifted by the pole's movement.
                    Point3d location = existing.TextLocation + shift;
                    mtext.Contents = text;
                    ApplyLabelMask(mtext, settings.LabelMasks);
                    existing.MText = mtext;
                    existing.TextLocation = location;
                    // The leader line index saved at creation, defaulting to 0. A failing
                    // SetFirstVertex is ignored so the text and data are still saved.
                    int leaderIndex = (int)ReadDouble(data, StringTable.CPq(), 0);
                    try
                    {
                        existing.SetFirstVertex(leaderIndex, pole.Position);
                    }
                    catch
                    {
                    }

                    data.Remove(StringTable.Nw());
                    data.Remove(StringTable.WR());
                    data[StringTable.bSh()] = pole.Position.X.ToString(StringTable.Qm(), CultureInfo.InvariantCulture);
                    data[StringTable.bSI()] = pole.Position.Y.ToString(StringTable.Qm(), CultureInfo.InvariantCulture);
                    NzStore.Write(tr, existing, StringTable.WQ(), data, poleId);
                }

                mtext.Dispose();
                continue;
            }

            // New MLeader path: the text goes at a free spot near the pole, and one leader line
            // runs to the pole position.
            MLeader newLeader = new MLeader();
            newLeader.SetDatabaseDefaults(db);
            newLeader.ContentType = ContentType.MTextContent;
            var newText = new MText();
            newText.SetDatabaseDefaults(db);
            newText.TextStyleId = styleId;
            newText.TextHeight = textHeight;
            newText.Contents = text;
            Point3d textAt = FindFreeLabelSpot(db, tr, settings, pole, vrus.Where(a => meterPole[a.Id] == poleId),
                lines.Max(a => a.Length) * textHeight * 0.7, lines.Count * textHeight * 1.6, textHeight);
            newText.Location = textAt;
            // The text angle follows the current view. InsertAngle is set only for a non-zero
            // angle.
            DrawingMath.SetTextAngle(newText, DrawingMath.GetViewAngle(db));
            ApplyLabelMask(newText, settings.LabelMasks);
            if (Math.Abs(DrawingMath.GetTextAngle(newText)) > 1e-12) newLeader.TextAngleType = TextAngleType.InsertAngle;
            newLeader.MText = newText;
            newLeader.TextStyleId = styleId;
            newLeader.TextHeight = textHeight;
            newLeader.EnableLanding = true;
            newLeader.EnableDogleg = false;
            newLeader.LandingGap = textHeight * 0.3;
            newLeader.ArrowSize = textHeight * 0.8;
            newLeader.LayerId = Drawing.EnsureLayer(db, tr, StringTable.bpI(), 7);
            newLeader.SetTextAttachmentType(TextAttachmentType.AttachmentMiddleOfTop, LeaderDirectionType.LeftLeader);
            newLeader.SetTextAttachmentType(TextAttachmentType.AttachmentMiddleOfTop, LeaderDirectionType.RightLeader);
            // The returned index is stored under CPq so later syncs can move this line's first
            // vertex to the pole.
            int newIndex = newLeader.AddLeaderLine(pole.Position);
            newLeader.TextLocation = textAt;
            // The entity is appended to model space before it is registered with the transaction,
            // as AutoCAD requires for new objects.
            EnsureWritableModelSpace().AppendEntity(newLeader);
            tr.AddNewlyCreatedDBObject(newLeader, true);
            NzStore.Write(tr, newLeader, StringTable.WQ(),
                new Dictionary<string, string>
                {
                    [StringTable.bSh()] = pole.Position.X.ToString(StringTable.Qm(), CultureInfo.InvariantCulture),
                    [StringTable.bSI()] = pole.Position.Y.ToString(StringTable.Qm(), CultureInfo.InvariantCulture),
                    [StringTable.CPq()] = newIndex.ToString(CultureInfo.InvariantCulture)
                }, poleId);
        }

        // Model space was opened for read. It is upgraded on first use only, so a sync that
        // creates nothing never opens it for write.
        BlockTableRecord EnsureWritableModelSpace()
        {
            if (!ms.IsWriteEnabled) ms.UpgradeOpen();
            return ms;
        }

        // Normalises the link data of a meter block. It drops the leader-index key, which has no
        // meaning for a block, records the pole and label positions for the next shift and move
        // tests, sets the DVn flag, and writes the data with kind WQ linked to the pole.
        void WriteMeterLink(BlockReference target, Dictionary<string, string> linkData, PoleRecord targetPole)
        {
            if (!target.IsWriteEnabled) target.UpgradeOpen();
            linkData.Remove(StringTable.Nw());
            linkData.Remove(StringTable.WR());
            linkData.Remove(StringTable.CPq());
            linkData[StringTable.bSh()] = ToInvariantString(targetPole.Position.X);
            linkData[StringTable.bSI()] = ToInvariantString(targetPole.Position.Y);
            linkData[StringTable.brs()] = ToInvariantString(target.Position.X);
            linkData[StringTable.brT()] = ToInvariantString(target.Position.Y);
            linkData[StringTable.DVn()] = StringTable.GetString13();
            NzStore.Write(tr, target, StringTable.WQ(), linkData, targetPole.Id);
        }

        // Builds a meter block at the pole, applies three Labels.A calls, and records the intended
        // centre in NewMeters so that FitNew can re-centre the block later.
        BlockReference CreateMeterLabel(PoleRecord targetPole, List<string> meterLines, Point3d labelCenter, bool flip)
        {
            BlockReference meterLabel = Labels.CreateLeader(db, tr, EnsureWritableModelSpace(), targetPole.Position,
                string.Join(StringTable.Fr(), meterLines), StringTable.GetString30(), settings, flip, StringTable.bpI(), 7, 3.5,
                null, false, null, null, StringTable.Bsm());
            Labels.A(db, tr, meterLabel, meterLines);
            Labels.A(tr, meterLabel, labelCenter, meterLines.Count * textHeight * 1.6, flip);
            Labels.A(tr, meterLabel, targetPole.Position, poleRadius);
            NewMeters[meterLabel.ObjectId] = labelCenter;
            return meterLabel;
        }
    }

    /// <summary>
    /// Picks the top-left corner for a label near a pole. It collects directions from the pole that
    /// are already busy and obstacle boxes within 25 text heights, then scores 24 candidates (3
    /// radii × 8 angles). The score rewards angular distance from the nearest busy direction,
    /// subtracts 10 per overlap, and subtracts 0.5 per 3 text heights of extra radius.
    /// </summary>
    internal static Point3d FindFreeLabelSpot(Database db, Transaction tr, ProjectSettings settings, PoleRecord pole, IEnumerable<VruRecord> vrus,
        double width, double height, double textHeight, IEnumerable<Extents3d>? extra = null)
    {
        // Slot 0 starts at π/3 so Min always has a value. It is replaced by the direction to this
        // pole's linked block of kind GetString67 when one is found.
        List<double> busy = new List<double> { Math.PI / 3 };
        foreach (ObjectId id in Drawing.AllRoutes(db, tr).Concat(CableLayout.AllLines(db, tr).Select(a => a.Id)))
        {
            if (id.IsErased) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Polyline route) continue;
            Point3d at = new Point3d(pole.Position.X, pole.Position.Y, route.Elevation);
            Point3d closest = route.GetClosestPointTo(at, false);
            // Only routes and cable lines passing within 0.2 m of the pole contribute busy
            // directions.
            if (closest.DistanceTo(at) > settings.ToUnits(0.2)) continue;
            double dist = route.GetDistAtPoint(closest);
            // Directions toward the points one step (5 m, or the route length if shorter) before
            // and after the pole along the route are recorded. With the pole 2 units along and a
            // step of 5, only the forward point exists.
            double step = Math.Min(settings.ToUnits(5), route.Length);
            if (dist - step > -1e-9) RecordBusyAngle(route.GetPointAtDist(Math.Max(0, dist - step)));
            if (dist + step < route.Length + 1e-9) RecordBusyAngle(route.GetPointAtDist(Math.Min(route.Length, dist + step)));
        }

        foreach (VruRecord vru in vrus)
            RecordBusyAngle(vru.Position);
        BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),
            OpenMode.ForRead);
        foreach (ObjectId id in modelSpace)
        {
            if (id.ObjectClass.DxfName != StringTable.fn() || id.IsErased) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference block) continue;
            if (NzStore.Kind(tr, block) != StringTable.GetString67() || NzStore.ReadLink(tr, block) != pole.Id) continue;
            try
            {
                Extents3d extents = block.GeometricExtents;
                Point3d center = new Point3d((extents.MinPoint.X + extents.MaxPoint.X) / 2, (extents.MinPoint.Y + extents.MaxPoint.Y) / 2, 0);
                // The Manhattan test skips a block centred on the pole, where Atan2 would give a
                // meaningless direction.
                if (Math.Abs(center.X - pole.Position.X) + Math.Abs(center.Y - pole.Position.Y) > 1e-6)
                    busy[0] = Math.Atan2(center.Y - pole.Position.Y, center.X - pole.Position.X);
            }
            catch
            {
            }

            // The scan stops at the first linked block, even when reading its extents failed.
            break;
        }

        List<Extents3d> boxes = new List<Extents3d>();
        if (extra != null)
            boxes.AddRange(extra);
        double reach = 25 * textHeight;
        foreach (ObjectId id in modelSpace)
        {
            if (id.IsErased) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Entity entity) continue;
            string kind = NzStore.Kind(tr, entity);
            // Only entities carrying one of the listed kinds count as obstacles.
            if (!(kind == StringTable.ph() || kind == StringTable.aif() || kind == StringTable.GetString67() ||
                  kind == StringTable.aPA() || kind == StringTable.WQ() || kind == StringTable.Wq() ||
                  kind == StringTable.aiF() || kind == StringTable.aPP()))
                continue;
            // MLeader boxes are estimated from their text rows with TextLocation as the top-left
            // corner, and are kept only when that corner lies within reach.
            if (entity is MLeader leader && leader.ContentType == ContentType.MTextContent)
            {
                MText mtext = leader.MText;
                string[] rows = mtext.Contents.Split(new[] { StringTable.Fr() }, StringSplitOptions.None);
                mtext.Dispose();
                (double textWidth, double textDepth) = InstallLabels.TextSize(rows, textHeight, 0);
                Point3d at = leader.TextLocation;
                if (Math.Abs(at.X - pole.Position.X) < reach &&
                    Math.Abs(at.Y - pole.Position.Y) < reach)
                    boxes.Add(new Extents3d(new Point3d(at.X, at.Y - textDepth, 0), new Point3d(at.X + textWidth, at.Y, 0)));
            }
            else
            {
                try
                {
                    Extents3d extents = entity.GeometricExtents;
                    // Other entities are kept when their extents overlap the reach square.
                    // Entities whose extents cannot be read are ignored.
                    if (extents.MinPoint.X > pole.Position.X + reach ||
                        extents.MaxPoint.X < pole.Position.X - reach ||
                        extents.MinPoint.Y > pole.Position.Y + reach ||
                        extents.MaxPoint.Y < pole.Position.Y - reach)
                        continue;
                    boxes.Add(extents);
                }
                catch
                {
                }
            }
        }

        List<(double, double, double, double)> segs = CollectRouteSegments(db, tr).Where(SegmentNearPole).ToList();
        double bestAngle = 0;
        double bestRadius = 4;
        double bestScore = double.MinValue;
        // Ties keep the earliest candidate because of the strict comparison, so smaller radii and
        // angles from -45° win. Example: angle 0 with busy directions π/2 and π, one overlap,
        // radius 7 scores 1.571 - 10 - 0.5 ≈ -8.93.
        foreach (double radius in new double[] { 4, 7, 10 })
        for (int index = 0; index < 8; index++)
        {
            double angle = -Math.PI / 4 + index * Math.PI / 4;
            double score = busy.Min(b =>
                Math.Abs(Math.IEEERemainder(angle - b, 2 * Math.PI))) - 10 * CountOverlaps(PointAtRadius(angle, radius)) -
                        0.5 * (radius - 4) / 3;
            if (score > bestScore + 1e-6)
            {
                bestScore = score;
                bestAngle = angle;
                bestRadius = radius;
            }
        }

        return PointAtRadius(bestAngle, bestRadius);

        void RecordBusyAngle(Point3d point)
        {
            Vector3d offset = point - pole.Position;
            if (offset.Length > 1e-9)
                busy.Add(Math.Atan2(offset.Y, offset.X));
        }

        // Places the box beside a ring point at distance × textHeight. A box to the left ends at
        // the ring, one to the right starts there, and one near vertical is centred. Likewise, an
        // upward box has its bottom edge on the ring and a downward box its top edge.
        Point3d PointAtRadius(double direction, double distance = 4)
        {
            Point3d ring = pole.Position + new Vector3d(Math.Cos(direction), Math.Sin(direction), 0) * (distance * textHeight);
            return new Point3d(
                ring.X - (Math.Cos(direction) < -0.3 ? width : Math.Cos(direction) > 0.3 ? 0 : width / 2),
                ring.Y + (Math.Sin(direction) > 0.3 ? height : Math.Sin(direction) < -0.3 ? 0 : height / 2),
                pole.Position.Z);
        }

        // A bounding-box test of each segment against the reach square around the pole.
        bool SegmentNearPole((double, double, double, double) seg)
            => Math.Min(seg.Item1, seg.Item3) < pole.Position.X + reach &&
               Math.Max(seg.Item1, seg.Item3) > pole.Position.X - reach &&
               Math.Min(seg.Item2, seg.Item4) < pole.Position.Y + reach &&
               Math.Max(seg.Item2, seg.Item4) > pole.Position.Y - reach;

        // Counts boxes touching the candidate rectangle (edges inclusive) plus route segments that
        // intersect it.
        int CountOverlaps(Point3d corner)
            => boxes.Count(box => !(corner.X + width < box.MinPoint.X) && !(corner.X > box.MaxPoint.X) &&
                                  !(corner.Y < box.MinPoint.Y) && !(corner.Y - height > box.MaxPoint.Y)) +
               segs.Count(seg => SegmentIntersectsRect(seg, corner.X, corner.Y - height, corner.X + width, corner.Y));
    }

    /// <summary>
    /// A segment meets the rectangle when either endpoint lies inside (edges inclusive) or when it
    /// crosses one of the four edges.
    /// </summary>
    internal static bool SegmentIntersectsRect(ValueTuple<double, double, double, double> seg, double minX, double minY, double maxX, double maxY)
    {
        if (Inside(seg.Item1, seg.Item2) || Inside(seg.Item3, seg.Item4)) return true;
        return Crosses(minX, minY, maxX, minY) || Crosses(maxX, minY, maxX, maxY) ||
               Crosses(maxX, maxY, minX, maxY) || Crosses(minX, maxY, minX, minY);

        bool Inside(double x, double y)
            => x >= minX && x <= maxX && y >= minY && y <= maxY;

        bool Crosses(double x1, double y1, double x2, double y2)
        {
            // t is the position along the segment and u the position along the edge. Both in [0,
            // 1] means they cross. Example: segment (0,1)-(4,1) against edge (2,0)-(2,3) gives t
            // 0.5 and u 1/3, meeting at (2, 1). A near-zero denominator means parallel lines,
            // which count as not crossing.
            double denom = (seg.Item3 - seg.Item1) * (y2 - y1) - (seg.Item4 - seg.Item2) * (x2 - x1);
            if (Math.Abs(denom) < 1e-12) return false;
            double t = ((x1 - seg.Item1) * (y2 - y1) - (y1 - seg.Item2) * (x2 - x1)) / denom;
            double u = ((x1 - seg.Item1) * (seg.Item4 - seg.Item2) - (y1 - seg.Item2) * (seg.Item3 - seg.Item1)) / denom;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }
    }

    /// <summary>
    /// Returns the queued notes without duplicates and empties the queue, so each note is reported
    /// once.
    /// </summary>
    public static List<string> TakeNotes()
    {
        List<string> notes = ManualNotes.Distinct().ToList();
        ManualNotes.Clear();
        return notes;
    }

    /// <summary>
    /// Flattens every route and cable-line polyline into straight vertex-to-vertex segments as (x0,
    /// y0, x1, y1) tuples.
    /// </summary>
    internal static List<ValueTuple<double, double, double, double>> CollectRouteSegments(Database db, Transaction tr)
    {
        var segments = new List<ValueTuple<double, double, double, double>>();
        foreach (ObjectId id in Drawing.AllRoutes(db, tr).Concat(CableLayout.AllLines(db, tr).Select(a => a.Id)))
        {
            if (id.IsErased) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not Polyline route) continue;
            for (int index = 0; index < route.NumberOfVertices - 1; index++)
            {
                Point2d start = route.GetPoint2dAt(index);
                Point2d end = route.GetPoint2dAt(index + 1);
                segments.Add((start.X, start.Y, end.X, end.Y));
            }
        }

        return segments;
    }

    /// <summary>
    /// Lazily yields estimated text boxes of MLeader labels with either of two kinds. MText width
    /// limits the measured width, and TextLocation is taken as the top-left corner.
    /// </summary>
    private static IEnumerable<Extents3d> LeaderTextBoxes(Transaction tr, BlockTableRecord ms, double textHeight)
    {
        foreach (ObjectId id in ms)
        {
            if (id.IsErased || id.ObjectClass.DxfName != StringTable.Wp()) continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not MLeader leader) continue;
            string kind = NzStore.Kind(tr, leader);
            if (kind != StringTable.WQ() && kind != StringTable.Wq()) continue;
            if (leader.ContentType != ContentType.MTextContent) continue;
            MText mtext = leader.MText;
            string[] rows = mtext.Contents.Split(new[] { StringTable.Fr() }, StringSplitOptions.None);
            double maxWidth = mtext.Width;
            mtext.Dispose();
            (double width, double height) = InstallLabels.TextSize(rows, textHeight, maxWidth);
            Point3d at = leader.TextLocation;
            yield return new Extents3d(new Point3d(at.X, at.Y - height, 0), new Point3d(at.X + width, at.Y, 0));
        }
    }

    /// <summary>
    /// Runs two passes, each in its own committed transaction: meter blocks are re-centred, then
    /// new branch leaders are refreshed. Entries are removed from the static queues before the work
    /// starts, so a failure is logged and never retried.
    /// </summary>
    public static void FitNew(Database db)
    {
        List<KeyValuePair<ObjectId, Point3d>> pending = NewMeters.Where(a => a.Key.Database == db).ToList();
        foreach (var entry in pending) NewMeters.Remove(entry.Key);
        if (pending.Count > 0)
            try
            {
                using Transaction tr = db.TransactionManager.StartTransaction();
                foreach ((ObjectId id, Point3d center) in pending.Select(a => (a.Key, a.Value)))
                {
                    if (id.IsErased || !id.IsValid) continue;
                    if (tr.GetObject(id, OpenMode.ForWrite) is not BlockReference label) continue;
                    Dictionary<string, string> data = NzStore.Read(tr, label);
                    if (data == null) continue;
                    Point3d? tip = Labels.GetTipPoint(label);
                    if (!tip.HasValue) continue;
                    Point3d tipAt = tip.Value;
                    ObjectId poleId = NzStore.ReadLink(tr, label);
                    PoleRecord pole = Drawing.ReadPole(tr, poleId);
                    // The tip-to-pole distance is measured first and re-applied at the end, so
                    // re-centring does not change it.
                    double shelf = pole != null
                        ? new Point2d(tipAt.X, tipAt.Y).GetDistanceTo(new Point2d(pole.Position.X, pole.Position.Y))
                        : 0;
                    Labels.A(tr, label, tipAt, 0);
                    Extents3d? extents = Labels.C(tr, label);
                    if (extents.HasValue)
                    {
                        Extents3d box = extents.Value;
                        // The block is displaced so that its extents centre lands on the centre
                        // recorded when it was created.
                        Vector3d shift = new Vector3d(center.X - (box.MinPoint.X + box.MaxPoint.X) / 2,
                            center.Y - (box.MinPoint.Y + box.MaxPoint.Y) / 2, 0);
                        if (shift.Length > 1e-9)
                            label.TransformBy(Matrix3d.Displacement(shift));
                    }

                    if (pole != null) Labels.A(tr, label, pole.Position, shelf);
                    data.Remove(StringTable.Nw());
                    data.Remove(StringTable.WR());
                    // Only the stored position is refreshed, and the kind and pole link are kept.
                    data[StringTable.brs()] = ToInvariantValue(label.Position.X);
                    data[StringTable.brT()] = ToInvariantValue(label.Position.Y);
                    NzStore.Write(tr, label, StringTable.WQ(), data, poleId);
                }

                tr.Commit();
            }
            catch (Exception ex)
            {
                ErrorLog.Note(ex, StringTable.CPR(), StringTable.CPk());
            }

        // Both the count test and the per-database filter are needed, because the set holds
        // leaders from every open database.
        if (NewLeaders.Count == 0) return;
        List<ObjectId> leaders = NewLeaders.Where(a => a.Database == db).ToList();
        foreach (ObjectId id in leaders) NewLeaders.Remove(id);
        try
        {
            using Transaction tr = db.TransactionManager.StartTransaction();
            foreach (ObjectId id in leaders)
            {
                if (id.IsErased || !id.IsValid) continue;
                if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference label) continue;
                Point3d? tip = Labels.GetTipPoint(label);
                if (!tip.HasValue) continue;
                Point3d tipAt = tip.Value;
                // Non-empty attribute texts are read top to bottom. When there are exactly two,
                // UpdateLeader is re-run with them at the current tip.
                List<string> texts = label.AttributeCollection.Cast<ObjectId>()
                    .Select(a => (AttributeReference)tr.GetObject(a, OpenMode.ForRead))
                    .Where(a => a.TextString.Length > 0)
                    .OrderByDescending(a => a.Position.Y)
                    .Select(a => a.TextString)
                    .ToList();
                if (texts.Count == 2) Labels.UpdateLeader(db, tr, label, tipAt, texts[0], texts[1]);
                Dictionary<string, string> data = NzStore.Read(tr, label);
                if (data == null) continue;
                (double Length, double Angle)? polar = Labels.GetTipPolar(label);
                if (!polar.HasValue) continue;
                (double length, double angle) = polar.Value;
                if (!label.IsWriteEnabled) label.UpgradeOpen();
                ObjectId vruId = NzStore.ReadLink(tr, label);
                data.Remove(StringTable.Nw());
                data.Remove(StringTable.WR());
                // Position, tip polar and tip point are saved, so the next Sync treats this
                // geometry as untouched.
                data[StringTable.brs()] = ToInvariantDigits(label.Position.X);
                data[StringTable.brT()] = ToInvariantDigits(label.Position.Y);
                data[StringTable.brt()] = ToInvariantDigits(length);
                data[StringTable.brU()] = ToInvariantDigits(angle);
                Point3d? newTip = Labels.GetTipPoint(label);
                if (newTip.HasValue)
                {
                    Point3d tipPoint = newTip.Value;
                    data[StringTable.bSh()] = ToInvariantDigits(tipPoint.X);
                    data[StringTable.bSI()] = ToInvariantDigits(tipPoint.Y);
                }

                NzStore.Write(tr, label, StringTable.aPA(), data, vruId);
            }

            tr.Commit();
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.CPR(), StringTable.CPk());
        }
    }

    /// <summary>
    /// Turning masking off clears only BackgroundFill. Turning it on also uses the drawing
    /// background colour with a 1.2 scale factor.
    /// </summary>
    internal static void ApplyLabelMask(MText mtext, bool masked)
    {
        mtext.BackgroundFill = masked;
        if (!masked) return;
        mtext.UseBackgroundColor = true;
        mtext.BackgroundScaleFactor = 1.2;
    }

    /// <summary>
    /// Parses with the invariant culture. A missing key, which gives null, or an unparsable value
    /// returns the fallback.
    /// </summary>
    private static double ReadDouble(Dictionary<string, string> data, string key, double fallback)
        => double.TryParse(data.GetValueOrDefault(key), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
            ? value
            : fallback;

    /// <summary>
    /// Gives exactly the same text as ToInvariantString, ToInvariantValue and ToInvariantDigits, so
    /// data written by any of them parses back through ReadDouble.
    /// </summary>
    internal static string ToInvariantText(double value)
        => value.ToString(StringTable.Qm(), CultureInfo.InvariantCulture);

    internal static string ToInvariantString(double value)
        => value.ToString(StringTable.Qm(), CultureInfo.InvariantCulture);

    internal static string ToInvariantValue(double value)
        => value.ToString(StringTable.Qm(), CultureInfo.InvariantCulture);

    internal static string ToInvariantDigits(double value)
        => value.ToString(StringTable.Qm(), CultureInfo.InvariantCulture);
}
