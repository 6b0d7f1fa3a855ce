using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

// State of the connection commands in Commands.CircuitConnections.cs (move consumers, line from TP, connections grid).
public partial class Commands
{
    /// <summary>The text style the text-style command sets (Labels.EnsureTextStyle) and its font.</summary>
    private static class GostStyles
    {
        public const string Tss = Labels.TextStyleName;
        public const string Proj = "isocpeur.ttf";
    }

    /// <summary>Consumers of the selected poles being moved to another circuit of their route.</summary>
    private sealed class MoveState
    {
        /// <summary>Circuits of the route: number and line name.</summary>
        public List<(int, string)> names;
        /// <summary>Handles of the selected poles.</summary>
        public HashSet<string> handles;
        /// <summary>Split items tied to the selected poles.</summary>
        public List<SplitItem> mine;
        /// <summary>The circuit chosen to move to.</summary>
        public int line;

        internal bool IsConnected(SplitItem item) => handles.Contains(item.PoleId);

        internal bool HasSplitItem(PoleRecord pole)
        {
            var handle = pole.Id.Handle.ToString();
            return mine.Any(i => i.PoleId == handle);
        }

        /// <summary>What choosing a circuit does: how many consumers go to which line.</summary>
        internal string BuildSummary(int circuit) =>
            "Потребителей: " + mine.Count + " → «" + names.FirstOrDefault(n => n.Item1 == circuit).Item2 + "»";

        internal int LineOf(SplitItem item) => line;

        internal bool MatchesLine((int, string) circuit) => circuit.Item1 == line;
    }

    /// <summary>Settings of the line-from-TP dialog.</summary>
    private sealed class LineSelectionState
    {
        public ProjectSettings Settings;

        /// <summary>Largest span for the chosen sections.</summary>
        internal SpanLookup SpanFor(IReadOnlyList<int> sections) => Drawing.MaxSpanForSections(sections, Settings);
    }

    /// <summary>The drawing and filter of the connections grid.</summary>
    private sealed class ConnectionsLoader
    {
        public Database Db2;
        public ProjectSettings Settings;
        public string tpName;
        public string line;

        /// <summary>Writes the edited rows back, then lists the rows again under the same filter.</summary>
        internal (List<ConnectionsWindow.Item> Remaining, string Status) LoadConnections(List<ConnectionsWindow.Item> rows)
        {
            var status = ApplyConnectionChanges(Db2, Settings, rows);
            List<ConnectionsWindow.Item> items;
            using (var tr = Db2.TransactionManager.StartTransaction())
            {
                items = BuildConnectionItems(Db2, tr, Settings, tpName, line);
                tr.Commit();
            }
            return (items, status);
        }
    }
}
