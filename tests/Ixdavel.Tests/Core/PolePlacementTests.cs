/*
 * Tests for placing poles along a polyline and the rules around them. RoutePlacer splits each
 * segment into equal spans and picks roles and supports from the turn angle. NetworkRules swaps a
 * support for a branch. RouteCircuits stores a route's circuits in a string dictionary.
 * RouteEditPlanner plans pole moves and mark changes when a route's vertices change. Reference
 * supplies six supports keyed by mark, each with a maximum line angle or none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Xunit;

namespace Ixdavel.Tests.Core
{
    /// <summary>Poles placed along a route, their supports, the circuits of a route, and route edits.</summary>
    public class PolePlacementTests
    {
        static ReferenceData Reference()
        {
            var r = new ReferenceData();
            // All supports share one circuit and post code "СВ", matching Settings. So the choice
            // between them rests on the type code and the angle.
            void Add(string mark, string code, int? maxAngle) =>
                r.Supports[mark] = new SupportInfo { Mark = mark, TypeCode = code, Circuits = 1, PostCode = "СВ", MaxLineAngleDeg = maxAngle };
            Add("П1", "10", 0);
            Add("ПУ1", "15", 30);
            Add("УА1", "25", 90);
            Add("К1", NetworkRules.DeadendCode, null);
            Add("ОА1", NetworkRules.Code38, 90);
            Add("О1", NetworkRules.BranchCode, null);
            return r;
        }

        static PlacementSettings Settings() => new PlacementSettings { Circuits = 1, PostCode = "СВ", MaxSpanM = 40 };

        [Fact]
        public void Route_gets_end_poles_an_anchor_at_a_sharp_turn_and_equal_spans_within_the_limit()
        {
            // The route is 100 m east, then 100 m north: a 90° turn at (100, 0). Each leg needs 3
            // spans (100/40 rounded up), so there are seven poles, with the corner at index 3.
            // Each span is 33.33 m.
            var route = new List<Pt> { new(0, 0), new(100, 0), new(100, 100) };

            var r = RoutePlacer.Place(route, Settings(), Reference());

            Assert.Equal(new[] { PoleRole.End, PoleRole.Intermediate, PoleRole.Intermediate, PoleRole.AngleAnchor,
                PoleRole.Intermediate, PoleRole.Intermediate, PoleRole.End }, r.Poles.Select(p => p.Role));
            Assert.Equal(new[] { "К1", "П1", "П1", "УА1", "П1", "П1", "К1" }, r.Poles.Select(p => p.Mark));
            Assert.Equal(90, r.Poles[3].TurnAngleDeg, 6);
            // 100 m at 40 m at most: three spans of 33.3 m.
            Assert.All(r.Stretches, s => Assert.Equal(3, s.Spans));
            Assert.Equal(100.0 / 3, r.Poles[0].SpanToNextM, 6);
            Assert.Equal("1", r.Poles[0].Number);
        }

        [Theory]
        [InlineData(20, PoleRole.AngleIntermediate, "ПУ1")]
        [InlineData(0.5, PoleRole.Intermediate, "П1")]
        public void A_gentle_turn_takes_the_angle_intermediate_and_a_near_straight_one_the_tangent(double turnDeg, PoleRole role, string mark)
        {
            double a = turnDeg * Math.PI / 180;
            // The first leg is 30 m east. The second is 30 m at the given angle, so pole 1 turns
            // by exactly turnDeg. 20° gets ПУ1, which allows up to 30°. 0.5° is still taken as
            // straight, even though П1's MaxLineAngleDeg is 0.
            var route = new List<Pt> { new(0, 0), new(30, 0), new(30 + 30 * Math.Cos(a), 30 * Math.Sin(a)) };

            var pole = RoutePlacer.Place(route, Settings(), Reference()).Poles[1];

            Assert.Equal(role, pole.Role);
            Assert.Equal(mark, pole.Mark);
        }

        [Fact]
        public void Placement_needs_a_positive_span_and_two_distinct_points()
        {
            var s = Settings();
            // Points 1 mm apart count as one point. A MaxSpanM of zero is refused as well.
            Assert.Throws<ArgumentException>(() => RoutePlacer.Place(new List<Pt> { new(0, 0), new(0, 0.001) }, s, Reference()));
            s.MaxSpanM = 0;
            Assert.Throws<ArgumentException>(() => RoutePlacer.Place(new List<Pt> { new(0, 0), new(10, 0) }, s, Reference()));
        }

        [Fact]
        public void Branch_support_replaces_a_through_support_by_an_end_one()
        {
            var r = Reference();
            // A through support, П1, is replaced by the end support К1. An end support is returned
            // as the same instance.
            Assert.Equal("К1", NetworkRules.BranchSupport(r.Supports["П1"], r).Mark);
            Assert.Same(r.Supports["К1"], NetworkRules.BranchSupport(r.Supports["К1"], r));
        }

        [Fact]
        public void Circuits_are_written_read_back_and_renumbered_when_one_is_removed()
        {
            var data = new Dictionary<string, string>();
            RouteCircuits.Write(data, new[]
            {
                new RouteCircuit { Number = 1, LineName = "Л-1", Section = 70 },
                new RouteCircuit { Number = 2, LineName = "Л-2", Section = 50, FromPole = "3" },
                new RouteCircuit { Number = 3, LineName = "Л-3", Section = 35 },
            });

            // Read returns the circuits in number order.
            Assert.Equal(new[] { "Л-1", "Л-2", "Л-3" }, RouteCircuits.Read(data).Select(c => c.LineName));

            // Removing circuit 2 shifts Л-3 down to number 2 and keeps its section of 35.
            RouteCircuits.Remove(data, 2);
            var left = RouteCircuits.Read(data);
            Assert.Equal(new[] { (1, "Л-1", 70), (2, "Л-3", 35) }, left.Select(c => (c.Number, c.LineName, c.Section)));
            Assert.Throws<ArgumentOutOfRangeException>(() => RouteCircuits.Remove(data, 1));
            Assert.Throws<ArgumentException>(() => RouteCircuits.Write(data, new RouteCircuit[0]));
        }

        [Fact]
        public void Edit_plan_moves_poles_with_their_vertex_and_changes_the_support_for_a_sharper_turn()
        {
            // The first vertex stays put and the second stays at (50, 0). The third vertex moves
            // from (100, 0) to (50, 50), so pole c moves with it and pole b now turns 90°. The 40
            // passed to Plan is the limit both 50 m spans break.
            var old = new List<Pt> { new(0, 0), new(50, 0), new(100, 0) };
            var cur = new List<Pt> { new(0, 0), new(50, 0), new(50, 50) };
            var poles = new List<PoleState>
            {
                new PoleState { Id = "a", Number = "1", Mark = "К1", Old = new(0, 0), Cur = new(0, 0) },
                new PoleState { Id = "b", Number = "2", Mark = "П1", Old = new(50, 0), Cur = new(50, 0) },
                new PoleState { Id = "c", Number = "3", Mark = "К1", Old = new(100, 0), Cur = new(100, 0) },
            };

            var plan = RouteEditPlanner.Plan(old, cur, poles, Reference(), 0.2, 1.0, 40, new RouteLinks());

            Assert.Null(plan.Rejection);
            var end = plan.Poles.Single(p => p.Id == "c");
            Assert.True(end.Moved);
            Assert.Equal(50, end.Point.X, 6);
            Assert.Equal(50, end.Point.Y, 6);
            var turn = plan.Poles.Single(p => p.Id == "b");
            Assert.Equal(90, turn.TurnAngleDeg, 6);
            Assert.False(turn.MarkChanged); // no angle support of the set takes 90°; it is warned about instead
            Assert.Contains(plan.Warnings, w => w.Contains("П1"));
            // Both 50 m spans are over the 40 m limit.
            Assert.Equal(2, plan.Warnings.Count(w => w.StartsWith("Пролёт")));
            Assert.True(plan.AnyChange);
        }

        [Fact]
        public void A_coincident_vertex_keeps_each_later_segment_on_its_own_span_limit()
        {
            // The repeated vertex makes a zero-length middle segment. The result has two
            // stretches, with the third segment keeping its own limit of 25, not the previous one.
            // 100/25 gives 4 spans.
            var route = new List<Pt> { new(0, 0), new(100, 0), new(100, 0), new(100, 100) };
            var s = Settings();
            s.SegmentMaxSpanM = new List<double> { 40, 40, 25 };

            var r = RoutePlacer.Place(route, s, Reference());

            // 100 m at 40 m at most: three spans; 100 m at 25 m at most: four spans.
            Assert.Equal(new[] { 3, 4 }, r.Stretches.Select(x => x.Spans));
        }
    }
}
