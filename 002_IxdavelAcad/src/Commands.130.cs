using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Spec;
using Exception = System.Exception;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Reports true when any extension-dictionary key lacks all three prefixes. The first two
    /// prefixes ignore case, the third does not. An object with no dictionary reports false.
    /// </summary>
    private static bool HasUserData(Transaction tr, DBObject o)
    {
        if (o.ExtensionDictionary.IsNull)
            return false;
        foreach (DBDictionaryEntry e in (DBDictionary)tr.GetObject(o.ExtensionDictionary, OpenMode.ForRead))
            if (!e.Key.StartsWith(StringTable.GetString10721(), StringComparison.OrdinalIgnoreCase)
                && !e.Key.StartsWith(StringTable.GetString617(), StringComparison.OrdinalIgnoreCase)
                && !e.Key.StartsWith(StringTable.GetString1705(), StringComparison.Ordinal))
                return true;
        return false;
    }

    internal static string DescribeStaleCount(Database db)
    {
        // A null database and one with no recorded count share a message separate from zero.
        if (db == null || !StaleCount.TryGetValue(db.UnmanagedObject, out int n))
            return StringTable.GetString8015();
        if (n <= 0)
            return StringTable.GetString10732();
        return $"{StringTable.GetString10733()}{n}{StringTable.GetString371()}";
    }

    /// <summary>
    /// Commands starting with this prefix clear the cached count, except those named like the
    /// single-document update, which keeps it.
    /// </summary>
    internal static void ResetStaleCount(Database db, string command)
    {
        if (command.StartsWith(StringTable.GetString9303(), StringComparison.Ordinal) && !command.StartsWith(StringTable.GetString10734(), StringComparison.Ordinal))
            StaleCount.Remove(db.UnmanagedObject);
    }
}
