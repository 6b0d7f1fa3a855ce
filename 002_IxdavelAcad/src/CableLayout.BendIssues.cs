using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixdavel.Acad;

public static partial class CableLayout
{
    /// <summary>
    /// The enumerable side of the bend-issue messages: the first GetEnumerator on the creating
    /// thread reuses this instance, any other call gets a fresh one with the same line, cable,
    /// settings and transaction.
    /// </summary>
    private sealed partial class BendIssueMessageEnumerator
    {
        string IEnumerator<string>.Current => current3;

        object IEnumerator.Current => current3;

        void IEnumerator.Reset() => throw new NotSupportedException();

        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            BendIssueMessageEnumerator e;
            if (state == -2 && threadId == Environment.CurrentManagedThreadId)
            {
                state = 0;
                e = this;
            }
            else
                e = new BendIssueMessageEnumerator(0);
            e.projectSettings = Settings;
            e.transaction = ExposedTransaction;
            e.line = Line10;
            e.cable = Cable3;
            return e;
        }

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<string>)this).GetEnumerator();
    }
}
