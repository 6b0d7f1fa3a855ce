namespace Ixdavel.Acad;

/// <summary>Names the spare-sheet handling (Commands.ProcessSpares) uses for drawing entities.</summary>
internal static class Entities
{
    /// <summary>The layer sheet frames are placed on by the sheet host; a frame recorded on it keeps its layer.</summary>
    public static string NrwLayer => Obvovio.Acad.Sheets.SheetHost.Layer;
}
