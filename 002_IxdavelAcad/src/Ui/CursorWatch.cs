using System;
using System.Collections.Generic;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Ixdavel.Acad.Ui;

/// <summary>
/// Infobulles au survol des objets du dessin : le point monitor de chaque
/// document note la position du curseur et affiche l'infobulle de l'objet
/// visé. Retient aussi le dernier point vu (<see cref="DoubleClick"/>,
/// <see cref="Take"/>).
/// </summary>
public static class CursorWatch
{
    /// <summary>Documents déjà branchés.</summary>
    private static readonly HashSet<Document> Watched = new();

    /// <summary>Bases dont les infobulles ont déjà été demandées : chaque
    /// base est balayée une fois, au premier survol.</summary>
    private static readonly HashSet<Database> TipsRequested = new();

    /// <summary>
    /// Last raw pointer point and its base, overwritten on every monitor event of any document;
    /// DoubleClick copies them into _click.
    /// </summary>
    private static Point3d _at;
    private static Database _db;
    private static (Point3d At, Database Db, DateTime At2)? _click;

    /// <summary>
    /// Démarre un point monitor par document, branche chaque document une
    /// fois, et suit les onglets qui s'ouvrent ou se ferment.
    /// </summary>
    public static void Start()
    {
        try
        {
            foreach (Document doc in Autodesk.AutoCAD.ApplicationServices.Core
                         .Application.DocumentManager)
                Wire(doc);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager
                .DocumentCreated += (s, e) => Wire(e.Document);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager
                .DocumentToBeDestroyed += (s, e) =>
                {
                    lock (Watched)
                        Watched.Remove(e.Document);
                };
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.cQd(), StringTable.cQE());
        }
    }

    /// <summary>
    /// Runs for every open document at start and again on DocumentCreated; the Watched set makes a
    /// second call for the same document a no-op, so the handler is never attached twice.
    /// </summary>
    private static void Wire(Document document)
    {
        if (document == null)
            return;
        lock (Watched)
        {
            if (!Watched.Add(document))
                return;
        }

        try
        {
            // Captured once here, so every monitor event of this document reports against this
            // database.
            Database sender = document.Database;
            PointMonitorEventHandler handler = (s, e) =>
            {
                // The point is recorded before any tooltip work, so a failure or early return in
                // HandleMonitor never stops DoubleClick from seeing the latest position.
                try { SetLastPoint(e.Context.RawPoint, sender); }
                catch { /* best effort */ }
                // Each step has its own catch so an exception never escapes into the editor's
                // point monitor.
                try { HandleMonitor(e, sender); }
                catch { /* best effort */ }
            };
            document.Editor.PointMonitor += handler;
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.cQe(), StringTable.cQE());
        }
    }

    internal static void SetLastPoint(Point3d raw, Database db)
    {
        _at = raw;
        _db = db;
    }

    private static void HandleMonitor(PointMonitorEventArgs e, Database db)
    {
        // Returns before reading picks, so when this trace switch is off no tooltip text is added
        // and no tip scan is requested.
        if (TraceLog.IsDisabled(StringTable.cQF()))
            return;
        FullSubentityPath[] picks = e.Context.GetPickedEntities();
        if (picks == null || picks.Length == 0)
            return;
        ObjectId[] ids = picks[0].GetObjectIds();
        string resume;
        if (ids.Length > 0)
        {
            // A nearby label wins: when one is found, the per-object tip table is not consulted.
            resume = LabelIndex.FindNearestLabel(db, ids[0], e.Context.RawPoint);
            if (resume != null)
            {
                e.AppendToolTipText(resume);
                return;
            }
        }
        Dictionary<ObjectId, string> tips;
        lock (EditState.HoverTips)
            EditState.HoverTips.TryGetValue(db, out tips);
        // No table yet for this base: the scan is requested and this hover shows nothing; later
        // hovers read the table once it is filled.
        if (tips == null)
        {
            RequestTips(db);
            return;
        }
        ObjectId[] picked = picks[0].GetObjectIds();
        if (picked.Length > 0 && tips.TryGetValue(picked[0], out string tip))
            e.AppendToolTipText(tip);
    }

    /// <summary>Demande, une fois par base, le calcul des infobulles ;
    /// le travail est différé hors de l'événement du monitor.</summary>
    private static void RequestTips(Database db)
    {
        lock (TipsRequested)
        {
            // Add returns false for a base already requested, so each base is scanned at most
            // once, even if the scan fails or finds no scale.
            if (!TipsRequested.Add(db))
                return;
        }

        // Deferred because the scan locks the document and opens a transaction, which is not done
        // inside the monitor callback.
        SelectionWatch.Defer(StringTable.cQf(), () =>
        {
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                    .Application.DocumentManager.GetDocument(db);
                // The document may have closed between the request and the deferred run.
                if (doc == null)
                    return;
                using (doc.LockDocument())
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    ProjectSettings s = ProjectSettings.Load(db);
                    // Without a scale setting no tips are built; the base stays in TipsRequested,
                    // so no later hover asks again.
                    if (s.MetersPerUnit.HasValue)
                        CableLayout.UpdateHoverTips(db, tr, s,
                            CableLayout.Plan(db, tr, s));
                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Note(ex, StringTable.Dxu(), StringTable.cQE());
            }
        });
    }

    /// <summary>
    /// Retient le dernier point vu par le monitor comme clic, avec sa base
    /// et l'heure ; rien si aucun point n'a encore été vu.
    /// </summary>
    public static void DoubleClick()
    {
        (Autodesk.AutoCAD.Geometry.Point3d At, Autodesk.AutoCAD.DatabaseServices.Database Db, System.DateTime At2)? pair =
            _db == null ? null : (_at, _db, DateTime.UtcNow);
        // A click with no point seen yet stores null, which clears any earlier click.
        _click = pair;
    }

    /// <summary>Le dernier clic pour cette base — s'il date des 10 dernières
    /// secondes. Sinon null. Le clic est consommé dans tous les cas.</summary>
    public static Point3d? Take(Database db)
    {
        (Point3d At, Database Db, DateTime At2)? c = _click;
        // Cleared before the checks, so a click for another base or an old click is also dropped.
        // For example, a click 12 s old returns null and is gone.
        _click = null;
        return c != null && c.Value.Db == db
            && (DateTime.UtcNow - c.Value.At2).TotalSeconds < 10
                ? c.Value.At
                : null;
    }
}
