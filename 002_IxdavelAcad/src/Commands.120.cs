using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Reference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    private static void ReportSpanLabels(Database my, Action<string,string,string,string> mz)
    {
        var summary=new RouteSummary();
        summary.db=my;
        summary.s=ProjectSettings.Load(summary.db);
        bool saved=summary.s.SpanLabels;
        var pick=new RouteHasManyPoles();
        pick.Context=summary;
        pick.tr=pick.Context.db.TransactionManager.StartTransaction();
        try
        {
            // First throws if no route in the drawing has more than two poles; the finally block
            // then disposes the transaction uncommitted, so the span labels are not drawn.
            pick.Context.routeId=Drawing.AllRoutes(pick.Context.db,pick.tr).First(pick.HasMoreThanTwoPoles);
            pick.Context.s.SpanLabels=true;pick.Context.s.Save(pick.Context.db);Drawing.DrawSpanDimensions(pick.Context.db,pick.tr,pick.Context.routeId,pick.Context.s,pick.Context.s.ToUnits(3.0));pick.tr.Commit();
        }
        finally{pick.tr?.Dispose();}
        // Each summary is taken right after a sync, so the three snapshots can be compared. The
        // first is before any sync, the second after a sync with false, the third after a sync
        // with true.
        string firstList=summary.BuildSummary();int be=SyncSpanMarks(summary.db,false);
        // Settings are reloaded from the database rather than read from summary.s, so the check
        // sees what the sync stored, not the copy changed in memory.
        string snapOn=summary.BuildSummary();bool wasOff=!ProjectSettings.Load(summary.db).SpanLabels;
        int af=SyncSpanMarks(summary.db,true);string editOn=summary.BuildSummary();int n=int.Parse(Regex.Match(firstList,StringTable.buU()).Groups[1].Value,System.Globalization.CultureInfo.InvariantCulture);
        mz(StringTable.buu(),StringTable.buV(),$"{StringTable.buv()}{n}{StringTable.buW()}",snapOn+(wasOff?StringTable.buX():StringTable.buw())+(be>0?StringTable.GetString30():StringTable.bux()));
        mz(StringTable.buY(),StringTable.buy(),firstList,editOn+(af>0?StringTable.GetString30():StringTable.bux()));
        // Settings are reloaded before the saved flag is put back, so other values the syncs wrote
        // are kept and only SpanLabels is restored.
        summary.s=ProjectSettings.Load(summary.db);summary.s.SpanLabels=saved;summary.s.Save(summary.db);
    }

    private static void ReportErasedObjects(Database my, Action<string,string,string,string> mz)
    {
        var watch=new EraseWatchContext();
        watch.Database=my;
        watch.row=mz;
        watch.Settings=ProjectSettings.Load(watch.Database);
        watch.StartX=Math.Max(watch.Database.Extmax.X,0)+watch.Settings.ToUnits(15000.0);
        watch.Height=watch.Settings.ToUnits(watch.Settings.TextHeightM);
        watch.gErased=ObjectId.Null;
        watch.lErased=ObjectId.Null;
        watch.notes=new List<string>();
        watch.user=false;
        ObjectErasedEventHandler handler=watch.OnEntityErased;
        // The handler is removed in finally so later erases in the drawing do not reach this
        // watcher.
        watch.Database.ObjectErased+=handler;
        try{watch.Run();}
        finally{watch.Database.ObjectErased-=handler;}
    }

    private static void ReportErasedRoutes(Database my, Action<string,string,string,string> mz)
    {
        var watch=new EditWatcher();
        watch.Database=my;
        watch.row=mz;
        watch.Settings=ProjectSettings.Load(watch.Database);
        watch.OriginX=Math.Max(watch.Database.Extmax.X,0)+watch.Settings.ToUnits(15000.0);
        watch.routeId=ObjectId.Null;
        watch.mid=ObjectId.Null;
        watch.first=ObjectId.Null;
        watch.notes=new List<string>();
        watch.user=false;
        ObjectErasedEventHandler handler=watch.OnObjectErased;
        watch.Database.ObjectErased+=handler;
        try{watch.BuildRoute();}
        finally{watch.Database.ObjectErased-=handler;}
    }

}
