using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Ixdavel.Core.Placement;

namespace Ixdavel.Acad
{
    // Closures of Commands.ExtraPole.cs (line lookup, extra pole, route feed description).
    public partial class Commands
    {
        /// <summary>FindNearestLine: a cable or power line (as asked) passing within the tolerance of the point.</summary>
        private sealed class LineOrArcFilter
        {
            public bool WantLine;
            public Point3d Point;
            public Transaction ActiveTransaction;
            public double Tolerance;

            internal bool MatchesLineOrArc(KlLineRecord line)
            {
                if (PoleLayout.IsLine(line) != WantLine) return false;
                if (ActiveTransaction.GetObject(line.Id, OpenMode.ForRead) is not Curve curve) return false;
                Point3d at = new Point3d(Point.X, Point.Y, curve.StartPoint.Z);
                return curve.GetClosestPointTo(at, false).DistanceTo(at) <= Tolerance;
            }
        }

        /// <summary>NZ_DOP_OPORA: the start pole, the span limit and the preview of the new pole.</summary>
        private sealed class ExtraPoleState
        {
            public PoleRecord StartPole;
            public double? Limit;
            public double Radius;
            public double Height;
            public double MetersPerUnit;

            /// <summary>The new pole at the cursor and the span length from the start pole (metres).</summary>
            internal void DrawMarker(WorldGeometry g, Point3d at)
            {
                g.Circle(at, Radius, Vector3d.ZAxis);
                double m = StartPole.Position.DistanceTo(new Point3d(at.X, at.Y, StartPole.Position.Z)) * MetersPerUnit;
                g.Text(at + new Vector3d(Radius + Height, Height, 0), Vector3d.ZAxis, Vector3d.XAxis, Height, 1, 0, App.Num(m));
            }
        }

        /// <summary>BuildPoleBranch: the service route being extended in place.</summary>
        private sealed class RouteUpdateState
        {
            public Polyline Outline;

            /// <summary>Stores the outline's vertices in the route data.</summary>
            internal void AddVertsEntry(Dictionary<string, string> data) => data[NzStore.KeyVerts] = Drawing.VertsText(Outline);
        }

        /// <summary>DescribeRoute: circuits of the route with no cable exit at the substation.</summary>
        private sealed class CircuitFilter2
        {
            public IEnumerable<int> ExitedCables;

            internal bool IsMissing(RouteCircuit circuit) => !ExitedCables.Contains(circuit.Number);
        }

        private sealed partial class DelegateCache
        {
            internal string GetRouteLineName(RouteCircuit circuit) => circuit.LineName;

            /// <summary>A cable feed of a route: the cable and the pole it comes to.</summary>
            internal string HasSpans((KlLineRecord, PoleRecord, ObjectId) feed) => feed.Item1.Name + " → №" + feed.Item2.Number;

            /// <summary>Marks a new route as a service branch (the branch of an extra pole).</summary>
            internal void MarkServiceBranch(Dictionary<string, string> data) => data[NzStore.KeySplitFromOne] = NzStore.ValueTrue;
        }

        /// <summary>NZ_EN_PRODLIT: extends the picked power line by new points (poles are placed on the new part).</summary>
        private void RunPickForward() => ExtendPickedLine(true);

        /// <summary>NZ_KL_PRODLIT: extends the picked cable line by new points.</summary>
        private void RunPickBackward() => ExtendPickedLine(false);

        private void ExtendPickedLine(bool powerLine)
        {
            var doc = Doc;
            var db = doc.Database;
            // Lengths are reported in metres, so a missing scale stops the command.
            if (!EnsureMetersPerUnit(ProjectSettings.Load(db))) return;
            ObjectId id = PickLineId(doc.Editor, db, powerLine);
            if (id.IsNull) return;
            DrawNewSpan(id, null);
        }
    }
}
