namespace Ixdavel.Acad;

/// <summary>Kinds of installation rows (the row's Kind, its group within the item).</summary>
public static class InstallKind
{
    /// <summary>A row added to the list without being calculated; reports of the counted rows leave it out.</summary>
    public const string AddNoCalc = "addnocalc";
}
