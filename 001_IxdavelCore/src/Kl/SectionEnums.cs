namespace Ixdavel.Core.Kl
{
    /// <summary>
    /// What the laying depth of the cross-section is measured to: the cable's axis, its top or its
    /// bottom. The norms file names them in its own words (T1, T2; anything else is T3).
    /// </summary>
    public enum DepthReference
    {
        Axis,
        Top,
        Bottom,
        T1 = Top,
        T2 = Bottom,
        T3 = Axis,
    }

    /// <summary>
    /// Where the partner (the line a reserve cable serves, or the other half of a split trench)
    /// lies relative to the cable: no partner, the same trench, to the left, to the right, or not
    /// decidable from the plan.
    /// </summary>
    public enum PairPlace
    {
        No,
        Same,
        Left,
        Right,
        Undecided,
        AD = Left,
    }
}
