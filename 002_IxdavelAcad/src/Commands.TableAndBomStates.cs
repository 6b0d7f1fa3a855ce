using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcadTools;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Spec;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure state of Commands members that the split files call but that stands in no other file.
public partial class Commands
{
    /// <summary>Settings, split and reference shared by the trench sections of a split pair.</summary>
    private struct SplitContext2
    {
        public ProjectSettings Settings;
        public PairSplit split;
        public KlReference Reference;
    }

    /// <summary>Reads the cells of one row of a table for RowText.</summary>
    private sealed class CellReader
    {
        public Table Table;
        public int Row5;

        /// <summary>The cell's text without its format codes.</summary>
        internal string ReadCell(int column) => EntityTextHashing.StripFormatCodes(Table.Cells[Row5, column].TextString);
    }

    /// <summary>A document table's content as one value: equal content gives equal snapshots.</summary>
    private sealed record TableBlock<TTitle, THead, TRows, TBold, TNotes>(TTitle Title, THead Head, TRows Rows, TBold Bold, TNotes Notes);

    /// <summary>Bounds of points in a rotated frame: rot turns a point into the frame.</summary>
    private struct BoundsAccumulator
    {
        public Matrix3d rot;
        public double StartX, StartY, EndX, EndY;
    }

    /// <summary>State of DescribeRoute: the drawing and the route whose linked entities are checked.</summary>
    private struct RouteBuildState
    {
        public Database db;
        public ObjectId routeId;
    }

    private sealed partial class DelegateCache
    {
        /// <summary>A works row of the trench work whose amount depends on the soil group.</summary>
        internal bool SecondColumnEqualsCb(string[] row) => row.Length > 1 && row[1] == RestMarkers.TrenchWorkRow;

        /// <summary>The fifth cell of a row; null when the row is shorter.</summary>
        internal string GetFifthOrDefault(string[] row) => row.ElementAtOrDefault(4);

        /// <summary>The pole's grounding mode, or the empty-value text when none is set.</summary>
        internal string GetGroundOrDefault(PoleRecord pole) =>
            string.IsNullOrEmpty(pole?.GroundManual) ? StringTable.EmptyValue() : pole.GroundManual;

        internal bool IsGrounded2(PoleRecord pole) => pole != null && pole.Grounded;
    }

    /// <summary>State of HandleToObjectId: the drawing whose handles are resolved.</summary>
    private struct DatabaseHolderFm
    {
        public Database db;
    }

    /// <summary>State of BuildConnectionItems: the line/substation filter, the calculation and the line of each element.</summary>
    private struct BuildState
    {
        public string lineName;
        public string tpName;
        public List<Ixdavel.Core.Calc.CalcResult> results;
        public Dictionary<string, string> lineOf;
        public bool IsSpecial;
    }

    /// <summary>State of PrefixFirstField: the prefix every field must start with.</summary>
    private sealed class PrefixMatcher
    {
        public string Prefix;

        internal bool StartsWithPrefix(string field) => field.StartsWith(Prefix, StringComparison.Ordinal);
    }

    /// <summary>State of SumBomCost: the bill of materials of the head pole.</summary>
    private struct BomContext
    {
        public List<BomRow> bom;
    }

    /// <summary>A bill-of-materials line whose name starts with the given name.</summary>
    private sealed class BomNamePrefixMatcher
    {
        public string name;

        internal bool HasBomNamePrefix(BomRow row) => row.Name.StartsWith(name, StringComparison.Ordinal);
    }

    /// <summary>State of FindRowValue: the property rows of an object card.</summary>
    private struct RowsHolder
    {
        public List<Dictionary<string, object>> rows;
    }

    /// <summary>A property row whose name is the given label.</summary>
    private sealed class LabelMatcher
    {
        public string label;

        internal bool HasLabel(Dictionary<string, object> row) =>
            row.TryGetValue(StringTable.GetString67(), out object name) && name as string == label;
    }

    private sealed partial class DelegateCache
    {
        internal double GetBomQuantity(BomRow row) => row.Qty;

        /// <summary>The row's value as text; null when the row has no value.</summary>
        internal string GetValueAsString(Dictionary<string, object> row) =>
            row.TryGetValue(StringTable.GetString68(), out object value) ? value?.ToString() : null;
    }

    /// <summary>State of ApplyConnectionItem: whether the project counts loads by the separate (SP) rows.</summary>
    private struct ApplyState2
    {
        public bool spFlag;
    }

    /// <summary>State of the calculation sheet rows: the substation, the line voltage, the load table and the day/evening choice.</summary>
    private struct CalcContext
    {
        public SubstationResult sub;
        public double uLine;
        public Ui.Dialogs.ReportBlock load;
        public bool day;
    }

    /// <summary>The calculation table AddCalcRow writes into.</summary>
    private struct ReportBlockHolder
    {
        public Ui.Dialogs.ReportBlock Block2;
    }

    /// <summary>Sort positions by key.</summary>
    private struct DropOrderMap
    {
        public Dictionary<string, int> order;
    }

    /// <summary>State of FindRootRoute: the transaction, the settings and the roots found so far.</summary>
    private struct RootCache
    {
        public Transaction tr;
        public ProjectSettings s;
        public Dictionary<ObjectId, ObjectId> rootOf;
    }

    /// <summary>The sheet the summary rows go to, its column widths and the label and left styles.</summary>
    private struct SheetStyles
    {
        public Ixdavel.Core.Export.XlsxSheet Sheet;
        public double[] Widths;
        public Ixdavel.Core.Export.XlsxStyle label;
        public Ixdavel.Core.Export.XlsxStyle left;
    }

    /// <summary>State of FindBomQty: the bill of materials looked up by name.</summary>
    private struct BomLookup
    {
        public List<BomRow> bomD;
    }
}
