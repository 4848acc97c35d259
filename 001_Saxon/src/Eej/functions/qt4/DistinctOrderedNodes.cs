using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>fn:distinct-ordered-nodes: the nodes in document order with duplicates removed.</summary>
public class DistinctOrderedNodes : SystemFunction {
    /// <summary>
    /// A call with no argument is treated as an empty input, giving an empty result.
    /// </summary>
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var nodes = new List<GNode>();
        GroundedValue input = arguments.Length == 0 ? EmptySequence.INSTANCE : arguments[0].materialize();
        foreach (Item item in input.asIterable()) {
            nodes.Add((GNode)item);
        }
        // Sorting first puts duplicates next to each other, so the loop below only has to compare
        // each node with the last one kept.
        nodes.Sort(compare);
        var result = new List<GNode>();
        foreach (GNode n in nodes) {
            if (result.Count == 0 || compare(result[result.Count - 1], n) != 0) {
                result.Add(n);
            }
        }
        return SequenceExtent.makeSequenceExtent(result);
    }

    /// <summary>Document order across trees of any kind; XML nodes come before other nodes.</summary>
    internal static int compare(GNode a, GNode b) {
        if (a is NodeInfo na && b is NodeInfo nb) {
            return GlobalOrderComparer.getInstance().compare(na, nb);
        }
        // In a mixed pair the XML node sorts first, so every pair of nodes has a fixed order for
        // the sort.
        if (a is NodeInfo || b is NodeInfo) {
            return a is NodeInfo ? -1 : 1;
        }
        return a.compareOrder(b);
    }
}
