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
   internal const int Return = 1, Keep = 2;

   // стёртые полилинии траншей, ждущие обработки, с ключом (db, id)
   private static readonly System.Collections.Generic.List<(Database db, ObjectId id)>
      Pending = new();

   public const string Title = "Стёрта траншея с кабелями";
   internal static void TrackPendingObject(Database e, DBObject f, bool g)
   {
      // полилиния слоя траншей: стёртая встаёт в очередь, восстановленная из неё снимается
      try
      {
         // Only polylines on the trench layer are tracked, and the layer name is compared
         // case-insensitively. Any exception is swallowed so that tracking never breaks the
         // caller.
         if (f is Polyline ob && string.Equals(ob.Layer, StringTable.agj(), System.StringComparison.OrdinalIgnoreCase))
         {
            // Duplicate erase notifications for the same (db, id) pair add only one entry.
            if (g) { if (!Pending.Exists(p => p.db == e && p.id == f.ObjectId)) Pending.Add((e, f.ObjectId)); }
            else Pending.RemoveAll(p => p.db == e && p.id == f.ObjectId);
         }
      }
      catch
      {
      }
   }

   /// <summary>
   /// Забирает из очереди стёртые траншеи этого чертежа
   /// </summary>
   internal static System.Collections.Generic.List<ObjectId> TakePendingIds(Database e)
   {
      // Entries for other databases stay queued. Entries for this one are removed even if
      // processing them later fails.
      System.Collections.Generic.List<ObjectId> ids = Pending.Where(p => p.db == e).Select(p => p.id).ToList();
      Pending.RemoveAll(p => p.db == e);
      return ids;
   }

   // данные траншеи из её словаря расширения; объект читается и стёртым
   private static System.Collections.Generic.Dictionary<string, string> ReadStoredData(Transaction e, ObjectId f)
   {
      // Passing openErased true lets this read the data of a trench that is already erased. It
      // returns null when the extension dictionary or its record is missing.
      DBObject dBObject = e.GetObject(f, OpenMode.ForRead, true);
      if (dBObject.ExtensionDictionary.IsNull) return null;
      DBDictionary dBDictionary = (DBDictionary)e.GetObject(dBObject.ExtensionDictionary, OpenMode.ForRead, true);
      if (!dBDictionary.Contains(StringTable.Qu())) return null;
      Xrecord xrecord = e.GetObject(dBDictionary.GetAt(StringTable.Qu()), OpenMode.ForRead, true) as Xrecord;
      if (xrecord == null) return null;
      return NzStore.Parse(xrecord);
   }
   public static string Text(string name, System.Collections.Generic.IReadOnlyList<string> lines)
   {
      // The singular or plural wording is chosen by whether there is exactly one cable line.
      return $"{StringTable.Cyt()}{name}{StringTable.CyU()}{((lines.Count == 1) ? StringTable.Cjb() : StringTable.BaF())}{StringTable.GetString53()}{string.Join(StringTable.GetString223(), lines)}{StringTable.DX()}"
         + StringTable.Cyu() + App.Num(0.5, StringTable.eW()) + StringTable.CyV();
   }

   /// <summary>
   /// Кнопки подтверждения; без выбора — Return
   /// </summary>
   public static System.Collections.Generic.List<(string Label, int Icon)> Actions =>
   [(StringTable.Cyv(), Return), (StringTable.CyW(), Keep)];
   internal static int AskRestore(string e, string f)
   {
      // Closing the dialog without a choice counts as Return, so the trench is restored.
      return Ui.Dialogs.Buttons(e, f, Actions) ?? Return;
   }

   /// <summary>
   /// Для каждой стёртой траншеи с кабелями — подтверждение; Return возвращает траншею,
   /// иначе стирание пишется в журнал, а метки и надписи переносятся на кабели. Возвращает строки сообщений
   /// </summary>
   internal static System.Collections.Generic.List<string> RestoreErasedTrenches(
      Database e, ProjectSettings f, System.Collections.Generic.IEnumerable<ObjectId> g, System.Func<string, string, int> h)
   {
      List<string> list = new List<string>();
      foreach (ObjectId item in g)
      {
         if (!item.IsNull && item.IsErased)
         {
            string prefsDir;
            // Takes the handle while the trench is erased. It names the trench in the log and
            // matches marks and labels to it.
            string handle = CableLayout.HandleOf(item);
            System.Collections.Generic.List<string> nums;
            using (Transaction transaction = e.TransactionManager.StartTransaction())
            {
               System.Collections.Generic.Dictionary<string, string> dictionary = ReadStoredData(transaction, item);
               // Skips the trench when it has no stored data or is not the expected kind. The
               // transaction is still committed before moving on.
               if (dictionary?.GetValueOrDefault(StringTable.Nw()) != StringTable.Bzr()) { transaction.Commit(); continue; }
               prefsDir = dictionary.GetValueOrDefault(StringTable.lm()) ?? StringTable.GetString30();
               // Keeps only cables that still resolve and are not erased, and sorts their names in
               // natural order. For example, 2 comes before 10.
               nums = (dictionary.GetValueOrDefault(StringTable.Cpp()) ?? StringTable.GetString30()).Split(',',
                  StringSplitOptions.RemoveEmptyEntries).Select(s => CableLayout.HandleToId(e, s)).Where(i => !i.IsNull && !i.IsErased)
                  .Select(i => CableLayout.ReadLine(transaction, i)?.Name).Where(n => n != null).OrderBy(n => n, NaturalComparer.Instance).ToList();
               transaction.Commit();
            }
            // A trench with no live cables left is neither asked about nor logged.
            if (nums.Count == 0) continue;
            if (h(StringTable.Cyw(), Text(prefsDir, nums)) == Return)
            {
               // траншея возвращается из стёртых
               using (Transaction transaction2 = e.TransactionManager.StartTransaction())
               {
                  // Passing false to Erase un-erases the object. The object must be opened with
                  // openErased true, or the erased trench could not be opened.
                  transaction2.GetObject(item, OpenMode.ForWrite, true).Erase(false);
                  transaction2.Commit();
                  list.Add($"{StringTable.TY()}{prefsDir}{StringTable.CyX()}{string.Join(StringTable.GetString223(), nums)}{StringTable.dd()}");
               }
               continue;
            }
            // The log record is written before RebindMarks moves the marks. The record must
            // capture each mark's trench binding while it still points at this handle.
            using (Transaction transaction3 = e.TransactionManager.StartTransaction())
            {
               // The record and the rebinding share one transaction, so either both are saved or
               // neither is.
               WriteErasedRecord(e, transaction3, handle, prefsDir, nums, f);
               RebindMarks(e, transaction3, item, handle);
               transaction3.Commit();
            }
            list.Add($"{StringTable.TY()}{prefsDir}{StringTable.Cyx()}{string.Join(StringTable.GetString223(), nums)}{StringTable.CyY()}");
         }
      }
      return list;
   }
   // запись стёртой траншеи в журнал именованного словаря; дозапись — в конец
   private static void WriteErasedRecord(Database e, Transaction f, string g, string h, System.Collections.Generic.List<string> i, ProjectSettings j)
   {
      // в записи — метки траншеи и её MText-надписи с положением и поворотом
      System.Collections.Generic.IEnumerable<string> enumerable =
         CableLayout.ReadTkMarks(e, f).Where(d => d.TrenchId == g).Select(d => $"{d.Number.ToString(CultureInfo.InvariantCulture)}{StringTable.alZ()}{d.X.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}{StringTable.eu()}{d.Y.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}");
      System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
      foreach (ObjectId item in (BlockTableRecord)f.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(e), OpenMode.ForRead))
      {
         // Only live model-space MText is checked, with a cheap DXF-name filter before the object
         // is opened.
         if (!item.IsErased && !(item.ObjectClass.DxfName != StringTable.awb()) && f.GetObject(item, OpenMode.ForRead) is MText mText)
         {
            System.Collections.Generic.Dictionary<string, string> dictionary = NzStore.Read(f, mText);
            if (dictionary?.GetValueOrDefault(StringTable.Nw()) != StringTable.aPj()) continue;
            // A label belongs to this trench when its binding value starts with the handle
            // followed by the separator.
            if (!(dictionary.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30()).StartsWith(g + StringTable.eu(), StringComparison.Ordinal)) continue;
            list.Add($"{mText.Text.Trim()}{StringTable.alZ()}{mText.Location.X.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}{StringTable.eu()}{mText.Location.Y.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}{StringTable.eu()}{mText.Rotation.ToString(StringTable.Qm(), CultureInfo.InvariantCulture)}");
         }
      }
      // The entry joins the time, the handle, the trench name, the cable names, the marks and the
      // labels with fixed separators. Numbers use the invariant culture so the text reads the same
      // on any locale.
      string value = string.Join(StringTable.GetString150(), [DateTime.Now.ToString(StringTable.GetString198(), CultureInfo.InvariantCulture), g, h, string.Join(StringTable.GetString149(), i), $"{StringTable.Cyy()}{string.Join(StringTable.GetString149(), enumerable)}", $"{StringTable.CyZ()}{string.Join(StringTable.GetString149(), list)}"]);
      DBDictionary dBDictionary = (DBDictionary)f.GetObject(e.NamedObjectsDictionaryId, OpenMode.ForRead);
      using ResultBuffer resultBuffer = new ResultBuffer();
      // из прежнего журнала остаются последние 49 записей
      if (dBDictionary.Contains(StringTable.Cyz()) && f.GetObject(dBDictionary.GetAt(StringTable.Cyz()), OpenMode.ForRead) is Xrecord xrecord)
      {
         using (ResultBuffer resultBuffer2 = xrecord.Data)
         {
            TypedValue[] array = resultBuffer2?.AsArray() ?? [];
            // Keeps at most 49 old entries, so with the new one the log holds 50. For example, 60
            // stored entries give Skip(11), and entries 12 to 60 are kept.
            foreach (TypedValue item in array.Skip(System.Math.Max(0, array.Length - 49)))
            {
               resultBuffer.Add(item);
            }
         }
      }
      resultBuffer.Add(new TypedValue(1, value));
      // The existing record is overwritten in place. Otherwise the named dictionary is upgraded to
      // write and a new Xrecord is registered in this transaction.
      if (dBDictionary.Contains(StringTable.Cyz()))
      {
         ((Xrecord)f.GetObject(dBDictionary.GetAt(StringTable.Cyz()), OpenMode.ForWrite)).Data = resultBuffer;
         return;
      }
      ((DBObject)dBDictionary).UpgradeOpen();
      Xrecord xrecord2 = new Xrecord
      {
         Data = resultBuffer
      };
      dBDictionary.SetAt(StringTable.Cyz(), xrecord2);
      f.AddNewlyCreatedDBObject(xrecord2, true);
   }
   private static void RebindMarks(Database e, Transaction f, ObjectId g, string h)
   {
      // метки стёртой траншеи переходят на ближайшую живую полилинию её кабелей
      System.Collections.Generic.List<(ObjectId, Polyline)> lines = (ReadStoredData(f, g)?.GetValueOrDefault(StringTable.Cpp()) ?? StringTable.GetString30()).Split(',', StringSplitOptions.RemoveEmptyEntries)
         .Select(i => CableLayout.HandleToId(e, i)).Where(i => !i.IsNull && !i.IsErased && f.GetObject(i, OpenMode.ForRead) is Polyline).Select(i => (i, (Polyline)f.GetObject(i, OpenMode.ForRead))).ToList();
      if (lines.Count == 0) return;
      // Tolerance of half a meter in drawing units. With MetersPerUnit 0.001, tol is 500 units.
      // When the setting is absent, one unit counts as one meter.
      double tol = 0.5 / (ProjectSettings.Load(e).MetersPerUnit ?? 1.0);
      System.Collections.Generic.List<CableLayout.ExistingTkMark> fib = CableLayout.ReadTkMarks(e, f);
      bool flag = false;
      foreach (CableLayout.ExistingTkMark item in fib.Where(d => d.TrenchId == h))
      {
         ObjectId? objectId = NearestPl(item.X, item.Y);
         if (objectId.HasValue)
         {
            ObjectId value = objectId.Value;
            // The mark is rebound to the cable line's handle, and its slot resets to 0.
            item.TrenchId = StringTable.Cfi() + CableLayout.HandleOf(value);
            item.Slot = 0;
            flag = true;
         }
      }
      // Pin records are rewritten only when at least one mark was moved.
      if (flag)
      {
         CableLayout.WritePinRecords(e, f, fib);
      }
      // MText-надписи траншеи привязываются к ближайшей живой полилинии по позиции из Xdata, Xdata перезаписывается
      double metersPerUnit = ProjectSettings.Load(e).MetersPerUnit ?? 1.0;
      foreach (ObjectId item2 in (BlockTableRecord)f.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(e), OpenMode.ForRead))
      {
         if (!item2.IsErased && !(item2.ObjectClass.DxfName != StringTable.awb()) && f.GetObject(item2, OpenMode.ForRead) is MText mText)
         {
            System.Collections.Generic.Dictionary<string, string> dictionary = NzStore.Read(f, mText);
            string text = dictionary?.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30();
            if (dictionary?.GetValueOrDefault(StringTable.Nw()) != StringTable.aPj() || !text.StartsWith(string.Concat(h, StringTable.eu()), StringComparison.Ordinal)) continue;
            // Rebinding needs exactly three fields: the owner, then X and Y. A label that fails to
            // parse is left unchanged.
            string[] array = text.Split(';');
            if (array.Length == 3 && double.TryParse(array[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double num) && double.TryParse(array[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double num2))
            {
               // Positions in the label's Xdata are stored in meters, so they are divided by
               // MetersPerUnit to get drawing coordinates before the search.
               ObjectId? objectId = NearestPl(num / metersPerUnit, num2 / metersPerUnit);
               if (objectId.HasValue)
               {
                  ObjectId value = objectId.Value;
                  // Two keys are dropped before writing, and the binding is rebuilt with the new
                  // handle while the original coordinate text is kept.
                  dictionary.Remove(StringTable.WR());
                  dictionary.Remove(StringTable.Nw());
                  dictionary[StringTable.GetString191()] = $"{StringTable.Cfi()}{CableLayout.HandleOf(value)}{StringTable.eu()}{array[1]}{StringTable.eu()}{array[2]}";
                  NzStore.Write(f, mText, StringTable.aPj(), dictionary, value);
               }
            }
         }
      }
      // Returns the nearest cable polyline within tol of the point, measured in the plane of that
      // polyline's elevation. If none is that close, it returns null and the mark or label stays
      // bound to the erased trench. A tuple's default ObjectId is null, so an empty match falls
      // through to null.
      ObjectId? NearestPl(double px, double py)
      {
         (ObjectId objectId, double distance) valueTuple = (from c in lines
                                                            select (objectId: c.Item1, distance: c.Item2.GetClosestPointTo(new Point3d(px, py, c.Item2.Elevation), false).DistanceTo(new Point3d(px, py, c.Item2.Elevation))) into c
                                                            where c.distance <= tol
                                                            orderby c.distance
                                                            select c).FirstOrDefault();
         if (!valueTuple.objectId.IsNull)
         {
            return valueTuple.objectId;
         }
         return null;
      }
   }
   internal static System.Collections.Generic.List<string> ReadTrenchLog(Database e, Transaction f)
   {
      DBDictionary dBDictionary = (DBDictionary)f.GetObject(e.NamedObjectsDictionaryId, OpenMode.ForRead);
      if (dBDictionary.Contains(StringTable.Cyz()) && f.GetObject(dBDictionary.GetAt(StringTable.Cyz()), OpenMode.ForRead) is Xrecord xrecord)
      {
         using ResultBuffer resultBuffer = xrecord.Data;
         // Only string entries are returned. Entries of other types are ignored.
         return (from s in (resultBuffer?.AsArray() ?? [])
                 select s.Value as string into s
                 where s != null
                 select s).ToList();
      }
      // When there is no log yet, an empty list is returned instead of null.
      return new System.Collections.Generic.List<string>();
   }
}
