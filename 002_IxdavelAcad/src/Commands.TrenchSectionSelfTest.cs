/*
 * Self-test and report helpers for the Commands class. SelfTestSettings.BuildReport plans the
 * cable layout and picks the trench sections passing near a pin point, then checks pinning, the
 * moved label and, in full mode, trench members and the recorded label positions, adding any
 * failing report to the context's bad list. ReportWriter.BuildTableReport orders tables and frames
 * along the first table's direction and maps each table's corners into the first frame's space to
 * check them against fixed sheet bounds. The small classes below hold fields the caller sets
 * before their methods are used as predicates in LINQ Where/Any calls. Each reporting method opens
 * its own transaction and commits it before returning.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Text;
using Ixdavel.Core;

namespace Ixdavel.Acad;

public partial class Commands
{
    private sealed partial class SelfTestSettings
    {
        /// <summary>
        /// Runs every check inside one transaction and returns a single report line, which starts
        /// with the label and the described nearby sections and ends with either the problem texts
        /// or the success text.
        /// </summary>
        internal string BuildReport(string label, bool full, ref ProjectContext2 context)
        {
            using var tr = context.db.TransactionManager.StartTransaction();
            var plan = CableLayout.Plan(context.db, tr, this.Settings);
            var problems = new List<string>();
            // A section counts as near when its trench polyline exists, passes within
            // Settings.ToUnits(0.5) of the pin, and the pin's station along it (distance times
            // MetersPerUnit, or times 1.0 when that is null) lies within FromM..ToM widened by
            // 0.01. For example, with a 10..20 section, station 20.005 is accepted and 20.02 is
            // rejected.
            var near = plan.Sections.Where(section =>
            {
                var trench = CableLayout.FindTrenchPolyline(tr, plan, section.TrenchId);
                if (trench != null && trench.GetClosestPointTo(this.pinAt, false).DistanceTo(this.pinAt) <= this.Settings.ToUnits(0.5))
                {
                    double station = CableLayout.DistAt(trench, new Point2d(this.pinAt.X, this.pinAt.Y)) * (this.Settings.MetersPerUnit ?? 1.0);
                    if (section.FromM - 0.01 <= station)
                    {
                        return station <= section.ToM + 0.01;
                    }
                }
                return false;
            }).ToList();
            var pinned = near.Where(DelegateCache.Instance.IsSectionPinned).ToList();
            if (pinned.Count == 0)
            {
                // When no nearby section is pinned, the problem lists the keys of all nearby
                // sections, and that list may be empty.
                problems.Add(StringTable.DSE() + string.Join(StringTable.GetString223(), near.Select(DelegateCache.Instance.SectionKey)) + StringTable.dd());
            }
            // Full mode also requires one pinned section whose Number equals Count and whose
            // TrenchId matches.
            if (full && !pinned.Any(MatchesSection))
            {
                problems.Add($"{StringTable.DSe()}{this.Count}{StringTable.DSF()}");
            }
            // The erased flag is tested first, so an erased label is reported and never opened.
            if (this.moved.IsErased)
            {
                problems.Add(StringTable.DSf());
            }
            else if (tr.GetObject(this.moved, OpenMode.ForRead) is MText movedText)
            {
                // The label must sit within 1E-06 drawing units of the recorded movedAt point.
                if (movedText.Location.DistanceTo(this.movedAt) > 1E-06)
                {
                    problems.Add(StringTable.DSG() + movedText.Location.DistanceTo(this.movedAt).ToString(StringTable.eY()));
                }
                // The label text must contain the name of some pinned section, so this problem is
                // always added when nothing is pinned.
                if (!pinned.Any(section => movedText.Text.Contains(section.Name)))
                {
                    problems.Add(StringTable.DSg() + movedText.Text + StringTable.DSH() + string.Join(StringTable.GetString223(), pinned.Select(DelegateCache.Instance.TkSectionName2)));
                }
            }
            if (full)
            {
                // The trench is read only while its object is live, and a missing trench counts as
                // a member-count mismatch.
                TrenchRecord? trench = this.TrenchObjectId.IsErased ? null : CableLayout.ReadTrench(tr, this.TrenchObjectId);
                if (trench == null || trench.Members.Count != this.members)
                {
                    problems.Add(StringTable.DSh());
                }
                // labels0 maps label ids to their recorded positions, and erased labels are only
                // counted here.
                var erased = this.labels0.Keys.Where(id => id.IsErased).ToList();
                if (erased.Count > 0)
                {
                    problems.Add($"{StringTable.DSI()}{erased.Count}");
                }
                // Only live MText labels are compared. Other object types are ignored rather than
                // reported.
                var shifted = this.labels0.Where(pair =>
                {
                    if (!pair.Key.IsErased && tr.GetObject(pair.Key, OpenMode.ForRead) is MText text)
                    {
                        return text.Location.DistanceTo(pair.Value) > 1E-06;
                    }
                    return false;
                }).ToList();
                if (shifted.Count > 0)
                {
                    problems.Add($"{StringTable.DSi()}{shifted.Count}");
                }
            }
            // The transaction only reads, and committing it ends it normally.
            tr.Commit();
            var result = label + StringTable.DSJ() + string.Join(StringTable.GetString223(), near.Select(DelegateCache.Instance.DescribeSection)) + StringTable.Fc() + ((problems.Count == 0) ? StringTable.DSj() : string.Join(StringTable.Fc(), problems));
            if (problems.Count > 0)
            {
                // Only failing reports are collected in context.bad, but every report is returned.
                context.bad.Add(result);
            }
            return result;
        }

        internal bool MatchesSection(Ixdavel.Core.Kl.TkSection section)
        {
            // A match needs both the section number and the trench id.
            return section.Number == this.Count && section.TrenchId == this.TrenchId;
        }

        internal void EraseTrench(ref ProjectContext2 context)
        {
            // The erase lasts only because the transaction is committed before it is disposed.
            using (var tr = context.db.TransactionManager.StartTransaction())
            {
                tr.GetObject(this.TrenchObjectId, OpenMode.ForWrite).Erase();
                tr.Commit();
            }
        }

        internal void LogSummary(ref ProjectContext2 context)
        {
            context.log.AppendLine(StringTable.DSK() + Commands.ClassifySheets(context.db, this.Settings, Commands.BuildTidyItems(context.db, this.Settings)));
        }

        internal int RecordAnswer(string question, string answer)
        {
            // Only the text before the first newline of the answer is kept. The method returns 1
            // whatever the input is.
            this.asked = question + StringTable.mV() + answer.Split('\n', StringSplitOptions.None)[0];
            return 1;
        }
    }

    /// <summary>
    /// Transaction must be set before ReadText is called, and the cast throws if the id is not an
    /// MText.
    /// </summary>
    private sealed class LabelTextReader
    {
        public Transaction Transaction = null!;

        internal string ReadText(ObjectId id)
        {
            return ((MText)this.Transaction.GetObject(id, OpenMode.ForRead)).Text;
        }
    }

    private sealed class ReportWriter
    {
        public double Scale;

        /// <summary>
        /// Builds a summary of table and frame counts, frame labels and table heights, then one
        /// detail entry per table. Tables outside the bounds or over the stamp area are also added
        /// to search.bad.
        /// </summary>
        internal string BuildTableReport(string label, ref BlockSearch search)
        {
            using var tr = search.db.TransactionManager.StartTransaction();
            var tables = Commands.FindEntitiesByDxf(tr, StringTable.ET(), ref search).Select(id => (Table)tr.GetObject(id, OpenMode.ForRead)).ToList();
            var frames = Commands.FindEntitiesByDxf(tr, StringTable.fn(), ref search).Select(id => (BlockReference)tr.GetObject(id, OpenMode.ForRead)).ToList();
            // The first table's direction sets the sort axis, or 0 when there are no tables. Both
            // lists are then ordered by X after rotating by this angle, so they run along the
            // tables' direction.
            double angle = (tables.Count > 0) ? Math.Atan2(tables[0].Direction.Y, tables[0].Direction.X) : 0d;
            tables = tables.OrderBy(table => AcadTools.DrawingMath.RelativeRotatedPoint(table.Position, Point3d.Origin, angle).X).ToList();
            frames = frames.OrderBy(frame => AcadTools.DrawingMath.RelativeRotatedPoint(frame.Position, Point3d.Origin, angle).X).ToList();

            // Returns the text of the first attribute whose tag matches the lookup string, or the
            // fallback string when none does.
            string TagText(BlockReference frame)
            {
                foreach (ObjectId id in frame.AttributeCollection)
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is AttributeReference attribute && attribute.Tag == StringTable.GR())
                    {
                        return attribute.TextString;
                    }
                }
                return StringTable.GetString30();
            }

            string FrameLabel(BlockReference frame)
            {
                return Commands.GetAttributeValue(tr, frame) + ((TagText(frame).Length > 0) ? StringTable.GN() + TagText(frame) + StringTable.GK() : StringTable.GetString30());
            }

            var report = new StringBuilder(label + StringTable.DkH() + tables.Count + StringTable.Dkh() + frames.Count + StringTable.bbI() + string.Join(StringTable.GetString223(), frames.Select(FrameLabel)) + StringTable.DSk() + string.Join(StringTable.GetString53(), tables.Select(TableHeightText)));
            var stampText = Environment.GetEnvironmentVariable(StringTable.DSL());
            // The stamp height comes from an environment variable and falls back to 15.0 when the
            // variable is unset or does not parse.
            var stampHeight = (stampText != null && double.TryParse(stampText, out var parsed)) ? parsed : 15.0;
            var first = frames.FirstOrDefault();
            foreach (var table in tables)
            {
                var index = tables.IndexOf(table);
                // Without any frame there is no sheet space to map into, so no table gets a detail
                // entry.
                if (first == null)
                    continue;
                var along = table.Direction.GetNormal();
                // down is Z crossed with the along direction, and the corners go along by Width
                // and against down by Height.
                var down = Vector3d.ZAxis.CrossProduct(along);
                var corners = new Point3d[]
                {
                    table.Position,
                    table.Position + along * table.Width,
                    table.Position - down * table.Height,
                    table.Position + along * table.Width - down * table.Height
                };
                var inverse = first.BlockTransform.Inverse();
                // Corners go into the first frame's local space, are divided by 100 and are
                // shifted left by index*440 so that each table is tested in its own slot. For
                // example, table index 1 at local x 50000 becomes 500 - 440 = 60.
                var sheet = corners.Select(point => point.TransformBy(inverse)).Select(point => new Point3d(point.X / 100.0 - index * 440, point.Y / 100.0, 0.0)).ToArray();
                // The first table reserves 55 above the bottom edge, and later tables reserve the
                // stamp height.
                var reserve = (index == 0) ? 55.0 : stampHeight;
                double minX = sheet.Min(point => point.X), maxX = sheet.Max(point => point.X);
                double minY = sheet.Min(point => point.Y), maxY = sheet.Max(point => point.Y);
                bool inside = minX >= 19.95 && maxX <= 415.05 && maxY <= 292.05 && minY >= 4.95;
                // With a reserve of 15, a table overlaps when its maxX exceeds 229.95 and its minY
                // is below 19.95.
                bool overStamp = maxX > 229.95 && minY < 5d + reserve - 0.05;
                // Looks for a frame whose distance from the first frame equals index*440*Scale
                // within 0.001. The result only affects the report text.
                bool hasFrame = frames.Any(frame => Math.Abs(frame.Position.DistanceTo(first.Position) - index * 440 * this.Scale) < 0.001);
                report.Append($"{StringTable.DSl()}{index + 1}{StringTable.GetString53()}{(hasFrame ? StringTable.DSm() : StringTable.DSM())}{StringTable.LoadString17184()}{App.Num(minX, StringTable.qB())}{StringTable.td()}{App.Num(maxX, StringTable.qB())}{StringTable.bfa()}{App.Num(minY, StringTable.qB())}{StringTable.td()}{App.Num(maxY, StringTable.qB())}{StringTable.DSN()}{App.Num(reserve, StringTable.eW())}{StringTable.tT()}{(inside ? StringTable.GetString30() : StringTable.DSn())}{(overStamp ? StringTable.DSO() : StringTable.GetString30())}");
                if (!inside | overStamp)
                {
                    search.bad.Add($"{label}{StringTable.DSo()}{index + 1}{StringTable.GetString53()}{(overStamp ? StringTable.DSp() : StringTable.DSP())}");
                }
            }
            tr.Commit();
            return report.ToString();
        }

        internal string TableHeightText(Table table)
        {
            // Table height is divided by Scale before formatting.
            return App.Num(table.Height / this.Scale, StringTable.GetString342());
        }
    }

    private sealed class EntityFilter
    {
        public string DxfName = null!;
        public Transaction Transaction = null!;

        internal bool IsMatchingObject(ObjectId id)
        {
            // The erased flag and DXF name are checked before any data is read, and both stored
            // values must equal their expected strings.
            if (!id.IsErased && id.ObjectClass.DxfName == this.DxfName)
            {
                var data = NzStore.Read(this.Transaction, this.Transaction.GetObject(id, OpenMode.ForRead));
                if (data != null && data.GetValueOrDefault(StringTable.Nw()) == StringTable.aaP())
                {
                    return data.GetValueOrDefault(StringTable.GetString191()) == StringTable.BgZ();
                }
            }
            return false;
        }
    }

    private sealed class NameEqualsFilter
    {
        public string Name4 = null!;

        internal bool NameEquals(string name)
        {
            return name == this.Name4;
        }
    }

    private sealed class WireFreeFilter
    {
        public List<global::Ixdavel.Core.Scheme.OneLineWire> pens = null!;

        internal bool IsUnwired(global::Ixdavel.Core.Scheme.OneLineElement element)
        {
            // An element is unwired when no wire's X range covers its X.
            WireSpanCheck check = new WireSpanCheck();
            check.Element = element;
            return !this.pens.Any(check.SpansElement);
        }
    }

    private sealed class WireSpan
    {
        public double MinX;
        public double MaxX;

        internal bool IsInXRange(global::Ixdavel.Core.Scheme.OneLineElement element)
        {
            // Both ends of the range are inclusive.
            return element.X >= this.MinX && element.X <= this.MaxX;
        }
    }

    private sealed class WireSpanCheck
    {
        public global::Ixdavel.Core.Scheme.OneLineElement Element = null!;

        internal bool SpansElement(global::Ixdavel.Core.Scheme.OneLineWire wire)
        {
            // The wire's X range is taken from the first item of its points, so a wire with no
            // points makes Min throw.
            if (this.Element.X >= wire.Points.Min(pt => pt.Item1))
            {
                return this.Element.X <= wire.Points.Max(pt => pt.Item1);
            }
            return false;
        }
    }

    private sealed class NameMatcher
    {
        public string name = null!;

        internal bool FirstFieldEquals(string[] row)
        {
            // Compares only the first field, so the row must have at least one element.
            return row[0] == this.name;
        }
    }

    private sealed class ConnectedLineFilter
    {
        public KlPlan plan = null!;

        internal bool HasTwoConnections(KlLineRecord line)
        {
            // The line qualifies when at least two lines meet at its end id.
            return CableLayout.GetLinesAtVru(this.plan, line.EndId).Count >= 2;
        }
    }

    private sealed class ChangeContext
    {
        public Dictionary<string, CandidateGroup> before = null!;
        public Func<KeyValuePair<string, CandidateGroup>, bool>? Predicate;

        internal bool IsNewKey(KeyValuePair<string, CandidateGroup> entry)
        {
            // A key is new when it is absent from the before snapshot and is not the one excluded
            // key.
            return entry.Key != StringTable.tj() && !this.before.ContainsKey(entry.Key);
        }
    }

    private sealed class ChangePair
    {
        public CandidateGroup FirstSegment = null!;
        public CandidateGroup SecondSegment = null!;

        internal bool IsFarFromPoint(Point2d point, int index)
        {
            // A point counts as far when it lies more than 0.0001 from the first segment's point
            // at the same index.
            return point.GetDistanceTo(this.FirstSegment.Points[index]) > 0.0001;
        }

        internal double DistanceToFirst(Point2d point)
        {
            // The distance comes from Commands.DistanceToPolyline over the first segment's points.
            return Commands.DistanceToPolyline(point, this.FirstSegment.Points);
        }

        internal double DistanceToSecond(Point2d point)
        {
            return Commands.DistanceToPolyline(point, this.SecondSegment.Points);
        }
    }

    private sealed partial class ColumnIndexFilter
    {
        public global::Ixdavel.Core.Scheme.OneLineModel model = null!;
        public int ColumnIndex;
        public global::Ixdavel.Core.Scheme.OneLineTable Table = null!;
        public global::Ixdavel.Core.Scheme.OneLineDrawing Drawing = null!;

        internal bool IsNotExcludedIndex(int index)
        {
            // Keeps every index except the stored ColumnIndex.
            return index != this.ColumnIndex;
        }
    }
}
