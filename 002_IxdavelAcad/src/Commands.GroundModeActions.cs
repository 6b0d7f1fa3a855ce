using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

// Bodies of the grounding commands (Commands.DrawingRemarks.cs): the selected poles get the manual grounding
// mode — grounded, not grounded, or empty for the rule-based choice.
public partial class Commands
{
    private void AddStatusNoteFirst() => ProcessSelectedPoles(StringTable.anm());

    private void AddStatusNoteSecond() => ProcessSelectedPoles(StringTable.BCr());

    private void AddStatusNoteDefault() => ProcessSelectedPoles(StringTable.GetString30());
}
