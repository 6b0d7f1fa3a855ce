using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad
{
    // Closures of Commands.KlLine.cs (cable found beside a reserve pair, pairs laid too close).
    public partial class Commands
    {
        /// <summary>FindBestMatchingLine: the pair and the distance a found cable must keep from it.</summary>
        private sealed class FilterContext
        {
            public KlLineRecord pair;
            public ProjectSettings Settings;
            public double distM;
        }

        /// <summary>FindBestMatchingLine: one candidate cable.</summary>
        private sealed class LineCandidate2
        {
            public FilterContext PairContext;
            public KlLineRecord Line42;

            /// <summary>The candidate shares this trench with the pair.</summary>
            internal bool ContainsLinePair(TrenchRecord trench) =>
                trench.Members.Contains(Line42.Id) && trench.Members.Contains(PairContext.pair.Id);
        }

        /// <summary>FindBestMatchingLine: whether a sample on the pair lies at the wanted distance
        /// from the candidate's polyline.</summary>
        private sealed class CandidateCheck
        {
            /// <summary>How far (m) the candidate may lie off the wanted distance.</summary>
            private const double ToleranceM = 0.3;

            public LineCandidate2 Membership;
            public Polyline Polyline;

            internal bool IsAtOffset(Point3d sample)
            {
                var ctx = Membership.PairContext;
                var at = new Point3d(sample.X, sample.Y, Polyline.Elevation);
                double d = Polyline.GetClosestPointTo(at, false).DistanceTo(at);
                return Math.Abs(d - ctx.Settings.ToUnits(ctx.distM)) <= ctx.Settings.ToUnits(ToleranceM);
            }
        }

        /// <summary>DescribeTrenchForLine: trenches holding the line.</summary>
        private sealed class LineTrenchFilter
        {
            public ObjectId lineId;

            internal bool ContainsLine(TrenchRecord trench) => trench.Members.Contains(lineId);
        }

        /// <summary>DescribeLineConnection: trenches holding the mate line.</summary>
        private sealed class MateLookup
        {
            public ObjectId mateId;

            internal bool ContainsMate(TrenchRecord trench) => trench.Members.Contains(mateId);
        }

        /// <summary>CollectPairedLineIds: the plan shared by every pair scan.</summary>
        private sealed class PlanHolder4
        {
            public KlPlan plan;
        }

        /// <summary>CollectPairedLineIds: a main line (Left) and its reserve (Right).</summary>
        private sealed class LineScan
        {
            public PlanHolder4 PlanHolder;
            public KlLineRecord Left;
            public KlLineRecord Right;

            /// <summary>The trench holds both lines of the pair.</summary>
            internal bool ContainsPair(TrenchRecord trench) =>
                trench.Members.Contains(Left.Id) && trench.Members.Contains(Right.Id);

            /// <summary>A cable joint of either line lies on its stretch in this trench.</summary>
            internal bool HasJoint(TrenchRecord trench) => JointIn(Left, trench) || JointIn(Right, trench);

            private bool JointIn(KlLineRecord line, TrenchRecord trench) =>
                PlanHolder.plan.Layout.TryGetValue(line.Id, out LineLayout layout)
                && CableLayout.JointsOf(PlanHolder.plan, line).Any(j => layout.Shared.Any(
                    span => span.Trench.Id == trench.Id && j.AtM >= span.FromM && j.AtM <= span.ToM));
        }
        /// <summary>NZ_KL_LINIA: the free-point snap. A picked point that falls within the pick
        /// tolerance of an existing cable line is moved onto that line, so a new cable follows
        /// the corridor of the cables already drawn; elsewhere the point stays.</summary>
        private sealed class CorridorSnap
        {
            public Database Database;
            public ProjectSettings Settings;

            internal Point3d? SnapPoint(Point3d picked)
            {
                // The same tolerance as FindNearestLine: half a metre, or 0.75 of a pole diameter.
                double tolerance = Math.Max(Settings.ToUnits(0.5), 0.75 * Settings.ToUnits(Settings.PoleDiameterM));
                Point3d? best = null;
                double bestD = tolerance;
                using (Transaction tr = Database.TransactionManager.StartTransaction())
                {
                    foreach (KlLineRecord line in Kl.AllLines(Database, tr).Where(l => !PoleLayout.IsLine(l)))
                    {
                        if (tr.GetObject(line.Id, OpenMode.ForRead) is not Curve curve) continue;
                        Point3d at = new Point3d(picked.X, picked.Y, curve.StartPoint.Z);
                        Point3d on = curve.GetClosestPointTo(at, false);
                        double d = on.DistanceTo(at);
                        if (d <= bestD) { bestD = d; best = new Point3d(on.X, on.Y, picked.Z); }
                    }
                    tr.Commit();
                }
                return best;
            }
        }
    }
}
