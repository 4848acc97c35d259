using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.feed;

/**
 * A CallableFeed is used to perform a call to a templated function whose result is to be supplied
 * to a filter expression, consuming nodes delivered in the context item. The called function is not
 * able to consume nodes itself, because once it starts executing they are no longer directly accessible.
 */

public class CallableFeed : ItemFeed {

    internal Callable function;
    internal Expression[] arguments;
    /// <summary>
    /// Set after the first call so that a second streamed item can be detected and reported as an
    /// error.
    /// </summary>
    internal bool done = false;
    // to avoid duplicate errors being reported

    public CallableFeed(Callable function, ItemFeed result, XPathContext context, Expression[] arguments) 
        : base(result, context) 
    {
        this.function = function;
        this.arguments = arguments;
    }

    /**
     * Process one item appended to the sequence.
     */

    public override void append(Item item) {
        if (!hasFailed()) {
            if (done) {
                // There are two conditions under which we can get here. If getSweep() is mistaken about the function being consuming,
                // and the function has more than one streaming argument; or if the data item supplied to a consuming filter
                // expression such as $doc//x[f()] actually selects more than one item. In the latter case we probably should have
                // detected it and failed with FODC0006 when the singleton argument was evaluated.
                string message = "A sequence of more than one item must not be supplied as the streaming argument";
                if (function is FunctionItem) {
                    StructuredQName name = ((FunctionItem) function).getFunctionName();
                    if (name != null) {
                        message += " of function " + name.getDisplayName();
                    }
                }
                // XPTY0004 is raised when more than one item is supplied to the streaming
                // argument.
                throw new XPathException(message, "XPTY0004", getExpression()==null ? Loc.NONE : getExpression().getLocation());
            }
            doCall(item);
            done = true;
        }
    }

    
    public override void close() {
        if (!hasFailed()) {
            if (!done) {
                // With no streamed item, the function is still called once, with an empty sequence
                // for the consuming arguments.
                doCall(null);
            }
            base.close();
        }
    }

    private void doCall(Item item) {
        Sequence[] args = SequenceTool.makeSequenceArray(arguments.Length);
        int n = 0;
        foreach (Expression ex in arguments) {
            // Every consuming argument receives the same streamed item; the other arguments are
            // evaluated lazily from the context.
            if (Streamability.getSweep(ex) == Sweep.CONSUMING) {
                args[n++] = SequenceTool.itemOrEmpty(item);
            } else {
                args[n++] = new LazySequence(ex.iterate(getContext()));
            }
        }
        Sequence res;
        try {
            res = function.call(getContext(), args);
        } catch (XPathException err) {
            // The error is routed through dynamicError, so the caller sees failure through
            // hasFailed rather than an exception.
            dynamicError(err);
            return;
        }

        processItems(res.iterate(), getNextOutputter());
        
    }
}
