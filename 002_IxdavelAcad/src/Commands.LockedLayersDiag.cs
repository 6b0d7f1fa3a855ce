/*
 * Diagnostic command that checks how syncing behaves when layers are locked, then writes a
 * pass/fail report to nz-diag.txt in the temp folder. It first locks every layer of the block
 * library file in a scratch database and checks that the leader block can still be inserted with
 * its multiline attribute. In the open drawing it then moves tagged polylines, locks layers and
 * runs one sync path. It compares before and after snapshots of entities and routes, and reads any
 * text newly added to the core error journal. Every check appends to the shared `log` text and the
 * `bad` failure list, and both are always written out at the end.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Obvovio.Core.Models;
using Obvovio.Core.Topology;
using Obvovio.Core.Persistence;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Diagnostic for locked layers. Run it with the drawing open, then read
    /// %TEMP%\nz-diag.txt.
    /// </summary>
    [CommandMethod("NZ_DIAG_LOCKED")]
    public void DiagLocked()
    {
        // Besides being the fallback list, this exact string is a sentinel. When `targetLocked`
        // equals it, `blocking` below stays null and every layer except the current one gets
        // locked, not just these three.
        const string defaultLocked = "Обл_неутепл;Обл_бездон_торцы;Ширина_технических_лотков_2700";
        var doc = Doc;
        var db = doc.Database;
        var log = new System.Text.StringBuilder();
        var bad = new List<string>();
        // An unset or empty variable falls back to the default list.
        string userLocked = Environment.GetEnvironmentVariable("NZ_DIAG_LOCKED_LAYERS");
        string targetLocked = !string.IsNullOrEmpty(userLocked)
            ? userLocked
            : defaultLocked;
        // Only the value "trunkEntity" picks the step-by-step path. Any other value, including the
        // default "case11", goes to `LiveSync.SyncDatabase`.
        string userScenario = Environment.GetEnvironmentVariable("NZ_DIAG_SCENARIO");
        string scenario = !string.IsNullOrEmpty(userScenario)
            ? userScenario
            : "case11";
        string errPath = Obvovio.Core.Support.ErrorJournal.LogPath;
        // Records the journal's current length, so the later read starts at this offset and shows
        // only lines written during this run. A missing file counts as length 0.
        long errBefore = File.Exists(errPath) ? new FileInfo(errPath).Length : 0;

        // Any exception below becomes an "EXC:" failure, and the report file is still written
        // afterwards.
        try
        {
            // ---- P1: library layers locked in a scratch database. ----
            using (var scratch = new Database(true, true))
            {
                var p1Layers = new List<string>();
                // With a null library path `p1Layers` stays empty, so no layers are locked in the
                // scratch database.
                string libPath = AcadTools.BlockTools.FilePath;
                if (libPath != null)
                {
                    using (var lib = new Database(false, true))
                    {
                        lib.ReadDwgFile(libPath, FileShare.Read, true, null);
                        using (var lt = lib.TransactionManager.StartTransaction())
                        {
                            // Collects the name of every layer in the library file, including ones
                            // the scratch database already has.
                            foreach (ObjectId id in (LayerTable)lt.GetObject(lib.LayerTableId, OpenMode.ForRead))
                                p1Layers.Add(((LayerTableRecord)lt.GetObject(id, OpenMode.ForRead)).Name);
                            lt.Commit();
                        }
                    }
                }
                using (var tr = scratch.TransactionManager.StartTransaction())
                {
                    var lt = (LayerTable)tr.GetObject(scratch.LayerTableId, OpenMode.ForWrite);
                    foreach (var name in p1Layers)
                    {
                        LayerTableRecord rec;
                        // Names that already exist in the new scratch database are opened and
                        // locked rather than added, since adding a duplicate name to the layer
                        // table fails.
                        if (lt.Has(name))
                            rec = (LayerTableRecord)tr.GetObject(lt[name], OpenMode.ForWrite);
                        else
                        {
                            rec = new LayerTableRecord { Name = name };
                            lt.Add(rec);
                            tr.AddNewlyCreatedDBObject(rec, true);
                        }
                        rec.IsLocked = true;
                    }
                    tr.Commit();
                }

                log.AppendLine($"P1: [{string.Join(",", p1Layers)}] locked");
                try
                {
                    // The check is whether inserting the leader block still works when every
                    // library layer is locked in the target database.
                    bool inserted = EnsureLeaderBlock(scratch);
                    bool metered, hasMText;
                    using (var tr = scratch.TransactionManager.StartOpenCloseTransaction())
                    {
                        metered = Labels.MeterBlockAvailable(scratch, tr);
                        hasMText = false;
                        if (metered)
                        {
                            var bt = (BlockTable)tr.GetObject(scratch.BlockTableId, OpenMode.ForRead);
                            var bd = (BlockTableRecord)tr.GetObject(bt[Labels.MeterBlockName], OpenMode.ForRead);
                            foreach (ObjectId oid in bd)
                            {
                                // `hasMText` becomes true if at least one attribute definition in
                                // the meter block is multiline.
                                if (tr.GetObject(oid, OpenMode.ForRead) is AttributeDefinition ad
                                    && ad.IsMTextAttributeDefinition)
                                    hasMText = true;
                            }
                        }
                        log.AppendLine($"P1: EnsureBlock inserted={inserted} metered={metered} hasMText={hasMText}");
                        // Both an insertion and an available meter block are needed for P1 to
                        // pass. A missing multiline attribute is reported on its own.
                        if (!inserted || !metered) bad.Add("P1 FAIL: EnsureBlock");
                        if (!hasMText) bad.Add("P1 FAIL: block lost MText attr");
                        tr.Commit();
                    }
                }
                catch (System.Exception ex)
                {
                    bad.Add($"P1 FAIL: {ex.Message}");
                    // The full exception text is logged, while `bad` keeps only the message.
                    log.AppendLine($"P1: EnsureBlock inserted={ex}");
                }
            }

            // ---- P2: move tagged polylines, lock the target layers. ----
            var s = ProjectSettings.Load(db);
            // The offset is 2 in X and 1 in Y, converted through the project settings' `ToUnits`.
            var placement = Matrix3d.Displacement(new Vector3d(s.ToUnits(2), s.ToUnits(1), 0));

            int moved = 0;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(
                    Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                foreach (ObjectId id in ms)
                {
                    // The DXF class name is checked before the object is opened, so only
                    // lightweight polylines that are not erased get read.
                    if (id.IsErased || id.ObjectClass.DxfName != "LWPOLYLINE") continue;
                    var e = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    var kind = NzStore.Kind(tr, e);
                    // Only polylines tagged as one of these four kinds are moved. Others are left
                    // in place.
                    if (kind is NzStore.K_LINE or NzStore.K_POINT or NzStore.K_BUNDLE or NzStore.K_LAYER)
                    {
                        // The entity was opened for read, so it has to be upgraded before
                        // `TransformBy` can change it.
                        e.UpgradeOpen();
                        e.TransformBy(placement);
                        moved++;
                    }
                }
                tr.Commit();
            }
            log.AppendLine($"P2: moved {moved} entities by NZ_Смещение");

            var locked = new List<string>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // With a custom list, only the named layers are locked, matched without regard to
                // case. For example, NZ_DIAG_LOCKED_LAYERS="A;b" locks layers "A" and "B".
                var blocking = targetLocked == defaultLocked ? null
                    : new HashSet<string>(targetLocked.Split(';'), StringComparer.OrdinalIgnoreCase);
                var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                foreach (ObjectId id in lt)
                {
                    var l = (LayerTableRecord)tr.GetObject(id, OpenMode.ForRead);
                    if (blocking != null && !blocking.Contains(l.Name)) continue;
                    // The current layer is never locked or added to `locked`, so the final
                    // still-locked count leaves it out.
                    if (id == db.Clayer) continue;
                    l.UpgradeOpen();
                    l.IsLocked = true;
                    locked.Add(l.Name);
                }
                tr.Commit();
            }
            log.AppendLine($"P2: locked {locked.Count}: [{string.Join(",", locked.Take(40))}]");

            // Entity snapshot keyed by a string whose first space-separated word is used as a
            // kind. `Item1` marks an entry as tracked, and `Item2` is the value compared after the
            // sync.
            var before = ReadEntityInfo(db);
            var polesB = CollectRouteInfo(db, s);
            var notes = new List<string>();
            switch (scenario)
            {
                case "trunkEntity":
                    // Runs the sync stages in a fixed order: block, topology, labels, sign labels,
                    // entities, lines and label masks. `RunLogged` appends results to `log` and
                    // failures to `bad`.
                    var run = new LayerLockRun { settings = s, notes = notes, Runner = new LockReport { Log = log, database = db, failures = bad } };
                    run.Runner.RunLogged("ensure block", run.Runner.EnsureBlockExists, true);
                    run.Runner.RunLogged("sync topology", run.SyncTopology, true);
                    run.Runner.RunLogged("sync labels", run.SyncLabels, false);
                    run.Runner.RunLogged("fix sign labels", run.FixSignLabels, false);
                    run.Runner.RunLogged("sync entities", run.SyncEntities, false);
                    run.Runner.RunLogged("sync lines", run.SyncLines, false);
                    run.Runner.RunLogged("sync label masks", run.SyncLabelMasks, false);
                    // The skipped-layer summary is added as a note only when it is not null.
                    var skipped = AcadTools.LayerGuard.TakeSkippedSummary();
                    if (skipped != null) notes.Add(skipped);
                    break;
                default:
                    // Every item is accepted, the progress callback does nothing, and each note
                    // the sync reports is gathered into `notes`.
                    LiveSync.SyncDatabase(db, _ => true, _ => { }, notes.Add, null);
                    break;
            }
            log.AppendLine("P3: journal notes");
            foreach (var x in notes) log.AppendLine($"      {x}");

            log.AppendLine($"P4: LastAll has {AcadTools.LayerGuard.LastAll.Count}");
            // Counts the entries of `LastAll` grouped by their first word.
            foreach (var grp in AcadTools.LayerGuard.LastAll.GroupBy(a => a.Split(' ')[0]))
                log.AppendLine($"      {grp.Key}: {grp.Count()}");

            var after = ReadEntityInfo(db);
            int changed = 0, deleted = 0;
            // Only tracked entries are compared. A key missing afterwards counts as deleted, and a
            // different `Item2` counts as changed. Only the first 10 of each are listed.
            foreach (var p in before)
            {
                if (!p.Value.Item1) continue;
                if (!after.TryGetValue(p.Key, out var a))
                {
                    deleted++;
                    if (deleted <= 10) log.AppendLine($"    deleted: {p.Value.Item2}");
                }
                else if (a.Item2 != p.Value.Item2)
                {
                    changed++;
                    if (changed <= 10) log.AppendLine($"    changed: {p.Value.Item2} -> {a.Item2}");
                }
            }
            int tracked = before.Count(p => p.Value.Item1);
            // `created` counts every new key, whether tracked or not, and the next loop lists up
            // to five of them.
            log.AppendLine($"P5: before={tracked} changed={changed} deleted={deleted} created={after.Keys.Count(k => !before.ContainsKey(k))}");
            foreach (var k in after.Keys.Where(k => !before.ContainsKey(k)).Take(5))
                log.AppendLine($"    created: {after[k].Item2}");
            // Lists the distinct kinds, taken from the first word of each key, that had a tracked
            // entry changed or deleted.
            var changedKinds = before
                .Where(p => p.Value.Item1 && (!after.TryGetValue(p.Key, out var v) || v.Item2 != p.Value.Item2))
                .GroupBy(p => p.Key.Split(' ')[0])
                .Select(g => g.Key);
            log.AppendLine($"    changed kinds: {string.Join(",", changedKinds)}");

            var polesA = CollectRouteInfo(db, s);
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // `ToDictionary` throws if two results share a `RouteId`, and the outer catch then
                // records it as "EXC:".
                var states = Topology.AnalyzeAll(db, tr, s).ToDictionary(r => r.RouteId);
                int need = 0;
                foreach (var kv in polesB)
                {
                    // If a route is gone afterwards, `a` is the default tuple. `same` is then
                    // false because the before-geometry string is never null, and `flip` counts
                    // every pole because `a.Item3` is null.
                    var a = polesA.GetValueOrDefault(kv.Key);
                    var same = a.Item2 == kv.Value.Item2;
                    // `flip` is the number of pole numbers on the route before the sync that are
                    // not on it afterwards.
                    var flip = kv.Value.Item3.Count(x => a.Item3 == null || !a.Item3.Contains(x));
                    bool needsWork = states.TryGetValue(kv.Key, out var st) && Topology.NeedsWork(st);
                    if (needsWork) need++;
                    log.AppendLine($"    KEEP {kv.Value.Item1} <{kv.Key.Handle}>  {(needsWork ? "NEEDWORK" : "clean")}  same={(same ? "PASS" : "FAIL")}  flip={flip}");
                    if (needsWork)
                    {
                        // A failure is recorded only for a route that needs work and whose
                        // geometry changed or that lost at least one pole.
                        if (!same || flip > 0) bad.Add($"{kv.Value.Item1} <{kv.Key.Handle}> survived a reroute needing work unchanged");
                    }
                }
                // Road flagging must agree with topology. A "road" note with no route needing work
                // fails, and so do routes needing work with no such note.
                bool roadFlagged = notes.Any(n => n.Contains("road"));
                if (roadFlagged && need == 0)
                    bad.Add("road line not flagged");
                if (!roadFlagged && need > 0)
                    bad.Add($"{need} routes need work without a road note");
                tr.Commit();
            }
            if (changed > 0 || deleted > 0)
            {
                bad.Add($"{changed} LineNr bit changed, {deleted} deleted");
            }
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                // Layers deleted during the run count as not locked. Any shortfall against
                // `locked.Count` fails the run.
                int stillLocked = locked.Count(nm =>
                {
                    var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    return lt.Has(nm) && ((LayerTableRecord)tr.GetObject(lt[nm], OpenMode.ForRead)).IsLocked;
                });
                log.AppendLine($"      old locked layers still locked after placement+load+project: {stillLocked} / {locked.Count}");
                if (stillLocked != locked.Count) bad.Add("NZ_Смещение left locked layers unlocked (leak across drawings)");
                tr.Commit();
            }
            // When tracked entities exist, at least one note must mention "LineNr".
            if (tracked > 0 && !notes.Any(n => n.Contains("LineNr")))
                bad.Add("tracked entities but no LineNr journal note");
        }
        catch (System.Exception e)
        {
            bad.Add($"EXC: {e.Message}");
            log.AppendLine($"EXC: {e}");
        }

        long errAfter = File.Exists(errPath) ? new FileInfo(errPath).Length : 0;
        if (errAfter > errBefore)
        {
            string tail;
            // Opens the journal with `FileShare.ReadWrite` so it can be read while another handle
            // may still be writing to it, then seeks past the bytes that were there before the
            // run.
            using (var fs = new FileStream(errPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(errBefore, SeekOrigin.Begin);
                using var sr = new StreamReader(fs, System.Text.Encoding.UTF8);
                tail = sr.ReadToEnd();
            }
            log.AppendLine($"\n--- core log ---\n{tail}");
            bad.Add("core raised an unhandled exception (see tail above)");
        }
        else
        {
            log.AppendLine("\n--- core log: no new lines ---");
        }

        // The report ends with a single verdict line that joins all failures with semicolons.
        log.AppendLine(bad.Count == 0 ? "\nDIAG OK" : $"\nDIAG FAIL: {string.Join("; ", bad)}");
        // Falls back to `GetTempPath` when TEMP is unset. Each run overwrites the file, which is
        // written as UTF-8 with a byte-order mark.
        File.WriteAllText(System.IO.Path.Combine(
            Environment.GetEnvironmentVariable("TEMP") ?? System.IO.Path.GetTempPath(),
            "nz-diag.txt"), log.ToString(), new System.Text.UTF8Encoding(true));
        doc.Editor.WriteMessage("\nND DONE\n");
    }

    /// <summary>
    /// For each route polyline it returns a tuple of the line title, its vertices and the set of
    /// pole numbers on that route. Vertices are joined with two decimals, so (0,0),(10.5,3) becomes
    /// "0.00,0.00;10.50,3.00", and a move smaller than 0.005 goes unnoticed.
    /// </summary>
    private static Dictionary<ObjectId, (string, string, HashSet<string>)> CollectRouteInfo(
        Database db, ProjectSettings s)
    {
        var R = new Dictionary<ObjectId, (string, string, HashSet<string>)>();
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            // All poles are read once and then filtered for each route by `RouteId`.
            var poles = Drawing.ReadPoles(db, tr, null);
            foreach (var id in Drawing.AllRoutes(db, tr))
            {
                var pl = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                var geo = string.Join(";", Enumerable.Range(0, pl.NumberOfVertices)
                    .Select(j => pl.GetPoint2dAt(j)).Select(p => $"{p.X:0.00},{p.Y:0.00}"));
                var lp = new HashSet<string>(poles
                    .Where(q => q.RouteId == id)
                    .Select(q => q.Number));
                // Ignores the `out` value of `LineTitle`. A route id seen twice would overwrite
                // its earlier entry.
                R[id] = (Drawing.LineTitle(db, tr, id, s, out _, 0), geo, lp);
            }
            tr.Commit();
        }
        return R;
    }
}
