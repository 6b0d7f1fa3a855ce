/*
 * Declares the update-state enum nested in the partial Commands class.
 */
using System;
using System.Collections.Generic;

namespace Ixdavel.Acad;

public partial class Commands
{
    internal enum UpdateState { Stale, Fresh, Self, Hand, Old, Info, Unknown }
}
