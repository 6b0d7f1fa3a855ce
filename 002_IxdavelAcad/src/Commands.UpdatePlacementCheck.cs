/*
 * Runs a diagnostic sequence against the active drawing and writes everything it observes to a
 * UTF-8 text file; exceptions are caught and logged rather than thrown. RunUpdate2 reports the
 * item list and runs a first placement pass, then snapshots the results. It then raises the
 * parallel count of one named cable line, syncs layers, and rebuilds and applies the actionable
 * items. Finally it repeats the placement pass and compares each placed entry with the snapshot.
 * CountTableEntities reports the item list plus how many model-space tables, MText and block
 * references have a known text-change state.
 */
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
    /// These static delegates are created the first time RunUpdate2 needs them, using the ??
    /// assignment pattern, and reused on every later run; each is bound to a method on Instance.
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

    /// <summary>
    /// Each stage appends to sb, and the file is written even when a stage throws, so the report
    /// shows how far the run got. The snapshot placeBefore must be taken between the two placement
    /// passes, because the second pass is compared against it.
    /// </summary>
    internal void RunUpdate2()
    {
      // token carries the database and is passed by ref to PlaceAllGroups, so those calls can
      // update it.
      DatabaseToken token;
      token.db = Commands.Doc.Database;
      StringBuilder sb = new StringBuilder();
      try
      {
        PlacementWriter writer = new PlacementWriter();
        ProjectSettings projectSettings = ProjectSettings.Load(token.db);
        sb.AppendLine($"{StringTable.CachedString17768()}{token.db.Cecolor}{StringTable.CachedString17769()}{projectSettings.UnitsPerPaperMm}");
        Stopwatch stopwatch = Stopwatch.StartNew();
        // First item snapshot, timed so the report shows how long BuildItems took on the
        // unmodified drawing.
        List<ReportItem> items = Commands.BuildItems(token.db, projectSettings);
        sb.AppendLine($"{StringTable.CachedString17770()}{items.Count}{StringTable.CachedString17719()}{stopwatch.ElapsedMilliseconds}{StringTable.MillisecondsSuffix()}");
        foreach (ReportItem item in items) {
          sb.AppendLine($"{StringTable.RowPrefix()}{(item.Checked ? StringTable.CheckedMark() : StringTable.GetString53())}{StringTable.MarkSeparator()}{item.Group}{StringTable.FieldSeparator()}{item.Key}{StringTable.FieldSeparator()}{item.State}{StringTable.FieldSeparator()}{item.Title}{StringTable.GetString313()}{item.Where}{StringTable.FieldSeparator()}{item.Status}");
        }
        // place must exist before PlaceAllGroups fills it. Each entry is keyed by group key and
        // holds a center, a rotation in radians, the object ids and a list of issue texts.
        writer.place = new Dictionary<string, (Point3d, double, List<ObjectId>, List<string>)>();
        {
          DbObjectLookup lookup = new DbObjectLookup();
          // The lookup owns the transaction so that its LookupDbObject can open objects inside it
          // for the table query below.
          lookup.transaction = token.db.TransactionManager.StartTransaction();
          try
          {
            writer.PlaceAllGroups(lookup.transaction, ref token);
            // Only items whose key has the GetString10711 prefix are placed as table groups. Each
            // call gets the Table objects among its non-erased ids plus the non-erased ids whose
            // DXF class is the table class.
            foreach (ReportItem item in items.Where(KeyPrefixFilter ?? (KeyPrefixFilter = new Func<ReportItem, bool>(Instance.KeyStartsWithPrefix))))
              writer.PlaceTableGroup(lookup.transaction, item.Key, item.Ids.Where(NotErasedIdFilter ?? (NotErasedIdFilter = new Func<ObjectId, bool>(Instance.IsNotErased5))).Select(lookup.objectSelector ?? (lookup.objectSelector = new Func<ObjectId, DBObject>(lookup.LookupDbObject))).OfType<Table>().ToList(), item.Ids.Where(DxfClassIdFilter ?? (DxfClassIdFilter = new Func<ObjectId, bool>(Instance.IsOfDxfClass))).ToList());
            // Committed before the snapshot is taken, so placeBefore holds the state after the first
            // placement.
            lookup.transaction.Commit();
          }
          finally
          {
            // The transaction can be null only if StartTransaction threw before the assignment.
            if (lookup.transaction != null)
              ((IDisposable)lookup.transaction).Dispose();
          }
          // Shallow copy: later changes to writer.place, such as Clear, leave placeBefore intact,
          // but the Ids and Issues lists inside the tuples are shared references.
          var placeBefore = new Dictionary<string, (Point3d, double, List<ObjectId>, List<string>)>(writer.place);
          // writer.name is what MatchesLineName compares against, so it must be set before the
          // line search.
          writer.name = Environment.GetEnvironmentVariable(StringTable.TargetLineEnvVar()) ?? StringTable.DefaultTargetLine();
          using (Transaction transaction = token.db.TransactionManager.StartTransaction())
          {
            // Only the first matching cable line is changed, even if several match.
            KlLineRecord line = CableLayout.AllLines(token.db, transaction).FirstOrDefault(new Func<KlLineRecord, bool>(writer.MatchesLineName));
            if (line != null) {
              // Math.Max treats zero or negative counts as 1 before adding one: 0 becomes 2, 1
              // becomes 2, 3 becomes 4.
              line.Parallel = Math.Max(1, line.Parallel) + 1;
              CableLayout.WriteLine(transaction, line);
              sb.AppendLine($"{StringTable.CachedString17772()}{writer.name}{StringTable.CachedString17773()}{line.Parallel}");
            }
            else {
              // The transaction is still committed when no line is found; nothing was modified in
              // that case.
              sb.AppendLine($"{StringTable.CachedString17774()}{writer.name}{StringTable.NotFoundSuffix()}");
            }
            transaction.Commit();
          }
          // While LiveLog is non-null, SyncDrawingLayers can append messages to it. It is reset to
          // null afterwards so later code does not keep collecting.
          Commands.LiveLog = new List<string>();
          Commands.SyncDrawingLayers(token.db, projectSettings);
          sb.AppendLine(StringTable.CachedString17775() + (Commands.LiveLog.Count == 0 ? StringTable.CachedString17716() : string.Join(StringTable.FieldSeparator(), Commands.LiveLog)));
          Commands.LiveLog = null;
          stopwatch.Restart();
          // Rebuilt after placement, the line change and the layer sync, so that the applied
          // actions reflect the modified drawing rather than the first snapshot.
          items = Commands.BuildItems(token.db, projectSettings);
          sb.AppendLine($"{StringTable.CachedString17776()}{items.Count}{StringTable.CachedString17719()}{stopwatch.ElapsedMilliseconds}{StringTable.MillisecondsSuffix()}");
          foreach (ReportItem item in items) {
            sb.AppendLine($"{StringTable.RowPrefix()}{(item.Checked ? StringTable.CheckedMark() : StringTable.GetString53())}{StringTable.MarkSeparator()}{item.Group}{StringTable.FieldSeparator()}{item.Key}{StringTable.FieldSeparator()}{item.State}{StringTable.FieldSeparator()}{item.Title}{StringTable.GetString313()}{item.Where}{StringTable.FieldSeparator()}{item.Status}");
          }
          List<Ui.UpdateReport> reports = new List<Ui.UpdateReport>();
          List<string> warnings = new List<string>();
          stopwatch.Restart();
          // Items with FirstOrderPrefix keys get rank 0 and run before all others. OrderBy is
          // stable, so items keep their BuildItems order within each rank.
          foreach (ReportItem item in items.Where(ActionableFilter ?? (ActionableFilter = new Func<ReportItem, bool>(Instance.IsActionable))).OrderBy(SortRankSelector ?? (SortRankSelector = new Func<ReportItem, int>(Instance.GetSortRank)))) {
            // A failing item is logged with its key, and the loop moves on to the remaining items.
            try { item.Apply(token.db, projectSettings, reports, warnings); }
            catch (System.Exception ex) { sb.AppendLine($"{StringTable.CachedString17777()}{item.Key}{StringTable.ErrorSeparator()}{ex}"); }
          }
          sb.AppendLine($"{StringTable.CachedString17778()}{stopwatch.ElapsedMilliseconds}{StringTable.CachedString17779()}{(warnings.Count == 0 ? StringTable.NoneText() : string.Join(StringTable.FieldSeparator(), warnings))}");
          // Each report collected by the Apply calls is appended after the timing and warnings
          // line.
          foreach (Ui.UpdateReport report in reports)
            sb.AppendLine(report.Text());
          // Emptied so that the second placement pass fills it from scratch for comparison with
          // placeBefore.
          writer.place.Clear();
          SpecLabelBuilder builder = new SpecLabelBuilder();
          builder.transaction = token.db.TransactionManager.StartTransaction();
          try
          {
            // FormatSpecRow reads indexes 0, 3 and 4, so every extra-works row needs at least five
            // cells or this line throws.
            List<string[]> excelRows = Commands.LoadExtraWorks(token.db, builder.transaction);
            builder.specs = Commands.GroupModelSpaceByKey(token.db, builder.transaction).Values.Where(SpecKeyFilter ?? (SpecKeyFilter = new Func<DocGroup, bool>(Instance.MatchesSpecKey))).ToList();
            sb.AppendLine($"{StringTable.CachedString17780()}{excelRows.Count}{StringTable.RowsHeaderSuffix()}" + string.Join(StringTable.ListSeparator(), excelRows.Select(SpecRowFormatter ?? (SpecRowFormatter = new Func<string[], string>(Instance.FormatSpecRow)))) + StringTable.CachedString17781() + string.Join(StringTable.ListSeparator(), excelRows.Select(new Func<string[], string>(builder.BuildSpecLabel))));
            // The second pass runs only PlaceAllGroups and no PlaceTableGroup calls. Keys with the
            // GetString10711 prefix can therefore be missing from placeBefore and are matched by
            // the nearest-entry search below.
            writer.PlaceAllGroups(builder.transaction, ref token);
            // BuildSummaryRow returns the key, so entries are listed in ordinal key order, which
            // gives the same order on every run.
            foreach (KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)> kvp in writer.place.OrderBy(PlaceKeySelector ?? (PlaceKeySelector = new Func<KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)>, string>(Instance.BuildSummaryRow)), StringComparer.Ordinal))
            {
              DistanceSorter sorter = new DistanceSorter();
              sorter.Anchor = kvp;
              string key = sorter.Anchor.Key;
              bool found = placeBefore.TryGetValue(key, out (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues) prev);
              // Only keys with the GetString10698 prefix look up a spec group, using the key
              // without its first five characters. The model-space grouping is rebuilt for each
              // entry.
              DocGroup specGroup = (key.StartsWith(StringTable.GetString10698(), StringComparison.Ordinal) ? Commands.GroupModelSpaceByKey(token.db, builder.transaction).GetValueOrDefault(key.Substring(5)) : null);
              // Without a spec group, the layers come from the placed-table scan. If the key is
              // absent there, the default tuple has a null Item2, and an empty id list is used.
              string ident = ((specGroup != null) ? Commands.JoinDistinctLayers(builder.transaction, specGroup.Parts.Concat(specGroup.Frames)) : Commands.JoinDistinctLayers(builder.transaction, Commands.ScanPlacedTables(token.db, builder.transaction).GetValueOrDefault(key.Substring(5)).Item2 ?? new List<ObjectId>()));
              if (!found)
              {
                // Candidates are limited to first-pass entries with the GetString10711 prefix,
                // ordered by sorter.DistanceFromAnchor. When there are none, FirstOrDefault
                // returns a default pair whose Key is null.
                var nearest = placeBefore.Where(PrefixedPlaceFilter ?? (PrefixedPlaceFilter = new Func<KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)>, bool>(Instance.EntryKey))).OrderBy(new Func<KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)>, double>(sorter.DistanceFromAnchor)).FirstOrDefault();
                if (nearest.Key != null)
                {
                  found = true;
                  prev = nearest.Value;
                  // The reported key then names both the new entry and the first-pass entry it was
                  // matched to.
                  key = key + StringTable.CachedString17782() + nearest.Key + StringTable.ClosingSuffix();
                }
              }
              // Rotations are reported in degrees, so π/2 prints as 90. The id check is true only
              // when counts match and every previous id is present: [a,b] against [b,a] gives
              // true, and [a] against [a,c] gives false.
              sb.AppendLine(found
                ? $"{StringTable.PlacePrefix()}{key}{StringTable.CachedString17784()}{sorter.Anchor.Value.Cen.DistanceTo(prev.Cen).ToString(StringTable.DistanceFormat())}{StringTable.CachedString17785()}{(sorter.Anchor.Value.Rot * 180.0 / Math.PI).ToString(StringTable.AngleFormat())}{StringTable.CachedString17786()}{(prev.Rot * 180.0 / Math.PI).ToString(StringTable.AngleFormat())}{StringTable.CachedString17787()}{prev.Ids.All(sorter.Anchor.Value.Ids.Contains) && prev.Ids.Count == sorter.Anchor.Value.Ids.Count}{StringTable.IssuesLabel()}{string.Join(StringTable.GetString149(), sorter.Anchor.Value.Issues)}{StringTable.CachedString17736()}{string.Join(StringTable.GetString149(), prev.Issues)}{StringTable.CachedString17788()}{ident}"
                : $"{StringTable.PlacePrefix()}{key}{StringTable.CachedString17783()}{string.Join(StringTable.GetString149(), sorter.Anchor.Value.Issues)}{StringTable.IdentLabel()}{ident}");
            }
            builder.transaction.Commit();
          }
          finally
          {
            if (builder.transaction != null)
              ((IDisposable)builder.transaction).Dispose();
          }
        }
      }
      catch (System.Exception ex) { sb.AppendLine(StringTable.ErrorPrefix() + ex); }
      // Output goes to the directory in the OutputDirEnvVar variable, or the temp folder if it is
      // unset. UTF8Encoding(true) writes a byte-order mark.
      System.IO.File.WriteAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable(StringTable.OutputDirEnvVar()) ?? System.IO.Path.GetTempPath(), StringTable.CachedString17789()), sb.ToString(), new UTF8Encoding(true));
    }

    internal bool IsNotErasedId(ObjectId id)
    {
      return !id.IsErased;
    }

    internal bool KeyStartsWithPrefix(ReportItem item)
    {
      return item.Key.StartsWith(StringTable.GetString10711(), StringComparison.Ordinal);
    }

    internal bool IsNotErased5(ObjectId id)
    {
      return !id.IsErased;
    }

    internal bool IsOfDxfClass(ObjectId id)
    {
      // Erased ids are rejected before the class check.
      return !id.IsErased && id.ObjectClass.DxfName == StringTable.TableDxfName();
    }

    internal bool IsActionable(ReportItem item)
    {
      // An item needs an Apply delegate. The AlwaysApplyKey item runs even when its Actionable
      // flag is false.
      return item.Apply != null && (item.Actionable || item.Key == StringTable.AlwaysApplyKey());
    }

    internal int GetSortRank(ReportItem item)
    {
      // Returns 0 for FirstOrderPrefix keys and 1 for all others, so ascending order puts those
      // keys first.
      return !item.Key.StartsWith(StringTable.FirstOrderPrefix(), StringComparison.Ordinal) ? 1 : 0;
    }

    internal bool MatchesSpecKey(DocGroup group)
    {
      // The group key is compared after StripHashSuffix, so keys differing only in that suffix all
      // match SpecKind.
      return Commands.StripHashSuffix(group.Key) == StringTable.SpecKind();
    }

    internal string FormatSpecRow(string[] row)
    {
      // Builds a short row label from the row's cells 0, 4 and 3, in that order.
      return $"{row[0]}{StringTable.SpecRowSeparator()}{row[4]}{StringTable.GetString53()}{row[3]}";
    }

    internal string BuildSummaryRow(KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)> entry)
    {
      return entry.Key;
    }

    internal bool EntryKey(KeyValuePair<string, (Point3d Cen, double Rot, List<ObjectId> Ids, List<string> Issues)> entry)
    {
      return entry.Key.StartsWith(StringTable.GetString10711(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Read-only counterpart of RunUpdate2's first stage. It writes the item list and the
    /// text-change counts to its own file under the same output directory rule.
    /// </summary>
    internal void CountTableEntities()
    {
      Database db = Commands.Doc.Database;
      StringBuilder sb = new StringBuilder();
      try
      {
        Stopwatch stopwatch = Stopwatch.StartNew();
        List<ReportItem> items = Commands.BuildItems(db, ProjectSettings.Load(db));
        sb.AppendLine($"{items.Count}{StringTable.CachedString17719()}{stopwatch.ElapsedMilliseconds}{StringTable.MillisecondsSuffix()}");
        foreach (ReportItem item in items) {
          sb.AppendLine($"{StringTable.RowPrefix()}{(item.Checked ? StringTable.CheckedMark() : StringTable.GetString53())}{StringTable.MarkSeparator()}{item.Group}{StringTable.FieldSeparator()}{item.Key}{StringTable.FieldSeparator()}{item.State}{StringTable.FieldSeparator()}{item.Title}{StringTable.GetString313()}{item.Where}{StringTable.FieldSeparator()}{item.Status}");
        }
        using (Transaction transaction = db.TransactionManager.StartTransaction())
        {
          int knownCount = 0;
          int changedCount = 0;
          // Walks every entity id in model space, opened for read inside this one transaction.
          foreach (ObjectId id in (BlockTableRecord)transaction.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
          {
            Nullable<bool> textChanged;
            // Entities for which HasTextChanged returns null are not counted at all. knownCount counts
            // entities with a known answer, and changedCount counts those whose text changed.
            if (!id.IsErased && (transaction.GetObject(id, OpenMode.ForRead) is Table || transaction.GetObject(id, OpenMode.ForRead) is MText || transaction.GetObject(id, OpenMode.ForRead) is BlockReference) && (textChanged = global::AcadTools.EntityTextHashing.HasTextChanged(transaction, transaction.GetObject(id, OpenMode.ForRead))).HasValue)
            {
              bool changed = textChanged.GetValueOrDefault();
              knownCount++;
              if (changed)
                changedCount++;
            }
          }
          // Two counts are reported: entities with a known text-change answer, and those among
          // them whose text changed.
          sb.AppendLine($"{StringTable.CachedString17790()}{knownCount}{StringTable.CachedString17791()}{changedCount}");
          transaction.Commit();
        }
      }
      catch (System.Exception ex) { sb.AppendLine(StringTable.ErrorPrefix() + ex); }
      System.IO.File.WriteAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable(StringTable.OutputDirEnvVar()) ?? System.IO.Path.GetTempPath(), StringTable.CachedString17792()), sb.ToString(), new UTF8Encoding(true));
    }
  }
}
