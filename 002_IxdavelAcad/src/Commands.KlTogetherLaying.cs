using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Txt = App.Text.StringTable;

namespace Ixdavel.Acad;

// The laying step behind DescribeLayout (Commands.KlTogetherOptions.cs).
public partial class Commands
{
    /// <summary>
    /// Lays the lines into trenches over [from, to] (drawing units along the lead line) and
    /// describes what was done. With an existing trench the lines are laid onto its axis. Without
    /// one, the lines are first laid onto the trenches they run along (SplitLinesAlongTrenches);
    /// each stretch left free (at least 1 m) becomes a new work trench along the lead holding
    /// the lines. Lines in <paramref name="fresh"/> are laid even when their reserve partner is
    /// already in the trench; <paramref name="option"/> is the clearance (mm) of a new trench.
    /// Over an empty range (to &lt;= from) the whole lead is taken; <paramref name="lengthM"/> is
    /// the range's length reported.
    /// </summary>
    private static string DescribeLayoutCore(Database db, ProjectSettings settings, List<KlLineRecord> lines, KlLineRecord line,
        double from, double to, double lengthM, bool verify, TrenchRecord existing,
        out bool changed, double reachM, ICollection<ObjectId> fresh, int? option, bool layAll, bool checkPairs)
    {
        var shown = new List<string>();
        var laid = new List<string>();
        var created = new List<string>();
        using (var tx = db.TransactionManager.StartTransaction())
        {
            if (existing != null)
            {
                var rec = CableLayout.ReadTrench(tx, existing.Id) ?? existing;
                var where = CableLayout.TrenchShown(db, tx, settings, rec);
                shown.Add(where);
                foreach (var l in lines.Where(l => !rec.Members.Contains(l.Id)))
                {
                    // The same reserve rule as SplitLinesAlongTrenches: a line whose partner is
                    // already in the trench is skipped unless layAll (or the line is fresh).
                    bool isFresh = fresh != null && fresh.Contains(l.Id);
                    if (!layAll && !isFresh && !l.ReserveId.IsNull && rec.Members.Contains(l.ReserveId)
                        && (!checkPairs || CableLayout.PairCatI(l, lines.FirstOrDefault(x => x.Id == l.ReserveId) ?? l)))
                        continue;
                    if (CableLayout.LayOnAxis(tx, l.Id, rec.Id, settings, reachM, false))
                    { rec.Members.Add(l.Id); laid.Add(l.Name + Txt.LaidInto() + where); }
                }
                CableLayout.WriteTrench(tx, rec, false);
            }
            else if (tx.GetObject(line.Id, OpenMode.ForRead) is Polyline lead)
            {
                if (to <= from) { from = 0; to = lead.Length; }
                var free = SplitLinesAlongTrenches(db, tx, settings, lines, lead, from, to, reachM, layAll, checkPairs, shown, laid);
                double meters = settings.MetersPerUnit ?? 1.0;
                foreach (var (a, b) in free.Where(f => (f.hi - f.lo) * meters >= 1.0))
                {
                    var axis = new Polyline { Elevation = lead.Elevation };
                    foreach ((Point2d point, double bulge) in CableLayout.StretchVerts(lead, a, b))
                        axis.AddVertexAt(axis.NumberOfVertices, point, bulge, 0, 0);
                    axis.LayerId = Drawing.EnsureLayer(db, tx, Txt.agj(), 4);
                    axis.ConstantWidth = settings.ToUnits(SameAxisM);
                    var btr = (BlockTableRecord)tx.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    ObjectId id = btr.AppendEntity(axis);
                    tx.AddNewlyCreatedDBObject(axis, true);
                    var rec = new TrenchRecord
                    {
                        Id = id,
                        Name = CableLayout.NextTrenchName(db, tx, settings),
                        LengthM = axis.Length * meters,
                        Work = true
                    };
                    if (option.HasValue) rec.Settings.ClearMm = option.Value;
                    rec.Members.AddRange(lines.Select(l => l.Id));
                    CableLayout.WriteTrench(tx, rec, false);
                    created.Add(rec.Name + Txt.GetString53() + Txt.NewTrenchRangePrefix() + App.Num(a * meters, Txt.LengthFormat())
                        + Txt.RangeDash() + App.Num(b * meters, Txt.LengthFormat()));
                }
            }
            tx.Commit();
        }
        changed = laid.Count > 0 || created.Count > 0;
        var parts = new List<string>();
        parts.Add(line.Name + Txt.GetString53() + App.Num(lengthM, Txt.LengthFormat()));
        if (laid.Count > 0) parts.Add(string.Join(Txt.ListSeparator(), laid));
        if (created.Count > 0) parts.Add(string.Join(Txt.ListSeparator(), created));
        return string.Join(Txt.GetString63(), parts);
    }
}
