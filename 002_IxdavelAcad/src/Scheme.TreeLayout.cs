/*
 * Builds a tree of positioned layout nodes from calculation nodes, and provides text and geometry
 * helpers used when the scheme is drawn. BuildLayoutNode walks the children held in a BuildState
 * and splits them into service and non-service children. In collapsed mode it folds a node with an
 * empty status into its child, carrying the length, span count, grounded pole names and lamp count
 * down the chain. AssignLayoutPositions then gives each node an X and a Row, allocating new rows
 * from counters shared in a LayoutState. The remaining helpers format lengths, addresses and meter
 * summaries, wrap text, and test boxes and segments for overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Ixdavel.Core.Calc;
using Ixdavel.Core.Loads;

namespace Ixdavel.Acad;

public static partial class Scheme
{
	/// <summary>
	/// One drawn node, which may stand for a chain of folded calculation nodes: LengthM sums their
	/// lengths, Spans counts them, and Grounds and LampsInside collect values from the folded
	/// nodes.
	/// </summary>
	private sealed class LayoutNode
	{
		public CalcNode Node;

		public SegmentResult Seg;

		public double LengthM;

		public double X;

		public int Row;

		public List<LayoutNode> Children = new List<LayoutNode>();

		public List<CalcNode> Services = new List<CalcNode>();

		public PoleRecord Pole;

		public int LampsInside;

		public List<string> Grounds = new List<string>();

		public string Why = StringTable.GetString30();

		public int Spans = 1;
	}

	/// <summary>
	/// The nullable numbers let a row leave a value unset rather than showing zero.
	/// </summary>
	private sealed class CardRow
	{
		public bool House;

		public int Houses;

		public double? PowerKw;

		public double? VoltageDrop;

		public double? ShortCircuitCurrent;

		public string Head = StringTable.GetString30();

		public string Street = StringTable.GetString30();

		public string Num = StringTable.GetString30();

		public string Tail = StringTable.GetString30();

		public string Wire = StringTable.GetString30();

		public string Len = StringTable.XD();

		public bool IsGrouped = true;

		public List<(string, int)> Meters = new List<(string, int)>();

		public Dictionary<string, double> Kinds = new Dictionary<string, double>();

		public string Note = StringTable.GetString30();
	}

	private sealed class TableLayout
	{
		public double LabelW;

		public double Width2;

		public double Height2;

		public string Plain;

		public List<string> Labels = new List<string>();

		public List<List<string>> Cols = new List<List<string>>();

		public List<double> ColW = new List<double>();

		public List<int> Lines = new List<int>();

		public List<string> Total = new List<string>();

		public HashSet<(int, int)> Red = new HashSet<(int, int)>();
	}

	public static List<Extents3d> LastTableBoxes { get; private set; } = new List<Extents3d>();

	private static readonly string[] HeadBlocks = new string[3]
	{
		StringTable.cGP(),
		StringTable.cGG(),
		StringTable.aZe()
	};

	public static List<string> LastNodes { get; private set; } = new List<string>();

	/// <summary>
	/// A node with no entry in the children map gets a new empty list, so callers can iterate
	/// without a null check.
	/// </summary>
	private static List<CalcNode> GetNonServiceChildren(CalcNode node, ref BuildState state)
	{
		List<CalcNode> children;
		return (state.children.TryGetValue(node.Id, out children) ? children.Where((CalcNode n) => !n.IsService).ToList() : new List<CalcNode>());
	}

	private static List<CalcNode> GetServiceChildren(CalcNode node, ref BuildState state)
	{
		List<CalcNode> children;
		return (state.children.TryGetValue(node.Id, out children) ? children.Where((CalcNode n) => n.IsService).ToList() : new List<CalcNode>());
	}

	/// <summary>
	/// The lengthM, spans, grounds and lamps arguments carry totals from folded ancestors. For
	/// example, A (length 30, empty status) folds into B (length 20, has a parent): the call for B
	/// receives 30 and 1, so B gets LengthM 50 and Spans 2. The grounds list is shared along the
	/// fold and becomes the node's own list. Each real child starts again from zero with a new
	/// list.
	/// </summary>
	private static LayoutNode BuildLayoutNode(CalcNode node, double lengthM, int spans, List<string> grounds, int lamps, ref BuildState state)
	{
		List<CalcNode> children = GetNonServiceChildren(node, ref state);
		List<CalcNode> services = GetServiceChildren(node, ref state);
		PoleRecord pole;
		state.poles.TryGetValue(node.Id, out pole);
		string status = DescribeNodeStatus(node, children, services, pole);
		// Folding happens only in collapsed mode; otherwise every calculation node becomes its own
		// layout node.
		if (state.collapsed && status.Length == 0)
		{
			if (pole?.Grounded == true)
			{
				grounds.Add(node.Name.Replace(StringTable.CGm(), StringTable.GetString30()));
			}
			int lampCount = node.Consumers.Where((Consumer consumer) => consumer.Kind == ConsumerKind.TPLighting).Sum((Consumer consumer) => Math.Max(1, consumer.Count));
			// Uses only children[0]; this depends on an empty status text meaning exactly one
			// non-service child, which this method does not check itself.
			return BuildLayoutNode(children[0], lengthM + node.LengthM, spans + 1, grounds, lamps + lampCount, ref state);
		}
		LayoutNode layoutNode = new LayoutNode
		{
			Node = node,
			LengthM = lengthM + node.LengthM,
			Spans = spans + ((node.ParentId != null) ? 1 : 0),
			Services = services,
			Pole = pole,
			Grounds = grounds,
			Why = status,
			LampsInside = lamps
		};
		SegmentResult seg;
		// Seg stays null for the root and for any node without a segment result.
		if (node.ParentId != null && state.segs.TryGetValue(node.Id, out seg))
		{
			layoutNode.Seg = seg;
		}
		foreach (CalcNode child in children)
		{
			layoutNode.Children.Add(BuildLayoutNode(child, 0.0, 0, new List<string>(), 0, ref state));
		}
		return layoutNode;
	}

	/// <summary>
	/// First walks the first-child chain, so it stays on the same row while x advances by
	/// state.advance at each step. It then places the other children, going back from the deepest
	/// node in the chain, so branches deeper in the chain claim rows first. Each branch recurses
	/// with the same shared state.
	/// </summary>
	private static void AssignLayoutPositions(LayoutNode root, double x, int row, int direction, ref LayoutState state)
	{
		List<LayoutNode> chain = new List<LayoutNode>();
		LayoutNode current = root;
		while (true)
		{
			current.X = x;
			current.Row = row;
			chain.Add(current);
			if (current.Children.Count == 0)
			{
				break;
			}
			x += state.advance(current, current.Children[0]);
			current = current.Children[0];
		}
		for (int index = chain.Count - 1; index >= 0; index--)
		{
			for (int i = 1; i < chain[index].Children.Count; i++)
			{
				LayoutNode child = chain[index].Children[i];
				// On row 0, a child goes upward (-1) only when Climb exists and returns true, and
				// otherwise goes downward (1). Off row 0, children keep their parent's direction.
				int childDirection = ((row == 0 && state.Climb != null && state.Climb(chain[index], child)) ? (-1) : ((row == 0) ? 1 : direction));
				// With rows = 1 and UpCount = 0, a downward child gets row 1 and rows becomes 2,
				// while an upward child gets row -1.
				int childRow = ((childDirection > 0) ? (state.rows++) : (-(++state.UpCount)));
				AssignLayoutPositions(child, chain[index].X + state.advance(chain[index], child), childRow, childDirection, ref state);
			}
		}
	}

	/// <summary>
	/// Returns the sign of the 2D cross product of (next − Pole2) and (point − Pole2): 1 for one
	/// side of the line from Pole2 to next, -1 for the other, and 0 on the line. With no pole the
	/// point is Pole2 itself, so the result is 0.
	/// </summary>
	private static double ComputeTurnSide(LayoutNode node, ref PoleLink link)
	{
		Point3d point = node.Pole?.Position ?? link.Pole2.Position;
		return Math.Sign((link.next.Position.X - link.Pole2.Position.X) * (point.Y - link.Pole2.Position.Y) - (link.next.Position.Y - link.Pole2.Position.Y) * (point.X - link.Pole2.Position.X));
	}

	/// <summary>
	/// One format is used only for positive lengths below 0.095. Zero, negative values and larger
	/// values all use the other format.
	/// </summary>
	internal static string FormatLength(double length)
	{
		return App.Num(length, (length > 1E-09 && length < 0.095) ? StringTable.tl() : StringTable.qB());
	}

	internal static Dictionary<string, double> KwByKind(LoadResult load)
	{
		return new Dictionary<string, double>
		{
			[StringTable.cfy()] = load.HouseholdKw,
			[StringTable.CKa()] = load.HeatingKw,
			[StringTable.cfZ()] = load.PublicKw,
			[StringTable.cfz()] = load.ProductionKw,
			[StringTable.cGA()] = load.LightingKw,
			[StringTable.cGa()] = load.OtherKw
		};
	}

	/// <summary>
	/// If the split finds no number part, the street takes the StringTable default and the cleaned
	/// full address is placed in the number.
	/// </summary>
	internal static (string, string) SplitStreetAddress(string address)
	{
		(string, string) parts = DistributionBoard.SplitAddress(address);
		var (streetPart, numberPart) = parts;
		string street = ((numberPart.Length > 0) ? streetPart : StringTable.GetString30());
		string number = ((numberPart.Length > 0) ? numberPart : DistributionBoard.CleanAddress(address));
		return (street, number);
	}

	/// <summary>
	/// If the text lacks the prefix, the flag is true only when the text is empty, and an empty
	/// text is replaced by a StringTable value. If the prefix is present, the first six characters
	/// are dropped and the flag is true.
	/// </summary>
	internal static (string, bool) ParseHeadBlock(string data)
	{
		data = NormalizeText(data.Trim());
		if (!data.StartsWith(StringTable.CGP(), StringComparison.Ordinal))
		{
			return ((data.Length != 0) ? data : StringTable.XD(), data.Length == 0);
		}
		return (data.Substring(6).Trim(), true);
	}

	/// <summary>
	/// Only phases == 3 gives the suffix 3; any other value, including 0 or 2, gives 1.
	/// </summary>
	internal static string PhaseLabel(string kind, int phases)
	{
		if (kind == StringTable.adt())
		{
			return $"{StringTable.cGq()}{((phases == 3) ? 3 : 1)}";
		}
		if (!MeterKinds.IsCabinet(kind))
		{
			return StringTable.cGp();
		}
		return $"{StringTable.cGQ()}{((phases == 3) ? 3 : 1)}";
	}

	internal static string SummarizeMeters(IEnumerable<(string name, int count)> items)
	{
		// Groups entries by name, sums their counts, and orders the groups by ordinal name. For
		// example, ("b",1), ("a",2), ("b",3) gives a with 2, then b with 4.
		return string.Join(StringTable.GetString223(), from g in items.GroupBy(((string name, int count) i) => i.name).OrderBy((IGrouping<string, (string name, int count)> @group) => @group.Key, StringComparer.Ordinal)
			select $"{g.Key}{StringTable.mW()}{g.Sum(((string name, int count) i) => i.count)}");
	}

	internal static string WrapInBrackets(string text)
	{
		return StringTable.cGR() + text + StringTable.Fl();
	}

	/// <summary>
	/// Greedy wrap: a word moves to a new line only when the current line already has text, so a
	/// word longer than the width is never split and sits alone on its line.
	/// </summary>
	internal static List<string> WrapToWidth(string text, int width)
	{
		List<string> lines = new List<string>();
		string line = StringTable.GetString30();
		string source = text;
		char[] separator = new char[1] { ' ' };
		string[] words = source.Split(separator);
		foreach (string word in words)
		{
			string candidate = ((line.Length > 0) ? (line + StringTable.GetString53() + word) : word);
			if (candidate.Length > width && line.Length > 0)
			{
				lines.Add(line);
				line = word;
			}
			else
			{
				line = candidate;
			}
		}
		if (line.Length > 0)
		{
			lines.Add(line);
		}
		return lines;
	}

	/// <summary>
	/// Two kinds map to fixed names; every other kind is lowercased with the App.Ru culture.
	/// </summary>
	internal static string NormalizeKindName(string kind)
	{
		if (!(kind == StringTable.cfy()))
		{
			if (!(kind == StringTable.CKa()))
			{
				return kind.ToLower(App.Ru);
			}
			return StringTable.cGr();
		}
		return StringTable.cGS();
	}

	/// <summary>
	/// Each lighting consumer counts at least one lamp, even with Count 0. The pole's Lamp flag
	/// adds one lamp only when there are no such consumers.
	/// </summary>
	private static int CountLamps(LayoutNode node)
	{
		int lampCount = node.Node.Consumers.Where((Consumer consumer) => consumer.Kind == ConsumerKind.TPLighting).Sum((Consumer consumer) => Math.Max(1, consumer.Count));
		if (lampCount > 0)
		{
			return lampCount;
		}
		return (node.Pole?.Lamp ?? false) ? 1 : 0;
	}

	/// <summary>
	/// Takes the first installation with a non-empty To. The result is the default string when
	/// there is no pole or no such target.
	/// </summary>
	private static string PoleLabelFor(LayoutNode node)
	{
		string target = node.Pole?.Installations.Select((PoleInstallation i) => i.To).FirstOrDefault((string t) => t.Length > 0);
		if (target == null)
		{
			return StringTable.GetString30();
		}
		return StringTable.cGs() + target;
	}

	/// <summary>
	/// Boxes must overlap on both axes by more than 1e-6, so boxes that only touch at an edge or
	/// corner do not count as overlapping.
	/// </summary>
	internal static bool BoxesOverlap(Extents3d first, Extents3d second)
	{
		if (!(first.MaxPoint.X < second.MinPoint.X + 1E-06) && !(first.MinPoint.X > second.MaxPoint.X - 1E-06) && !(first.MaxPoint.Y < second.MinPoint.Y + 1E-06))
		{
			return !(first.MinPoint.Y > second.MaxPoint.Y - 1E-06);
		}
		return false;
	}

	/// <summary>
	/// Reports only a proper crossing: each segment's endpoints must lie strictly on opposite sides
	/// of the other's line, beyond 1e-9. Touching or collinear segments give false.
	/// </summary>
	internal static bool SegmentsCross(Point3d start1, Point3d end1, Point3d start2, Point3d end2)
	{
		double start1Side = CrossProduct2D(start2, end2, start1);
		double end1Side = CrossProduct2D(start2, end2, end1);
		double start2Side = CrossProduct2D(start1, end1, start2);
		double end2Side = CrossProduct2D(start1, end1, end2);
		if ((!(start1Side > 1E-09) || !(end1Side < -1E-09)) && (!(start1Side < -1E-09) || !(end1Side > 1E-09)))
		{
			return false;
		}
		if ((!(start2Side > 1E-09) || !(end2Side < -1E-09)) && (!(start2Side < -1E-09) || !(end2Side > 1E-09)))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Twice the signed area of the triangle; the value is positive when second lies
	/// counterclockwise of first around origin.
	/// </summary>
	internal static double CrossProduct2D(Point3d origin, Point3d first, Point3d second)
	{
		return (first.X - origin.X) * (second.Y - origin.Y) - (first.Y - origin.Y) * (second.X - origin.X);
	}

	/// <summary>
	/// Projects the point onto the segment and clamps the fraction to [0,1]; a segment of near-zero
	/// length uses its start. For example, start (0,0), end (10,0) and point (15,3) give a fraction
	/// of 1.5, clamped to 1, so the distance is √34 ≈ 5.83.
	/// </summary>
	internal static double DistanceToSegment(Point3d point, Point3d start, Point3d end)
	{
		Vector3d direction = end - start;
		double lengthSquared = direction.DotProduct(direction);
		double fraction = ((lengthSquared < 1E-12) ? 0.0 : Math.Max(0.0, Math.Min(1.0, (point - start).DotProduct(direction) / lengthSquared)));
		return point.DistanceTo(start + direction * fraction);
	}
}
