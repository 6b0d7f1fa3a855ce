/*
 * Builds a sample distribution network in the active drawing's model space, then places a scheme
 * and a table beside it and collects bounds labels into a text report. The work runs as a chain of
 * transactions: settings are saved and reloaded, a transformer point and a main line with poles
 * are placed, a branch from the main line gets its own poles and the main line gets feeder data.
 * Consumers are then attached and span dimensions drawn. Topology.SyncAll runs between these
 * transactions after each structural stage, and the finished report goes to MergeConnectedLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Reference;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private static void BuildSampleNetwork()
    {
        var db = Doc.Database;
        var s = new ProjectSettings
        {
            Wind = StringTable.SampleWindRegion(),
            Ice = StringTable.SampleIceRegion(),
            BuiltUp = true,
            MetersPerUnit = 1,
            Section = 50,
            Lighting = false,
            LoadMethod = StringTable.SampleLoadMethod()
        };
        s.Save(db);
        // Settings are read back from the database, so every later step works with what Save
        // stored rather than with the in-memory object.
        s = ProjectSettings.Load(db);
        EnsureLabelBlock(db);

        ObjectId tpId, mainLine, branchLine;
        string warning;
        SpanLookup spans;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            // The transformer point is inserted at the origin, then read, given its transformer
            // key and written back within the same transaction.
            tpId = FeedChecks.Insert(db, tr, ms, new Point3d(0, 0, 0), StringTable.SampleTpName(), s, false);
            var tp = FeedChecks.Read(tr, tpId);
            tp.TransformerKey = StringTable.SampleTransformerKey();
            FeedChecks.Write(db, tr, tp, s);
            // 25 degrees
            var angle = 0.4363323129985824;
            // The main route runs from (5,0) to (150,0), then 90 units at 25 degrees, ending near
            // (231.57, 38.04).
            mainLine = FeedChecks.CreateLine(db, tr, FeedChecks.Read(tr, tpId),
                new[]
                {
                    new Point3d(5, 0, 0),
                    new Point3d(150, 0, 0),
                    new Point3d(150 + 90 * Math.Cos(angle), 90 * Math.Sin(angle), 0)
                }, s, out warning, null);
            Drawing.PlacePoles(db, tr, mainLine, s, true, 1, out spans, out warning, false, null, null, null, null, null);
            tr.Commit();
        }

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Poles are ordered by the second tuple value and index 2 picks the third, so the main
            // line must carry at least three poles or ToList()[2] throws.
            var pole = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(mainLine, OpenMode.ForRead), s)
                .OrderBy(x => x.Item2).Select(x => x.Item1).ToList()[2];
            // The branch runs straight up 75 units from that pole.
            branchLine = Network.CreateBranch(db, tr, pole, new[] { pole.Position + new Vector3d(0, 75, 0) },
                s, out warning, 35, 4, false, false);
            Drawing.PlacePoles(db, tr, branchLine, s, true, 1, out spans, out warning, false, null, null, null, null, null);
            FeedChecks.WriteFeeder(tr, mainLine, new FeederData
            {
                Name = StringTable.SampleFeederName(),
                ApparatusType = StringTable.SampleApparatusType(),
                NominalA = 100,
                Curve = StringTable.SampleTripCurve()
            }, 1);
            tr.Commit();
        }

        // SyncAll is given an accept-all predicate and two no-op callbacks.
        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });

        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Poles are renumbered in this transaction before the pole lists below are collected
            // and consumers attached.
            RenumberAllPoles(db, tr, s);
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            var mainPoles = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(mainLine, OpenMode.ForRead), s)
                .OrderBy(x => x.Item2).Select(x => x.Item1).ToList();
            var branchPoles = Drawing.OwnPolesOnRoute(db, tr, (Polyline)tr.GetObject(branchLine, OpenMode.ForRead), s)
                .OrderBy(x => x.Item2).Select(x => x.Item1).ToList();
            // Indexes 1, 3 and 4 are used without a count check, so this step needs at least five
            // main poles; only index 6 is guarded.
            InsertVruWithConsumer(mainPoles[1], new Vector3d(4, -18, 0), StringTable.LookupString16445(), null, db, s, tr, ms);
            InsertVruWithConsumer(mainPoles[3], new Vector3d(-3, 17, 0), StringTable.LookupString16446(), 10, db, s, tr, ms);
            InsertVruWithConsumer(mainPoles[4], new Vector3d(5, -19, 0), StringTable.LookupString16447(), null, db, s, tr, ms);
            if (mainPoles.Count > 6)
                InsertVruWithConsumer(mainPoles[6], new Vector3d(14, -14, 0), StringTable.LookupString16448(), null, db, s, tr, ms);
            // The last branch pole always gets a consumer; the first gets one only when the branch
            // has two or more poles, so a one-pole branch gets just one.
            if (branchPoles.Count > 0)
                InsertVruWithConsumer(branchPoles[branchPoles.Count - 1], new Vector3d(17, 6, 0), StringTable.LookupString16449(), 10, db, s, tr, ms);
            if (branchPoles.Count > 1)
                InsertVruWithConsumer(branchPoles[0], new Vector3d(-18, 4, 0), StringTable.LookupString16450(), null, db, s, tr, ms);
            DistributionBoard.SyncLines(db, tr, s);
            // Main and branch dimensions use offsets of -4 and 4, placing them on opposite sides
            // of their routes.
            Drawing.DrawSpanDimensions(db, tr, mainLine, s, -4);
            Drawing.DrawSpanDimensions(db, tr, branchLine, s, 4);

            var branchHandle = ((Polyline)tr.GetObject(branchLine, OpenMode.ForRead)).Handle.ToString();
            // The loop runs over a list copied from model space, and it erases entries while it
            // goes.
            foreach (var id in ms.Cast<ObjectId>().ToList())
            {
                if (id.IsErased) continue;
                if (tr.GetObject(id, OpenMode.ForRead) is not LineAngularDimension2 dim) continue;
                // The null-conditional skips angular dimensions with no stored data; only those
                // whose stored value equals the branch handle are erased.
                if (NzStore.Read(tr, dim)?.GetValueOrDefault(StringTable.Text1033()) == branchHandle)
                    tr.GetObject(id, OpenMode.ForWrite).Erase();
            }
            tr.Commit();
        }

        Topology.SyncAll(db, s, _ => true, _ => { }, _ => { });

        var report = new List<string>();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var tp = FeedChecks.Read(tr, tpId);
            // A default Extents3d starts at the origin, so these bounds always include the
            // transformer point's location.
            var bounds = new Extents3d();
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (tr.GetObject(id, OpenMode.ForRead) is Entity e && NzStore.Kind(tr, e) != null)
                {
                    // Entities whose extents cannot be read are left out of the bounds.
                    try { bounds.AddExtents(e.GeometricExtents); }
                    catch { }
                }
            }
            report.Add(FormatBoundsLabel(StringTable.LookupString16451(), bounds, 8));

            // The scheme goes 40 units below the network's lower-left corner and the table 40
            // units right of its upper-right corner.
            var schemeAt = new Point3d(bounds.MinPoint.X, bounds.MinPoint.Y - 40, 0);
            var schemeCount = Scheme.Draw(db, tr, s, tp, BuildSchemeLines(db, tr, s, tp), false, schemeAt, false,
                null, null, null, null, false, StringTable.GetString30(), s.SchemeCompact);
            var tableAt = new Point3d(bounds.MaxPoint.X + 40, bounds.MaxPoint.Y, 0);
            Tables.InsertDoc(db, tr, Documents.PolesByLine(db, tr, s), tableAt, s, out double _, null, 0);
            tr.Commit();
            report.Add($"{StringTable.LookupString16452()}{schemeCount}");
        }

        // This transaction only reads, to measure what the earlier steps drew, and is never
        // committed.
        using (var tr = db.TransactionManager.StartOpenCloseTransaction())
        {
            Extents3d? drawn = null;
            Extents3d? tables = null;
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            {
                if (tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
                Extents3d ext;
                try { ext = e.GeometricExtents; }
                catch { continue; }
                if (e is Table)
                {
                    // Seeding with the first entity's own extents keeps the union from being
                    // anchored at the origin, as a default Extents3d would be.
                    var t = tables.GetValueOrDefault(ext);
                    t.AddExtents(ext);
                    tables = t;
                }
                else if (e.Layer.StartsWith(StringTable.LookupString16453(), StringComparison.Ordinal)
                         || NzStore.Kind(tr, e) == StringTable.DrawnKind())
                {
                    // Drawn entities are those on layers with the given prefix or of the drawn
                    // kind, and their union is seeded the same way.
                    var d = drawn.GetValueOrDefault(ext);
                    d.AddExtents(ext);
                    drawn = d;
                }
            }
            if (drawn.HasValue)
                report.Add(FormatBoundsLabel(StringTable.LookupString16454(), drawn.Value, 6));
            if (tables.HasValue)
                report.Add(FormatBoundsLabel(StringTable.LookupString16455(), tables.Value, 4));
        }
        // The collected labels and scheme count are passed to MergeConnectedLines as the last
        // step.
        MergeConnectedLines(report);
    }
}
