using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>Stored kind of the trench section labels (MText) the P-190 self-test looks for.</summary>
        const string ArtTextTrench = NzStore.Pm;

        /// <summary>
        /// One-line summary of a trench in a plan: its shown name, its member lines, its length in
        /// metres (drawing length × the holder's metres per unit) and the tape widths of its cable
        /// gaps; "—" when the plan has no such trench.
        /// </summary>
        static string BuildTrenchSummary(Transaction tr, KlPlan plan, ObjectId trenchId, ref MillimetersHolder scale)
        {
            var t = plan.Trench(trenchId);
            if (t == null) return "—";
            var names = t.Members.Select(m => plan.Layout.TryGetValue(m, out var lo) ? lo.Line.Name : CableLayout.HandleOf(m));
            double lengthM = tr.GetObject(trenchId, OpenMode.ForRead) is Curve c ? c.GetDistanceAtParameter(c.EndParam) * scale.mpu : 0;
            var gaps = CableLayout.PlanTrenchGaps(plan).FirstOrDefault(g => g.t.Id == trenchId);
            return $"{CableLayout.TrenchShown(plan, t)}: {string.Join(",", names)} L={lengthM:F1} м {CableLayout.FormatTapeWidths(gaps.cable ?? new())}";
        }
    }
}
