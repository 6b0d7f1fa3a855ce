/*
 * A test routine on the edit watcher builds a three-vertex polyline route in model space, places
 * poles on it, and then runs a chain of transactions. The chain erases span labels, moves a pole,
 * restyles the route, erases poles and route, and strips label data from a pole, writing one
 * report row after each step. PoleSearch2 holds the route handle, a span key and the bend point,
 * and finds labels by scanning model space through FindLinkedEntity with match predicates. Its mid
 * and first searches first relocate the poles and write the ids back into the watcher's mid and
 * first fields. The smaller classes carry a transaction or route context and expose readers and
 * predicates that are passed as delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class EditWatcher
    {
        /// <summary>Тестовая трасса: строит, правит и стирает объекты, по каждому шагу пишет строку отчёта.</summary>
        internal void BuildRoute()
        {
            // The search object exists before the route does, so its RouteHandle is overwritten
            // once the polyline is appended. bend is the route's second vertex.
            var search = new PoleSearch2
            {
                Owner = this,
                RouteHandle = Str.GetString30(),
                spanKey = Str.GetString30(),
                bend = new Point3d(OriginX + Settings.U(30d), 0d, 0d),
            };

            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForWrite);
                var route = new Polyline { LayerId = Drawing.EnsureLayer(Database, tr, Str.Qy(), 5) };
                // Vertices run from (OriginX, 0) to (OriginX + U(30), 0), then up to (OriginX +
                // U(55), U(GeoCorridorM)), so the only bend is at the second vertex.
                route.AddVertexAt(0, new Point2d(OriginX, 0d), 0d, 0d, 0d);
                route.AddVertexAt(1, new Point2d(OriginX + Settings.U(30d), 0d), 0d, 0d, 0d);
                route.AddVertexAt(2, new Point2d(OriginX + Settings.U(55d), Settings.U(GeoCorridorM)), 0d, 0d, 0d);
                routeId = space.AppendEntity(route);
                tr.AddNewlyCreatedDBObject(route, true);
                // The handle is read only after AppendEntity, because an entity gets its database
                // handle when it is added.
                search.RouteHandle = route.Handle.ToString();
                Drawing.MarkRoute(tr, route, 50, false, default(ObjectId), 4);
                Drawing.PlacePoles(Database, tr, routeId, Settings, true, 1, out Ixdavel.Core.Reference.SpanLookup _, out string _, false, null, null, null, null, null);
                // first is the first entry of the returned list, and an empty list throws here.
                // mid is the pole with the smallest distance to the bend vertex.
                var poles = Drawing.OwnPolesOnRoute(Database, tr, route, Settings);
                first = poles[0].Item1.Id;
                mid = poles.OrderBy(DistanceToSpanEnd).First().Item1.Id;
                var firstPole = Drawing.ReadPole(tr, first);
                // Read, change and write back: the installation only reaches the drawing through
                // WritePole on the block opened for write.
                firstPole.Installations.Add(new PoleInstallation { Key = Str.aoC(), Qty = 1 });
                Drawing.WritePole(tr, (BlockReference)tr.GetObject(first, OpenMode.ForWrite), firstPole);
                // Span dimensions are drawn last in the build, so step 1 has labels to look for.
                Drawing.DrawSpanDimensions(Database, tr, routeId, Settings, Settings.U(3d));
                tr.Commit();
            }
            // Subscribe is called only after the build transaction has committed.
            Subscribe();

            // Шаг 1: стереть подписи пролётов пользователем
            ObjectId midSpan, firstSpan, keyedSpan, taggedSpan;
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                // The mid and first searches each rerun LocatePoles, so mid and first may be
                // reassigned before the labels are matched.
                midSpan = search.FindMidSpan(tr);
                firstSpan = search.FindFirstSpan(tr);
                keyedSpan = search.FindKeyedSpan(tr);
                taggedSpan = search.FindTaggedSpan(tr);
                // Once a keyed label is found, its key value becomes spanKey, and later keyed
                // searches match only that label. MatchesKeyedSpan has already checked that the
                // key exists.
                if (!keyedSpan.IsNull)
                    search.spanKey = NzStore.Read(tr, tr.GetObject(keyedSpan, OpenMode.ForRead))[Str.bJC()];
                row(Str.DUd(), Str.DUE(), Str.DUe(),
                    $"{DescribeSelection(midSpan)}{Str.Fc()}{DescribeSelection(firstSpan)}{Str.Fc()}{DescribeSelection(keyedSpan)}{Str.Fc()}{DescribeSelection(taggedSpan)}");
                // Null ids, meaning labels that were not found, are skipped. Every found label is
                // erased.
                foreach (var id in new[] { midSpan, firstSpan, keyedSpan, taggedSpan })
                    if (!id.IsNull) tr.GetObject(id, OpenMode.ForWrite).Erase();
                // user stays true only around Commit, so handlers that run during the commit see
                // these erasures as user edits.
                user = true;
                tr.Commit();
                user = false;
            }
            // The notes list is emptied before resubscribing, so the next row reports only notes
            // gathered from here on.
            notes.Clear();
            Subscribe();

            // Шаг 2: что осталось после стирания; затем сдвиг средней опоры и смена стиля трассы
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                // Hidden returns strings, and the row counts those that mention the route handle
                // or end with the mid or first pole handle.
                var hidden = SymbolEdits.Hidden(Database, tr);
                // If any note matches ContainsMarkerI, a fixed text replaces the note list in the
                // report.
                row(Str.DUd(), Str.DUF(), Str.DUf(),
                    $"{DescribeSelection(search.FindMidSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindFirstSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindKeyedSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindTaggedSpan(tr))}{Str.Fc()}{hidden.Count(search.MentionsRouteOrPole)}{Str.Fc()}{(notes.Any(DelegateCache.Instance.ContainsMarkerI) ? Str.afM() : string.Join(Str.aAL(), notes))}");
                ((BlockReference)tr.GetObject(mid, OpenMode.ForWrite)).Position += new Vector3d(Settings.U(1d), 0d, 0d);
                var routeLine = (Polyline)tr.GetObject(routeId, OpenMode.ForWrite);
                // Red colour and the dash-dot linetype are set here so that step 3 can report
                // ColorIndex and whether the style key appeared in the route's data.
                routeLine.ColorIndex = 1;
                routeLine.LinetypeId = States.DashDotLinetypeId(Database, tr);
                tr.Commit();
            }
            notes.Clear();
            Subscribe();

            // Шаг 3: подписи после сдвига и стиль трассы
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var routeLine = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                // A route with no stored data counts as having no style key.
                var hasStyle = NzStore.Read(tr, routeLine)?.ContainsKey(Str.aPC()) ?? false;
                row(Str.DUd(), Str.DUG(), Str.DUg(),
                    $"{DescribeSelection(search.FindMidSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindFirstSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindKeyedSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindTaggedSpan(tr))}{Str.Fc()}{routeLine.ColorIndex}{Str.Fc()}{(hasStyle ? Str.FA() : Str.FB())}{Str.Fc()}{(notes.Any(DelegateCache.Instance.ContainsMarkerJ) ? Str.afM() : string.Join(Str.aAL(), notes))}");
                tr.Commit();
            }

            // Шаг 4: стереть опоры и трассу
            string eraseReport;
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                // The poles are relocated right before erasing, so the array below uses current
                // ids.
                search.LocatePoles(tr);
                eraseReport = EraseRouteObjects(Database, tr, Settings, new[] { mid, first, routeId });
                tr.Commit();
            }
            notes.Clear();
            Subscribe();

            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var routeLine = (Polyline)tr.GetObject(routeId, OpenMode.ForRead);
                var hasStyle = NzStore.Read(tr, routeLine)?.ContainsKey(Str.aPC()) ?? false;
                // If no route poles remain, LocatePoles leaves mid and first at their old ids, and
                // the handle checks below still use them.
                search.LocatePoles(tr);
                var left = SymbolEdits.Hidden(Database, tr).Where(search.MentionsRouteOrPoleLabel).ToList();
                // The left-over text is built only when hidden strings still mention the route or
                // poles. It lists them next to the mid, first and route handles and the notes.
                var leftText = left.Count != 0
                    ? $"{left.Count}{Str.Text710()}{string.Join(Str.GetString223(), left)}{Str.DUH()}{mid.Handle}{Str.GetString223()}{first.Handle}{Str.DUh()}{search.RouteHandle}{Str.BJf()}{string.Join(Str.aAL(), notes)}{Str.dd()}"
                    : Str.GetString342();
                row(Str.DUd(), Str.DUI(), Str.DUi(),
                    $"{DescribeSelection(search.FindMidSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindFirstSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindKeyedSpan(tr))}{Str.Fc()}{DescribeSelection(search.FindTaggedSpan(tr))}{Str.Fc()}{(routeLine.Color.IsByLayer ? Str.FA() : Str.FB())}{Str.Fc()}{(!hasStyle && routeLine.LinetypeId == Database.ByLayerLinetype ? Str.FA() : Str.FB())}{Str.Fc()}{leftText}");
                // The erase row shows the expected text only when the report contains both
                // markers. Otherwise it shows the whole report.
                row(Str.DUd(), Str.DUJ(), Str.DUj(),
                    eraseReport.Contains(Str.DUK()) && eraseReport.Contains(Str.DUk()) ? Str.DUj() : eraseReport);
                tr.Commit();
            }

            // Шаг 5: снять данные подписи со средней опоры
            ObjectId labelId;
            string labelReport;
            using (var tr = Database.TransactionManager.StartTransaction())
            {
                // The label id is taken before EraseLabelData runs, so the next transaction can
                // check whether the label survived.
                labelId = search.FindMidSpan(tr);
                labelReport = EraseLabelData(Database, tr, new[] { mid }, false);
                tr.Commit();
            }
            Subscribe();

            using (var tr = Database.TransactionManager.StartTransaction())
            {
                var midPole = tr.GetObject(mid, OpenMode.ForRead);
                var poleCleared = NzStore.Read(tr, midPole) == null;
                var labelAlive = !labelId.IsNull && !labelId.IsErased;
                // The label data check runs only on a live label. The row reports three states:
                // data cleared, label alive with data, or label gone.
                var labelCleared = labelAlive && NzStore.Read(tr, tr.GetObject(labelId, OpenMode.ForRead)) == null;
                // This is true when no pole record read back carries mid's id, and also when no
                // poles are read at all.
                var othersIntact = Drawing.ReadPoles(Database, tr, null).All(IsNotMidPole);
                row(Str.DUd(), Str.DUL(), Str.DUl(),
                    $"{(poleCleared ? Str.FA() : Str.FB())}{Str.Fc()}{(labelCleared ? Str.FA() : labelAlive ? Str.DUM() : Str.amg())}{Str.Fc()}{(othersIntact ? Str.FA() : Str.FB())}{Str.Fc()}{(labelReport.Contains(Str.DUm()) ? Str.DUN() : labelReport)}");
                tr.Commit();
            }
        }

        /// <summary>Первый живой объект пространства модели, чьи данные подходят под условие.</summary>
        internal ObjectId FindLinkedEntity(Transaction tr, Func<Dictionary<string, string>, ObjectId, bool> match)
        {
            // Model space is scanned in its own iteration order, and the first match is returned.
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForRead);
            foreach (ObjectId id in space)
            {
                if (id.IsErased) continue;
                var obj = tr.GetObject(id, OpenMode.ForRead);
                // Objects without an extension dictionary are skipped before any data is read.
                if (obj.ExtensionDictionary.IsNull) continue;
                var data = NzStore.Read(tr, obj);
                // The predicate gets both the stored key/value data and the link id read from the
                // same object.
                if (data != null && match(data, NzStore.ReadLink(tr, obj))) return id;
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// This keeps poles on the watcher's routeId. LocatePoles uses it to choose the mid pole.
        /// </summary>
        internal bool IsOnRoute(PoleRecord pole) => pole.RouteId == routeId;

        internal bool IsOnSameRoute(PoleRecord pole) => pole.RouteId == routeId;

        /// <summary>
        /// Distance to (OriginX, 0, 0), the route's first vertex, used to pick the first pole.
        /// </summary>
        internal double DistanceFromOrigin(PoleRecord pole) => pole.Position.DistanceTo(new Point3d(OriginX, 0d, 0d));

        /// <summary>
        /// A mid span label has the given kind value, the second key does not hold the excluded
        /// value, and it links to the mid pole.
        /// </summary>
        internal bool IsMidSpanMatch(Dictionary<string, string> data, ObjectId link) =>
            data.GetValueOrDefault(Str.Nw()) == Str.GetString67()
            && data.GetValueOrDefault(Str.aPB()) != Str.Text1033()
            && link == mid;

        internal bool IsFirstSpanMatch(Dictionary<string, string> data, ObjectId link) =>
            data.GetValueOrDefault(Str.Nw()) == Str.Wq() && link == first;

        /// <summary>
        /// Distance to the bend vertex (OriginX + U(30), 0), the same point as PoleSearch2.bend.
        /// </summary>
        internal double DistanceToSpanEnd((PoleRecord, double) span) =>
            span.Item1.Position.DistanceTo(new Point3d(OriginX + Settings.U(30d), 0d, 0d));

        internal bool IsNotMidPole(PoleRecord pole) => pole.Id != mid;
    }

    /// <summary>
    /// Finds the test route's poles and span labels, and writes the pole ids it finds back into its
    /// Owner watcher.
    /// </summary>
    private sealed class PoleSearch2
    {
        public Point3d bend;
        public string RouteHandle;
        /// <summary>
        /// An empty spanKey lets a keyed label with any key value match.
        /// </summary>
        public string spanKey;
        public EditWatcher Owner;

        /// <summary>Обновить среднюю (ближайшую к излому) и первую опоры трассы.</summary>
        internal void LocatePoles(Transaction tr)
        {
            // The mid pole is the route pole nearest the bend. The first pole is the route pole
            // nearest the origin. Poles are read separately for each choice.
            var onRoute = Drawing.ReadPoles(Owner.Database, tr, null).Where(Owner.IsOnRoute).OrderBy(DistanceToBend).ToList();
            if (onRoute.Count > 0) Owner.mid = onRoute[0].Id;
            var start = Drawing.ReadPoles(Owner.Database, tr, null).Where(Owner.IsOnSameRoute).OrderBy(Owner.DistanceFromOrigin).FirstOrDefault();
            if (start != null) Owner.first = start.Id;
        }

        internal double DistanceToBend(PoleRecord pole) => pole.Position.DistanceTo(bend);

        /// <summary>
        /// This has a side effect: Owner.mid and Owner.first may change before the label search.
        /// </summary>
        internal ObjectId FindMidSpan(Transaction tr)
        {
            LocatePoles(tr);
            return Owner.FindLinkedEntity(tr, Owner.IsMidSpanMatch);
        }

        internal ObjectId FindFirstSpan(Transaction tr)
        {
            LocatePoles(tr);
            return Owner.FindLinkedEntity(tr, Owner.IsFirstSpanMatch);
        }

        /// <summary>
        /// Unlike the mid and first searches, this does not relocate the poles.
        /// </summary>
        internal ObjectId FindKeyedSpan(Transaction tr) => Owner.FindLinkedEntity(tr, MatchesKeyedSpan);

        /// <summary>
        /// A label matches if it has the given kind, belongs to RouteHandle, does not hold the
        /// excluded value and has the key field. With spanKey empty any key passes, and after step
        /// 1 only the stored key passes.
        /// </summary>
        internal bool MatchesKeyedSpan(Dictionary<string, string> data, ObjectId link) =>
            data.GetValueOrDefault(Str.Nw()) == Str.ph()
            && data.GetValueOrDefault(Str.Text1033()) == RouteHandle
            && data.GetValueOrDefault(Str.boq()) != Str.GetString13()
            && data.ContainsKey(Str.bJC())
            && (spanKey.Length == 0 || data[Str.bJC()] == spanKey);

        internal ObjectId FindTaggedSpan(Transaction tr) => Owner.FindLinkedEntity(tr, HasSpanTag);

        /// <summary>
        /// A tagged label has the same kind and route as a keyed label, and only needs the tag key
        /// to be present.
        /// </summary>
        internal bool HasSpanTag(Dictionary<string, string> data, ObjectId link) =>
            data.GetValueOrDefault(Str.Nw()) == Str.ph()
            && data.GetValueOrDefault(Str.Text1033()) == RouteHandle
            && data.ContainsKey(Str.chY());

        /// <summary>
        /// A text matches if it contains the route handle anywhere, or ends with the current mid or
        /// first handle under ordinal comparison.
        /// </summary>
        internal bool MentionsRouteOrPole(string text) =>
            text.Contains(RouteHandle)
            || text.EndsWith(Owner.mid.Handle.ToString(), StringComparison.Ordinal)
            || text.EndsWith(Owner.first.Handle.ToString(), StringComparison.Ordinal);

        internal bool MentionsRouteOrPoleLabel(string text) =>
            text.Contains(RouteHandle)
            || text.EndsWith(Owner.mid.Handle.ToString(), StringComparison.Ordinal)
            || text.EndsWith(Owner.first.Handle.ToString(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Reads objects through ActiveTransaction, which must be set before GetObjectForRead is
    /// called.
    /// </summary>
    private sealed class ObjectReader
    {
        public Transaction ActiveTransaction;

        internal DBObject GetObjectForRead(ObjectId id) => ActiveTransaction.GetObject(id, OpenMode.ForRead);
    }

    /// <summary>
    /// Holds a source database, pole, route and settings ids, and offers sheet, house-label and
    /// distribution board helpers over them.
    /// </summary>
    private sealed class RouteContext2
    {
        public Database SourceDatabase;
        public ObjectId mainId;
        public ObjectId PoleLineId;
        public ProjectSettings Settings;
        public ObjectId plNorth;
        public string mark0;
        public List<string> warns;
        public ObjectId routeId;
        public double OriginX;

        /// <summary>
        /// This returns a fixed text when neither id has a label text. Otherwise it names which one
        /// was found, preferring mainId, and counts the pieces of its text split on the separator.
        /// Two separators give 3.
        /// </summary>
        internal string DescribeHouseLabels(Transaction tr)
        {
            _ = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(SourceDatabase), OpenMode.ForRead);
            var main = HouseLabels.FindLabelText(SourceDatabase, tr, mainId);
            var line = HouseLabels.FindLabelText(SourceDatabase, tr, PoleLineId);
            if (!main.HasValue && !line.HasValue) return Str.bPH();
            var which = main.HasValue ? Str.DUO() : Str.DUn();
            var found = main.HasValue ? main : line;
            return $"{which}{Str.eq()}{found.Value.Item2.Split(new[] { Str.Fr() }, StringSplitOptions.None).Length}";
        }

        internal bool IsVruAtPoleLine(VruRecord vru) => vru.PoleId == PoleLineId;

        internal string ReadSheetText()
        {
            // The open-close transaction is disposed when the method returns.
            using var tr = SourceDatabase.TransactionManager.StartOpenCloseTransaction();
            // A null sheet or null text falls back to the fixed string.
            return Sheet9.Build(SourceDatabase, tr, mainId, Settings)?.Text(ObjectId.Null) ?? Str.FB();
        }

        internal void AddVruAtNorth(string name, double dx)
        {
            using var tr = SourceDatabase.TransactionManager.StartTransaction();
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(SourceDatabase), OpenMode.ForWrite);
            // The board sits U(dx) along X and one corridor width U(GeoCorridorM) along Y from the
            // plNorth pole.
            var at = Drawing.ReadPole(tr, plNorth).Position + new Vector3d(Settings.U(dx), Settings.U(GeoCorridorM), 0d);
            var vru = new VruRecord { Position = at, Name = name, PoleId = plNorth, End = Str.Wn() };
            // One consumer with count 1 and one phase gets house defaults. The board is then
            // inserted, and the lines are synced before commit.
            vru.Consumers.Add(App.Tables.HouseDefaults(new Ixdavel.Core.Loads.Consumer { Kind = default(Ixdavel.Core.Loads.ConsumerKind), Count = 1, Phases = 1 }, null, null));
            DistributionBoard.Insert(SourceDatabase, tr, space, vru, Settings);
            DistributionBoard.SyncLines(SourceDatabase, tr, Settings);
            tr.Commit();
        }

        /// <summary>
        /// A support matches if it has the given type code, one circuit, no extra and the same post
        /// code as the support under mark0.
        /// </summary>
        internal bool MatchesSupport(Ixdavel.Core.Reference.SupportInfo info) =>
            info.TypeCode == Str.cbD()
            && info.Circuits == 1
            && info.Extra == null
            && info.PostCode == App.Reference.Supports[mark0].PostCode;

        internal void AddWarning(string text) => warns.Add(text);

        internal bool IsOnRoute(PoleRecord pole) => pole.RouteId == routeId;

        /// <summary>
        /// Distance to (OriginX + U(30), 0, 0), not to OriginX itself.
        /// </summary>
        internal double DistanceFromOrigin(PoleRecord pole) =>
            pole.Position.DistanceTo(new Point3d(OriginX + Settings.U(30d), 0d, 0d));
    }

    /// <summary>
    /// Reads blocks through ActiveTransaction, which must be set, and counts overlapping blocks in
    /// Owner's database.
    /// </summary>
    private sealed class BlockScanner
    {
        public OpenCloseTransaction ActiveTransaction;
        public RouteContext2 Owner;

        internal DBObject GetObjectForRead(ObjectId id) => ActiveTransaction.GetObject(id, OpenMode.ForRead);

        internal bool IsKindMatch(BlockReference block) => NzStore.Kind(ActiveTransaction, block) == Str.aPA();

        internal int CountSpans(BlockReference block) => CountOverlappingBlocks(Owner.SourceDatabase, ActiveTransaction, block);
    }

    /// <summary>
    /// Matches boards to the pole in end, which must be set before either predicate runs.
    /// </summary>
    private sealed class EndPoleContext
    {
        public PoleRecord end;

        internal bool IsAtEndPole(VruRecord vru) => vru.PoleId == end.Id;

        internal bool MatchesEndPole(VruRecord vru) => vru.PoleId == end.Id;
    }

    private sealed partial class FarVruContext
    {
        /// <summary>
        /// These fields hold an open-close transaction and a board record for use elsewhere in this
        /// partial class.
        /// </summary>
        public OpenCloseTransaction OpenTransaction;
        public VruRecord FarVruRecord;
    }
}
