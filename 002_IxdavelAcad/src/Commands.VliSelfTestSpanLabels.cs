/*
 * Self-test routines that build throwaway geometry to the right of the drawing's current extents,
 * run one span-label, pole-mark, block-scale or erase-tracking operation against it, and report
 * results through a four-string row callback. Each routine loads ProjectSettings from the database
 * and converts distances through ToUnits or U. Most open their own transactions and commit before
 * later steps read the results back in new transactions. Small context objects (RouteSummary,
 * PoleIdResolver, PoleLinkFilter, the erase watchers, RouteDbState) carry the database,
 * transaction and ids between each routine and the helper methods they expose.
 */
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
    /// <summary>
    /// Checks span-label sync on the first route accepted by the pole predicate, temporarily
    /// forcing SpanLabels on and writing the saved flag back at the end.
    /// </summary>
    private static void ReportSpanLabels(Database db, Action<string,string,string,string> row)
    {
        var summary=new RouteSummary();
        summary.db=db;
        summary.s=ProjectSettings.Load(summary.db);
        bool saved=summary.s.SpanLabels;
        var pick=new RouteHasManyPoles();
        pick.Context=summary;
        pick.tr=pick.Context.db.TransactionManager.StartTransaction();
        try
        {
            // First throws InvalidOperationException when no route satisfies HasMoreThanTwoPoles;
            // the transaction is then disposed without a commit.
            pick.Context.routeId=Drawing.AllRoutes(pick.Context.db,pick.tr).First(pick.HasMoreThanTwoPoles);
            // Enables labels and persists the flag before drawing span dimensions at a 3-unit
            // offset; the commit makes the new dimensions readable by the summaries built
            // afterwards.
            pick.Context.s.SpanLabels=true;pick.Context.s.Save(pick.Context.db);Drawing.DrawSpanDimensions(pick.Context.db,pick.tr,pick.Context.routeId,pick.Context.s,pick.Context.s.ToUnits(3.0));pick.tr.Commit();
        }
        finally{pick.tr?.Dispose();}
        // Three summaries bracket the two sync calls: one before any sync, one after
        // SyncSpanMarks(false) and one after SyncSpanMarks(true); the returned counts choose the
        // row suffixes.
        string firstList=summary.BuildSummary();int be=SyncSpanMarks(summary.db,false);
        // wasOff reloads settings from the database rather than reading summary.s, so it reflects
        // what the false sync persisted.
        string snapOn=summary.BuildSummary();bool wasOff=!ProjectSettings.Load(summary.db).SpanLabels;
        // n is regex capture group 1 parsed with invariant culture; if the pattern does not match,
        // the group is empty and int.Parse throws FormatException.
        int af=SyncSpanMarks(summary.db,true);string editOn=summary.BuildSummary();int n=int.Parse(Regex.Match(firstList,StringTable.buU()).Groups[1].Value,System.Globalization.CultureInfo.InvariantCulture);
        row(StringTable.buu(),StringTable.buV(),$"{StringTable.buv()}{n}{StringTable.buW()}",snapOn+(wasOff?StringTable.buX():StringTable.buw())+(be>0?StringTable.GetString30():StringTable.bux()));
        row(StringTable.buY(),StringTable.buy(),firstList,editOn+(af>0?StringTable.GetString30():StringTable.bux()));
        // Reloads settings before restoring, so values written by the syncs are kept and only
        // SpanLabels is set back.
        summary.s=ProjectSettings.Load(summary.db);summary.s.SpanLabels=saved;summary.s.Save(summary.db);
    }

    /// <summary>
    /// Builds a 150-unit route with placed poles, gives the fourth pole a single-circuit support
    /// mark plus a lock, then checks how SyncPoleMarks treats neighbouring poles and then the whole
    /// route.
    /// </summary>
    private static void ReportPoleSupports(Database db, Action<string,string,string,string> row)
    {
        var poles   = new PoleIdResolver();
        poles.db    = db;
        var s       = ProjectSettings.Load(poles.db);
        // Math.Max clamps negative extents, so Extmax.X of -20 gives x0 = ToUnits(17000).
        double x0   = Math.Max(poles.db.Extmax.X,0)+s.ToUnits(17000.0);
        var sup0    = App.Reference.Supports.Values.First(DelegateCache.Instance.HasSingleCircuit);
        using(var tr=poles.db.TransactionManager.StartTransaction())
        {
            var ms=(BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(poles.db),OpenMode.ForWrite);
            var pl=new Polyline{LayerId=Drawing.EnsureLayer(poles.db,tr,StringTable.Qy(),5)};pl.AddVertexAt(0,new Point2d(x0,0),0,0,0);pl.AddVertexAt(1,new Point2d(x0+s.ToUnits(150),0),0,0,0);
            var rid=ms.AppendEntity(pl);tr.AddNewlyCreatedDBObject(pl,true);Drawing.MarkRoute(tr,pl,50,false,default,4);
            Drawing.PlacePoles(poles.db,tr,rid,s,true,1,out _,out _,false,null,null,null,null,null);
            poles.poles=Drawing.OwnPolesOnRoute(poles.db,tr,pl,s).Select(DelegateCache.Instance.GetTuplePoleEntry).ToList();
            // Index 3 needs at least four poles from PlacePoles, otherwise
            // ArgumentOutOfRangeException is thrown.
            var pole=poles.poles[3];pole.Mark=sup0.Mark;pole.Locks.Add(StringTable.Vo());
            Drawing.UpdatePole(poles.db,tr,pole,s);tr.Commit();
        }
        // Only poles 1 and 2 are synced first, so the row compares their marks before and after
        // without passing the locked pole.
        var ids=new List<ObjectId>{poles.poles[1].Id,poles.poles[2].Id};
        string before=string.Join(StringTable.GetString223(),poles.GetMarks(new[]{1,2}));SyncPoleMarks(poles.db,s,ids,null);
        string after=string.Join(StringTable.GetString223(),poles.GetMarks(new[]{1,2}));
        row(StringTable.buZ()+before,StringTable.buz(),StringTable.bVA(),after);
        bool? ok;
        // CheckAllPolesValid yields a nullable bool; null and false both fail through
        // GetValueOrDefault, and the failure text prints the raw value, empty for null.
        using(var tr=poles.db.TransactionManager.StartOpenCloseTransaction()){ok=CheckAllPolesValid(tr,poles.GetPoleIds());}
        row(StringTable.bVa(),StringTable.bVB(),StringTable.bVb(),ok.GetValueOrDefault()?StringTable.bVb():$"{StringTable.boE()}{ok}{StringTable.dd()}");
        // The second sync covers every pole; its returned text must contain both the support mark
        // and a fixed string for the row to pass, otherwise the whole text is shown.
        string aey=SyncPoleMarks(poles.db,s,poles.GetPoleIds(),null);
        row(StringTable.bVC(),StringTable.bVc(),StringTable.bVD()+sup0.Mark,string.Join(StringTable.GetString223(),poles.GetMarks(new[]{1,2,3})));
        row(StringTable.bVd(),StringTable.bVE(),StringTable.bVe(),aey.Contains(sup0.Mark)&&aey.Contains(StringTable.bVF())?StringTable.bVe():aey);
        row(StringTable.bVf(),StringTable.bVG(),StringTable.bVg(),Props.MarkWithType(StringTable.bVH()));
    }

    /// <summary>
    /// Reads a lamp block's scale through ComputeScale before and after doubling its scale factors,
    /// with Topology.SyncAll run in between, on a 60-unit route.
    /// </summary>
    private static void ReportBlockScaling(Database db, Action<string,string,string,string> row)
    {
        var scale = new PoleScaleContext{Settings=ProjectSettings.Load(db)};
        double x0 = Math.Max(db.Extmax.X,0)+scale.Settings.U(15000.0);
        ObjectId b;
        var link=new PoleLinkFilter();
        link.tr=db.TransactionManager.StartTransaction();
        try
        {
            var ms=(BlockTableRecord)link.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),OpenMode.ForWrite);
            var route=new Polyline{LayerId=Drawing.EnsureLayer(db,link.tr,StringTable.Qy(),5)};route.AddVertexAt(0,new Point2d(x0,0),0,0,0);route.AddVertexAt(1,new Point2d(x0+scale.Settings.U(60),0.0),0,0,0);
            var rid=ms.AppendEntity(route);link.tr.AddNewlyCreatedDBObject(route,true);
            Drawing.MarkRoute(link.tr,route,50,false,default,4);
            Drawing.PlacePoles(db,link.tr,rid,scale.Settings,true,1,out _,out _,false,null,null,null,null,null);
            // Takes the second pole on the new route; the lamp is then placed 10 units below it.
            link.pole=Drawing.OwnPolesOnRoute(db,link.tr,route,scale.Settings)[1].Item1;
            ApplyLampsToPoles(db,link.tr,new[]{link.pole},true,link.pole.Position+new Vector3d(0,-scale.Settings.U(10.0),0),scale.Settings);
            // First throws if no model-space object satisfies IsLinkedToPole.
            b=ms.Cast<ObjectId>().First(link.IsLinkedToPole);
            row(StringTable.bVh(),StringTable.bVI(),StringTable.bVi(),App.Num(ComputeScale(link.tr,b,ref scale),StringTable.aSK()));
            var br=(BlockReference)link.tr.GetObject(b,OpenMode.ForWrite);
            // Scale3d with one argument sets X, Y and Z all to twice the old X, so a block at
            // 1,1,1 becomes 2,2,2.
            br.ScaleFactors=new Scale3d(br.ScaleFactors.X*2.0);
            link.tr.Commit();
        }finally{link.tr?.Dispose();}
        // Runs after the commit so SyncAll sees the doubled scale; the second reading comes from a
        // fresh open-close transaction.
        Topology.SyncAll(db,scale.Settings,DelegateCache.Instance.AcceptAllTextD,DelegateCache.Instance.IgnoreTextF,DelegateCache.Instance.IgnoreTextG);
        using(var tr=db.TransactionManager.StartOpenCloseTransaction())
        {
            row(StringTable.bVJ(),StringTable.bVI(),StringTable.bVi(),App.Num(ComputeScale(tr,b,ref scale),StringTable.aSK()));
        }
    }

    /// <summary>
    /// Attaches the watcher's handler to ObjectErased only while Run executes; finally detaches it
    /// even if Run throws, so the database keeps no reference to the watcher.
    /// </summary>
    private static void ReportErasedObjects(Database db, Action<string,string,string,string> row)
    {
        var watch=new EraseWatchContext();
        watch.Database=db;
        watch.row=row;
        watch.Settings=ProjectSettings.Load(watch.Database);
        watch.StartX=Math.Max(watch.Database.Extmax.X,0)+watch.Settings.ToUnits(15000.0);
        watch.Height=watch.Settings.ToUnits(watch.Settings.TextHeightM);
        // Null ids, an empty notes list and user=false set the watcher's starting state before Run
        // fills them.
        watch.gErased=ObjectId.Null;
        watch.lErased=ObjectId.Null;
        watch.notes=new List<string>();
        watch.user=false;
        ObjectErasedEventHandler handler=watch.OnEntityErased;
        watch.Database.ObjectErased+=handler;
        try{watch.Run();}
        finally{watch.Database.ObjectErased-=handler;}
    }

    /// <summary>
    /// Same subscribe, run, unsubscribe pattern as ReportErasedObjects, here around
    /// EditWatcher.BuildRoute with its own route and pole ids.
    /// </summary>
    private static void ReportErasedRoutes(Database db, Action<string,string,string,string> row)
    {
        var watch=new EditWatcher();
        watch.Database=db;
        watch.row=row;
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

    /// <summary>
    /// Reports four span-label rows: default position, avoiding a blocking text, keeping a
    /// user-moved label, and placement with walls at both label offsets.
    /// </summary>
    private static void DrawSpanLabelDimension(Database db, Action<string,string,string,string> row)
    {
        RouteDbState state=default;
        state.db=db;
        var s=ProjectSettings.Load(state.db);
        // With SpanLabels off, a single row is reported and nothing is built.
        if(!s.SpanLabels)
        {
            row(StringTable.bVj(),StringTable.bVK(),StringTable.bVk(),StringTable.bVL());
            return;
        }
        double x0=Math.Max(state.db.Extmax.X,0)+s.ToUnits(15000.0);
        double h=s.ToUnits(s.TextHeightM);
        double expected;
        Point3d at;
        using(var tr=state.db.TransactionManager.StartTransaction())
        {
            var ms=(BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(state.db),OpenMode.ForWrite);
            var pl=new Polyline{LayerId=Drawing.EnsureLayer(state.db,tr,StringTable.Qy(),5)};pl.AddVertexAt(0,new Point2d(x0,0),0,0,0);pl.AddVertexAt(1,new Point2d(x0+s.ToUnits(CoaxialDupM),0),0,0,0);
            state.routeId=ms.AppendEntity(pl);tr.AddNewlyCreatedDBObject(pl,true);Drawing.MarkRoute(tr,pl,50,false,default,4);
            Drawing.PlacePoles(state.db,tr,state.routeId,s,true,1,out _,out _,false,null,null,null,null,null);
            tr.Commit();
        }
        // The expected label X is 10 units past the route's start point.
        expected=x0+s.ToUnits(10.0);
        using(var tr=state.db.TransactionManager.StartTransaction())
        {
            Drawing.DrawSpanDimensions(state.db,tr,state.routeId,s,s.ToUnits(3.0));
            at=FindSpanText(tr,ref state).Location;
            row(StringTable.bVl(),StringTable.bVM(),StringTable.bVm(),Math.Abs(at.X-expected)<1e-06?StringTable.bVm():StringTable.bUO()+App.Num((at.X-expected)/s.ToUnits(1.0),StringTable.tl())+StringTable.SU());
            var ms=(BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(state.db),OpenMode.ForWrite);
            // The blocker starts 2 text heights left of the label and spans its Y, so it covers
            // the label's area unless the redraw moves the label.
            var blocker=new DBText{TextString=StringTable.bVN(),Height=h,Position=new Point3d(at.X-2.0*h,at.Y-h/2.0,0)};
            ms.AppendEntity(blocker);tr.AddNewlyCreatedDBObject(blocker,true);
            Drawing.DrawSpanDimensions(state.db,tr,state.routeId,s,s.ToUnits(3.0));
            MText label=FindSpanText(tr,ref state);
            Extents3d le=label.GeometricExtents;
            Extents3d bx=blocker.GeometricExtents;
            // Axis-aligned separation test: clear when one box lies wholly left, right, below or
            // above the other, touching edges included; label X 0..4 and blocker X 5..7 give 4<=5,
            // so clear.
            bool clear=le.MaxPoint.X<=bx.MinPoint.X||bx.MaxPoint.X<=le.MinPoint.X||le.MaxPoint.Y<=bx.MinPoint.Y||bx.MaxPoint.Y<=le.MinPoint.Y;
            // Lets the label slide along the route by up to SameAxisM times the route length, plus
            // 1e-6.
            bool onAxis=Math.Abs(label.Location.X-expected)<=SameAxisM*s.ToUnits(CoaxialDupM)+1e-06;
            row(StringTable.bVn(),StringTable.bVO(),StringTable.bVo(),clear&onAxis?StringTable.bVo():$"{StringTable.bVP()}{!clear}{StringTable.bVp()}{App.Num((label.Location.X-expected)/s.ToUnits(1.0),StringTable.tl())}{StringTable.SU()}");
            var moved=(MText)tr.GetObject(label.ObjectId,OpenMode.ForWrite);
            // Moves the label up 2 units; the following redraw must leave it at this target within
            // 1e-6.
            Point3d target=moved.Location+new Vector3d(0,s.ToUnits(2.0),0);
            moved.Location=target;
            Drawing.DrawSpanDimensions(state.db,tr,state.routeId,s,s.ToUnits(3.0));
            row(StringTable.bVQ(),StringTable.bVM(),StringTable.bVq(),FindSpanText(tr,ref state).Location.DistanceTo(target)<1e-06?StringTable.bVq():StringTable.bVR()+App.Num(FindSpanText(tr,ref state).Location.DistanceTo(target)/s.ToUnits(1.0),StringTable.tl())+StringTable.SU());
            // Removes the span dimensions before the walls are added, so the next draw starts
            // without the moved label.
            Drawing.DeleteSpanDimensions(state.db,tr,state.routeId);
            foreach(double y in new[]{s.ToUnits(3.0),-s.ToUnits(3.0)})
            {
                // Two 30-character texts at +3 and -3 units, starting 5 units left of the route,
                // cover both label offsets.
                var wall=new DBText{TextString=new string('Ш',30),Height=h,Position=new Point3d(x0-s.ToUnits(5.0),y-h/2.0,0)};
                ms.AppendEntity(wall);tr.AddNewlyCreatedDBObject(wall,true);
            }
            // Discards notes from earlier draws so the list taken after the next draw holds only
            // that draw's notes.
            Drawing.TakeSpanLabelNotes();
            Drawing.DrawSpanDimensions(state.db,tr,state.routeId,s,s.ToUnits(3.0));
            var notes=Drawing.TakeSpanLabelNotes();
            // Combines two checks: whether the label kept the expected X, and whether any note
            // matches ContainsMarkerK.
            row(StringTable.bVr(),StringTable.bVS(),StringTable.bVs(),(Math.Abs(FindSpanText(tr,ref state).Location.X-expected)<1e-06?StringTable.bVm():StringTable.bpy())+StringTable.Fc()+(notes.Any(DelegateCache.Instance.ContainsMarkerK)?StringTable.bVT():StringTable.aGN()));
            tr.Commit();
        }
    }
}
