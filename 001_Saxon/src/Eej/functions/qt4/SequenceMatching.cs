using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4;

/// <summary>
/// Base of fn:contains-subsequence, fn:starts-with-subsequence and fn:ends-with-subsequence: items
/// are matched pairwise by the compare function, fn:deep-equal#2 if none is given (or it is empty).
/// </summary>
public abstract class SequenceMatching : SystemFunction {
    public override Sequence call(XPathContext context, Sequence[] arguments) {
        var input = arguments[0].materialize().asIterable().ToList();
        var sub = arguments[1].materialize().asIterable().ToList();
        FunctionItem compare = arguments.Length > 2 ? (FunctionItem)arguments[2].head() : null;
        if (compare == null) {
            var deepEqual = getDetails().functionSet.makeFunction("deep-equal", 2);
            deepEqual.setRetainedStaticContext(getRetainedStaticContext());
            compare = deepEqual;
        }
        bool matchesAt(int start) {
            for (int i = 0; i < sub.Count; i++) {
                var r = (BooleanValue)dynamicCall(compare, context, new Sequence[]{input[start + i], sub[i]}).head();
                if (r == null || !r.getBooleanValue()) {
                    return false;
                }
            }
            return true;
        }
        return BooleanValue.get(sub.Count <= input.Count && startPositions(input.Count - sub.Count).Any(matchesAt));
    }

    /// <summary>The positions (0-based) in the input at which the subsequence may start, given the last possible one.</summary>
    protected abstract IEnumerable<int> startPositions(int last);

    public class ContainsSequence : SequenceMatching {
        protected override IEnumerable<int> startPositions(int last) => Enumerable.Range(0, last + 1);
    }

    public class StartsWithSequence : SequenceMatching {
        protected override IEnumerable<int> startPositions(int last) => new[]{0};
    }

    public class EndsWithSequence : SequenceMatching {
        protected override IEnumerable<int> startPositions(int last) => new[]{last};
    }
}
