/*
 * Implements saxon:stream as a compile-time marker. The call is wrapped so that optimizing it
 * switches the visitor into streaming mode, and the optimized form replaces the call with the
 * optimizer's streamed version of its argument. If the argument cannot be streamed, the plain
 * argument is used when streaming fallback is enabled; otherwise a static error is raised. A
 * dynamic call always fails.
 */
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.extfn {
/**
 * The saxon:stream function
 */
public class StreamFn : SystemFunction
{

    public override Expression makeFunctionCall(params Expression[] arguments)
    {
        return new StreamFnInner(this, this, arguments);

    }

    public override Expression makeOptimizedFunctionCall(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments)
    {
        // A null result means the optimizer found no streamable form for the argument.
        Expression exp = visitor.getConfiguration().obtainOptimizer().optimizeSaxonStreamFunction(visitor, contextInfo, arguments[0]);
        if (exp == null) {
            if (visitor.getConfiguration().getBooleanProperty(Feature<bool>.STREAMING_FALLBACK)) {
                // fall back to non-streaming evaluation
                return arguments[0];
            } else {
                throw new XPathException("The argument to saxon:stream() has the wrong form for streaming to be possible", "XTSE3430");
            }
        }

        // When the optimizer hands back a call on saxon:stream itself, only its argument is kept,
        // so no call to this function remains at run time.
        if (exp.isCallOn(typeof(StreamFn))) {
            return ((SystemFunctionCall)exp).getArg(0);
        }

        return exp;
    }

    private class StreamFnInner : SystemFunctionCall {
        private readonly StreamFn outerInstance;
        public StreamFnInner(StreamFn outerInstance, StreamFn arg1, Expression[] arg2) : base(arg1, arg2) {
            this.outerInstance = outerInstance;
        }

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType) {
            // The flag is set before the base optimization so that the argument is optimized for
            // streaming.
            visitor.setOptimizeForStreaming(true);
            return base.optimize(visitor, contextItemType);
        }
    }


    public override Sequence call(XPathContext context, Sequence[] arguments)
    {
        throw new XPathException("The function saxon:stream() cannot be called dynamically");
    }

}


}
