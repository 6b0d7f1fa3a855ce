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
        /// Gives one header line per trench, then its segment and twin lines, all prefixed; an
        /// empty plan gives an empty list.
        /// </summary>
        internal static List<string> DescribeTrenches(KlPlan plan, string prefix, bool skipEmpty = false)
        {
            var trace = new List<string>();
            foreach (var t in plan.Trenches)
            {
                var before = trace.Count;
                trace.Add($"{prefix}{global::App.Text.StringTable.TrenchIdLabel()}{CableLayout.HandleOf(t.Id)}{global::App.Text.StringTable.TrenchNameLabel()}{t.Name}{global::App.Text.StringTable.TrenchShownLabel()}{CableLayout.TrenchShown(plan, t)}{global::App.Text.StringTable.GetString223()}{App.Num(t.LengthM, global::App.Text.StringTable.LengthFormat())}{global::App.Text.StringTable.MembersLabel()}{string.Join(global::App.Text.StringTable.ListSeparator(), t.Members.Select(CableLayout.HandleOf))}");
                foreach (var s in plan.Segments.Where(x => x.TrenchId == t.Id))
                    trace.Add($"{prefix}{global::App.Text.StringTable.SegmentLabel()}{s.Title}{global::App.Text.StringTable.RangeFromLabel()}{App.Num(s.FromM, global::App.Text.StringTable.LengthFormat())}{global::App.Text.StringTable.RangeToLabel()}{App.Num(s.ToM, global::App.Text.StringTable.LengthFormat())}");
                // A missing line A leaves its name blank instead of failing.
                foreach (var tw in plan.Twins.Where(x => x.Trench == t.Id))
                    trace.Add($"{prefix}{global::App.Text.StringTable.TwinLabel()}{plan.Line(tw.A)?.Name}{global::App.Text.StringTable.RangeFromLabel()}{App.Num(tw.AFrom, global::App.Text.StringTable.LengthFormat())}{global::App.Text.StringTable.RangeToLabel()}{App.Num(tw.ATo, global::App.Text.StringTable.LengthFormat())}{global::App.Text.StringTable.TwinPartnerLabel()}{CableLayout.HandleOf(tw.B)}{global::App.Text.StringTable.RangeFromLabel()}{App.Num(tw.BFrom, global::App.Text.StringTable.LengthFormat())}{global::App.Text.StringTable.RangeToLabel()}{App.Num(tw.BTo, global::App.Text.StringTable.LengthFormat())}");
                // The header sits at index before; if nothing followed it, the trench has no
                // segments or twins, so only the header is dropped.
                if (skipEmpty && trace.Count == before + 1)
                    trace.RemoveAt(before);
            }
            return trace;
        }

        internal static List<string> ReadTrenchNames(Database db, ProjectSettings settings)
        {
            using var tr = db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(db, tr, settings);
            // ToList runs the query while the transaction is still open, so the plan is not read
            // after disposal.
            var names = plan.Trenches.Where(t => HasMembersNotLaid(plan, t)).Select(t => DescribeTrench(plan, t)).ToList();
            tr.Commit();
            return names;
        }
    }
}
