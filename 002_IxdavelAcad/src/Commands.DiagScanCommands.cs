/*
 * Audits the orientation of annotation objects in model space and registers diagnostic commands.
 * ScanBlockAngles walks every model-space entity, uses the role stored in its extension data to
 * choose an angle test, and feeds each pass or fail result into one AttributeRotationStats
 * instance under a per-category key. Once the walk ends, it writes one summary line per key to the
 * caller's log. The command methods each hand a labelled routine to ErrorLog.Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadTools;
using App.Text;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Writes per-category orientation statistics for model space into log. samples defaults to
        /// null and is passed to the stats object unchanged. tr must be active, because entities
        /// are opened through it and a dimension may be upgraded for write.
        /// </summary>
        private static void ScanBlockAngles(Database db, Transaction tr, double threshold, System.Text.StringBuilder log, System.Collections.Generic.Dictionary<string, Autodesk.AutoCAD.DatabaseServices.ObjectId> samples = null)
        {
            var stats = new AttributeRotationStats();
            stats.Threshold = threshold;
            stats.samples = samples;
            stats.Transaction = tr;
            // The statistics are keyed by string in a SortedDictionary, so the summary lines at
            // the end come out in key order rather than in drawing order.
            stats.stat = new SortedDictionary<string, (int, int, List<string>)>();
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            foreach (ObjectId si in ms)
            {
                // Erased entries can still be enumerated from the block table record, so they are
                // skipped before being opened.
                if (si.IsErased) continue;
                DBObject so = tr.GetObject(si, OpenMode.ForRead);
                // Tables are checked before the extension-data lookup, so a table is counted even
                // when it carries no extension dictionary or stored role.
                if (so is Table table)
                {
                    stats.RecordStatistic(StringTable.aPW(), stats.IsAlignedToAxis(Math.Atan2(table.Direction.Y, table.Direction.X)), si);
                    continue;
                }
                // Any other entity without an extension dictionary, or without data from NzStore,
                // has no role and is not counted.
                if (so.ExtensionDictionary.IsNull) continue;
                var dg = NzStore.Read(tr, so);
                if (dg == null) continue;
                // A missing role entry falls back to a fixed string, so the later comparisons and
                // key building never see null.
                string role = dg.GetValueOrDefault(StringTable.Nw()) ?? StringTable.GetString30();
                // Entities with either of these two roles are excluded from every statistic.
                if (role == StringTable.lI() || role == StringTable.aPg()) continue;
                if (so is BlockReference br)
                {
                    if (Labels.IsLeader(tr, br))
                    {
                        // Only attribute references that have text are tested. All returns true
                        // for an empty sequence, so a leader with no text attributes passes this
                        // part.
                        bool txOk = br.AttributeCollection.Cast<ObjectId>().Select(stats.LookupAttributeReference).Where(DelegateCache.Instance.HasText).All(stats.IsAttributeHorizontal);
                        // The non-short-circuit & evaluates both parts; the entry passes only when
                        // the block rotation is axis-aligned and every text attribute is
                        // horizontal.
                        stats.RecordStatistic($"{StringTable.aPw()}{role}{StringTable.dd()}", stats.IsAlignedToAxis(br.Rotation) & txOk, si);
                        continue;
                    }
                    BlockReference rr = br;
                    if (role == StringTable.aiF())
                    {
                        var tpInfo = FeedChecks.Read(tr, si);
                        // A true ManualRotation decides the result on its own. When
                        // FeedChecks.Read returns null, ?. yields null and == true is false, so
                        // the rotation and attribute checks decide instead.
                        stats.RecordStatistic(StringTable.aPX(), tpInfo?.ManualRotation == true ||
                                            (stats.IsAlignedToAxis(rr.Rotation) && rr.AttributeCollection.Cast<ObjectId>().Select(stats.LookupAttributeReferenceAgain).All(stats.IsAttributeRotated)), si); continue;
                    }
                    BlockReference pr = br;
                    if (role == StringTable.aif())
                    {
                        var ai = DistributionBoard.Read(tr, si);
                        // A null DistributionBoard record counts as a failure. Otherwise the
                        // stored view angle must be axis-aligned, and the block must either be
                        // manually rotated or have a rotation parallel to an axis.
                        stats.RecordStatistic(StringTable.aPx(), ai != null && stats.IsAlignedToAxis(ai.ViewAngle)
                                            && (ai.ManualRotation || stats.IsAxisParallel(pr.Rotation)), si);
                        continue;
                    }
                    BlockReference mr = br;
                    // Blocks reach this point only when their role is one of these five; every
                    // other role is dropped without a statistic.
                    if (role != StringTable.aPH() && role != StringTable.aPh() && role != StringTable.aPI() && role != StringTable.aoz() && role != StringTable.aPi()) continue;
                    stats.RecordStatistic($"{StringTable.aPY()}{role}", stats.IsAlignedToAxis(mr.Rotation), si);
                }
                else if (so is DBText txt)
                {
                    // Single-line text is counted for one role only.
                    if (role != StringTable.aPJ()) continue;
                    stats.RecordStatistic(StringTable.aPy(), stats.IsAlignedToAxis(txt.Rotation), si);
                }
                else if (so is MLeader ml)
                {
                    MText leaderText = ml.MText;
                    stats.RecordStatistic($"{StringTable.aPZ()}{role}{StringTable.dd()}", stats.IsAlignedToAxis(DrawingMath.GetTextAngle(leaderText)), si);
                    // The MText taken from the leader is disposed as soon as its angle has been
                    // read.
                    leaderText.Dispose();
                }
                else if (so is MText mtx)
                {
                    // This role uses a right-half-plane test instead of axis alignment, and its
                    // key has a different suffix.
                    if (role == StringTable.ph()) stats.RecordStatistic($"{StringTable.aPz()}{role}{StringTable.apA()}", stats.IsWithinRightHalfPlane(DrawingMath.GetTextAngle(mtx)), si);
                    else stats.RecordStatistic($"{StringTable.apa()}{role}{StringTable.dd()}", stats.IsAlignedToAxis(DrawingMath.GetTextAngle(mtx)), si);
                }
                else if (so is LineAngularDimension2 lad && role == StringTable.ph())
                {
                    double? measured = null;
                    try
                    {
                        // The dimension was opened for read, so it is upgraded before the
                        // dimension block is recomputed and exploded.
                        lad.UpgradeOpen();
                        lad.RecomputeDimensionBlock(true);
                        var exploded = new DBObjectCollection();
                        lad.Explode(exploded);
                        foreach (DBObject o in exploded)
                        {
                            // Only the first MText or DBText fragment sets measured. Every
                            // exploded object is disposed, whether or not it was used.
                            if (measured == null && o is MText emt) measured = DrawingMath.GetTextAngle(emt);
                            if (measured == null && o is DBText t) measured = t.Rotation;
                            o.Dispose();
                        }
                    }
                    catch { }
                    // Two results are recorded: one for the dimension's own TextRotation property,
                    // and one for the angle actually found in the exploded geometry.
                    stats.RecordStatistic(StringTable.apB(), stats.IsAlignedToAxis(lad.TextRotation), si);
                    stats.RecordStatistic(StringTable.apb(), measured.HasValue && stats.IsAlignedToAxis(measured.Value), si);
                    // Only a measured angle that is not aligned is written out, and writing stops
                    // once the log reaches 200000 characters. Angles are converted from radians by
                    // multiplying by 180/π, so π/2 is logged as 90.
                    if (measured.HasValue && !stats.IsAlignedToAxis(measured.Value) && log.Length < 200000)
                        log.AppendLine(StringTable.apC() + si.Handle + StringTable.apc()
                            + (lad.TextRotation * 180d / Math.PI).ToString(StringTable.eW()) + StringTable.apD()
                            + (measured.Value * 180d / Math.PI).ToString(StringTable.eW()) + StringTable.apd()
                            + (lad.HorizontalRotation * 180d / Math.PI).ToString(StringTable.eW()) + StringTable.ahK());
                }
            }
            // Each summary line shows the first two tuple values for the key. The collected list
            // is joined onto the line only when it is non-empty.
            foreach (var kv in stats.stat)
                log.AppendLine($"{StringTable.abL()}{kv.Key}{StringTable.apE()}{kv.Value.Item1}{StringTable.ape()}{kv.Value.Item2}" + (kv.Value.Item3.Count > 0 ? StringTable.apF() + string.Join(StringTable.GetString223(), kv.Value.Item3) : StringTable.GetString30()));
        }

        /// <summary>
        /// Each command below passes a label from StringTable and a routine to ErrorLog.Run, so the
        /// routine runs under that label.
        /// </summary>
        [CommandMethod("NZ_DIAG_P138")]
        public void DiagP138()
        {
            ErrorLog.Run(StringTable.apf(), DelegateCache.Instance.ExportPlanReport2);
        }

        [CommandMethod("NZ_DIAG_P138_RAZREZ")]
        public void DiagP138Section()
        {
            ErrorLog.Run(StringTable.apG(), DelegateCache.Instance.Generate);
        }

        [CommandMethod("NZ_DIAG_P140")]
        public void DiagP140() { ErrorLog.Run(StringTable.apg(), DelegateCache.Instance.RunReport); }

        [CommandMethod("NZ_DIAG_P140B")]
        public void DiagP140B()
        {
            ErrorLog.Run(StringTable.apH(), ExportSectionReport);
        }

        [CommandMethod("NZ_DIAG_P141")]
        public void DiagP141()
        {
            ErrorLog.Run(StringTable.aph(), ExportTrenchReport);
        }

        [CommandMethod("NZ_DIAG_P165")]
        public void DiagP165()
        {
            ErrorLog.Run(StringTable.apI(), ExportPairingLog);
        }

        [CommandMethod("NZ_DIAG_P167")]
        public void DiagP167()
        {
            ErrorLog.Run(StringTable.api(), DelegateCache.Instance.Execute);
        }

        [CommandMethod("NZ_DIAG_BLOCKS")]
        public void DiagBlocks()
        {
            ErrorLog.Run(StringTable.apJ(), DelegateCache.Instance.WriteLayoutReport);
        }

        /// <summary>
        /// The routine here is a method of this class, not one taken from DelegateCache.
        /// </summary>
        [CommandMethod("NZ_DIAG_BLOCK_EXPLODE")]
        public void DiagBlockExplode()
        {
            ErrorLog.Run(StringTable.apj(), ExportBlockReports);
        }

        [CommandMethod("NZ_DIAG_BLOCK_STATES")]
        public void DiagBlockStates()
        {
            ErrorLog.Run(StringTable.apK(), DelegateCache.Instance.DrawBlockLabels);
        }

        [CommandMethod("NZ_DIAG_TK")]
        public void DiagTk()
        {
            ErrorLog.Run(StringTable.apk(), KlDump);
        }

        [CommandMethod("NZ_DIAG_UCSROT")]
        public void DiagUcsRot()
        {
            ErrorLog.Run(StringTable.apL(), DelegateCache.Instance.WriteTextReport);
        }

        [CommandMethod("NZ_DIAG_P143")]
        public void DiagP143()
        {
            ErrorLog.Run(StringTable.apl(), DelegateCache.Instance.ExtendLineAndRenumber);
        }

        [CommandMethod("NZ_DIAG_P145")]
        public void DiagP145()
        {
            ErrorLog.Run(StringTable.apM(), DelegateCache.Instance.BuildReport);
        }

        [CommandMethod("NZ_DIAG_P145_PAIR")]
        public void DiagP145Pair()
        {
            ErrorLog.Run(StringTable.apm(), DelegateCache.Instance.ExportTrenchList);
        }

        [CommandMethod("NZ_DIAG_P148")]
        public void DiagP148()
        {
            ErrorLog.Run(StringTable.apN(), DelegateCache.Instance.WriteReport);
        }

        [CommandMethod("NZ_DIAG_P146")]
        public void DiagP146()
        {
            ErrorLog.Run(StringTable.apn(), RunMassPick);
        }

        [CommandMethod("NZ_DIAG_P147")]
        public void DiagP147()
        {
            ErrorLog.Run(StringTable.apO(), RunVruUpdate);
        }

        [CommandMethod("NZ_DIAG_CALC")]
        public void DiagCalc()
        {
            // Like the other commands, this one passes a DelegateCache routine to ErrorLog.Run
            // with its own label.
            ErrorLog.Run(StringTable.apo(), DelegateCache.Instance.ExportReport3);
        }
    }
}
