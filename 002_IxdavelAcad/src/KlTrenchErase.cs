/*
 * Queues erased and unerased trench polylines for each database, then handles each queued erased
 * trench that stored cable references by asking the user whether to bring it back. A returned
 * trench is unerased. Otherwise a line describing the trench, its cables, marks and MText labels
 * is appended to an Xrecord log in the named objects dictionary, and those marks and labels are
 * rebound to the nearest live cable polyline. TrackPendingObject fills the static Pending list,
 * which is shared across every open database and keyed by the (db, id) pair. TakePendingIds drains
 * it for one database, RestoreErasedTrenches consumes the ids, and ReadTrenchLog reads the log
 * back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Spec;
namespace Ixdavel.Acad;

/// восстановление стёртой траншеи с кабелями: подтвердить возврат или записать стирание в журнал
public static class KlTrenchErase
{
   internal const string SnapDict = "IXDAVEL_TRENCH_ERASED";
   /// <summary>
   /// result codes of the confirmation dialog; Actions pairs them with button labels and
   /// RestoreErasedTrenches restores only on Return
   /// </summary>
   internal const int Return = 1, Keep = 2;

   // стёртые полилинии траншей, ждущие обработки, с ключом (db, id)
   private static readonly System.Collections.Generic.List<(Database db, ObjectId id)>
      Pending = new();

   public const string Title = "Стёрта траншея с кабелями";
   /// <summary>
   /// a repeated erase notification for the same object queues it once, and an unerase removes it,
   /// so an erase undone before processing is never handled
   /// </summary>
   internal static void TrackPendingObject(Database db, DBObject obj, bool erased)
   {
      // полилиния слоя траншей: стёртая встаёт в очередь, восстановленная из неё снимается
      try
      {
         // the layer match ignores case
         if (obj is Polyline pl && string.Equals(pl.Layer, StringTable.agj(), System.StringComparison.OrdinalIgnoreCase))
         {
            if (erased) { if (!Pending.Exists(p => p.db == db && p.id == obj.ObjectId)) Pending.Add((db, obj.ObjectId)); }
            else Pending.RemoveAll(p => p.db == db && p.id == obj.ObjectId);
         }
      }
      catch
      {
      }
   }

   /// <summary>
   /// Забирает из очереди стёртые траншеи этого чертежа
   /// </summary>
   internal static System.Collections.Generic.List<ObjectId> TakePendingIds(Database db)
   {
      // entries keep queue order; entries of other databases stay queued, and a second call for
      // the same db returns an empty list
      System.Collections.Generic.List<ObjectId> ids = Pending.Where(p => p.db == db).Select(p => p.id).ToList();
      Pending.RemoveAll(p => p.db == db);
      return ids;
   }

   // данные траншеи из её словаря расширения; объект читается и стёртым
   private static System.Collections.Generic.Dictionary<string, string> ReadStoredData(Transaction tr, ObjectId id)
   {
      // the third argument true lets the erased trench be opened; a missing extension dictionary,
      // missing key or non-Xrecord entry gives null, which callers treat as no data
      DBObject dBObject = tr.GetObject(id, OpenMode.ForRead, true);
      if (dBObject.ExtensionDictionary.IsNull) return null;
      DBDictionary extDict = (DBDictionary)tr.GetObject(dBObject.ExtensionDictionary, OpenMode.ForRead, true);
      if (!extDict.Contains(StringTable.Qu())) return null;
      Xrecord xrecord = tr.GetObject(extDict.GetAt(StringTable.Qu()), OpenMode.ForRead, true) as Xrecord;
      if (xrecord == null) return null;
      return NzStore.Parse(xrecord);
   }
   /// <summary>
   /// builds the dialog body from the trench name and the joined cable names; the word after the
   /// name depends on whether exactly one cable is listed
   /// </summary>
   public static string Text(string name, System.Collections.Generic.IReadOnlyList<string> lines)
   {
      return $"{StringTable.Cyt()}{name}{StringTable.CyU()}{((lines.Count == 1) ? StringTable.Cjb() : StringTable.BaF())}{StringTable.GetString53()}{string.Join(StringTable.GetString223(), lines)}{StringTable.DX()}"
         + StringTable.Cyu() + App.Num(0.5, StringTable.eW()) + StringTable.CyV();
   }

   /// <summary>
   /// Кнопки подтверждения; без выбора — Return
   /// </summary>
   public static System.Collections.Generic.List<(string Label, int Icon)> Actions =>
   [(StringTable.Cyv(), Return), (StringTable.CyW(), Keep)];
   /// <summary>
   /// matches the ask delegate of RestoreErasedTrenches; a dialog closed without a choice yields
   /// null, which becomes Return, so dismissing restores the trench
   /// </summary>
   internal static int AskRestore(string title, string text)
   {
      return Ui.Dialogs.Buttons(title, text, Actions) ?? Return;
   }

   /// <summary>
   /// Для каждой стёртой траншеи с кабелями — подтверждение; Return возвращает траншею,
   /// иначе стирание пишется в журнал, а метки и надписи переносятся на кабели. Возвращает строки сообщений
   /// </summary>
   internal static System.Collections.Generic.List<string> RestoreErasedTrenches(
      Database db, ProjectSettings settings, System.Collections.Generic.IEnumerable<ObjectId> ids, System.Func<string, string, int> ask)
   {
      List<string> messages = new List<string>();
      foreach (ObjectId trenchId in ids)
      {
         // ids no longer erased, for example restored after they were queued, are skipped without
         // a message
         if (!trenchId.IsNull && trenchId.IsErased)
         {
            string trenchName;
            // the handle is the key that marks and labels use to refer to this trench
            string handle = CableLayout.HandleOf(trenchId);
            System.Collections.Generic.List<string> cableNames;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
               System.Collections.Generic.Dictionary<string, string> dictionary = ReadStoredData(tr, trenchId);
               // a trench without stored data, or whose Nw field differs from Bzr, is skipped
               // silently
               if (dictionary?.GetValueOrDefault(StringTable.Nw()) != StringTable.Bzr()) { tr.Commit(); continue; }
               trenchName = dictionary.GetValueOrDefault(StringTable.lm()) ?? StringTable.GetString30();
               // stored cable handles are comma-separated; handles that don't resolve, point to
               // erased objects or give no name are dropped, and names sort naturally, e.g. K2
               // before K10
               cableNames = (dictionary.GetValueOrDefault(StringTable.Cpp()) ?? StringTable.GetString30()).Split(',',
                  StringSplitOptions.RemoveEmptyEntries).Select(s => CableLayout.HandleToId(db, s)).Where(i => !i.IsNull && !i.IsErased)
                  .Select(i => CableLayout.ReadLine(tr, i)?.Name).Where(n => n != null).OrderBy(n => n, NaturalComparer.Instance).ToList();
               tr.Commit();
            }
            // with no live named cable left the trench stays erased with no prompt, log entry or
            // message
            if (cableNames.Count == 0) continue;
            if (ask(StringTable.Cyw(), Text(trenchName, cableNames)) == Return)
            {
               // траншея возвращается из стёртых
               using (Transaction tr = db.TransactionManager.StartTransaction())
               {
                  // Erase(false) unerases the object, which is why it is opened with openErased
                  // true
                  tr.GetObject(trenchId, OpenMode.ForWrite, true).Erase(false);
                  tr.Commit();
                  messages.Add($"{StringTable.TY()}{trenchName}{StringTable.CyX()}{string.Join(StringTable.GetString223(), cableNames)}{StringTable.dd()}");
               }
               continue;
            }
            // any answer other than Return logs and rebinds in one transaction. The log runs first
            // because it collects marks still bound to the old handle, which RebindMarks then
            // rewrites
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
               WriteErasedRecord(db, tr, handle, trenchName, cableNames, settings);
               RebindMarks(db, tr, trenchId, handle);
               tr.Commit();
            }
            messages.Add($"{StringTable.TY()}{trenchName}{StringTable.Cyx()}{string.Join(StringTable.GetString223(), cableNames)}{StringTable.CyY()}");
         }
      }
      return messages;
   }
   // запись стёртой траншеи в журнал именованного словаря; дозапись — в конец
   private static void WriteErasedRecord(Database db, Transaction tr, string handle, string trenchName, System.Collections.Generic.List<string> cableNames, ProjectSettings settings)
   {
      // в записи — метки траншеи и её MText-надписи с положением и поворотом
      System.Collections.Generic.IEnumerable<string> markTexts =
         CableLayout.ReadTkMarks(db, tr).Where(d => d.TrenchId == handle).Select(d => $"{d.Number.ToString(CultureInfo.InvariantCulture)}{StringTable.alZ()}{d.X.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}{StringTable.eu()}{d.Y.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}");
      System.Collections.Generic.List<string> labelTexts = new System.Collections.Generic.List<string>();
      // each MText in model space whose binding starts with the trench handle is recorded with its
      // text, position and rotation
      foreach (ObjectId entityId in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
      {
         // the DXF class name is checked on the ObjectId before the object is opened
         if (!entityId.IsErased && !(entityId.ObjectClass.DxfName != StringTable.awb()) && tr.GetObject(entityId, OpenMode.ForRead) is MText mText)
         {
            System.Collections.Generic.Dictionary<string, string> dictionary = NzStore.Read(tr, mText);
            if (dictionary?.GetValueOrDefault(StringTable.Nw()) != StringTable.aPj()) continue;
            if (!(dictionary.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30()).StartsWith(handle + StringTable.eu(), StringComparison.Ordinal)) continue;
            labelTexts.Add($"{mText.Text.Trim()}{StringTable.alZ()}{mText.Location.X.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}{StringTable.eu()}{mText.Location.Y.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}{StringTable.eu()}{mText.Rotation.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}");
         }
      }
      // entry fields are timestamp, handle, trench name, cables, then marks and labels, each list
      // behind its own prefix
      string entry = string.Join(StringTable.GetString150(), [DateTime.Now.ToString(StringTable.GetString198(), CultureInfo.InvariantCulture), handle, trenchName, string.Join(StringTable.GetString149(), cableNames), $"{StringTable.Cyy()}{string.Join(StringTable.GetString149(), markTexts)}", $"{StringTable.CyZ()}{string.Join(StringTable.GetString149(), labelTexts)}"]);
      // opened for read; it is upgraded only when a new log record has to be added
      DBDictionary namedDict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
      using ResultBuffer resultBuffer = new ResultBuffer();
      // из прежнего журнала остаются последние 49 записей
      if (namedDict.Contains(StringTable.Cyz()) && tr.GetObject(namedDict.GetAt(StringTable.Cyz()), OpenMode.ForRead) is Xrecord xrecord)
      {
         using (ResultBuffer oldData = xrecord.Data)
         {
            TypedValue[] oldEntries = oldData?.AsArray() ?? [];
            // keeps the newest 49 old entries, so with 60 old entries 11 are skipped and the new
            // one makes 50; with 10 old entries Max gives 0 and all are kept
            foreach (TypedValue oldEntry in oldEntries.Skip(System.Math.Max(0, oldEntries.Length - 49)))
            {
               resultBuffer.Add(oldEntry);
            }
         }
      }
      // group code 1 stores the entry as a text string
      resultBuffer.Add(new TypedValue(1, entry));
      if (namedDict.Contains(StringTable.Cyz()))
      {
         ((Xrecord)tr.GetObject(namedDict.GetAt(StringTable.Cyz()), OpenMode.ForWrite)).Data = resultBuffer;
         return;
      }
        namedDict.UpgradeOpen();
      Xrecord logRecord = new Xrecord
      {
         Data = resultBuffer
      };
      namedDict.SetAt(StringTable.Cyz(), logRecord);
      tr.AddNewlyCreatedDBObject(logRecord, true);
   }
   /// <summary>
   /// rereads the cable handles from the erased trench and keeps only live polylines as rebinding
   /// targets
   /// </summary>
   private static void RebindMarks(Database db, Transaction tr, ObjectId trenchId, string handle)
   {
      // метки стёртой траншеи переходят на ближайшую живую полилинию её кабелей
      System.Collections.Generic.List<(ObjectId, Polyline)> lines = (ReadStoredData(tr, trenchId)?.GetValueOrDefault(StringTable.Cpp()) ?? StringTable.GetString30()).Split(',', StringSplitOptions.RemoveEmptyEntries)
         .Select(i => CableLayout.HandleToId(db, i)).Where(i => !i.IsNull && !i.IsErased && tr.GetObject(i, OpenMode.ForRead) is Polyline).Select(i => (i, (Polyline)tr.GetObject(i, OpenMode.ForRead))).ToList();
      // with no target, marks and labels stay bound to the erased trench's handle
      if (lines.Count == 0) return;
      // 0.5 m expressed in drawing units: MetersPerUnit 0.001 gives 500 units, and a missing
      // setting gives 0.5
      double tol = 0.5 / (ProjectSettings.Load(db).MetersPerUnit ?? 1.0);
      System.Collections.Generic.List<CableLayout.ExistingTkMark> marks = CableLayout.ReadTkMarks(db, tr);
      bool anyMoved = false;
      foreach (CableLayout.ExistingTkMark mark in marks.Where(d => d.TrenchId == handle))
      {
         // a mark with no polyline within tol keeps its old binding
         ObjectId? nearestLine = NearestPl(mark.X, mark.Y);
         if (nearestLine.HasValue)
         {
            ObjectId lineId = nearestLine.Value;
            // the new binding is the Cfi prefix plus the polyline handle, and Slot restarts at 0
            mark.TrenchId = StringTable.Cfi() + CableLayout.HandleOf(lineId);
            mark.Slot = 0;
            anyMoved = true;
         }
      }
      if (anyMoved)
      {
         // the whole list is written back, including marks of other trenches, and only when at
         // least one mark moved
         CableLayout.WritePinRecords(db, tr, marks);
      }
      // MText-надписи траншеи привязываются к ближайшей живой полилинии по позиции из Xdata, Xdata перезаписывается
      double metersPerUnit = ProjectSettings.Load(db).MetersPerUnit ?? 1.0;
      foreach (ObjectId entityId in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
      {
         if (!entityId.IsErased && !(entityId.ObjectClass.DxfName != StringTable.awb()) && tr.GetObject(entityId, OpenMode.ForRead) is MText mText)
         {
            System.Collections.Generic.Dictionary<string, string> dictionary = NzStore.Read(tr, mText);
            string binding = dictionary?.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30();
            if (dictionary?.GetValueOrDefault(StringTable.Nw()) != StringTable.aPj() || !binding.StartsWith(string.Concat(handle, StringTable.eu()), StringComparison.Ordinal)) continue;
            // the binding must split into exactly three parts with numeric second and third parts,
            // the position in metres. Dividing by metersPerUnit gives drawing units, e.g. 12.5 m
            // at 0.001 gives 12500
            string[] fields = binding.Split(';');
            if (fields.Length == 3 && double.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double xM) && double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double yM))
            {
               ObjectId? nearestLine = NearestPl(xM / metersPerUnit, yM / metersPerUnit);
               if (nearestLine.HasValue)
               {
                  ObjectId lineId = nearestLine.Value;
                  // WR and Nw are removed so the label is stored afresh under type aPj, with the
                  // new handle and the original coordinate strings
                  dictionary.Remove(StringTable.WR());
                  dictionary.Remove(StringTable.Nw());
                  dictionary[StringTable.GetString191()] = $"{StringTable.Cfi()}{CableLayout.HandleOf(lineId)}{StringTable.eu()}{fields[1]}{StringTable.eu()}{fields[2]}";
                  NzStore.Write(tr, mText, StringTable.aPj(), dictionary, lineId);
               }
            }
         }
      }
      // distance is measured in the plane of each polyline's elevation, and extend false keeps the
      // closest point on the polyline. The nearest candidate within tol wins, and an empty set
      // gives a default tuple whose null id returns null
      ObjectId? NearestPl(double px, double py)
      {
         (ObjectId objectId, double distance) best = (from c in lines
                                                      select (objectId: c.Item1, distance: c.Item2.GetClosestPointTo(new Point3d(px, py, c.Item2.Elevation), false).DistanceTo(new Point3d(px, py, c.Item2.Elevation))) into c
                                                      where c.distance <= tol
                                                      orderby c.distance
                                                      select c).FirstOrDefault();
         if (!best.objectId.IsNull)
         {
            return best.objectId;
         }
         return null;
      }
   }
   /// <summary>
   /// returns the log's string values in stored order, oldest first, skipping non-string values;
   /// with no log record the list is empty
   /// </summary>
   internal static System.Collections.Generic.List<string> ReadTrenchLog(Database db, Transaction tr)
   {
      DBDictionary namedDict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
      if (namedDict.Contains(StringTable.Cyz()) && tr.GetObject(namedDict.GetAt(StringTable.Cyz()), OpenMode.ForRead) is Xrecord xrecord)
      {
         using ResultBuffer resultBuffer = xrecord.Data;
         return (from s in (resultBuffer?.AsArray() ?? [])
                 select s.Value as string into s
                 where s != null
                 select s).ToList();
      }
      return new System.Collections.Generic.List<string>();
   }
}
