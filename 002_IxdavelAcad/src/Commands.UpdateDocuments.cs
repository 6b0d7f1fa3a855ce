/*
 * Builds entries for a document-update report in AutoCAD drawings, each entry carrying an Apply
 * callback that performs the update. CollectTableUpdates scans model space for candidate tables
 * and matches each table's top-left cell against titles gathered from two fixed entries,
 * ButtonDocs and LiveDocs. It merges sibling tables into one TableUpdate and gives each update a
 * unique key. CollectSectionUpdates reports each placed section as fresh or stale with a rebuild
 * callback, and rolls unplaced sections into one info entry. Stale counts are kept per database in
 * StaleCount, keyed by the database's unmanaged pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Spec;
using Exception = System.Exception;

namespace Ixdavel.Acad;

public partial class Commands
{
    private static void CollectTableUpdates(Database db, Transaction tr, ProjectSettings s, DrawingSheets sheets, List<ReportItem> issues)
    {
        // One lookup is shared by every TableUpdate created below; its titles and used sets are
        // filled in later, before any table is matched.
        var lookup = new SheetLookup { sheets = sheets, Transaction = tr, Settings = s };
        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        var tables = new List<Table>();
        // A candidate is a non-erased entity with the given DXF name for which NzStore.Read
        // returns null, which has more than one row (row 1 is read later as the header), and which
        // has no user data.
        foreach (ObjectId id in ms)
            if (!id.IsErased && id.ObjectClass.DxfName == StringTable.GetString454())
                if (tr.GetObject(id, OpenMode.ForRead) is Table t && NzStore.Read(tr, t) is null
                    && t.Rows.Count > 1 && !HasUserData(tr, t))
                    tables.Add(t);
        // Returning here skips generating every document when no table could match.
        if (tables.Count == 0)
            return;
        // Both fixed entries share the same key and differ only in title and the third flag.
        lookup.titles = new List<(string, string, bool)>
        {
            (StringTable.GetString1135(), StringTable.GetString2623(), false),
            (StringTable.GetString1135(), StringTable.GetString2886(), true),
        };
        var args = new Dictionary<string, string>(StringComparer.Ordinal) { [StringTable.GetString10644()] = StringTable.GetString5200() };
        // A document that throws is logged and skipped, so the remaining generators still
        // contribute titles.
        foreach (var d in ButtonDocs.Where(DelegateCache.Instance.BuildSummaryRow))
            try
            {
                DocTable doc = d.Value.Item2(db, tr, s, args);
                if (doc is not null)
                    lookup.titles.Add((d.Key, doc.Title, false));
            }
            catch (Exception e) { ErrorLog.Note(e, StringTable.GetString10709(), StringTable.GetString10648()); }
        foreach (var d in LiveDocs)
            try
            {
                DocTable doc = d.Value(db, tr, s);
                // FrameTitle is preferred when present; for composites the plain Title is added as
                // well, so a table headed with either title matches.
                lookup.titles.Add((d.Key, doc.FrameTitle ?? doc.Title, false));
                if (doc.Composite is not null)
                    lookup.titles.Add((d.Key, doc.Title, false));
            }
            catch (Exception e) { ErrorLog.Note(e, StringTable.GetString10709(), StringTable.GetString10648()); }
        // Tables absorbed as parts of an earlier update are recorded here and skipped at the top
        // of the loop, so they are not reported twice.
        lookup.used = new HashSet<ObjectId>();
        // Keys start from the existing model-space groups, so a new key never collides with a
        // group already in the drawing.
        var keys = new HashSet<string>(GroupModelSpaceByKey(db, tr).Keys, StringComparer.Ordinal);
        foreach (Table table in tables)
        {
            var update = new TableUpdate { SheetLookup = lookup, Table = table };
            if (lookup.used.Contains(table.ObjectId))
                continue;
            // The title comes from cell [0,0] with format codes stripped, which makes formatted
            // and plain headers compare alike.
            update.title = EntityTextHashing.StripFormatCodes(table.Cells[0, 0].TextString).Trim();
            // When nothing matches, FirstOrDefault returns the default tuple with a null Item1,
            // and the table is skipped.
            var pick = lookup.titles.FirstOrDefault(update.MatchesTitle);
            if (pick.Item1 is null)
                continue;
            // The angle comes from the table's direction vector; for example, a direction of (0,1)
            // gives π/2.
            update.Rotation = Math.Atan2(table.Direction.Y, table.Direction.X);
            update.Origin2d = DrawingMath.RelativeRotatedPoint(table.Position, Point3d.Origin, update.Rotation);
            update.head = RowText(table, 1);
            // The tolerance is two paper millimetres in drawing units; with UnitsPerPaperMm = 100
            // it is 200.
            update.Tolerance = 2.0 * s.UnitsPerPaperMm;
            // This is the smallest X among matching tables on the same title row, or
            // double.MaxValue when there are none, so the range used for siblings then has no
            // upper bound.
            update.nextTitled = tables.Where(update.MatchesTable).Select(update.TableOrigin).Where(update.IsOnTitleRow)
                .Select(DelegateCache.Instance.GetPoint2X).DefaultIfEmpty(double.MaxValue).Min();
            var parts = new List<Table> { table };
            parts.AddRange(tables.Where(update.IsSiblingTable).Where(update.IsInTitleRange));
            foreach (Table part in parts)
                lookup.used.Add(part.ObjectId);
            update.frames = parts.Select(lookup.SheetOfTable).Where(DelegateCache.Instance.FormatValue)
                .Select(DelegateCache.Instance.FormatOptionalNumber).Distinct().Where(lookup.HasNoNote).ToList();
            // The part with the greatest TableX is used; the point below it is its position
            // shifted by its height along the table's rotated Y axis.
            Table lowest = parts.OrderBy(update.TableX).Last();
            update.under = lowest.Position - new Vector3d(0, lowest.Height, 0).RotateBy(update.Rotation, Vector3d.ZAxis);
            update.notes = ms.Cast<ObjectId>().Where(DelegateCache.Instance.IsLiveOfKind).Select(lookup.GetMText)
                .Where(update.IsUnnotedNear).Select(m => m.ObjectId).ToList();
            update.key = pick.Item1;
            int suffix = 2;
            // Suffixes count up from 2: if key K is taken, K plus the separator plus 2 is tried,
            // then 3, and so on.
            while (keys.Contains(update.key))
                update.key = pick.Item1 + StringTable.GetString10710() + suffix++;
            keys.Add(update.key);
            string hint = StringTable.GetString30();
            var moved = new List<string[]>();
            try
            {
                // If anything here throws, hint keeps its initial value and moved stays empty, so
                // the table is still reported.
                DocTable doc = ResolveDoc(db, tr, s, pick.Item1, args);
                // Spec rows are collected only for the first fixed key.
                if (pick.Item1 == StringTable.GetString1135())
                    moved = CollectSpecRows(db, tr, parts, doc);
                hint = DescribeIdList(FilterMovedNotes(CollectTableLines(db, parts, doc), moved));
            }
            catch (Exception e) { ErrorLog.Note(e, StringTable.GetString10709(), StringTable.GetString10648()); }
            var item = new ReportItem
            {
                Key = StringTable.GetString10711() + CableLayout.HandleOf(table.ObjectId),
                Group = StringTable.GetString10509(),
                Title = StringTable.GetString205() + update.title + StringTable.GetString10712(),
                State = UpdateState.Old,
                How = StringTable.GetString10713() + (pick.Item1 == StringTable.GetString1135() ? StringTable.GetString10714() : StringTable.GetString30()),
                Status = StringTable.GetString10715()
                    + (parts.Count <= 1 ? StringTable.GetString30() : $"{StringTable.GetString10716()}{parts.Count}")
                    + (hint.Length > 0 ? StringTable.GetString525() + hint : StringTable.GetString30())
                    + (moved.Count <= 0 ? StringTable.GetString30() : $"{StringTable.GetString10717()}{moved.Count}{StringTable.GetString10718()}"),
                Where = sheets.DescribeFrames(parts.Select(x => x.Position)),
                HandWarn = hint.Length > 0 ? hint : moved.Count > 0 ? StringTable.GetString10720() : StringTable.GetString10719(),
            };
            // Moved rows get their own report entry, added before the table's main entry.
            if (moved.Count > 0)
                issues.Add(BuildReportItem(update.key, moved));
            item.Ids.AddRange(parts.Select(x => x.ObjectId));
            item.Ids.AddRange(update.notes);
            item.Ids.AddRange(update.frames);
            update.partIds = parts.Select(x => x.ObjectId).ToList();
            // The mode depends on whether any frame was found for the parts.
            update.mode = update.frames.Count > 0 ? StringTable.GetString1580() : StringTable.GetString1579();
            item.Apply = update.ApplyNotes;
            issues.Add(item);
        }
    }

    /// <summary>
    /// Returns true as soon as the extension dictionary has a key that starts with none of the
    /// three prefixes; the first two prefixes compare case-insensitively and the third ordinally.
    /// An object without an extension dictionary returns false.
    /// </summary>
    private static bool HasUserData(Transaction tr, DBObject o)
    {
        if (o.ExtensionDictionary.IsNull)
            return false;
        foreach (DBDictionaryEntry e in (DBDictionary)tr.GetObject(o.ExtensionDictionary, OpenMode.ForRead))
            if (!e.Key.StartsWith(StringTable.GetString10721(), StringComparison.OrdinalIgnoreCase)
                && !e.Key.StartsWith(StringTable.GetString617(), StringComparison.OrdinalIgnoreCase)
                && !e.Key.StartsWith(StringTable.GetString1705(), StringComparison.Ordinal))
                return true;
        return false;
    }

    private static void CollectSectionUpdates(Database db, Transaction tr, ProjectSettings s, KlPlan plan, DrawingSheets sheets, List<ReportItem> issues)
    {
        List<KlSection.PlacedSection> placed = KlSection.Placed(db, tr, s, plan);
        int unplaced = 0;
        // Natural ordering by display title keeps the report order stable.
        foreach (KlSection.PlacedSection p in placed.OrderBy(DelegateCache.Instance.GetDisplayTitle, NaturalComparer.Instance))
        {
            var rebuild = new SectionRebuilder { PlacedSection = p };
            if (!p.Placed)
                unplaced++;
            else
            {
                // The block position only locates the entry on the drawing sheets.
                var br = (BlockReference)tr.GetObject(p.Id, OpenMode.ForRead);
                var item = new ReportItem
                {
                    Key = StringTable.GetString10722() + CableLayout.HandleOf(p.Id),
                    Group = StringTable.GetString10723(),
                    Title = p.Now,
                    Where = sheets.DescribeFrames(new[] { br.Position }),
                };
                item.Ids.Add(p.Id);
                if (!p.Stale)
                { item.State = UpdateState.Fresh; item.Status = StringTable.GetString10684(); }
                else
                {
                    item.State = UpdateState.Stale;
                    item.How = StringTable.GetString10724();
                    // Only non-blank parts are joined. A title note appears when Title differs
                    // from Now and does not merely extend Now with the separator. The lost list
                    // shows at most two names, plus a trailing marker when there are more; three
                    // lost names give the first two and the marker.
                    item.Status = StringTable.GetString10725() + string.Join(StringTable.GetString525(),
                        new[] { p.Title != p.Now && !p.Title.StartsWith(p.Now + StringTable.GetString149(), StringComparison.Ordinal) ? StringTable.GetString10726() + p.Title + StringTable.GetString644() : StringTable.GetString30(),
                                p.Lost.Count > 0 ? StringTable.GetString10727() + string.Join(StringTable.GetString223(), p.Lost.Take(2)) + (p.Lost.Count > 2 ? StringTable.GetString1339() : StringTable.GetString30()) : StringTable.GetString30() }
                            .Where(DelegateCache.Instance.IsNonBlank));
                }
                // The rebuilder receives the section id and its previous title; the entry's Apply
                // runs it.
                rebuild.SectionId = p.Id;
                rebuild.PreviousName = p.Title;
                item.Apply = rebuild.RebuildSection;
                issues.Add(item);
            }
        }
        // All unplaced sections fold into one info entry that carries only the count, with no ids
        // and no Apply callback.
        if (unplaced > 0)
            issues.Add(new ReportItem
            {
                Key = StringTable.GetString10728(),
                Group = StringTable.GetString10723(),
                Title = $"{StringTable.GetString10729()}{unplaced}",
                How = StringTable.GetString10730(),
                State = UpdateState.Info,
                Status = StringTable.GetString10731(),
            });
    }

    [CommandMethod("NZ_OBNOVIT_DOKUMENTY")]
    public void UpdateDocuments()
    {
        ErrorLog.Run(StringTable.GetString10735(), ClearSelection);
    }

    [CommandMethod("NZ_OBNOVIT_DOKUMENT", CommandFlags.UsePickSet)]
    public void UpdateDocument()
    {
        ErrorLog.Run(StringTable.GetString10734(), PickEntities);
    }

    /// <summary>
    /// A null database or one with no recorded count gives one text, a count of zero or less gives
    /// another, and a positive count is embedded in the message.
    /// </summary>
    internal static string DescribeStaleCount(Database db)
    {
        if (db == null || !StaleCount.TryGetValue(db.UnmanagedObject, out int n))
            return StringTable.GetString8015();
        if (n <= 0)
            return StringTable.GetString10732();
        return $"{StringTable.GetString10733()}{n}{StringTable.GetString371()}";
    }

    internal static void ResetStaleCount(Database db, string command)
    {
        // The count is dropped for commands starting with the first prefix, except those starting
        // with the same string that UpdateDocument passes to ErrorLog.Run.
        if (command.StartsWith(StringTable.GetString9303(), StringComparison.Ordinal) && !command.StartsWith(StringTable.GetString10734(), StringComparison.Ordinal))
            StaleCount.Remove(db.UnmanagedObject);
    }
}
