/*
 * Holds the nested helper types of Commands: a drag preview for picking a strut angle, data
 * holders for cable checks, update report rows and pair splits, and a lookup of model-space sheet
 * frames. StrutJig turns each cursor sample into a snapped angle, exposes it through Angle and
 * redraws the strut with a deviation label. DrawingSheets.Build scans the frames once. FindFrame
 * and DescribeFrames then map drawing points to frame marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Ixdavel.Acad.Ui;
using Ixdavel.Core.Placement;
using Ixdavel.Core.Spec;
using Obvovio.Acad.Sheets;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed class RouteEnd
    {
        public ObjectId RouteId;
        public bool AtStart;
    }

    private sealed class StrutJig : DrawJig
    {
        private readonly Point3d _at;
        private readonly double _series;
        private readonly double _len;
        private readonly double _h;

        public double Angle { get; private set; }

        /// <summary>
        /// Angle starts at the given radians. The same value is kept as _series, the reference
        /// passed to StrutRules.Snap and StrutRules.Deviation.
        /// </summary>
        public StrutJig(Point3d at, double radians, double len, double textHeight)
            => (_at, _series, _len, _h, Angle) = (at, radians, len, textHeight, radians);

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var opts = new JigPromptPointOptions(StringTable.LookupString16306())
            {
                BasePoint = _at,
                UseBasePoint = true,
                Cursor = CursorType.RubberBand
            };

            var r = prompts.AcquirePoint(opts);
            if (r.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;

            var v = r.Value - _at;
            // A cursor on the base point gives no direction, so the angle is not computed and the
            // preview stays as it is.
            if (v.Length < 1e-9)
                return SamplerStatus.NoChange;

            var raw = Math.Atan2(v.Y, v.X);

            var snapped = StrutRules.Snap(raw, _series);
            // Returning NoChange when the snapped angle is unchanged avoids redrawing while the
            // cursor moves without altering the result.
            if (Math.Abs(snapped - Angle) < 1e-9)
                return SamplerStatus.NoChange;

            Angle = snapped;

            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            // The tip lies _len along Angle from the base point, and the marker circle's radius is
            // 12% of the length, so a length of 10 gives a radius of 1.2.
            var tip = _at + new Vector3d(Math.Cos(Angle), Math.Sin(Angle), 0) * _len;
            draw.Geometry.WorldLine(_at, tip);
            draw.Geometry.Circle(tip, _len * 0.12, Vector3d.ZAxis);

            var dev = StrutRules.Deviation(Angle, _series);

            // A deviation within 1e-6 of 0 or of 180 picks a fixed label. Any other value is
            // formatted and wrapped in prefix and suffix strings.
            var label = dev <= 1e-6
                ? StringTable.LookupString16310()
                : 180.0 - dev <= 1e-6
                    ? StringTable.LookupString16309()
                    : StringTable.LookupString16307() + dev.ToString(StringTable.GetString342()) + StringTable.LookupString16308();

            // The label is placed one text height right of and above the tip.
            draw.Geometry.Text(tip + new Vector3d(_h, _h, 0), Vector3d.ZAxis, Vector3d.XAxis,
                _h, 1.0, 0.0, label);

            return true;
        }
    }

    internal sealed class CableCheckResult
    {
        public string? Refusal;
        public double AngleDeg;
        public double ShiftM;
        public string Question = StringTable.GetString30();
        public List<string> Changes = [];
        public List<string> Warnings = [];
    }

    internal sealed class ReportItem
    {
        public Commands.UpdateState State;
        public string Key = StringTable.GetString30();
        public string Group = StringTable.GetString30();
        public string Title = StringTable.GetString30();
        /// <summary>
        /// Any State value not listed falls back to a default string.
        /// </summary>
        public string Kind =>
            State switch
            {
                Commands.UpdateState.Stale => StringTable.LookupString16311(),
                Commands.UpdateState.Fresh => StringTable.OH(),
                Commands.UpdateState.Self => StringTable.ami(),
                Commands.UpdateState.Hand => StringTable.LookupString16312(),
                Commands.UpdateState.Old => StringTable.anM(),
                _ => StringTable.GetString269()
            };

        public string How = StringTable.GetString30();
        public string Status = StringTable.GetString30();
        public string Where = StringTable.GetString30();
        public string HandWarn = StringTable.GetString30();
        public readonly List<ObjectId> Ids = [];
        public bool Checked;
        public bool Actionable;
        /// <summary>
        /// Apply works on the whole item and ApplyOne on a single ObjectId. Either may be null.
        /// </summary>
        public Action<Database, ProjectSettings, List<UpdateReport>, List<string>>? Apply;
        public Action<Database, ProjectSettings, ObjectId, List<UpdateReport>, List<string>>? ApplyOne;
    }

    private sealed class DrawingSheets
    {
        /// <summary>
        /// Each frame keeps its id, its paper box and its trimmed mark, or an empty string when the
        /// frame has no mark value.
        /// </summary>
        private readonly List<(ObjectId Id, FrameBox Box, string Mark)> _frames = [];

        public static DrawingSheets Build(Database db, ProjectSettings settings)
        {
            var map = new DrawingSheets();
            // If the scan fails, the error is logged and the map is returned with whatever frames
            // were collected, possibly none. FindFrame then returns null for those points.
            try
            {
                var space = SymbolUtilityServices.GetBlockModelSpaceId(db);
                foreach (var f in SheetDrawing.Scan(db).Where(x => x.SpaceId == space))
                {
                    map._frames.Add((f.Id, SheetDrawing.Box(db, f.Id, settings.UnitsPerPaperMm),
                        f.Values.TryGetValue(StringTable.Fj(), out var m) ? m.Trim() : StringTable.GetString30()));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Note(ex, StringTable.LookupString16313(), StringTable.bYU());
            }

            return map;
        }

        public string DescribeFrames(IEnumerable<Point3d> ends)
        {
            // Points outside every frame and frames with empty marks are dropped, and marks are
            // deduplicated and naturally sorted. No marks gives an empty string, one mark gives a
            // single prefix plus that mark, and several marks give another prefix plus the joined
            // list.
            var marks = ends
                .Select(FindFrame)
                .Where(x => x.HasValue && x.Value.Mark.Length > 0)
                .Select(x => x!.Value.Mark)
                .Distinct().OrderBy(x => x, NaturalComparer.Instance).ToList();
            return marks.Count switch
            {
                0 => StringTable.GetString30(),
                1 => StringTable.Gm() + marks[0],
                _ => StringTable.zK() + string.Join(StringTable.GetString223(), marks)
            };
        }

        /// <summary>
        /// Returns the first frame in scan order whose box contains the point, so overlapping
        /// frames resolve to the earliest one.
        /// </summary>
        public (ObjectId Frame, string Mark)? FindFrame(Point3d point)
        {
            foreach (var (id, box, mark) in _frames)
            {
                // The point is moved relative to the box Min, rotated by minus the box rotation
                // into frame axes, then divided by units per mm. With rotation 0 and UnitsPerMm
                // 100, an offset of (5000, 3000) gives x = 50 and y = 30 mm.
                var delta = point - box.Min;
                var cos = Math.Cos(-box.Rotation);
                var sin = Math.Sin(-box.Rotation);
                // A non-positive scale is treated as 1, so the division neither fails nor flips
                // the sign.
                var scale = box.UnitsPerMm > 0 ? box.UnitsPerMm : 1;
                var x = (delta.X * cos - delta.Y * sin) / scale;
                var y = (delta.X * sin + delta.Y * cos) / scale;
                // A 1 mm tolerance on every side lets points just outside the border still match
                // the frame.
                if (x >= -1 && y >= -1 && x <= box.WidthMm + 1 && y <= box.HeightMm + 1)
                    return (id, mark);
            }

            return null;
        }
    }

    internal sealed class PairSplit
    {
        public KlLineRecord? Lead;
        public int Before;
        public double Distance1;
        public double Distance2;
        public Point3d Toward;
        public string Text = StringTable.GetString30();
        public List<KlLineRecord> First = [];
        public List<KlLineRecord> Second = [];
    }
}
