// Members of Commands.143.Rest.cs that do not compile yet (they call members that stand nowhere); kept out of the build (NotYetCompiling).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Kl;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad
{
public partial class Commands
{

    private void ClearSelection()
    {
        this.RunUpdate((ObjectId[])null);
    }
}
}

namespace Ixdavel.Acad
{
public partial class Commands
{

    private void PickEntities()
    {
        ObjectId[] ids = SelectionHelper.GetImpliedSelection(Doc.Editor);
        // The implied (pickfirst) selection is used when present. The prompt appears only when
        // nothing is preselected, and a cancelled prompt skips the update.
        if (ids.Length == 0)
        {
            PromptEntityResult promptEntityResult = Doc.Editor.GetEntity(new PromptEntityOptions(StringTable.SelectObjectPrompt()));
            if (promptEntityResult.Status != PromptStatus.OK)
            {
                return;
            }
            ids = new ObjectId[]
            {
                promptEntityResult.ObjectId
            };
        }
        this.RunUpdate(ids);
    }
}
}

