using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// fn:slice($input, $start, $end, $step): the items at positions $start, $start+$step, ... up to
/// $end. Negative positions count back from the end (-1 is the last item), zero or empty $start and
/// $end mean the first and last items, and a zero or empty $step is 1 or -1 as $end is after or
/// before $start.
/// </summary>
public class Slice : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        GroundedValue input = arguments[0].materialize();
        int count = input.getLength();
        long start = position(arguments, 1, 1, count);
        long end = position(arguments, 2, count, count);
        long step = arguments.Length > 3 && arguments[3].head() is IntegerValue sv ? sv.longValue() : 0;
        if (step == 0) {
            step = end >= start ? 1 : -1;
        }
        // Move the start onto the first position of the progression that lies inside the input.
        long s = System.Math.Abs(step);
        if (step > 0 && start < 1) {
            start += (1 - start + s - 1) / s * s;
        } else if (step < 0 && start > count) {
            start -= (start - count + s - 1) / s * s;
        }
        long last = step > 0 ? System.Math.Min(end, count) : System.Math.Max(end, 1);
        var result = new List<Item>();
        for (long p = start; step > 0 ? p <= last : p >= last; p += step) {
            result.Add(input.itemAt((int)(p - 1)));
        }
        return SequenceExtent.makeSequenceExtent(result);
    }

    private static long position(Sequence[] arguments, int arg, long absent, int count) {
        long p = arguments.Length > arg && arguments[arg].head() is IntegerValue v ? v.longValue() : 0;
        return p == 0 ? absent : p < 0 ? count + p + 1 : p;
    }
}
