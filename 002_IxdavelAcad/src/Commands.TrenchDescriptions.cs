/*
 * Builds text reports on the trenches of a cable layout plan. DescribeTrenches writes a header
 * line for each trench, then one line for each of its segments and each twin pairing whose B side
 * is that trench. ReadTrenchNames builds the plan in its own transaction and returns the shown
 * text of trenches where some member line has no cable in any of that trench's segments.
 */
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>
        /// Every line starts with prefix. With skipEmpty, a trench that gets no segment or twin
        /// lines is dropped, header included.
        /// </summary>
        internal static List<string> DescribeTrenches(KlPlan plan, string prefix, bool skipEmpty = false)
        {
            var trace = new List<string>();
            foreach (var t in plan.Trenches)
            {
                var before = trace.Count;
                trace.Add($"{prefix}{StringTable.TrenchIdLabel()}{CableLayout.HandleOf(t.Id)}{StringTable.TrenchNameLabel()}{t.Name}{StringTable.TrenchShownLabel()}{CableLayout.TrenchShown(plan, t)}{StringTable.GetString223()}{App.Num(t.LengthM, StringTable.LengthFormat())}{StringTable.MembersLabel()}{string.Join(StringTable.ListSeparator(), t.Members.Select(CableLayout.HandleOf))}");
                foreach (var s in plan.Segments.Where(x => x.TrenchId == t.TrenchId))
                    trace.Add($"{prefix}{StringTable.SegmentLabel()}{s.Title}{StringTable.RangeFromLabel()}{App.Num(s.FromM, StringTable.LengthFormat())}{StringTable.RangeToLabel()}{App.Num(s.ToM, StringTable.LengthFormat())}");
                // If plan.Line finds no line for the A side, the null name prints as empty text.
                foreach (var tw in plan.Twins.Where(x => x.B == t.Id))
                    trace.Add($"{prefix}{StringTable.TwinLabel()}{plan.Line(tw.A)?.Name}{StringTable.RangeFromLabel()}{App.Num(tw.A0, StringTable.LengthFormat())}{StringTable.RangeToLabel()}{App.Num(tw.A1, StringTable.LengthFormat())}{StringTable.TwinPartnerLabel()}{CableLayout.HandleOf(tw.BId)}{StringTable.RangeFromLabel()}{App.Num(tw.B0, StringTable.LengthFormat())}{StringTable.RangeToLabel()}{App.Num(tw.B1, StringTable.LengthFormat())}");
                if (skipEmpty && trace.Count == before + 1)
                    trace.RemoveAt(before);
            }
            return trace;
        }

        internal static List<string> ReadTrenchNames(Database db, ProjectSettings settings)
        {
            // If an exception skips Commit, the using still disposes the transaction.
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, settings);
            // ToList runs the deferred query now, while the transaction is still open.
            var names = plan.Trenches.Where(t => HasMembersNotLaid(plan, t)).Select(t => DescribeTrench(plan, t)).ToList();
            tr.Commit();
            return names;
        }
    


        /// <summary>A trench with a member line that the layout laid in none of its segments.</summary>
        private static bool HasMembersNotLaid(KlPlan plan, TrenchRecord t) =>
            t.Members.Any(id => !plan.Segments.Any(s => s.TrenchId == t.TrenchId
                && s.Cables.Any(c => c.LineId == CableLayout.HandleOf(id))));

        /// <summary>A trench as the plan shows it.</summary>
        private static string DescribeTrench(KlPlan plan, TrenchRecord t) => CableLayout.TrenchShown(plan, t);
}
}
