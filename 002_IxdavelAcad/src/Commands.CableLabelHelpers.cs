/*
 * Helper types nested in Commands. Each holds state that a caller fills in before passing one of
 * its methods as a delegate to a LINQ call such as Any, FirstOrDefault, Select or OrderBy.
 * CableLabelBuilder syncs topology, labels and cable layout. It then builds a route's label text
 * from its tagged feed pole and that pole's neighbour on the route. LabelCollector2 turns DBText
 * and MText into oriented rectangles from an estimated text footprint. RouteEntry2 maps a distance
 * along a route polyline to the status and section of the span covering it, and PlacementWriter
 * fills a keyed placement map from table groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class FarVruContext
    {
        internal bool IsLinkedTo(ObjectId id)
        {
            // True only when the object's stored kind equals a fixed table string and its stored
            // link equals the far record's Id. Because of the short-circuit, the link is read only
            // after the kind matches.
            return NzStore.Kind(OpenTransaction, OpenTransaction.GetObject(id, OpenMode.ForRead)) == StringTable.Text860()
                && NzStore.ReadLink(OpenTransaction, OpenTransaction.GetObject(id, OpenMode.ForRead)) == FarVruRecord.Id;
        }
    }

    private sealed class OwnedPoleFilter
    {
        public HashSet<ObjectId> ours;
        public Func<VruRecord, bool> poleSelector;

        /// <summary>
        /// A record passes only when its pole id is in the set the caller filled. Records on poles
        /// outside the set are dropped.
        /// </summary>
        internal bool IsOwnedPole(VruRecord vru) => ours.Contains(vru.PoleId);
    }

    private sealed class OwnedPoleMatcher
    {
        public HashSet<ObjectId> ours;
        public Func<VruRecord, bool> poleMatchSelector;

        /// <summary>
        /// All three methods run the same set-membership test on the record's pole id.
        /// </summary>
        internal bool MatchesOwnedPole(VruRecord vru) => ours.Contains(vru.PoleId);

        internal bool HasOwnedPole(VruRecord vru) => ours.Contains(vru.PoleId);

        internal bool IsPoleOwned(VruRecord vru) => ours.Contains(vru.PoleId);
    }

    private sealed class NonDefaultStyleFilter
    {
        public OpenCloseTransaction transaction;

        internal bool HasNonDefaultStyle(ObjectId id)
        {
            // Objects that are not entities give false. An entity passes when its colour or its
            // line weight is set explicitly rather than ByLayer.
            var entity = transaction.GetObject(id, OpenMode.ForRead) as Entity;
            return entity is not null && (!entity.Color.IsByLayer || entity.LineWeight != LineWeight.ByLayer);
        }
    }

    private sealed class CableLabelBuilder
    {
        public Database database;
        public ProjectSettings settings;

        internal void SyncLabels()
        {
            // Topology is synced first, outside the transaction. Labels and cable layout are then
            // synced in one transaction that is committed once, so an exception in either leaves
            // that transaction uncommitted.
            Topology.SyncAll(database, settings, DelegateCache.Instance.AcceptAllTextP, DelegateCache.Instance.IgnoreTextAA, DelegateCache.Instance.IgnoreTextAB);
            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                Labels.Sync(database, tr, settings);
                CableLayout.Sync(database, tr, settings);
                tr.Commit();
            }
        }

        internal string BuildCableLabel(ObjectId routeId, out string angleText)
        {
            TaggedFeedFilter filter = new TaggedFeedFilter();
            // The open-close transaction is stored on the filter so that IsTaggedFeedRead reads
            // through the same transaction. It is disposed in the finally block even when an early
            // return is taken.
            filter.transaction = database.TransactionManager.StartOpenCloseTransaction();
            try
            {
                (KlLineRecord, PoleRecord, ObjectId) feed = CableLayout.CableFeeds(database, filter.transaction, routeId).FirstOrDefault(filter.IsTaggedFeedRead);
                // Poles are ordered by their distance value, so the first and last entries are the
                // route's two end poles.
                List<PoleRecord> poles = Drawing.OwnPolesOnRoute(database, filter.transaction, (Polyline)filter.transaction.GetObject(routeId, OpenMode.ForRead), settings)
                    .OrderBy(DelegateCache.Instance.GetTupleDistanceC)
                    .Select(DelegateCache.Instance.GetTuplePoleRecordB)
                    .ToList();
                // The default angle text is returned on every failure path and is replaced only
                // when a neighbour is found.
                angleText = StringTable.GetString18333();
                // FirstOrDefault on the tuple gives a default with null Item1 when no feed is
                // tagged. That case, and a route with fewer than two own poles, each return their
                // own fixed message.
                if (feed.Item1 == null || poles.Count < 2)
                    return feed.Item1 == null ? StringTable.GetString18335() : StringTable.GetString18334();
                PoleRecord acceptPole = feed.Item2;
                // The feed pole must be an end of the ordered list. For example, with poles
                // A,B,C,D a feed at A gives neighbour B, a feed at D gives C, and a feed at B
                // gives null.
                PoleRecord neighbour = poles[0].Id == acceptPole.Id ? poles[1] : poles[poles.Count - 1].Id == acceptPole.Id ? poles[poles.Count - 2] : null;
                if (neighbour == null)
                    return StringTable.GetString18336() + acceptPole.Number + StringTable.GetString18337();
                // Reads the rotation of the feed pole's block reference. The cast throws if that
                // id is not a BlockReference.
                double rotation = ((BlockReference)filter.transaction.GetObject(acceptPole.Id, OpenMode.ForRead)).Rotation;
                // Atan2 gives radians in (-π, π] from the feed pole toward the neighbour. A
                // neighbour due east gives 0 and one due north gives π/2.
                double direction = Math.Atan2(neighbour.Position.Y - acceptPole.Position.Y, neighbour.Position.X - acceptPole.Position.X);
                angleText = StringTable.GetString18338() + Commands.ToDegreesText(direction);
                return StringTable.GetString18336() + acceptPole.Number + StringTable.GetString18339() + Commands.ToDegreesText(rotation);
            }
            finally
            {
                if (filter.transaction != null)
                    ((IDisposable)filter.transaction).Dispose();
            }
        }
    }

    private sealed class CableFeedFilter
    {
        public OpenCloseTransaction transaction;
        public CableLabelBuilder labelBuilder;
        public Func<(KlLineRecord, PoleRecord, ObjectId), bool> feedPredicate;

        /// <summary>
        /// When the caller has not set feedPredicate, HasTaggedFeed is stored on first use so later
        /// calls reuse the same delegate.
        /// </summary>
        internal bool HasCableFeed(ObjectId routeId) =>
            CableLayout.CableFeeds(labelBuilder.database, transaction, routeId).Any(feedPredicate ?? (feedPredicate = HasTaggedFeed));

        /// <summary>
        /// A feed counts as tagged when FeedChecks.Read returns non-null for its third element.
        /// </summary>
        internal bool HasTaggedFeed((KlLineRecord, PoleRecord, ObjectId) feed) => FeedChecks.Read(transaction, feed.Item3) != null;
    }

    private sealed class TaggedFeedFilter
    {
        public OpenCloseTransaction transaction;

        internal bool IsTaggedFeedRead((KlLineRecord, PoleRecord, ObjectId) feed) => FeedChecks.Read(transaction, feed.Item3) != null;
    }

    private sealed class CableFeedFilter2
    {
        public Transaction transaction;

        /// <summary>
        /// The same tag test as TaggedFeedFilter, but over a plain Transaction.
        /// </summary>
        internal bool IsFeedReadable((KlLineRecord, PoleRecord, ObjectId) feed) => FeedChecks.Read(transaction, feed.Item3) != null;
    }

    private sealed class LabelCollector2
    {
        public List<(string, Point2d[])> rects;
        public Database database;
        public OpenCloseTransaction transaction;
        public ProjectSettings settings;
        public List<PoleRecord> poles;
        public double reach;

        internal void AddTextRect(string label, DBText text)
        {
            // Empty strings add no rectangle.
            if (text.TextString.Length == 0) return;
            // Width is estimated as cleaned character count × height × 0.7. For example, "ABCD" at
            // height 2 gives 5.6.
            double width = Commands.CleanText(text.TextString).Length * text.Height * 0.7;
            double angle = text.Rotation;
            var along = new Vector2d(Math.Cos(angle), Math.Sin(angle));
            // Only left-aligned text on the baseline or bottom is anchored at Position. Every
            // other alignment uses AlignmentPoint.
            bool atPosition = text.HorizontalMode == TextHorizontalMode.TextLeft
                && (text.VerticalMode == TextVerticalMode.TextBase || text.VerticalMode == TextVerticalMode.TextBottom);
            Point2d anchor = atPosition
                ? new Point2d(text.Position.X, text.Position.Y)
                : new Point2d(text.AlignmentPoint.X, text.AlignmentPoint.Y);
            TextHorizontalMode horizontal = text.HorizontalMode;
            // fx is the fraction of the width lying before the anchor. Centre or middle alignment
            // gives 0.5, right gives 1, and left gives 0.
            double fx = horizontal == TextHorizontalMode.TextCenter || horizontal == TextHorizontalMode.TextMid
                ? 0.5
                : text.HorizontalMode == TextHorizontalMode.TextRight ? 1 : 0;
            // fy is the fraction of the height below the anchor. The middle horizontal mode also
            // gives 0.5 here because it centres the text on both axes.
            double fy = atPosition
                ? 0d
                : text.VerticalMode == TextVerticalMode.TextVerticalMid || text.HorizontalMode == TextHorizontalMode.TextMid
                    ? 0.5
                    : text.VerticalMode == TextVerticalMode.TextTop ? 1 : 0;
            var across = new Vector2d(-along.Y, along.X);
            // across is the text direction turned 90° counterclockwise. Subtracting along·width·fx
            // and across·height·fy moves the anchor to the lower-left corner; for centred text 5.6
            // wide, the anchor moves back 2.8 along the text.
            rects.Add((label, Commands.MakeRectangle(anchor - along * (width * fx) - across * (text.Height * fy), angle, width, text.Height)));
        }

        internal void AddMTextRect(string label, MText text)
        {
            // Cleaned contents are split on a fixed separator and each piece is treated as one
            // line.
            string[] lines = Commands.CleanText(text.Contents).Split(new string[] { StringTable.GetString555() }, StringSplitOptions.None);
            // Width comes from the longest line and height from line count × 1.6 × text height.
            // For example, 3 lines, a longest line of 10 characters and height 2.5 give 17.5 by
            // 12.
            double width = lines.Max(new Func<string, int>(DelegateCache.Instance.GetTextLength)) * text.TextHeight * 0.7;
            double height = lines.Length * text.TextHeight * 1.6;
            double angle = AcadTools.DrawingMath.GetTextAngle(text);
            AttachmentPoint attachment = text.Attachment;
            double fx = attachment is AttachmentPoint.TopCenter or AttachmentPoint.MiddleCenter or AttachmentPoint.BottomCenter
                ? 0.5
                : attachment is AttachmentPoint.TopRight or AttachmentPoint.MiddleRight or AttachmentPoint.BottomRight ? 1 : 0;
            // Top attachments put the whole height below Location (fy 1), middle ones half, and
            // bottom ones none.
            double fy = attachment is AttachmentPoint.TopLeft or AttachmentPoint.TopCenter or AttachmentPoint.TopRight
                ? 1d
                : attachment is AttachmentPoint.MiddleLeft or AttachmentPoint.MiddleCenter or AttachmentPoint.MiddleRight ? 0.5 : 0d;
            var along = new Vector2d(Math.Cos(angle), Math.Sin(angle));
            var across = new Vector2d(-along.Y, along.X);
            rects.Add((label, Commands.MakeRectangle(new Point2d(text.Location.X, text.Location.Y) - along * (width * fx) - across * (height * fy), angle, width, height)));
        }

        /// <summary>
        /// Yields the own poles lying on the route, taken from the route's polyline within the
        /// shared transaction.
        /// </summary>
        internal IEnumerable<PoleRecord> PolesOnRoute(ObjectId routeId) =>
            Drawing.OwnPolesOnRoute(database, transaction, (Polyline)transaction.GetObject(routeId, OpenMode.ForRead), settings)
                .Select(DelegateCache.Instance.GetTuplePoleRecordC);

        internal bool IsNearPole(Point3d point)
        {
            PoleReachFilter2 filter = new PoleReachFilter2();
            filter.collector = this;
            filter.point = point;
            // An empty pole list gives false.
            return poles.Any(filter.IsWithinReach);
        }
    }

    private sealed class PoleReachFilter2
    {
        public Point3d point;
        public LabelCollector2 collector;

        internal bool IsWithinReach(PoleRecord pole)
        {
            Point3d position = pole.Position;
            // The query point takes the pole's Z, so only plan (XY) distance is compared with
            // reach, and the comparison includes the boundary.
            return position.DistanceTo(new Point3d(point.X, point.Y, pole.Position.Z)) <= collector.reach;
        }
    }

    private sealed class AxisProjector3
    {
        public Vector2d direction;

        /// <summary>
        /// All four methods return the dot product of the direction with the point seen as a vector
        /// from the origin. With direction (1,0), point (3,4) gives 3, and the value is a true
        /// length only when direction is unit length.
        /// </summary>
        internal double ProjectFirst(Point2d point) => direction.DotProduct(point.GetAsVector());

        internal double ProjectSecond(Point2d point) => direction.DotProduct(point.GetAsVector());

        internal double ProjectThird(Point2d point) => direction.DotProduct(point.GetAsVector());

        internal double ProjectFourth(Point2d point) => direction.DotProduct(point.GetAsVector());
    }

    private sealed class KerbOffset
    {
        public double gap;

        /// <summary>
        /// A remark matches only when it contains all three fixed strings, with the third directly
        /// followed by gap as formatted by ProximityHit.F.
        /// </summary>
        internal bool IsMatchingRemark(Remark remark) =>
            remark.Text.Contains(StringTable.GetString4145())
            && remark.Text.Contains(StringTable.GetString5620())
            && remark.Text.Contains(StringTable.GetString5605() + Ixdavel.Core.Geo.ProximityHit.F(gap));
    }

    private sealed class LabelMatchFilter2
    {
        public string label;

        /// <summary>
        /// A missing key or a non-string value yields null. That compares equal only when label is
        /// itself null.
        /// </summary>
        internal bool HasMatchingLabel(Dictionary<string, object> data) => data.GetValueOrDefault(StringTable.GetString67()) as string == label;
    }

    private sealed class PendingLabelFilter
    {
        public string label;

        internal bool HasPendingLabel(Dictionary<string, object> data) => data.GetValueOrDefault(StringTable.GetString67()) as string == label;
    }

    private sealed class ReportContext3
    {
        public ProjectSettings settings;
        public Dictionary<ObjectId, string> poleStates;
        public Func<KeyValuePair<string, double>, string> entryFormatter;
        public Func<SpanRecord, bool> spanFilter;

        internal string BuildSummary(Dictionary<string, double> lengths)
        {
            // Entries are ordered by a cached key, formatted one by one, and joined with a fixed
            // separator. An empty dictionary returns a fixed message instead.
            if (lengths.Count != 0)
                return string.Join(StringTable.GetString223(), lengths.OrderBy(DelegateCache.Instance.BuildSummaryRow).Select(entryFormatter ?? (entryFormatter = FormatSummaryEntry)));
            return StringTable.GetString522();
        }

        /// <summary>
        /// Lengths are scaled by MetersPerUnit, which defaults to 1 when unset. For example, 250
        /// units at 0.5 becomes 125 before formatting with a fixed format string.
        /// </summary>
        internal string FormatSummaryEntry(KeyValuePair<string, double> entry) =>
            LineStatus.Title(entry.Key) + StringTable.GetString53()
            + (entry.Value * settings.MetersPerUnit.GetValueOrDefault(1d)).ToString(StringTable.GetString1718())
            + StringTable.GetString1912();

        /// <summary>
        /// A span is flagged when either end pole's state equals a fixed marker. Poles missing from
        /// the map read as null.
        /// </summary>
        internal bool HasUnknownEndpoint(SpanRecord span) =>
            poleStates.GetValueOrDefault(span.From.Id) == StringTable.GetString3665()
            || poleStates.GetValueOrDefault(span.To.Id) == StringTable.GetString3665();
    }

    private sealed class RouteEntry2
    {
        public Polyline routePolyline;
        public List<SpanRecord> spans;
        public RouteInfo route;

        internal double DistanceAlongRoute(PoleRecord pole) =>
            routePolyline.GetDistAtPoint(routePolyline.GetClosestPointTo(new Point3d(pole.Position.X, pole.Position.Y, routePolyline.Elevation), false));

        /// <summary>
        /// Spans are expected in route order. No spans gives the route's own status and section,
        /// and a distance before the first span gives the route status with the first span's
        /// section.
        /// </summary>
        internal (string, int) ResolveStatusAt(double distance)
        {
            if (spans.Count == 0) return (route.Status, route.Section);
            if (distance < DistanceAlongRoute(spans[0].From)) return (route.Status, spans[0].Section);
            foreach (SpanRecord span in spans)
                if (distance <= DistanceAlongRoute(span.To) + 1e-09) return (span.Status, span.Section);
            return (spans[spans.Count - 1].Status, spans[spans.Count - 1].Section);
        }

        /// <summary>
        /// Returns the length of the polyline segment starting at vertex Item1. For Item1 = 2 that
        /// is the distance at parameter 3 minus the distance at parameter 2.
        /// </summary>
        internal double SpanLength((int, int) x) =>
            routePolyline.GetDistanceAtParameter(x.Item1 + 1) - routePolyline.GetDistanceAtParameter(x.Item1);
    }

    private sealed class SectionIndexFilter
    {
        public int index4;

        /// <summary>
        /// Both methods compare only the first tuple element.
        /// </summary>
        internal bool MatchesIndex((int, int) x) => x.Item1 == index4;

        internal bool MatchesIndexAlt((int, int) x) => x.Item1 == index4;
    }

    private sealed class TableQuery
    {
        public Transaction transaction;
        public string text;

        /// <summary>
        /// Searches the table's extracted text for the substring with an ordinal comparison.
        /// </summary>
        internal bool ContainsText(Table table) => AcadTools.EntityTextHashing.ExtractObjectText(transaction, table).Contains(text);
    }

    private sealed class BlockNameResolver
    {
        public Transaction transaction;

        internal string ResolveBlockName(ObjectId id) =>
            Commands.GetAttributeValue(transaction, (BlockReference)transaction.GetObject(id, OpenMode.ForRead));
    }

    private sealed class EntityLabeler
    {
        public Transaction transaction;

        internal DBObject GetDbObject(ObjectId id) => transaction.GetObject(id, OpenMode.ForRead);
    }

    private sealed class NoteGroupMatcher
    {
        public (string, string, DocTable) withNotes;
        public List<ReportItem> items;

        /// <summary>
        /// A group qualifies when it has at least one row and its first or second key differs from
        /// withNotes.
        /// </summary>
        internal bool HasChangedNotes((string, string, DocTable) p) =>
            p.Item3.Rows.Count > 0 && (p.Item1 != withNotes.Item1 || p.Item2 != withNotes.Item2);

        internal ReportItem FindItemByKey(string key)
        {
            KeyPrefixFilter filter = new KeyPrefixFilter();
            filter.key = key;
            // Returns the first item whose key equals or starts with the given key, or null when
            // none does.
            return items.FirstOrDefault(filter.MatchesKeyPrefix);
        }
    }

    private sealed class RowSource
    {
        public DocTable table;

        /// <summary>
        /// The index is ignored, so every call yields the same rows.
        /// </summary>
        internal IEnumerable<string[]> GetRows(int index) => table.Rows;
    }

    private sealed class KeyPrefixFilter
    {
        public string key;

        internal bool MatchesKeyPrefix(ReportItem item) => item.Key == key || item.Key.StartsWith(key, StringComparison.Ordinal);
    }

    private sealed class TaggedEntityFilter
    {
        public Transaction transaction;

        internal bool HasTaggedValue(ObjectId id)
        {
            Dictionary<string, string> data = NzStore.Read(transaction, transaction.GetObject(id, OpenMode.ForRead));
            // When NzStore.Read returns null, value becomes null and can only match a null table
            // string.
            string value = data?.GetValueOrDefault(StringTable.GetString7331());
            return value == StringTable.GetString428();
        }
    }

    private sealed class FrameMembershipFilter
    {
        public DocGroup spec2;

        /// <summary>
        /// Erased ids are rejected even when the group lists them.
        /// </summary>
        internal bool IsActiveFrame(ObjectId id) => !id.IsErased && spec2.Frames.Contains(id);
    }

    private sealed class PlacementWriter
    {
        public Dictionary<string, (Point3d, double, List<ObjectId>, List<string>)> place;
        public string name;

        internal void PlaceTableGroup(Transaction transaction, string key, List<Table> tables, List<ObjectId> frames)
        {
            // An empty table list leaves any existing entry for the key unchanged.
            if (tables.Count == 0) return;
            double angle = Math.Atan2(tables[0].Direction.Y, tables[0].Direction.X);
            // The angle comes from the first table's direction. The indexer overwrites an earlier
            // entry with the same key, and only non-erased frames are kept in the id list.
            place[key] = (Commands.FindAnchorPoint(tables, angle), angle, frames.Where(DelegateCache.Instance.IsNotErasedId).ToList(), Commands.SortedHandleLabels(transaction, frames));
        }

        internal void PlaceAllGroups(Transaction transaction, ref DatabaseToken token)
        {
            // Model-space groups are stored first under one prefix. Groups rebuilt from scanned
            // placed tables are stored next under another, so a later key collision would
            // overwrite an earlier entry.
            foreach (DocGroup group in Commands.GroupModelSpaceByKey(token.db, transaction).Values)
                PlaceTableGroup(transaction, StringTable.GetString10698() + group.Key, group.ReadTables(transaction), group.Frames);
            foreach (KeyValuePair<string, (Point3d, List<ObjectId>)> entry in Commands.ScanPlacedTables(token.db, transaction))
            {
                DocGroup group = Commands.CollectGroup(transaction, entry.Value.Item2, entry.Key);
                PlaceTableGroup(transaction, StringTable.GetString18340() + entry.Key, group.ReadTables(transaction), group.Frames);
            }
        }

        internal bool MatchesLineName(KlLineRecord line) => line.Name == name;
    }

    private sealed class DbObjectLookup
    {
        public Transaction transaction;
        public Func<ObjectId, DBObject> objectSelector;

        internal DBObject LookupDbObject(ObjectId id) => transaction.GetObject(id, OpenMode.ForRead);
    }

    private sealed class SpecLabelBuilder
    {
        public Transaction transaction;
        public List<DocGroup> specs;

        internal string BuildSpecLabel(string[] row)
        {
            SpecMatcher matcher = new SpecMatcher();
            matcher.builder = this;
            matcher.values = row;
            // The label joins the row's first value with one of two fixed strings, chosen by
            // whether any spec has a matching table. An empty row throws.
            return StringTable.GetString205() + matcher.values[0] + StringTable.GetString651()
                + (specs.Any(matcher.MatchesSpec) ? StringTable.GetString5039() : StringTable.GetString519());
        }
    }

    private sealed class SpecMatcher
    {
        public string[] values;
        public SpecLabelBuilder builder;

        internal bool MatchesSpec(DocGroup spec) => Commands.HasMatchingTable(builder.transaction, spec, values[0]);
    }

    private sealed partial class DistanceSorter
    {
        /// <summary>
        /// The entry every other entry is measured from; it must be set before sorting.
        /// </summary>
        public KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)> Anchor;

        /// <summary>Distance of a snapshot entry's centre from the anchor group's centre.</summary>
        internal double DistanceFromAnchor(KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)> entry)
        {
            // The distance is measured in 3D, so Z differences count, and the anchor entry itself
            // gives 0.
            return entry.Value.Cen.DistanceTo(Anchor.Value.Cen);
        }
    }

    /// <summary>The drawing the placement report works on, handed by ref.</summary>
    private struct DatabaseToken
    {
        /// <summary>
        /// The drawing PlaceAllGroups scans for model-space groups and placed tables.
        /// </summary>
        public Database db;
    }
}
