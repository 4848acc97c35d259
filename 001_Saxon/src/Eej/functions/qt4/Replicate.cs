using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>fn:replicate($input, $count): the input sequence repeated $count times.</summary>
public class Replicate : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        GroundedValue input = arguments[0].materialize();
        long count = ((IntegerValue)arguments[1].head()).longValue();
        var result = new List<Item>();
        // An empty input stops the loop at once, so a huge count costs nothing. A zero or negative
        // count gives an empty result.
        for (long n = 0; n < count && input.getLength() > 0; n++) {
            result.AddRange(input.asIterable());
        }
        return SequenceExtent.makeSequenceExtent(result);
    }
}
