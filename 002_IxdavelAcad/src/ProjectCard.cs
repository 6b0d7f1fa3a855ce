/*
 * Load starts from blank defaults for every stamp field, overlays the values stored in the shared
 * card, and puts the default stage in place when the stage is blank. Save writes the given fields
 * straight through to the shared card. ObjectName prefers the card's object name and falls back to
 * project settings. Legacy reads key/value pairs from an older named-dictionary record and fills a
 * blank object name from settings.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Obvovio.Core.Sheets;

namespace Ixdavel.Acad
{
    // The project's stamp fields live under the shared stamp key; projects drawn before that are still read from the
    // dictionary record they left behind.
    public static class ProjectCard
    {
        public const string DictKey = "OBVOVIO_STAMP";
        public const string DefaultStage = "С";

        public static Dictionary<string, string> Load(Database db)
        {
            var fields = StampFields.ToDict(new StampData());
            // Stored values overwrite the defaults; stored keys that have no default are added as
            // well.
            foreach (var kv in Obvovio.Acad.Sheets.ProjectCard.Get(db)) fields[kv.Key] = kv.Value;
            // A blank or whitespace-only stage becomes the default stage.
            if (fields[StampFields.Stage].Trim().Length == 0) fields[StampFields.Stage] = DefaultStage;
            return fields;
        }

        public static void Save(Database db, IReadOnlyDictionary<string, string> fields)
            => Obvovio.Acad.Sheets.ProjectCard.Set(db, fields);

        public static string ObjectName(Database db, ProjectSettings s)
        {
            // Each call reads the whole card again through Load.
            string v = Load(db).TryGetValue(StampFields.ObjectName, out var o) ? o.Trim() : "";
            return v.Length > 0 ? v : s.ObjectName;
        }

        // Older projects carry the card's fields in a legacy record. It is read, never written.
        public static Dictionary<string, string> Legacy(Database db)
        {
            var fields = StampFields.ToDict(new StampData());
            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                var dict = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                if (dict.Contains("NZ_PROJECT"))
                    if (tr.GetObject(dict.GetAt("NZ_PROJECT"), OpenMode.ForRead) is Xrecord x && x.Data != null)
                        using (var rb = x.Data)
                        {
                            var a = rb.AsArray();
                            // The record holds alternating key and value entries; a pair with a
                            // non-string member is skipped, and a trailing unpaired entry is
                            // ignored.
                            for (int i = 0; i + 1 < a.Length; i += 2)
                                if (a[i].Value is string k && a[i + 1].Value is string v) fields[k] = v;
                        }
                tr.Commit();
            }

            // A blank object name falls back to the object name in project settings.
            if (fields[StampFields.ObjectName].Trim().Length == 0) fields[StampFields.ObjectName] = ProjectSettings.Load(db).ObjectName;
            return fields;
        }
    }
}
