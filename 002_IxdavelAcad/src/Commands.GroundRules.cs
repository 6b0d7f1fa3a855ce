using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        /// <summary>Manual grounding modes as PoleRecord.GroundManual stores them (see Props'
        /// GroundStored): grounded, rule-based (empty), not grounded.</summary>
        private static class GroundRules
        {
            internal static string ZagGate => StringTable.anm();
            internal static string ZagKz => StringTable.GetString30();
            internal static string ManNot => StringTable.BCr();
        }
    }
}
