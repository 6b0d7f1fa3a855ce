using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Kl;

#pragma warning disable CA1416

namespace Ixdavel.Acad;

/// <summary>Команды плагина: расчёты из чертежа + отрисовка схемы в модели.</summary>
public partial class Commands
{
    /// <summary>Уклон траншеи: m = tg(β); задан явно → угол из тангенса.</summary>
    internal static void SetSlope(TrenchSection section, double slope)
    {
        section.SlopeM = slope;
        // A slope of zero or less gives 0°. m = 1 gives 45°, and m = 0.5 gives about 26.57°.
        section.SlopeDeg = slope <= 0 ? 0 : Math.Atan(slope) * 180.0 / Math.PI;
    }

    /// <summary>Середина между первыми двумя вершинами полилинии.</summary>
    internal static Point2d GetPolylineMidpoint(Polyline polyline) => new((polyline.GetPoint2dAt(0).X + polyline.GetPoint2dAt(1).X) / 2.0, (polyline.GetPoint2dAt(0).Y + polyline.GetPoint2dAt(1).Y) / 2.0);

    /// <summary>Сколько записей второго отчёта не совпадает с первым.</summary>
    internal static int CountMatchingReportEntries((Dictionary<string, string> Cables, int, int) first, (Dictionary<string, string> Cables, int, int) second)
        => second.Item1.Count(_ => !(first.Cables.TryGetValue(_.Key, out string? value) && value == _.Value));

    private static List<(ObjectId Id, string Text, Point3d Location, double Angle, string Sub)> FindTaggedTexts(ref DatabaseHolderIp holder)
    {
        var found = new List<(ObjectId, string, Point3d, double, string)>();
        using (Transaction tr = holder.Database2.TransactionManager.StartTransaction())
        {
            // Scans model space only. The DXF name is checked before opening an object, so other
            // entities are never opened.
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(holder.Database2), OpenMode.ForRead))
                if (id.ObjectClass.DxfName == StringTable.awb())
                    if (tr.GetObject(id, OpenMode.ForRead) is MText text)
                    {
                        Dictionary<string, string>? data = NzStore.Read(tr, text);
                        if (data != null && data.GetValueOrDefault(StringTable.Nw()) == StringTable.aPj())
                            found.Add((id, text.Text, text.Location, DrawingMath.GetTextAngle(text), data.GetValueOrDefault(StringTable.GetString191()) ?? StringTable.GetString30()));
                    }
            tr.Commit();
            return found;
        }
    }

    /// <summary>
    /// Adds a two-vertex polyline from x −50 to 400 at height y with width 300. Its own transaction
    /// is committed, so the id is usable afterwards.
    /// </summary>
    private static ObjectId CreateWidePolyline(double y, ref DatabaseHolderIx holder)
    {
        using (Transaction tr = holder.db.TransactionManager.StartTransaction())
        {
            var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(holder.db), OpenMode.ForWrite);
            var polyline = new Polyline();
            polyline.AddVertexAt(0, new Point2d(-50, y), 0, 0, 0);
            polyline.AddVertexAt(1, new Point2d(400, y), 0, 0, 0);
            polyline.ConstantWidth = 300;
            ObjectId id = modelSpace.AppendEntity(polyline);
            tr.AddNewlyCreatedDBObject(polyline, true);
            tr.Commit();
            return id;
        }
    }

    /// <summary>
    /// Throws if two records share an Id.
    /// </summary>
    internal static Dictionary<ObjectId, int> ToObjectIdMap(IReadOnlyDictionary<KlLineRecord, int> map)
        => map.ToDictionary(_ => _.Key.Id, _ => _.Value);

    /// <summary>Первое значение пары по двум ключам или -1, если её нет.</summary>
    internal static double LookupValue(Dictionary<string, Dictionary<string, (double km, double k)>> table, string outerKey, string innerKey)
        => table.TryGetValue(outerKey, out Dictionary<string, (double, double)>? inner) && inner.TryGetValue(innerKey, out (double, double) pair) ? pair.Item1 : -1.0;

    /// <summary>Равны с допуском 0,05.</summary>
    internal static bool IsNearlyEqual(double first, double second) => Math.Abs(first - second) < .05;

    /// <summary>Строковое значение поля строки или пустая строка.</summary>
    internal static string GetStringValue(Dictionary<string, object> row) => (row[StringTable.GetString67()] as string) ?? StringTable.GetString30();

    /// <summary>Число в формате отчётов.</summary>
    internal static string FormatNumber2(double value) => App.Num(value, StringTable.qB());

    /// <summary>Число в формате отчётов.</summary>
    internal static string FormatNumberValue(double value) => App.Num(value, StringTable.qB());
}
