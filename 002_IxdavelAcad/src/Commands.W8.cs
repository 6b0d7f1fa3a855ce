using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad;

// Closure state of Commands members that the split files call but that stands in no other file.
public partial class Commands
{
    /// <summary>Settings, split and reference shared by the trench sections of a split pair.</summary>
    private struct SplitContext2
    {
        public ProjectSettings Settings;
        public PairSplit split;
        public KlReference Reference;
    }
}
