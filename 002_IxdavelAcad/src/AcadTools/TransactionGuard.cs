/*
 * Returns a disposable that commits the given transaction when a using block exits, unless the
 * transaction is already disposed.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadTools;

internal static class TransactionGuard
{
    // using (TransactionGuard.BeginCommitScope(tr)) { ...; }  — при выходе транзакция фиксируется, исключения наружу не вылетают.
    internal static System.IDisposable BeginCommitScope(Transaction tr) => new CommitOnDispose(tr);

    private sealed class CommitOnDispose : System.IDisposable
    {
        private Transaction? _tr;
        public CommitOnDispose(Transaction tr) => _tr = tr;
        public void Dispose()
        {
            // Clearing the field first makes any later Dispose call do nothing, so the commit is
            // attempted only once.
            var t = _tr; _tr = null;
            if (t == null) return;
            try { if (!t.IsDisposed) t.Commit(); } catch { }
        }
    }
}
