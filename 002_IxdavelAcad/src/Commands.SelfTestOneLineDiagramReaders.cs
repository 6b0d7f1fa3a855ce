using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Scheme;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closures of the single-line diagram self-test (Commands.SelfTestOneLineDiagram.cs, NZ_SELFTEST_EK2).
public partial class Commands
{
    /// <summary>The diagram objects of one substation (by role) and their attributes.</summary>
    private sealed class BlockAttributeReader
    {
        public Transaction Tx;
        /// <summary>Handle of the substation under test.</summary>
        public string handle;
        public List<(ObjectId Id, string Role)> all;

        /// <summary>The diagram object of the role; null id when there is none.</summary>
        internal ObjectId FindBlockId(string key) => all.FirstOrDefault(e => e.Role == key).Id;

        /// <summary>Text of the attribute with the tag on the block of the role; empty when either is missing.</summary>
        internal string ReadAttribute(string key, string tag)
        {
            ObjectId id = FindBlockId(key);
            if (id.IsNull || Tx.GetObject(id, OpenMode.ForRead) is not BlockReference br) return Str.GetString30();
            foreach (ObjectId aid in br.AttributeCollection)
            {
                if (Tx.GetObject(aid, OpenMode.ForRead) is AttributeReference a
                    && string.Equals(a.Tag, tag, StringComparison.OrdinalIgnoreCase))
                    return a.TextString;
            }
            return Str.GetString30();
        }

        internal bool IsSubstation(SubstationResult result) => result.Id == handle;

        internal bool IsSubstationHandle(SubstationResult result) => result.Id == handle;

        /// <summary>The substation's result for bus section 1.</summary>
        internal bool IsSubstationOnBus(SubstationResult result) => result.Id == handle && result.BusSection == 1;

        internal DBObject GetTupleObject((ObjectId Id, string Role) entry) => Tx.GetObject(entry.Id, OpenMode.ForRead);

        internal DBObject GetTupleObjectB((ObjectId Id, string Role) entry) => Tx.GetObject(entry.Id, OpenMode.ForRead);

        internal DBObject GetTupleObjectC((ObjectId Id, string Role) entry) => Tx.GetObject(entry.Id, OpenMode.ForRead);

        internal DBObject GetTupleObjectD((ObjectId Id, string Role) entry) => Tx.GetObject(entry.Id, OpenMode.ForRead);

        internal DBObject GetTupleObjectE((ObjectId Id, string Role) entry) => Tx.GetObject(entry.Id, OpenMode.ForRead);

        /// <summary>The diagram object is a table.</summary>
        internal bool IsTupleTable((ObjectId Id, string Role) entry) => Tx.GetObject(entry.Id, OpenMode.ForRead) is Table;
    }

    /// <summary>One bus-section result of the substation.</summary>
    private sealed class SubstationCase
    {
        public SubstationResult sub;

        internal bool IsSameBus(KtpSectionLoad load) => load.Section == sub.BusSection;
    }

    /// <summary>The substation record with the switchgear set up.</summary>
    private sealed class AtsCase
    {
        public TpRecord ruBack;

        /// <summary>A plan check row placed at this substation.</summary>
        internal bool IsBackRow(string[] row) => row.Length > 1 && row[1] == ruBack.Name;
    }

    /// <summary>The placed KTP sheet and the block names it drew.</summary>
    private sealed class SheetExport
    {
        public KtpSheet Sheet;
        public List<string> names;

        /// <summary>How many blocks of the name the sheet placed.</summary>
        internal int CountSymbol(string name) => names.Count(n => n == name);
    }

    /// <summary>The sheet's kept table rows, its row wires and the handles of its own objects.</summary>
    private sealed class BandWireFilter
    {
        public SheetExport SymbolCounter;
        public List<KtpBand> tableRows;
        public HashSet<string> own;

        /// <summary>A horizontal wire on a border shared by two kept table rows.</summary>
        internal bool IsColumnWire(OneLineWire wire)
        {
            if (wire.Points.Count != 2 || Math.Abs(wire.Points[0].Y - wire.Points[1].Y) > 1e-6) return false;
            double y = wire.Points[0].Y;
            var edges = tableRows.SelectMany(r => new[] { r.Y, r.Y + r.H }).ToList();
            return edges.Count(e => Math.Abs(e - y) < 1e-6) >= 2;
        }

        /// <summary>A text warning (block name, separator, handle) raised on one of the sheet's own objects.</summary>
        internal bool IsOwnedLabel(string text) => own.Any(h => text.Contains(Str.Text775() + h));
    }
}
