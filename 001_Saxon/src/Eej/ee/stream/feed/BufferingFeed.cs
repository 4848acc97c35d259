using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed;

/**
 * An <code>BufferingFeed</code> class receives a stream of events which can contain
 * any sequence of items, and appends them to the non-streaming part of the query context.
 * The execution of the contained expression then takes place (not in streaming mode) at the
 * time the events are closed. The this feed uses the standard Outputter
 * interface for receiving events.
 */

public class BufferingFeed : ItemFeed {

    private IList<Item> inputValue = new List<Item>(4);


    /**
     * Create a BufferingFeed
      */

    public BufferingFeed(Expression expr, ItemFeed result, XPathContext context) : base(expr, result, context) {
    }

    /**
     * Process one item appended to the sequence.
     */

    public override void append(Item item) {
        inputValue.Add(item);
        // The warning is reported once, when a second item arrives, since a single item implies no
        // real buffering.
        if (inputValue.Count == 2) {
            getContext().getController().getErrorReporter().report(
                    new XmlProcessingIncident("Execution of " + getExpression().toShortString() + " is not fully streamed", "SXST0067", getExpression().getLocation()).asWarning());
        }
    }


    // The basic append implementation stores the value

    /**
     * Notify the non-streaming part of the evaluation that the result is available
     */

    public override void close() {
        ((XPathContextMinor) getContext()).makeStackFrameMutable();
        // The buffered input is exposed as a dynamic value on the stack frame, where the contained
        // expression reads it.
        getContext().getStackFrame().pushDynamicValue(SequenceExtent.makeSequenceExtent(inputValue));
        // The list is replaced rather than cleared because the extent built above may still refer
        // to it.
        inputValue = new List<Item>(4);
        SequenceIterator iter = getExpression().iterate(getContext());
        Outputter result = getNextOutputter();
        try
        {
            Item item;
            while ((item = iter.next()) != null)
            {
                result.append(item);
            }
        }
        catch (UncheckedXPathException e)
        {
            // Unchecked exceptions from the iterator are turned back into the checked
            // XPathException they wrap.
            throw e.getXPathException();
        }
        result.close();
    }

}
