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
static internal void VerifyLampLabels(Database my,StringBuilder mz,Action<bool,string> na){
// Only one key's default is changed, so the other key must read the same before and after.
LampEditContext mA=default;mA.db=my;var nb=ProjectSettings.Load(mA.db);mA.tr=mA.db.TransactionManager.StartTransaction();try{var nc=EnOut.LabelDefault(mA.db,mA.tr,StringTable.bGQ());var nd=EnOut.LabelDefault(mA.db,mA.tr,StringTable.bGq());EnOut.SetLabelDefault(mA.db,mA.tr,StringTable.bGQ(),StringTable.bIg());var ne=EnOut.LabelDefault(mA.db,mA.tr,StringTable.bGQ());var nf=EnOut.LabelDefault(mA.db,mA.tr,StringTable.bGq());na(nc==StringTable.bGV()&&nd==StringTable.bGv()&&ne==StringTable.bIg()&&nf==StringTable.bGv(),$"{StringTable.bIH()}{nc}{StringTable.aAL()}{nd}{StringTable.bIh()}{ne}{StringTable.aAL()}{nf}");
// First throws when the drawing has no lamp. The synced label must hold at least three
// '|'-separated parts or the report indexing throws. The abort discards the label and default
// edits.
mA.lamp=EnOut.All(mA.db,mA.tr,null).First();var ng=FindLampAttributeText(ref mA);mA.lamp.Label=StringTable.bIg();EnOut.Update(mA.tr,mA.lamp);EnOut.SyncLabels(mA.db,mA.tr,nb);var nh=FindLampAttributeText(ref mA);na(ng.StartsWith(EnOut.LabelText(new EnOutLampRecord{Source=mA.lamp.Source})+StringTable.GetString150(),StringComparison.Ordinal)&&nh.StartsWith(StringTable.bII(),StringComparison.Ordinal)&&nh.ToLowerInvariant().Contains(StringTable.bIi()),$"{StringTable.bIJ()}{ng}{StringTable.bIj()}{nh}{StringTable.GK()}");mA.tr.Abort();mz.AppendLine($"{StringTable.bIK()}{nc}{StringTable.aTM()}{nd}{StringTable.bIk()}{nh.Split('|')[0]}{StringTable.bIL()}{nh.Split('|')[1]}{StringTable.Text710()}{nh.Split('|')[2]}{StringTable.dd()}");}finally{mA.tr?.Dispose();}}
static internal string BuildTestReport(Database my,Point3d?mz){
DescribeContext mA=default;mA.db=my;var nb=new StringBuilder();var nc=ProjectSettings.Load(mA.db);Point3d nd;using(var ne=mA.db.TransactionManager.StartTransaction()){
var mC=PoleLayout.AllPoles(mA.db,ne).FirstOrDefault();VruRecord no=DistributionBoard.All(mA.db,ne).FirstOrDefault();
// An explicit point wins. Otherwise the lamp goes 15 m diagonally from the first pole, then from
// the first board, then at the extents centre, e.g. extents 0..100 → (50, 50).
var np=mz??(mC!=null?mC.Position+new Vector3d(nc.ToUnits(15),nc.ToUnits(15),0):no!=null?no.Position+new Vector3d(nc.ToUnits(15),nc.ToUnits(15),0):new Point3d((mA.db.Extmin.X+mA.db.Extmax.X)/2,(mA.db.Extmin.Y+mA.db.Extmax.Y)/2,0));nd=np;
nb.AppendLine($"{StringTable.bIl()}{nc.MetersPerUnit}{StringTable.bIM()}{Drawing.PoleBlockScale(nc).ToString(StringTable.baZ())}{StringTable.bIm()}{nd.X.ToString(StringTable.eW())}{StringTable.GetString223()}{nd.Y.ToString(StringTable.eW())}{StringTable.dd()}{(no!=null&&mC==null?StringTable.bIN()+DistributionBoard.Title(no):StringTable.GetString30())}");
if(!App.IsConsole||Doc!=null){var nf=Doc.Editor.CurrentUserCoordinateSystem;var ng=nd.TransformBy(nf.Inverse());
nb.AppendLine($"{StringTable.bIn()}{(nf.IsEqualTo(Matrix3d.Identity)?StringTable.bIo():StringTable.bIO())}{StringTable.bIP()}{nd.X.ToString(StringTable.eW())}{StringTable.GetString223()}{nd.Y.ToString(StringTable.eW())}{StringTable.bIp()}{ng.X.ToString(StringTable.eW())}{StringTable.GetString223()}{ng.Y.ToString(StringTable.eW())}{StringTable.bIQ()}{StringTable.bIq()}{(ng.DistanceTo(nd)/1000.0).ToString(StringTable.eX())}{StringTable.bIR()}");}
var mD=(BlockTable)ne.GetObject(mA.db.BlockTableId,OpenMode.ForRead);
nb.AppendLine($"{StringTable.aPY()}{StringTable.azW()}{StringTable.bIr()}{(mD.Has(StringTable.azW())?StringTable.afM():StringTable.FB())}");ne.Commit();}
var mE=nc.Lamps;var mF=new EnOutLampRecord{Position=nd,Rotation=.5,Lamp=mE.FirstOrDefault()?.Key??StringTable.GetString30(),HeightM=6,ArmM=.5,TiltDeg=0};
// Committed before describing so the syncs below see the inserted block.
using(var ne=mA.db.TransactionManager.StartTransaction()){mA.id=EnOut.Insert(mA.db,ne,mF,nc);ne.Commit();}
// The same reference is described after each sync stage, so the report shows which stage moved or
// changed it.
nb.AppendLine(DescribeBlockReference(StringTable.bIS(),ref mA));
SyncProject(mA.db,nc);nb.AppendLine(DescribeBlockReference(StringTable.bIs(),ref mA));
LiveSync.SyncDatabase(mA.db,null,null,null,new HashSet<string>{StringTable.bGs()});nb.AppendLine(DescribeBlockReference(StringTable.bIT(),ref mA));
LiveSync.SyncDatabase(mA.db,null,null,null,null);nb.AppendLine(DescribeBlockReference(StringTable.bIt(),ref mA));
nb.AppendLine(StringTable.bIU()+CableLayout.HandleOf(mA.id));return nb.ToString();}
static internal void ValidateNetworkCalc(Database my,StringBuilder mz,Action<bool,string> na){var nb=ProjectSettings.Load(my);string nc,nd;
using(var ne=my.TransactionManager.StartTransaction()){
List<KlLineRecord>nf =PoleLayout.AllLines(my,ne);var firstLine=nf.First(A=>A.Number==1);
// Phases and locks are cleared first, so every row must come out with AutoPhase set for the check
// below to pass.
foreach(var ng in PoleLayout.Walk(ne,firstLine,nf,PoleLayout.AllPoles(my,ne),nb,null)){ng.Phase=StringTable.GetString30();ng.PhaseLock=false;PoleLayout.Update(my,ne,ng);}
var nh=EnCalc.Calculate(my,ne,nb,_=>(null,null)).First(A=>A.RootId==firstLine.Id);var ni=nh.Lines.SelectMany(A=>A.Rows).ToList();
var nj=BuildDocTable(my,ne,nb);var composite=nj.Composite;var nm=composite.First(A=>A.Title.StartsWith("doc.erp",StringComparison.Ordinal)).Rows.First(A=>A[0]=="КЛ 10.11.204").Skip(1).Where(A=>!string.IsNullOrEmpty(A)).ToList();var nn=composite.First(A=>A.Title.StartsWith("Металлоконструкции.pdf",StringComparison.Ordinal));
var nk=PoleLayout.Check(my,ne,nb);na(nh.Calculated&&ni.Count>0&&ni.All(A=>A.PhaseAuto&&A.Ik1A.HasValue)&&ni.Any(A=>A.CurrentA>0)&&nm.All(A=>A.Length>6)&&nn.Rows.Any(A=>A[0]=="КОР3178")&&!nn.Rows.Any(A=>A.Any(B=>B.Contains("VOL_CLASS")))&&nj.Warnings.Any(A=>A.Contains("EN_PLN"))&&nk.Any(A=>A.Contains("полюс 3 узла 3")),$"{StringTable.bIu()}{nh.Calculated}{StringTable.Text710()}{string.Join(StringTable.Fc(),nh.Problems)}{StringTable.bIV()}{nh.AutoPhases.Count}{StringTable.bIv()}{string.Join(StringTable.GetString53(),nm.Take(6))}{StringTable.bIW()}");
// Calculated phases are joined with "+" per pole because a pole can have several rows. nn3 counts
// poles whose written phase differs, and a pole missing after AssignPhases counts as a mismatch.
var nl=ni.GroupBy(A=>A.Pole.Id).ToDictionary(A=>A.Key,A=>string.Join("+",A.Select(B=>B.Phase)));PoleLayout.AssignPhases(my,ne,firstLine,nb);var written=PoleLayout.Walk(ne,firstLine,PoleLayout.AllLines(my,ne),PoleLayout.AllPoles(my,ne),nb,null).ToDictionary(A=>A.Id,A=>A.Phase);int nn3=nl.Count(A=>(written.TryGetValue(A.Key,out string o2)?o2:StringTable.GetString30())!=A.Value);
// Aborting discards the cleared and reassigned phases, leaving the drawing unchanged.
na(nn3==0,$"{StringTable.bIw()}{nn3}{StringTable.BCU()}");nc=$"{StringTable.bIX()}{nh.AutoPhases.Count}{StringTable.bIx()}";ne.Abort();}
// A 90 m line running south from the first feed point, at a 30 m spacing, is why exactly 3
// poles are expected below.
using(var nr=my.TransactionManager.StartTransaction()){double sik=0;var ns=FeedChecks.All(my,nr).First();var line=CreateLine(my,nr,new[]{ns.Position,ns.Position+new Vector3d(0,-nb.ToUnits(90),0)},nb,out _,out _);
var nv=PlacePolesOnLine(my,nr,line,new EnPoleRecord{Series=StringTable.aSZ(),HeightM=9,Bracket=StringTable.aSz(),LampW=84,CosPhi=.95,RiseM=1},30,false,false,nb).Count;na(nv==3&&line.StartId==ns.Id,$"{StringTable.bIY()}{nv}{StringTable.bIy()}{line.StartId==ns.Id}");
// Expected supply current is phase voltage in volts over Zt3, e.g. 0.23 kV → 230 / 0.5 = 460. A
// null Zt3 gives NaN, and the check below then fails through the nw>0 guard.
var nt=EnCalc.Calculate(my,nr,nb,EnCalc.SupplyFromLast(nr)).First(A=>A.RootId==line.Id);var nw=new NetworkCalculator(NetCalc.Reference).TransformerZt3(ns.TransformerOf(line.Bus));var nx=NetCalc.Reference.UPhaseKv*1000/nw.GetValueOrDefault(double.NaN);var ny=nt.Lines[0].Rows;
// The supply Ik1 must equal the computed value within 1e-6, no row may exceed it, and Ik1 must
// never rise from one row to the next along the line.
bool qm=false;if(nt.Calculated&&nw>0&&nt.SupplyIk1A.HasValue){sik=nt.SupplyIk1A.Value;qm=Math.Abs(sik-nx)<1e-6&&nt.SupplyIkSource.Contains(StringTable.bIZ())&&ny.All(A=>A.Ik1A<=sik)&&ny.Zip(ny.Skip(1),(A,B)=>A.Ik1A>=B.Ik1A).All(A=>A);}
na(qm,$"{StringTable.bIz()}{nt.SupplyIk1A}{StringTable.azi()}{nt.SupplyIkSource}{StringTable.biA()}{nx.ToString(StringTable.qB())}{StringTable.bia()}{string.Join(StringTable.GetString53(),ny.Select(A=>$"{A.Ik1A}"))}{StringTable.Fc()}{string.Join(StringTable.Fc(),nt.Problems)}");
nd=$"{StringTable.biB()}{App.Num(nx,StringTable.GetString342())}{StringTable.bib()}{string.Join(StringTable.sf(),ny.Select(A=>$"{A.Ik1A}"))}{StringTable.vF()}";nr.Abort();}
mz.AppendLine($"{StringTable.biC()}{nc}{StringTable.Fc()}{nd}");
}}}
