/*
 * Runs a self-check of the lamp catalog against the open drawing and reports each result through
 * the ok callback as a pass flag plus a message. It locates the lamp table file, clears the stored
 * lighting result, rebuilds the project lamp list from that file and then walks the first two
 * poles through a fixed sequence of checks. The sequence covers manual and catalog-driven power,
 * adding a duplicate catalog entry, moving a pole onto it and releasing it back to the main lamp.
 * Each stage reloads settings or pole records in a fresh transaction, so every check reads what
 * the previous stage committed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using App.Text;
using Ixdavel.Core;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Spec;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        internal static void RunLampCheck(Database pb, StringBuilder asb, Action<bool, string> ok)
        {
            // Ищем демонстрационную таблицу светильников рядом со сборкой и выше по дереву папок.
            string? nlampFile = null;
            // Walks from the assembly's folder up through each parent and stops at the first
            // folder holding the table under the expected subfolders, or after the drive root,
            // whose Parent is null.
            for (DirectoryInfo? ddir = new DirectoryInfo(Path.GetDirectoryName(typeof(Commands).Assembly.Location)!); ddir != null && nlampFile == null; ddir = ddir.Parent)
            {
                if (File.Exists(Path.Combine(ddir.FullName, StringTable.DemoRootFolder(), StringTable.DemoLampFolder(), StringTable.LampTableFile())))
                {
                    nlampFile = Path.Combine(ddir.FullName, StringTable.DemoRootFolder(), StringTable.DemoLampFolder(), StringTable.LampTableFile());
                }
            }
            if (nlampFile == null)
            {
                // Without the table nothing below can run, so only this message is appended.
                asb.AppendLine(StringTable.LampTableMissing());
                return;
            }
            // The file's line count becomes the expected size of the stored lamp lines checked
            // later.
            int nlampLen = LampList.ReadLines(nlampFile).Length;

            using (Transaction _ctransChg = pb.TransactionManager.StartTransaction())
            {
                DBDictionary dictChg = (DBDictionary)_ctransChg.GetObject(pb.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (dictChg.Contains(StringTable.LastLightingKey()))
                {
                    // The entry's object id is read before the entry is removed, so the object
                    // itself can still be erased; reversing the two steps would lose the id.
                    _ctransChg.GetObject(dictChg.GetAt(StringTable.LastLightingKey()), OpenMode.ForWrite).Erase();
                    dictChg.Remove(StringTable.LastLightingKey());
                }
                _ctransChg.Commit();
            }
            // An empty lamp list with zero power is saved, and the next load is expected to
            // rebuild the list from the lamp file.
            ProjectSettings eCleanS = ProjectSettings.Load(pb);
            eCleanS.Lamps = new List<LampMark>();
            eCleanS.LampFile = nlampFile;
            eCleanS.LampName = StringTable.DemoLampName();
            eCleanS.LampPowerW = 0;
            eCleanS.LampCos = 0.95;
            eCleanS.Save(pb);

            ProjectSettings psOld = ProjectSettings.Load(pb);
            LampMark? jat = psOld.Lamps.FirstOrDefault();
            // Power is compared with a tolerance, but CosPhi must equal 0.95 exactly; the
            // null-conditional reads let the message build even when no lamp was loaded.
            ok(psOld.Lamps.Count == 1 && jat != null && jat.Key == StringTable.MainLampKey() && jat.HasPhotometry && Math.Abs(jat.PowerW - 109) < 1e-6 && jat.CosPhi == 0.95,
                StringTable.LampCountCaption() + psOld.Lamps.Count + StringTable.GetString223() + jat?.Key + StringTable.MarkCaption() + jat?.Mark + StringTable.PowerCaption() + jat?.PowerW + StringTable.CosCaption() + jat?.CosPhi + StringTable.PhotometryCaption() + jat?.HasPhotometry + StringTable.LampCheckTail());

            // «Рассчитать освещение» — не должно упасть
            ok(Lighting.Load(psOld, out string gerr)?.PowerW > 100, StringTable.LightingCalcFailed() + gerr);

            ObjectId p1;
            ObjectId p2;
            // The holder is a struct, so the helpers receive it by ref to share this one
            // transaction; tr is assigned before any use.
            TransactionHolder4 poleTx;
            poleTx.tr = pb.TransactionManager.StartTransaction();
            using (poleTx.tr)
            {
                // Only poles with a line id are kept, sorted by number with natural ordering, so
                // the pole numbered 2 comes before the one numbered 10.
                var polesB = Ixdavel.Acad.PoleLayout.AllPoles(pb, poleTx.tr).Where(p => !p.LineId.IsNull).OrderBy(p => p.Number, NaturalComparer.Instance).ToList();
                ok(polesB.Count >= 2, StringTable.NoSecondPole());
                if (polesB.Count < 2)
                {
                    // The code itself stops here, because every later step needs two pole ids.
                    return;
                }
                p1 = polesB[0].Id;
                p2 = polesB[1].Id;
                WriteBlockSettings(p1, 60, ref poleTx);
                WriteBlockSettings(p2, 109, ref poleTx);
                poleTx.tr.Commit();
            }
            psOld.Save(pb);

            using (var tr = pb.TransactionManager.StartTransaction())
            {
                List<LampMark> stored = LampList.Load(pb, tr, null);
                // All three conditions must hold; a null line array compares unequal to the
                // expected count and fails the check.
                bool linesOk = LampList.Stored(pb, tr) && stored.Count == 1 && LampList.Lines(pb, tr, stored[0])?.Length == nlampLen;
                ok(linesOk,
                    StringTable.StoredCaption() + LampList.Stored(pb, tr) + StringTable.StoredCountCaption() + stored.Count + StringTable.StoredLinesCaption() + LampList.Lines(pb, tr, stored.FirstOrDefault() ?? new LampMark())?.Length + StringTable.ExpectedCaption() + nlampLen);

                EnPoleRecord p1A = Ixdavel.Acad.PoleLayout.ReadPole(tr, p1);
                EnPoleRecord p2A = Ixdavel.Acad.PoleLayout.ReadPole(tr, p2);
                // The expected result is that pole one keeps its manual 60 W, while pole two is
                // not manual and shows the lamp's 109 W with cos 0.95.
                ok(p1A.Lamp == StringTable.MainLampKey() && p1A.LampWManual && Math.Abs(p1A.LampW - 60) < 1e-9 && p2A.Lamp == StringTable.MainLampKey() && !p2A.LampWManual && Math.Abs(p2A.LampW - 109) < 1e-6 && Math.Abs(p2A.CosPhi - 0.95) < 1e-9,
                    StringTable.PoleLampCaption() + p1A.Number + StringTable.PoleMarkSeparator() + p1A.Lamp + StringTable.GetString223() + p1A.LampW + StringTable.ManualCaption() + p1A.LampWManual + StringTable.SecondPoleCaption() + p2A.Number + StringTable.PoleMarkSeparator() + p2A.Lamp + StringTable.GetString223() + p2A.LampW + StringTable.CosCaption() + p2A.CosPhi + StringTable.SecondManualCaption() + p2A.LampWManual + StringTable.PoleCheckTail());
                tr.Commit();
            }

            // Вторая строка каталога — дубликат с собственной мощностью.
            ProjectSettings psNew = ProjectSettings.Load(pb);
            // With no lamps there is no first entry to change, so the remaining checks are
            // skipped.
            if (psNew.Lamps.Count == 0)
            {
                return;
            }
            psNew.Lamps[0].PowerW = 120;
            // The main lamp is raised to 120 W and a second entry is added at 60 W under the next
            // free key.
            psNew.Lamps.Add(new LampMark { Key = LampCatalog.NextKey(psNew.Lamps), Mark = StringTable.DuplicateLampMark(), PowerW = 60, CosPhi = CoaxialDupShare });
            using (var tr = pb.TransactionManager.StartTransaction())
            {
                LampList.Save(pb, tr, psNew.Lamps);
                tr.Commit();
            }

            int released;
            using (var tr = pb.TransactionManager.StartTransaction())
            {
                List<LampMark> catalog = LampList.Load(pb, tr, null);
                EnPoleRecord p1C = Ixdavel.Acad.PoleLayout.ReadPole(tr, p1);
                EnPoleRecord p2C = Ixdavel.Acad.PoleLayout.ReadPole(tr, p2);
                // Pole one is expected to stay at its manual 60 W, while pole two is expected to
                // follow the main lamp to 120 W.
                ok(catalog.Count == 2 && catalog[1].Key == StringTable.DuplicateLampKey() && Math.Abs(p1C.LampW - 60) < 1e-9 && Math.Abs(p2C.LampW - 120) < 1e-9,
                    StringTable.CatalogCountCaption() + catalog.Count + StringTable.GetString223() + p1C.Number + StringTable.PoleMarkSeparator() + p1C.LampW + StringTable.SecondPoleWattCaption() + p2C.Number + StringTable.PoleMarkSeparator() + p2C.LampW + StringTable.DuplicateCheckTail());

                // Вторая опора переводится на дубликат.
                p2C.Lamp = StringTable.DuplicateLampKey();
                p2C.LampWManual = false;
                // Both manual flags are cleared before Resolve, so the pole is not held to its own
                // power or cos values.
                p2C.CosManual = false;
                Ixdavel.Acad.PoleLayout.Resolve(p2C, catalog);
                Ixdavel.Acad.PoleLayout.Update(pb, tr, p2C);
                Dictionary<string, int> usage = LampList.Usage(pb, tr, catalog);
                // Exactly one pole, the second one, should now count as using the duplicate.
                ok(usage.GetValueOrDefault(StringTable.DuplicateLampKey()) == 1, StringTable.UsageCaption() + usage.GetValueOrDefault(StringTable.DuplicateLampKey()) + StringTable.UsageTail());

                // Дубликат убирается из каталога, опора возвращается на основной светильник.
                List<LampMark> catalog2 = catalog.Take(1).ToList();
                LampList.Save(pb, tr, catalog2);
                // The duplicate key is mapped to the main key against the shortened catalog; one
                // released pole is expected, back on the main lamp at its 120 W.
                released = LampList.Replace(pb, tr, new Dictionary<string, string> { [StringTable.DuplicateLampKey()] = StringTable.MainLampKey() }, catalog2);
                EnPoleRecord p2CR = Ixdavel.Acad.PoleLayout.ReadPole(tr, p2);
                ok(released == 1 && p2CR.Lamp == StringTable.MainLampKey() && Math.Abs(p2CR.LampW - 120) < 1e-9 && LampList.Load(pb, tr, null).Count == 1,
                    StringTable.ReleasedCaption() + released + StringTable.ReleasedPoleCaption() + p2CR.Number + StringTable.PoleMarkSeparator() + p2CR.Lamp + StringTable.GetString223() + p2CR.LampW + StringTable.ReleaseCheckTail());

                tr.Commit();
            }

            // The summary line gives the first lamp's mark, the table's line count and the number
            // of released poles.
            asb.AppendLine(StringTable.StepElevenText()
                + jat.Mark + StringTable.LampLinesCaption() + nlampLen + StringTable.ReleasedCountCaption() + released);
            // The located lamp file path is handed on to the assignment and report step.
            AssignLampsAndReport(pb, asb, ok, nlampFile);
        }
    

    /// <summary>The one transaction that the helpers given this by ref work in.</summary>
    private struct TransactionHolder4
    {
        /// <summary>
        /// Set once by the caller before the helpers run, and disposed by the caller's using block.
        /// </summary>
        public Transaction tr;
    }
}
}
