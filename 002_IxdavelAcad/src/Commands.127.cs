using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// Zooms to and selects the entity. Failures are logged and not rethrown, so a bad id never
    /// aborts the caller.
    /// </summary>
    private static void HighlightEntity(Editor ed, Database db, ObjectId lineId)
    {
        if (lineId.IsNull)
        {
            return;
        }
        try
        {
            Extents3d e;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                e = ((Entity)tr.GetObject(lineId, OpenMode.ForRead)).GeometricExtents;
                tr.Commit();
            }
            ZoomToExtents(ed, e);
            ed.SetImpliedSelection(new ObjectId[] { lineId });
        }
        catch (System.Exception ex)
        {
            ErrorLog.Note(ex, StringTable.HighlightErrorTitle(), StringTable.HighlightErrorDetail());
        }
    }

    /// <summary>
    /// Returns the text before the first '#', or the whole string when there is none; "12#3" gives
    /// "12".
    /// </summary>
    internal static string StripHashSuffix(string n)
    {
        int k = n.IndexOf('#');
        if (k >= 0)
        {
            return n.Substring(0, k);
        }
        return n;
    }

    internal static List<PoleRecord> DeserializePoles(Database db, Transaction tr, Dictionary<string, string> m)
    {
        // A missing or different mode value reads as all poles.
        if (m.GetValueOrDefault(StringTable.PoleModeKey()) != StringTable.PoleModeChosen())
        {
            return Drawing.ReadPoles(db, tr);
        }
        List<ObjectId> ids = new List<ObjectId>();
        int pages = 0;
        // Reading stops at the first missing page index, so pages must be numbered without gaps
        // from 0.
        while (m.TryGetValue(StringTable.PolePageKey() + (pages++), out string join))
        {
            foreach (string part in join.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ObjectId oid = CableLayout.HandleToId(db, part);
                // Handles of erased or deleted poles are skipped silently.
                if (!oid.IsNull && !oid.IsErased)
                {
                    ids.Add(oid);
                }
            }
        }
        return Drawing.ReadPoles(db, tr, ids);
    }

    private static string DescribeChunkState(Dictionary<string, string> m)
    {
        if (!(m.GetValueOrDefault(StringTable.PoleModeKey()) == StringTable.PoleModeChosen()))
        {
            return StringTable.AllPolesName();
        }
        return StringTable.ChosenPolesName();
    }

}
