/*
 * Returns the current date and time from DateTimeValue.now, ignoring any arguments.
 */
using Saxon.Hej.value;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.functions;

namespace Saxon.Eej.functions.extfn
{
    public class TimestampFn : SystemFunction {
        public override DateTimeValue call(XPathContext context, Sequence[] arguments)  {
            return DateTimeValue.now();
        }
    }
}
