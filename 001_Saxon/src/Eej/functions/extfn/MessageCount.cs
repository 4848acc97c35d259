/*
 * Reports how many messages the XSLT controller has counted, either for one error-code QName or,
 * when the argument is empty, as the total across all codes. Under a controller that is not an
 * XsltController, the result is always zero.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    public class MessageCount : SystemFunction
    {
        public override IntegerValue call(XPathContext context, Sequence[] arguments)
        {
            var controller = context.getController();
            if (!(controller is XsltController))
            {
                return Int64Value.ZERO;
            }

            IDictionary<StructuredQName, int> counters = ((XsltController) context.getController()).getMessageCounters();
            QNameValue errorCode = (QNameValue)arguments[0].head();
            if (errorCode == null)
            {
                // return the total of all counters
                long total = 0L;
                foreach (int i in counters.Values)
                {
                    // The per-code counts are ints, but they are summed into a long.
                    total += i;
                }
                return new Int64Value(total);
            }
            else
            {
                // A code with no counter entry gives zero.
                return new Int64Value((long)Saxon.Impl.Helpers.MapUtils.GetOrDefault(counters, errorCode.getStructuredQName(), 0));
            }
        }
    }
}
