/*
 * Nested helper classes for Commands that each keep their state in public fields and expose small
 * predicates, lookups and formatters, which other members pass to LINQ calls such as
 * FirstOrDefault, Any, Where and FindIndex. Callers must fill a helper's fields before its methods
 * run, because most predicates dereference those fields without null checks.
 * ColumnIndexFilter.ColumnOffset chains a FeederLookup through two searches.
 * ImportLogger.WriteReport builds a diagnostic text log from a cached AppDomain dictionary, two
 * SheetHost calls and the drawing's frame blocks. ErrorLogger adds its entries to the same errors
 * list that ImportLogger owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Scheme;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;
using Obvovio.Core.Support;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class ColumnIndexFilter
    {
        /// <summary>
        /// Measures how far a feeder's one-line element sits from the centre of a table column.
        /// Example: Table.X 100, widths [20, 30, 40], column 2 gives a centre of 100 + 50 + 20 =
        /// 170, so an element at X 160 returns 10. It returns 0.0 when either search finds nothing,
        /// so that result looks the same as perfect alignment.
        /// </summary>
        internal double ColumnOffset(int column)
        {
            // The lookup object carries the column into both predicates, and its Feeder field is
            // filled by the first search before the second search reads it.
            var lookup = new FeederLookup { Parent = this, Column = column };
            lookup.Feeder = model.Feeders.FirstOrDefault(lookup.MatchesFeederName);
            // The element search runs only when a feeder matched, because MatchesFeederRole reads
            // Feeder.Id and would throw on null.
            OneLineElement element = lookup.Feeder == null ? null : Drawing.Elements.FirstOrDefault(lookup.MatchesFeederRole);
            if (element != null)
                return Math.Abs(element.X - (Table.X + Table.Widths.Take(lookup.Column).Sum() + Table.Widths[lookup.Column] / 2.0));
            return 0.0;
        }

        /// <summary>
        /// A negative ColumnIndex returns a fixed string-table text instead of reading the row. A
        /// non-negative index must be inside the row's bounds.
        /// </summary>
        internal string ValueAtColumn(string[] row)
        {
            if (ColumnIndex >= 0)
                return row[ColumnIndex];
            return StringTable.GetString30();
        }
    }

    /// <summary>
    /// Holds the state for ColumnOffset's two searches. MatchesFeederName compares against the
    /// header row (Rows[0]) of the parent's table at Column.
    /// </summary>
    private sealed class FeederLookup
    {
        public int Column;
        public OneLineFeeder Feeder;
        public ColumnIndexFilter Parent;

        internal bool MatchesFeederName(OneLineFeeder feeder)
            => feeder.Name == Parent.Table.Rows[0][Column];

        internal bool MatchesFeederRole(OneLineElement element)
            => element.Role == StringTable.Text6444() + Feeder.Id + StringTable.Text6446();
    }

    /// <summary>
    /// Feeder must be set before use. IsSameFeeder compares by reference, so another instance with
    /// the same Id does not match. The two role predicates build the role as prefix, feeder Id and
    /// suffix, and differ only in the suffix.
    /// </summary>
    private sealed class FeederMatch
    {
        public OneLineFeeder Feeder;

        internal bool IsSameFeeder(KtpColumn column)
            => ReferenceEquals(column.Feeder, Feeder);

        internal bool HasDsqRole(OneLineElement element)
            => element.Role == StringTable.Text6444() + Feeder.Id + StringTable.Text18128();

        internal bool HasCluRole(OneLineElement element)
            => element.Role == StringTable.Text6444() + Feeder.Id + StringTable.Text12053();
    }

    private sealed class RecordIdMatch
    {
        public TpRecord Record;

        internal bool MatchesRecordId(TpRecord record) => record.Id == Record.Id;
    }

    /// <summary>
    /// The predicates index lines[2] and lines[3], so the list needs at least four entries and
    /// those two entries need non-null feeders. A column with a null feeder makes the left side
    /// null through ?. instead of throwing.
    /// </summary>
    private sealed class SheetMatchContext
    {
        public TpRecord Record;
        public KtpColumn input1;
        public List<KtpColumn> lines;
        public KtpSheet sheet2;

        internal bool MatchesRecord(TpRecord record) => record.Id == Record.Id;

        internal bool MatchesSource(RuSource source) => source.Id == input1.Source.Id;

        internal bool MatchesSourceAlt(RuSource source) => source.Id == input1.Source.Id;

        internal bool MatchesFirstLineFeeder(KtpColumn column) => column.Feeder?.Id == lines[2].Feeder.Id;

        internal bool MatchesSecondLineFeeder(KtpColumn column) => column.Feeder?.Id == lines[3].Feeder.Id;

        /// <summary>
        /// The tuple's Item2 picks a row of sheet2 and Item3 picks a column. This is the (text,
        /// row, column) shape that CellKeyFactory.MakeCellKey produces, and the address is the row
        /// Key, a separator and the column Pos.
        /// </summary>
        internal string CellAddress((string, int, int) cell)
            => sheet2.Rows[cell.Item2].Key + StringTable.Text775() + sheet2.Columns[cell.Item3].Pos;
    }

    /// <summary>
    /// Both methods open the object for read in the captured transaction, which must still be
    /// active. GetTable uses a direct cast and throws on a non-table, while GetEntity uses as and
    /// returns null for non-entities.
    /// </summary>
    private sealed class TableLookup
    {
        public Transaction Transaction;

        internal Table GetTable((ObjectId, string) entry)
            => (Table)Transaction.GetObject(entry.Item1, OpenMode.ForRead);

        internal Entity GetEntity((ObjectId, string) entry)
            => Transaction.GetObject(entry.Item1, OpenMode.ForRead) as Entity;
    }

    private sealed class SheetCellContext
    {
        public Dictionary<string, ObjectId> byRole;
        public int vaCol;
        public OneLineTable Table;
        public int CellColumn;
        public string[] frRow;
        public SheetMatchContext Context;

        /// <summary>
        /// An unknown role returns one fixed text. A known block whose property text is null
        /// returns a different fixed text, so the two cases stay distinct in the output. The id
        /// found for the role must refer to a BlockReference, or the cast throws.
        /// </summary>
        internal string ReadAttribute(string role, string tag, ref AcadContext context)
        {
            if (!byRole.TryGetValue(role, out ObjectId id))
                return StringTable.Text18129();
            return global::AcadTools.BlockTools.GetPropertyText((BlockReference)context.tr.GetObject(id, OpenMode.ForRead), tag) ?? StringTable.Text1723();
        }

        /// <summary>
        /// Matches rows whose second cell equals the Pos of sheet2's column at vaCol.
        /// </summary>
        internal bool MatchesColumnPos(string[] row) => row[1] == Context.sheet2.Columns[vaCol].Pos;

        /// <summary>
        /// Finds the band's position in sheet2.Rows and uses that same index into Table.Rows, so
        /// both must list rows in the same order. The key must exist, because FindIndex returns -1
        /// otherwise.
        /// </summary>
        internal string LookupCell(string key)
        {
            var band = new BandKeyMatch { key = key };
            return Table.Rows[Context.sheet2.Rows.FindIndex(band.MatchesBandKey)][CellColumn].Replace(StringTable.GetString63(), StringTable.GetString53());
        }

        internal bool MatchesCellPos(string[] row) => row[1] == Context.sheet2.Columns[CellColumn].Pos;

        /// <summary>
        /// Joins the column's Pos, its device type from KtpSheetLayout.DeviceOf and the frRow entry
        /// at index, each part separated by a fixed text.
        /// </summary>
        internal string FormatCell(KtpColumn column, int index)
            => $"{column.Pos}{StringTable.GetString53()}{KtpSheetLayout.DeviceOf(column).Type}{StringTable.Text1342()}{frRow[index]}";
    }

    private sealed class BandKeyMatch
    {
        public string key;

        internal bool MatchesBandKey(KtpBand band) => band.Key == key;
    }

    private sealed class CellKeyFactory
    {
        public int Row9;

        /// <summary>
        /// Row9 is fixed for every key the factory produces, so cells from one factory all share a
        /// row.
        /// </summary>
        internal (string, int, int) MakeCellKey(string text, int column) => (text, Row9, column);
    }

    private sealed class BlockMatcher
    {
        public string Name8;

        internal bool MatchesFirstItem((string, string) pair) => pair.Item1 == Name8;
    }

    private sealed class CircleTextFormatter
    {
        public double XOffset;

        /// <summary>
        /// Only X is shifted by XOffset, while Y and the radius are written as-is. Example: centre
        /// (150, 40) with XOffset 100 is written as 50 and 40.
        /// </summary>
        internal string FormatCircle(Circle circle)
            => $"{StringTable.Text18130()}{FormatOffset2(circle.Center.X - XOffset)}{StringTable.GetString149()}{FormatOffset2(circle.Center.Y)}{StringTable.Text18131()}{FormatOffset2(circle.Radius)}";

        internal string FormatPoint(Point3d point)
            => FormatOffset2(point.X - XOffset) + StringTable.GetString149() + FormatOffset2(point.Y);
    }

    private sealed class CircleNearPoints
    {
        public List<Point3d> letters;

        /// <summary>
        /// Visibility is checked first, so invisible circles never scan the points. A circle
        /// qualifies when any point lies strictly closer than 1.5 radii to its centre: with radius
        /// 10, a point at 14.9 counts and one at 15 does not.
        /// </summary>
        internal bool HasNearbyPoint(Circle circle)
        {
            var near = new PointNearCircle { Circle2 = circle };
            return near.Circle2.Visible && letters.Any(near.IsNearCircle);
        }
    }

    private sealed class PointNearCircle
    {
        public Circle Circle2;

        internal bool IsNearCircle(Point3d point) => point.DistanceTo(Circle2.Center) < Circle2.Radius * 1.5;
    }

    /// <summary>
    /// Collects error lines in errors and report text in log. Both lists are public and shared with
    /// ErrorLogger, and db is used for the frame scan and for one SheetHost call.
    /// </summary>
    private sealed class ImportLogger
    {
        public List<string> errors;
        public StringBuilder log;
        public Database db;

        /// <summary>
        /// Each error line has a fixed prefix, then the source, then the exception's type name and
        /// its message, separated by the same fixed text.
        /// </summary>
        internal void AddError(string source, Exception ex)
            => errors.Add($"{StringTable.Text18132()}{source}{StringTable.Text1342()}{ex.GetType().Name}{StringTable.Text1342()}{ex.Message}");

        /// <summary>
        /// Writes in a fixed order: the title and current section, then the cache dump, then two
        /// guarded SheetHost results, then per-block attribute levels. Each section appends to log,
        /// and a failure in either guarded call does not stop the later sections.
        /// </summary>
        internal void WriteReport(string title)
        {
            log.AppendLine($"{StringTable.Text5554()}{title}");
            log.AppendLine($"{StringTable.Text18133()}{Sections.Current}{StringTable.Text644()}");

            // The pattern test writes nothing when the AppDomain slot is missing or holds any
            // other type.
            if (AppDomain.CurrentDomain.GetData(StringTable.Text686()) is Dictionary<string, Dictionary<string, object>> cache)
            {
                foreach (KeyValuePair<string, Dictionary<string, object>> entry in cache)
                {
                    // For each cache entry it logs one value (or a fixed fallback when that key is
                    // absent), whether a second key holds a non-null value, and the entry's total
                    // key count.
                    object value = entry.Value.TryGetValue(StringTable.Text413(), out object found) ? found : StringTable.Text2398();
                    string hasData = entry.Value.TryGetValue(StringTable.GetString234(), out object data) && data != null ? StringTable.Text3300() : StringTable.Text522();
                    log.AppendLine($"{StringTable.Text18134()}{entry.Key}{StringTable.Text18135()}{value}{StringTable.Text18136()}{hasData}{StringTable.Text18137()}{entry.Value.Count}");
                }
            }

            try
            {
                // Exceptions here are caught, and only their message is logged.
                log.AppendLine($"{StringTable.Text18138()}{SheetHost.A()}");
            }
            catch (Exception ex)
            {
                log.AppendLine(StringTable.Text18139() + ex.Message);
            }

            try
            {
                Dictionary<string, string> settings = SheetHost.a(db);
                // A null settings dictionary logs one fixed text. Missing keys come back as null
                // from GetValueOrDefault and interpolate as empty text.
                string text = settings != null
                    ? $"{StringTable.Text18141()}{settings.GetValueOrDefault(StringTable.Text1295())}{StringTable.Text18142()}{settings.GetValueOrDefault(StringTable.Text612())}{StringTable.Text8298()}{settings.GetValueOrDefault(StringTable.Text658())}{StringTable.Text8324()}{settings.GetValueOrDefault(StringTable.Text907())}{StringTable.Text18143()}{settings.GetValueOrDefault(StringTable.Text1303())}{StringTable.Text644()}"
                    : StringTable.Text522();
                log.AppendLine(StringTable.Text18140() + text);
            }
            catch (Exception ex)
            {
                log.AppendLine(StringTable.Text18144() + ex.Message);
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                // Has is checked first because the BlockTable indexer throws for a name that is
                // not defined.
                if (blockTable.Has(StringTable.Text608()))
                {
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(blockTable[StringTable.Text608()], OpenMode.ForRead))
                    {
                        // The definition's Y is divided by 100 before formatting. For example, Y
                        // 1250 becomes 12.5.
                        if (tr.GetObject(id, OpenMode.ForRead) is AttributeDefinition definition && definition.Tag == StringTable.Text537())
                            log.AppendLine($"{StringTable.Text18145()}{StringTable.Text608()}{StringTable.Text18146()}{FormatCoordinate2(definition.Position.Y / 100.0)}{StringTable.Text18147()}");
                    }
                }

                foreach (FoundFrame frame in SheetDrawing.Scan(db))
                {
                    if (tr.GetObject(frame.Id, OpenMode.ForRead) is BlockReference block)
                    {
                        // Tags are keyed case-insensitively, so tag spelling differences in case
                        // still match. A later attribute with the same tag replaces an earlier
                        // one.
                        var attributes = new AttributeMap
                        {
                            attributeMap = new Dictionary<string, AttributeReference>(StringComparer.OrdinalIgnoreCase)
                        };
                        foreach (ObjectId attributeId in block.AttributeCollection)
                        {
                            // Erased attribute ids are skipped before they are opened.
                            if (!attributeId.IsErased && tr.GetObject(attributeId, OpenMode.ForRead) is AttributeReference attribute)
                                attributes.attributeMap[attribute.Tag] = attribute;
                        }

                        string level;
                        // The level comes from the attribute's position mapped back through the
                        // inverse block transform, which gives the same block-local Y as the
                        // definition logged above. Example: a block inserted at Y 5000 with no
                        // scale and an attribute at world Y 6250 gives local 1250, logged as 12.5.
                        if (!attributes.attributeMap.TryGetValue(StringTable.Text537(), out AttributeReference levelAttribute))
                            level = StringTable.Text2398();
                        else
                            level = FormatCoordinate2(levelAttribute.Position.TransformBy(block.BlockTransform.Inverse()).Y / 100.0);

                        log.AppendLine(
                            $"{StringTable.Text1341()}{frame.Block}{StringTable.GetString53()}{block.Handle}{StringTable.Text5562()}" +
                            $"{GetAttributeText(StringTable.Text539(), ref attributes)}{StringTable.Text3382()}" +
                            $"{GetAttributeText(StringTable.Text537(), ref attributes)}{StringTable.Text18148()}{level}{StringTable.Text18149()}" +
                            $"{GetAttributeText(StringTable.Text658(), ref attributes)}{StringTable.Text18150()}" +
                            $"{GetAttributeText(StringTable.Text1295(), ref attributes)}{StringTable.Text18142()}" +
                            $"{GetAttributeText(StringTable.Text612(), ref attributes)}{StringTable.Text8324()}" +
                            $"{GetAttributeText(StringTable.Text907(), ref attributes)}{StringTable.Text18143()}" +
                            $"{GetAttributeText(StringTable.Text1303(), ref attributes)}{StringTable.Text644()}");
                    }
                }
                // The transaction only reads, and commit closes it normally.
                tr.Commit();
            }
        }
    }

    private sealed class ErrorLogger
    {
        public string Who;
        public ImportLogger Logger;

        /// <summary>
        /// Writes into the shared Logger's errors list, so Logger must be set. Who is added between
        /// the prefix and the source.
        /// </summary>
        internal void AddErrorWithWho(string source, Exception ex)
            => Logger.errors.Add($"{StringTable.Text481()}{Who}{StringTable.Text1376()}{source}{StringTable.Text1342()}{ex.GetType().Name}{StringTable.Text1342()}{ex.Message}");
    }

    private sealed class CalcResultFilter
    {
        public List<CalcResult> results;
        public Func<(string, string, DocTable), bool> Filter;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so an entry passes on the prefix test alone, or when
        /// its first item equals the fixed text and HasOwnerResult also holds.
        /// </summary>
        internal bool MatchesEntry((string, string, DocTable) entry)
            => entry.Item2.StartsWith(StringTable.Text1567(), StringComparison.Ordinal) || entry.Item1 == StringTable.Text2534() && HasOwnerResult(entry.Item2);

        /// <summary>
        /// Scans the whole results list on each call.
        /// </summary>
        internal bool HasOwnerResult(string owner)
        {
            var match = new OwnerResultMatch { owner = owner };
            return results.Any(match.MatchesOwner);
        }
    }

    private sealed class CalcInputMatch
    {
        public CalcResult Result;

        internal bool MatchesLineName(CalcInput input) => input.LineName == Result.LineName;
    }

    private sealed class OwnerResultMatch
    {
        public string owner;

        /// <summary>
        /// The owner must equal a fixed prefix joined directly to the result's LineName, and the
        /// result's Kind must equal a fixed text.
        /// </summary>
        internal bool MatchesOwner(CalcResult result)
            => result.Kind == StringTable.Text2491() && StringTable.Text1803() + result.LineName == owner;
    }

    private sealed class LineMatcher
    {
        public List<string> now;

        /// <summary>
        /// Uses List.Contains, a linear, case-sensitive search. It is true for names not present in
        /// now.
        /// </summary>
        internal bool IsNew(string name) => !now.Contains(name);
    }

    private sealed class FeederPairing
    {
        public List<CableLayout.TpLineRow> free;
        public CableLayout.TpLineRow paired;
        public HashSet<string> roots;
        public List<CableLayout.TpLineRow> check;
        public List<CableLayout.TpLineRow> after;
        public CableLayout.TpLineRow pair;
        public Func<CableLayout.TpLineRow, bool> RowPredicate;

        /// <summary>
        /// A null NominalA counts as 0, so any positive current exceeds it. The check reads
        /// free[2], so free needs at least three rows.
        /// </summary>
        internal bool ExceedsNominal(double current) => current > free[2].Feeder.NominalA.GetValueOrDefault();

        internal bool ExceedsSection(int section) => section > paired.Section;

        internal bool MatchesPairKey(CableLayout.TpLineRow row) => row.Key == paired.PairKey;

        internal bool IsInRoots(CableLayout.TpLineRow row) => roots.Contains(row.Root);

        internal bool IsRootMember(CableLayout.TpLineRow row) => roots.Contains(row.Root);

        /// <summary>
        /// First throws when check has no row with the same Key. The result is true only when the
        /// cable texts match and the row's Section differs from its OrigSection.
        /// </summary>
        internal bool HasSameCableInCheck(CableLayout.TpLineRow row)
        {
            var match = new TargetKeyMatch { Target = row };
            return check.First(match.MatchesTargetKey).CableText == match.Target.CableText && !(match.Target.Section == match.Target.OrigSection);
        }

        /// <summary>
        /// Finds the row in after that has the same Key and returns its SummarizeLineRow text.
        /// First throws if there is none.
        /// </summary>
        internal string CableTextAfter(CableLayout.TpLineRow row)
        {
            var match = new TargetKeyMatchM { Target = row };
            return SummarizeLineRow(after.First(match.MatchesTargetKeyCopy));
        }

        internal bool MatchesPairKeyOf(CableLayout.TpLineRow row) => row.Key == pair.Key;

        internal bool MatchesPairedKey(CableLayout.TpLineRow row) => row.Key == paired.Key;
    }

    private sealed class SectionAboveMatch
    {
        public CableLayout.TpLineRow Row10;

        /// <summary>
        /// The comparison is strict, so an equal section is not above.
        /// </summary>
        internal bool IsAboveSection(int section) => section > Row10.Section;
    }

    private sealed class TargetKeyMatch
    {
        public CableLayout.TpLineRow Target;

        internal bool MatchesTargetKey(CableLayout.TpLineRow row) => row.Key == Target.Key;
    }

    private sealed class RowVerifier
    {
        public CableLayout.TpLineRow Target;

        internal bool MatchesTargetKeyAlt(CableLayout.TpLineRow row) => row.Key == Target.Key;
    }

    private sealed class TargetKeyMatchM
    {
        public CableLayout.TpLineRow Target;

        internal bool MatchesTargetKeyCopy(CableLayout.TpLineRow row) => row.Key == Target.Key;
    }

    private sealed class HatchCounter
    {
        public BlockReference Block3;
        public Matrix3d inv;

        /// <summary>
        /// Rejects hatches that are hidden or use a different pattern before any geometry is read.
        /// Dividing by the absolute X scale turns the world size into block units: an extent of 40
        /// by 30 at scale -2 gives 20, which passes. The centre of the extents is mapped through
        /// inv, with Z set to 0, and must satisfy 1200 &lt; Y &lt; 1700. The size bounds are also
        /// exclusive.
        /// </summary>
        internal bool IsTargetHatch(Hatch hatch)
        {
            if (!hatch.Visible || hatch.PatternName != StringTable.Text7333())
                return false;
            Extents3d extents = hatch.GeometricExtents;
            double size = Math.Max(extents.MaxPoint.X - extents.MinPoint.X, extents.MaxPoint.Y - extents.MinPoint.Y) / Math.Abs(Block3.ScaleFactors.X);
            Point3d center = new Point3d((extents.MinPoint.X + extents.MaxPoint.X) / 2.0, (extents.MinPoint.Y + extents.MaxPoint.Y) / 2.0, 0.0).TransformBy(inv);
            return size > 15.0 && size < 25.0 && center.Y > 1200.0 && center.Y < 1700.0;
        }
    }

    private sealed class LampMarkMatch
    {
        public LampMark Lamp;
        public string poleNo;

        internal bool MatchesInstallation(InstallationRow row)
            => row.Name.StartsWith(StringTable.Text3265(), StringComparison.Ordinal) && row.Designation == Lamp.Mark;

        internal bool MatchesBom(BomRow row)
            => row.Designation == Lamp.Mark && row.Supplier == Lamp.Maker;

        /// <summary>
        /// Needs at least five cells, and the fifth must end with the mark under an ordinal
        /// comparison.
        /// </summary>
        internal bool MatchesRowEnd(string[] row)
            => row[4].EndsWith(Lamp.Mark, StringComparison.Ordinal);

        /// <summary>
        /// Tests an ordinal prefix first, then does a plain substring search for poleNo.
        /// </summary>
        internal bool MatchesPoleRef(string text)
            => text.StartsWith(StringTable.Text7280(), StringComparison.Ordinal) && text.Contains(poleNo);
    }

    private sealed class MarkerBuilder
    {
        public Polyline Line50;

        /// <summary>
        /// Returns the polyline vertex at index, which must be within the vertex count.
        /// </summary>
        internal Point3d GetPoint(int index) => Line50.GetPoint3dAt(index);
    }

    private sealed class LampLink
    {
        public ObjectId EntityId;
        public EnPoleRecord Pole7;

        /// <summary>
        /// Searches for a fixed text joined directly to the pole's Number.
        /// </summary>
        internal bool ContainsPoleNumber(string text) => text.Contains(StringTable.Text18151() + Pole7.Number);

        /// <summary>
        /// Searches for the handle text that CableLayout.HandleOf gives for EntityId.
        /// </summary>
        internal bool ContainsEntityHandle(string text) => text.Contains(CableLayout.HandleOf(EntityId));
    }

    private sealed class PoleLinkMatch
    {
        public Transaction Transaction;
        public LampLink Parent;

        /// <summary>
        /// The DXF class name is checked first, without opening the object, so ids of other classes
        /// are never opened. The object is opened separately for the kind check and for the link
        /// read, and both must pass before the link is compared with Parent.EntityId.
        /// </summary>
        internal bool IsLinkedEntity(ObjectId id)
            => id.ObjectClass.DxfName == StringTable.Text599()
               && NzStore.Kind(Transaction, Transaction.GetObject(id, OpenMode.ForRead)) == StringTable.Text4294()
               && NzStore.ReadLink(Transaction, Transaction.GetObject(id, OpenMode.ForRead)) == Parent.EntityId;
    }

    private sealed partial class EnRowsSum
    {
        public int StartIndex;
        public List<string[]> enRows;
        public List<InstallationRow> spec;

        /// <summary>
        /// Strictly greater, so the start index itself is excluded.
        /// </summary>
        internal bool IsAfterStart(int index) => index > StartIndex;

        /// <summary>
        /// Sums the rows accepted by PrefixColumnFilter.StartsWithSecondColumn for start,
        /// converting each with DelegateCache.Instance.ParseFieldThreeAsDouble. No matching rows
        /// give 0.
        /// </summary>
        internal double SumRowsFrom(string start)
        {
            var filter = new PrefixColumnFilter { start = start };
            return enRows.Where(filter.StartsWithSecondColumn).Sum(DelegateCache.Instance.ParseFieldThreeAsDouble);
        }
    }
}
