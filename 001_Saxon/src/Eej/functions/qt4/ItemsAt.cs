/*
 * Selects items of the first argument by the 1-based positions in the second argument. A simple
 * ascending range is served lazily through a subsequence iterator; any other positions are looked
 * up one by one in the materialized input.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.@value;

namespace Saxon.Eej.functions.qt4;

public class ItemsAt : SystemFunction {

    /// <summary>
    /// Passes on the input's special properties, since the result holds only items taken from the
    /// input.
    /// </summary>
    public override int getSpecialProperties(Expression[] arguments) {
        return arguments[0].getSpecialProperties();
    }

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        GroundedValue sequence = arguments[0].materialize();
        if (sequence.getLength() == 0) {
            return EmptySequence.INSTANCE;
        }
        // Fast path: a step-1 range such as 2 to 4, with both ends inside int range and a positive
        // start, is a contiguous slice.
        if (arguments[1] is IntegerRange range && range.getStep() == 1 &&
             Math.Abs(range.getStart()) < int.MaxValue &&
             Math.Abs(range.getEnd()) < int.MaxValue) {
            int start = (int) range.getStart();
            if (start > 0) {
                return new LazySequence(
                    SubsequenceIterator.make(arguments[0].iterate(), start, (int) range.getEnd()));
            }
        }

        // The general path keeps the order of the positions and repeats duplicates, and skips
        // positions where itemAt yields null. So for (a, b, c) and positions (3, 1, 3, 5) the
        // result is (c, a, c).
        ZenoSequence result = new ZenoSequence();
        SequenceIterator iter = arguments[1].iterate();
        Item it;
        while ((it = iter.next()) != null) {
            int index = (int) ((IntegerValue) it).longValue();
            Item item = sequence.itemAt(index - 1);
            if (item != null) {
                result = result.append(item);
            }
        }
        return result;
    }
}
