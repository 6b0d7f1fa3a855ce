using App.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core;

namespace Ixdavel.Acad
{
    public partial class Commands
    {
        [CommandMethod("NZ_SELFTEST_TK_ON")]
        public void SelfTestTkOn()
        {
            Database db = Doc.Database;
            var settingsOn = ProjectSettings.Load(db);
            // The flag is saved to the drawing before the layers are synced from the same
            // settings.
            settingsOn.TrenchSections = true;
            settingsOn.Save(db);
            SyncDrawingLayers(db, settingsOn);
        }

    }
}
