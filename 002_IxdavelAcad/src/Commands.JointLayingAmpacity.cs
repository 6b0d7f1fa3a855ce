using System;
using System.Collections.Generic;
using System.Linq;
using Ixdavel.Core.Kl;

namespace Ixdavel.Acad
{
    // Helpers of the joint-laying window (BuildJointLayingInfo, Commands.KlTogether.cs).
    public partial class Commands
    {
        /// <summary>
        /// The segment a single trench with these settings would get for all the lines: a 10 m
        /// trial trench in which every cable spans the whole length (as BuildTrenchSection does);
        /// the segment with the most cables, or null.
        /// </summary>
        private static TrenchSegment BuildTrialSegment(List<KlLineRecord> lines, TrenchSettings ts)
        {
            if (lines.Count == 0) return null;
            var input = new TrenchInput { TrenchId = CableLayout.HandleOf(lines[0].Id), Name = lines[0].Name, LengthM = 10.0 };
            ts.Apply(input);
            foreach (KlLineRecord line in lines)
                input.Cables.Add(CableLayout.MakeOccupancy(line, 0.0, 10.0, false));
            return TrenchPlanner.Segments(input, CableLayout.Reference.Norms)
                .OrderByDescending(s => s.CableCount).FirstOrDefault();
        }

        /// <summary>
        /// The allowed current of one cable of the line laid in earth in a trench with the given
        /// settings, beside <paramref name="nearby"/> cables in all.
        /// </summary>
        private static AmpacityAnswer JudgeAmpacity(Ampacity1kV amp, KlLineRecord line, CableMark cable, int nearby,
            TrenchSettings ts, ProjectSettings settings)
        {
            var reference = CableLayout.Reference;
            return amp.Calculate(new AmpacityRequest
            {
                Material = cable.Material,
                Xlpe = cable.Xlpe,
                Cores = line.Cores,
                SectionMm2 = line.Section,
                Doc = settings.AmpacityDoc,
                Laying = LayingKinds.Ground,
                NearbyCount = Math.Max(1, nearby),
                ClearMm = ts.ClearMm,
                Soil = ts.Soil,
                ReducedNeutral = line.NeutralSection(reference) != null
            }, reference.Norms);
        }
    }
}
