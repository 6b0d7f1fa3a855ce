using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad;

public sealed partial class KlPlan
{
    /// <summary>The plan's trench with this id; null when the id is no trench of the plan.</summary>
    public TrenchRecord? Trench(ObjectId id) => Trenches.FirstOrDefault(t => t.Id == id);
}
