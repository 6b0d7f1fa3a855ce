using System.Linq;

namespace Ixdavel.Core.Kl
{
    public sealed partial class TkSection
    {
        /// <summary>The cable texts laid in the section, each once, in the order of its segments.</summary>
        public string CableName => string.Join(", ", Segments.SelectMany(s => s.Cables).Select(c => c.CableText)
            .Where(t => t.Length > 0).Distinct());

        /// <summary>The most lines laid side by side in one segment of the section.</summary>
        public double CatKm => Segments.Count == 0 ? 0 : Segments.Max(s => s.LineCount);
    }

    public sealed partial class TrenchSegment
    {
        /// <summary>The segment takes up trench metres of its own (a positive length).</summary>
        public bool Consumes => LengthM > 0;
    }
}
