/*
 * Keeps a drawing's list of luminaires in a sub-dictionary of the named objects dictionary. Each
 * lamp is one Xrecord of key/value fields built by NzStore, and can have a companion "#ldt"
 * Xrecord holding its photometric file lines. Load reads the list in stored index order and Save
 * rewrites it. Until the drawing has that dictionary, the lamp comes from project settings, and
 * StoreLegacy converts it into the registry once. Parsed photometry is cached by Sha in static
 * state shared by every drawing, and FromBase and PutToBase move lamps between the drawing and the
 * shared luminaire base.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Lighting;

namespace Ixdavel.Acad;

/// <summary>Реестр светильников чертежа на именованном словаре NOD (ключ IXDAVEL_LAMPS).</summary>
public static class LampList
{
    /// <summary>
    /// Name of the registry sub-dictionary; Dict creates it only when called with write set.
    /// </summary>
    public const string DictKey = "IXDAVEL_LAMPS";
    /// <summary>
    /// Invariant culture keeps stored numbers readable whatever the system locale is.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Кэш разобранных старых файлов: путь → (время записи, лампа).</summary>
    private static readonly Dictionary<string, (DateTime at, LampMark mark)> LegacyFiles =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Parsed photometry keyed by the lamp's Sha. It is static, so it is shared across drawings,
    /// and no code here removes entries.
    /// </summary>
    private static readonly Dictionary<string, Photometry> Cache = new(StringComparer.Ordinal);
    /// <summary>
    /// Appended to a lamp key to name the companion record with the file lines; Load skips such
    /// keys and Save erases them together with their lamp.
    /// </summary>
    private const string LdtSuffix = "#ldt";
    /// <summary>
    /// Group code given to each stored line; Lines reads back only values with this code.
    /// </summary>
    private const int LineCode = 300;
    /// <summary>
    /// Key given to the lamp built from project settings.
    /// </summary>
    private static readonly string Seed = PublicRes.keyLegacySeed;

    /// <summary>
    /// Returns the registry lamps in stored order, or at most one lamp from settings when the
    /// drawing has no registry yet.
    /// </summary>
    public static List<LampMark> Load(Database db, Transaction tr, ProjectSettings? legacy = null)
    {
        // Opened read-only and never created here.
        DBDictionary? dict = Dict(db, tr, false);
        if (dict != null)
        {
            var list = new List<(int Idx, LampMark Mark)>();
            foreach (DBDictionaryEntry entry in dict)
            {
                if (entry.Key.EndsWith(LdtSuffix, StringComparison.Ordinal)) continue;   // *#ldt хранятся отдельно
                if (tr.GetObject(entry.Value, OpenMode.ForRead) is not Xrecord xr) continue;

                // Missing fields fall back to defaults. Dbl turns unparsable, zero or negative
                // values into null, so a bad power reads back as 0.
                Dictionary<string, string> d = NzStore.Parse(xr);
                double? Dbl(string key)
                    => double.TryParse(d.GetValueOrDefault(key), NumberStyles.Float, Inv, out double v) && v > 0 ? v : null;
                var m = new LampMark
                {
                    Key = entry.Key,
                    Mark = d.GetValueOrDefault(PublicRes.key193883ba) ?? PublicRes.key39a5e4ed,
                    Maker = d.GetValueOrDefault(PublicRes.keya391f578) ?? PublicRes.key39a5e4ed,
                    PowerW = Dbl(PublicRes.key62776d9a) ?? 0,
                    CosPhi = Dbl(PublicRes.keyd54e7544),
                    SpigotMinMm = Dbl(PublicRes.key41fee0c9),
                    SpigotMaxMm = Dbl(PublicRes.key8c80bb2f),
                    FileName = d.GetValueOrDefault(PublicRes.key530a362a) ?? PublicRes.key39a5e4ed,
                    Sha = d.GetValueOrDefault(PublicRes.key484b7b4b) ?? PublicRes.key39a5e4ed,
                };
                // Entries without a parsable index get int.MaxValue and sort last, with ties
                // broken by ordinal key: indices 0 and 1 come first, then unindexed "A" before
                // "B".
                int idx = int.TryParse(d.GetValueOrDefault(PublicRes.keyfa7295a4), NumberStyles.Integer, Inv, out int x) ? x : int.MaxValue;
                list.Add((idx, m));
            }
            return list.OrderBy(t => t.Idx).ThenBy(t => t.Mark.Key, StringComparer.Ordinal).Select(t => t.Mark).ToList();
        }

        // Реестра в чертеже ещё нет: старый светильник временно берётся из настроек.
        var one = new List<LampMark>();
        // Settings passed by the caller are used; otherwise they are loaded from the database.
        LampMark? leg = Legacy(legacy ?? ProjectSettings.Load(db));
        if (leg != null) one.Add(leg);
        return one;
    }

    /// <summary>Старый светильник из настроек (до реестра чертежа).</summary>
    public static LampMark? Legacy(ProjectSettings s)
    {
        // No file, name or power configured means no lamp.
        if (s.LampFile.Length == 0 && s.LampName.Length == 0 && s.LampPowerW <= 0) return null;
        LampMark m;
        try
        {
            if (s.LampFile.Length > 0 && File.Exists(s.LampFile))
            {
                // The cache entry holds only while the file's write time is unchanged; an edited
                // file is read and parsed again.
                DateTime at = File.GetLastWriteTimeUtc(s.LampFile);
                if (!LegacyFiles.TryGetValue(s.LampFile, out (DateTime at, LampMark mark) rec) || rec.at != at)
                {
                    string[] f = ReadLines(s.LampFile);
                    // Photometry.Parse or the read can throw; the catch below handles that.
                    LegacyFiles[s.LampFile] = rec = (at, LampCatalog.FromFile(Ixdavel.Core.Lighting.Photometry.Parse(f), f, s.LampFile, Seed));
                }
                // The cached mark is cloned rather than handed out directly.
                m = rec.mark.Clone();
            }
            else
                m = new LampMark { Key = Seed, Mark = s.LampName, PowerW = s.LampPowerW, FileName = s.LampFile };
        }
        catch (Exception ex)
        {
            // A read or parse failure is logged and gives the same settings-only lamp as a missing
            // file.
            ErrorLog.Note(ex, PublicRes.key1b38cb10, PublicRes.keyc58f853c);
            m = new LampMark { Key = Seed, Mark = s.LampName, PowerW = s.LampPowerW, FileName = s.LampFile };
        }

        // Settings fill the name and power the file left empty, but cos phi is always taken from
        // settings, replacing any value from the file.
        if (m.Mark.Length == 0) m.Mark = s.LampName;
        if (m.PowerW <= 0) m.PowerW = s.LampPowerW;
        m.CosPhi = s.LampCos;
        return m;
    }

    /// <summary>
    /// True once the registry dictionary exists, even when it is empty.
    /// </summary>
    public static bool Stored(Database db, Transaction tr) => Dict(db, tr, false) != null;

    /// <summary>Записать реестр в чертёж (ключи, удалённые из реестра, очистить).</summary>
    public static void Save(Database db, Transaction tr, IReadOnlyList<LampMark> marks)
    {
        DBDictionary dict = Dict(db, tr, true)!;
        var keep = new HashSet<string>(marks.Select(m => m.Key), StringComparer.Ordinal);

        // Записи отсутствующих ключей: *#ldt хранятся отдельно и сопровождают лампу.
        var erase = new List<string>();
        // Keys are copied first, so entries are not removed while dict is being enumerated.
        foreach (DBDictionaryEntry e in dict) erase.Add(e.Key);
        foreach (string key in erase)
        {
            // A "#ldt" key is mapped back to its lamp key, so it lives exactly as long as the
            // lamp. With marks {"L1"}, "L1#ldt" stays while "L2" and "L2#ldt" are erased.
            string baseKey = key.EndsWith(LdtSuffix, StringComparison.Ordinal) ? key[..^LdtSuffix.Length] : key;
            if (keep.Contains(baseKey)) continue;
            // The object is erased and its entry dropped from the dictionary.
            tr.GetObject(dict.GetAt(key), OpenMode.ForWrite).Erase();
            dict.Remove(key);
        }

        // Position i is stored as the index that Load sorts by, so the caller's order is kept.
        for (int i = 0; i < marks.Count; i++)
        {
            LampMark m = marks[i];
            var fields = new Dictionary<string, string>
            {
                [PublicRes.key193883ba] = m.Mark.Replace(PublicRes.key114781a8, PublicRes.key08b30712),
                [PublicRes.keyfa7295a4] = i.ToString(Inv)
            };
            // Set writes only non-empty strings and positive numbers; absent fields read back as
            // defaults or null in Load.
            Set(fields, PublicRes.keya391f578, m.Maker); Set(fields, PublicRes.key530a362a, m.FileName); Set(fields, PublicRes.key484b7b4b, m.Sha);
            Set(fields, PublicRes.key62776d9a, m.PowerW); Set(fields, PublicRes.keyd54e7544, m.CosPhi); Set(fields, PublicRes.key41fee0c9, m.SpigotMinMm); Set(fields, PublicRes.key8c80bb2f, m.SpigotMaxMm);
            // Put replaces the data of an existing Xrecord in place, or adds a new one.
            Put(dict, tr, m.Key, NzStore.Build(PublicRes.key3923eb4c, fields));

            if (m.Lines != null)        // прочитанный файл — сохраняется в чертеже
            {
                var xr = new ResultBuffer();
                foreach (string l in m.Lines) xr.Add(new TypedValue(LineCode, l));
                Put(dict, tr, m.Key + LdtSuffix, xr);
            }
            else if (!m.HasPhotometry && dict.Contains(m.Key + LdtSuffix))
            {
                tr.GetObject(dict.GetAt(m.Key + LdtSuffix), OpenMode.ForWrite).Erase();
                dict.Remove(m.Key + LdtSuffix);
            }
        }
    }

    /// <summary>Строки *ldt лампы (из памяти или из записи чертежа).</summary>
    public static string[]? Lines(Database db, Transaction tr, LampMark m)
    {
        // Lines in memory take precedence over the stored record.
        if (m.Lines != null) return m.Lines;                        // только что прочитанный файл
        DBDictionary? dict = Dict(db, tr, false);
        if (dict == null || !dict.Contains(m.Key + LdtSuffix)) return null;
        if (tr.GetObject(dict.GetAt(m.Key + LdtSuffix), OpenMode.ForRead) is not Xrecord xr) return null;
        using ResultBuffer? rb = xr.Data;
        // Values of other group codes are skipped, and non-string values become the fallback
        // string.
        return rb?.Cast<TypedValue>().Where(b => b.TypeCode == LineCode).Select(b => b.Value as string ?? PublicRes.key39a5e4ed).ToArray();
    }

    /// <summary>Фотометрия лампы (кэш; сбой парсинга — вернуть причину, не прерывать).</summary>
    public static Photometry? Photometry(Database db, LampMark m, out string why)
    {
        // why holds the fallback string unless a failure below sets a reason.
        why = PublicRes.key39a5e4ed;
        if (!m.HasPhotometry) { why = PublicRes.keyf6f71e0a + m.Mark + PublicRes.key5d40ecde; return null; }
        // A Sha hit returns without opening the drawing, so lamps with equal Sha share one parsed
        // object.
        if (Cache.TryGetValue(m.Sha, out Photometry? ph)) return ph;
        try
        {
            string[]? lines;
            // Uses its own open-close transaction, so the caller needs no open transaction;
            // nothing is written.
            using (OpenCloseTransaction otr = db.TransactionManager.StartOpenCloseTransaction())
            {
                lines = Lines(db, otr, m);
                otr.Commit();
            }
            if (lines == null) { why = PublicRes.key5acd12ce + m.Mark + PublicRes.key399b7409; return null; }
            ph = Ixdavel.Core.Lighting.Photometry.Parse(lines);
            // Only successful parses are cached. Failures are reported again on each call through
            // why, including the exception message.
            Cache[m.Sha] = ph;
            return ph;
        }
        catch (Exception ex) { why = PublicRes.key1da063bf + m.Mark + PublicRes.keyfb04eb09 + ex.Message; return null; }
    }

    public static string[] ReadLines(string path)
    {
        // Code page encodings need this provider registered on .NET; it is registered again on
        // every call.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return File.ReadAllLines(path, Encoding.GetEncoding(1251));
    }

    /// <summary>Конверсия старого светильника из настроек в реестр чертежа.</summary>
    public static void StoreLegacy(Database db, Transaction tr, IReadOnlyList<LampMark> legacy)
    {
        // Does nothing when there is nothing to convert or the registry already exists, so the
        // conversion happens once.
        if (legacy.Count == 0 || Stored(db, tr)) return;
        // Poles are read before Save creates the dictionary, then each is written back with
        // PoleLayout.Update after the registry exists.
        List<EnPoleRecord> poles = PoleLayout.AllPoles(db, tr, legacy);     // чтение до создания словаря
        Save(db, tr, legacy);
        foreach (EnPoleRecord pr in poles) PoleLayout.Update(db, tr, pr);
    }

    /// <summary>Сколько опор какой лампой отмечено (по чертежу).</summary>
    public static Dictionary<string, int> Usage(Database db, Transaction tr, IReadOnlyList<LampMark> marks)
    {
        // Counts poles per lamp key and skips poles without a lamp; unused lamps are absent rather
        // than zero.
        var d = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (EnPoleRecord p in PoleLayout.AllPoles(db, tr, marks))
            if (p.Lamp.Length > 0) d[p.Lamp] = d.GetValueOrDefault(p.Lamp) + 1;
        return d;
    }

    /// <summary>Перенести опоры с удаляемых ламп на заменяющие (ключ → ключ).</summary>
    public static int Replace(Database db, Transaction tr, IReadOnlyDictionary<string, string> replace, IReadOnlyList<LampMark> marks)
    {
        int n = 0;
        if (replace.Count == 0) return 0;
        foreach (EnPoleRecord p in PoleLayout.AllPoles(db, tr, marks))
            if (replace.TryGetValue(p.Lamp, out string? to))
            {
                // Manual power and cos flags are cleared so Resolve can take both from the new
                // lamp; n counts the poles moved.
                p.Lamp = to; p.LampWManual = false; p.CosManual = false;
                PoleLayout.Resolve(p, marks); PoleLayout.Update(db, tr, p); n++;
            }
        return n;
    }

    /// <summary>Общая база светильников.</summary>
    public static Obvovio.Core.Lighting.LuminaireStore Base => Obvovio.Core.Lighting.LuminaireStore.Shared;

    /// <summary>Светильник базы как лампа чертежа под ключом key.</summary>
    public static LampMark FromBase(Obvovio.Core.Lighting.LuminaireEntry e, string key)
    {
        // Entry file paths are relative to the base root.
        string[] lines = ReadLines(Path.Combine(Base.Root, e.File));
        var m = LampCatalog.FromFile(Ixdavel.Core.Lighting.Photometry.Parse(lines), lines, e.File, key);
        // File data comes first and the base entry fills only an empty name or maker, while cos
        // phi and spigot diameters always come from the entry, even when null.
        if (m.Mark.Length == 0) m.Mark = e.Name;
        if (m.Maker.Length == 0) m.Maker = e.Series;
        m.CosPhi = e.CosPhi;
        m.SpigotMinMm = e.MountDiameterMinMm;
        m.SpigotMaxMm = e.MountDiameterMaxMm;
        return m;
    }

    /// <summary>
    /// Положить светильник чертежа в общую базу. Исходный файл импортируется, если его
    /// содержимое совпадает со строками; иначе строки пишутся во временный файл и
    /// импортируются оттуда.
    /// </summary>
    public static Obvovio.Core.Lighting.LuminaireEntry? PutToBase(LampMark m, string[] lines)
    {
        // Without lines there is nothing to import.
        if (lines == null || lines.Length == 0) return null;
        string series = SanitizeFileName(m.Maker.Length > 0 ? m.Maker : PublicRes.keyd8ac4a8f);
        // The import file name is the lamp's original file name, or the sanitized mark plus the
        // suffix; the suffix is added if missing, compared ignoring case.
        string msg = m.FileName.Length > 0 ? Path.GetFileName(m.FileName) : SanitizeFileName(m.Mark) + PublicRes.key7bf01626;
        if (!msg.EndsWith(PublicRes.key7bf01626, StringComparison.OrdinalIgnoreCase)) msg += PublicRes.key7bf01626;

        Obvovio.Core.Lighting.LuminaireEntry e;
        // The original file is imported only if it is a rooted, existing path whose content hash
        // equals that of lines.
        if (m.FileName.Length > 0 && Path.IsPathRooted(m.FileName) && File.Exists(m.FileName)
            && LampCatalog.Sha(ReadLines(m.FileName)) == LampCatalog.Sha(lines))
            Base.ImportFile(m.FileName, series, out e);
        else
        {
            // A unique temporary folder named with the first 8 GUID characters; finally deletes it
            // and ignores deletion errors.
            string tmp = Path.Combine(Path.GetTempPath(), PublicRes.key26773a9e + Guid.NewGuid().ToString(PublicRes.keyee06b692)[..8]);
            try
            {
                Directory.CreateDirectory(tmp);
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                File.WriteAllLines(Path.Combine(tmp, msg), lines, Encoding.GetEncoding(1251));
                Base.ImportFile(Path.Combine(tmp, msg), series, out e);
            }
            finally { try { Directory.Delete(tmp, true); } catch { /* временный каталог */ } }
        }
        // Import produced no entry.
        if (e == null) return null;

        // Коэффициент мощности и диаметры посадки чертежа — в карточку базы.
        bool fix = false;
        // Only non-null drawing values that differ overwrite the base card, and the base is saved
        // only when something changed.
        if (m.CosPhi != null && e.CosPhi != m.CosPhi) { e.CosPhi = m.CosPhi; fix = true; }
        if (m.SpigotMinMm != null && e.MountDiameterMinMm != m.SpigotMinMm) { e.MountDiameterMinMm = m.SpigotMinMm; fix = true; }
        if (m.SpigotMaxMm != null && e.MountDiameterMaxMm != m.SpigotMaxMm) { e.MountDiameterMaxMm = m.SpigotMaxMm; fix = true; }
        if (fix) Base.Save();
        return e;
    }

    // ---------- общее ----------
    private static DBDictionary? Dict(Database db, Transaction tr, bool write)
    {
        var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
        if (nod.Contains(DictKey)) return tr.GetObject(nod.GetAt(DictKey), write ? OpenMode.ForWrite : OpenMode.ForRead) as DBDictionary;
        if (!write) return null;
        // The named objects dictionary is upgraded to write only when the registry must be
        // created.
        nod.UpgradeOpen();
        var d = new DBDictionary();
        nod.SetAt(DictKey, d); tr.AddNewlyCreatedDBObject(d, true);
        return d;
    }

    private static void Put(DBDictionary dict, Transaction tr, string key, ResultBuffer rb)
    {
        // An existing key holding a non-Xrecord falls through to SetAt with a new Xrecord.
        if (dict.Contains(key) && tr.GetObject(dict.GetAt(key), OpenMode.ForWrite) is Xrecord xr) { xr.Data = rb; return; }
        var fresh = new Xrecord { Data = rb };
        dict.SetAt(key, fresh); tr.AddNewlyCreatedDBObject(fresh, true);
    }

    /// <summary>
    /// Empty strings are skipped; the same replacement as for Mark in Save is applied.
    /// </summary>
    private static void Set(Dictionary<string, string> fields, string key, string v) { if (v.Length > 0) fields[key] = v.Replace(PublicRes.key114781a8, PublicRes.key08b30712); }
    /// <summary>
    /// Only positive values are written, matching Dbl in Load, which reads zero as null.
    /// </summary>
    private static void Set(Dictionary<string, string> fields, string key, double? v) { if (v is { } x && x > 0) fields[key] = x.ToString(PublicRes.keyd358d8c1, Inv); }

    /// <summary>Имя для файла по имени светильника (запрещённые символы — в «_»).</summary>
    internal static string SanitizeFileName(string s) => new string(s.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
}
