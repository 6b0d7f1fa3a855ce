namespace Ixdavel.Core.Routes
{
    // A text the first commit holds only as a call by name (the diagnostic dump in Commands.BomDiag.cs of
    // insulated-line poles): like the hidden texts' missing entries, no text stands in for it and
    // it reads as the empty string.

    /// <summary>Texts of line kinds.</summary>
    public static class Lines
    {
        /// <summary>The prefix of the pole numbers of an insulated overhead line.</summary>
        public static string VliPrefix => string.Empty;
    }
}
