/*
 * Decides which poles get grounding and keeps the drawing's grounding symbols in step with those
 * decisions. Apply reads poles and calculation inputs and builds a GroundNode list for each TP
 * with BuildNodes. It passes that list to GroundingRules.Decide, using options from Options, and
 * writes the decisions and any grounding device back to the pole records. It then resets poles
 * that no TP reached and ends by calling SyncSymbols. SyncSymbols matches symbol references to
 * poles through stored links, erases orphans, reacts to user edits, and inserts or moves symbols,
 * sizing them from the block made by EnsureBlock and measured by FrameExtents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcadTools;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Placement;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

/// <summary>Grounding: symbol block, rules
/// pass, sync.</summary>
public static class Grounding
{
    /// <summary>Symbol block name.</summary>
    public const string BlockName = "NZ_ZAZEML";

    /// <summary>Layer.</summary>
    public const string Layer = "NZ_ЗАЗЕМЛЕНИЕ";

    /// <summary>Grounding options from the reference.</summary>
    public static Ixdavel.Core.Placement.GroundingOptions
        Options()
    {
        // Starts from the GroundingOptions defaults and overrides a field only when the reference
        // value is positive, so a zero or negative reference entry keeps the default.
        var r = NetCalc.Reference;
        var o = new Ixdavel.Core.Placement
            .GroundingOptions();
        if (r.GroundingIntervalM > 0) o.IntervalM
            = r.GroundingIntervalM;
        if (r.GroundingEndDistanceM > 0)
            o.EndDistanceM
                = r.GroundingEndDistanceM;
        if (r.GroundingServicePoleDistanceM > 0)
            o.ServicePoleDistanceM
                = r.GroundingServicePoleDistanceM;
        if (r.GroundingBranchRepeatLengthM > 0)
            o.BranchRepeatLengthM
                = r.GroundingBranchRepeatLengthM;
        return o;
    }

    /// <summary>Extended symbol file.</summary>
    private static string ResourcePath
    {
        get
        {
            // Returns null when the file is absent, which makes EnsureBlock draw the fallback
            // lines instead.
            var s = Path.Combine(
                App.RootDir, StringTable.CIu(),
                StringTable.Coz());
            return File.Exists(s) ? s : null;
        }
    }

    /// <summary>Defines the symbol block.</summary>
    public static ObjectId EnsureBlock(Database db,
        Transaction tr)
    {
        var bt = (BlockTable)tr.GetObject(
            db.BlockTableId, OpenMode.ForRead);
        // An existing definition is returned as is and never rebuilt, so the resource file is read
        // only on first creation in a drawing.
        if (bt.Has(StringTable.CPA())) return bt[StringTable
            .CPA()];
        bt.UpgradeOpen();
        var btr = new BlockTableRecord
        {
            Name = StringTable.CPA(),
            Origin = Point3d.Origin};
        // The record is added before it has any content so that WblockCloneObjects has a target
        // owner id to clone into.
        var id = bt.Add(btr);
        tr.AddNewlyCreatedDBObject(btr, true);

        var done = false;
        var ext = ResourcePath;
        if (ext != null)
        {
            try
            {
                using (var src = new Database(
                    false, true))
                {
                    // CloseInput(true) loads the whole side database into memory before the source
                    // file is released, so the cloning below does not depend on the file staying
                    // open.
                    src.ReadDwgFile(ext,
                        FileOpenMode.OpenForReadAndAllShare,
                        true, null);
                    src.CloseInput(true);
                    var ids =
                        new ObjectIdCollection();
                    using (var tr2 = src
                        .TransactionManager
                        .StartOpenCloseTransaction())
                    {
                        // Collects every object id in the source model space; these become the
                        // contents of the new block definition.
                        foreach (ObjectId oid
                            in (BlockTableRecord)tr2
                                .GetObject(SymbolUtilityServices
                                    .GetBlockModelSpaceId(
                                        src), OpenMode
                                    .ForRead))
                            ids.Add(oid);
                        tr2.Commit();
                    }
                    if (ids.Count > 0)
                    {
                        // done is set only when at least one object was copied, so an empty
                        // resource file also falls back to the drawn lines.
                        src.WblockCloneObjects(ids, id,
                            new IdMapping(),
                            DuplicateRecordCloning
                                .Ignore, false);
                        done = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and shown to the user but not rethrown; the already added
                // block record still gets the fallback geometry below.
                ErrorLog.Note(e, StringTable.CPa(), StringTable
                    .CPB());
                App.Message(StringTable.CPb()
                    + e.Message + StringTable.CPC());
            }
        }
        if (!done)
        {
            // Fallback symbol: a stem from the origin down one unit and three bars 1.2, 0.8 and
            // 0.4 wide at y = -1, -1.25 and -1.5. Its height of 1.5 equals the height SyncSymbols
            // assumes when no extents are available.
            LocalPrimitive(new Line(new Point3d(0, 0, 0),
                new Point3d(0, -1, 0)), ref btr, tr);
            LocalPrimitive(new Line(new Point3d(-0.6, -1, 0),
                new Point3d(0.6, -1, 0)), ref btr, tr);
            LocalPrimitive(new Line(new Point3d(-0.4, -1.25, 0),
                new Point3d(0.4, -1.25, 0)), ref btr, tr);
            LocalPrimitive(new Line(new Point3d(-0.2, -1.5, 0),
                new Point3d(0.2, -1.5, 0)), ref btr, tr);
        }
        return id;
    }

    /// <summary>Extents of the entities in a block.</summary>
    private static Extents3d? FrameExtents(
        Transaction tr, ObjectId btrId)
    {
        Extents3d? e = null;
        // Builds the union of all entity extents; an entity whose GeometricExtents throws is
        // skipped, and the result stays null when no entity yields extents.
        foreach (ObjectId id in (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead))
        {
            if (tr.GetObject(id, OpenMode.ForRead) is not Entity ent) continue;
            try { var x = ent.GeometricExtents; if (e.HasValue) { var v = e.Value; v.AddExtents(x); e = v; } else e = x; } catch { }
        }
        return e;
    }

    /// <summary>Links of grounding symbols to their poles. Symbols without a valid link go to the orphan list.</summary>
    private static Dictionary<ObjectId, ObjectId>
        SymbolLinks(Database db, Transaction tr,
            out List<ObjectId> orphans)
    {
        // Maps pole id to symbol id and collects every symbol that cannot claim a pole.
        var m = new Dictionary<ObjectId, ObjectId>();
        orphans = new List<ObjectId>();
        foreach (ObjectId id in (BlockTableRecord)
            tr.GetObject(SymbolUtilityServices
                .GetBlockModelSpaceId(db), OpenMode
                .ForRead))
        {
            // The DXF class name is checked from the id alone, so objects of other classes are
            // never opened.
            if (id.ObjectClass.DxfName
                != StringTable.fn()) continue;
            var br = tr.GetObject(id, OpenMode.ForRead);
            if (NzStore.Kind(tr, br)
                != StringTable.aoz()) continue;
            var link = NzStore.ReadLink(tr, br);
            // A link counts only if it is non-null, valid, not erased, in this database and not
            // yet claimed. If two symbols link to the same pole, the first in model space order
            // wins and the second becomes an orphan.
            if (!link.IsNull && link.IsValid
                && !link.IsErased
                && link.Database == db
                && !m.ContainsKey(link))
                m[link] = id;
            else orphans.Add(id);
        }
        return m;
    }

    /// <summary>Syncs grounding symbols with pole records.</summary>
    public static int SyncSymbols(Database db,
        Transaction tr, ProjectSettings s)
    {
        var links = SymbolLinks(db, tr,
            out var orphans);
        // Orphans are erased before anything else, so later steps only see symbols with one pole
        // each.
        foreach (var id in orphans)
            tr.GetObject(id, OpenMode.ForWrite).Erase();

        // Each record returned here for this symbol kind that is still grounded is switched off.
        // GroundRemoved keeps the old manual value and reason so that a later pass can restore
        // them.
        foreach (var rid in SymbolEdits.CollectByKind(
            db, tr, StringTable.aoz(), links.Keys))
        {
            var p = Drawing.ReadPole(tr, rid);
            if (p != null && p.Grounded)
            {
                p.GroundRemoved = p.GroundManual + StringTable.GetString150()
                    + p.GroundReason;
                p.GroundManual = StringTable.BCr();
                p.Grounded = false;
                p.GroundReason = StringTable.CPc();
                Drawing.WritePole(tr,
                    (BlockReference)tr.GetObject(rid,
                        OpenMode.ForWrite), p);
                SymbolEdits.AddNote(StringTable.qr()
                    + p.Number + StringTable.CPD());
            }
        }
        // The collected edits for this kind are cleared once handled, so they are not applied
        // again on the next sync.
        SymbolEdits.ForgetKind(db,
            StringTable.aoz());

        // Keyed by pole id so later steps can reach the PoleRecord behind each entry; boards have
        // no record here.
        var poles = Drawing.ReadPoles(db, tr, null)
            .ToDictionary(p => p.Id);
        // Boards enter with wanted true and isVru true. Poles carry their current Grounded flag.
        var want = poles.Values
            .Select(p => (p.Id, p.Position, p.Grounded,
                false))
            .Concat(DistributionBoard.All(db, tr).Select(v =>
                (v.Id, ((BlockReference)tr.GetObject(
                    v.Id, OpenMode.ForRead)).Position,
                    true, true)))
            .ToList();

        // The block is defined lazily on the first grounded item, so a drawing with nothing to
        // ground gets no symbol block.
        var blockId = ObjectId.Null;
        Extents3d? blockExt = null;

        var n = 0;
        foreach (var (poleId, pos, wanted,
            isVru) in want)
        {
            var grounded = wanted;
            links.TryGetValue(poleId, out var symId);
            // An ungrounded pole that still has a linked symbol is restored when it carries a
            // GroundRemoved value. Boards never reach this branch because they enter with wanted
            // true.
            if (!grounded && !symId.IsNull)
            {
                if (poles.TryGetValue(poleId,
                    out var pole)
                    && pole.GroundRemoved is { } rem)
                {
                    // Splits at the first '|': "A|why" gives manual "A" and reason "why". Without
                    // a '|', both fields get the same StringTable value.
                    int k = rem.IndexOf('|');
                    pole.GroundManual = k >= 0 ? rem[..k]
                        : StringTable.GetString30();
                    pole.GroundReason = k >= 0 ? rem[(k + 1)..]
                        : StringTable.GetString30();
                    pole.Grounded = true;
                    pole.GroundRemoved = null;
                    Drawing.WritePole(tr,
                        (BlockReference)tr.GetObject(poleId,
                            OpenMode.ForWrite), pole);
                    SymbolEdits.AddNote(StringTable.qr()
                        + pole.Number + StringTable.CPd());
                    grounded = true;
                }
            }
            if (!grounded)
            {
                // A symbol left on an ungrounded pole is erased, and nothing is drawn for it.
                if (!symId.IsNull)
                    tr.GetObject(symId, OpenMode.ForWrite).Erase();
                continue;
            }
            // A grounded pole drops any leftover GroundRemoved value, so a later pass cannot
            // restore stale data.
            if (poles.TryGetValue(poleId,
                out var p0)
                && p0.GroundRemoved != null)
            { p0.GroundRemoved = null;
                Drawing.WritePole(tr,
                    (BlockReference)tr.GetObject(poleId,
                        OpenMode.ForWrite), p0); }
            if (blockId.IsNull)
            {
                blockId = EnsureBlock(db, tr);
                blockExt = FrameExtents(tr, blockId);
            }
            // baseH scales the block so that its height becomes 1.6 * s0 drawing units. Math.Max
            // prevents division by zero for a flat block. Example: fallback height 1.5 and s0 = 2
            // give baseH = 3.2 / 1.5 ≈ 2.13, and GroundSymbolScale 1.5 then gives uzH ≈ 3.2.
            var s0 = Drawing.PoleBlockScale(s);
            var bhDop = blockExt is { } be
                ? Math.Max(1e-9,
                    be.MaxPoint.Y - be.MinPoint.Y)
                : 1.5;
            var baseH = 1.6 * s0 / bhDop;
            var uzH = baseH * s.GroundSymbolScale;
            // bcx and bTop are the block's horizontal centre and top in its own units; both are 0
            // for the fallback lines.
            var bcx = blockExt is { } b2
                ? (b2.MinPoint.X + b2.MaxPoint.X) / 2 : 0;
            var bTop = blockExt is { } b3
                ? b3.MaxPoint.Y : 0;
            // Half the extra width that comes from GroundSymbolScale; it is zero when that scale
            // is 1. Example: width 1.2 with uzH - baseH = 1.07 gives bhalf = 0.64.
            var bhalf = blockExt is { } be2
                ? (be2.MaxPoint.X - be2.MinPoint.X) * (uzH - baseH) / 2
                : 0;
            // A new symbol takes the current view angle, while an existing one keeps its own
            // rotation, so a user's rotation survives a sync.
            var ang = symId.IsNull
                ? DrawingMath.GetViewAngle(db)
                : ((BlockReference)tr.GetObject(symId,
                    OpenMode.ForRead)).Rotation;
            // Offsets are in the symbol's rotated frame. Under a pole the symbol is centred, with
            // its top 1.3 * s0 below the pole position. Beside a board it is shifted 2.2 * s0 +
            // bhalf to the right, with its top 0.6 * s0 above.
            var ofsLocal = isVru
                ? new Vector3d(2.2 * s0 + bhalf - bcx * uzH, 0.6 * s0 - bTop * uzH, 0)
                : new Vector3d(-bcx * uzH, -1.3 * s0 - bTop * uzH, 0);
            var pos0 = pos + DrawingMath.RotateOffset(
                ofsLocal.X, ofsLocal.Y, ang);
            // n counts every grounded item, whether its symbol is new or updated.
            n++;
            if (symId.IsNull)
            {
                // The new reference is appended to the pole's own owner space, so symbol and pole
                // share a space.
                var pole = (BlockReference)tr.GetObject(
                    poleId, OpenMode.ForRead);
                var owner = (BlockTableRecord)tr.GetObject(
                    pole.OwnerId, OpenMode.ForWrite);
                var blockRef = new BlockReference(pos0, blockId)
                {
                    ScaleFactors = new Scale3d(uzH),
                    Rotation = ang,
                    LayerId = Drawing.EnsureLayer(db, tr,
                        StringTable.CPE(), 4)
                };
                owner.AppendEntity(blockRef);
                tr.AddNewlyCreatedDBObject(blockRef, true);
                // SyncBlockOrigin and RecordAlias tie the new symbol to its pole; the position
                // SyncBlockOrigin returns is not used here.
                SymbolEdits.SyncBlockOrigin(tr, blockRef, pos0,
                    StringTable.aoz(), poleId, null);
                SymbolEdits.RecordAlias(db, blockRef.ObjectId,
                    StringTable.aoz(), poleId);
            }
            else
            {
                var er = (BlockReference)tr.GetObject(
                    symId, OpenMode.ForRead);
                // For an existing symbol, the position returned by SyncBlockOrigin wins. The
                // symbol is opened for write only when position or scale differs by more than
                // 1e-9, so unchanged symbols are not modified.
                var placed = SymbolEdits.SyncBlockOrigin(tr, er,
                    pos0, StringTable.aoz(), poleId, null);
                if (er.Position.DistanceTo(placed)
                    > 1e-9)
                { if (!er.IsWriteEnabled)
                        er.UpgradeOpen();
                    er.Position = placed; }
                if (Math.Abs(er.ScaleFactors.X - uzH)
                    > 1e-9)
                { if (!er.IsWriteEnabled)
                        er.UpgradeOpen();
                    er.ScaleFactors = new Scale3d(uzH); }
                SymbolEdits.RecordAlias(db, symId,
                    StringTable.aoz(), poleId);
            }
        }
        return n;
    }

    /// <summary>Builds graph nodes for TP
    /// inputs.</summary>
    public static List<GroundNode> BuildNodes(
        Database db, Transaction tr, ProjectSettings s,
        TpRecord tp, IReadOnlyList<CalcInput> inputs,
        Dictionary<string, PoleRecord> polesByHandle)
    {
        // The root node stands for the TP itself; a child whose ParentId equals its id is marked
        // IsFirstFromTp.
        var nodes = new List<GroundNode>
        {
            new GroundNode { Id = StringTable.aiF(),
                Number = tp.Name}
        };
        // A pole reached through several inputs gets one node. Later occurrences only OR in the
        // service-drop and important-building flags and can clear IsBranchEnd.
        var added = new HashSet<string>();
        var addedById = new Dictionary<string,
            GroundNode>();
        // Routes are read once: each polyline and its route record, keyed by route id.
        var routesById = Drawing
            .AllRoutes(db, tr)
            .ToDictionary(z => z, z =>
                ((Polyline)tr.GetObject(z, OpenMode.ForRead),
                    Drawing.ReadRoute(tr, z, s)));

        foreach (var inp in inputs)
        {
            var byId = inp.Nodes.ToDictionary(q => q.Id);
            var children = inp.Nodes
                .Where(q => q.ParentId != null)
                .GroupBy(q => q.ParentId).ToDictionary(
                    gr => gr.Key, gr => gr.ToList());
            foreach (var c in inp.Nodes)
            {
                // Skips the root and service nodes, and any node whose id has no pole record in
                // polesByHandle.
                if (c.ParentId == null || c.IsService)
                    continue;
                if (!polesByHandle.TryGetValue(c.Id,
                    out var p)) continue;
                children.TryGetValue(c.Id,
                    out var list);
                // Only service children count here. drops holds the node's own non-lighting
                // consumers plus all consumers of its service children; a pole with only a
                // lighting consumer and no service children gets HasServiceDrops false.
                var realChildren = list?
                    .Where(x => x.IsService).ToList()
                    ?? new List<CalcNode>();
                var drops = c.Consumers.Where(
                    q => q.Kind != ConsumerKind.Lighting)
                    .Concat(realChildren
                        .SelectMany(q => q.Consumers))
                    .ToList();
                if (!added.Add(c.Id))
                {
                    if (addedById.TryGetValue(c.Id,
                        out var ex))
                    {
                        ex.HasServiceDrops |= drops.Count > 0
                            || realChildren.Count > 0;
                        ex.ImportantBuilding |=
                            drops.Any(q =>
                                q.Kind is ConsumerKind.Public
                                    or ConsumerKind.External);
                        if (list != null &&
                            list.Any(q => !q
                                .IsService))
                            ex.IsBranchEnd = false;
                    }
                    continue;
                }
                var node = new GroundNode
                {
                    Id = c.Id,
                    Number = p.Number,
                    ParentId = c.ParentId
                        == StringTable.aiF()
                        ? StringTable.aiF() : c.ParentId,
                    LengthM = c.LengthM,
                    IsFirstFromTp = c.ParentId == StringTable
                        .aiF(),
                    HasServiceDrops = drops.Count > 0
                                  || realChildren.Count > 0,
                    ImportantBuilding = drops.Any(q =>
                        q.Kind is ConsumerKind.Public
                            or ConsumerKind.External),
                    Manual = p.GroundManual,
                    Crossing = p.GroundCrossing
                };
                // Route data is set only when the pole's route is found. Otherwise IsBranchEnd,
                // BranchLengthM and IsServicePole keep their defaults.
                if (!p.RouteId.IsNull
                    && routesById.TryGetValue(
                        p.RouteId, out var rt))
                {
                    // atEnd requires the route's start pole to exist and not to count as a route
                    // end under IsRouteEnd.
                    var atEnd = !rt.Item2.StartPoleId.IsNull
                        && Drawing.ReadPole(tr, rt.Item2
                            .StartPoleId) is PoleRecord sp
                        && !Drawing.IsRouteEnd(tr, sp, s);
                    node.IsBranchEnd = atEnd
                        && (list == null || list.All(q =>
                            q.IsService));
                    // The polyline length is converted to metres, with MetersPerUnit defaulting to
                    // 1; 250 units at 0.1 gives 25 m.
                    node.BranchLengthM = rt.Item1.Length
                        * (s.MetersPerUnit ?? 1);
                    node.IsServicePole = atEnd
                        && NzStore.Read(tr, rt.Item1) is
                            { } inf
                        && inf.GetValueOrDefault(
                            StringTable.CKT())
                            == StringTable.GetString13();
                }
                nodes.Add(node);
                addedById[c.Id] = node;
            }
        }
        return nodes;
    }

    /// <summary>TP grounding auto pass. Returns
    /// assignments per TP.</summary>
    public static List<(TpRecord Tp, List<GroundDecision>
        Result)> Apply(Database db, Transaction tr,
        ProjectSettings s, out List<string> notes)
    {
        notes = new List<string>();
        var results = new List<(TpRecord,
            List<GroundDecision>)>();
        // Node ids in the calculation inputs are handle strings, so poles are indexed by handle;
        // duplicate handles would make ToDictionary throw.
        var poles = Drawing.ReadPoles(db, tr, null);
        var polesByHandle = poles.ToDictionary(
            p => p.Id.Handle.ToString());
        var touched = new HashSet<ObjectId>();
        var opts = Options();

        var calcInputs = NetCalc.BuildInputs(db, tr, s);
        foreach (var tp in FeedChecks.All(db, tr))
        {
            var source = tp.Id.Handle.ToString();
            // Only inputs whose SourceId is this TP's handle belong to it; a TP without inputs is
            // skipped and gets no result entry.
            var inputs = calcInputs
                .Where(z => z.SourceId == source)
                .ToList();
            if (inputs.Count == 0) continue;
            var nodes = BuildNodes(db, tr, s, tp,
                inputs, polesByHandle);
            var res = GroundingRules.Decide(nodes,
                opts);
            var uz = GroundingRules.UzDevices(nodes);
            foreach (var dec in res)
            {
                if (!polesByHandle.TryGetValue(dec.Id,
                    out var p)) continue;
                // Grounded and GroundReason are overwritten outright; if several TPs decide the
                // same pole, the last TP's decision remains.
                p.Grounded = dec.Ground;
                p.GroundReason = string.Join(StringTable.Fc(),
                    dec.Reasons);
                // The device is added only if the reference knows its key, the pole has not
                // switched it off, and the pole has none of the four listed installation keys. It
                // is added with quantity 1 and a note.
                if (uz.TryGetValue(dec.Id,
                    out var devKey)
                    && App.Reference.Installations
                        .ContainsKey(devKey)
                    && !p.InstallationsOff.Contains(
                        devKey))
                {
                    if (p.Installations.All(q =>
                        q.Key != StringTable.aiy()
                        && q.Key != StringTable.CachedString17625()
                            && q.Key != StringTable.bQk()
                            && q.Key != StringTable.CachedString17626()))
                    {
                        p.Installations.Add(new PoleInstallation
                            { Key = devKey, Qty = 1 });
                        notes.Add(StringTable.qr()
                            + p.Number + StringTable.CPe()
                            + App.Reference.Installations[
                                devKey].Title
                            + StringTable.CPF() + devKey
                            + StringTable.CPf()
                            + StringTable.CPG()
                            + StringTable.Oj()
                            + (devKey == StringTable.bQk()
                                ? StringTable.CPg()
                                : StringTable.GetString30()));
                    }
                }
                // Written back for every decision, even when nothing changed.
                Drawing.WritePole(tr,
                    (BlockReference)tr.GetObject(p.Id,
                        OpenMode.ForWrite), p);
                touched.Add(p.Id);
            }
            results.Add((tp, res));
        }

        int reset = 0;
        // Poles that no TP decided are reset: grounded only when GroundManual equals
        // StringTable.anm(), with the matching fixed reason. Poles already in that state are
        // skipped.
        foreach (var p in poles.Where(z =>
            !touched.Contains(z.Id)))
        {
            bool manual0 = p.GroundManual
                == StringTable.anm();
            if (p.Grounded == manual0
                && (manual0
                    ? p.GroundReason == StringTable.CPH()
                    : p.GroundReason.Length == 0))
                continue;
            p.Grounded = manual0;
            p.GroundReason = manual0
                ? StringTable.CPH()
                : StringTable.GetString30();
            Drawing.WritePole(tr,
                (BlockReference)tr.GetObject(p.Id,
                    OpenMode.ForWrite), p);
            // Only reset poles that have a route are counted for the note.
            if (!p.RouteId.IsNull) reset++;
        }
        if (reset > 0)
            notes.Add(StringTable.CPh() + reset
                + StringTable.CPI());
        // Symbols are synced last so they follow the records written above; the count that
        // SyncSymbols returns is discarded.
        SyncSymbols(db, tr, s);
        return results;
    }

    /// <summary>Adds a fallback primitive to the
    /// symbol block.</summary>
    private static void LocalPrimitive(
        Entity e, ref BlockTableRecord btr,
        Transaction tr)
    {
        // Each fallback primitive goes on the StringTable.GetString342() layer, is appended to the
        // block record and is registered with the transaction; btr itself is not reassigned.
        e.Layer = StringTable.GetString342();
        btr.AppendEntity(e);
        tr.AddNewlyCreatedDBObject(e, true);
    }
}
