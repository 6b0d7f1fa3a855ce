using App.Text;

namespace Ixdavel.Acad;

/// <summary>
/// Keys of the object data of crossing marks (<see cref="CrossingMarks"/>) and the few other
/// record keys callers read under this name.
/// </summary>
public static class NzKeys
{
    public const string Number = "no";
    public const string Title = "title";
    public const string Variant = "variant";
    public const string WidthM = "widthm";
    public const string Pipe = "pipe";
    public const string PipeKey = "pipekey";
    public const string Note = "note";
    public const string Reserve = "reserve";
    public const string Lines = "lines";
    public const string LeaderX = "leaderx";
    public const string LeaderY = "leadery";
    /// <summary>Role of a repeated symbol.</summary>
    public const string Role = "role";
    /// <summary>Role value of a repeated mark (a copy that repeats another mark's text).</summary>
    public const string RoleRepeat = "repeat";
    /// <summary>Earthwork runs mode in the project record: the key <see cref="ProjectSettings"/> saves <c>PairsCat2Apart</c> under.</summary>
    public static string CurrentZemRunsMode => StringTable.GetString1651();

    /// <summary>Stored flag values.</summary>
    public const string T = "1";
    public const string F = "0";
    /// <summary>Separator of the line handles of a crossing; the reader splits on ','.</summary>
    public const string Sep = ",";
}

/// <summary>Section kinds of the crossing table.</summary>
public static class NzKinds
{
    /// <summary>The 0.4 kV section (the one <see cref="CableLayout.HighVoltageSection"/> gives low-voltage cables).</summary>
    public static string Poles => StringTable.LowVoltageSection();
}

/// <summary>Keys of the object data of cable-line labels (MText with <see cref="NzStore.Pm"/> data).</summary>
public static class KlKeys
{
    /// <summary>The text the label was last generated with.</summary>
    public const string Cf = "cf";
    /// <summary>The text the user wrote by hand; a label holding it counts as user-edited.</summary>
    public const string CfMan = "cfman";
    /// <summary>The record kind: a label of kind <see cref="NzStore.Pm"/> whose text differs from <see cref="CfMan"/> waits to be applied.</summary>
    public const string Nw = NzStore.FieldKind;
}
