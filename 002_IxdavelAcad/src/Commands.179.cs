using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad;

public partial class Commands {
  private sealed partial class DelegateCache
  {
    /// <summary>
    /// These delegates are created on first use and reused by later calls.
    /// </summary>
    public static Func<ReportItem, bool> KeyPrefixFilter;

    public static Func<ObjectId, bool> NotErasedIdFilter;

    public static Func<ObjectId, bool> DxfClassIdFilter;

    public static Func<ReportItem, bool> ActionableFilter;

    public static Func<ReportItem, int> SortRankSelector;

    public static Func<DocGroup, bool> SpecKeyFilter;

    public static Func<string[], string> SpecRowFormatter;

    public static Func<KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)>, string> PlaceKeySelector;

    public static Func<KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)>, bool> PrefixedPlaceFilter;

    internal bool IsNotErasedId(ObjectId my)
    {
      return !my.IsErased;
    }

    internal bool KeyStartsWithPrefix(ReportItem my)
    {
      return my.Key.StartsWith(StringTable.GetString10711(), StringComparison.Ordinal);
    }

    internal bool IsNotErased5(ObjectId my)
    {
      return !my.IsErased;
    }

    internal bool IsOfDxfClass(ObjectId my)
    {
      return !my.IsErased && my.ObjectClass.DxfName == StringTable.TableDxfName();
    }

    internal bool IsActionable(ReportItem my)
    {
      // Items without Apply are never run. The always-apply key runs even when the item is not
      // marked actionable.
      return my.Apply != null && (my.Actionable || my.Key == StringTable.AlwaysApplyKey());
    }

    internal int GetSortRank(ReportItem my)
    {
      return !my.Key.StartsWith(StringTable.FirstOrderPrefix(), StringComparison.Ordinal) ? 1 : 0;
    }

    internal bool MatchesSpecKey(DocGroup my)
    {
      return Commands.StripHashSuffix(my.Key) == StringTable.SpecKind();
    }

    internal string FormatSpecRow(string[] my)
    {
      // Rows need at least five columns, or indexing throws.
      return $"{my[0]}{StringTable.SpecRowSeparator()}{my[4]}{StringTable.GetString53()}{my[3]}";
    }

    internal string BuildSummaryRow(KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)> k)
    {
      return k.Key;
    }

    internal bool EntryKey(KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)> w)
    {
      return w.Key.StartsWith(StringTable.GetString10711(), StringComparison.Ordinal);
    }
  }
}
