/*
 * Keeps a Wipeout behind each leader block reference in model space so the drawing does not show
 * through the label. Sync runs inside the caller's transaction and scans model space. It uses the
 * kind, link and signature stored through NzStore to match existing masks to leaders, and erases
 * orphans, duplicates and outdated masks. It then builds new Wipeouts from each leader's outline
 * and fixes the draw order. After changes, HideFrames may switch off a system variable once per
 * database, and QueueRegen defers a regen to an Idle moment; FramesChecked and _regenQueued are
 * static state shared by all calls.
 */
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Ixdavel.Acad;

/// <summary>
/// Фоновая подложка под леадер с выноской: Wipeout по контуру блока леадера, чтобы
/// сетка/штриховка чертежа не просвечивала сквозь текст. Ассоциация с леадером — наш XData.
/// </summary>
public static class LabelMasks
{
    internal const string Kind = "mask";                        // вид подложки в NzStore
    /// <summary>
    /// Numbers in signatures use the invariant culture, so the same outline gives the same string
    /// under any user locale.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>Отступ рамки от габаритов блока леадера, доля высоты текста данного проекта.</summary>
    private const double Margin = 0.3;
    /// <summary>
    /// Databases whose frame check already ran; HashSet.Add returning true marks the first such
    /// Sync for a database.
    /// </summary>
    private static readonly HashSet<Database> FramesChecked = new();
    /// <summary>
    /// True while OnIdle is subscribed, so repeated QueueRegen calls attach only one handler.
    /// </summary>
    private static bool _regenQueued;

    /// <summary>
    /// Синхронизация подложек под leader-блоками пространства модели: создаёт недостающие,
    /// перестраивает при изменении контура, удаляет сироты (блок удалён) и, если настройка
    /// выключена, все свои. Вызывать внутри транзакции.
    /// </summary>
    /// <returns>Число созданных/перестроенных/удалённых подложек.</returns>
    public static int Sync(Database db, Transaction tr, ProjectSettings s)
    {
        var done = 0;
        // Any exception is logged and the count reached so far is returned; erasures made before
        // the failure are left to the caller's transaction.
        try
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

            // 1. Свои подложки (наш XData) и leader-блоки.
            var masks = new List<(ObjectId id, ObjectId link, string sig)>();
            var leaders = new List<BlockReference>();
            foreach (ObjectId id in ms)
            {
                var dxf = id.ObjectClass.DxfName;
                // An entity counts as one of our masks only if its DXF name matches and its
                // NzStore data carries the mask kind value; other entities of that class are
                // ignored.
                if (dxf == StringTable.CrB())
                {
                    var o = tr.GetObject(id, OpenMode.ForRead);
                    var d = NzStore.Read(tr, o);
                    if (d != null && d.GetValueOrDefault(StringTable.Nw()) == StringTable.Crb())
                        masks.Add((id, NzStore.ReadLink(tr, o), d.GetValueOrDefault(StringTable.Text1045()) ?? StringTable.GetString30()));
                }
                else if (s.LabelMasks && dxf == StringTable.fn())
                {
                    // Only block references accepted by Labels.IsLeader are collected, and only
                    // while the setting is on, since the off branch needs just the masks.
                    var br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (br != null && Labels.IsLeader(tr, br)) leaders.Add(br);
                }
            }

            // 2. Флаг выключен — своих сносим.
            if (!s.LabelMasks)
            {
                foreach (var (id, _, _) in masks)
                {
                    tr.GetObject(id, OpenMode.ForWrite).Erase();
                    done++;
                }
                return done;
            }

            // Nothing to reconcile, so return before computing the margin or opening anything for
            // write.
            if (leaders.Count == 0 && masks.Count == 0) return 0;

            // 3. Карта leaderId -> (подложка, сигнатура); сироты (блока нет / он стёрт / чужая БД)
            //    и дубли удаляем.
            var margin = Margin * s.ToUnits(s.TextHeightM);
            // The margin is 0.3 times the text height in drawing units, e.g. 2.5 units gives 0.75;
            // byLeader keeps at most one mask per leader.
            var byLeader = new Dictionary<ObjectId, (ObjectId mask, string sig)>();
            foreach (var (id, link, sig) in masks)
            {
                // A mask is erased when its link is null, erased, invalid or in another database,
                // or when an earlier mask already claimed that leader, so the first mask found per
                // leader survives.
                if (link.IsNull || link.IsErased || !link.IsValid || link.Database != db
                    || byLeader.ContainsKey(link))
                {
                    tr.GetObject(id, OpenMode.ForWrite).Erase();
                    done++;
                }
                else byLeader[link] = (id, sig);
            }

            // 4. Создать/обновить по leader-блоку.
            var additions = new ObjectIdCollection();
            // Model space is reopened for write only when the first Wipeout is appended.
            Autodesk.AutoCAD.DatabaseServices.BlockTableRecord? msW = null;

            foreach (var br in leaders)
            {
                var ext = Labels.C(tr, br);
                // Labels.b is called only when Labels.C returns a value; without that value no
                // Wipeout is built for this leader.
                var pts = ext == null ? null : Labels.b(tr, br, margin);

                // Контур рамки: точный от Labels.b (с зазором); нет — прямоугольник по габаритам.
                // Сигнатура — от тех же точек, чтобы сдвиг контура пересобирал подложку.
                string sig;
                // The signature joins every outline X and Y into one string, so a moved vertex or
                // changed margin produces a different string and forces a rebuild.
                if (pts != null)
                    sig = string.Join(StringTable.eu(), pts.SelectMany(p => new[] { p.X, p.Y }).Select(a => a.ToString(StringTable.baZ(), Inv)));
                else if (ext != null)
                {
                    var e = ext.Value;
                    sig = string.Join(StringTable.eu(), new[]
                    {
                        e.MinPoint.X - margin, e.MinPoint.Y - margin,
                        e.MaxPoint.X + margin, e.MaxPoint.Y + margin
                    }.Select(a => a.ToString(StringTable.baZ(), Inv)));
                }
                else sig = StringTable.GetString30();

                if (byLeader.TryGetValue(br.ObjectId, out var old))
                {
                    // An existing mask is kept only when its stored signature equals the new one
                    // and is non-empty; otherwise it is erased, counted and rebuilt below.
                    if (old.sig == sig && sig.Length > 0) continue;          // актуальна
                    tr.GetObject(old.mask, OpenMode.ForWrite).Erase();       // перестроить
                    done++;
                }

                if (ext != null)
                {
                    Autodesk.AutoCAD.Geometry.Point2dCollection poly;
                    // The outline is closed by appending its first point again.
                    if (pts != null)
                        poly = new Autodesk.AutoCAD.Geometry.Point2dCollection(
                            pts.Concat(new[] { pts[0] }).Select(p => new Point2d(p.X, p.Y)).ToArray());
                    else
                    {
                        var e = ext.Value;
                        // Example: extents (0,0)-(10,4) with margin 0.75 give (-0.75,-0.75),
                        // (10.75,-0.75), (10.75,4.75), (-0.75,4.75) and the first corner again to
                        // close the boundary.
                        poly = new Autodesk.AutoCAD.Geometry.Point2dCollection
                        {
                            new (e.MinPoint.X - margin, e.MinPoint.Y - margin),
                            new (e.MaxPoint.X + margin, e.MinPoint.Y - margin),
                            new (e.MaxPoint.X + margin, e.MaxPoint.Y + margin),
                            new (e.MinPoint.X - margin, e.MaxPoint.Y + margin),
                            new (e.MinPoint.X - margin, e.MinPoint.Y - margin)
                        };
                    }
                    var w = new Wipeout();
                    w.SetDatabaseDefaults(db);
                    w.SetFrom(poly, Vector3d.ZAxis);
                    // The mask takes the leader's layer.
                    w.LayerId = br.LayerId;
                    msW ??= (BlockTableRecord)tr.GetObject(ms.ObjectId, OpenMode.ForWrite);
                    msW.AppendEntity(w);
                    tr.AddNewlyCreatedDBObject(w, true);
                    // Tagging with the kind, the signature under the key step 1 reads, and the
                    // leader's ObjectId lets the next Sync match this mask instead of creating
                    // another.
                    NzStore.Write(tr, w,
                        StringTable.Crb(),
                        new Dictionary<string, string> { [StringTable.Text1045()] = sig },
                        br.ObjectId);
                    additions.Add(w.ObjectId);
                    done++;
                }
            }

            // 5. Порядок отрисовки: новые подложки наверх, затем леадеры поверх них.
            if (additions.Count > 0)
            {
                // Moving the new masks to the top first and then all leaders leaves every leader
                // drawn above its mask.
                var dot = (DrawOrderTable)tr.GetObject(ms.DrawOrderTableId, OpenMode.ForWrite);
                dot.MoveToTop(additions);                               // новые подложки
                var restore = new ObjectIdCollection();
                foreach (var br in leaders) restore.Add(br.ObjectId);
                dot.MoveToTop(restore);                                 // леадеры — поверх

                // Marking the database here skips the one-time check in the branch below on later
                // runs.
                FramesChecked.Add(db);
                HideFrames();
                // Regen — только по Idle и не пока выполняется команда.
                QueueRegen();
            }
            else if (byLeader.Count > 0 && FramesChecked.Add(db) && Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase == db)
            {
                // Подложки уже есть: однократная проверка рамок для текущего чертежа.
                if (HideFrames())
                    QueueRegen();
            }
        }
        catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.CMg(), StringTable.CZA()); }
        return done;
    }

    /// <summary>Однократно выключить системную переменную рамок и предупредить; true — если она была включена.</summary>
    private static bool HideFrames()
    {
        try
        {
            // Returns true only when the variable was non-zero and was set to 0; any exception
            // while reading or setting it gives false.
            var v = System.Convert.ToInt32(AcadApp.GetSystemVariable(StringTable.CZa()), Inv);
            if (v != 0) 
            { 
                AcadApp.SetSystemVariable(StringTable.CZa(), 0);
                 App.Message(StringTable.CZB()); return true; 
            }
        }
        catch { }
        return false;
    }
    
    internal static void QueueRegen()
    {
        // No regen is queued in console mode, while one is already pending, or when TraceLog
        // reports the StringTable.CZb() key disabled.
        if (App.IsConsole || _regenQueued || TraceLog.IsDisabled(StringTable.CZb())) return;
        _regenQueued = true;
        AcadApp.Idle += OnIdle;
    }
    internal static void OnIdle(object? s, System.EventArgs e)
    {
        var doc = AcadApp.DocumentManager.MdiActiveDocument;
        // The handler stays subscribed while the active document is busy and retries on the next
        // Idle; with no active document it unsubscribes and no regen happens.
        if (doc != null && DocIsBusy(doc)) return;                      // идёт команда — ждём следующего Idle
        AcadApp.Idle -= OnIdle; _regenQueued = false;
        try { doc?.Editor.Regen(); } catch (System.Exception ex) { ErrorLog.Note(ex, StringTable.CZc(), StringTable.CZA()); }
    }
    private static bool DocIsBusy(Autodesk.AutoCAD.ApplicationServices.Document doc)
    {
        // Busy means a command name is present or the system variable read here is non-zero; if
        // the check throws, the document is treated as idle.
        try { return doc.CommandInProgress.Length > 0 || System.Convert.ToInt32(AcadApp.GetSystemVariable(StringTable.CZC()), Inv) != 0; }
        catch { return false; }
    }

}
