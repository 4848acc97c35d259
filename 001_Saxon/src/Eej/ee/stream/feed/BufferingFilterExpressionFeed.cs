using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.tree.iter;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed;

/**
 * An <code>BufferingFilterExpressionFeed</code> class evaluates an expression E1[E2] in non-streaming  mode,
 * given a streamed input for E1. The input is read in full and appended to a stack in the dynamic context,
 * so that any references to the context item ("." or empty path expression) are evaluated non-streamingly
 * and this is regarded as "motionless". When the events are closed, the filter predicate is evaluated
 * in the usual way, calling an Outputter for the results.
 *
 * <p>The <code>BufferingFilterExpressionFeed</code> class implements the <code>Outputter</code> interface so
 * it can be written to as the pseudo-destination for a <code>Preconditioner</code>.</p>
 */

public class BufferingFilterExpressionFeed : ItemFeed {

    internal Expression filter;
    internal XPathContext localContext;


    private readonly IList<Item> inputValue = new List<Item>(4);


    /**
     * Create a BufferingFilterExpressionFeed
      */

    public BufferingFilterExpressionFeed(Expression expr, ItemFeed result, XPathContext context) 
            : base(expr, result, context) {
        filter = ((FilterExpression) expr).getActionExpression();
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
        // The whole input is materialised here, so the predicate can use positional or last()
        // logic over the complete sequence.
        Sequence input = SequenceExtent.makeSequenceExtent(inputValue);
        XPathContext c2 = localContext.newMinorContext();
        // trackFocus makes each input item the context item while the predicate is evaluated.
        SequenceIterator iter = new FilterIterator(c2.trackFocus(input.iterate()), filter, c2);
        Outputter res = getNextOutputter();
        processItems(iter, res);
        res.close();
    }

}
