using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

public static partial class EkScheme
{
    /// <summary>
    /// Puts the transformer <paramref name="cap"/> in place of the TP's main one. With
    /// <paramref name="preserving"/> and a pair, the old main one becomes the second, so the pair
    /// is kept and only swapped; the TP is written back and returned.
    /// </summary>
    public static TpRecord ReplaceCapPreserving(Database db, Transaction tr, TpRecord tp, ProjectSettings s, string cap, bool preserving = true)
    {
        if (tp == null || string.IsNullOrEmpty(cap)) return tp;
        var old = tp.TransformerKey;
        tp.TransformerKey = cap;
        if (preserving && !string.IsNullOrEmpty(tp.Transformer2Key)) tp.Transformer2Key = old;
        FeedChecks.Write(db, tr, tp, s);
        return tp;
    }
}

public static partial class FeedChecks
{
    /// <summary>
    /// The transformer a swap puts in: with <paramref name="second"/> the second of a pair (the main
    /// one when there is no pair), else the main one.
    /// </summary>
    public static string SelectCap(TpRecord tp, bool second = true) =>
        !second || string.IsNullOrEmpty(tp?.Transformer2Key) ? tp?.TransformerKey : tp.Transformer2Key;
}

/// <summary>Worst case a calculation input stands for.</summary>
public enum WorstCase
{
    /// <summary>One transformer carries the load of both sections (post-emergency mode).</summary>
    MostLoaded,
    /// <summary>Normal mode: each section on its own transformer.</summary>
    HighestImpedance,
}

internal static class SelfTestMembers
{
    extension(CalcInput input)
    {
        public WorstCase Case => input.PostEmergency ? WorstCase.MostLoaded : WorstCase.HighestImpedance;
    }

    extension(SubstationResult r)
    {
        /// <summary>A result of a TP with a transformer (one per bus section).</summary>
        public bool IsCapTp => r.Transformer != null;
        /// <summary>Rated power of the result's transformer, kVA; 0 when it has none.</summary>
        public double TransformerSnKva => r.Transformer?.SnKva ?? 0;
    }

    extension(TpRecord tp)
    {
        public string InfoText => FeedChecks.InfoText(tp);
    }
}
