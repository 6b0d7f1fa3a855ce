using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Scheme;

namespace Ixdavel.Acad
{
    public partial class Commands
    {

    private static List<string> CollectLabeledBlocks(Transaction tr, out int count, ref DatabaseSlot slot)
    {
      var lines = new List<string>();
      count = 0;
      var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(slot.db), OpenMode.ForRead);
      foreach (ObjectId id in modelSpace)
      {
        // The DXF class is checked before opening so other objects are never opened.
        if (id.IsErased || id.ObjectClass.DxfName != StringTable.fn()) continue;
        if (tr.GetObject(id, OpenMode.ForRead) is not BlockReference block) continue;
        if (!Labels.GetShelfLength(block).HasValue) continue;

        // Counted even when the label text is empty, so count can exceed the number of lines.
        count++;
        string text = Labels.DescribeShelfConflict(tr, block, 0.2);
        if (!string.IsNullOrEmpty(text))
        {
          // Rotation is stored in radians; π/2 prints as 90.
          lines.Add(id.Handle + StringTable.Text710() + (block.Rotation * 180.0 / Math.PI).ToString(StringTable.eX()) + StringTable.Cgq() + text);
        }
      }

      return lines;
    }


    private void EnableFirstFlag() => ApplyPoleLocks(StringTable.Vx(), true);

    private void DisableFirstFlag() => ApplyPoleLocks(StringTable.Vx(), false);

    private void EnableSecondFlag() => ApplyPoleLocks(StringTable.Vo(), true);

    private void DisableSecondFlag() => ApplyPoleLocks(StringTable.Vo(), false);

    }
}
