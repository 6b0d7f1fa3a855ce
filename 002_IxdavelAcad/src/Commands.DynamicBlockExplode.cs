/*
 * Builds and compares simplified geometry for one-line diagrams, and edits apparatus, feeder and
 * sheet override settings. ExplodeBlockToEntities clones a block reference, sets its dynamic
 * visibility values, explodes the clone and returns the pieces shifted so the insertion point sits
 * at the origin. DescribeEntity2 turns an entity into a rounded text key, and FilterMovedNotes
 * uses those keys to drop entities that also appear in another list. The remaining helpers parse
 * and store "name=value" overrides, apply role parameters to the shared RuDbTxState, and report
 * labeled blocks in model space.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
    /// <summary>
    /// Each visibilityParams item is "property;value". The caller owns the returned entities. The
    /// temporary clone is erased before returning, and the source reference is never modified.
    /// </summary>
    private static List<Entity> ExplodeBlockToEntities(string name, string[] visibilityParams, [Optional, DefaultParameterValue(false)] bool withAttributes, ref DatabaseContext2 dbContext, ref TransactionContext2 txContext, ref BlockTableHolder blocks)
    {
      BlockReference br = FindBlockReferenceByName(name, ref txContext, ref blocks);

      var idMap = new IdMapping();
      // Deep-cloning into the same owner gives a copy whose dynamic properties can change without
      // touching the drawing's reference.
      dbContext.db.DeepCloneObjects(new ObjectIdCollection { br.ObjectId }, br.OwnerId, idMap, false);
      var tr = txContext.tr;
      var clonedId = idMap[br.ObjectId]; var cloned = (BlockReference)tr.GetObject(clonedId.Value, OpenMode.ForWrite);
      foreach (var rule in visibilityParams.Select(p => p.Split(';')))
      {
        bool applied = false;
        // Every property with a matching name is set, not just the first one, so a rule counts as
        // applied if any of them accepts the value.
        foreach (DynamicBlockReferenceProperty dp in cloned.DynamicBlockReferencePropertyCollection)
        {
          if (dp.PropertyName != rule[0]) continue;
          var v = dp.GetAllowedValues().FirstOrDefault(x => string.Equals(x.ToString(), rule[1], StringComparison.OrdinalIgnoreCase));
          if (v != null)
          {
            dp.Value = v;
            applied = true;
          }
        }

        if (!applied)
        {
          // If no property took the value, the call fails before anything is exploded, and the
          // clone is left for the transaction to handle.
          throw new InvalidOperationException(
            $"Блок «{name}»: нет параметра [{rule[0]}] или допустимого значения '{rule[1]}'.");
        }
      }

      var dbObjects = new DBObjectCollection();
      cloned.Explode(dbObjects);
      // Moves the clone's insertion point to the origin. For example, a clone at (100,50) shifts
      // each piece by (-100,-50).
      var displacement = Matrix3d.Displacement(Point3d.Origin - cloned.Position);
      var pieces = new List<Entity>();
      // Attributes are not turned into geometry by Explode, so visible, non-blank attribute
      // references are copied as plain DBText.
      if (withAttributes)
      {
        foreach (ObjectId attId in cloned.AttributeCollection)
        {
          if (txContext.tr.GetObject(attId, OpenMode.ForRead) is not AttributeReference ar || ar.Invisible || !ar.Visible || ar.TextString.Trim().Length == 0) continue;
          var txt = new DBText
          {
            TextString = ar.TextString,
            Height = ar.Height,
            Rotation = ar.Rotation,
            WidthFactor = ar.WidthFactor,
            TextStyleId = ar.TextStyleId,
            Position = ar.Position
          };
          txt.HorizontalMode = ar.HorizontalMode;
          txt.VerticalMode = ar.VerticalMode;
          // Alignment point matters only for justified text. Left/base text is placed by Position
          // alone.
          if (ar.HorizontalMode is not TextHorizontalMode.TextLeft || ar.VerticalMode is not TextVerticalMode.TextBase)
          {
            txt.AlignmentPoint = ar.AlignmentPoint;
          }

          txt.TransformBy(displacement);
          pieces.Add(txt);
        }
      }

      foreach (Entity e in dbObjects)
      {
        // Hidden pieces and attribute definitions are disposed at once, because they are not
        // returned and nothing else would free them.
        if (!e.Visible || e is AttributeDefinition)
        {
          e.Dispose();
          continue;
        }

        Extents3d ext;
        // Some entities throw when they have no valid extents. Those pieces are discarded.
        try { ext = e.GeometricExtents; }
        catch
        {
          e.Dispose();
          continue;
        }

        // Drops pieces smaller than one unit in both directions. A 0.4×0.8 piece is dropped, while
        // a 0.4×1.2 piece is kept.
        if (Math.Max(ext.MaxPoint.X - ext.MinPoint.X, ext.MaxPoint.Y - ext.MinPoint.Y) < 1.0)
        {
          e.Dispose();
        }
        else
        {
          e.TransformBy(displacement);
          pieces.Add(e);
        }
      }

      cloned.Erase();
      return pieces;
    }

    /// <summary>
    /// Rounds to one decimal and uses the invariant culture, so keys do not depend on locale. For
    /// example, 12.34 becomes "12.3".
    /// </summary>
    internal static string FormatCoordinate(double v) => Math.Round(v, 1).ToString("F1", CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds a comparison key from the type prefix and rounded coordinates. Two entities with
    /// equal keys are treated as the same drawing element by FilterMovedNotes.
    /// </summary>
    internal static string DescribeEntity2(Entity e)
    {
      if (e is Line line)
      {
        string start = FormatCoordinate(line.StartPoint.X) + "," + FormatCoordinate(line.StartPoint.Y);
        string end = FormatCoordinate(line.EndPoint.X) + "," + FormatCoordinate(line.EndPoint.Y);
        // Endpoints are ordered ordinally, so reversed lines get the same key. For start "5.0,0.0"
        // and end "0.0,0.0", the key is "L0.0,0.0;5.0,0.0".
        return "L" + (string.CompareOrdinal(start, end) < 0 ? start + ";" + end : end + ";" + start);
      }
      if (e is Circle circle) return "C" + FormatCoordinate(circle.Center.X) + "," + FormatCoordinate(circle.Center.Y) + ";" + FormatCoordinate(circle.Radius);
      // Arc angles are in radians and are rounded to 0.1, just like lengths.
      if (e is Arc arc) return "A" + FormatCoordinate(arc.Center.X) + "," + FormatCoordinate(arc.Center.Y) + ";" + FormatCoordinate(arc.Radius) + ";" + FormatCoordinate(arc.StartAngle) + ";" + FormatCoordinate(arc.EndAngle);
      if (e is DBText text) return "T" + text.TextString + ";" + FormatCoordinate(text.Position.X) + "," + FormatCoordinate(text.Position.Y);
      if (e is MText mtext) return "M" + mtext.Contents + ";" + FormatCoordinate(mtext.Location.X) + "," + FormatCoordinate(mtext.Location.Y);
      if (e is Polyline polyline)
      {
        return StringTable.Cgo() + string.Join(";", Enumerable.Range(0, polyline.NumberOfVertices)
          .Select(i => FormatCoordinate(polyline.GetPoint2dAt(i).X) + "," + FormatCoordinate(polyline.GetPoint2dAt(i).Y)));
      }
      // Any other type is keyed by its type name and rounded bounding box.
      Extents3d ext = e.GeometricExtents;
      return e.GetType().Name + ";" + FormatCoordinate(ext.MinPoint.X) + "," +
        FormatCoordinate(ext.MinPoint.Y) + ";" + FormatCoordinate(ext.MaxPoint.X) + "," +
        FormatCoordinate(ext.MaxPoint.Y);
    }

    // Drops from the first list one entity for each entity with the same key
    // in the second list; the rest is returned.
    internal static List<Entity> FilterMovedNotes(List<Entity> schemic, List<Entity> instantiated)
    {
      // Counts copies per key, so duplicates are matched one to one. If there are two copies of a
      // key and three matching schemic entities, one of them is kept.
      var copies = instantiated.GroupBy(DescribeEntity2)
        .ToDictionary(g => g.Key, g => g.Count());
      var kept = new List<Entity>();
      foreach (var line in schemic)
      {
        var key = DescribeEntity2(line);
        if (copies.TryGetValue(key, out int left) && left > 0)
        {
          copies[key] = left - 1;
        }
        else
        {
          kept.Add(line);
        }
      }

      return kept;
    }

    // False unless the entity is a vertical line.
    internal static bool TryGetVerticalLine(Entity e, out double x, out double min, out double max)
    {
      x = min = max = 0;
      // The 0.5 X tolerance lets slightly slanted lines count as vertical. In that case x is taken
      // from the start point.
      if (e is not Line line || Math.Abs(line.StartPoint.X - line.EndPoint.X) > 0.5)
      {
        return false;
      }

      x = line.StartPoint.X;
      min = Math.Min(line.StartPoint.Y, line.EndPoint.Y);
      max = Math.Max(line.StartPoint.Y, line.EndPoint.Y);
      return true;
    }

    internal static OneLineDevice ToOneLineDevice(RuApparatus a) =>
      new() { Kind = a.Kind, Type = a.Type, NominalA = a.NominalA };

    /// <summary>
    /// Entries without '=' are skipped, and a value may contain '='. With a repeated name, the
    /// first occurrence wins. For example, "a=1;b=x=y;a=3;c" gives a→1 and b→x=y.
    /// </summary>
    internal static Dictionary<string, string> ParseOverrides(string value) =>
      value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(o => o.Split(new[] { '=' }, 2))
        .Where(p => p.Length == 2)
        .GroupBy(p => p[0])
        .ToDictionary(g => g.Key, g => g.First()[1]);

    // Numeric parameters are compared by value; everything else case-insensitively.
    internal static bool AreValuesEqual(string a, string b) =>
      string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase)
      || (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
          && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out double y)
          && Math.Abs(x - y) <= 1e-6 * Math.Max(1, Math.Abs(y)));

    // Applies a role parameter directly to the apparatus or the feeder line.
    // Returns false when the role or parameter is not handled here.
    private static bool ApplyApparatusRole(string role, string name, string value, ref RuDbTxState state)
    {
      RuApparatus a = null;
      RuSource feeder = null;
      // For a role such as "Q.7.", the feeder id is the text between "Q." and the final dot, here
      // "7".
      if (role.StartsWith("Q.", StringComparison.Ordinal) && role.EndsWith(".", StringComparison.Ordinal))
      {
        feeder = state.ru.Sources.FirstOrDefault(s => s.Id == role.Substring(2, role.Length - 3));
        a = feeder?.Apparatus;
      }
      else if (role.StartsWith(StringTable.CgP(), StringComparison.Ordinal) &&
               int.TryParse(role.Substring(7), out int n) && n >= 1 && n <= state.ru.Couplers.Count)
      {
        a = state.ru.Couplers[n - 1].Apparatus;
      }

      // Once an apparatus is found, only the names in this switch are handled. Any other name
      // returns false without reaching the line check below.
      if (a != null)
      {
        switch (name)
        {
          case "blockmotor":
            if ((value != "ON" && value != "OFF") || !(a.Kind == StringTable.Bjp()))
            {
              return false;
            }

            a.Withdrawable = value == "ON";
            return true;
          case "motor":
            // Every value other than "OFF" turns the motor drive on.
            a.MotorDrive = value != "OFF";
            return true;
          case "blockmonitor":
            // This setting is stored only on feeders, and only while ATS is off.
            if (feeder != null && !state.ru.Ats)
            {
              feeder.Rkn = value == "ON";
              return true;
            }

            return false;
          default:
            return false;
        }
      }

      if (name == "livingblockmonitor" && (value == "ON" || value == "OFF") &&
          role.StartsWith("BLVS", StringComparison.Ordinal) && role.EndsWith("PO", StringComparison.Ordinal))
      {
        // Takes the text between "BLVS" and "PO" as a handle. For example, "BLVS1A2PO" gives
        // "1A2".
        string kl = role.Substring(4, role.Length - 6);
        ObjectId lineId = Kl.HandleToId(state.db, kl);
        if (!lineId.IsNull)
        {
          KlLineRecord line = Kl.ReadLine(state.tr, lineId);
          if (line != null)
          {
            line.Feeder.Unz = value == "ON";
            // The line record is read, changed and written back inside the same transaction.
            Kl.WriteLine(state.tr, line);
            return true;
          }
        }
      }

      return false;
    }

    // Replaces the stored override of a name on a sheet.
    private static void AddSheetOverride(string sheet, string name, string parameter, string value, ref RuDbTxState state)
    {
      // Earlier entries for the same name are removed first, so each name keeps at most one
      // override per sheet.
      var list = (state.ru.SheetOverrides.TryGetValue(sheet, out var v) ? v : "")
        .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
        .Where(o => !o.StartsWith(name + StringTable.QU(), StringComparison.Ordinal)).ToList();
      list.Add(name + StringTable.QU() + parameter + StringTable.alZ() + value);
      state.ru.SheetOverrides[sheet] = string.Join(";", list);
    }

    // Removes a name's overrides from a sheet; drops the sheet entry when none remain.
    private static void RemoveSheetOverride(string sheet, string name, ref RuDbTxState state)
    {
      if (!state.ru.SheetOverrides.TryGetValue(sheet, out var value)) return;
      var list = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(o => !o.StartsWith(name + StringTable.QU(), StringComparison.Ordinal)).ToList();
      if (list.Count == 0)
      {
        state.ru.SheetOverrides.Remove(sheet);
      }
      else
      {
        state.ru.SheetOverrides[sheet] = string.Join(";", list);
      }
    }

    /// <summary>
    /// The four flag methods pair an enable or disable call with one of two keys passed to
    /// ApplyPoleLocks.
    /// </summary>
    private void EnableFirstFlag() => ApplyPoleLocks(StringTable.Vx(), true);

    private void DisableFirstFlag() => ApplyPoleLocks(StringTable.Vx(), false);

    private void EnableSecondFlag() => ApplyPoleLocks(StringTable.Vo(), true);

    private void DisableSecondFlag() => ApplyPoleLocks(StringTable.Vo(), false);

    internal static string AppendOnOffSuffix(bool? state, string text)
    {
      // A null state gives an empty string, not the unchanged text.
      if (state.HasValue)
      {
        if (!state.Value)
        {
          return text + StringTable.Cgp();
        }

        return text + StringTable.CgQ();
      }

      return "";
    }

    private static List<string> CollectLabeledBlocks(Transaction tr, out int count, ref DatabaseSlot slot)
    {
      var lines = new List<string>();
      count = 0;
      var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(slot.db), OpenMode.ForRead);
      foreach (ObjectId id in modelSpace)
      {
        // The DXF class name is checked before opening the object, so non-matching objects are
        // skipped without a GetObject call.
        if (id.IsErased || id.ObjectClass.DxfName != StringTable.fn()) continue;
        if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference block) continue;
        if (!Labels.GetShelfLength(block).HasValue) continue;

        // count includes every block with a shelf length, but lines holds only the ones that
        // report a conflict at tolerance 0.2.
        count++;
        string text = Labels.DescribeShelfConflict(tr, block, 0.2);
        if (!string.IsNullOrEmpty(text))
        {
          // Rotation is converted from radians to degrees for the report line.
          lines.Add(id.Handle + StringTable.Text710() + (block.Rotation * 180.0 / Math.PI).ToString(StringTable.eX()) + StringTable.Cgq() + text);
        }
      }

      return lines;
    }

    internal static string FormatNumber4(double value) => value.ToString(StringTable.eY(), CultureInfo.InvariantCulture);
  }
}
