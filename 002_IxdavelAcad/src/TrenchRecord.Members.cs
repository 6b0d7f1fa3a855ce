using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public sealed partial class TrenchRecord
{
    /// <summary>Number of lines laid in this trench.</summary>
    public int Count => Members.Count;

    /// <summary>At least one of the lines is laid in this trench.</summary>
    public bool Shares(ICollection<ObjectId> lines) => Members.Any(lines.Contains);

    /// <summary>Every one of the lines is laid in this trench.</summary>
    public bool Covers(ICollection<ObjectId> lines) => lines.All(Members.Contains);
}
