/*
 * Builds a cable-network schematic in an AutoCAD drawing from calculation nodes and segments. It
 * labels each node's status by a fixed order of checks, turns the node list into a layout tree
 * with row and X positions, and counts drawing crossings so layouts can be compared. It copies
 * head blocks from a library DWG into the drawing and inserts block references scaled to a given
 * height. It also formats consumer labels and mirrors text anchors. The static Last* properties
 * can be read from outside but are written only inside Scheme.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad
{
    public static partial class Scheme
    {
        public const string Layer = "NZ_СХЕМА";

        /// <summary>
        /// Checks run in a fixed order and the first match wins: root, no children, more than one
        /// child, a consumer with a non-blank name, any services, then differences with the single
        /// child in section, phases, wire text or whether the tag starts with the node prefix, and
        /// last a pole status. For example, a node with one child, no named consumers and no
        /// services, with the same section but different Phases, gets the phase-change status.
        /// Consumers whose names are only whitespace are ignored. pole may be null.
        /// </summary>
        static string DescribeNodeStatus(CalcNode node, List<CalcNode> children, List<CalcNode> services, PoleRecord pole)
        {
            if (node.ParentId == null)
            {
                return StringTable.StatusRoot();
            }
            if (children.Count == 0)
            {
                return StringTable.StatusNoChildren();
            }
            if (children.Count > 1)
            {
                return StringTable.StatusBranching();
            }
            if (node.Consumers.Any((Consumer cons) => cons.Name.Trim() != string.Empty))
            {
                return StringTable.StatusHasConsumers();
            }
            if (services.Count > 0)
            {
                return StringTable.StatusHasServices();
            }
            CalcNode child = children[0];
            if (child.Section != node.Section)
            {
                return StringTable.StatusSectionChange();
            }
            if (child.Phases != node.Phases)
            {
                return StringTable.StatusPhaseChange();
            }
            if (!string.Equals(child.WireText, node.WireText, StringComparison.Ordinal) || child.Tag.StartsWith(StringTable.NodeTagPrefix(), StringComparison.Ordinal) != node.Tag.StartsWith(StringTable.NodeTagPrefix(), StringComparison.Ordinal))
            {
                return StringTable.StatusWireChange();
            }
            if (pole?.StatusAfter != null)
            {
                return StringTable.StatusPoleChange();
            }
            return StringTable.GetString28();
        }

        public static int LastTableOverlaps { get; private set; }
        public static int LastTables { get; private set; }

        static LayoutNode BuildNodeTree(CalcInput input, CalcResult result, bool collapsed, Dictionary<string, PoleRecord> poles)
        {
            BuildState state = default;
            state.poles = poles;
            state.collapsed = collapsed;
            // Groups non-root nodes by ParentId so each node's children can be looked up by the
            // parent's id.
            state.children = input.Nodes.Where(delegate (CalcNode n) {
                return n.ParentId != null;
            }).GroupBy((CalcNode n) => n.ParentId).ToDictionary(g => g.Key, g => g.ToList());
            // Keys segments by their target node id; a repeated ToId makes ToDictionary throw
            // ArgumentException.
            state.segs = result.Segments.ToDictionary(s => s.ToId);
            // Treats input.Nodes[0] as the root, so an empty node list throws here.
            return BuildLayoutNode(input.Nodes[0], 0.0, 0, new List<string>(), 0, ref state);
        }

        /// <summary>
        /// The root is fixed at X 0, row 0, and the row count starts at 1. Each root child is then
        /// placed recursively with the shared state, which carries the advance callback and the
        /// optional climb callback (up may be null). The result is the row count left in the state
        /// after all children are placed.
        /// </summary>
        static int LayoutRows(LayoutNode root, Func<LayoutNode, LayoutNode, double> advance, Func<LayoutNode, LayoutNode, bool> up = null)
        {
            LayoutState state = default;
            state.advance = advance;
            state.Climb = up;
            state.rows = 1;
            state.UpCount = 0;
            root.X = 0.0;
            root.Row = 0;
            foreach (LayoutNode child in root.Children)
            {
                AssignLayoutPositions(child, 0.0, 0, 1, ref state);
            }
            return state.rows;
        }

        /// <summary>
        /// Needs a node with a pole and at least three children, and its first child must also have
        /// a pole. The first child's pole is the reference for the turn-side test on the second
        /// child and on other. The result is true only when other is not the second child and both
        /// sides are non-zero and differ (exact comparison).
        /// </summary>
        static bool IsCrossingPair(LayoutNode node, LayoutNode other)
        {
            PoleLink link = default;
            link.Pole2 = node.Pole;
            if (link.Pole2 == null || node.Children.Count < 3)
            {
                return false;
            }
            link.next = node.Children[0].Pole;
            if (link.next == null)
            {
                return false;
            }
            double childSide = ComputeTurnSide(node.Children[1], ref link);
            double otherSide = ComputeTurnSide(other, ref link);
            return other != node.Children[1] && childSide != 0.0 && otherSide != 0.0 && otherSide != childSide;
        }


        public static int LastCrossings { get; private set; }
        static int CountCrossings(LayoutNode root)
        {
            // Only nodes that have a pole and at least one child take part in the count.
            List<LayoutNode> branching = EnumerateChildren(root).Where((LayoutNode m) => m.Pole != null && m.Children.Count > 0).ToList();
            // Each (X, Row) position shared by two or more such nodes adds one crossing, not one
            // per node.
            int crossings = branching.GroupBy((LayoutNode m) => (m.X, m.Row)).Count((IGrouping<(double X, int Row), LayoutNode> g) => g.Count() > 1);
            // Spans are horizontal runs from a node's X to each child's X on the child's row.
            // Drops are vertical runs at the parent's X between the parent's row and the child's
            // row, recorded only when the rows differ.
            List<(double XMin, double XMax, int Yr, LayoutNode OnX, LayoutNode On)> spans = new List<(double, double, int, LayoutNode, LayoutNode)>();
            List<(double Xmid, int YMin, int YMax, LayoutNode Up, LayoutNode Der)> drops = new List<(double, int, int, LayoutNode, LayoutNode)>();
            foreach (LayoutNode node in branching)
            {
                foreach (LayoutNode child in node.Children)
                {
                    spans.Add((Math.Min(node.X, child.X), Math.Max(node.X, child.X), child.Row, node, child));
                    if (child.Row != node.Row)
                    {
                        drops.Add((node.X, Math.Min(node.Row, child.Row), Math.Max(node.Row, child.Row), node, child));
                    }
                }
            }
            foreach (var drop in drops)
            {
                // Adds branching nodes, other than the drop's own ends, that lie right of the
                // drop's X and strictly between its rows.
                crossings += branching.Count((LayoutNode m) => m != drop.Up && m != drop.Der && m.X > drop.Xmid && m.Row > drop.YMin && m.Row < drop.YMax && m.Pole != null);
                // Adds spans that strictly straddle the drop's X on a row strictly inside it,
                // leaving out spans whose child is one of the drop's ends. Example: a drop at X 2
                // from row 0 to row 3 meets a span from X 1 to 4 on row 1, which adds 1.
                crossings += spans.Count(((double XMin, double XMax, int Yr, LayoutNode OnX, LayoutNode On) span) => span.On != drop.Up && span.On != drop.Der && span.XMax > drop.Xmid && span.XMin < drop.Xmid && span.Yr > drop.YMin && span.Yr < drop.YMax);
            }
            return crossings;
        }



        /// <summary>
        /// Returns quietly when the library file is missing or every head block is already defined.
        /// Otherwise it copies only the names that exist in the library and are missing from the
        /// drawing. Failures are logged and shown as a message, not rethrown.
        /// </summary>
        static void ImportHeadBlocks(Database db, Transaction tr)
        {
            string libraryPath = Path.Combine(App.RootDir, StringTable.BlocksFolder(), StringTable.HeadBlocksFile());
            if (!File.Exists(libraryPath))
            {
                return;
            }
            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            if (HeadBlocks.All(blockTable.Has))
            {
                return;
            }
            try
            {
                using Database database = new Database(false, true);
                database.ReadDwgFile(libraryPath, FileOpenMode.OpenForReadAndAllShare, true, null);
                // Reads all input into memory so the library file is no longer needed once this
                // returns.
                database.CloseInput(true);
                ObjectIdCollection toClone = new ObjectIdCollection();

                using (OpenCloseTransaction tr2 = database.TransactionManager.StartOpenCloseTransaction())
                {
                    BlockTable libraryTable = (BlockTable)tr2.GetObject(database.BlockTableId, OpenMode.ForRead);
                    string[] headBlocks = HeadBlocks;
                    foreach (string name in headBlocks)
                    {
                        if (libraryTable.Has(name) && !blockTable.Has(name))
                        {
                            toClone.Add(libraryTable[name]);
                        }
                    }
                    tr2.Commit();
                }
                if (toClone.Count > 0)
                {
                    // Ignore keeps any existing definition with the same name.
                    database.WblockCloneObjects(toClone, db.BlockTableId, new IdMapping(), DuplicateRecordCloning.Ignore, false);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.Note(ex, StringTable.ImportHeadBlocksContext(), StringTable.ImportHeadBlocksDetail());
                App.Message(StringTable.ImportHeadBlocksFailed() + ex.Message);
            }
        }

        /// <summary>
        /// Unions the geometric extents of the definition's entities. Attribute definitions are
        /// skipped, and so is any entity whose extents throw.
        /// </summary>
        static Extents3d? GetBlockExtents(Database db, Transaction tr, string name)
        {
            if (!((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead)).Has(name))
            {
                return null;
            }
            Extents3d? extents = null;
            foreach (ObjectId id in (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[name], OpenMode.ForRead))
            {
                Entity entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (entity == null || entity is AttributeDefinition)
                {
                    continue;
                }
                try
                {
                    Extents3d entityExtents = entity.GeometricExtents;
                    if (extents.HasValue)
                    {
                        Extents3d merged = extents.Value;
                        merged.AddExtents(entityExtents);
                        extents = merged;
                    }                        
                    else
                    {
                        extents = entityExtents;
                    }
                }
                catch
                {
                }
            }
            // Null for a missing block, no measurable entities, or a height of 1e-9 or less, so
            // the callers' division by height never sees zero.
            if (!extents.HasValue || !(extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y > 1E-09))
            {
                return null;
            }
            return extents;
        }

        /// <summary>
        /// Scales uniformly to the requested height and sets the insertion point so the block's top
        /// lands at at.Y. Example: extents Y 0 to 5 and height 10 give scale 2 and insertion Y at.Y
        /// - 10. The reference is returned unattached to any record; it is null with scale 0 when
        /// the block cannot be measured.
        /// </summary>
        static BlockReference InsertBlockScaledToHeight(Database db, Transaction tr, string name, Point3d at, double height, out double scale)
        {
            scale = 0.0;
            Extents3d? measured = GetBlockExtents(db, tr, name);
            if (!measured.HasValue)
            {
                return null;
            }
            Extents3d extents = measured.Value;
            scale = height / (extents.MaxPoint.Y - extents.MinPoint.Y);
            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            return new BlockReference(new Point3d(at.X, at.Y - extents.MaxPoint.Y * scale, at.Z), blockTable[name])
            {
                ScaleFactors = new Scale3d(scale)
            };
        }

        /// <summary>
        /// Places the block's left edge at at.X and its vertical centre at at.Y, and returns the
        /// scaled width. Example: extents X 1 to 4, Y -2 to 2 and height 8 give scale 2, width 6,
        /// insertion X at.X - 2 and insertion Y at.Y.
        /// </summary>
        static BlockReference InsertBlockCentered(Database db, Transaction tr, string name, Point3d at, double height, out double width)
        {
            width = 0.0;
            Extents3d? measured = GetBlockExtents(db, tr, name);
            if (!measured.HasValue)
            {
                return null;
            }
            Extents3d extents = measured.Value;
            double scale = height / (extents.MaxPoint.Y - extents.MinPoint.Y);
            width = (extents.MaxPoint.X - extents.MinPoint.X) * scale;
            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            return new BlockReference(new Point3d(at.X - extents.MinPoint.X * scale, at.Y - (extents.MinPoint.Y + extents.MaxPoint.Y) / 2.0 * scale, at.Z), 
                blockTable[name])
            {
                ScaleFactors = new Scale3d(scale)
            };
        }

        internal static BlockReference InsertFrameBlock(Database db, Transaction tr, Point3d at, double height, out double width)
        {
            // Imports first so the frame block can be found when it has to come from the library;
            // without it the result is null and width is 0.
            ImportHeadBlocks(db, tr);
            return InsertBlockCentered(db, tr, StringTable.FrameBlockName(), at, height, out width);
        }

		/// <summary>
		/// Splits the enum name into a row prefix and a column suffix and swaps the two axes.
		/// Column 1 maps to row 1, column 3 to row 3 and anything else to row 2. Row 3 maps to
		/// column 1, row 1 to column 3 and anything else to column 2.
		/// </summary>
		static AttachmentPoint MirrorAttachmentPoint(AttachmentPoint point)
		{
			string name = point.ToString();
			string row = (name.StartsWith(StringTable.AnchorRow1()) ? StringTable.AnchorRow1() : (name.StartsWith(StringTable.AnchorRow2()) ? StringTable.AnchorRow2() : (name.StartsWith(StringTable.AnchorRow3()) ? StringTable.AnchorRow3() : StringTable.GetString28())));
			string column = (name.EndsWith(StringTable.AnchorColumn1()) ? StringTable.AnchorColumn1() : (name.EndsWith(StringTable.AnchorColumn2()) ? StringTable.AnchorColumn2() : (name.EndsWith(StringTable.AnchorColumn3()) ? StringTable.AnchorColumn3() : StringTable.GetString28())));
			// The point is returned unchanged when no row or column could be matched, and also
			// when the recombined name does not parse.
			if (row.Length == 0 || column.Length == 0)
			{
				return point;
			}
			string newRow = ((column == StringTable.AnchorColumn1()) ? StringTable.AnchorRow1() : ((column == StringTable.AnchorColumn3()) ? StringTable.AnchorRow3() : StringTable.AnchorRow2()));
			string newColumn = ((row == StringTable.AnchorRow3()) ? StringTable.AnchorColumn1() : ((row == StringTable.AnchorRow1()) ? StringTable.AnchorColumn3() : StringTable.AnchorColumn2()));
			AttachmentPoint mirrored;
			if (!Enum.TryParse<AttachmentPoint>(newRow + newColumn, out mirrored))
			{
				return point;
			}
			return mirrored;
		}


		/// <summary>
		/// The replacements run in this order, so each later one also sees text produced by the
		/// ones before it.
		/// </summary>
		static string NormalizeText(string text)
		{
			return text
				.Replace(StringTable.NormalizeFrom1(), StringTable.Text775())
				.Replace(StringTable.NormalizeFrom2(), StringTable.NormalizeTo2())
				.Replace(StringTable.NormalizeFrom3(), StringTable.NormalizeTo3())
				.Replace(StringTable.GetString159(), StringTable.GetString28())
				.Replace(StringTable.GetString63(), StringTable.GetString53());
		}


		/// <summary>
		/// The count suffix appears only when Count is above 1. An empty name gives kind and count.
		/// An all-digit name is appended after the number separator. A non-default kind uses the
		/// name alone with the count. The default kind joins kind, count and name.
		/// </summary>
		static string DescribeConsumer(Consumer consumer)
		{
			string kind = ConsumerText.KindName(consumer.Kind);
			string name = NormalizeText(consumer.Name.Trim());
			string count = consumer.Count <= 1 ? StringTable.GetString28() : StringTable.CountPrefix() + consumer.Count;
			if (name.Length == 0)
			{
				return kind + count;
			}
			// The empty name was handled above, so the vacuous truth of All on an empty string
			// cannot reach this branch.
			if (name.All(char.IsNumber))
			{
				return kind + count + StringTable.NumberSeparator() + name;
			}
			if (consumer.Kind != default(ConsumerKind))
			{
				return name + count;
			}
			return kind + count + StringTable.GetString53() + name;
		}

		public static int LastParts { get; private set; }
		public static int LastLamps { get; private set; }
		public static int LastGroundSigns { get; private set; }
		public static int LastUzFrames { get; private set; }
		public static Point3d? LastGroundAt { get; private set; }
		public static Point3d? LastUzAt { get; private set; }
		public static double LastWidth { get; private set; }
	}
}
