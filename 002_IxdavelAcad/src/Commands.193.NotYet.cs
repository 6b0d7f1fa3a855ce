// Members of Commands.193.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using StringTable = App.Text.StringTable;

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class CandidateTextBuilder
{

            /// <summary>
            /// The candidate list is passed as it is, so rows added after this builder was filled
            /// are also classified.
            /// </summary>
            internal string BuildText()
            {
                return Commands.ClassifySheets(DrawingDb, Settings, cand);
            }
}
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{
private sealed partial class RowVisibilityBuilder
{

            internal string BuildText()
            {
                return Commands.ClassifySheets(DrawingDb, Settings, cand);
            }
}
}
}

