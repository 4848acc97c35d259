using Saxon.Hej.expr;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Eej.ee.stream.adjunct;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;


/**
 * An ItemFeed is a push-mode sequence of items. Events are passed to the feed as method calls: the
 * final destination for the events may be a query expression, or it may be a transformation.
 */
namespace Saxon.Eej.ee.stream.feed;
/// <summary>
/// Base of all push feeds. It keeps the creating expression and the context, and a failed flag that
/// stops a feed once an error has passed through it.
/// </summary>
public abstract class ItemFeed : ProxyOutputter {

    private Terminator terminator;
    private Expression expression;
    private readonly XPathContext context;
    private bool failed = false;

    public abstract override void append(Item item);

    /**
     * Create an ItemFeed
     *
     * @param result  the ItemFeed that will receive the delivered selected items
     * @param context the XPath dynamic context
     * @throws net.sf.saxon.trans.XPathException if a dynamic error occurs
     */

    public ItemFeed(ItemFeed result, XPathContext context)
        : base(result) {
        this.context = context;
    }

    /**
     * Create an ItemFeed
     *
     * @param inst    the ItemFeed that will receive the delivered selected items
     * @param context the XPath dynamic context
     * @throws net.sf.saxon.trans.XPathException if a dynamic error occurs
     */

    public ItemFeed(Expression exp, ItemFeed result, XPathContext context)
        : base(result) {

        expression = exp;
        this.context = context;
    }

    /**
     * Create an ItemFeed
     *
     * @param result                 the ItemFeed that will receive the delivered selected items
     * @param context                the XPath dynamic context
     * @param thisIsAnExceptionalCase argument present so compiler knows to call this constructor explicitly.
     * @throws XPathException if a dynamic error occurs
     */

    public ItemFeed(Outputter result, XPathContext context, bool thisIsAnExceptionalCase) : base(result) {
        this.context = context;
    }

    /**
     * Utility method to evaluate a sequence and push its items to an Outputter
     *
     * @param iter   the sequence to be evaluated
     * @param result the place where the result sequence is to be written
     */

    public static void processItems(SequenceIterator iter, Outputter result) {
        try {
            // Items are pushed one by one as the iterator yields them. Errors come back wrapped in
            // an unchecked exception and are unwrapped here.
            SequenceTool.supply(iter, new ItemConsumer<Item>(((Receiver) result).append));
        }
        catch (UncheckedXPathException wrapped) {
            XPathException err = wrapped.getXPathException();
            // A request to stop parsing is control flow, not an error, so it always propagates
            // instead of reaching try/catch.
            if (err is QuitParsingException) {
                throw err;
            }
            else if (result is ItemFeed) {
                ((ItemFeed) result).dynamicError(err);
            }
            else {
                throw err;
            }
        }
    }

    /**
     * Set the expression that is creating the ItemFeed
     *
     * @param exp the expression that is producing the results fed to the ItemFeed
     */
    public void setExpression(Expression exp) {
        expression = exp;
    }

    /**
     * Get the expression that is creating this feed
     *
     * @return the expression that is producing the results fed to the ItemFeed
     */
    public Expression getExpression() {
        return expression;
    }

    /**
     * Set the terminator, which provides a mechanism the caller is always the one that decides when to stop sending
     * events.
     *
     * @param terminator the terminator
     */
    public void setTerminator(Terminator terminator) {
        this.terminator = terminator;
    }

    /**
     * Report that this pipeline is known to have failed. This typically happens when a dynamic error is
     * reported by a downstream consumer (a sink) that is evaluating the pipeline. In that case it doesn't make
     * sense to continue delivering events: they will be ignored, and we should not get back here a second time
     * reporting the same failure.
     */

    public virtual void setHasFailed() {
        failed = true;
    }

    public Terminator getTerminator() {
        return terminator;
    }

    /**
     * Get the ItemFeed that will receive the result of posting items to this ItemFeed
     *
     * @return the consumer of the results
     */
    public virtual ItemFeed getResultFeed() {
        return (ItemFeed) getNextOutputter();
    }

    public XPathContext getContext() {
        return context;
    }

    /**
     * Indicate that a new document or element node is about to be read (typically one returned as the result
     * of evaluating an expression). The node becomes the current node.
     *
     * @param terminator we always create a new terminator for the node we're about to read:
     *                   the terminator identifies all pipelines reading the events of that node.
     * @throws net.sf.saxon.trans.XPathException if an error occurs
     */
    public virtual void open(Terminator terminator) {
        this.terminator = terminator;
        getResultFeed().open(terminator);
    }

    /**
     * Consume a node from the input (that is, deliver its events)
     *
     * @param node the node to be consumed
     * @return the Receiver that wants to see the content of the node, or null
     * @throws net.sf.saxon.trans.XPathException if the expression does not choose a single node, or if the node
     *                                           chosen is in a different document.
     */
    /*@Nullable*/
    public virtual Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
        // default treatment: simply append the node as an item
        append(node);
        return null;
    }

    public override void append(Item item, Location locationId, int properties) {
        append(item);
    }

    /**
     * Notify the end of a parent node selected by the rules of this ItemFeed
     *
     * @throws net.sf.saxon.trans.XPathException if an error occurs
     */
    public virtual void endSelectedParentNode(Location locationId) {
        /*noop*/
    }

    /**
     * End of input
     */
    public override void close() {
        // A failed pipeline is not closed onward, so partial results are never flushed.
        if (!hasFailed()) {
            try {
                getNextOutputter().close();
            }
            catch (XPathException err) {
                if (expression != null) {
                    throw err.maybeWithLocation(expression.getLocation());
                }
                else {
                    throw;
                }
            }
        }
    }

    /**
     * Report a dynamic error to the expression that consumes this ItemFeed
     *
     * @param error the exception to be reported: possibly including location information
     */

    public virtual void dynamicError(XPathException error) {
        // Marked first, so events arriving while the error is being routed are ignored.
        setHasFailed();
        if (expression != null) {
            error.maybeSetLocation(expression.getLocation());
        }
        // Walks the downstream chain and marks each feed as failed until the nearest try/catch
        // feed takes the error. With no try/catch feed the error is thrown from the end of the
        // chain.
        ItemFeed dest = getResultFeed();
        while (true) {
            if (dest is TryCatchAdjunct.TryCatchFeed) {
                // caught by the innermost enclosing xsl:try
                dest.dynamicError(error);
                break;
            }
            else {
                dest.setHasFailed();
                Outputter next = dest.getNextOutputter();
                if (next is ItemFeed) {
                    dest = (ItemFeed) next;
                }
                else {
                    // A validation error escaping all try/catch feeds is rethrown as an ordinary
                    // dynamic error that keeps the same error code.
                    if (error is ValidationException) {
                        // convert it to a dynamic error
                        XPathException err = new XPathException(error);
                        err.setErrorCodeQName(error.getErrorCodeQName());
                        throw err;
                    }
                    else {
                        throw error;
                    }
                }
            }
        }

    }

    /**
     * Ask whether this feed has already failed and will ignore events if they are posted to
     * it any further.
     *
     * @return true if this feed has failed
     */
    public bool hasFailed() {
        return failed;
    }
}
