/*
 * Builds a new function item that applies, in order, each function in the sequence given as the
 * first argument. The lambda captures the outer arguments and reads the function sequence again on
 * every call.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Implement the saxon:compose() function
    /// </summary>
    public class Compose: SystemFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments) {
            // The first function gets the call's argument, and each later one gets the previous
            // result. For example, composing (f, g) and applying the result to x gives g(f(x)). An
            // empty sequence returns the input unchanged.
            CallableDelegate.Lambda lambda = (XPathContext cxt, Sequence[] args) => {
                SequenceIterator functions = arguments[0].iterate();
                Item next;
                Sequence current = args[0];
                while ((next = functions.next()) != null) {
                    current = ((FunctionItem)next).call(cxt, new Sequence[] { current });
                }
                return current;
            };

            return new CallableFunction(lambda,
                                          new SpecificFunctionType(
                                                new SequenceType[]{SequenceType.ANY_SEQUENCE, SequenceType.ANY_SEQUENCE}));
        }


    }

}
