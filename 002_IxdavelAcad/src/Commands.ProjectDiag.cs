/*
 * Four editor commands plus a palette helper. Three diagnostics (project card, notes, rural mode)
 * seed or toggle drawing data, rerun the real load, save and calculate paths, and write a UTF-8
 * report to the temp folder: what was read, then OK or a problem list. The properties command
 * collects a selection, maps it to outer facets and one shared kind, then routes to a card, the
 * manual-flags path or the general editor. The diagnostics write real settings and dictionary
 * entries into the active drawing, so run them on a test drawing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using App.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    // Диагностика конвейера ProjectCard: прогон resolver+save+load+save+проверка
    // и вывод фактических значений.
    [CommandMethod("NZ_DIAG_PROJECT")]
    public void DiagProject()
    {
        var db = Doc.Database;
        var sb = new StringBuilder();
        var problems = new List<string>();
        try
        {
            App.ConfigureSheetHost();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // The named objects dictionary is opened for write so the legacy dictionary can be
                // dropped and the legacy record seeded in one transaction.
                var nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (nod.Contains(Keys.LegacyDict)) nod.Remove(Keys.LegacyDict);
                using (var rb = new ResultBuffer())
                {
                    // The buffer holds alternating text entries, key then value, for three pairs:
                    // six DxfCode.Text values in total.
                    foreach (var (k, v) in new[]
                    {
                        (Keys.KeyGeneralType, Keys.DemoType),
                        (Keys.XRegime, Keys.DemoRegime),
                        (Keys.XGeneralType, Keys.KeyType),
                    })
                    {
                        rb.Add(new TypedValue((int)DxfCode.Text, k));
                        rb.Add(new TypedValue((int)DxfCode.Text, v));
                    }
                    // An existing Xrecord has its data replaced. Any other case, including a
                    // missing entry, goes to the else branch, which stores a new record under the
                    // same key.
                    if (nod.Contains(Keys.LegacyProtocol) &&
                        tr.GetObject(nod.GetAt(Keys.LegacyProtocol), OpenMode.ForWrite) is Xrecord xr)
                        xr.Data = rb;
                    else
                    {
                        var record = new Xrecord { Data = rb };
                        nod.SetAt(Keys.LegacyProtocol, record);
                        // The new record must be registered with the transaction, or it is not
                        // persisted on commit.
                        tr.AddNewlyCreatedDBObject(record, true);
                    }
                }
                // Without Commit, disposing the transaction aborts it, and the loads below would
                // not see the seeded record.
                tr.Commit();
            }

            var s = ProjectSettings.Load(db);
            s.ObjectName = Keys.DemoObject;
            s.Save(db);

            // At this point only legacy data and settings have been written, so a stored card must
            // not exist yet; the opposite is required after Save.
            if (Obvovio.Acad.Sheets.ProjectCard.Stored(db) != null) problems.Add(Keys.BlockOpenedOnce);

            var resolved = ProjectCard.Load(db);
            // Only non-empty values are listed, as key, assign sign and value, joined by
            // Keys.Comma.
            sb.AppendLine(Keys.ResolvedLine + string.Join(Keys.Comma,
                resolved.Where(kv => kv.Value != "")
                    .Select(kv => kv.Key + Keys.Assign + kv.Value)));
            // Expected values are the object name just saved into settings plus the three legacy
            // pairs seeded above.
            var expected = new (string, string)[]
            {
                (Keys.XObject, Keys.DemoObject),
                (Keys.KeyGeneralType, Keys.DemoType),
                (Keys.XRegime, Keys.DemoRegime),
                (Keys.XGeneralType, Keys.KeyType),
            };
            // GetValueOrDefault yields null for a missing key, so an absent key is reported as a
            // mismatch, showing both the actual and expected value.
            foreach (var (key, exp) in expected)
                if (resolved.GetValueOrDefault(key) != exp)
                    problems.Add(Keys.LoadMismatch + key + Keys.EqualsArrow
                        + resolved.GetValueOrDefault(key) + Keys.Slash + exp + Keys.MismatchSuffix);

            // Only one key is saved. The checks below confirm that it round-trips, that the
            // untouched keys survive, and that the legacy record keeps the old value.
            ProjectCard.Save(db, new Dictionary<string, string>
                { [Keys.KeyGeneralType] = Keys.ChangedType });
            var loaded = ProjectCard.Load(db);
            sb.AppendLine(Keys.LoadedLine + string.Join(Keys.Comma,
                loaded.Where(kv => kv.Value != "")
                    .Select(kv => kv.Key + Keys.Assign + kv.Value)));

            if (Obvovio.Acad.Sheets.ProjectCard.Stored(db) == null) problems.Add(Keys.BlockCountNull);
            if (loaded.GetValueOrDefault(Keys.KeyGeneralType) != Keys.ChangedType)
                problems.Add(Keys.SaveNotRoundTrip);
            if (loaded.GetValueOrDefault(Keys.XObject) != Keys.DemoObject
                || loaded.GetValueOrDefault(Keys.XRegime) != Keys.DemoRegime)
                problems.Add(Keys.SaveOverwrite);
            if (ProjectCard.Legacy(db).GetValueOrDefault(Keys.KeyGeneralType) != Keys.DemoType)
                problems.Add(Keys.LegacyChanged);
            // The object name must still resolve to the name held in freshly loaded settings.
            if (ProjectCard.ObjectName(db, ProjectSettings.Load(db)) != Keys.DemoObject)
                problems.Add(Keys.NameMirror);

            sb.AppendLine(problems.Count == 0
                ? Keys.OkLine
                : Keys.ProblemLine + string.Join(Keys.Comma, problems));
        }
        catch (System.Exception ex) { sb.AppendLine(Keys.ProblemLine + ex); }
        // The folder comes from the Keys.Temp environment variable, falling back to
        // Path.GetTempPath. UTF8Encoding(true) writes a byte-order mark.
        System.IO.File.WriteAllText(
            Path.Combine(System.Environment.GetEnvironmentVariable(Keys.Temp) ?? Path.GetTempPath(),
            Keys.ProjectDiagFile), sb.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage(Keys.WroteProject);
    }

    // Диагностика примечаний: транзакционная часть фасетов.
    [CommandMethod("NZ_DIAG_NOTES")]
    public void DiagNotes()
    {
        var doc = Doc; var db = doc.Database;
        var sb = new StringBuilder();
        var problems = new List<string>();
        try
        {
            App.ConfigureSheetHost();
            // Each of the three hosts is read and matched to the catalog whose title corresponds
            // to it.
            foreach (var host in new[] { Keys.Common, Keys.General, Keys.LoadCombos })
            {
                var facts = Obvovio.Acad.Sheets.NotesHost.Read(host, db);
                var cat = Obvovio.Core.Sheets.NoteCatalog.For(
                    host == Keys.Common ? Keys.TitleCommon
                    : host == Keys.General ? Keys.TitleGeneral : Keys.TitleLoadCombos);
                // Flags and substitutions are printed sorted, so reports from different runs line
                // up.
                sb.AppendLine(Keys.HostPrefix + host + ": флаги=[" + string.Join(Keys.Small,
                    facts.Flags.OrderBy(x => x)));
                foreach (var kv in facts.Subs.OrderBy(kv => kv.Key))
                    sb.AppendLine(Keys.SubLine + kv.Key + Keys.Assign + kv.Value);
                if (cat == null)
                {
                    // Without a catalog the coverage checks below cannot run, so the host is
                    // flagged and skipped.
                    problems.Add(host + Keys.ProblemHostNoCatalog);
                    continue;
                }
                // A substitution or flag is unread when no phrase in the catalog refers to it.
                var unreadSubs = facts.Subs.Keys.Where(k => !cat.Phrases.Any(p => p.Subs.Contains(k))).ToList();
                var unreadFlags = facts.Flags.Where(f => !cat.Phrases.Any(p => p.Flags.Contains(f))).ToList();
                if (unreadSubs.Count > 0) problems.Add(host + Keys.ProblemUnread + string.Join(Keys.Small, unreadSubs));
                if (unreadFlags.Count > 0) problems.Add(host + Keys.ProblemFlagsNotRead + string.Join(Keys.Small, unreadFlags));
                // These are phrases that do not apply to the current facts. The line reports their
                // count against the total, and the distinct substitution keys they use that the
                // facts lack.
                var emptyForFacts = cat.Phrases.Where(p => !p.Applies(facts)).ToList();
                sb.AppendLine(Keys.SubLineCommon
                    + emptyForFacts.Count + Keys.SubLineOf + cat.Phrases.Count + Keys.SubLineLeaveEmpty
                    + string.Join(Keys.Small, emptyForFacts.SelectMany(p => p.Subs)
                        .Where(k => !facts.Subs.ContainsKey(k)).Distinct()));
            }
            // Line breaks in the plain text are replaced by a tag so the result stays on one
            // report line.
            var (plain, bold) = Obvovio.Acad.Sheets.GeneralData.RunQuiet(doc, Keys.Common);
            sb.AppendLine(Keys.CommonPlain + plain.Replace(Keys.LineBreak, Keys.LineBreakTag));
            sb.AppendLine(Keys.CommonBold_ + bold);
            sb.AppendLine(problems.Count == 0
                ? Keys.OkLine : Keys.ProblemLine + string.Join(Keys.Comma, problems));
        }
        catch (System.Exception ex) { sb.AppendLine(Keys.ProblemLine + ex); }
        System.IO.File.WriteAllText(
            Path.Combine(System.Environment.GetEnvironmentVariable(Keys.Temp) ?? Path.GetTempPath(),
                Keys.NotesDiagFile), sb.ToString(), new UTF8Encoding(true));
        doc.Editor.WriteMessage(Keys.WroteNotes);
    }

    // Диагностика: пересчёт с выключенным и включённым «Сельским режимом»;
    // исходное значение режима восстанавливается.
    [CommandMethod("NZ_DIAG_RURAL")]
    public void DiagRural()
    {
        var db = Doc.Database;
        var sb = new StringBuilder();
        var problems = new List<string>();
        try
        {
            // The settings object is loaded once and reused for both passes. The original value is
            // restored from it afterwards.
            var s0 = ProjectSettings.Load(db);
            bool original = s0.Rural;

            sb.AppendLine(Keys.DiagRuralToggleLine + (original ? Keys.DiagRuralOn : Keys.DiagRuralOff));
            // Off runs first, then on. Each pass saves the mode before rebuilding the summary, so
            // the text reflects the saved setting.
            foreach (bool r in new[] { false, true })
            {
                s0.Rural = r;
                s0.Save(db);
                string o = BuildSummaryText();
                sb.AppendLine((r ? Keys.DiagRuralOn : Keys.DiagRuralOff) + Keys.Assign + o);
                // Each flag is true only when every one of its markers appears in the summary.
                bool strict =
                    o.Contains(Keys.NП_Arabic_3) && o.Contains(Keys.NП_Roman_II) && o.Contains(Keys.NП_Cap_R);
                bool rural =
                    o.Contains(Keys.NП_46ск) && o.Contains(Keys.NП_3p1) && o.Contains(Keys.NП_CapLit_CSh)
                    && o.Contains(Keys.NП_LowLit_CZd);
                // With the mode on, all four rural markers must appear and the strict markers must
                // not all appear. With it off, the reverse.
                if (r && (strict || !rural))
                    problems.Add(Keys.DiagRuralTurnedOn);
                if (!r && (!strict || rural))
                    problems.Add(Keys.DiagRuralTurnedOff);
                // The wall-mode text is required in both passes.
                if (!o.Contains(Keys.WallMode))
                    problems.Add(Keys.DiagRuralNoBasis);
                // Включённый флаг обязан реально менять проверку железобетонной стены.
                if (!r && !o.Contains(Keys.WallStrictOnly))
                    problems.Add(Keys.DiagRuralStillDiffers);
                if (r && o.Contains(Keys.WallStrictCheck))
                    problems.Add(Keys.DiagRuralNoReconcile);
                // Независимая проверка отдельным транзакционным прогоном (а не только
                // по сводной строке).
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // Settings are reloaded inside the transaction so the calculation uses the
                    // value saved in this pass, not the in-memory object.
                    var makeChecks = NetCalc.CalculateAll(db, tr, ProjectSettings.Load(db))
                        .SelectMany(res => res.Checks)
                        .Where(l => IsWallCheck(l))
                        .ToList();
                    sb.AppendLine(Keys.DiagRuralChecksLine + makeChecks.Count
                        + Keys.Bracket + string.Join(Keys.Small, makeChecks.Select(l => l.Name).Distinct()));
                    // With the mode on, no wall check may come from the analog comparison. With it
                    // off, none may be strict-only.
                    if (makeChecks.Count > 0 && r)
                        if (makeChecks.Any(l => l.Source.Contains(Keys.AnalogComparison)))
                            problems.Add(Keys.DiagRuralShouldBeEmpty);
                    if (makeChecks.Count > 0 && !r)
                        if (makeChecks.Any(l => l.Source.Contains(Keys.StrictOnly)))
                            problems.Add(Keys.DiagRuralHasStrict);
                    // Abort discards anything the calculation wrote in this transaction.
                    tr.Abort();
                }
            }
            // Restoring is needed because the loop leaves the mode on after its last pass.
            s0.Rural = original;
            s0.Save(db);

            sb.AppendLine(problems.Count == 0
                ? Keys.OkLine
                : Keys.ProblemLine + string.Join(Keys.Comma, problems));
        }
        catch (System.Exception ex) { sb.AppendLine(Keys.ProblemLine + ex); }
        System.IO.File.WriteAllText(
            Path.Combine(System.Environment.GetEnvironmentVariable(Keys.Temp) ?? Path.GetTempPath(),
                Keys.RuralDiagFile), sb.ToString(), new UTF8Encoding(true));
        Doc.Editor.WriteMessage(Keys.MessageDone);
    }

    /// <summary>
    /// UsePickSet lets the command use objects already selected before it starts. Errors are
    /// handled by ErrorLog.Run under the command's name.
    /// </summary>
    [CommandMethod("NZ_SVOISTVA", CommandFlags.UsePickSet | CommandFlags.Redraw)]
    public void ObjectProperties() => ErrorLog.Run(Keys.CommandProperties, ProcessSelectedObjects);

    void ProcessSelectedObjects()
    {
        var doc = Doc;
        var db = doc.Database;
        var ed = doc.Editor;
        ObjectId[] ids;
        using (var atr = db.TransactionManager.StartTransaction())
        {
            // The context-menu selection is read in its own short transaction before any prompt.
            ids = Ui.ContextMenus.SelectedObjects(doc, atr);
            atr.Commit();
        }
        if (ids.Length == 0)
        {
            // AllowNone lets the user press Enter. Any status other than OK ends the command
            // quietly.
            var pick = ed.GetEntity(new PromptEntityOptions(Keys.PromptCommandProperties) { AllowNone = true });
            if (pick.Status != PromptStatus.OK) return;
            ids = new[] { pick.ObjectId };
        }
        string kind;
        ObjectId[] fid;
        using (var tr = db.TransactionManager.StartTransaction())
        {
            // Picks are mapped to their outer facet and deduplicated, so two parts of one
            // component count once.
            fid = ids.Select(id => Props.OuterFacet(id, tr)).Distinct().ToArray();
            var kinds = fid.Select(id => Props.KindOf(tr, id)).Distinct().ToList();
            // Mixed kinds collapse to Keys.NoKind, which then falls through to the branches below.
            kind = kinds.Count == 1 ? kinds[0] : Keys.NoKind;
            tr.Commit();
        }
        if (kind.Length == 0 || kind == Keys.KindPush)
        {
            // The hint depends on the facet count: the common hint for several facets, the pick
            // hint for one.
            Report(fid.Length > 1 ? Keys.HintCommon : Keys.HintPickEntity);
            return;
        }
        if (kind == Keys.General && fid.Length > 1)
        {
            // A null label means the manual-flags path did not handle the selection, so routing
            // continues. Otherwise a non-empty label is reported and the command ends.
            var label = SetManualFlags(db, ProjectSettings.Load(db), fid, null, null);
            if (label != null) { if (label.Length > 0) Report(label); return; }
        }
        if (Props.Cards.TryGetValue(kind, out var c))
        {
            // Card editors take exactly one facet. Item2 of the matched entry is what gets run on
            // it.
            if (fid.Length > 1) { Report(Keys.HintOneComponent); return; }
            Props.RunOn(fid, c.Item2);
        }
        else
        {
            // Several facets reach the general editor only for the two title kinds. Any other
            // multi-facet selection is refused as mixed.
            if (fid.Length > 1 && kind is not (Keys.TitleProjectData or Keys.TitleDesignData))
            {
                Report(Keys.HintMixed);
                return;
            }
            EditProperties(fid);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool ShowPaletteSelection(ObjectId[] ids)
    {
        try
        {
            // The palette set is looked up in AppDomain data under Keys.ResPalette. It returns
            // false when the set is absent or hidden, so the caller can fall back.
            var ps = System.AppDomain.CurrentDomain.GetData(Keys.ResPalette) as PaletteSet;
            if (ps?.Visible != true) return false;
            // A rolled-up palette is expanded so the selection becomes visible.
            if (ps.RolledUp) ps.RolledUp = false;
            // Invalid and erased ids are filtered out before they are passed to
            // SetImpliedSelection.
            Doc.Editor.SetImpliedSelection(ids.Where(id => id.IsValid && !id.IsErased).ToArray());
            return true;
        }
        catch (System.Exception ex)
        {
            // Failures are logged and reported as false rather than thrown.
            ErrorLog.Note(ex, Keys.TitleProperties, Keys.CommandProperties);
            return false;
        }
    }
}
