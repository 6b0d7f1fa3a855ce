using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

// Steps of the locked-layers diagnostic (Commands.64.cs, NZ_DIAG_LOCKED).
public partial class Commands
{
    /// <summary>Runs one step through <see cref="LockReport.RunLogged"/>: logged, failures collected.</summary>
    private static void RunLogged(Database db, StringBuilder log, List<string> bad, string step,
        Action<Transaction> body, bool noTransaction) =>
        new LockReport { Log = log, database = db, failures = bad }.RunLogged(step, body, noTransaction);

    /// <summary>Ensures the leader block; true when the drawing has it afterwards.</summary>
    private static bool EnsureLeaderBlock(Database db)
    {
        Labels.EnsureBlock(db);
        using var tr = db.TransactionManager.StartOpenCloseTransaction();
        return Labels.BlockAvailable(db, tr);
    }

    private static void EnsureBlockExists(Database db, Transaction tr) => Labels.EnsureBlock(db);

    private static void SyncTopology(Database db, Transaction tr, ProjectSettings s, List<string> notes) =>
        Topology.SyncAll(db, s, DelegateCache.Instance.AcceptAll4, DelegateCache.Instance.Ignore, notes.Add);

    private static void SyncLabels(Database db, Transaction tr, ProjectSettings s) => Labels.Sync(db, tr, s);

    private static void FixSignLabels(Database db, Transaction tr, ProjectSettings s) => SignLabels.Fix(db, tr, s);

    private static void SyncEntities(Database db, Transaction tr, ProjectSettings s, List<string> notes) =>
        notes.AddRange(PoleLayout.Sync(db, tr, s));

    private static void SyncLines(Database db, Transaction tr, ProjectSettings s, List<string> notes) =>
        notes.AddRange(CableLayout.Sync(db, tr, s));

    private static void SyncLabelMasks(Database db, Transaction tr, ProjectSettings s) => LabelMasks.Sync(db, tr, s);
}
