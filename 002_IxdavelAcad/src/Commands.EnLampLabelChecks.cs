/*
 * Runs self-checks and builds a diagnostic report against a live drawing database. Each verifier
 * opens its own transaction and changes label defaults, lamps, poles or lines. It passes each
 * outcome, with a message, to the caller's check callback and adds a summary to the shared
 * StringBuilder. On the normal path it then aborts, so the drawing keeps its state.
 * BuildTestReport differs: it commits a new lamp and records how its block reference looks after
 * each successive sync pass.
 */
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Lighting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace Ixdavel.Acad{public partial class Commands{
static internal void VerifyLampLabels(Database db,StringBuilder report,Action<bool,string> check){
// The two default keys start at fixed expected values, so this assumes a drawing in a known state.
// Only the first key is changed, and the check requires the second key to stay as it was, so
// setting one default must not leak into the other.
LampEditContext context=default;context.db=db;var settings=ProjectSettings.Load(context.db);context.tr=context.db.TransactionManager.StartTransaction();try{var defaultBefore=EnOut.LabelDefault(context.db,context.tr,StringTable.bGQ());var otherBefore=EnOut.LabelDefault(context.db,context.tr,StringTable.bGq());EnOut.SetLabelDefault(context.db,context.tr,StringTable.bGQ(),StringTable.bIg());var defaultAfter=EnOut.LabelDefault(context.db,context.tr,StringTable.bGQ());var otherAfter=EnOut.LabelDefault(context.db,context.tr,StringTable.bGq());check(defaultBefore==StringTable.bGV()&&otherBefore==StringTable.bGv()&&defaultAfter==StringTable.bIg()&&otherAfter==StringTable.bGv(),$"{StringTable.bIH()}{defaultBefore}{StringTable.aAL()}{otherBefore}{StringTable.bIh()}{defaultAfter}{StringTable.aAL()}{otherAfter}");
// First throws on a drawing with no lamps. context.lamp is set before FindLampAttributeText, which
// reads through the context. Abort rolls back both the default and the relabel. The report splits
// textAfter on '|' and indexes three parts, so the synced text needs at least three fields or the
// indexing throws.
context.lamp=EnOut.All(context.db,context.tr,null).First();var textBefore=FindLampAttributeText(ref context);context.lamp.Label=StringTable.bIg();EnOut.Update(context.tr,context.lamp);EnOut.SyncLabels(context.db,context.tr,settings);var textAfter=FindLampAttributeText(ref context);check(textBefore.StartsWith(EnOut.LabelText(new EnOutLampRecord{Source=context.lamp.Source})+StringTable.GetString150(),StringComparison.Ordinal)&&textAfter.StartsWith(StringTable.bII(),StringComparison.Ordinal)&&textAfter.ToLowerInvariant().Contains(StringTable.bIi()),$"{StringTable.bIJ()}{textBefore}{StringTable.bIj()}{textAfter}{StringTable.GK()}");context.tr.Abort();report.AppendLine($"{StringTable.bIK()}{defaultBefore}{StringTable.aTM()}{otherBefore}{StringTable.bIk()}{textAfter.Split('|')[0]}{StringTable.bIL()}{textAfter.Split('|')[1]}{StringTable.Text710()}{textAfter.Split('|')[2]}{StringTable.dd()}");}finally{context.tr?.Dispose();}}
/// <summary>
/// Returns the report text; unlike the verifiers it leaves the inserted lamp in the drawing.
/// </summary>
static internal string BuildTestReport(Database db,Point3d?at){
DescribeContext context=default;context.db=db;var sb=new StringBuilder();var settings=ProjectSettings.Load(context.db);Point3d point;using(var tr=context.db.TransactionManager.StartTransaction()){
var firstPole=PoleLayout.AllPoles(context.db,tr).FirstOrDefault();VruRecord board=DistributionBoard.All(context.db,tr).FirstOrDefault();
// Precedence is the explicit point, then the first pole, then the first board, then the centre of
// the drawing extents. For example, with no poles, a board at (100,200) and ToUnits(15)=15, the
// pick is (115,215).
var pick=at??(firstPole!=null?firstPole.Position+new Vector3d(settings.ToUnits(15),settings.ToUnits(15),0):board!=null?board.Position+new Vector3d(settings.ToUnits(15),settings.ToUnits(15),0):new Point3d((context.db.Extmin.X+context.db.Extmax.X)/2,(context.db.Extmin.Y+context.db.Extmax.Y)/2,0));point=pick;
sb.AppendLine($"{StringTable.bIl()}{settings.MetersPerUnit}{StringTable.bIM()}{Drawing.PoleBlockScale(settings).ToString(StringTable.baZ())}{StringTable.bIm()}{point.X.ToString(StringTable.eW())}{StringTable.GetString223()}{point.Y.ToString(StringTable.eW())}{StringTable.dd()}{(board!=null&&firstPole==null?StringTable.bIN()+DistributionBoard.Title(board):StringTable.GetString30())}");
// The UCS lines are written only when an editor may be present; the WCS point is mapped into the
// UCS by the inverse of the current UCS matrix.
if(!App.IsConsole||Doc!=null){var ucs=Doc.Editor.CurrentUserCoordinateSystem;var ucsPoint=point.TransformBy(ucs.Inverse());
// The shift between the WCS and UCS coordinates is divided by 1000, so a 2500-unit shift prints as
// 2.5.
sb.AppendLine($"{StringTable.bIn()}{(ucs.IsEqualTo(Matrix3d.Identity)?StringTable.bIo():StringTable.bIO())}{StringTable.bIP()}{point.X.ToString(StringTable.eW())}{StringTable.GetString223()}{point.Y.ToString(StringTable.eW())}{StringTable.bIp()}{ucsPoint.X.ToString(StringTable.eW())}{StringTable.GetString223()}{ucsPoint.Y.ToString(StringTable.eW())}{StringTable.bIQ()}{StringTable.bIq()}{(ucsPoint.DistanceTo(point)/1000.0).ToString(StringTable.eX())}{StringTable.bIR()}");}
var blockTable=(BlockTable)tr.GetObject(context.db.BlockTableId,OpenMode.ForRead);
// This first transaction only reads, so Commit simply ends it.
sb.AppendLine($"{StringTable.aPY()}{StringTable.azW()}{StringTable.bIr()}{(blockTable.Has(StringTable.azW())?StringTable.afM():StringTable.FB())}");tr.Commit();}
// If the settings hold no lamps, the lamp key falls back to the table string instead of throwing.
var lamps=settings.Lamps;var newLamp=new EnOutLampRecord{Position=point,Rotation=.5,Lamp=lamps.FirstOrDefault()?.Key??StringTable.GetString30(),HeightM=6,ArmM=.5,TiltDeg=0};
// Committed so the lamp persists and the later sync passes see it; context.id carries its id into
// every DescribeBlockReference call.
using(var tr=context.db.TransactionManager.StartTransaction()){context.id=EnOut.Insert(context.db,tr,newLamp,settings);tr.Commit();}
sb.AppendLine(DescribeBlockReference(StringTable.bIS(),ref context));
// The snapshots are cumulative: a full project sync, then a LiveSync limited to one set entry,
// then an unrestricted LiveSync.
SyncProject(context.db,settings);sb.AppendLine(DescribeBlockReference(StringTable.bIs(),ref context));
LiveSync.SyncDatabase(context.db,null,null,null,new HashSet<string>{StringTable.bGs()});sb.AppendLine(DescribeBlockReference(StringTable.bIT(),ref context));
LiveSync.SyncDatabase(context.db,null,null,null,null);sb.AppendLine(DescribeBlockReference(StringTable.bIt(),ref context));
// The handle is printed so the inserted lamp can be located afterwards.
sb.AppendLine(StringTable.bIU()+CableLayout.HandleOf(context.id));return sb.ToString();}
static internal void ValidateNetworkCalc(Database db,StringBuilder report,Action<bool,string> check){var settings=ProjectSettings.Load(db);string phaseSummary,supplySummary;
using(var tr=db.TransactionManager.StartTransaction()){
// Requires a line numbered 1; First throws otherwise.
List<KlLineRecord>lines =PoleLayout.AllLines(db,tr);var firstLine=lines.First(line=>line.Number==1);
// Clearing phase and lock on every walked pole forces the calculation to assign phases itself,
// which the PhaseAuto requirement below relies on.
foreach(var pole in PoleLayout.Walk(tr,firstLine,lines,PoleLayout.AllPoles(db,tr),settings,null)){pole.Phase=StringTable.GetString30();pole.PhaseLock=false;PoleLayout.Update(db,tr,pole);}
var calc=EnCalc.Calculate(db,tr,settings,_=>(null,null)).First(result=>result.RootId==firstLine.Id);var rows=calc.Lines.SelectMany(calcLine=>calcLine.Rows).ToList();
// The erp row keeps the non-empty cells after its first, label, column; each must be longer than
// six characters.
var docTable=BuildDocTable(db,tr,settings);var composite=docTable.Composite;var erpRow=composite.First(table=>table.Title.StartsWith("doc.erp",StringComparison.Ordinal)).Rows.First(row=>row[0]=="КЛ 10.11.204").Skip(1).Where(cell=>!string.IsNullOrEmpty(cell)).ToList();var metalTable=composite.First(table=>table.Title.StartsWith("Металлоконструкции.pdf",StringComparison.Ordinal));
// One boolean covers calculation results, document tables, document warnings and the
// PoleLayout.Check problems, so any single failure fails the whole check. The message shows the
// first six erp cells.
var problems=PoleLayout.Check(db,tr,settings);check(calc.Calculated&&rows.Count>0&&rows.All(row=>row.PhaseAuto&&row.Ik1A.HasValue)&&rows.Any(row=>row.CurrentA>0)&&erpRow.All(cell=>cell.Length>6)&&metalTable.Rows.Any(row=>row[0]=="КОР3178")&&!metalTable.Rows.Any(row=>row.Any(cell=>cell.Contains("VOL_CLASS")))&&docTable.Warnings.Any(warning=>warning.Contains("EN_PLN"))&&problems.Any(problem=>problem.Contains("полюс 3 узла 3")),$"{StringTable.bIu()}{calc.Calculated}{StringTable.Text710()}{string.Join(StringTable.Fc(),calc.Problems)}{StringTable.bIV()}{calc.AutoPhases.Count}{StringTable.bIv()}{string.Join(StringTable.GetString53(),erpRow.Take(6))}{StringTable.bIW()}");
// Calculated phases are joined with "+" per pole because a pole can have several rows. mismatches counts
// poles whose written phase differs, and a pole missing after AssignPhases counts as a mismatch.
var calcPhases=rows.GroupBy(row=>row.Pole.Id).ToDictionary(group=>group.Key,group=>string.Join("+",group.Select(row=>row.Phase)));PoleLayout.AssignPhases(db,tr,firstLine,settings);var written=PoleLayout.Walk(tr,firstLine,PoleLayout.AllLines(db,tr),PoleLayout.AllPoles(db,tr),settings,null).ToDictionary(pole=>pole.Id,pole=>pole.Phase);int mismatches=calcPhases.Count(kv=>(written.TryGetValue(kv.Key,out string writtenPhase)?writtenPhase:StringTable.GetString30())!=kv.Value);
// Abort undoes the cleared phases and everything AssignPhases wrote.
check(mismatches==0,$"{StringTable.bIw()}{mismatches}{StringTable.BCU()}");phaseSummary=$"{StringTable.bIX()}{calc.AutoPhases.Count}{StringTable.bIx()}";tr.Abort();}
// A 90 m line running south from the first feed point, at a 30 m spacing, is why exactly 3
// poles are expected below.
using(var tr=db.TransactionManager.StartTransaction()){double supplyIk1=0;var feed=FeedChecks.All(db,tr).First();var line=CreateLine(db,tr,new[]{feed.Position,feed.Position+new Vector3d(0,-settings.ToUnits(90),0)},settings,out _,out _);
// line.StartId equal to feed.Id confirms the new line was attached to the feed it starts on.
var poleCount=PlacePolesOnLine(db,tr,line,new EnPoleRecord{Series=StringTable.aSZ(),HeightM=9,Bracket=StringTable.aSz(),LampW=84,CosPhi=.95,RiseM=1},30,false,false,settings).Count;check(poleCount==3&&line.StartId==feed.Id,$"{StringTable.bIY()}{poleCount}{StringTable.bIy()}{line.StartId==feed.Id}");
// Expected supply current is phase voltage in volts over Zt3, e.g. 0.23 kV → 230 / 0.5 = 460. A
// null Zt3 gives NaN, and the check below then fails through the zt3>0 guard.
var supplyCalc=EnCalc.Calculate(db,tr,settings,EnCalc.SupplyFromLast(tr)).First(result=>result.RootId==line.Id);var zt3=new NetworkCalculator(NetCalc.Reference).TransformerZt3(feed.TransformerOf(line.Bus));var expectedIk1=NetCalc.Reference.UPhaseKv*1000/zt3.GetValueOrDefault(double.NaN);var supplyRows=supplyCalc.Lines[0].Rows;
// A null Ik1A compares false, so any row without it fails. Zip pairs each row with the next,
// requiring the value never to rise along the line: [460, 300, 300] passes, [300, 320] fails. No
// row may exceed the supply value.
bool supplyOk=false;if(supplyCalc.Calculated&&zt3>0&&supplyCalc.SupplyIk1A.HasValue){supplyIk1=supplyCalc.SupplyIk1A.Value;supplyOk=Math.Abs(supplyIk1-expectedIk1)<1e-6&&supplyCalc.SupplyIkSource.Contains(StringTable.bIZ())&&supplyRows.All(row=>row.Ik1A<=supplyIk1)&&supplyRows.Zip(supplyRows.Skip(1),(row,next)=>row.Ik1A>=next.Ik1A).All(notRising=>notRising);}
check(supplyOk,$"{StringTable.bIz()}{supplyCalc.SupplyIk1A}{StringTable.azi()}{supplyCalc.SupplyIkSource}{StringTable.biA()}{expectedIk1.ToString(StringTable.qB())}{StringTable.bia()}{string.Join(StringTable.GetString53(),supplyRows.Select(row=>$"{row.Ik1A}"))}{StringTable.Fc()}{string.Join(StringTable.Fc(),supplyCalc.Problems)}");
// Abort removes the test line and its poles.
supplySummary=$"{StringTable.biB()}{App.Num(expectedIk1,StringTable.GetString342())}{StringTable.bib()}{string.Join(StringTable.sf(),supplyRows.Select(row=>$"{row.Ik1A}"))}{StringTable.vF()}";tr.Abort();}
// Both summaries go into one report line, so both transactions must finish first.
report.AppendLine($"{StringTable.biC()}{phaseSummary}{StringTable.Fc()}{supplySummary}");
}}}
