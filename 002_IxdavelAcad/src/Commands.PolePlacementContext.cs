/*
 * Small state-holding helpers serve as LINQ predicates, selectors and callbacks over poles, route
 * polylines and annotation objects in an AutoCAD drawing. The caller fills each helper's fields (a
 * transaction, route id, pole or point) and then passes an instance method as a Where, OrderBy,
 * Select or Count delegate. Some helpers reach shared state through owner fields, so every link in
 * that chain must be set before the delegate runs. Read helpers open an OpenCloseTransaction and
 * dispose it when done, while EraseAndSync erases, resyncs and commits in one write transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Runtime;

namespace Ixdavel.Acad;

public partial class Commands {

    private sealed partial class PlacementContext {
        /// <summary>
        /// The result is scaled to meters by MetersPerUnit, which defaults to 1 when unset. For
        /// example, 40 units at 0.5 gives 20. A null next pole yields -1 instead of a distance.
        /// </summary>
        internal double DistanceBetween(PoleRecord pole, PoleRecord after) {
            if (after != null) {
                return pole.Position.DistanceTo(after.Position) * Settings.MetersPerUnit.GetValueOrDefault(1.0);
            }
            return -1.0;
        }

        internal void EraseAndSync(ObjectId id) {
            using Transaction transaction = CadDatabase.TransactionManager.StartTransaction();
            // Erasing is skipped for an id that is already erased, but the resync below still
            // runs.
            if (!id.IsErased) {
                transaction.GetObject(id, OpenMode.ForWrite).Erase();
            }

            // Lines and house labels are resynced in the same transaction as the erase, so a
            // single Commit applies all of them.
            DistributionBoard.SyncLines(CadDatabase, transaction, Settings);
            HouseLabels.Sync(CadDatabase, transaction, Settings);
            transaction.Commit();
        }

        internal void SetMark(PoleRecord pole) {
            pole.Mark = otherMark;
        }

        internal bool IsOnSourceRoute(PoleRecord pole) {
            return pole.RouteId == FirstRoute;
        }

        internal double DistanceToAnchor(PoleRecord pole) {
            Point3d position = pole.Position;
            // The anchor comes from ToPoint2d(100, 80) with Z set to 0, so a pole's own Z is
            // counted in the distance.
            return position.DistanceTo(new Point3d(ToPoint2d(100.0, 80.0).X, ToPoint2d(100.0, 80.0).Y, 0.0));
        }

        /// <summary>
        /// First throws when no pole lies on the route. Poles at equal distances keep their read
        /// order because OrderBy is stable.
        /// </summary>
        internal PoleRecord FindNearestPole(ObjectId routeId, Point2d point) {
            RouteDistanceSorter sorter = new RouteDistanceSorter();
            sorter.routeId = routeId;
            sorter.p = point;
            using OpenCloseTransaction transaction = CadDatabase.TransactionManager.StartOpenCloseTransaction();
            // The whole query, First included, runs before the using scope disposes the
            // transaction.
            return Drawing.ReadPoles(CadDatabase, transaction, null)
                .Where(sorter.IsOnRoute)
                .OrderBy(sorter.DistanceToPoint)
                .First();
        }

        internal bool MatchesFromPole(PoleRecord pole) {
            // Both matchers look only on SecondRoute and compare numbers with FirstPole or
            // SecondPole respectively.
            if (pole.RouteId == SecondRoute) {
                return pole.Number == FirstPole.Number;
            }

            return false;
        }

        internal bool MatchesToPole(PoleRecord pole) {
            if (pole.RouteId == SecondRoute) {
                return pole.Number == SecondPole.Number;
            }

            return false;
        }
    }

    private sealed class PoleNumberMatcher2 {
        public ObjectId routeId;
        public string number;

        internal bool Matches(PoleRecord pole) {
            if (pole.RouteId == routeId) {
                return pole.Number == number;
            }

            return false;
        }
    }

    private sealed class SpanRunState {
        public ObjectId vruId;

        public Commands.PlacementContext Owner;

        internal ObjectId ReadPoleId() {
            using OpenCloseTransaction t = Owner.CadDatabase.TransactionManager.StartOpenCloseTransaction();
            // A missing board record, or one without a pole, gives ObjectId.Null.
            return DistributionBoard.Read(t, vruId)?.PoleId ?? ObjectId.Null;
        }
    }

    private sealed class RouteLinkFilter {
        public OpenCloseTransaction tr;

        public Commands.SpanRunState Lookup;

        internal bool IsMatchingPolyline(ObjectId id) {
            // The checks short-circuit, so only ids that are not erased and are LWPOLYLINE are
            // opened. The kind must then equal "ROUTE_MEASURE", and the link must point at the
            // board id held in Lookup.
            if (!id.IsErased
                && id.ObjectClass.DxfName == "LWPOLYLINE"
                && tr.GetObject(id, OpenMode.ForRead) is Polyline polyline
                && NzStore.Kind(tr, polyline) == "ROUTE" + "_MEASURE") {
                return NzStore.ReadLink(tr, polyline) == Lookup.vruId;
            }
            return false;
        }

        internal Polyline GetPolyline(ObjectId id) {
            // This is a direct cast with no checks, meant for ids that have already passed
            // IsMatchingPolyline.
            return (Polyline)tr.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class PoleReadContext2 {
        public PoleRecord pole;

        public Commands.RouteLinkFilter Filter;

        internal bool IsNearPole(Polyline polyline) {
            Point2d start = polyline.GetPoint2dAt(0);
            // Only the first vertex is tested, in 2D, against the pole's X and Y. The 0.05
            // tolerance is converted with Settings.ToUnits, so Filter, Lookup and Owner must all
            // be set.
            return start.GetDistanceTo(new Point2d(pole.Position.X, pole.Position.Y)) < Filter.Lookup.Owner.Settings.ToUnits(0.05);
        }
    }

    private sealed class RouteDistanceSorter {
        public ObjectId routeId;

        public Point2d p;

        internal bool IsOnRoute(PoleRecord pole) {
            return pole.RouteId == routeId;
        }

        internal double DistanceToPoint(PoleRecord pole) {
            return pole.Position.DistanceTo(new Point3d(p.X, p.Y, 0.0));
        }
    }

    private sealed class RouteSummary {
        public Database db;

        public ProjectSettings s;

        public ObjectId routeId;

        internal string BuildSummary() {
            TextNoteReader reader = new TextNoteReader();
            // The transaction is stored on the reader so that its GetEntity and HasNote delegates
            // share it, and finally disposes it.
            reader.tr = db.TransactionManager.StartOpenCloseTransaction();
            try {
                Polyline polyline = (Polyline)reader.tr.GetObject(routeId, OpenMode.ForRead);
                // ToList opens every mark before the counts run, so both counts iterate over the
                // same materialised objects.
                List<DBObject> marks = Drawing.SpanMarks(reader.tr, polyline.OwnerId, polyline.Handle.ToString())
                    .Select(reader.GetEntity)
                    .ToList();
                // Repeats are the marks accepted by IsPlainDimension, and notes are the marks that
                // HasNote accepts.
                int repeatCount = marks.Count(DelegateCache.Instance.IsPlainDimension);
                int noteCount = marks.Count(reader.HasNote);

                return $"{repeatCount} повторів · {noteCount} знач";
            }
            finally {
                if (reader.tr != null) { ((IDisposable)reader.tr).Dispose(); }
            }
        }
    }

    private sealed class RouteHasManyPoles {
        public Transaction tr;
        public Commands.RouteSummary Context;

        internal bool HasMoreThanTwoPoles(ObjectId id) {
            // Only routes with more than two of their own poles pass, so a route with exactly two
            // fails.
            return Drawing.OwnPolesOnRoute(Context.db, tr, (Polyline)tr.GetObject(id, OpenMode.ForRead), Context.s).Count > 2;
        }
    }

    private sealed class TextNoteReader {
        public OpenCloseTransaction tr;

        internal DBObject GetEntity(ObjectId id) {
            return tr.GetObject(id, OpenMode.ForRead);
        }

        internal bool HasNote(DBObject obj) {
            bool isText;
            // Only MText and DBText are considered. Every other object type returns false.
            if (!(obj is MText)) {
                isText = obj is DBText;
            } else {
                isText = true;
            }

            if (isText) {
                Dictionary<string, string> data = NzStore.Read(tr, obj);
                // When no data is stored, role is null, which differs from RoleRepeat, so that
                // text counts as a note.
                string role = data?.GetValueOrDefault(NzKeys.Role);
                return role != NzKeys.RoleRepeat;
            }
            return false;
        }
    }

    private sealed class PoleIdResolver {
        public Database db;

        public List<PoleRecord> poles;

        internal List<string> GetMarks(int[] indexes) {
            PoleMarkReader reader = new PoleMarkReader();
            reader.Owner = this;
            reader.tr = db.TransactionManager.StartOpenCloseTransaction();
            try {
                // ToList forces every read before finally disposes the transaction. A deferred
                // Select would otherwise run on a disposed transaction.
                return indexes.Select(reader.ReadMark).ToList();
            }
            finally {
                if (reader.tr != null) {
                    ((IDisposable)reader.tr).Dispose();
                }
            }
        }

        internal List<ObjectId> GetPoleIds() {
            // Indexes 1, 2 and 3 are used, so poles needs at least four entries and entry 0 is
            // never read.
            return (from i in new[] { 1, 2, 3 }
                select GetPoleId(i)).ToList();
        }

        internal ObjectId GetPoleId(int index) {
            return Props.Current(poles[index].Id);
        }
    }

    private sealed class PoleMarkReader {
        public OpenCloseTransaction tr;

        public Commands.PoleIdResolver Owner;

        internal string ReadMark(int index) {
            // An em dash stands in when the pole record cannot be read.
            return Drawing.ReadPole(tr, Props.Current(Owner.poles[index].Id))?.Mark ?? "—";
        }
    }

    private sealed class PoleLinkFilter {
        public Transaction tr;

        public PoleRecord pole;

        internal bool IsLinkedToPole(ObjectId id) {
            // Only proxy entities that are not erased are checked. The object is opened twice,
            // once for the "ENDFILL" kind and once for the link to pole.Id.
            if (!id.IsErased && id.ObjectClass.DxfName == "ACAD_PROXY_ENTITY") {
                return NzStore.Kind(tr, tr.GetObject(id, OpenMode.ForRead)) == "ENDFILL"
                    && NzStore.ReadLink(tr, tr.GetObject(id, OpenMode.ForRead)) == pole.Id;
            }
            return false;
        }
    }

    private sealed partial class EraseWatchContext {
        public Database Database;

        public List<string> notes;

        public bool user;

        public ObjectId poleId;

        public double StartX;

        public ProjectSettings Settings;

        public ObjectId routeId;

        public Action<string, string, string, string> row;

        public double Height;

        public ObjectId gErased;

        public ObjectId lErased;

        internal void Start() {
            // AddNote is passed as a callback, so messages from the sync are collected in notes.
            LiveSync.SyncDatabase(Database, DelegateCache.Instance.AcceptAll4, DelegateCache.Instance.IgnoreText4, AddNote, null);
        }

        internal void AddNote(string note) {
            notes.Add(note);
        }

        internal void OnEntityErased(object sender, ObjectErasedEventArgs e) {
            // Unerase events always reach NoteErased. Erase events reach it only when user is
            // true.
            if (!e.Erased || user) {
                SymbolEdits.NoteErased(Database, e.DBObject, e.Erased);
            }
        }
    }
}
