/*
 * Works out, for one pole, how the houses fed from it split between the two sides of its route,
 * and builds text describing that split. Build reads the pole and its route polyline and takes the
 * route direction at the pole. It sorts houses attached directly to the pole, and service branches
 * starting there, into Side objects by which side of that direction they fall on. Each Side
 * collects pole and house counts, house ids and problem marks, and Result combines the sides and
 * formats the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using App.Text;

using Ixdavel.Core;
using Ixdavel.Core.Placement;

using static Ixdavel.Acad.Autos;
using static Ixdavel.Core.Placement.Sheet9Schemes;

namespace Ixdavel.Acad
{
    public static class Sheet9
    {
        /// <summary>
        /// Per-side tally; Sign is +1 or -1 as returned by the side test in Build.
        /// </summary>
        public sealed class Side
        {
            public int Sign;
            public int PoleCount;
            public int HouseCount;
            /// <summary>
            /// Any recorded problem makes this null; otherwise it comes from Sheet9Schemes.Number
            /// for this side's single pole and house pair.
            /// </summary>
            public int? Number => Problems.Count > 0 ? null : Sheet9Schemes.Number([(PoleCount, HouseCount)]);
            /// <summary>
            /// The form depends on whether any branch pole was counted, so a side with only direct
            /// houses omits the pole count.
            /// </summary>
            public string Word => PoleCount != 0 ? $"{Ka.CaБ}{PoleCount}{Ka.Na}{HouseCount}" : $"{Ka.CaL}{HouseCount}";
            public List<string> Problems = [];
            public List<ObjectId> Houses = [];
        }

        public sealed class Result
        {
            public int? Both;
            /// <summary>
            /// With no sides at all, All is true, so Ok is also true.
            /// </summary>
            public bool Ok => Both != null || Sides.All(e => e.Number != null);
            /// <summary>
            /// Picks one of three forms: the combined form when Both is set, a form centred on the
            /// side holding the given house, or a listing of every side.
            /// </summary>
            public string Text(ObjectId house)
            {
                if (Both is { } both) return $"5/9 {both}{StringTable.GetString53()}{Ka.T_BKN}{StringTable.Text710()}{string.Join(Ka.CIM, Sides.Select(e => e.Word))}{Ka.RW}";
                // A null house id, or one not in any side, falls through to the listing form.
                var mine = house.IsNull ? null : Sides.FirstOrDefault(e => e.Houses.Contains(house));
                if (mine != null) return $"{Ka.CaW}{DescribeSide(mine)}{Ka.PP_E}{(mine.Number == null ? Ka.CaM : StringTable.Text710() + mine.Word + Ka.RW)}" +
                                         (string.Join(StringTable.GetString223(), Sides.Where(e => e != mine).Select(DescribeSide)) is { Length: > 0 } others ? $"{Ka.DA_M}{others}" : StringTable.GetString30());

                return
                    $"{Ka.DiW}{Ka.T_BKN.Replace(Ka.T_BK, StringTable.Text725())}{Ka.DiR}{string.Join(Ka.CIM, Sides.Select(DescribeSide))}{(Ok ? StringTable.GetString30() : Ka.CaM)}";
            }

            public List<Side> Sides = [];

            internal static string DescribeSide(Side e)
            {
                if (e.Number is { } number) return $"{Ka.CaN}{number}";
                return Ka.CaF + e.Word +
                       (e.Problems.Count > 0 ? Ka.CIM + string.Join(Ka.CIM, e.Problems.Distinct()) : StringTable.GetString30()) +
                       Ka.RW;
            }
        }

        /// <summary>
        /// Returns null when the pole cannot be read, when its route is missing, erased or not a
        /// Polyline, or when nothing is connected.
        /// </summary>
        public static Result Build(Database db, Transaction tr, ObjectId mainId, ProjectSettings s)
        {
            var main = Drawing.ReadPole(tr, mainId);
            if (main == null || main.RouteId.IsNull || main.RouteId.IsErased ||
                tr.GetObject(main.RouteId, OpenMode.ForRead) is not Polyline route) return null;
            var poleOnCurve = new Point3d(main.Position.X, main.Position.Y, route.Elevation);
            // Holds the closest point on the route, not a parameter; it is converted to one below.
            var paramAtPole = route.GetClosestPointTo(poleOnCurve, false);
            Vector3d tangent;
            try
            {
                // The parameter is clamped just inside the start and end so the derivative is
                // taken within range.
                tangent = route.GetFirstDerivative(Math.Min(route.EndParam - 1e-6,
                    Math.Max(route.StartParam + 1e-6, route.GetParameterAtPoint(paramAtPole))));
            }
            catch
            {
                // If the derivative fails, the chord from the first to the last vertex gives the
                // direction.
                tangent = route.GetPoint3dAt(route.NumberOfVertices - 1) - route.GetPoint3dAt(0);
            }

            // Sign of the 2D cross product of the tangent and the offset from the pole; with
            // tangent (1,0), a point 2 above gives 2, so +1, and one 2 below gives -1. Zero counts
            // as +1.
            int Sign(Point3d e) =>
                tangent.X * (e.Y - main.Position.Y) - tangent.Y * (e.X - main.Position.X) >= 0 ? 1 : -1;

            int SignOfRecord(VruRecord e) => Sign(e.Position);
            // Cable entries and entries with no pole are dropped before Distinct.
            var all = DistributionBoard.Distinct(
                DistributionBoard.All(db, tr).Where(e => !e.Cable && !e.PoleId.IsNull), s).ToList();
            var records = all.Where(e => e.PoleId == mainId).ToList();
            var routes = Drawing.AllRoutes(db, tr)
                .Select(e => (Id: e, Info: Drawing.ReadRoute(tr, e, s)))
                .Where(x => x.Info?.ServiceBranch == true && x.Info.StartPoleId == mainId).ToList();
            if (records.Count == 0 && routes.Count == 0) return null;
            var res = new Result();
            // Sides are created lazily, at most one per sign, so Sides never exceeds two.
            Side SideOf(int sign)
            {
                var side = res.Sides.FirstOrDefault(a => a.Sign == sign);
                if (side == null) res.Sides.Add(side = new Side { Sign = sign });
                return side;
            }

            foreach (var sideGroup in records.GroupBy(SignOfRecord))
            {
                var side = SideOf(sideGroup.Key);
                side.HouseCount += sideGroup.Count();
                side.Houses.AddRange(sideGroup.Select(e => e.Id));
            }

            foreach (var (id, _) in routes)
            {
                var branch = (Polyline)tr.GetObject(id, OpenMode.ForRead);
                var poles = Drawing.OwnPolesOnRoute(db, tr, branch, s).OrderBy(x => x.Item2).Select(x => x.Item1)
                    .ToList();
                if (poles.Count == 0) continue;
                // The branch is assigned a side by its first pole after ordering by Item2.
                var side = SideOf(Sign(poles[0].Position));
                // A second branch on one side, or a branch beside direct houses, is marked as a
                // problem.
                if (side.PoleCount > 0 || side.HouseCount > 0)
                    side.Problems.Add(side.PoleCount > 0 ? Ka.CaC : Ka.CaA);

                var last = poles[^1];
                // Max rather than a sum, so the longest branch on a side sets the pole count.
                side.PoleCount = Math.Max(side.PoleCount, poles.Count);
                var onLast = all.Where(e => e.PoleId == last.Id).ToList();
                side.HouseCount += onLast.Count;
                side.Houses.AddRange(onLast.Select(e => e.Id));
                // Houses on intermediate poles are marked as a problem but still added to Houses,
                // so Text can locate them.
                var lost = all.Where(e =>
                    poles.Take(poles.Count - 1).Any(p => p.Id == e.PoleId)).ToList();
                if (lost.Count > 0)
                {
                    side.Problems.Add($"{Ka.CaB}{lost.Count}{Ka.RW}");
                    side.Houses.AddRange(lost.Select(e => e.Id));
                }

                // Marks the branch when any other route starts at one of its poles.
                if (Drawing.AllRoutes(db, tr).Any(e => e != id &&
                        poles.Any(p => Drawing.StartPoleOf(tr, (Polyline)tr.GetObject(e, OpenMode.ForRead)) == p.Id))) side.Problems.Add(Ka.CaD);
                // A branch whose last pole feeds no house is marked.
                if (onLast.Count == 0) side.Problems.Add(Ka.CaK);
            }

            foreach (var side in res.Sides)
            {
                if (side.HouseCount > 2) side.Problems.Add(Ka.CaE);
                if (side.PoleCount > 3) side.Problems.Add(Ka.CaG);
            }

            // Both is set only when there are exactly two sides and neither has problems.
            if (res.Sides.Count == 2 && res.Sides.All(e => e.Problems.Count == 0))
                res.Both = Number(res.Sides.Select(e => (e.PoleCount, e.HouseCount)).ToList());

            if (res.Sides.Count == 1 && res.Sides[0].Number is { } solo) res.Both = solo;
            return res;
        }
    }
}
