using System.Linq;

namespace Ixdavel.Acad;

public sealed partial class EnPoleRecord
{
    /// <summary>Foundation of the pole: its mark (Type) and the Id of the reference item holding
    /// that mark; null when the pole has no foundation.</summary>
    public sealed class FoundationRef
    {
        public string Type { get; init; } = "";
        public string Id { get; init; } = "";
    }

    /// <summary>Inlet panel of the pole by its mark; null when the pole has no panel.</summary>
    public sealed class PanelRef
    {
        public string Mark { get; init; } = "";
    }

    public FoundationRef FoundationInfo
    {
        get
        {
            if (Foundation.Length == 0) return null;
            // An item of the mark that takes the pole's height is preferred, else any item of the
            // mark; with none the Id stays empty.
            var items = PoleLayout.Reference.Foundations.Where(f => f.Marks.Contains(Foundation)).ToList();
            var item = items.FirstOrDefault(f => f.Fits(HeightM)) ?? items.FirstOrDefault();
            return new FoundationRef { Type = Foundation, Id = item?.Id ?? "" };
        }
    }

    public PanelRef PanelInfo => Panel.Length == 0 ? null : new PanelRef { Mark = Panel };

    /// <summary>Poles the record stands for: one.</summary>
    public int Count { get; set; } = 1;

    /// <summary>Wire inside the pole: lamps × (height + bracket reach + reserve).</summary>
    public double PoleWireM =>
        Lamps * (HeightM + (BracketInfo?.ReachM ?? 0) + PoleLayout.Reference.PoleWireReserveM);
}
