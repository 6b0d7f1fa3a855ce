using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Placement;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

// State and helpers of the circuit commands in Commands.RouteCircuits.cs (route section, route pick, circuit split).
public partial class Commands
{
    /// <summary>Finds the route circuit of one line by its name.</summary>
    private sealed class CircuitNameFilter
    {
        public string name;

        internal bool MatchesCircuitName(RouteCircuit circuit) => circuit.LineName == name;
    }

    /// <summary>Reads the pole an exit cable ends at.</summary>
    private sealed class PoleEndFinder
    {
        public Transaction ActiveTransaction;

        /// <summary>The pole at the cable's end; null when the end is not a pole.</summary>
        internal PoleRecord GetPoleAtEnd(KlLineRecord cable) => Drawing.ReadPole(ActiveTransaction, cable.EndId);
    }

    /// <summary>Which routes the route list offers.</summary>
    private sealed class PickState
    {
        public bool onlyMulti;

        /// <summary>In multi-only mode only routes with more than one circuit pass.</summary>
        internal bool PassesFilter(RouteInfo route) => !onlyMulti || route.Circuits.Count > 1;
    }

    /// <summary>The route whose circuits are split, the circuit names and the chosen circuit.</summary>
    private sealed class CircuitNamer
    {
        public Database ActiveDb;
        public ProjectSettings Project;
        public ObjectId routeId;
        public RouteInfo route;
        public Dictionary<int, string> names;
        public int circuit;

        internal (string, int) MakeNameAndNumber(RouteCircuit c) => (names[c.Number], c.Number);

        internal string GetCircuitName(RouteCircuit c) => names[c.Number];

        internal string GetCircuitNameFor(RouteCircuit c) => names[c.Number];

        internal string GetName(RouteCircuit c) => names[c.Number];

        internal bool IsCurrentCircuit(RouteCircuit c) => c.Number == circuit;

        /// <summary>
        /// Preview of the section change for the chosen circuit. The transaction is disposed
        /// without Commit, so the preview changes nothing in the drawing.
        /// </summary>
        internal string BuildCircuitText(int section)
        {
            using var tr = ActiveDb.TransactionManager.StartTransaction();
            return DescribeSectionChange(ActiveDb, tr, routeId, circuit, section, Project);
        }
    }

    /// <summary>Names the circuits of the namer's route through an open transaction.</summary>
    private sealed class CircuitDescriber
    {
        public CircuitNamer Context;
        public Transaction ActiveTransaction;

        internal string DescribeCircuit(RouteCircuit c) =>
            LineLabel(Context.ActiveDb, ActiveTransaction, Context.route, c.Number, Context.Project);
    }

    /// <summary>Circuit labels and the section chosen for all circuits.</summary>
    private sealed class CircuitLabelFormatter
    {
        public Dictionary<int, string> names;
        public int chosen;

        internal string FormatCircuitLabel(RouteCircuit c) =>
            names[c.Number] + StringTable.ColonSeparator() + c.Section.ToString(CultureInfo.InvariantCulture);

        /// <summary>Writes the chosen section into the route data.</summary>
        internal void AddChosenEntry(Dictionary<string, string> data) =>
            data[NzStore.KeySection] = chosen.ToString(CultureInfo.InvariantCulture);
    }
}
