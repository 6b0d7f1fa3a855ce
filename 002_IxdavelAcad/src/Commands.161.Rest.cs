using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AcadTools;
using Autodesk.AutoCAD.DatabaseServices;
using Ixdavel.Core;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;
using GE = Autodesk.AutoCAD.Geometry;
using NglApp = Ixdavel.Acad.App;

namespace Ixdavel.Acad;

public partial class Commands
{

    private sealed partial class DelegateCache
    {
        internal void ExportTextReport()
        {
            var matcher = new PoleNumberMatcher();
            var db = Commands.Doc.Database;
            var s = ProjectSettings.Load(db);
            matcher.want = Environment.GetEnvironmentVariable("NZ_PARENT") ?? "";
            var sb = new StringBuilder();
            // The transaction sits in a holder so BuildAssetLabel can take it by ref, and
            // disposing holder.tr ends it.
            var holder = new OpenCloseTransactionHolder { tr = db.TransactionManager.StartOpenCloseTransaction() };
            using (holder.tr)
            {
                foreach (TpRecord tp in FeedChecks.All(db, holder.tr))
                    sb.AppendLine($"T{tp.Name} {CableLayout.HandleOf(tp.Id)} @{tp.Position.X:F2},{tp.Position.Y:F2}");
                foreach (KlLineRecord line in Ixdavel.Acad.CableLayout.AllLines(db, holder.tr))
                {
                    var pl = (Polyline)holder.tr.GetObject(line.Id, OpenMode.ForRead);
                    sb.AppendLine($"K{line.Name} {CableLayout.HandleOf(line.Id)} start={CableLayout.HandleOf(line.StartId)}@{Commands.BuildAssetLabel(line.StartId, ref holder)}-{CableLayout.HandleOf(line.EndId)}@{Commands.BuildAssetLabel(line.EndId, ref holder)} verts={pl.NumberOfVertices} [{pl.StartPoint.X:F2},{pl.StartPoint.Y:F2}-{pl.EndPoint.X:F2},{pl.EndPoint.Y:F2}");
                }
                foreach (ObjectId id in Drawing.AllRoutes(db, holder.tr))
                {
                    var r = Drawing.ReadRoute(holder.tr, id, s);
                    var pl = (Polyline)holder.tr.GetObject(id, OpenMode.ForRead);
                    var own = Drawing.OwnPolesOnRoute(db, holder.tr, pl, s);
                    // Only the first six own poles are listed, while own= gives the full count.
                    sb.AppendLine($"R{CableLayout.HandleOf(id)} {r.LineName} src={CableLayout.HandleOf(r.SourceId)} start={CableLayout.HandleOf(r.StartPoleId)} branch={r.ServiceBranch} verts={pl.NumberOfVertices} [{pl.StartPoint.X:F2},{pl.StartPoint.Y:F2}-{pl.EndPoint.X:F2},{pl.EndPoint.Y:F2} | own={own.Count} [{string.Join(";", own.Take(6).Select(FormatPoleDistance ??= Instance.DescribePole))}] feed={Ixdavel.Acad.CableLayout.CableFeeds(db, holder.tr, id).Count} overhead={Ixdavel.Acad.CableLayout.FedOverhead(db, holder.tr, id, s)}");
                }
                // Every pole matching the wanted number gets its own PARENT block, not only the
                // first.
                foreach (var p in Drawing.ReadPoles(db, holder.tr, null).Where(matcher.MatchesWantedNumber))
                {
                    sb.AppendLine($"PARENT {p.Number} {p.Mark} {CableLayout.HandleOf(p.Id)} @{p.Position.X:F2},{p.Position.Y:F2} route={CableLayout.HandleOf(p.RouteId)}");
                    foreach (ObjectId id in (BlockTableRecord)holder.tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
                    {
                        if (id.IsErased) continue;
                        if (holder.tr.GetObject(id, OpenMode.ForRead) is not Entity e) continue;
                        string? k = NzStore.Kind(holder.tr, e);
                        if (k is null) continue;
                        // Block references are measured from their insertion point and curves from
                        // their closest point within the curve; any other entity is measured from
                        // the origin.
                        GE.Point3d c = (e is BlockReference b2) ? b2.Position : ((e is Curve cv) ? cv.GetClosestPointTo(p.Position, false) : GE.Point3d.Origin);
                        // The distance is 2D, ignoring Z, and is scaled by MetersPerUnit, or stays
                        // in drawing units when that is null. For example, 5 units at 0.5 m per
                        // unit gives 2.5 m.
                        double d = new GE.Point2d(c.X, c.Y).GetDistanceTo(new GE.Point2d(p.Position.X, p.Position.Y)) * (s.MetersPerUnit ?? 1);
                        // Objects farther than 8 from the pole are skipped. This is 8 metres when
                        // MetersPerUnit is set.
                        if (d > 8) continue;
                        string verts = e is Polyline pln ? $" verts={pln.NumberOfVertices}" : "";
                        string pole = "";
                        if (k == "pole" && Drawing.ReadPole(holder.tr, id) is { } pr)
                            pole = $" pole={pr.Number} {pr.Mark} route={CableLayout.HandleOf(pr.RouteId)}";
                        sb.AppendLine($"  near {d:F2}m {k} {CableLayout.HandleOf(id)} {e.GetType().Name} layer={e.Layer}{verts}{pole}");
                    }
                }
                sb.AppendLine("no-change full sync @ " + string.Join(" | ", NetCalc.BuildInputs(db, holder.tr, s).Select(FormatCalcInput ??= Instance.DescribeCalcInput)));
                // Only the first 12 remarks that mention НЗ or КЗ are written, and the out value
                // from Collect is discarded.
                foreach (var n in Protocol.Collect(db, holder.tr, s, out _).Where(RemarkFilter ??= Instance.HasProtocolKeyword).Take(12))
                    sb.AppendLine("note " + n.Text);
            }
            string outp = Environment.GetEnvironmentVariable("NZ_OUT") is { Length: > 0 } x ? x : Path.GetTempPath();
            File.WriteAllText(Path.Combine(outp, "diag.txt"), sb.ToString(), new UTF8Encoding(true));
        }
    }
}
