using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Spec;

namespace Ixdavel.Acad;

public partial class Commands
{

    /// <summary>Группы выреза в пространстве модели: ссылка-реквизит портала и параллельные ЭТ в ней.</summary>
    private static List<(ObjectId контейнер, Dictionary<string, string> атрибуты, int парал)> CollectMarkedBlocks(Database db, Transaction tr)
    {
        var result = new List<(ObjectId контейнер, Dictionary<string, string> атрибуты, int парал)>();
        var btr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
        foreach (ObjectId id in btr)
        {
            // The DXF class is checked before opening the object, so other entities are never
            // opened.
            if (id.IsErased || id.ObjectClass.DxfName != "dxf.ref") continue;
            if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference br) continue;
            var attrs = NzStore.Read(tr, br);
            if (attrs == null || attrs.GetValueOrDefault("key") != "KeyValue") continue;
            int count = 0;
            // The count covers the block definition, so every reference to the same definition
            // gets the same парал.
            foreach (ObjectId inner in (BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead))
                if (inner.ObjectClass.DxfName == "dxf.et") count++;
            result.Add((id, attrs, count));
        }
        return result;
    }

    [CommandMethod("NZ_RAZMERY_VDOL")]
    public void SpansAsLabels() => ErrorLog.Run("Размеры вдоль линий: общий стиль", HidePreview);

    [CommandMethod("NZ_RAZMERY_LINII")]
    public void SpansAsDims() => ErrorLog.Run("Размеры между смежными опорами вдоль линий", ShowPreview);

    internal static int SyncSpanMarks(Database db, bool show)
    {
        var s = ProjectSettings.Load(db);
        // Settings are saved only when the flag actually changes.
        if (s.SpanLabels != show)
        {
            s.SpanLabels = show;
            s.Save(db);
        }
        using var tr = db.TransactionManager.StartTransaction();
        // n is the sum of redrawn span marks and synced dimensions.
        int n = Drawing.RedrawSpanMarks(db, tr, s) + EnDims.Sync(db, tr, s, PoleLayout.AllLines(db, tr), PoleLayout.AllPoles(db, tr), true);
        tr.Commit();
        return n;
    }

    private void ShowSpanState(bool show)
    {
        var doc = Doc;
        if (!EnsureMetersPerUnit(ProjectSettings.Load(doc.Database))) return;
        int n = SyncSpanMarks(doc.Database, show);
        Ui.RibbonUi.RefreshChecks();
        string what = show ? "Габаритные размеры" : "Размеры между смежными опорами";
        App.Message(n <= 0 ? $"{what} На текущем листе опор нет — включится, когда попадут в лист." : $"{what} включены, {n} ВЛ: обвод и сноска обновлены, опоры под каждой линией собраны. Повторный запуск команды — тот же результат.");
    }

    [CommandMethod("NZ_RAZMERY_SKRYT")]
    public void ToggleDims() => ErrorLog.Run("Скрытие размерных слоёв", ToggleLayerOff);

    private void ToggleLayerOff()
    {
        var doc = Doc;
        var db = doc.Database;
        bool isOff;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            if (!lt.Has("NZ_SPAN_DIMS"))
            {
                Report("Сначала поставьте размеры между опорами: без их слоя переключать нечего.");
                return;
            }
            var layer = (LayerTableRecord)tr.GetObject(lt["NZ_SPAN_DIMS"], OpenMode.ForWrite);
            // The toggle is refused while the dimension layer is current.
            if (layer.Id == db.Clayer)
            {
                Report("Слой размеров стал текущим — вернуть видимость этой командой нельзя.");
                return;
            }
            layer.IsOff = !layer.IsOff;
            isOff = layer.IsOff;
            tr.Commit();
        }
        // A regen makes the on/off change visible in the drawing.
        doc.Editor.Regen();
        Report(isOff ? "Размерные слои скрыты." : "Размерные слои снова видны.");
    }
}
