namespace Ixdavel.Core.Kl
{
    /// <summary>What a section dimension measures, as far as the section edits tell them apart.</summary>
    public enum SectionDimKind
    {
        /// <summary>Any dimension other than the one below.</summary>
        Other,
        /// <summary>The cover (backfill) from the protection down to the cable top.</summary>
        DepositRight,
    }

    public sealed partial class SectionDim
    {
        // TrenchSectionBuilder tells its vertical dimensions apart by the side their line is drawn
        // at: -1 is the protection-to-cable cover, -2 the sand bed on the left wall.

        /// <summary>The cover dimension from the protection (tape, slabs) down to the cable top.</summary>
        public bool IsTv => Vertical && LineAtMm == -1;

        /// <summary>The sand bed dimension (sand top to trench bottom).</summary>
        public bool IsTd => Vertical && LineAtMm == -2;

        public SectionDimKind Kind => IsTv ? SectionDimKind.DepositRight : SectionDimKind.Other;
    }
}
