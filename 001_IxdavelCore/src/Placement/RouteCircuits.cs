using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixdavel.Core.Placement
{
    /// <summary>
    /// One circuit of a multi-circuit route as kept in the route's data.
    /// </summary>
    public sealed class RouteCircuit
    {
        /// <summary>Route data key of the circuit a branch route is taken off.</summary>
        public const string RouteCircuitKey = "fromCircuit";

        /// <summary>
        /// Number of the circuit on the route; 1 is the main one.
        /// </summary>
        public int Number { get; set; } = 1;

        /// <summary>
        /// Label of the circuit's line.
        /// </summary>
        public string LineName { get; set; } = "";

        /// <summary>
        /// Conductor section of the circuit in mm².
        /// </summary>
        public int Section { get; set; }

        /// <summary>
        /// Pole the circuit begins at; empty where not given.
        /// </summary>
        public string FromPole { get; set; } = "";

        /// <summary>
        /// Pole the circuit ends at; empty where not given.
        /// </summary>
        public string ToPole { get; set; } = "";
    }

    public static class RouteCircuits
    {
        /// <summary>Most circuits a route can carry.</summary>
        public const int Max = 3;

        /// <summary>
        /// Field key of a circuit: circuit 1 uses the field itself, the others a prefixed one.
        /// </summary>
        public static string Key(int circuit, string field)
        {
            return circuit <= 1 ? field : "c" + circuit.ToString(CultureInfo.InvariantCulture) + "." + field;
        }

        private static string Value(IReadOnlyDictionary<string, string> d, string key)
        {
            return d.TryGetValue(key, out var v) ? v ?? "" : "";
        }

        private static int Int(string s)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        /// <summary>
        /// Reads the route's circuits: the main one, then the others in order up to the declared count,
        /// stopping at the first one without a section.
        /// </summary>
        public static List<RouteCircuit> Read(IReadOnlyDictionary<string, string> data)
        {
            var list = new List<RouteCircuit>();
            list.Add(new RouteCircuit
            {
                Number = 1,
                LineName = Value(data, RouteLine.LineName),
                Section = Int(Value(data, Keys.Section)),
            });
            var max = Math.Min(RouteCircuits.Max, Math.Max(1, Int(Value(data, RouteLine.CircuitsCount))));
            for (var n = 2; n <= max; n++)
            {
                var section = Int(Value(data, Key(n, Keys.Section)));
                if (section <= 0)
                {
                    break;
                }

                list.Add(new RouteCircuit
                {
                    Number = n,
                    LineName = Value(data, Key(n, RouteLine.LineName)),
                    Section = section,
                    FromPole = Value(data, Key(n, Keys.FromPole)),
                    ToPole = Value(data, Key(n, Keys.ToPole)),
                });
            }

            return list;
        }

        /// <summary>
        /// Writes the circuits back in list order and drops the fields of circuits the list no longer has.
        /// </summary>
        public static void Write(IDictionary<string, string> data, IReadOnlyList<RouteCircuit> circuits)
        {
            if (circuits.Count == 0 || circuits.Count > RouteCircuits.Max)
            {
                throw new ArgumentException(
                    "The number of circuits is between 1 and " + RouteCircuits.Max + ".",
                    RouteLine.CircuitsCount);
            }

            data[Keys.Section] = circuits[0].Section.ToString(CultureInfo.InvariantCulture);
            if (circuits[0].LineName.Length > 0)
            {
                data[RouteLine.LineName] = circuits[0].LineName;
            }
            else
            {
                data.Remove(RouteLine.LineName);
            }

            data[RouteLine.CircuitsCount] = circuits.Count.ToString(CultureInfo.InvariantCulture);
            for (var n = 2; n <= RouteCircuits.Max; n++)
            {
                if (n > circuits.Count)
                {
                    var prefix = Key(n, "");
                    foreach (var key in data.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
                    {
                        data.Remove(key);
                    }

                    continue;
                }

                var c = circuits[n - 1];
                data[Key(n, Keys.Section)] = c.Section.ToString(CultureInfo.InvariantCulture);
                Put(RouteLine.LineName, c.LineName, data, n);
                Put(Keys.FromPole, c.FromPole, data, n);
                Put(Keys.ToPole, c.ToPole, data, n);
            }
        }

        /// <summary>
        /// Removes one additional circuit's fields and renumbers the circuits above it.
        /// The first circuit cannot be removed.
        /// </summary>
        public static void Remove(Dictionary<string, string> data, int circuit)
        {
            var count = RouteCircuits.Read(data).Count;
            if (circuit < 2 || circuit > count)
            {
                throw new ArgumentOutOfRangeException(nameof(circuit),
                    "The circuit is not one of the route's additional circuits.");
            }

            var gone = RouteCircuits.Key(circuit, "");
            foreach (var key in data.Keys.Where(k => k.StartsWith(gone, StringComparison.Ordinal)).ToList())
            {
                data.Remove(key);
            }

            for (var n = circuit + 1; n <= count; n++)
            {
                var from = RouteCircuits.Key(n, "");
                var to = RouteCircuits.Key(n - 1, "");
                foreach (var key in data.Keys.Where(k => k.StartsWith(from, StringComparison.Ordinal)).ToList())
                {
                    data[to + key.Substring(from.Length)] = data[key];
                    data.Remove(key);
                }
            }

            data[RouteLine.CircuitsCount] = (count - 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Number a circuit declaration keeps once another circuit is removed:
        /// falls to 1 if it is the removed one, moves down if it stood above it.
        /// </summary>
        public static int CircuitAfterRemoval(int declared, int removed)
        {
            if (declared == removed)
            {
                return 1;
            }

            return declared > removed ? declared - 1 : declared;
        }

        private static void Put(string key, string value, IDictionary<string, string> data, int circuit)
        {
            if (value.Length > 0)
            {
                data[RouteCircuits.Key(circuit, key)] = value;
            }
            else
            {
                data.Remove(RouteCircuits.Key(circuit, key));
            }
        }

        /// <summary>
        /// Key of one circuit's line: circuit 1 keeps the route handle,
        /// the others get «#2» and «#3».
        /// </summary>
        public static string LineKey(string routeHandle, int circuit)
        {
            return circuit <= 1 ? routeHandle : routeHandle + "#" + circuit.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the circuit back out of a key LineKey built; keys without a valid circuit mark
        /// belong to circuit 1.
        /// </summary>
        public static (string handle, int circuit) ParseLineKey(string key)
        {
            var mark = (key ?? "").LastIndexOf('#');
            if (mark > 0
                && int.TryParse(key.Substring(mark + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var n)
                && n >= 2 && n <= 3)
            {
                return (key.Substring(0, mark), n);
            }

            return (key ?? "", 1);
        }

        /// <summary>
        /// Circuit a declaration refers to on a route with the given number of circuits;
        /// out-of-range declarations read as circuit 1.
        /// </summary>
        public static int CircuitOf(int declared, int circuitsOnRoute)
        {
            return declared < 2 || declared > Math.Min(circuitsOnRoute, 3) ? 1 : declared;
        }

        /// <summary>
        /// Circuit a pole lies on: a declared additional circuit reads as circuit 1 at poles
        /// past the circuit's end pole.
        /// </summary>
        public static int CircuitAt(int declared, IReadOnlyList<RouteCircuit> circuits, IReadOnlyList<string> poles, string pole)
        {
            var n = RouteCircuits.CircuitOf(declared, circuits.Count());
            if (n == 1)
            {
                return 1;
            }

            var c = circuits.FirstOrDefault(x => x.Number == n);
            if (c == null)
            {
                return 1;
            }

            if (c.ToPole.Length == 0)
            {
                return n;
            }

            var end = -1;
            var at = -1;
            for (var i = 0; i < poles.Count; i++)
            {
                if (poles[i] == c.ToPole)
                {
                    end = i;
                }

                if (poles[i] == pole)
                {
                    at = i;
                }
            }

            return end >= 0 && at >= 0 && at > end ? 1 : n;
        }

        /// <summary>
        /// Points the pole range ends of the additional circuits from one pole to another;
        /// true where any was changed.
        /// </summary>
        public static bool ReplacePole(IDictionary<string, string> data, string oldPole, string newPole)
        {
            var done = false;
            for (var n = 2; n <= 3; n++)
            {
                foreach (var f in new[] { Keys.FromPole, Keys.ToPole })
                {
                    if (data.TryGetValue(Key(n, f), out var v) && v == oldPole)
                    {
                        data[Key(n, f)] = newPole;
                        done = true;
                    }
                }
            }

            return done;
        }

        /// <summary>
        /// Sections of the circuits, largest first.
        /// </summary>
        public static int[] Sections(IEnumerable<RouteCircuit> circuits)
        {
            return circuits.Select(c => c.Section).OrderByDescending(n => n).ToArray();
        }
    }
}
