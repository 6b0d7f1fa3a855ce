using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using App.Text;

namespace Ixdavel.Acad;

public partial class Commands
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool ShowPaletteSelection(ObjectId[] ids)
    {
        try
        {
            var ps = System.AppDomain.CurrentDomain.GetData(Keys.ResPalette) as PaletteSet;
            // false when the palette is not registered or hidden, so the caller can take another
            // path.
            if (ps?.Visible != true) return false;
            if (ps.RolledUp) ps.RolledUp = false;
            // Invalid or erased ids are dropped before the selection is set.
            Doc.Editor.SetImpliedSelection(ids.Where(id => id.IsValid && !id.IsErased).ToArray());
            return true;
        }
        catch (System.Exception ex)
        {
            // A failure is logged and treated as the palette not being shown.
            ErrorLog.Note(ex, Keys.TitleProperties, Keys.CommandProperties);
            return false;
        }
    }
}
