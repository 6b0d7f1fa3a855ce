using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;
using Ixdavel.Core.En;
using Ixdavel.Core.Lighting;
using Ixdavel.Core.Loads;
using Ixdavel.Core.Reference;
using Ixdavel.Core.Spec;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Str = global::App.Text.StringTable;

namespace Ixdavel.Acad;

public partial class Commands
{

    private sealed partial class DelegateCache
    {
        internal bool HasNoFromPoleA(KlLineRecord line)
        {
            return PoleLayout.Data(line).FromPole.Length == 0;
        }
        internal bool HasNoFromPoleB(KlLineRecord line)
        {
            return PoleLayout.Data(line).FromPole.Length == 0;
        }
        internal bool NoteContainsEndJoint(InstallationRow row)
        {
            return row.Note.Contains(PoleLayout.Reference.EndJointNote);
        }
        internal string FormatSegmentPlanA(PoleLayout.Segment segment)
        {
            return App.Num(segment.PlanM, Str.GetString342());
        }
        internal string FormatSegmentPlanB(PoleLayout.Segment segment)
        {
            return App.Num(segment.PlanM, Str.GetString342());
        }
        internal string FirstOfPair((EnPoleRecord, double) entry)
        {
            return PoleLayout.PhaseName(entry.Item1.Phase);
        }
        internal void RunLiveSync()
        {
            LiveSync.SyncDatabase(Commands.Doc.Database, null, null, null, null);
        }
        internal void ExportLog()
        {
            Database db = Commands.Doc.Database;
            // The timestamp uses local time.
            var log = new StringBuilder(Str.GetString17266() + DateTime.Now.ToString(Str.GetString15543()) + Str.GetString17267() + Commands.Doc.CommandInProgress + Str.GetString17268());
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                int liveCount = 0;
                // `IncludingErased` also yields erased objects, so they appear in the log with
                // their erased marker. This is why line 793 opens with `openErased` set to true;
                // without it, opening an erased id throws.
                foreach (ObjectId id in modelSpace.IncludingErased)
                {
                    // Filtering on the id's class name avoids opening every model-space object
                    // before it is known to be of interest.
                    if (id.ObjectClass.DxfName != Str.GetString599())
                    {
                        continue;
                    }
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead, true);
                    Dictionary<string, string> data = NzStore.Read(tr, obj);
                    // A null store result falls back to `Str.GetString30()`, so the comparisons
                    // below never see a null kind.
                    string kind = data?.GetValueOrDefault(Str.GetString1397()) ?? Str.GetString30();
                    // `&&` binds tighter than `||`. This reads as: kind 8773, or (kind 4294 whose
                    // `Text786` entry equals 8773).
                    if (kind == Str.GetString8773() || kind == Str.GetString4294() && data.GetValueOrDefault(Str.Text786()) == Str.GetString8773())
                    {
                        // The cast assumes every object that passed the class-name filter is a
                        // block reference. Any other object throws `InvalidCastException`, which
                        // ends the export before any file is written.
                        var block = (BlockReference)obj;
                        var layer = (LayerTableRecord)tr.GetObject(block.LayerId, OpenMode.ForRead);
                        // Only kind-4294 entries carry a link. For these, the handle of the object
                        // read through `NzStore.ReadLink` is appended.
                        string link = kind == Str.GetString4294() ? Str.GetString1935() + CableLayout.HandleOf(NzStore.ReadLink(tr, obj)) : Str.GetString30();
                        log.AppendLine(
                            (kind == Str.GetString8773() ? Str.GetString2457() : Str.GetString17269())
                            + Str.GetString53()
                            + CableLayout.HandleOf(id)
                            + (id.IsErased ? Str.GetString17270() : Str.GetString30())
                            + link
                            + Str.GetString16718()
                            + layer.Name
                            + (layer.IsLocked ? Str.GetString17271() : Str.GetString30())
                            + (layer.IsOff ? Str.GetString17272() : Str.GetString30())
                            + (layer.IsFrozen ? Str.GetString17273() : Str.GetString30())
                            + Str.GetString17274()
                            + block.Position.X.ToString(Str.GetString512())
                            + Str.GetString525()
                            + block.Position.Y.ToString(Str.GetString512())
                            + Str.GetString17275()
                            + string.Join(Str.GetString150(), data.Where(KeyNotEmptyFilter ??= Instance.IsKeyNotWr).Select(KeyValueFormatter ??= Instance.JoinKeyValue)));
                        // Only non-erased kind-8773 objects are counted. Linked entries and erased
                        // ones are logged but excluded from the total on line 824.
                        if (kind == Str.GetString8773() && !id.IsErased)
                        {
                            liveCount++;
                        }
                    }
                }
                log.AppendLine(Str.GetString17276() + liveCount);
                // `PoleLayout.Check` runs inside the same transaction, and only lines containing
                // the note keyword are kept.
                foreach (string line in PoleLayout.Check(db, tr, ProjectSettings.Load(db)).Where(ContainsNoteFilter ??= Instance.ContainsNoteKeyword))
                {
                    log.AppendLine(Str.GetString16808() + line);
                }
                // Nothing was opened for write, so committing leaves the database unchanged.
                tr.Commit();
            }
            string folder = Environment.GetEnvironmentVariable(Str.GetString2088()) ?? Path.GetDirectoryName(db.Filename) ?? Path.GetTempPath();
            // Appends rather than overwrites, so repeated runs build up in one log file.
            File.AppendAllText(Path.Combine(folder, Str.GetString17277()), log.ToString(), new UTF8Encoding(true));
        }
        internal bool IsNotLine(KlLineRecord line)
        {
            return !PoleLayout.IsLine(line);
        }
    }

    private sealed partial class DelegateCache
    {
        internal void ExportReport4()
        {
            Database db = Commands.Doc.Database;
            var report = new StringBuilder();
            try
            {
                // A failure in `BuildTestReport` is caught and written into the report text
                // instead, so the file on line 621 is still written.
                report.Append(Commands.BuildTestReport(db, null));
            }
            catch (Exception ex)
            {
                report.AppendLine(Str.GetString17259() + ex);
            }
            // The environment variable takes precedence, then the drawing's folder, then the temp
            // folder. An empty directory string is not null and does not fall through.
            // `Path.Combine` then yields a bare file name, which resolves against the current
            // directory.
            string folder = Environment.GetEnvironmentVariable(Str.GetString2088()) ?? Path.GetDirectoryName(db.Filename) ?? Path.GetTempPath();
            // Overwrites any earlier report and writes UTF-8 with a byte-order mark.
            File.WriteAllText(Path.Combine(folder, Str.GetString17260()), report.ToString(), new UTF8Encoding(true));
        }
    }
}
