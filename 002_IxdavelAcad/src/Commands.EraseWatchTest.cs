/*
 * Runs a staged check of label syncing in an AutoCAD drawing. Run builds a route with poles and
 * gives one pole a lamp, an installation and manual grounding. It then moves, rotates, erases and
 * unerases that pole's ground and lamp labels, calling Start between most stages and reporting
 * each outcome through row. FindLabelIds finds both labels again in each stage by scanning model
 * space for entities linked to poleId. Values such as poleId, groundPos and the erased ids carry
 * from one stage to the next, so the stages only make sense in their written order. EditWatcher
 * collects notes through AddNote and forwards some erase events to SymbolEdits.NoteErased.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class EditWatcher
    {
        public Database Database;
        /// <summary>
        /// Grows through AddNote, and nothing in this class removes entries.
        /// </summary>
        public List<string> notes;
        /// <summary>
        /// When true, OnObjectErased also forwards plain erasures; unerasures are forwarded
        /// whatever its value.
        /// </summary>
        public bool user;
        public double OriginX;
        public ProjectSettings Settings;
        public ObjectId routeId, mid, first;
        /// <summary>
        /// Takes four strings per reported check, in the order the calls in Run pass them.
        /// </summary>
        public Action<string, string, string, string> row;

        /// <summary>
        /// Hooks LiveSync to Database with a filter that accepts every object and a no-op action,
        /// and routes its notes into AddNote.
        /// </summary>
        internal void Subscribe()
            => LiveSync.SyncDatabase(Database, _ => true, _ => { }, AddNote, null);

        internal void AddNote(string note) => notes.Add(note);

        internal void OnObjectErased(object sender, ObjectErasedEventArgs e)
        {
            // An unerase is always forwarded, but a plain erase is forwarded only while user is
            // set. e.Erased is passed on so the callee can tell the two cases apart.
            if (!e.Erased || user) SymbolEdits.NoteErased(Database, e.DBObject, e.Erased);
        }
    }

    private sealed partial class EraseWatchContext
    {
        /// <summary>
        /// Runs eight stages, each in its own transaction. Start runs before every stage except the
        /// first and the unerase stage, and each stage reports through one or two row calls.
        /// </summary>
        internal void Run()
        {
            // Set in later stages and compared after further Start passes.
            Point3d groundPos, polePos;
            double lampRotation;
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForWrite);
                var route = new Polyline { LayerId = Drawing.EnsureLayer(Database, tr, StringTable.Qy(), 5) };
                route.AddVertexAt(0, new Point2d(StartX, 0), 0, 0, 0);
                // The route runs 60 project units along x from StartX, converted through
                // Settings.ToUnits.
                route.AddVertexAt(1, new Point2d(StartX + Settings.ToUnits(60), 0), 0, 0, 0);
                routeId = ms.AppendEntity(route);
                tr.AddNewlyCreatedDBObject(route, true);
                Drawing.MarkRoute(tr, route, 50, false, default, 4);
                Drawing.PlacePoles(Database, tr, routeId, Settings, true, 1, out _, out _, false);
                // Takes the pole at index 1 of the route's poles, so PlacePoles must leave at
                // least two there.
                var pole = Drawing.OwnPolesOnRoute(Database, tr, route, Settings)[1].Item1;
                poleId = pole.Id;
                // The lamp target point lies 10 units below the pole in y.
                Commands.ApplyLampsToPoles(Database, tr, new[] { pole }, true,
                    pole.Position + new Vector3d(0, -Settings.ToUnits(10), 0), Settings);
                // Rereads the pole so the edits below build on what ApplyLampsToPoles stored.
                pole = Drawing.ReadPole(tr, poleId);
                pole.Installations.Add(new PoleInstallation { Key = StringTable.bQW(), Qty = 1 });
                pole.GroundManual = StringTable.anm();
                pole.Grounded     = true;
                pole.GroundReason = StringTable.CPH();
                // Writes the changed pole data back onto its block reference inside the same
                // transaction.
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(poleId, OpenMode.ForWrite), pole);
                tr.Commit();
            }

            Start();
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                // Label ids are looked up again in every stage rather than kept from the last one.
                var twins = FindLabelIds(tr);
                var groundC = twins.ground;
                var lampC = twins.lamp;
                row(StringTable.Dtp(), StringTable.DtQ(), StringTable.Dtq(),
                    StringTable.DtR() + (groundC.IsNull ? StringTable.FB() : StringTable.afM()) +
                    StringTable.LoadString17070() + (lampC.IsNull ? StringTable.FB() : StringTable.afM()));

                // Opening groundC needs the first Start pass to have created a ground label, and
                // lampC below likewise needs a lamp label.
                var moved = (BlockReference)tr.GetObject(groundC, OpenMode.ForWrite);
                // Offsets the ground label from where the sync placed it. groundPos and polePos keep the label
                // and pole positions so a later pass can check that this offset survives a pole
                // move.
                moved.Position += new Vector3d(2 * Height, Height, 0);
                groundPos = moved.Position;
                polePos = ((BlockReference)tr.GetObject(poleId, OpenMode.ForRead)).Position;
                ((BlockReference)tr.GetObject(lampC, OpenMode.ForWrite)).Rotation += Math.PI / 6;
                tr.Commit();
            }
            Start();
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var twins = FindLabelIds(tr);
                var gb = (BlockReference)tr.GetObject(twins.ground, OpenMode.ForRead);
                var lb = (BlockReference)tr.GetObject(twins.lamp, OpenMode.ForRead);
                var ep = Drawing.ReadPole(tr, poleId);
                // Kept so the restore stage can check that unerasing brought back the 30-degree
                // rotation.
                lampRotation = lb.Rotation;
                // Checks that the pole's LampDir followed the rotated label, with LampDir expected
                // to equal rotation minus a quarter turn. IEEERemainder folds the difference into
                // [-π, π], so a whole-turn gap still matches. For example, LampDir 0.5 against
                // rotation 0.5 + π/2 + 2π gives -2π, whose remainder is 0.
                var dr = Math.Abs(Math.IEEERemainder(
                    ep.LampDir - (lb.Rotation - Math.PI / 2), Math.PI * 2));
                row(StringTable.Dtp(), StringTable.Dtr(), StringTable.DtS(),
                    (gb.Position.DistanceTo(groundPos) < 1e-6 ? StringTable.Dla() : StringTable.Dts()) +
                    StringTable.Fc() + (dr < 1e-6 ? StringTable.Dtt() : StringTable.DtT()));
                ((BlockReference)tr.GetObject(poleId, OpenMode.ForWrite)).Position
                    += new Vector3d(Settings.ToUnits(2), 0, 0);
                // The pass ends with the pole shifted 2 units along x, so the next Start has a
                // pole move to react to.
                tr.Commit();
            }
            Start();
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var groundB = FindLabelIds(tr).ground;
                var gb = (BlockReference)tr.GetObject(groundB, OpenMode.ForRead);
                var pb = ((BlockReference)tr.GetObject(poleId, OpenMode.ForRead)).Position;
                // dv is the label's offset from the pole before the move, and dp the offset after
                // it. With the label pushed by (2·Height, Height) and the pole moved 2 units in x,
                // dp equals dv only if the label moved with the pole.
                var dv = groundPos - polePos;
                var dp = gb.Position - pb;
                string result;
                // An unmoved pole is reported first, since equal offsets would then prove nothing.
                if (pb.DistanceTo(polePos) < 1e-6)
                    result = StringTable.DtV();
                else if ((dv - dp).Length < 1e-6)
                    result = StringTable.Dtu();
                else
                    result = StringTable.bUO() + dp.X.ToString(StringTable.eY()) +
                             StringTable.GetString149() + dp.Y.ToString(StringTable.eY()) +
                             StringTable.abo() + dv.X.ToString(StringTable.eY()) +
                             StringTable.GetString149() + dv.Y.ToString(StringTable.eY());
                row(StringTable.Dtp(), StringTable.DtU(), StringTable.Dtu(), result);
                // Both erased ids are kept so the unerase stage can reopen them.
                gErased = groundB;
                lErased = FindLabelIds(tr).lamp;
                tr.GetObject(gErased, OpenMode.ForWrite).Erase();
                tr.GetObject(lErased, OpenMode.ForWrite).Erase();
                // user is true only across the commit and is reset straight after it.
                user = true;
                tr.Commit();
                user = false;
            }

            // Clearing here leaves only notes raised from this point on.
            notes.Clear();
            Start();
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var twins = FindLabelIds(tr);
                var up = Drawing.ReadPole(tr, poleId);
                // Gathers installation keys from the entries Documents.Entries builds for the
                // pole, to see whether the StringTable.bQW() key is still listed after the
                // erasures.
                var keys = Documents.Entries(Database, tr, new[] { up }, Settings, null)
                    .SelectMany(DelegateCache.Instance.GetInstallations)
                    .Select(t => t.Item1)
                    .ToList();
                // Ground is reported in full when GroundManual differs from the BCr value or the
                // pole is still grounded; otherwise only GroundReason is shown.
                var ground = up.GroundManual != StringTable.BCr() || up.Grounded
                    ? StringTable.GetString205() + up.GroundManual + StringTable.aqs() + up.Grounded
                    : StringTable.Dtw() + up.GroundReason;
                row(StringTable.Dtp(), StringTable.Dtv(), StringTable.DtW(),
                    (twins.ground.IsNull ? StringTable.FB() : StringTable.afM()) +
                    StringTable.GetString223() + (twins.lamp.IsNull ? StringTable.FB() : StringTable.afM()) +
                    StringTable.Fc() + ground +
                    StringTable.Fc() + (up.Lamp ? StringTable.afM() : StringTable.FB()) +
                    StringTable.Fc() + (keys.Contains(StringTable.bQW()) ? StringTable.afM() : StringTable.FB()) +
                    StringTable.Fc() + (notes.Any(DelegateCache.Instance.ContainsMarkerE)
                        ? StringTable.CachedString17670() : StringTable.FB()) +
                    StringTable.GetString223() + (notes.Any(DelegateCache.Instance.ContainsMarkerF)
                        ? StringTable.CachedString17671() : StringTable.FB()));

                // A GroundRemoved value that starts with the DtY text collapses to the BCT string,
                // and any other non-null value is shown as it is.
                var groundRemoved = up.GroundRemoved?.StartsWith(StringTable.DtY(), StringComparison.Ordinal) ?? false
                    ? StringTable.BCT()
                    : up.GroundRemoved ?? StringTable.FB();
                row(StringTable.Dtp(), StringTable.DtX(), StringTable.Dtx(),
                    groundRemoved + StringTable.Fc() +
                    (up.LampRemoved != null ? StringTable.afM() : StringTable.FB()) +
                    (up.LampRemoved?.StartsWith(StringTable.Dty(), StringComparison.Ordinal) ?? false
                        ? StringTable.DtZ() : StringTable.GetString30()));
                tr.Commit();
            }

            using (var tr = Database.TransactionManager.StartTransaction())
            {
                // IsErased on the saved ids tells whether each label is still erased. Only those
                // are reopened, with the open-erased flag set, and Erase(false) unerases them.
                var groundGone = gErased.IsErased;
                var lampGone = lErased.IsErased;
                if (groundGone) tr.GetObject(gErased, OpenMode.ForWrite, true).Erase(false);
                if (lampGone) tr.GetObject(lErased, OpenMode.ForWrite, true).Erase(false);
                row(StringTable.Dtp(), StringTable.Dtz(), StringTable.DUA(),
                    (groundGone ? StringTable.CJb() : StringTable.FB()) +
                    StringTable.GetString223() + (lampGone ? StringTable.xg() : StringTable.FB()));
                tr.Commit();
            }

            // Clearing here means the marker check below sees only notes from this Start pass
            // onward.
            notes.Clear();
            Start();
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var twins = FindLabelIds(tr);
                var up = Drawing.ReadPole(tr, poleId);
                // lb stays null when no lamp label exists, and the rotation check then reports the
                // DUC result.
                var lb = twins.lamp.IsNull ? null : (BlockReference)tr.GetObject(twins.lamp, OpenMode.ForRead);
                // Reported in full unless the pole is grounded, GroundManual equals the anm value
                // and GroundRemoved is null.
                var ground = !up.Grounded || up.GroundManual != StringTable.anm() || up.GroundRemoved != null
                    ? StringTable.GetString205() + up.GroundManual + StringTable.aqs() + up.Grounded
                    : StringTable.BCT();
                row(StringTable.Dtp(), StringTable.DUa(), StringTable.DUB(),
                    (twins.ground.IsNull ? StringTable.FB() : StringTable.afM()) +
                    StringTable.GetString223() + (twins.lamp.IsNull ? StringTable.FB() : StringTable.afM()) +
                    StringTable.Fc() + ground +
                    StringTable.Fc() + (up.Lamp ? StringTable.afM() : StringTable.FB()) +
                    StringTable.DUb() + (lb != null && Math.Abs(Math.IEEERemainder(
                        lb.Rotation - lampRotation, Math.PI * 2)) < 1e-6 ? StringTable.bVq() : StringTable.DUC()) +
                    StringTable.Fc() + (up.Installations.Any(i => i.Key == StringTable.bQW())
                        ? StringTable.afM() : StringTable.FB()) +
                    StringTable.Fc() + (notes.Any(DelegateCache.Instance.ContainsMarkerG)
                        ? StringTable.CachedString17672() : string.Join(StringTable.aAL(), notes)));
                // Erases the pole and its ground label but leaves any lamp label, so the last
                // stage sees how a Start pass handles the orphaned label.
                tr.GetObject(poleId, OpenMode.ForWrite).Erase();
                if (!twins.ground.IsNull) tr.GetObject(twins.ground, OpenMode.ForWrite).Erase();
                tr.Commit();
            }

            notes.Clear();
            Start();
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var twins = FindLabelIds(tr);
                // The collected notes are listed only when one of them matches ContainsMarkerH.
                row(StringTable.Dtp(), StringTable.DUc(), StringTable.DUD(),
                    (twins.ground.IsNull ? StringTable.FB() : StringTable.afM()) +
                    StringTable.GetString223() + (twins.lamp.IsNull ? StringTable.FB() : StringTable.afM()) +
                    StringTable.Fc() + (notes.Any(DelegateCache.Instance.ContainsMarkerH)
                        ? string.Join(StringTable.aAL(), notes) : StringTable.FB()));
                tr.Commit();
            }
        }

        /// <summary>
        /// Scans model space for live entities of the matching DXF class whose NzStore link points
        /// at poleId, and sorts them by NzStore.Kind. If several match one kind, the last one met
        /// wins, and a kind with no match stays ObjectId.Null.
        /// </summary>
        internal (ObjectId ground, ObjectId lamp) FindLabelIds(Transaction tr)
        {
            var ground = ObjectId.Null;
            var lamp = ObjectId.Null;
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(
                         SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForRead))
            {
                // Testing IsErased and the class on the id first avoids opening objects that
                // cannot be labels.
                if (id.IsErased || id.ObjectClass.DxfName != StringTable.fn()) continue;
                var o = tr.GetObject(id, OpenMode.ForRead);
                if (NzStore.ReadLink(tr, o) != poleId) continue;
                var kind = NzStore.Kind(tr, o);
                if (kind == StringTable.aoz()) ground = id;
                else if (kind == StringTable.aoZ()) lamp = id;
            }

            return (ground, lamp);
        }
    }
}
