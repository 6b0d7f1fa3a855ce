/*
 * Builds and draws the pieces of a line scheme. Per-line cards are laid out from measured text,
 * nodes get depths and spacing, and the drawing steps place transformers, cards, lamps, terminals,
 * framed labels and branch cables. BuildCardFor picks one of three card builders from the marks
 * and compact flags. The resulting Width2/Height2 feed CardWidth and CardHeight, and through them
 * NodeSpacing and NodeExtent. AssignDepth must run before GetDepth or DepthOffset, which index
 * depthOf directly. DrawSegment records each segment it draws in segments, DrawCard records each
 * card's box in tableBoxes, and the small nested classes each hold one captured value behind a
 * predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Reference;

namespace Ixdavel.Acad;

public static partial class Scheme
{
    private sealed partial class DrawContext
    {
        /// <summary>Compact line card: address, wire with meters, load by kind and, when any line has one,
        /// the voltage-loss / short-circuit status row.</summary>
        internal TableLayout BuildCard(List<CardRow> o)
        {
            // Only a voltage drop above this percentage, with a 1e-9 tolerance, turns the status
            // cell red further down.
            double limit = NetCalc.Reference.VoltageLossLimitPercent;
            var card = new TableLayout();
            bool hasStatus = false;
            // Each input row becomes one entry of card.Cols, holding its cells in the order
            // address, wire, load, status. So the red mark (3, u) means cell 3 of column u,
            // matching the (row, column) lookup in DrawCard.
            for (int u = 0; u < o.Count; u++)
            {
                CardRow row = o[u];
                // The address falls back in three steps: a house number uses FormatHouseAddress;
                // otherwise a street gets its text substituted plus a separator and Head;
                // otherwise Head alone.
                string address = row.Num.Length > 0 ? FormatHouseAddress(row, false)
                    : row.Street.Length > 0 ? row.Street.Replace(StringTable.DWN(), StringTable.GetString30()) + StringTable.GetString223() + row.Head
                    : row.Head;
                // Meters are grouped and the groups ordered with an ordinal comparer, so the order
                // does not depend on culture; each group collapses to one string.
                List<string> meters = row.Meters
                    .GroupBy(DelegateCache.Instance.GetStreetName)
                    .OrderBy(DelegateCache.Instance.GetGroupKey, StringComparer.Ordinal)
                    .Select(DelegateCache.Instance.FormatGroupIfRepeated)
                    .ToList();
                // A special wire also suppresses the status cell at the status step.
                bool specialWire = row.Wire == StringTable.bSC();
                string wire;
                if (specialWire)
                {
                    wire = StringTable.DWn();
                }
                else if (row.Wire == StringTable.DWj())
                {
                    wire = StringTable.DWO();
                }
                else
                {
                    // Both an empty string and the value of StringTable.XD() count as a missing
                    // wire; otherwise the prefix depends on IsGrouped.
                    bool emptyWire = row.Wire == "" || row.Wire == StringTable.XD();
                    wire = emptyWire ? StringTable.DWo() : (row.IsGrouped ? StringTable.CGP() : StringTable.GetString30()) + row.Wire;
                }
                string wireText = wire + (meters.Count > 0
                    ? StringTable.GetString313() + string.Join(StringTable.GetString223(), meters)
                    : StringTable.GetString30());
                // Kinds keep the fixed kindOrder, and only kinds above 1e-9 kW in this row
                // survive, so absent or zero kinds drop out.
                var kinds = kindOrder.Where(k => row.Kinds.TryGetValue(k, out double kw) && kw > 1e-9)
                    .Select(k => (k, row.Kinds[k])).ToList();
                string load;
                // Load text is chosen in this order: no total; a total with no kinds; a single
                // kind within 0.05 of the total; several kinds whose selected values sum to within
                // 0.05 of the total; otherwise the mismatch form.
                if (row.PowerKw is not double total)
                {
                    load = StringTable.DWP();
                }
                else if (kinds.Count == 0)
                {
                    load = StringTable.DWp() + FormatLength(total) + StringTable.Xj();
                }
                else if (kinds.Count == 1 && Math.Abs(kinds[0].Item2 - total) < 0.05)
                {
                    load = NormalizeKindName(kinds[0].Item1) + StringTable.GetString53() + FormatLength(total) + StringTable.Xj();
                }
                else if (Math.Abs(kinds.Sum(DelegateCache.Instance.GetLineStartIndex) - total) < 0.05)
                {
                    load = string.Join(StringTable.Xk(), kinds.Select(DelegateCache.Instance.FormatLineLabel))
                        + StringTable.Xi() + FormatLength(total) + StringTable.Xj();
                }
                else
                {
                    load = string.Join(StringTable.GetString223(), kinds.Select(DelegateCache.Instance.FormatMeterLabel))
                        + StringTable.bFA() + FormatLength(total) + StringTable.Xj();
                }
                // A status appears only for a non-special wire that has a drop or a short-circuit
                // current. Whichever of the two is missing is shown as StringTable.XD().
                string status = !specialWire && (row.VoltageDrop.HasValue || row.ShortCircuitCurrent.HasValue)
                    ? StringTable.Dtb()
                      + (row.VoltageDrop is double du ? App.Num(du, StringTable.tl()) : StringTable.XD())
                      + StringTable.DWQ()
                      + (row.ShortCircuitCurrent is double ik ? App.Num(ik, StringTable.GetString342()) : StringTable.XD())
                      + StringTable.vF()
                    : StringTable.GetString30();
                // A single row with a status keeps the fourth cell for every column.
                if (status.Length > 0)
                {
                    hasStatus = true;
                }
                // Example: with a limit of 5, a drop of 5.2 marks the cell red, while a drop of
                // exactly 5 does not.
                if (row.VoltageDrop is double drop && drop > limit + 1e-9)
                {
                    card.Red.Add((3, u));
                }
                var cells = new List<string> { address, wireText, load, status };
                card.Cols.Add(cells);
                // Column width is the widest measured cell plus CellPadding. The status cell is
                // measured before it may be removed below.
                card.ColW.Add(cells.Select((cell, i) => MeasureText(cell, i)).Max() + CellPadding);
            }
            // Without any status, each column is trimmed to its first three cells.
            int shown = hasStatus ? 4 : 3;
            foreach (List<string> column in card.Cols)
            {
                column.RemoveRange(shown, column.Count - shown);
            }
            // Each shown cell row gets an empty label and a height of one line. Because LabelW is
            // 0, DrawCard adds no label column.
            for (int i = 0; i < shown; i++)
            {
                card.Labels.Add(StringTable.GetString30());
                card.Lines.Add(1);
            }
            card.LabelW = 0;
            card.Width2 = card.ColW.Sum();
            // Notes are joined and wrapped to a character count of floor((Width2 − CellPadding) /
            // (1.1·CharWidth)), at least 10. Example: Width2 60, CellPadding 4 and CharWidth 2
            // give 56/2.2 = 25.4, so 25 characters.
            var notes = o.Where(DelegateCache.Instance.HasNoteText).Select(DelegateCache.Instance.GetNoteText).ToList();
            if (notes.Count > 0)
            {
                card.Total = WrapToWidth(string.Join(StringTable.Fc(), notes),
                    Math.Max(10, (int)Math.Floor((card.Width2 - CellPadding) / (1.1 * CharWidth))));
            }
            // Height counts one rowHt per shown line plus one per wrapped note line.
            card.Height2 = (card.Lines.Sum() + card.Total.Count) * rowHt;
            return card;
        }

        internal double MeasureText(string t, int col) => MeasureWidth(t, col == 0);

        /// <summary>
        /// marks takes precedence over compact. A node with no poleKw entry passes the dictionary's
        /// default value.
        /// </summary>
        internal TableLayout BuildCardFor(KeyValuePair<LayoutNode, List<CardRow>> entry) =>
            marks ? BuildTotalLine(entry.Value, poleKw.GetValueOrDefault(entry.Key)) :
            compact ? BuildCard(entry.Value) : BuildTable(entry.Value);

        /// <summary>Height of the node's card, 0 when the node has none.</summary>
        internal double CardHeight(LayoutNode node) => cards.TryGetValue(node, out TableLayout? card) ? card.Height2 : 0;

        /// <summary>Width of the node's card, 0 when the node has none.</summary>
        internal double CardWidth(LayoutNode node) => cards.TryGetValue(node, out TableLayout? card) ? card.Width2 : 0;

        /// <summary>
        /// Spacing is the larger of baseStep and the card's size along the layout direction plus a
        /// margin, rounded up to a multiple of grid. The −1e-9 keeps exact multiples in place; with
        /// grid 5, 20 stays 20 while 20.1 becomes 25.
        /// </summary>
        internal double NodeSpacing(LayoutNode node) => Math.Ceiling((Math.Max(baseStep,
            cards.ContainsKey(node) ? (vertical ? CardHeight(node) + (compact ? rowHt / 2 + 2.4 * TextHeightBase : 1 * TextHeightBase)
                                               : CardWidth(node) + (compact ? 8.5 * TextHeightBase : 1.5 * TextHeightBase)) : 0)) / grid - 1e-9) * grid;

        /// <summary>Pre-order walk: the first child continues the trunk, other children go one level deeper.</summary>
        internal void AssignDepth(LayoutNode node, int depth)
        {
            // The first-child chain is followed in the loop, and only side branches recurse one
            // level deeper. order therefore gets each node, then its side branches, then the trunk
            // continuation.
            for (LayoutNode? k = node; k is not null; k = k.Children.Count > 0 ? k.Children[0] : null)
            {
                order.Add(k); depthOf[k] = depth;
                for (int i = 1; i < k.Children.Count; i++)
                {
                    AssignDepth(k.Children[i], depth + 1);
                }
            }
        }

        /// <summary>
        /// Throws for a node that AssignDepth never reached, whereas NodeOffset treats such a node
        /// as depth 0.
        /// </summary>
        internal int GetDepth(LayoutNode node) => depthOf[node];

        /// <summary>
        /// Example: depth 2, LineWidth 10, two children and TextHeightBase 2.5 give 20 + 10 + 10 =
        /// 40.
        /// </summary>
        internal double NodeOffset(LayoutNode node) =>
            (depthOf.TryGetValue(node, out int depth) ? depth : 0) * LineWidth
            + (node.Children.Count > 1 ? LineWidth : 0) + 4 * TextHeightBase;

        /// <summary>
        /// The card's size across the layout direction is used: its width in vertical layout, its
        /// height otherwise.
        /// </summary>
        internal double NodeExtent(LayoutNode node) => NodeOffset(node) + (vertical ? CardWidth(node) : CardHeight(node));

        internal int LineSpan(int li) => lineData[li].Item2;

        /// <summary>Transformer symbol (block when available, else two circles) with its lead to the bus and the label.</summary>
        internal void DrawTransformer(Point3d xy, TransformerInfo? t, string supply)
        {
            // The block sits 0.4 text heights above xy, scaled to 5.2 text heights; a null result
            // switches to drawn circles. Both paths run the lead from 4.8 heights below xy down to
            // the bus at origin.Y + busY.
            var po = InsertBlockScaledToHeight(Database, ActiveTransaction, StringTable.cGP(),
                xy + new Vector3d(0, 0.4 * TextHeightBase, 0), 5.2 * TextHeightBase, out _);
            if (po is not null)
            {
                AddEntity(po, 256, false);
                AddLine(xy + new Vector3d(0, -4.8 * TextHeightBase, 0), new Point3d(xy.X, origin.Y + busY, origin.Z), 0, 256, false);
            }
            else
            {
                // The circles have radius 1.6h with centres 2h apart, so they overlap. The lower
                // one reaches down to 4.8h, where the lead starts.
                AddEntity(new Circle(xy + new Vector3d(0, -1.2 * TextHeightBase, 0), Vector3d.ZAxis, 1.6 * TextHeightBase), 256, false);
                AddEntity(new Circle(xy + new Vector3d(0, -3.2 * TextHeightBase, 0), Vector3d.ZAxis, 1.6 * TextHeightBase), 256, false);
                AddLine(xy + new Vector3d(0, -4.8 * TextHeightBase, 0), new Point3d(xy.X, origin.Y + busY, origin.Z), 0, 256, false);
            }
            var tx = xy + new Vector3d(2.6 * TextHeightBase, -2.2 * TextHeightBase, 0);
            // With transformer data the label adds type, rated kVA and connection; without it, a
            // fixed suffix follows the supply name.
            string txt = t is not null
                ? supply + StringTable.GetString63() + t.Type + StringTable.GetString223()
                  + App.Num(t.SnKva, StringTable.eW()) + StringTable.BRr() + t.Connection
                : supply + StringTable.DWq();
            AddText(tx, txt, AttachmentPoint.MiddleLeft, 256, 1, 0, false);
        }

        /// <summary>
        /// A substation counts as existing only when its Id equals the transformer record's handle
        /// string and it carries Existing data.
        /// </summary>
        internal bool IsExistingSubstation(SubstationResult sb) =>
            sb.Id == TransformerRecord.Id.Handle.ToString() && sb.Existing is not null;

        /// <summary>
        /// With twoT the bus section is included. The existing-kW part appears only when BusLoad is
        /// null.
        /// </summary>
        internal string BuildSubstationLabel(SubstationResult sb) =>
            StringTable.DWR()
            + (twoT ? StringTable.Text710() + sb.BusSection + StringTable.cBR() : StringTable.GetString30())
            + StringTable.mV()
            + (sb.BusLoad is not null ? StringTable.DWS() : StringTable.DWr() + App.Num(sb.ExistingKw, StringTable.qB()) + StringTable.Xj())
            + StringTable.DWs() + App.Num(sb.BusKw, StringTable.qB())
            + StringTable.DWT() + App.Num(sb.BusKva, StringTable.qB())
            + StringTable.Xp();

        /// <summary>Line card as an AutoCAD table (or a plain text line), scaled to the drawing text height;
        /// its extents are recorded in <c>tableBoxes</c>.</summary>
        internal void DrawCard(Point3d xy, TableLayout tm)
        {
            // A plain card skips the table and records its nominal Width2 × Height2 box.
            if (tm.Plain is not null)
            {
                AddText(new Point3d(xy.X + 0.3 * TextHeightBase, xy.Y - rowHt / 2, xy.Z), tm.Plain, AttachmentPoint.MiddleLeft, 256, 0.8, 0, true);
                tableBoxes.Add(new Extents3d(new Point3d(xy.X, xy.Y - tm.Height2, 0), new Point3d(xy.X + tm.Width2, xy.Y, 0)));
                return;
            }
            // The table is built at text height 2 and later scaled by TextHeightBase/2.5, so sizes
            // are divided by scale first. Example: TextHeightBase 5 gives scale 2, so a 30-unit
            // column is set to 15.
            double scale = TextHeightBase / 2.5;
            // A label column exists only when LabelW is positive, which is never true for cards
            // from BuildCard.
            int m = tm.LabelW > 1e-9 ? 1 : 0;
            // One extra row holds the wrapped notes when there are any.
            int rws = tm.Labels.Count + (tm.Total.Count > 0 ? 1 : 0);
            int cls = m + tm.Cols.Count;
            var t = new Table { TableStyle = OwnStyle.TableStyle(Database) };
            t.InsertRows(0, rowHt / scale, rws);
            t.InsertColumns(0, 20, cls);
            t.DeleteColumns(t.Columns.Count - 1, 1);
            t.DeleteRows(t.Rows.Count - 1, 1);
            OwnStyle.SetCellMargins(t, 1.5);
            if (m == 1) t.Columns[0].Width = tm.LabelW / scale;
            for (int j = 0; j < tm.Cols.Count; j++)
            {
                t.Columns[j + m].Width = tm.ColW[j] / scale;
            }
            var red = Color.FromColorIndex(ColorMethod.ByAci, 1);
            // Row r takes cell r of every column list. Row 0 is emphasized, and cells listed in
            // tm.Red get the red colour.
            for (int r = 0; r < tm.Labels.Count; r++)
            {
                t.Rows[r].Style = StringTable.Cll();
                t.Rows[r].Height = tm.Lines[r] * rowHt / scale;
                if (m == 1)
                {
                    WriteCell(r, 0, tm.Labels[r], false, false);
                }
                for (int j = 0; j < tm.Cols.Count; ++j)
                {
                    WriteCell(r, j + m, tm.Cols[j][r], r == 0, tm.Red.Contains((r, j)));
                }
            }
            // The notes row spans all columns by merging them when there is more than one. Its
            // wrapped lines are joined into a single cell.
            if (tm.Total.Count > 0)
            {
                int last = rws - 1;
                t.Rows[last].Style = StringTable.Cll();
                t.Rows[last].Height = tm.Total.Count * rowHt / scale;
                if (cls > 1)
                {
                    t.MergeCells(CellRange.Create(t, last, 0, last, cls - 1));
                }
                WriteCell(last, 0, string.Join(StringTable.GetString63(), tm.Total), true, false);
            }
            // Layout is generated at the origin, scaled about the origin and only then moved to
            // xy, so scaling cannot shift the anchor.
            t.Position = Point3d.Origin;
            t.GenerateLayout();
            t.TransformBy(Matrix3d.Scaling(scale, Point3d.Origin));
            t.TransformBy(Matrix3d.Displacement(xy - Point3d.Origin));
            AddEntity(t, 256, true);
            Extents3d xz;
            // If the extents cannot be read, the nominal box from Width2/Height2 is used instead.
            // Either way Z is flattened to 0.
            try { xz = t.GeometricExtents; }
            catch { xz = new Extents3d(new Point3d(xy.X, xy.Y - tm.Height2, 0), new Point3d(xy.X + tm.Width2, xy.Y, 0)); }
            tableBoxes.Add(new Extents3d(new Point3d(xz.MinPoint.X, xz.MinPoint.Y, 0), new Point3d(xz.MaxPoint.X, xz.MaxPoint.Y, 0)));

            void WriteCell(int r, int j, string s, bool emphasize, bool highlight = false)
            {
                Cell c = t.Cells[r, j];
                // Each '\n'-separated line is passed through FontSafe.Clean and the lines are
                // rejoined with the table separator.
                string f = string.Join(StringTable.Fr(), s.Split('\n').Select(FontSafe.Clean));
                c.TextString = emphasize ? WrapInBrackets(f) : f;
                c.TextHeight = 2;
                c.Alignment = CellAlignment.MiddleLeft;
                c.TextStyleId = style;
                if (highlight)
                {
                    c.ContentColor = red;
                }
            }
        }

        /// <summary>Lamp: leader and the lamp block scaled to 1.6 h and rotated 135°, or a leader and a small circle
        /// when no lamp block is available.</summary>
        internal void DrawLamp(Point3d xy)
        {
            // The block is used only when both its name and its box are known. Scaling makes the
            // box's larger side 1.6 text heights; a 4×2 box at height 2.5 gets scale 1.0.
            if (lampBlockName is not null && lampBox is {} lampFit)
            {
                double size = Math.Max(lampFit.MaxPoint.X - lampFit.MinPoint.X, lampFit.MaxPoint.Y - lampFit.MinPoint.Y);
                var bt = (BlockTable)ActiveTransaction.GetObject(Database.BlockTableId, OpenMode.ForRead);
                var c = new Point3d(xy.X + 0.9 * TextHeightBase, xy.Y + 0.9 * TextHeightBase, xy.Z);
                AddLine(new Point3d(xy.X + 0.35 * TextHeightBase, xy.Y + 0.35 * TextHeightBase, xy.Z), c, 0, 256, true);
                AddEntity(new BlockReference(c, bt[lampBlockName]) { ScaleFactors = new Scale3d(1.6 * TextHeightBase / size),
                    Rotation = 3 * Math.PI / 4 }, 256, true);
                return;
            }
            // The fallback leader and circle run along the same diagonal as the block version,
            // farther out.
            AddLine(new Point3d(xy.X + 0.4 * TextHeightBase, xy.Y + 0.4 * TextHeightBase, xy.Z),
                new Point3d(xy.X + 1.4 * TextHeightBase, xy.Y + 1.4 * TextHeightBase, xy.Z), 0, 256, true);
            AddEntity(new Circle(new Point3d(xy.X + 1.9 * TextHeightBase, xy.Y + 1.9 * TextHeightBase, xy.Z), Vector3d.ZAxis, 0.5 * TextHeightBase), 256, true);
        }

        /// <summary>
        /// Returns the leader's far end, where the ground symbol is placed.
        /// </summary>
        internal Point3d DrawTerminal(Point3d xy)
        {
            var to = new Point3d(xy.X - 1.15 * TextHeightBase, xy.Y - 1.15 * TextHeightBase, xy.Z);
            AddLine(new Point3d(xy.X - 0.35 * TextHeightBase, xy.Y - 0.35 * TextHeightBase, xy.Z), to, 0, 256, true);
            AddGroundSymbol(to, true);
            return to;
        }

        /// <summary>Framed label to the lower left of the point; the first frame's corner is remembered.</summary>
        internal void DrawUzFrame(Point3d xy, string s)
        {
            // Width is estimated as 0.72·sp text heights per character plus 0.8h. Example: four
            // characters at h = 2.5 give 5.4 + 2 = 7.4.
            double sp = 0.75;
            double w = s.Length * 0.72 * sp * TextHeightBase + 0.8 * TextHeightBase;
            double e1 = 1.5 * TextHeightBase;
            AddRectangle(new Point3d(xy.X - w, xy.Y - e1, xy.Z), xy, 256, true);
            uzFrames++;
            firstUz ??= xy;
            AddText(new Point3d(xy.X - w / 2, xy.Y - e1 / 2, xy.Z), s, AttachmentPoint.MiddleCenter, 256, sp, 0, true);
        }

        /// <summary>
        /// dist combines the cross offset with v section steps of partV. Vertical layout moves
        /// right by dist and down by o; horizontal swaps the axes.
        /// </summary>
        internal Point3d Place(double o, double off, int v, ref BreakLayout z)
        {
            double dist = off + v * partV;
            return vertical ? new Point3d(z.basePt.X + dist,
                                          z.basePt.Y - o,
                                          z.basePt.Z)
                            : new Point3d(z.basePt.X + o,
                                          z.basePt.Y - dist,
                                          z.basePt.Z);
        }

        internal double DepthOffset(LayoutNode node) => depthOf[node] * LineWidth;

        /// <summary>
        /// Each drawn segment is also stored with its end nodes, in the tuple shape that
        /// SegmentPairCounter and SegmentCounter test.
        /// </summary>
        internal void DrawSegment(Point3d a, Point3d b, LayoutNode from, LayoutNode to, double r = 0.3)
        {
            AddLine(a, b, r * TextHeightBase, 1, true);
            segments.Add((a, b, from, to));
        }

        /// <summary>Cable between two nodes; when they sit on different sections the cable is broken and both
        /// ends get a break label.</summary>
        internal void DrawBranch(LayoutNode n, LayoutNode p, double off, double startPos, double endPos, int v, int u, ref BreakLayout z)
        {
            // On the same section the cable is one straight segment.
            if (v == u)
            {
                DrawSegment(Place(startPos, off, v, ref z), Place(endPos, off, u, ref z), n, p);
                return;
            }
            // A section's length is the gap to the next section start, or partLen for the last
            // section. The first piece overruns it by one text height, and the second starts 2.4h
            // before the target section's origin.
            double fieldStop = z.LayoutData.Item4.Count > v + 1
                ? z.LayoutData.Item4[v + 1] - z.LayoutData.Item4[v] : partLen;
            DrawSegment(Place(startPos, off, v, ref z), Place(fieldStop + 1 * TextHeightBase, off, v, ref z), n, p);
            // Break entries carry section, flag, offset, position and label: the flag is false on
            // the source section and true on the target. Labels number sections from 1.
            z.breaks.Add((v, false, off, fieldStop,
                $"{StringTable.DWt()}{u + 1}{StringTable.ccu()}{NormalizeText(p.Node.Name.Replace(StringTable.CGm(), StringTable.GetString30()))}"));
            DrawSegment(Place(-2.4 * TextHeightBase, off, u, ref z), Place(endPos, off, u, ref z), n, p);
            z.breaks.Add((u, true, off, 0,
                $"{StringTable.Wa()}{NormalizeText(n.Node.Name.Replace(StringTable.CGm(), StringTable.GetString30()))}{StringTable.DWU()}{v + 1}"));
        }

        /// <summary>
        /// Keeps only results whose LightWire exists with an empty Problem. A null chains set keeps
        /// every such line.
        /// </summary>
        internal bool MatchesChain((CalcInput, CalcResult) l)
        {
            LightWireResult? wire = l.Item2.LightWire;
            if (wire is not null && wire.Problem is { Length: 0 })
            {
                return chains == null || chains.Contains(l.Item1.LineName);
            }
            return false;
        }
    }

    private sealed class ProblemProjector
    {
        public (CalcInput, CalcResult) InputResult;

        /// <summary>
        /// Prefixes the text with the normalized line name of the captured input.
        /// </summary>
        internal string FormatLabel(string o) =>
            NormalizeText(InputResult.Item1.LineName) + StringTable.mV() + NormalizeText(o);
    }

    private sealed class NodeCursor
    {
        public LayoutNode Target;

        /// <summary>
        /// True when the given node is Target's direct parent.
        /// </summary>
        internal bool IsChildOf(LayoutNode o) => o.Children.Contains(Target);
    }

    private sealed class LabelIndex
    {
        public int Depth;

        /// <summary>
        /// Selects break entries on section Depth whose flag is true, i.e. the target-side labels
        /// DrawBranch adds.
        /// </summary>
        internal bool MatchesDepth((int, bool, double, double, string) x) => x.Item1 == Depth && x.Item2;
    }

    private sealed class SegmentPairCounter
    {
        public (Point3d, Point3d, LayoutNode) Span;

        /// <summary>
        /// Tests whether a recorded segment crosses the captured span.
        /// </summary>
        internal bool IsSameSpan((Point3d, Point3d, LayoutNode, LayoutNode) sg) =>
            SegmentsCross(Span.Item1, Span.Item2, sg.Item1, sg.Item2);
    }

    private sealed class SegmentCounter
    {
        public (Point3d, Point3d, LayoutNode, LayoutNode) Segment;
        public DrawContext Owner2;

        /// <summary>
        /// True for a point within half a text height of the segment that belongs to neither of the
        /// segment's end nodes.
        /// </summary>
        internal bool IsNearby((Point3d, LayoutNode) pp) =>
            !ReferenceEquals(pp.Item2, Segment.Item3) && !ReferenceEquals(pp.Item2, Segment.Item4)
            && DistanceToSegment(pp.Item1, Segment.Item1, Segment.Item2) < 0.5 * Owner2.TextHeightBase;
    }

    private sealed partial class TableBoxFilter
    {
        /// <summary>
        /// Captured state for a filter over table boxes.
        /// </summary>
        public int Index;
        public DrawContext Layout;
        public Func<Point3d, bool> PointTest;
    }
}
