using System;
using System.Collections.Generic;
using Ixdavel.Core.Calc;

namespace Ixdavel.Acad;

/// <summary>State carried by reference through the recursive layout of the scheme tree.</summary>
public static partial class Scheme
{
    /// <summary>Inputs of BuildLayoutNode: poles by node id, collapse flag, children by parent id, segments by target id.</summary>
    private struct BuildState
    {
        public Dictionary<string, PoleRecord> poles;
        public bool collapsed;
        public Dictionary<string, List<CalcNode>> children;
        public Dictionary<string, SegmentResult> segs;
    }

    /// <summary>Row assignment of AssignLayoutPositions: step along a row, the climb test, rows used and climbs made.</summary>
    private struct LayoutState
    {
        public Func<LayoutNode, LayoutNode, double> advance;
        public Func<LayoutNode, LayoutNode, bool> Climb;
        public int rows;
        public int UpCount;
    }

    /// <summary>The branching pole and the pole of its first child (the line the turn sides are taken from).</summary>
    private struct PoleLink
    {
        public PoleRecord Pole2;
        public PoleRecord next;
    }

    /// <summary>Every node below <paramref name="root"/>, depth first, parents before their children.</summary>
    static IEnumerable<LayoutNode> EnumerateChildren(LayoutNode root)
    {
        var stack = new Stack<LayoutNode>();
        for (int i = root.Children.Count - 1; i >= 0; i--) stack.Push(root.Children[i]);
        while (stack.Count > 0)
        {
            var n = stack.Pop();
            yield return n;
            for (int i = n.Children.Count - 1; i >= 0; i--) stack.Push(n.Children[i]);
        }
    }
}
