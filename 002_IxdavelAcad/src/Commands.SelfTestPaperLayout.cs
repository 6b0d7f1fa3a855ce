/*
 * Self-test routines that build throwaway drawing objects, run the code under test on them, and
 * pass short result strings to the `report` callback. `BuildPaperLayout` creates a temporary
 * layout with a twisted viewport, a paper-space clone of the template block and two tagged
 * model-space points. It then runs `PaperModelSync` on them and checks the outcome.
 * `BuildLoadReport` checks rate-table rows, board captions and a two-consumer load calculation.
 * The command method runs a pole-span drawing build through `ErrorLog.Run`.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using AcadTools;
using App.Text;

namespace Ixdavel.Acad;
public partial class Commands
{
 /// <summary>
 /// Every state string is assigned either on the normal path or in the catch block, so the final
 /// `report` calls always have values.
 /// </summary>
 private static void BuildPaperLayout(Database db,ProjectSettings settings, System.Action<string, string, string, string> report, ObjectId tpId,string group)
 {
 var source=new SourceBlockHolder();
 source.TemplateId=tpId;
 string sessionState;
 string itemsState;
 string cloneState;
 string linkState;
 var layouts=Autodesk.AutoCAD.DatabaseServices.LayoutManager.Current;
 // The previous layout is kept so the finally block can switch back to it before the scratch
 // layout is deleted.
 var previousLayout=layouts.CurrentLayout;
 try
 {
 var ctx=new LayoutContext4();layouts.CreateLayout(StringTable.Text9704());layouts.CurrentLayout=StringTable.Text9704();
 // Twist and center are stored on `ctx` so that the later `MapToPaper` checks use the same values
 // as the viewport.
 ctx.twist=5.296899746877591;ctx.center=new Autodesk.AutoCAD.Geometry.Point3d(-90000,-90000,0);
 ObjectId memberId;
 List<PaperModelSync.SyncItem> items;
 PaperModelSync.SyncItem paperItem;
 PaperModelSync.SyncItem strayItem;
 int replaced;
 using(var tr=db.TransactionManager.StartTransaction())
 {
 // The template's model position becomes the viewport's view target, and `ViewCenter` is the
 // origin, so the viewport's center looks at that model point.
 ctx.tpAt=((BlockReference)tr.GetObject(source.TemplateId,OpenMode.ForRead)).Position;
 var paperLayout=(Layout)tr.GetObject(layouts.GetLayoutId(StringTable.Text9704()),OpenMode.ForRead);
 var paperSpace=(BlockTableRecord)tr.GetObject(paperLayout.BlockTableRecordId,OpenMode.ForWrite);
 var viewport=new Viewport{CenterPoint=ctx.center,Width=200,Height=150};
 paperSpace.AppendEntity(viewport);tr.AddNewlyCreatedDBObject(viewport,true);
 viewport.ViewDirection=Autodesk.AutoCAD.Geometry.Vector3d.ZAxis;
 viewport.ViewTarget=new Autodesk.AutoCAD.Geometry.Point3d(ctx.tpAt.X,ctx.tpAt.Y,0);
 viewport.ViewCenter=Autodesk.AutoCAD.Geometry.Point2d.Origin;
 viewport.TwistAngle=ctx.twist;viewport.CustomScale=1.0;viewport.On=true;
 var mapping=new IdMapping();
 // The clone lands in paper space; `mapping` gives its new id, and the clone is then moved to an
 // offset from the viewport center.
 db.DeepCloneObjects(new ObjectIdCollection(new[] {source.TemplateId}),paperSpace.ObjectId,mapping,false);
 ctx.paperTp=mapping[source.TemplateId].Value;
 ((BlockReference)tr.GetObject(ctx.paperTp,OpenMode.ForWrite)).Position=new Autodesk.AutoCAD.Geometry.Point3d(ctx.center.X+CoaxialDupM,ctx.center.Y+10,0);
 var modelSpace=(BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db),OpenMode.ForWrite);
 // This model-space point is placed at the viewport's center plus an offset. After sync, it is
 // expected at `MapToPaper` of those same coordinates (see `strayOk`).
 var strayPoint=new DBPoint(new Autodesk.AutoCAD.Geometry.Point3d(ctx.center.X+10,ctx.center.Y-5,0));
 modelSpace.AppendEntity(strayPoint);tr.AddNewlyCreatedDBObject(strayPoint,true);NzStore.Write(tr,strayPoint,StringTable.Text9705(),new Dictionary<string,string>(),System.Array.Empty<ObjectId>());
 ctx.stray=strayPoint.ObjectId;
 var memberPoint=new DBPoint(new Autodesk.AutoCAD.Geometry.Point3d(ctx.tpAt.X,ctx.tpAt.Y,0));
 // The member point stores the paper clone's handle as text and as a link. After replacement, the
 // link should point at a new model-space block rather than the clone.
 modelSpace.AppendEntity(memberPoint);tr.AddNewlyCreatedDBObject(memberPoint,true);NzStore.Write(tr,memberPoint,StringTable.Text9706(),new Dictionary<string,string> {[StringTable.Text9707()]=ctx.paperTp.Handle.ToString()},new[] {ctx.paperTp});
 memberId=memberPoint.ObjectId;
 tr.Commit();
 }
 Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable(StringTable.Text9708(),1);
 // Joins four yes/no results from `CommandVetoGuard`, separated by `Text525`: the block check,
 // then three allowed-command checks.
 sessionState=$"{(CommandVetoGuard.ShouldBlockCommands()?StringTable.Text725():StringTable.Text9709())}{StringTable.Text525()}{(CommandVetoGuard.IsAllowedCommand(StringTable.Text5843())?StringTable.Text9711():StringTable.Text9710())}{StringTable.Text525()}{(CommandVetoGuard.IsAllowedCommand(StringTable.Text2236())?StringTable.Text9711():StringTable.Text9710())}{StringTable.Text525()}{(CommandVetoGuard.IsAllowedCommand(StringTable.Text2123())?StringTable.Text9711():StringTable.Text9710())}";
 using(var tr=db.TransactionManager.StartTransaction()){items=PaperModelSync.CollectSyncItems(db,tr);tr.Commit();}
 // The paper item must be on paper with a model target, and the stray item must be off paper with
 // a model target. The original template must not appear among the items at all.
 paperItem=items.FirstOrDefault(ctx.IsPaperTemplate);
 strayItem=items.FirstOrDefault(ctx.IsStrayTemplate);
 itemsState=$"{(paperItem is {OnPaper: true,ToModel: not null}?StringTable.Text520():StringTable.Text522())}{StringTable.Text525()}{(strayItem is {OnPaper: false,ToModel: not null}?StringTable.Text520():StringTable.Text522())}{StringTable.Text525()}{(items.Any(source.IsTemplate)?StringTable.Text9713():StringTable.Text9712())}";
 // Only the two test items are replaced, so other content in the drawing is not passed to
 // `ReplaceWithClones`.
 replaced=PaperModelSync.ReplaceWithClones(db,items.Where(ctx.IsPaperOrStray).ToList());
 using(var tr=db.TransactionManager.StartTransaction())
 {
 var modelSpaceId=SymbolUtilityServices.GetBlockModelSpaceId(db);
 var member=(Entity)tr.GetObject(memberId,OpenMode.ForRead);
 var link=NzStore.ReadLink(tr,member);
 // The link is accepted only if it is live, differs from the old paper clone, is a block reference
 // owned by model space, and sits within 1e-6 of the mapped clone position. A missing stored value
 // falls back to `GetString30`.
 var savedHandle=NzStore.Read(tr,member)?.GetValueOrDefault(StringTable.Text9707())??StringTable.GetString30();var linkOk=!link.IsNull&&!link.IsErased&&link!=ctx.paperTp&&tr.GetObject(link,OpenMode.ForRead) is BlockReference linked&&linked.OwnerId==modelSpaceId&&linked.Position.DistanceTo(ctx.MapToPaper(ctx.center.X+CoaxialDupM,ctx.center.Y+10))<1e-6;
 // `cloneState` reports the replacement count, whether the paper clone was erased, the link check,
 // and the stray position. On a mismatch it gives the actual and expected coordinates. `linkState`
 // compares the stored handle text with the handle the link now holds.
 var stray=(DBPoint)tr.GetObject(ctx.stray,OpenMode.ForRead);var strayOk=stray.Position.DistanceTo(ctx.MapToPaper(ctx.center.X+10,ctx.center.Y-5))<1e-6;cloneState=$"{replaced}{StringTable.Text525()}{(ctx.paperTp.IsErased?StringTable.Text9714():StringTable.Text3975())}{StringTable.Text525()}{(linkOk?StringTable.Text9716():StringTable.Text9715())}{StringTable.Text525()}{(strayOk?StringTable.Text5039():$"{StringTable.Text9717()}{stray.Position}{StringTable.Text9718()}{ctx.MapToPaper(ctx.center.X+10,ctx.center.Y-5)}")}";linkState=(savedHandle==link.Handle.ToString()?StringTable.Text520():$"{StringTable.Text9628()}{savedHandle}{StringTable.Text2726()}{link.Handle}{StringTable.Text371()}")??StringTable.GetString30();
 // Null or already-erased ids are skipped, so cleanup still works when the link was never set.
 foreach(var id in new[] {memberId,ctx.stray,link})if(!id.IsNull&&!id.IsErased)tr.GetObject(id,OpenMode.ForWrite).Erase();
 tr.Commit();
 }
 }
 catch(System.Exception ex){linkState=cloneState=itemsState=sessionState=$"{StringTable.Text9647()}{ex.Message.Split('\n')[0]}";}
 finally
 {
 // Errors while restoring or deleting the layout are ignored so that the report still runs.
 try {layouts.CurrentLayout=previousLayout;layouts.DeleteLayout(StringTable.Text9704());} catch {}
 }
 report(group,StringTable.Text9719(),StringTable.Text9720(),sessionState);report(group,StringTable.Text9721(),StringTable.Text9722(),itemsState);report(group,StringTable.Text9723(),StringTable.Text9724(),cloneState);report(group,StringTable.Text9725(),StringTable.Text520(),linkState);
 }
 private static void BuildLoadReport(Database db,ProjectSettings settings, System.Action<string, string, string, string> report, ObjectId tpId,string group)
 {
 string rowsState;
 string captionState;
 string loadState;
 try
 {
 // Only rows that pass `HasDayAndEveningPower` are kept; the count of these rows is what the
 // report shows.
 var rows=RateTablePicker.LoadRows().Where(DelegateCache.Instance.HasDayAndEveningPower).ToList();
 rowsState=rows.Count>0 ? $"{StringTable.Text9726()}{rows.Count}{StringTable.Text371()}" : StringTable.Text522();
 var board=new VruRecord {Building=StringTable.Text9727(),GpNumber=StringTable.Text9728(),Board=StringTable.Text9729()};
 var named=new VruRecord {Name=StringTable.Text9730()};
 // `BuildingFromName` fills fields of `named` from its `Name`. The third part of `captionState`
 // reads the `Board` value produced by that call.
 DistributionBoard.BuildingFromName(named);
 captionState=$"{DistributionBoard.PlanCaption(board,settings)}{StringTable.Text525()}{DistributionBoard.Caption(board)}{StringTable.Text525()}{named.Board}";
 var calculator=new Ixdavel.Core.Calc.NetworkCalculator(NetCalc.Reference);
 // At most two rows become consumers. If fewer than two exist, `Text9732` is reported instead of
 // the load result. Success needs an empty problem list and a positive kW value.
 var consumers=rows.Take(2).Select(DelegateCache.Instance.ToConsumer).ToList();
 var load=calculator.Load(consumers,StringTable.Text2460());
 loadState=consumers.Count<2?StringTable.Text9732():load.Problems.Count==0&&load.Kw>0?StringTable.Text6110():$"{StringTable.Text9731()}{string.Join(StringTable.Text525(),load.Problems)}";
 }
 catch(System.Exception ex){loadState=captionState=rowsState=$"{StringTable.Text9647()}{ex.Message.Split('\n')[0]}";}
 // When `rowsState` starts with `Text3300`, only that text is reported, so a changing row count
 // does not alter the first row's value.
 report(group,StringTable.Text9733(),StringTable.Text3300(),rowsState.StartsWith(StringTable.Text3300(),System.StringComparison.Ordinal)?StringTable.Text3300():rowsState);report(group,StringTable.Text9734(),StringTable.Text9735(),captionState);report(group,StringTable.Text9736(),StringTable.Text6110(),loadState);
 }
 [Autodesk.AutoCAD.Runtime.CommandMethod("NZ_DIAG_P129")]
 public void DiagP129()
 =>ErrorLog.Run(StringTable.Text9737(),DelegateCache.Instance.BuildPoleSpanDrawing);
}
