/*
 * Builds a text, attribute, comment or processing-instruction node from the string values of the
 * items streamed into it. For a text node without disable-output-escaping, each item or string
 * fragment is written at once as characters. In every other case the string values are
 * concatenated into a buffer, and the node is written as a single event on close, after which the
 * buffer is cleared and downstream is closed. Outputter errors go to dynamicError, which marks the
 * feed failed, so later appends and close do nothing.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejava.lang;
namespace Saxon.Eej.ee.stream.feed;
public class SimpleNodeConstructorFeed : ItemFeed {

    /// <summary>
    /// Holds the concatenated string values with no separators: appending "a" then "b" to a comment
    /// constructor gives one comment "ab".
    /// </summary>
    private UnicodeBuilder buffer = new UnicodeBuilder();
    private readonly bool disableOutputEscaping;
    /// <summary>
    /// True only for a text constructor without disable-output-escaping, whose values can go
    /// straight to characters() without buffering.
    /// </summary>
    private bool isSimpleText = false;

    /**
     * Create an ItemFeed
     *
     * @param expr    for example, a call to fn:string-join, which we are bypassing
     * @param result  the ItemFeed that will receive the delivered selected items, which is constructed
     *                with this expression in context
     * @param context the XPath dynamic context
     * @throws net.sf.saxon.trans.XPathException if a dynamic error occurs
     */

    public SimpleNodeConstructorFeed(Expression expr, ItemFeed result, XPathContext context)
        : base(expr, result, context) {
        // Only a ValueOf can ask for disable-output-escaping; such text is buffered, so the flag
        // is set on one characters event at close.
        disableOutputEscaping = expr is ValueOf && ((ValueOf) expr).isDisableOutputEscaping();
        if (((SimpleNodeConstructor) getExpression()).getItemType().getPrimitiveType() == Type.TEXT && !disableOutputEscaping) {
            isSimpleText = true;
        }
    }

    public override void append(Item item) {
        if (!hasFailed()) {
            if (isSimpleText) {
                try {
                    getNextOutputter().characters(item.getUnicodeStringValue(), Loc.NONE, 0);
                } catch (XPathException err) {
                    dynamicError(err);
                }
            }
            else {
                buffer.accept(item.getUnicodeStringValue());
            }
        }
    }

    public override UniStringConsumer getStringReceiver(bool asTextNode, Location loc) {
        if (isSimpleText) {
            // we are now emulating a push rule for text values, it makes no sense to bring these back together again
            // into a single string so we just pass the fragments on
            return new TextFragmentConsumer(this, loc);
        }
        else {
            return base.getStringReceiver(asTextNode, loc);
        }
    }

    /**
     * End of input
     */
    public override void close() {
        if (!hasFailed()) {
            SimpleNodeConstructor inst = (SimpleNodeConstructor) getExpression();
            int kind = inst.getItemType().getPrimitiveType();
            // kind is the primitive type of the constructor's item type; any kind other than the
            // four handled here is rejected.
            switch (kind) {
                case Type.ATTRIBUTE:
                    try {
                        // The attribute name is evaluated now, at close, and the value is written
                        // as untypedAtomic.
                        getNextOutputter().attribute(
                            inst.evaluateNodeName(getContext()), BuiltInAtomicType.UNTYPED_ATOMIC,
                            buffer.ToString(), Loc.NONE, 0);
                    }
                    catch (XPathException err) {
                        dynamicError(err);
                    }
                    break;
                case Type.TEXT:
                    // Simple text was already written in append, so only the
                    // disable-output-escaping case is written here.
                    if (!isSimpleText) {
                        try {
                            int properties = disableOutputEscaping ? ReceiverOption.DISABLE_ESCAPING : 0;
                            getNextOutputter().characters(buffer.toUnicodeString(), Loc.NONE, properties);
                        }
                        catch (XPathException err) {
                            dynamicError(err);
                        }
                    }
                    break;
                case Type.COMMENT:
                    try {
                        getNextOutputter().comment(buffer.toUnicodeString(), Loc.NONE, 0);
                    }
                    catch (XPathException err) {
                        dynamicError(err);
                    }
                    break;
                case Type.PROCESSING_INSTRUCTION:
                    try {
                        // Only the local part of the evaluated name is used as the target.
                        getNextOutputter().processingInstruction(
                            inst.evaluateNodeName(getContext()).getLocalPart(),
                            buffer.toUnicodeString(), Loc.NONE, 0);
                    }
                    catch (XPathException err) {
                        dynamicError(err);
                    }
                    break;
                default:
                    throw new IllegalArgumentException("Unknown node kind " + kind);
            }
            // Clearing lets the buffer be reused; base.close then does not close downstream if an
            // error above marked the feed failed.
            buffer.clear();
            base.close();
        }
    }

    private class TextFragmentConsumer : AbstractUniStringConsumer {
        private readonly SimpleNodeConstructorFeed feed;
        Location loc;

        public TextFragmentConsumer(SimpleNodeConstructorFeed feed, Location loc) {
            this.feed = feed;
            this.loc = loc;
        }

        /// <summary>
        /// Each fragment is written at once with the location captured at creation. A write failure
        /// goes to the owning feed's dynamicError, and the method returns itself so calls can be
        /// chained.
        /// </summary>
        public override UniStringConsumer accept(UnicodeString chars) {
            try {
                feed.getNextOutputter().characters(chars, loc, 0);
            }
            catch (XPathException err) {
                feed.dynamicError(err);
            }
            return this;
        }
    }
}
