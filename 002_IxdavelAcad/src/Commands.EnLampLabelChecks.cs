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
// Only one key's default is changed, so the other key must read the same before and after.
LampEditContext mA=default;mA.db=db;var settings=ProjectSettings.Load(mA.db);mA.tr=mA.db.TransactionManager.StartTransaction();try{var defaultBefore=EnOut.LabelDefault(mA.db,mA.tr,StringTable.bGQ());var otherBefore=EnOut.LabelDefault(mA.db,mA.tr,StringTable.bGq());EnOut.SetLabelDefault(mA.db,mA.tr,StringTable.bGQ(),StringTable.bIg());var defaultAfter=EnOut.LabelDefault(mA.db,mA.tr,StringTable.bGQ());var otherAfter=EnOut.LabelDefault(mA.db,mA.tr,StringTable.bGq());check(defaultBefore==StringTable.bGV()&&otherBefore==StringTable.bGv()&&defaultAfter==StringTable.bIg()&&otherAfter==StringTable.bGv(),$"{StringTable.bIH()}{defaultBefore}{StringTable.aAL()}{otherBefore}{StringTable.bIh()}{defaultAfter}{StringTable.aAL()}{otherAfter}");
// First throws when the drawing has no lamp. The synced label must hold at least three
// '|'-separated parts or the report indexing throws. The abort discards the label and default
// edits.
mA.lamp=EnOut.All(mA.db,mA.tr,null).First();var textBefore=FindLampAttributeText(ref mA);mA.lamp.Label=StringTable.bIg();EnOut.Update(mA.tr,mA.lamp);EnOut.SyncLabels(mA.db,mA.tr,settings);var textAfter=FindLampAttributeText(ref mA);check(textBefore.StartsWith(EnOut.LabelText(new EnOutLampRecord{Source=mA.lamp.Source})+StringTable.GetString150(),StringComparison.Ordinal)&&textAfter.StartsWith(StringTable.bII(),StringComparison.Ordinal)&&textAfter.ToLowerInvariant().Contains(StringTable.bIi()),$"{StringTable.bIJ()}{textBefore}{StringTable.bIj()}{textAfter}{StringTable.GK()}");mA.tr.Abort();report.AppendLine($"{StringTable.bIK()}{defaultBefore}{StringTable.aTM()}{otherBefore}{StringTable.bIk()}{textAfter.Split('|')[0]}{StringTable.bIL()}{textAfter.Split('|')[1]}{StringTable.Text710()}{textAfter.Split('|')[2]}{StringTable.dd()}");}finally{mA.tr?.Dispose();}}
static internal string BuildTestReport(Database db,Point3d?at){
DescribeContext mA=default;mA.db=db;var sb=new StringBuilder();var settings=ProjectSettings.Load(mA.db);Point3d point;using(var tr=mA.db.TransactionManager.StartTransaction()){
var mC=PoleLayout.AllPoles(mA.db,tr).FirstOrDefault();VruRecord board=DistributionBoard.All(mA.db,tr).FirstOrDefault();
// An explicit point wins. Otherwise the lamp goes 15 m diagonally from the first pole, then from
// the first board, then at the extents centre, e.g. extents 0..100 → (50, 50).
var pick=at??(mC!=null?mC.Position+new Vector3d(settings.ToUnits(15),settings.ToUnits(15),0):board!=null?board.Position+new Vector3d(settings.ToUnits(15),settings.ToUnits(15),0):new Point3d((mA.db.Extmin.X+mA.db.Extmax.X)/2,(mA.db.Extmin.Y+mA.db.Extmax.Y)/2,0));point=pick;
sb.AppendLine($"{StringTable.bIl()}{settings.MetersPerUnit}{StringTable.bIM()}{Drawing.PoleBlockScale(settings).ToString(StringTable.baZ())}{StringTable.bIm()}{point.X.ToString(StringTable.eW())}{StringTable.GetString223()}{point.Y.ToString(StringTable.eW())}{StringTable.dd()}{(board!=null&&mC==null?StringTable.bIN()+DistributionBoard.Title(board):StringTable.GetString30())}");
if(!App.IsConsole||Doc!=null){var ucs=Doc.Editor.CurrentUserCoordinateSystem;var ucsPoint=point.TransformBy(ucs.Inverse());
sb.AppendLine($"{StringTable.bIn()}{(ucs.IsEqualTo(Matrix3d.Identity)?StringTable.bIo():StringTable.bIO())}{StringTable.bIP()}{point.X.ToString(StringTable.eW())}{StringTable.GetString223()}{point.Y.ToString(StringTable.eW())}{StringTable.bIp()}{ucsPoint.X.ToString(StringTable.eW())}{StringTable.GetString223()}{ucsPoint.Y.ToString(StringTable.eW())}{StringTable.bIQ()}{StringTable.bIq()}{(ucsPoint.DistanceTo(point)/1000.0).ToString(StringTable.eX())}{StringTable.bIR()}");}
var mD=(BlockTable)tr.GetObject(mA.db.BlockTableId,OpenMode.ForRead);
sb.AppendLine($"{StringTable.aPY()}{StringTable.azW()}{StringTable.bIr()}{(mD.Has(StringTable.azW())?StringTable.afM():StringTable.FB())}");tr.Commit();}
var mE=settings.Lamps;var mF=new EnOutLampRecord{Position=point,Rotation=.5,Lamp=mE.FirstOrDefault()?.Key??StringTable.GetString30(),HeightM=6,ArmM=.5,TiltDeg=0};
// Committed before describing so the syncs below see the inserted block.
using(var tr=mA.db.TransactionManager.StartTransaction()){mA.id=EnOut.Insert(mA.db,tr,mF,settings);tr.Commit();}
// The same reference is described after each sync stage, so the report shows which stage moved or
// changed it.
sb.AppendLine(DescribeBlockReference(StringTable.bIS(),ref mA));
SyncProject(mA.db,settings);sb.AppendLine(DescribeBlockReference(StringTable.bIs(),ref mA));
LiveSync.SyncDatabase(mA.db,null,null,null,new HashSet<string>{StringTable.bGs()});sb.AppendLine(DescribeBlockReference(StringTable.bIT(),ref mA));
LiveSync.SyncDatabase(mA.db,null,null,null,null);sb.AppendLine(DescribeBlockReference(StringTable.bIt(),ref mA));
sb.AppendLine(StringTable.bIU()+CableLayout.HandleOf(mA.id));return sb.ToString();}
static internal void ValidateNetworkCalc(Database db,StringBuilder report,Action<bool,string> check){var settings=ProjectSettings.Load(db);string phaseSummary,supplySummary;
using(var tr=db.TransactionManager.StartTransaction()){
List<KlLineRecord>lines =PoleLayout.AllLines(db,tr);var firstLine=lines.First(A=>A.Number==1);
// Phases and locks are cleared first, so every row must come out with AutoPhase set for the check
// below to pass.
foreach(var pole in PoleLayout.Walk(tr,firstLine,lines,PoleLayout.AllPoles(db,tr),settings,null)){pole.Phase=StringTable.GetString30();pole.PhaseLock=false;PoleLayout.Update(db,tr,pole);}
var calc=EnCalc.Calculate(db,tr,settings,_=>(null,null)).First(A=>A.RootId==firstLine.Id);var rows=calc.Lines.SelectMany(A=>A.Rows).ToList();
var docTable=BuildDocTable(db,tr,settings);var composite=docTable.Composite;var erpRow=composite.First(A=>A.Title.StartsWith("doc.erp",StringComparison.Ordinal)).Rows.First(A=>A[0]=="КЛ 10.11.204").Skip(1).Where(A=>!string.IsNullOrEmpty(A)).ToList();var metalTable=composite.First(A=>A.Title.StartsWith("Металлоконструкции.pdf",StringComparison.Ordinal));
var problems=PoleLayout.Check(db,tr,settings);check(calc.Calculated&&rows.Count>0&&rows.All(A=>A.PhaseAuto&&A.Ik1A.HasValue)&&rows.Any(A=>A.CurrentA>0)&&erpRow.All(A=>A.Length>6)&&metalTable.Rows.Any(A=>A[0]=="КОР3178")&&!metalTable.Rows.Any(A=>A.Any(B=>B.Contains("VOL_CLASS")))&&docTable.Warnings.Any(A=>A.Contains("EN_PLN"))&&problems.Any(A=>A.Contains("полюс 3 узла 3")),$"{StringTable.bIu()}{calc.Calculated}{StringTable.Text710()}{string.Join(StringTable.Fc(),calc.Problems)}{StringTable.bIV()}{calc.AutoPhases.Count}{StringTable.bIv()}{string.Join(StringTable.GetString53(),erpRow.Take(6))}{StringTable.bIW()}");
// Calculated phases are joined with "+" per pole because a pole can have several rows. nn3 counts
// poles whose written phase differs, and a pole missing after AssignPhases counts as a mismatch.
var calcPhases=rows.GroupBy(A=>A.Pole.Id).ToDictionary(A=>A.Key,A=>string.Join("+",A.Select(B=>B.Phase)));PoleLayout.AssignPhases(db,tr,firstLine,settings);var written=PoleLayout.Walk(tr,firstLine,PoleLayout.AllLines(db,tr),PoleLayout.AllPoles(db,tr),settings,null).ToDictionary(A=>A.Id,A=>A.Phase);int nn3=calcPhases.Count(A=>(written.TryGetValue(A.Key,out string o2)?o2:StringTable.GetString30())!=A.Value);
// Aborting discards the cleared and reassigned phases, leaving the drawing unchanged.
check(nn3==0,$"{StringTable.bIw()}{nn3}{StringTable.BCU()}");phaseSummary=$"{StringTable.bIX()}{calc.AutoPhases.Count}{StringTable.bIx()}";tr.Abort();}
// A 90 m line running south from the first feed point, at a 30 m spacing, is why exactly 3
// poles are expected below.
using(var tr=db.TransactionManager.StartTransaction()){double sik=0;var feed=FeedChecks.All(db,tr).First();var line=CreateLine(db,tr,new[]{feed.Position,feed.Position+new Vector3d(0,-settings.ToUnits(90),0)},settings,out _,out _);
var poleCount=PlacePolesOnLine(db,tr,line,new EnPoleRecord{Series=StringTable.aSZ(),HeightM=9,Bracket=StringTable.aSz(),LampW=84,CosPhi=.95,RiseM=1},30,false,false,settings).Count;check(poleCount==3&&line.StartId==feed.Id,$"{StringTable.bIY()}{poleCount}{StringTable.bIy()}{line.StartId==feed.Id}");
// Expected supply current is phase voltage in volts over Zt3, e.g. 0.23 kV → 230 / 0.5 = 460. A
// null Zt3 gives NaN, and the check below then fails through the zt3>0 guard.
var supplyCalc=EnCalc.Calculate(db,tr,settings,EnCalc.SupplyFromLast(tr)).First(A=>A.RootId==line.Id);var zt3=new NetworkCalculator(NetCalc.Reference).TransformerZt3(feed.TransformerOf(line.Bus));var expectedIk1=NetCalc.Reference.UPhaseKv*1000/zt3.GetValueOrDefault(double.NaN);var supplyRows=supplyCalc.Lines[0].Rows;
// The supply Ik1 must equal the computed value within 1e-6, no row may exceed it, and Ik1 must
// never rise from one row to the next along the line.
bool qm=false;if(supplyCalc.Calculated&&zt3>0&&supplyCalc.SupplyIk1A.HasValue){sik=supplyCalc.SupplyIk1A.Value;qm=Math.Abs(sik-expectedIk1)<1e-6&&supplyCalc.SupplyIkSource.Contains(StringTable.bIZ())&&supplyRows.All(A=>A.Ik1A<=sik)&&supplyRows.Zip(supplyRows.Skip(1),(A,B)=>A.Ik1A>=B.Ik1A).All(A=>A);}
check(qm,$"{StringTable.bIz()}{supplyCalc.SupplyIk1A}{StringTable.azi()}{supplyCalc.SupplyIkSource}{StringTable.biA()}{expectedIk1.ToString(StringTable.qB())}{StringTable.bia()}{string.Join(StringTable.GetString53(),supplyRows.Select(A=>$"{A.Ik1A}"))}{StringTable.Fc()}{string.Join(StringTable.Fc(),supplyCalc.Problems)}");
supplySummary=$"{StringTable.biB()}{App.Num(expectedIk1,StringTable.GetString342())}{StringTable.bib()}{string.Join(StringTable.sf(),supplyRows.Select(A=>$"{A.Ik1A}"))}{StringTable.vF()}";tr.Abort();}
report.AppendLine($"{StringTable.biC()}{phaseSummary}{StringTable.Fc()}{supplySummary}");
}}}
