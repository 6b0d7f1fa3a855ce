namespace Ixdavel.Core.Routes
{
    // A hidden text the diagnostic dump of insulated-line poles (Commands.BomDiag.cs) calls by
    // name: like the hidden texts' missing entries, no text stands in for it and it reads as the
    // empty string.

    /// <summary>Texts of line kinds.</summary>
    public static class Lines
    {
        /// <summary>The prefix of the pole numbers of an insulated overhead line.</summary>
        public static string VliPrefix => string.Empty;
    }
}
