/*
 * Keeps generated drawing content up to date by watching edits to each open drawing and then
 * running a regeneration. Object events call OnObjectModified, which only records the touched
 * handles, or marks the database Dirty for a full run. When a command ends or is cancelled,
 * NoteUserCommand runs first and then Settle. Settle drains the recorded handles into object
 * kinds, then calls SyncDatabase under the document lock and with _syncing set, which stops the
 * regeneration's own writes from being recorded. Separately, selection changes are deferred into
 * SyncImpliedSelection, which widens the implied selection to include related poles and devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Acad.Ui;

namespace Ixdavel.Acad;

/// <summary>
/// Listens for model edits and re-runs the generator afterwards so the topology
/// (cable blocks, poles, labels, etc.) stays current without an explicit sync command.
///
/// TWO-PHASE:
///   phase 1 — object events only RECORD which model objects changed (no DB writes);
///   phase 2 — the regeneration runs ONCE, when the command that made the edits has
///   finished (CommandEnded / CommandCancelled), deferred while the pointer is busy.
/// A re-entrancy guard (_syncing) around the regeneration stops the generator's
/// own database writes from re-triggering it.
/// </summary>
public static class LiveSync
{
    /// <summary>
    /// Documents already wired; Wire uses the result of Add so that repeated Start calls or
    /// created-document events never attach handlers to one document twice.
    /// </summary>
    private static readonly HashSet<Document> Watched = new HashSet<Document>();

    /// <summary>Databases changed since the last regeneration (phase 1 output).</summary>
    private static readonly HashSet<Database> Dirty = new HashSet<Database>();

    /// <summary>Databases whose pending regeneration was started by a user command.</summary>
    private static readonly HashSet<Database> UserCommand = new HashSet<Database>();

    /// <summary>Per database: the handles edited after the last regeneration drained.</summary>
    private static readonly Dictionary<Database, HashSet<ObjectId>> Touched = new Dictionary<Database, HashSet<ObjectId>>();

    /// <summary>Databases edited while a command was in flight.</summary>
    private static readonly HashSet<Database> InCommandMarks = new HashSet<Database>();

    /// <summary>Per database: the handles edited by a user command after the last regeneration drained.</summary>
    private static readonly Dictionary<Database, HashSet<ObjectId>> UserTouched = new Dictionary<Database, HashSet<ObjectId>>();

    /// <summary>
    /// Handles drained by Settle for the current regeneration, stored beside TouchedKinds and
    /// removed in Settle's finally block.
    /// </summary>
    private static readonly Dictionary<Database, List<ObjectId>> TouchedIds = new Dictionary<Database, List<ObjectId>>();

    /// <summary>Kinds of the touched objects, captured per drain.</summary>
    private static readonly Dictionary<Database, HashSet<string>> TouchedKinds = new Dictionary<Database, HashSet<string>>();

    /// <summary>Kinds whose edits require the pole and cable layouts to be regenerated.</summary>
    private static readonly HashSet<string> KlDepends = new HashSet<string>(StringComparer.Ordinal)
    {
        StringTable.GetString107(), StringTable.CableKind1(), StringTable.CableKind2(), StringTable.CableKind3(),
        StringTable.CableKind4(), StringTable.CableKind5(), StringTable.DeviceKind4(), StringTable.CableKind6(),
        StringTable.CableKind7(), StringTable.DeviceKind1(), StringTable.DeviceKind2(), StringTable.DeviceKind3(),
        StringTable.Text1033(), StringTable.CableKind8(), StringTable.CableKind9(), StringTable.CableKind10()
    };

    /// <summary>Re-entrancy guard: true while LiveSync owns a regeneration.</summary>
    private static bool _syncing;

    /// <summary>
    /// True while SyncImpliedSelection pushes its own selection. The ImpliedSelectionChanged event
    /// that this raises then returns at once instead of pairing again.
    /// </summary>
    private static bool _pairing;

    /// <summary>
    /// Wires every open document and then subscribes to DocumentCreated, so that drawings opened or
    /// created later are also covered.
    /// </summary>
    public static void Start()
    {
        DocumentCollection dm = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
        // cover drawings opened or created later too
        foreach (Document d in dm) Wire(d);
        dm.DocumentCreated += (_, e) => Wire(e.Document);
    }

    private static void Wire(Document d)
    {
        // A null document or one already in Watched is ignored; this keeps each handler attached
        // only once.
        if (d == null || !Watched.Add(d)) return;

        Database db = d.Database;
        // Each modification is traced only when tracing is on, and is then recorded by
        // OnObjectModified.
        db.ObjectModified += (_, e) => { if (TraceLog.On) TraceLog.Write(StringTable.ModifiedTrace() + Describe(e.DBObject)); OnObjectModified(d, e.DBObject); };
        db.ObjectErased += (_, e) =>
        {
            if (TraceLog.On) TraceLog.Write((e.Erased ? StringTable.ErasedTrace() : StringTable.UnerasedTrace()) + Describe(e.DBObject));
            // Erase notes are kept only outside a regeneration, so erasures made by the generator
            // itself leave no plan, symbol or trench records behind.
            if (!_syncing)
            {
                KlPlanEdits.NoteErased(db, e.DBObject, e.Erased);
                // Un-erasures are always noted. Erasures are noted for symbols and trenches only
                // when a user command is in flight, which Settle later uses to offer trench
                // restoration.
                if (!e.Erased || IsUserCommand(d))
                {
                    SymbolEdits.NoteErased(db, e.DBObject, e.Erased);
                    KlTrenchErase.TrackPendingObject(db, e.DBObject, e.Erased);
                }
            }
            // Both erasures and un-erasures also pass through OnObjectModified; that method
            // returns at once during a regeneration.
            OnObjectModified(d, e.DBObject);
        };
        db.ObjectAppended += (_, e) => { if (TraceLog.On) TraceLog.Write(StringTable.AppendedTrace() + Describe(e.DBObject)); OnObjectModified(d, e.DBObject); };

        // This runs later than the event, so it first checks that the document is still live
        // before touching its editor.
        Action deferredSelectionSync = () => { if (SelectionWatch.IsDocumentLive(d)) SyncImpliedSelection(d); };
        d.ImpliedSelectionChanged += (_, _) =>
        {
            if (TraceLog.On)
                TraceLog.Write(StringTable.SelectionTrace() + SelectionWatch.DescribeState() + StringTable.SelectionCommandTrace() + InFlightCommand(d) + StringTable.SelectionTraceEnd());
            if (!TraceLog.IsDisabled(StringTable.SelectionSyncSwitch()))
                SelectionWatch.Defer(StringTable.SelectionDeferKey(), deferredSelectionSync);
        };

        // Command start is only traced; the command that is in flight is read on demand through
        // InFlightCommand.
        d.CommandWillStart += (_, e) => TraceLog.Write(StringTable.CommandStartTrace() + e.GlobalCommandName);
        d.CommandEnded += (_, e) =>
        {
            TraceLog.Write(StringTable.CommandEndedTrace() + e.GlobalCommandName);
            // NoteUserCommand must run before Settle, because Settle consumes the UserCommand mark
            // to decide whether cable layout follows trench edits.
            NoteUserCommand(db, e.GlobalCommandName);
            Settle(d);
        };
        d.CommandCancelled += (_, e) =>
        {
            TraceLog.Write(StringTable.CommandCancelledTrace() + e.GlobalCommandName);
            NoteUserCommand(db, e.GlobalCommandName);
            Settle(d);
        };
        // A failed command only writes a trace and does not settle, so its recorded edits wait for
        // the next ended or cancelled command.
        d.CommandFailed += (_, e) => TraceLog.Write(StringTable.CommandFailedTrace() + e.GlobalCommandName);

        // remove this document's tracking when it begins closing
        d.BeginDocumentClose += (_, _) => { Watched.Remove(d); Dirty.Remove(db); Touched.Remove(db); };
    }

    /// <summary>
    /// Builds a trace label from the type name, the handle and a marker that shows whether a
    /// regeneration is running; if building it throws, only the type name is returned.
    /// </summary>
    private static string Describe(DBObject o)
    {
        try
        {
            return $"{o.GetType().Name}{StringTable.GetString53()}{o.Handle}{(_syncing ? StringTable.SyncingMark() : StringTable.GetString30())}";
        }
        catch
        {
            return o.GetType().Name;
        }
    }

    /// <summary>
    /// Decides whether the command in flight counts as a user edit. It is false when no command is
    /// in progress, when the command cannot be read, when it carries the scripted prefix, or when
    /// it is one of five excluded names. The name is compared without trimming.
    /// </summary>
    private static bool IsUserCommand(Document d)
    {
        string c = InFlightCommand(d).ToUpperInvariant();
        return c.Length > 0 && c != StringTable.UnknownCommand()
            && !c.StartsWith(StringTable.ScriptedCommandPrefix(), StringComparison.Ordinal)
            && !(c == StringTable.NonUserCommand1() || c == StringTable.NonUserCommand2() || c == StringTable.NonUserCommand3()
                 || c == StringTable.NonUserCommand4() || c == StringTable.NonUserCommand5());
    }

    /// <summary>
    /// Returns the current command name, a table string when none is running, or the
    /// unknown-command marker when reading the property throws.
    /// </summary>
    private static string InFlightCommand(Document d)
    {
        try
        {
            return d.CommandInProgress ?? StringTable.GetString30();
        }
        catch
        {
            return StringTable.UnknownCommand();
        }
    }

    /// <summary>
    /// Unlike IsUserCommand, this strips leading '#' and '_' and excludes eight passive commands.
    /// An underscored passive command therefore does not count as a command in flight.
    /// </summary>
    private static bool UserCommandInFlight(Document d)
    {
        string c = InFlightCommand(d).TrimStart('#', '_').ToUpperInvariant();
        return c.Length > 0 && c != StringTable.UnknownCommand()
            && !(c == StringTable.PassiveCommand1() || c == StringTable.PassiveCommand2() || c == StringTable.PassiveCommand3()
                 || c == StringTable.PassiveCommand4() || c == StringTable.PassiveCommand5() || c == StringTable.PassiveCommand6()
                 || c == StringTable.PassiveCommand7() || c == StringTable.PassiveCommand8());
    }

    /// <summary>
    /// Runs on command end or cancel. It trims only '#', skips scripted and excluded names, and
    /// marks the database so that Settle knows the pending edits came from a user command.
    /// </summary>
    private static void NoteUserCommand(Database db, string command)
    {
        string c = (command ?? StringTable.GetString30()).TrimStart('#').ToUpperInvariant();
        if (c.Length > 0
            && !c.StartsWith(StringTable.ScriptedCommandPrefix(), StringComparison.Ordinal)
            && !(c == StringTable.NonUserCommand1() || c == StringTable.NonUserCommand2() || c == StringTable.NonUserCommand3()
                 || c == StringTable.NonUserCommand4() || c == StringTable.NonUserCommand5()))
            UserCommand.Add(db);
    }

    /// <summary>
    /// Adds the poles and devices of the selected objects to the implied selection;
    /// device points themselves drop out of it.
    /// </summary>
    internal static void SyncImpliedSelection(Document d)
    {
        // _pairing stops the change that this method itself triggers from looping back; it also
        // skips during a regeneration or while a command is busy.
        if (_pairing || _syncing || SelectionWatch.IsCommandBusy()) return;
        try
        {
            ObjectId[] ids = SelectionHelper.GetImpliedSelection(d.Editor);
            if (TraceLog.On) TraceLog.Write($"{StringTable.PairTraceCount()}{ids.Length}{StringTable.PairTraceSelection()}{TraceLog.DescribeSelection(d)}");
            // Empty selections and selections of more than 500 objects are left alone, which keeps
            // each change to at most 500 lookups.
            if (ids.Length == 0 || ids.Length > 500) return;

            // The set removes duplicates: a pole shared by two selected objects is added only
            // once. For example, {A, B} with A as the point of device D and B on pole P becomes
            // {B, D, P}.
            var set = new HashSet<ObjectId>(ids);
            var more = new List<ObjectId>();
            HashSet<ObjectId> drop = new();
            using (OpenCloseTransaction t = d.Database.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    ObjectId pole = Labels.PoleOf(t, id);
                    if (!pole.IsNull && set.Add(pole)) more.Add(pole);

                    ObjectId dev = GroundDevice.DeviceOfPoint(t, id);
                    if (!dev.IsNull)
                    {
                        drop.Add(id);
                        if (set.Add(dev)) more.Add(dev);
                    }
                }

                // The transaction is only read from; committing it ends the read cleanly.
                t.Commit();
            }
            // When there is nothing to add or drop, the selection is not set again, so no extra
            // change event fires.
            if (more.Count == 0 && drop.Count == 0) return;

            _pairing = true;
            try
            {
                d.Editor.SetImpliedSelection(ids.Where(id => !drop.Contains(id)).Concat(more).ToArray());
            }
            finally { _pairing = false; }
        }
        catch (Exception ex) { ErrorLog.Note(ex, StringTable.PairingFailed(), StringTable.LiveSyncLogCategory()); }
    }

    private static void OnObjectModified(Document d, DBObject o)
    {
        // Writes made by the regeneration are never recorded as edits.
        if (_syncing) return;
        Database db = d.Database;
        try
        {
            bool relevant = (o is BlockReference) || (o is Polyline);
            // Only block references and polylines that have an extension dictionary are tracked;
            // every other object is ignored.
            if (!relevant || o.ExtensionDictionary.IsNull) return;

            // This mark tells Settle that edits happened inside a command, which allows prompts
            // and trench restoration.
            if (UserCommandInFlight(d)) InCommandMarks.Add(db);

            // An erased object cannot be read back for its kind, so the database is marked Dirty,
            // which makes the next Settle run a full regeneration.
            if (o.IsErased)
            {
                Dirty.Add(db);
                return;
            }

            // accumulate the exact edited handles
            if (!Touched.TryGetValue(db, out var set)) Touched[db] = set = new HashSet<ObjectId>();
            set.Add(o.ObjectId);

            // Handles count as user-edited only when both command checks pass; these handles
            // become EditState.UserEdited during the regeneration.
            if (UserCommandInFlight(d) && IsUserCommand(d))
            {
                if (!UserTouched.TryGetValue(db, out var utSet))
                    UserTouched[db] = utSet = new HashSet<ObjectId>();
                utSet.Add(o.ObjectId);
            }
        }
        catch { Dirty.Add(db); }
    }

    /// <summary>
    /// Drains the touched handles of a database and reads the kinds of those objects.
    /// </summary>
    private static bool TryDrainTouched(Database db, out HashSet<string> kinds, out List<ObjectId> ids)
    {
        kinds = null; ids = new List<ObjectId>();
        // Returns false when nothing was touched, so Settle then skips the regeneration. The set
        // is cleared after copying, so each handle is drained only once.
        if (!Touched.TryGetValue(db, out var erased) || erased.Count == 0) return false;
        ids = erased.ToList(); erased.Clear();
        return ReadObjectKinds(db, ids, out kinds);
    }

    internal static bool ShouldSyncIds(Database db, IReadOnlyCollection<ObjectId> erased)
        => ReadObjectKinds(db, erased, out _);

    /// <summary>
    /// The result is true when kinds were found, when any handle is null, erased or invalid, or
    /// when reading fails. In the last two cases kinds is null, which means a full run. It is false
    /// only when every object is readable but none has a kind, so no regeneration happens.
    /// </summary>
    internal static bool ReadObjectKinds(Database db, IReadOnlyCollection<ObjectId> erased, out HashSet<string> kinds)
    {
        kinds = new HashSet<string>(StringComparer.Ordinal);
        try
        {
            using (OpenCloseTransaction t = db.TransactionManager.StartOpenCloseTransaction())
            {
                foreach (ObjectId id in erased)
                {
                    // A single unreadable handle makes kinds null for the whole batch. For
                    // example, for [A, erased B] the kinds become null and the result is true.
                    if (id.IsNull || id.IsErased || !id.IsValid) { kinds = null; break; }
                    string kind = NzStore.Kind(t, t.GetObject(id, OpenMode.ForRead));
                    if (kind is { Length: > 0 }) kinds.Add(kind);
                }
                t.Commit();
                return kinds == null || kinds.Count > 0;
            }
        }
        catch { kinds = null; return true; }
    }

    /// <summary>
    /// Regenerates the topology, labels, device texts, pole and cable layouts and masks
    /// of a database; <paramref name="kinds"/> limits which parts run (null runs all).
    /// </summary>
    internal static void SyncDatabase(Database db, Func<string, bool> ask, Action<string> info, Action<string> warn,
                                      HashSet<string> kinds = null)
    {
        // Pole and cable layouts run only when kinds is null or contains a kind from KlDepends;
        // the device sign fix has its own kind list.
        bool hasKl = kinds == null || kinds.Any(KlDepends.Contains);
        bool syncDevices = kinds == null
                           || kinds.Overlaps(new[] { StringTable.DeviceKind1(), StringTable.DeviceKind2(), StringTable.Text860(), StringTable.DeviceKind3(), StringTable.Text1033(), StringTable.GetString107(), StringTable.DeviceKind4() });

        // Discards any skip summary left from earlier, so that the warning at the end reports only
        // this run.
        LayerGuard.TakeSkippedSummary();
        using (TraceLog.MeasureScope(StringTable.MeasureEnsureBlock())) Labels.EnsureBlock(db);
        ProjectSettings settings;
        using (TraceLog.MeasureScope(StringTable.GetString214())) settings = ProjectSettings.Load(db);
        // One pole cache spans all steps. Each step catches locked-layer errors on its own, so one
        // locked layer skips only that step.
        using (Drawing.BeginPoleCache())
        {
            // Only locked-layer errors are caught here and in the label step; other exceptions
            // propagate to Settle's handlers.
            try { using (TraceLog.MeasureScope(StringTable.MeasureTopologySync())) Topology.SyncAll(db, settings, ask, info, warn); }
            catch (Exception ex) when (LayerGuard.IsLockedException(ex)) { LayerGuard.AddSkipped(StringTable.SkippedTopologySync()); }

            try
            {
            using var t = db.TransactionManager.StartTransaction();
            // Labels are skipped when the topology step has already synced them. The sign fix
            // shares the same transaction, so both commit together.
            if (!Topology.LabelsSynced) using (TraceLog.MeasureScope(StringTable.MeasureLabelSync())) Labels.Sync(db, t, settings);
            if (syncDevices) using (TraceLog.MeasureScope(StringTable.MeasureSignFix())) SignLabels.Fix(db, t, settings);
            t.Commit();
            }
            catch (Exception ex) when (LayerGuard.IsLockedException(ex)) { LayerGuard.AddSkipped(StringTable.SkippedLabelSync()); }

            if (hasKl)
                try
                {
                    using (TraceLog.MeasureScope(StringTable.MeasurePoleSync())) using (Transaction t = db.TransactionManager.StartTransaction())
                    {
                        // Names that could not be resolved are reported as a single warning after
                        // the commit, and only when a warn callback is given.
                        List<string> unresolved = PoleLayout.Sync(db, t, settings);
                        t.Commit();
                        if (unresolved.Count > 0 && warn != null)
                            warn(StringTable.MessagePrefix() + string.Join(StringTable.ListSeparator(), unresolved) + StringTable.GetString203());
                    }
                }
                catch (Exception ex) when (LayerGuard.IsLockedException(ex)) { LayerGuard.AddSkipped(StringTable.SkippedPoleSync()); }
                catch (Exception ex) { ErrorLog.Note(ex, StringTable.SyncStepFailed(), StringTable.LiveSyncLogCategory()); }

            try
            {
                using Transaction t = db.TransactionManager.StartTransaction();
                List<string> unresolved = new List<string>();
                // Masks always run, even when cable layout is skipped, and share its transaction;
                // unresolved stays empty when hasKl is false.
                if (hasKl) using (TraceLog.MeasureScope(StringTable.MeasureCableSync())) unresolved = CableLayout.Sync(db, t, settings);
                using (TraceLog.MeasureScope(StringTable.MeasureMaskSync())) LabelMasks.Sync(db, t, settings);
                t.Commit();
                if (unresolved.Count > 0 && warn != null)
                    warn(StringTable.MessagePrefix() + string.Join(StringTable.ListSeparator(), unresolved) + StringTable.GetString203());
            }
            catch (Exception ex) when (LayerGuard.IsLockedException(ex)) { LayerGuard.AddSkipped(StringTable.SkippedCableSync()); }
            catch (Exception ex) { ErrorLog.Note(ex, StringTable.SyncStepFailed(), StringTable.LiveSyncLogCategory()); }

            // Every step skipped because of a locked layer is reported in one warning.
            string issue = LayerGuard.TakeSkippedSummary();
            if (issue != null) warn?.Invoke(StringTable.MessagePrefix() + issue + StringTable.GetString203());
        }
    }

    /// <summary>
    /// --- phase 2: regenerate once, when the editing command has finished. ---
    /// While the pointer is busy the regeneration is deferred; the `Dirty` mark
    /// carries over for the next attempt.
    /// </summary>
    private static void Settle(Document d)
    {
        Database db = d.Database;
        if (_syncing) return;

        // When the database is already Dirty, kinds are nulled to force a full regeneration, and
        // the pending handles are discarded because the full run covers them.
        if (Dirty.Contains(db))
        {
            TouchedKinds[db] = null;
            if (Touched.TryGetValue(db, out var pending)) pending.Clear();
        }
        else if (TryDrainTouched(db, out HashSet<string> drainedKinds, out List<ObjectId> drainedIds))
        {
            Dirty.Add(db);
            TouchedKinds[db] = drainedKinds;
            TouchedIds[db] = drainedIds;
        }
        // Nothing was recorded, or only kind-less objects were, so no regeneration runs.
        if (!Dirty.Contains(db)) return;

        // While the pointer is busy the run is deferred and Dirty stays set. On the retry the
        // first branch nulls TouchedKinds, so a deferred settle always runs a full regeneration.
        if (SelectionWatch.IsPointerBusy())
        {
            SelectionWatch.Defer(StringTable.SettleDeferKey(), () => { if (SelectionWatch.IsDocumentLive(d)) Settle(d); });
            return;
        }
        Dirty.Remove(db);

        TraceLog.Write(StringTable.SettleTrace());
        // From here on, object events and selection pairing are ignored until the finally block
        // clears the flag.
        _syncing = true;
        try
        {
            HashSet<string> kinds = null;
            TouchedKinds.TryGetValue(db, out kinds);

            // Remove returns true only when a user command made edits; otherwise the run counts as
            // outside a command and stays silent.
            bool outsideCommand = !InCommandMarks.Remove(db);
            // Trench edits are followed only when a user command both ended on this database and
            // edited it while in flight.
            CableLayout.FollowTrenchEdits = UserCommand.Remove(db) && !outsideCommand;
            EditState.UserEdited = (CableLayout.FollowTrenchEdits && UserTouched.TryGetValue(db, out var ut) && ut.Count > 0)
                ? new HashSet<ObjectId>(ut) : null;
            EditState.LoneEditOffer = null;
            EditState.EdgeEditInfo = null;
            // The document lock is needed because this runs from command events or deferred
            // callbacks, not inside a command.
            using (d.LockDocument())
            using (OwnStyle.Scope(d.Database))
            {
                List<ObjectId> trenchErased = KlTrenchErase.TakePendingIds(db);
                // Erased trenches can be restored only after in-command edits and never in console
                // mode, because restoring asks the user.
                if (trenchErased.Count > 0 && !outsideCommand && !App.IsConsole)
                {
                    var debris = KlTrenchErase.RestoreErasedTrenches(db, ProjectSettings.Load(db), trenchErased, KlTrenchErase.AskRestore);
                    if (debris.Count > 0) App.Message(StringTable.MessagePrefix() + string.Join(StringTable.ListSeparator(), debris) + StringTable.GetString203());
                }
                // Outside a command, confirm and info callbacks are null so that no dialog
                // appears; warnings still go to App.Message.
                Func<string, bool> ask = outsideCommand ? null : Dialogs.Confirm;
                Action<string> info = outsideCommand ? null : Dialogs.Info;
                SyncDatabase(db, ask, info, App.Message, kinds);
            }
            d.Editor.UpdateScreen();

            // After a successful run inside a command, any lone-edit offer recorded by the
            // regeneration is reported.
            if (!outsideCommand) OfferLoneDeletion(d);
            return;
        }
        catch (Exception ex) when (LayerGuard.IsLockedException(ex))
        {
            App.Message(StringTable.SyncLockedMessage());
            return;
        }
        catch (Exception ex)
        {
            ErrorLog.Note(ex, StringTable.RegenerationFailed(), StringTable.LiveSyncLogCategory());
            App.Message(StringTable.RegenerationErrorPrefix() + ex.Message);
            return;
        }
        finally
        {
            // Every return path, including an error, resets the flags and per-database records, so
            // a failed run leaves no stale marks for the next Settle.
            _syncing = false;
            CableLayout.FollowTrenchEdits = false;
            EditState.UserEdited = null;
            Dirty.Remove(db);
            TouchedKinds.Remove(db);
            TouchedIds.Remove(db);
            UserTouched.Remove(db);
            if (Touched.TryGetValue(db, out var rest)) rest.Clear();
        }
    }

    /// <summary>
    /// Reports a lone edit recorded by the regeneration and remembers it as declined.
    /// </summary>
    private static void OfferLoneDeletion(Document d)
    {
        // Both records are taken and cleared before any early return, so they never carry into the
        // next regeneration.
        var offer = EditState.LoneEditOffer;
        EditState.LoneEditOffer = null;
        var edge = EditState.EdgeEditInfo;
        EditState.EdgeEditInfo = null;
        if (App.IsConsole || TraceLog.IsDisabled(StringTable.LoneDeletionSwitch())) return;

        // The edge message is shown only when there is no lone-edit offer; its key is added to the
        // declined set so that it is not reported again.
        if (!offer.HasValue && edge.HasValue)
        {
            var (key, text) = edge.Value;
            EditState.LoneDeclined.Add(key);
            App.Message(StringTable.MessagePrefix() + text);
            return;
        }
        if (!offer.HasValue) return;

        var (ownerId, memberIds, description) = offer.Value;
        // The offer is remembered under a key built from the owner and its members, then reported
        // with the deletion suffix.
        EditState.LoneDeclined.Add(CableLayout.BuildMemberKey(ownerId, memberIds));
        App.Message(StringTable.MessagePrefix() + description + StringTable.LoneDeletionSuffix());
    }
}
