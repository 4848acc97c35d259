using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;

namespace Saxon.Eej.ee.stream.feed;

/**
 * An <code>BufferingForEachExpressionFeed</code> class evaluates an expression<code>for-each(E1,E2)' in non-streaming  mode,
 * given a streamed input for E1. The input is read in full and appended to a stack in the dynamic context,
 * so that any references to the context item ("." or empty path expression) are evaluated non-streamingly
 * and this is regarded as "motionless". When the events are closed, the action expression
 * is evaluated in the usual way, calling an Outputter for the results.
 *
 * <p>The <code>BufferingForEachExpressionFeed</code> class implements the <code>Outputter</code> interface so
 * it can be written to as the pseudo-destination for a <code>Preconditioner</code>.</p>
 */

public class BufferingForEachExpressionFeed : ItemFeed {

    internal Expression action;
    internal XPathContext localContext;


    private readonly IList<Item> inputValue = new List<Item>(4);


    /**
     * Create a BufferingForEachExpressionFeed
      */

    public BufferingForEachExpressionFeed(ForEach expr, ItemFeed result, XPathContext context) 
            : base(expr, result, context) {
        action = expr.getActionExpression();
        localContext = context;
    }

    /**
     * Process one item appended to the sequence
     */

    public override void append(Item item) {
        inputValue.Add(item);
    }


    // The basic append implementation stores the value in inputValue

    /**
     * Notify the non-streaming part of the evaluation that the result is available
     */

    public override void close() {
        XPathContext c2 = localContext.newMinorContext();
        // The buffered items become the focus, so the action runs once per item with correct
        // position and last().
        c2.trackFocus(new ListIterator.Of<Item>(inputValue));
        // The action is evaluated in the context established by c2 for each item, and the results
        // are concatenated in input order.
        SequenceIterator iter = new ContextMappingIterator(c1 => action.iterate(c1), c2);
        Outputter res = getNextOutputter();
        processItems(iter, res);
        res.close();
    }

}
