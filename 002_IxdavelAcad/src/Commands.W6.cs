using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Closure states of the commands in Commands.170 and up that no file declared.
public partial class Commands
{
    /// <summary>State of RemoveDuplicateRoutes: the open transaction and the duplicates found.</summary>
    private sealed class LineLabelFormatter
    {
        public Database Database;
        public ProjectSettings Settings;
        public Transaction Transaction;
        public Dictionary<ObjectId, ObjectId> dups;

        /// <summary>The title of a duplicate route, read in the open transaction.</summary>
        internal string Format(ObjectId id)
        {
            return Drawing.LineTitle(Database, Transaction, id, Settings, out _);
        }
    }

    /// <summary>Checks one column of a table's head against its rows.</summary>
    private sealed class HeadRangeCheck
    {
        public (string, string, DocTable) Data2;

        /// <summary>True when some row has a value in the column.</summary>
        internal bool HasDataRow(int column)
        {
            return Data2.Item3.Rows.Any(row => column < row.Length && !string.IsNullOrWhiteSpace(row[column]));
        }
    }

    /// <summary>Reads the marker column of a table's rows outside its section rows.</summary>
    private sealed class RowDistinctCheck
    {
        public (string, string, DocTable) Data3;

        /// <summary>True for a row that is not a section heading.</summary>
        internal bool IsOutsideSection(string[] row)
        {
            return !Data3.Item3.Sections.Contains(Data3.Item3.Rows.IndexOf(row));
        }

        /// <summary>The row's value in the marker column, empty where the row is shorter.</summary>
        internal string ReadHeadValue(string[] row)
        {
            int column = System.Array.IndexOf(Data3.Item3.Head, StringTable.GetString2510());
            return column >= 0 && column < row.Length ? row[column] : StringTable.GetString30();
        }
    }
}
