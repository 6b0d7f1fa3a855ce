using System;
using System.Collections.Generic;
using System.Linq;
using AcadTools;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Ixdavel.Core.Spec;
using Exception = System.Exception;

namespace Ixdavel.Acad;

public partial class Commands
{

    private static void CollectSectionUpdates(Database db, Transaction tr, ProjectSettings s, KlPlan plan, DrawingSheets sheets, List<ReportItem> issues)
    {
        List<KlSection.PlacedSection> placed = KlSection.Placed(db, tr, s, plan);
        int unplaced = 0;
        // Natural ordering keeps numbered titles in numeric order.
        foreach (KlSection.PlacedSection p in placed.OrderBy(DelegateCache.Instance.GetDisplayTitle, NaturalComparer.Instance))
        {
            var rebuild = new SectionRebuilder { PlacedSection = p };
            if (!p.Placed)
                unplaced++;
            else
            {
                var br = (BlockReference)tr.GetObject(p.Id, OpenMode.ForRead);
                var item = new ReportItem
                {
                    Key = StringTable.GetString10722() + CableLayout.HandleOf(p.Id),
                    Group = StringTable.GetString10723(),
                    Title = p.Now,
                    Where = sheets.DescribeFrames(new[] { br.Position }),
                };
                item.Ids.Add(p.Id);
                if (!p.Stale)
                { item.State = UpdateState.Fresh; item.Status = StringTable.GetString10684(); }
                else
                {
                    item.State = UpdateState.Stale;
                    item.How = StringTable.GetString10724();
                    // A title change is shown only when the old title is not the current one
                    // followed by the separator. At most two lost entries are listed, with a
                    // marker if there are more.
                    item.Status = StringTable.GetString10725() + string.Join(StringTable.GetString525(),
                        new[] { p.Title != p.Now && !p.Title.StartsWith(p.Now + StringTable.GetString149(), StringComparison.Ordinal) ? StringTable.GetString10726() + p.Title + StringTable.GetString644() : StringTable.GetString30(),
                                p.Lost.Count > 0 ? StringTable.GetString10727() + string.Join(StringTable.GetString223(), p.Lost.Take(2)) + (p.Lost.Count > 2 ? StringTable.GetString1339() : StringTable.GetString30()) : StringTable.GetString30() }
                            .Where(DelegateCache.Instance.IsNonBlank));
                }
                rebuild.SectionId = p.Id;
                rebuild.PreviousName = p.Title;
                item.Apply = rebuild.RebuildSection;
                issues.Add(item);
            }
        }
        // Unplaced sections are counted into a single info entry.
        if (unplaced > 0)
            issues.Add(new ReportItem
            {
                Key = StringTable.GetString10728(),
                Group = StringTable.GetString10723(),
                Title = $"{StringTable.GetString10729()}{unplaced}",
                How = StringTable.GetString10730(),
                State = UpdateState.Info,
                Status = StringTable.GetString10731(),
            });
    }

}
