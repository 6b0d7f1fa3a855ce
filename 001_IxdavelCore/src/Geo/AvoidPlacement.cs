/*
 * Keeps poles on a route out of forbidden zones. Stations are arc lengths in metres, and any pole
 * inside a zone is slid to the nearest free station that keeps both spans within limits. All
 * processes the poles in order, so each slid pole becomes the previous neighbour of the next one.
 */
using System;
using System.Collections.Generic;
using Ixdavel.Core.Placement;

namespace Ixdavel.Core.Geo
{
    /// <summary>
    /// Результат сдвига опоры вдоль трассы из запретной зоны: новое положение, причина (зона),
    /// сдвинута ли опора или свободного места в пределах пролёта не нашлось.
    /// </summary>
    public sealed class SlideResult
    {
        public double Station { get; set; }
        public string Reason { get; set; }
        public bool Moved { get; set; }
        public bool NoPlace { get; set; }
        public SlideResult() { }
    }

    public static class AvoidPlacement
    {
        /// <summary>Точка на полилинии по дуге, м.</summary>
        public static Pt PointAt(IReadOnlyList<Pt> line, double station)
        {
            var acc = 0.0;
            for (var i = 0; i < line.Count - 1; i++)
            {
                var seg = line[i].DistanceTo(line[i + 1]);
                // The 1e-9 tolerance lets a station that falls exactly on a vertex resolve to the
                // segment ending there. A zero-length segment yields its start point, and the
                // clamp sends negative stations to the first point.
                if (acc + seg >= station - 1e-9)
                    return Pt.Lerp(line[i], line[i + 1], seg < 1e-12 ? 0 : Math.Max(0, Math.Min(1, (station - acc) / seg)));
                acc += seg;
            }
            // Stations past the total length, or a one-point line, give the last vertex.
            return line[line.Count - 1];
        }

        public static SlideResult Slide(double station, double prev, double next, double maxSpanM,
            Func<double, string> forbidden, double stepM = 0.25, double minGapM = 1.0)
        {
            var zone = forbidden(station);
            if (zone == null)
                return new SlideResult { Station = station };
            // Window that keeps minGapM to both neighbours and no span over maxSpanM. For example,
            // prev 0, next 70, span 50 and gap 1 give lo 20 and hi 50.
            var lo = Math.Max(prev + minGapM, next - maxSpanM);
            var hi = Math.Min(next - minGapM, prev + maxSpanM);
            var reach = Math.Max(station - lo, hi - station);
            // Searches outward; at each distance the lower candidate is tried first, so ties go
            // backward. An empty window (lo > hi) rejects everything and ends in NoPlace.
            for (var k = 1; k * stepM <= reach + 1e-9; k++)
            {
                foreach (var cand in new[] { station - k * stepM, station + k * stepM })
                {
                    if (cand < lo - 1e-9 || cand > hi + 1e-9)
                        continue;
                    if (forbidden(cand) != null)
                        continue;
                    return new SlideResult { Station = cand, Reason = zone, Moved = true };
                }
            }
            return new SlideResult { Station = station, Reason = zone, NoPlace = true };
        }

        public static List<SlideResult> All(IReadOnlyList<double> stations, IReadOnlyList<bool> fixedPoles,
            double maxSpanM, Func<double, string> forbidden, double stepM = 0.25)
        {
            var result = new List<SlideResult>();
            for (var i = 0; i < stations.Count; i++)
            {
                // Fixed poles and both ends never move; a zone only marks them NoPlace.
                if (fixedPoles[i] || i == 0 || i == stations.Count - 1)
                {
                    var z = forbidden(stations[i]);
                    result.Add(new SlideResult { Station = stations[i], Reason = z, NoPlace = z != null });
                    continue;
                }
                // The previous neighbour is the already slid station, while the next one is still
                // the original.
                result.Add(Slide(stations[i], result[i - 1].Station, stations[i + 1], maxSpanM, forbidden, stepM));
            }
            return result;
        }
    }
}
