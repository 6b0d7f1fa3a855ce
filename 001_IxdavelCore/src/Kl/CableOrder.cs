/*
 * Orders cables for a trench cross-section. It first sorts them naturally by line name. If a pair
 * callback is given, it then moves cables to the ends of the row by the place the callback
 * reports, and mirrors partner cables around the unpaired middle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdavel.Core.Kl
{
    /// <summary>
    /// Lays the cables across the trench: sorted by line name, with paired cables placed
    /// symmetrically at opposite ends of the row.
    /// </summary>
    public static class CableOrder
    {
        public static List<CableOccupancy> Arrange(IEnumerable<CableOccupancy> cables,
            Func<CableOccupancy, (PairPlace, string)> pair)
        {
            // Ties on line name fall back to the ordinal line id, so the order is repeatable.
            var arranged = cables.OrderBy(b => b.LineName, Spec.NaturalComparer.Instance)
                .ThenBy(b => b.LineId, StringComparer.Ordinal).ToList();
            if (pair == null) return arranged;

            var info = arranged.ToDictionary(b => b, pair);
            var left = new List<CableOccupancy>();
            var right = new List<CableOccupancy>();
            var used = new HashSet<CableOccupancy>();
            // Cables tagged Right lead the row and cables tagged Left close it, each in sorted
            // order.
            foreach (var b in arranged.Where(c => info[c].Item1 == PairPlace.Right)) { left.Add(b); used.Add(b); }
            foreach (var b in arranged.Where(c => info[c].Item1 == PairPlace.Left)) { right.Add(b); used.Add(b); }

            foreach (var b in arranged.Where(c => info[c].Item1 == PairPlace.Same && !used.Contains(c)))
            {
                // The partner is the first unplaced cable whose LineId equals the id the callback
                // returned for b; without one, b stays in the middle.
                var partner = arranged.FirstOrDefault(c => c != b && !used.Contains(c) && c.LineId == info[b].Item2);
                if (partner != null)
                {
                    left.Add(b);
                    right.Add(partner);
                    used.Add(b);
                    used.Add(partner);
                }
            }

            var same = arranged.Where(c => !used.Contains(c)).ToList();
            // Reversing mirrors the pairs: with A↔D and B↔C, left is A,B and right becomes C,D, so
            // the first pair sits outermost.
            right.Reverse();
            return left.Concat(same).Concat(right).ToList();
        }
    }
}
