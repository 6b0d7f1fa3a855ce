using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad;

// Bodies of NZ_KL_SPOSOB and NZ_KL_PEREHOD (Commands.KlParallelLaying.cs): both run the laying command
// (Commands.Wizard.cs), the second with the closed-crossing kind.
public partial class Commands
{
    private void AddLegendNoteA() => RunLayingCommand(StringTable.DefaultLayingKind());

    private void AddLegendNoteB() => RunLayingCommand(StringTable.LayingKindClosed());
}
