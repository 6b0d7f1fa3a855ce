using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Placement;
using Ixdavel.Acad.Ui;
using StringTable = global::App.Text.StringTable;

namespace Ixdavel.Acad;

// Members the document-update, route and self-test commands call (Commands.DocUpdateScan.cs,
// Commands.ConstantsAndFeederRoutes.cs, Commands.SelfTestPaperLayout.cs,
// Commands.VliSelfTestServiceBranch.cs, Commands.VliSelfTestConnections.cs and a few others).
public partial class Commands
{
    /// <summary>
    /// Applies the calculation summary of the update scan: the network is calculated again on the
    /// drawing as it is now and the summary (line count, violations, unloaded nodes) is reported.
    /// </summary>
    private static void CalcApply(Database db, ProjectSettings s, List<UpdateReport> reports)
    {
        using Transaction tr = db.TransactionManager.StartTransaction();
        List<CalcResult> results = NetCalc.CalculateAll(db, tr, s);
        ReportItem summary = DescribeIdList(results);
        UpdateReport report = new() { Title = summary.Title };
        report.Lines.Add(new UpdateLine
        {
            Text = summary.Status,
            Warn = results.Any(r => r.Violations.Count > 0 || r.UnderloadedNodes.Count > 0)
        });
        reports.Add(report);
        tr.Commit();
    }

    /// <summary>
    /// A check of the reinforced-concrete wall (NZ_DIAG_RURAL): its basis names the wall mode the
    /// project summary reports.
    /// </summary>
    private static bool IsWallCheck(CheckLine l) => l.Source.Contains(Keys.WallMode);

    /// <summary>
    /// State of DrawCableRoutes: the lines (name, section) the new route carries, written into
    /// the route's data as its circuits.
    /// </summary>
    private sealed class CircuitWriter
    {
        public List<(string, int)> lines;

        /// <summary>A route of one line: the main circuit takes the line's name.</summary>
        public void SetFirstLine(Dictionary<string, string> d)
        {
            var circuits = RouteCircuits.Read(d);
            circuits[0].LineName = lines[0].Item1;
            RouteCircuits.Write(d, circuits);
        }

        /// <summary>A route of several lines: one circuit a line, in order, with its section.</summary>
        public void WriteCircuits(Dictionary<string, string> d)
        {
            RouteCircuits.Write(d, lines.Select((l, i) => new RouteCircuit
            {
                Number = i + 1, LineName = l.Item1, Section = l.Item2,
            }).ToList());
        }
    }

    /// <summary>State of BuildPaperLayout: the template block reference the check clones.</summary>
    private sealed class SourceBlockHolder
    {
        public ObjectId TemplateId;

        public bool IsTemplate(AcadTools.PaperModelSync.SyncItem item) => item.Id == TemplateId;
    }

    /// <summary>
    /// State of BuildPaperLayout: the throwaway viewport (paper centre, twist, model target) and
    /// the two objects the sync must find: the template's clone on paper and the stray point.
    /// </summary>
    private sealed class LayoutContext4
    {
        public double twist;
        public Point3d center;
        public Point3d tpAt;
        public ObjectId paperTp;
        public ObjectId stray;

        public bool IsPaperTemplate(AcadTools.PaperModelSync.SyncItem item) => item.Id == paperTp;

        public bool IsStrayTemplate(AcadTools.PaperModelSync.SyncItem item) => item.Id == stray;

        public bool IsPaperOrStray(AcadTools.PaperModelSync.SyncItem item) => IsPaperTemplate(item) || IsStrayTemplate(item);

        /// <summary>
        /// The model point a paper point of the viewport shows: the viewport centre maps onto the
        /// template, turned back by the twist at scale 1 (as PaperModelSync.GetViewportMatrix).
        /// </summary>
        public Point3d MapToPaper(double x, double y) =>
            new Point3d(x - center.X + tpAt.X, y - center.Y + tpAt.Y, 0)
                .TransformBy(Matrix3d.Rotation(-twist, Vector3d.ZAxis, new Point3d(tpAt.X, tpAt.Y, 0)));
    }

    /// <summary>
    /// Session guard of the paper-space check: with a layout's paper space current (the viewport
    /// variable at 1, no viewport active) the plug-in's commands would draw on paper, so they are
    /// blocked; other commands stay allowed.
    /// </summary>
    private static class CommandVetoGuard
    {
        public static bool ShouldBlockCommands()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc is null || doc.Database.TileMode) return false;
            return Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(StringTable.Text9708()),
                System.Globalization.CultureInfo.InvariantCulture) == 1;
        }

        public static bool IsAllowedCommand(string name) =>
            !ShouldBlockCommands() || !name.TrimStart('#').StartsWith(StringTable.CommandPrefix(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A table laid out as the specification (CollectSpecRows reads its columns 1..8: position,
    /// name, designation, code, supplier, unit, quantity, mass, note); title and stamp tables of
    /// the same group have fewer columns.
    /// </summary>
    private static bool IsSpecTable(Transaction tr, Table table) => table.Columns.Count >= 9;

    /// <summary>
    /// Ставит счётчик бортов на опору <paramref name="poleId"/>: всем щитам, висящим на той же
    /// линии опор (с той же главной опорой цепочки ответвлений), опора счётчика — эта. Возвращает
    /// сообщение с числом перенесённых щитов; пустое, если щитов нет.
    /// </summary>
    internal static string AssignMeterPole(Database db, ProjectSettings s, ObjectId poleId)
    {
        using Transaction tr = db.TransactionManager.StartTransaction();
        ObjectId main = DistributionBoard.MainPoleOf(tr, poleId, s);
        var boards = DistributionBoard.All(db, tr)
            .Where(v => !v.PoleId.IsNull && DistributionBoard.MainPoleOf(tr, v.PoleId, s) == main)
            .ToList();
        foreach (var v in boards)
        {
            v.MeterPoleId = poleId;
            DistributionBoard.Write(db, tr, v, s);
        }
        // The pole labels show the meter, so they are brought up to date in the same transaction.
        if (boards.Count > 0) Labels.Sync(db, tr, s);
        tr.Commit();
        return boards.Count == 0 ? StringTable.GetString30() : StringTable.bve() + boards.Count;
    }

    private sealed partial class DelegateCache
    {
        /// <summary>A live block reference of model space (the labels BuildRoute counts are among them).</summary>
        internal bool IsLiveEntityOfKind(ObjectId id) =>
            !id.IsNull && !id.IsErased && id.ObjectClass.DxfName == NzStore.DxfInsert;

        /// <summary>The information remark about a board added north of the line.</summary>
        internal bool IsInfoRemarkWithMarkers(Remark r) => r.Info && r.Text.Contains(RestMarkers.NorthBoardRemark);

        /// <summary>A remark that names the board as fed from the wrong side.</summary>
        internal bool ContainsRemarkToken(Remark r) => r.Text.Contains(RestMarkers.WrongSideToken);

        /// <summary>The remark about boards on both sides of the line at one pole.</summary>
        internal bool IsMarkedRemark(Remark r) => r.Text.Contains(RestMarkers.BothSidesRemark);

        /// <summary>The sync warning that a support's mark was changed by hand.</summary>
        internal bool ContainsMarkerL(string warning) => warning.Contains(RestMarkers.ManualMarkWarning);
    }

    private sealed partial class DelegateCache
    {
        // Callbacks of the topology sync in the route-join check: every question is accepted,
        // messages are dropped.
        internal bool AcceptAllText(string text) => true;
        internal void IgnoreTextA(string text) { }

        /// <summary>The sync warning that pole numbers of a joined route are out of date.</summary>
        internal bool ContainsTokenA(string warning) => warning.Contains(RestMarkers.StaleNumbersToken);

        /// <summary>A calculation input of the line the joined route continues.</summary>
        internal bool LineNameStartsWith(Ixdavel.Core.Calc.CalcInput input) =>
            input.LineName.StartsWith(RestMarkers.JoinedLinePrefix, StringComparison.Ordinal);

        /// <summary>Route-data edit of the span-note check: the route becomes a lighting line.</summary>
        internal void IsThirdMarker(Dictionary<string, string> data) => data[NzStore.KeyIsLighting] = "true";

        /// <summary>Route-data edit of the span-note check: the route becomes a service branch.</summary>
        internal void ContainsTargetValue(Dictionary<string, string> data) => data[NzStore.KeyServiceBranch] = "true";
    }

    /// <summary>Where an object stands, for the frame lookup of report items.</summary>
    private static class Preview
    {
        /// <summary>
        /// A block (or table) by its insertion point, a text by its position, a leader by its
        /// text, a curve by its start; any other entity by the centre of its extents; null when
        /// the object has none of these.
        /// </summary>
        public static Point3d? ReadAnchor(DBObject o) => o switch
        {
            BlockReference br => br.Position,
            DBText t => t.Position,
            MText mt => mt.Location,
            MLeader ml => ml.TextLocation,
            Curve c => c.StartPoint,
            Entity e when e.Bounds is Extents3d b => new Point3d((b.MinPoint.X + b.MaxPoint.X) / 2, (b.MinPoint.Y + b.MaxPoint.Y) / 2, (b.MinPoint.Z + b.MaxPoint.Z) / 2),
            _ => null,
        };
    }
}
