using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Texts = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

        private sealed partial class PlanContext7
        {
            public Database Db3;
            public ProjectSettings Settings;

            // The row jobs name the drawing and settings briefly.
            internal Database db => Db3;
            internal ProjectSettings s => Settings;

            /// <summary>Row action: brings the trench section labels and titles up to date and keeps the result.</summary>
            internal void UpdateTrenchSections()
            {
                using (var tr = Db3.TransactionManager.StartTransaction())
                {
                    KlPlan plan = CableLayout.Plan(Db3, tr, Settings);
                    if (Settings.TrenchSections)
                    {
                        CableLayout.SyncTkLabels(Db3, tr, Settings, plan);
                        KlSection.RetitleStale(Db3, tr, Settings, plan);
                    }
                    tr.Commit();
                }
            }
        }

        private sealed partial class PlanRun
        {
            public PlanContext7 Updater;
            public KlPlan plan;
            public Dictionary<string, double> tight;
            public List<List<KlLineRecord>> groups;

            internal TrenchRecord FindTrench(ObjectId id) => plan.Trenches.FirstOrDefault(t => t.Id == id);

            internal string ShownName(TrenchRecord t) => CableLayout.TrenchShown(plan, t);

            /// <summary>The trench as shown on the plan with the names of the lines laid in it.</summary>
            internal string DescribeTrenchMembers(TrenchRecord t)
                => ShownName(t) + Texts.GetString53()
                   + CableLayout.JoinDistinctNames(t.Members.Select(id => plan.Line(id)?.Name ?? ""));

            internal string LineNameOrUnknown(ObjectId id) => plan.Line(id)?.Name ?? Texts.CRs();
        }

        /// <summary>
        /// Lines joined by the given pairs, grouped so that lines linked through any chain of pairs
        /// share a group; groups and their lines keep the order the pairs first name them in.
        /// </summary>
        private static List<List<KlLineRecord>> MergeConnectedLines(
            IEnumerable<(KlLineRecord, KlLineRecord, double, double, double)> pairs)
        {
            var groups = new List<List<KlLineRecord>>();
            foreach (var (a, b, _, _, _) in pairs)
            {
                var ga = groups.FirstOrDefault(g => g.Any(l => l.Id == a.Id));
                var gb = groups.FirstOrDefault(g => g.Any(l => l.Id == b.Id));
                if (ga == null && gb == null) groups.Add(new List<KlLineRecord> { a, b });
                else if (ga == null) gb.Add(a);
                else if (gb == null) ga.Add(b);
                else if (!ReferenceEquals(ga, gb)) { ga.AddRange(gb); groups.Remove(gb); }
            }
            return groups;
        }

        private struct LinePair
        {
            public KlLineRecord First3;
            public KlLineRecord Second2;
        }

        private struct LineRunSpan
        {
            public Ixdavel.Core.Kl.NearRun run;
        }

    }
}
