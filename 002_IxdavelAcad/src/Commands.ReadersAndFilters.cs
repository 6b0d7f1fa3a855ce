/*
 * Reads and filters drawing data inside an open transaction for placement and route commands. The
 * reader classes fetch objects for read, describe a block by name, X scale and attribute value,
 * and tell new table-related ids from those present in a before set. The section and trench
 * classes compare section numbers, scale polyline vertices into route points and test shared spans
 * for overlap. PlacementApplier derives kept object ids from placement stays through the stayIds
 * map and erases temporary objects in its own committed transaction.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Obvovio.Acad.Sheets;
using Ixdavel.Core;
using Ixdavel.Acad.Ui;

using App.Text;

using System;
using System.Linq;
using System.Collections.Generic;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed class BlockDescriber
    {
        public Transaction OpenTransaction;

        internal DBObject GetDBObject(ObjectId id)
        {
            return OpenTransaction.GetObject(id, OpenMode.ForRead);
        }

        internal DBObject OpenDBObject(ObjectId id)
        {
            return OpenTransaction.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>
        /// The X scale factor alone is included, formatted with a StringTable format string. The
        /// attribute text comes from Commands.GetAttributeValue.
        /// </summary>
        internal string DescribeBlock(BlockReference block)
        {
            string name = SheetDrawing.BlockName(OpenTransaction, block);
            return name + $"{StringTable.YV()}{block.ScaleFactors.X.ToString(StringTable.aBN())}{StringTable.MM()}{Commands.GetAttributeValue(OpenTransaction, block)}";
        }
    }

    private sealed class DBObjectReader
    {
        public Transaction OpenTransaction;

        internal DBObject GetDBObject(ObjectId id)
        {
            return OpenTransaction.GetObject(id, OpenMode.ForRead);
        }
    }

    private sealed class TableColumnReader
    {
        public HashSet<ObjectId> before;
        public Table Table;

        internal bool IsNew(ObjectId id)
        {
            // True for ids missing from the snapshot taken before, which marks objects created
            // since.
            return !before.Contains(id);
        }

        internal double GetColumnWidth(int index)
        {
            return Table.Columns[index].Width;
        }
    }

    private sealed class TableRowReader
    {
        public HashSet<ObjectId> before;
        public Transaction OpenTransaction;
        public Table Table;

        internal bool IsNew(ObjectId id)
        {
            return !before.Contains(id);
        }

        internal DBObject GetObjectById(ObjectId id)
        {
            return OpenTransaction.GetObject(id, OpenMode.ForRead);
        }

        internal DBObject OpenDBObject(ObjectId id)
        {
            return OpenTransaction.GetObject(id, OpenMode.ForRead);
        }

        internal string FormatRowHeight(int index)
        {
            return Table.Rows[index].Height.ToString(StringTable.eW());
        }

        internal double GetColumnWidth(int index)
        {
            return Table.Columns[index].Width;
        }
    }

    private sealed class SectionFilter2
    {
        public RouteInfo route;
        public ProjectSettings Settings;
        public Func<int, bool> Predicate;

        /// <summary>
        /// The comparison is strict, so the route's own section is excluded.
        /// </summary>
        internal bool IsAfterSection(int section)
        {
            return section > route.Section;
        }

        internal bool MatchesReserveSection(PlacementWindow.Option option)
        {
            // HasValue is checked first, so an option with no reserve section never matches.
            return option.ReserveSection.HasValue && option.ReserveSection == Settings.StepSection;
        }
    }

    private sealed class SectionCandidate2
    {
        public int bigger;
        public SectionFilter2 Parent;

        internal bool IsWithinSection(int section)
        {
            // Accepts sections in the half-open range after the route's section up to bigger. For
            // example, with a route section of 2 and bigger 5, it accepts 3, 4 and 5.
            return section > Parent.route.Section && section <= bigger;
        }
    }

    private sealed class RoutePointBuilder
    {
        public double MetersPerUnit;

        /// <summary>
        /// The cast throws InvalidCastException if the id is not a Polyline. Each vertex is scaled
        /// by MetersPerUnit, for example (200, 50) with 0.001 becomes (0.2, 0.05).
        /// </summary>
        internal List<Ixdavel.Core.Kl.RoutePoint> GetRoutePoints(ObjectId id, ref TransactionHolder2 holder)
        {
            PolylineRoutePointConverter converter = new PolylineRoutePointConverter
            {
                Owner = this,
                Polyline = (Polyline)holder.tr.GetObject(id, OpenMode.ForRead)
            };
            return Enumerable.Range(0, converter.Polyline.NumberOfVertices).Select(converter.ToRoutePoint).ToList();
        }
    }

    private sealed class PlanContext3
    {
        public KlPlan plan;
        public TrenchRecord keeper;
        public RoutePointBuilder Lookup;
        public Func<TrenchRecord, bool> Predicate;

        /// <summary>
        /// Returns null when no trench in the plan has this id.
        /// </summary>
        internal TrenchRecord FindTrench(ObjectId id)
        {
            TrenchIdOnlyMatcher matcher = new TrenchIdOnlyMatcher { TargetId = id };
            return plan.Trenches.FirstOrDefault(matcher.MatchesId);
        }

        /// <summary>
        /// Compares ids rather than references, and keeper must be set before this is called.
        /// </summary>
        internal bool IsNotKeeper(TrenchRecord trench)
        {
            return trench.Id != keeper.Id;
        }
    }

    private sealed class TrenchIdOnlyMatcher
    {
        public ObjectId TargetId;

        internal bool MatchesId(TrenchRecord trench)
        {
            return trench.Id == TargetId;
        }
    }

    private sealed class PolylineRoutePointConverter
    {
        public Polyline Polyline;
        public RoutePointBuilder Owner;

        internal Ixdavel.Core.Kl.RoutePoint ToRoutePoint(int index)
        {
            Point2d p = Polyline.GetPoint2dAt(index);
            return new Ixdavel.Core.Kl.RoutePoint(p.X * Owner.MetersPerUnit, p.Y * Owner.MetersPerUnit);
        }
    }

    private sealed class SharedSpanOverlapFilter
    {
        public TrenchRecord Trench12;
        public List<(double, double)> common;
        public Func<SharedSpan, bool> Predicate;

        internal bool OverlapsTrench(SharedSpan span)
        {
            SpanRangeOverlap overlap = new SpanRangeOverlap { Span = span };
            // The span must belong to Trench12 and overlap at least one common range by more than
            // 0.5.
            return overlap.Span.Trench.Id == Trench12.Id && common.Any(overlap.OverlapsRange);
        }
    }

    private sealed class SpanRangeOverlap
    {
        public SharedSpan Span;

        internal bool OverlapsRange((double, double) c)
        {
            // Each span is normalised with Min and Max, so reversed spans work. For example, range
            // (10, 20) against a span from 18 to 12 gives 18 − 12 = 6, which matches. A span from
            // 20 to 25 gives 20 − 20 = 0, which does not, because merely touching is not overlap.
            return Math.Min(c.Item2, Math.Max(Span.TrenchFromM, Span.TrenchToM))
                 - Math.Max(c.Item1, Math.Min(Span.TrenchFromM, Span.TrenchToM)) > 0.5;
        }
    }

    private sealed partial class PlacementApplier
    {
        public HashSet<ObjectId> keepAlso;
        public PlacementWindow.Setup setup;
        public Dictionary<string, (ObjectId, bool)> stayIds;
        public List<ObjectId> temps;
        public Database TargetDatabase;
        public ProjectSettings Settings;
        public ObjectId routeId;
        public int first;
        public double MetersPerUnit;
        public Document doc;
        public Func<(PoleRecord, string, bool), bool> Predicate;

        internal bool IsNotKept((PoleRecord, string, bool) x)
        {
            // When keepAlso is null, ?. yields null, which is not true, so every pole counts as
            // not kept.
            return keepAlso?.Contains(x.Item1.Id) != true;
        }

        internal HashSet<ObjectId> CollectKeptIds()
        {
            // Maps each selected stay to the first item stored for it in stayIds. A stay key
            // missing from stayIds throws KeyNotFoundException.
            return new HashSet<ObjectId>(setup.Stays.Where(DelegateCache.Instance.IsMoveStay).Select(GetStayId));
        }

        internal ObjectId GetStayId(PlacementWindow.Stay stay)
        {
            return stayIds[stay.Key].Item1;
        }

        internal HashSet<ObjectId> CollectAllKeptIds()
        {
            // Combines keepAlso (or an empty set when it is null) with the stays that are not
            // moved and whose stored flag is true. The HashSet collapses duplicates.
            return new HashSet<ObjectId>((keepAlso ?? new HashSet<ObjectId>())
                .Concat(setup.Stays.Where(IsStayFixed).Select(GetStayIdOf)));
        }

        internal bool IsStayFixed(PlacementWindow.Stay stay)
        {
            return !stay.Move && stayIds[stay.Key].Item2;
        }

        internal ObjectId GetStayIdOf(PlacementWindow.Stay stay)
        {
            return stayIds[stay.Key].Item1;
        }

        internal void EraseTemps()
        {
            // The early return avoids opening a transaction when there is nothing to erase. Ids
            // already erased are skipped. The list is cleared only after Commit, so a repeat call
            // does nothing, while a failed commit leaves the list intact.
            if (temps.Count == 0) return;
            using (Transaction tr = TargetDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in temps)
                {
                    if (!id.IsErased) tr.GetObject(id, OpenMode.ForWrite).Erase();
                }
                tr.Commit();
                temps.Clear();
            }
        }
    }
}
