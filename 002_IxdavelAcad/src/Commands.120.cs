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
