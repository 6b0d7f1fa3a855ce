/*
 * Resolves trench ids and polylines for conflict checks against a KlPlan. ConflictContext opens
 * ids for read and returns null for an erased id or one that is not a polyline. It finds trench
 * records in the plan in two ways: FindTrenchById returns null when the id is absent, while
 * GetTrenchById throws. ConflictGroupContext turns a trench polyline into route points scaled by
 * MetersPerUnit and excludes ids already in the comp list.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Ixdavel.Core;

using System;
using System.Linq;
using System.Collections.Generic;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed class ConflictContext
    {
        public Transaction OpenTransaction;
        public KlPlan plan;

        internal Polyline GetOpenPolyline(ObjectId id)
        {
            if (!id.IsErased)
            {
                Polyline pl = OpenTransaction.GetObject(id, OpenMode.ForRead) as Polyline;
                if (pl != null) return pl;
            }
            return null;
        }

        internal TrenchRecord FindTrenchById(ObjectId id)
        {
            TrenchIdMatcher3 matcher = new TrenchIdMatcher3 { TargetId = id };
            return plan.Trenches.FirstOrDefault(matcher.MatchesId);
        }

        internal bool HasOpenPolyline(TrenchRecord trench)
        {
            // A null trench, an erased id or a non-polyline object all give false. This is the
            // check to make before calling GetRoutePoints.
            return trench != null && GetOpenPolyline(trench.Id) != null;
        }

        internal TrenchRecord GetTrenchById(ObjectId id)
        {
            TrenchIdFirstMatcher matcher = new TrenchIdFirstMatcher { TargetId = id };
            // First throws InvalidOperationException when no trench has the id, so use this only
            // for ids known to be in the plan.
            return plan.Trenches.First(matcher.MatchesId);
        }
    }

    private sealed class TrenchIdMatcher3
    {
        public ObjectId TargetId;

        internal bool MatchesId(TrenchRecord trench)
        {
            return trench.Id == TargetId;
        }
    }

    private sealed class ConflictGroupContext
    {
        public double MetersPerUnit;
        public List<ObjectId> comp;
        public ConflictContext Lookup;
        public Func<ObjectId, bool> Predicate;

        internal List<Ixdavel.Core.Kl.RoutePoint> GetRoutePoints(ObjectId id)
        {
            // GetOpenPolyline can return null, and then NumberOfVertices throws. The id must
            // resolve to a live polyline.
            VertexConverter converter = new VertexConverter { Owner = this, Polyline = Lookup.GetOpenPolyline(id) };
            return Enumerable.Range(0, converter.Polyline.NumberOfVertices).Select(converter.ToRoutePoint).ToList();
        }

        internal bool IsNotComponent(ObjectId id)
        {
            // List.Contains scans the whole list, so the cost grows with the size of comp.
            return !comp.Contains(id);
        }
    }

    private sealed class VertexConverter
    {
        public Polyline Polyline;
        public ConflictGroupContext Owner;

        internal Ixdavel.Core.Kl.RoutePoint ToRoutePoint(int index)
        {
            Point2d p = Polyline.GetPoint2dAt(index);
            return new Ixdavel.Core.Kl.RoutePoint(p.X * Owner.MetersPerUnit, p.Y * Owner.MetersPerUnit);
        }
    }

    private sealed class TrenchIdFirstMatcher
    {
        public ObjectId TargetId;

        internal bool MatchesId(TrenchRecord trench)
        {
            return trench.Id == TargetId;
        }
    }
}
