// Members of Commands.85.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Calc;
using Obvovio.Acad.Sheets;
using Obvovio.Core.Support;

namespace Ixdavel.Acad
{
public partial class Commands
{

    /// <summary>Диагностика П-207: миграция маркеров и перенумерация листов.</summary>
    [CommandMethod("NZ_DIAG_P207")]
    public void DiagP207()
    {
        Database db = Doc.Database;
        StringBuilder log = new();
        List<string> errors = new();
        // Marks in the report that a stage has run, with the errors reported up to then.
        void MarkStage(string stage) => log.AppendLine(stage + ": " + errors.Count);
        try
        {
            // Sections are switched only when the variable is set and non-empty.
            string? dev = Environment.GetEnvironmentVariable(StringTable.GetString8606());
            if (dev is not null && dev.Length > 0)
            {
                App.ConfigureSheetHost();
                // Both ids are registered only if absent, so repeated runs do not register twice.
                foreach (string id2 in new[] { dev, StringTable.GetString107() })
                {
                    if (!Sections.Ids.Contains(id2))
                    {
                        Sections.Register(id2, id2, StringTable.GetString8607(), Array.Empty<string>(), null, () => true);
                    }
                }
                if (AppDomain.CurrentDomain.GetData(StringTable.GetString686()) is Dictionary<string, Dictionary<string, object>> ms && ms.TryGetValue(dev, out Dictionary<string, object>? p))
                {
                    // The token provider is injected into the dev module's shared entry before the
                    // switch, so the switch can use it.
                    p[StringTable.GetString234()] = (Func<Database, Dictionary<string, string>>)(d => Ixdavel.Acad.ProjectCard.Load(d));
                }
                Sections.Switch(dev);
                _ = log.AppendLine($"{StringTable.GetString8608()}{dev}{StringTable.GetString8609()}{string.Join(StringTable.GetString223(), Sections.Ids)}{StringTable.GetString371()}");
            }
            if (AppDomain.CurrentDomain.GetData(StringTable.GetString686()) is Dictionary<string, Dictionary<string, object>> reg)
            {
                foreach (KeyValuePair<string, Dictionary<string, object>> kv in reg)
                {
                    // The key is copied per iteration so each callback prefixes its own module
                    // name.
                    string who = kv.Key;
                    kv.Value[StringTable.GetString681()] = new Action<string, System.Exception?>((msg, ex) =>
                        errors.Add(who + StringTable.GetString8919() + msg + (ex is null ? "" : StringTable.GetString8921() + ex.GetType().Name + StringTable.GetString8923() + ex.Message)));
                }
            }

            // The previous reporter is kept so it can be put back after the stages.
            Action<string, System.Exception?>? oldR = SheetHost.Report;
            SheetHost.Report = (msg, ex) =>
                errors.Add(msg + (ex is null ? "" : StringTable.GetString8925() + ex.GetType().Name + StringTable.GetString8923() + ex.Message));
            MarkStage(StringTable.GetString5531());
            // Each stage runs only when its own variable equals the enabling value.
            if (Environment.GetEnvironmentVariable(StringTable.GetString8610()) == StringTable.GetString13())
            {
                ProjectSettings s = ProjectSettings.Load(db);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    int m = 0;
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        // Filtering by erased state and class name avoids opening every
                        // model-space object.
                        if (id.IsErased || id.ObjectClass.DxfName != StringTable.GetString454())
                        {
                            continue;
                        }
                        DBObject o = tr.GetObject(id, OpenMode.ForRead);
                        Dictionary<string, string>? d = NzStore.Read(tr, o);
                        if (d is null || d.GetValueOrDefault(StringTable.GetString1397()) != StringTable.GetString2786())
                        {
                            continue;
                        }

                        // The object is opened for read above, so it must be upgraded before
                        // writing.
                        o.UpgradeOpen();
                        // The checked key is removed, so a rerun skips markers already migrated.
                        _ = d.Remove(StringTable.GetString1397());
                        _ = d.Remove(StringTable.GetString2322());
                        d[StringTable.GetString4370()] = StringTable.GetString30();
                        NzStore.Write(tr, o, StringTable.GetString2786(), d);
                        m++;
                    }

                    // The document update shares this transaction, so it commits together with the
                    // migration.
                    _ = log.AppendLine($"{StringTable.GetString5537()}{m}{StringTable.GetString5538()}{UpdateDocuments2(db, tr, s)}");
                    tr.Commit();
                }
                MarkStage(StringTable.GetString8611());
            }
            if (Environment.GetEnvironmentVariable(StringTable.GetString8612()) == StringTable.GetString13())
            {
                DiagP194();
                string rf = System.IO.Path.Combine(Environment.GetEnvironmentVariable(StringTable.GetString2088()) ?? System.IO.Path.GetTempPath(), StringTable.GetString8270());
                if (System.IO.File.Exists(rf))
                {
                    // Only the part before the first ';' of the first matching line is logged. If
                    // no line matches, nothing follows the label.
                    _ = log.AppendLine(StringTable.GetString8613() + System.IO.File.ReadAllLines(rf).FirstOrDefault(l => l.StartsWith(StringTable.GetString303(), StringComparison.Ordinal))?.Split(';')[0]);
                }
                MarkStage(StringTable.GetString8614());
            }
            if (Environment.GetEnvironmentVariable(StringTable.GetString8615()) == StringTable.GetString13())
            {
                SheetDrawing.Renumber(db);
                MarkStage(StringTable.GetString8616());
            }
            SheetHost.Report = oldR;
            // Errors here are listed in order of arrival, without removing duplicates.
            _ = log.AppendLine((errors.Count == 0) ? StringTable.GetString8617() : StringTable.GetString8618() + string.Join(StringTable.GetString346(), errors));
        }
        catch (System.Exception ex)
        {
            _ = log.AppendLine(StringTable.GetString2116() + ex);
        }

        string f = System.IO.Path.Combine(Environment.GetEnvironmentVariable(StringTable.GetString2088()) ?? System.IO.Path.GetTempPath(), StringTable.GetString8619());
        System.IO.File.WriteAllText(f, log.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage(StringTable.GetString8620());
    }
}
}

