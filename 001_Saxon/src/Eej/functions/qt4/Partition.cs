/*
 * Splits the input into runs of neighbouring items and returns each run as an array. For each item
 * after the first in a run, the supplied function receives the current run, the item and its
 * 1-based position. A true result closes the run, and that item starts a new one.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.@value;
using System.Linq;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.functions.qt4;

public class Partition : SystemFunction {

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        SequenceIterator iter = arguments[0].iterate();
        IList<ArrayItem> result = new List<ArrayItem>();
        IList<Item> currentPartition = new List<Item>();
        FunctionItem function = (FunctionItem)arguments[1].head();
        Item next;
        int index = 1;
        while ((next = iter.next()) != null) {
            if (!currentPartition.Any()) {
                currentPartition.Add(next);
            } else {
                Sequence[] param = new Sequence[3];
                param[0] = (SequenceExtent.makeSequenceExtent(currentPartition));
                param[1] = next;
                param[2] = Int64Value.makeIntegerValue(index);
                // An empty result or false keeps the item in the current run.
                BooleanValue start = (BooleanValue)dynamicCall(function, context, param).head();
                if (start != null && start.getBooleanValue()) {
                    result.Add(SimpleArrayItem.makeSimpleArrayItem(new ListIterator.Of<Item>(currentPartition)));
                    currentPartition.Clear();
                }
                currentPartition.Add(next);
            }
            index++;
        }
        // The last run is emitted whenever the input was not empty; empty input gives an empty
        // sequence. For (1, 2, 3, 4) with a test "item is even", the result is [1], [2, 3], [4].
        if (currentPartition.Count != 0) {
            result.Add(SimpleArrayItem.makeSimpleArrayItem(new ListIterator.Of<Item>(currentPartition)));
        }
        return SequenceExtent.makeSequenceExtent(result);
    }

}
