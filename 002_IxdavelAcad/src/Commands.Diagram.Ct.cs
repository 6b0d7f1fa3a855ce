using System;
using System.Collections.Generic;

namespace Ixdavel.Acad;

public partial class Commands
{
    /// <summary>
    /// The option label comes first and its value second. A null return is allowed.
    /// </summary>
    internal delegate int? OptionPicker(string title, string prompt, List<(string t, int v)> options, Func<int, string> layout);

    internal enum UpdateState { Stale, Fresh, Self, Hand, Old, Info }
}
