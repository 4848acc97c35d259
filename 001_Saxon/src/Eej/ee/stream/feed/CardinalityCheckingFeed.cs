/*
 * Checks, while events stream through, that the number of top-level items matches a required
 * cardinality, and passes everything on unchanged. Items arriving through append or
 * startSelectedParentNode count as one each, and so does every node event at nesting depth zero. A
 * second item is reported as soon as it arrives if many are not allowed, while an empty sequence
 * can only be reported in close, once the count is final. Errors go through dynamicError, and
 * after a failure most events are no longer forwarded.
 */
using Saxon.Eej.ee.stream.om;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.@event;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.feed;

/**
 * A CardinalityChecker in streaming mode checks the number of events passed to it, and
 * throws an exception if there are two many or too few. (This class is also used to handle
 * the checks for static type assertions and the xsl:sequence instruction.)
 */

public class CardinalityCheckingFeed : ItemFeed {

    /// <summary>
    /// Nesting depth of open documents and elements; only events seen at depth 0 start a new
    /// top-level item.
    /// </summary>
    private int level = 0;
    /// <summary>
    /// Grows only while it is at most 2, so it stops at 3: items one, two and three give 1, 2 and
    /// 3, and a fourth leaves it at 3. The values 0, 1 and 2 are all the checks need, and each
    /// error can fire only once.
    /// </summary>
    private int count = 0;
    private readonly int requiredCardinality;
    private readonly RoleDiagnostic role;


    public CardinalityCheckingFeed(Expression checker, ItemFeed result, XPathContext context) : base(checker, result, context) {
        if (checker is CardinalityChecker) {
            requiredCardinality = ((CardinalityChecker) checker).getRequiredCardinality();
            role = ((CardinalityChecker) checker).getRoleLocator();
        } else if (checker.isCallOn(typeof(TreatFn))) {
            TreatFn fn = (TreatFn) ((SystemFunctionCall) checker).getTargetFunction();
            requiredCardinality = fn.getRequiredCardinality();
            role = fn.makeRoleDiagnostic();
        } else {
            throw new IllegalArgumentException();
        }
    }

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
        if (!hasFailed()) {
            checkCount();
            // A selected parent node counts as one item before its events are handed to the result
            // feed; after a failure null is returned and nothing is forwarded.
            return getResultFeed().startSelectedParentNode(node, locationId);
        }
        return null;
    }
    
    public override void endSelectedParentNode(Location locationId) {
        if (!hasFailed()) {
            getResultFeed().endSelectedParentNode(locationId);
        }
    }

	/**
	 * Process one item appended to the sequence. If the item is a node node,
     * just increment a count (the document has already been checked when the
     * document node appeared in the event stream).
	 */

	public override void append(Item item) {
        if (!hasFailed()) {
            checkCount();
            getNextOutputter().append(item);
        }
    }

    /// <summary>
    /// Does nothing once the feed has failed, so no further errors follow the first.
    /// </summary>
    private void checkCount() {
        if (!hasFailed()) {
            if (count <= 2) {
                count++;
            }
            // A cardinality of ALLOWS_ZERO permits only the empty sequence, so the very first item
            // is an error.
            if (count == 1 && requiredCardinality == StaticProperty.ALLOWS_ZERO) {
                typeError("The only value allowed for the " + role.getMessage() + " is an empty sequence", role.getErrorCode());
            } else if (count == 2 && !Cardinality.allowsMany(requiredCardinality)) {
                typeError("A sequence of more than one item is not allowed as the " + role.getMessage(), role.getErrorCode());
            }
        }
    }

	/**
	 * Notify the end of the event stream
	 */

	public override void close() {
        if (!hasFailed()) {
            // Emptiness can only be judged here, after the last event; the return skips closing
            // the next outputter.
            if (count == 0 && !Cardinality.allowsZero(requiredCardinality)) {
                typeError("An empty sequence is not allowed as the " + role.getMessage(), role.getErrorCode());
                return;
            }
            getNextOutputter().close();
        }
    }

	private void typeError(string message, string errorCode) {
        XPathException e = new XPathException(message, errorCode, getExpression().getLocation());
        // Only a CardinalityChecker marks the error as a type error; the treat function case
        // leaves it unmarked.
        e.setIsTypeError(getExpression() is CardinalityChecker);
        dynamicError(e);
    }

    // Implement the Receiver interface

    public override void startDocument(int properties) {
        // The post-increment compares the depth before entering, so only an outermost document is
        // counted and nested starts are not.
        if (level++ == 0) {
            checkCount();
        }
        base.startDocument(properties);
    }

    public override void startElement(NodeName elemName, SchemaType type, Location location, int properties) {
        if (!hasFailed()) {
            if (level++ == 0) {
                checkCount();
            }
            base.startElement(elemName, type, location, properties);
        }
    }

    public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
        if (!hasFailed()) {
            if (level++ == 0) {
                checkCount();
            }
            base.startElement(elemName, type, attributes, namespaces, location, properties);
        }
    }

    public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties) {
        if (!hasFailed()) {
            // Namespace and attribute events do not change the level; at depth zero each counts
            // as one item.
            if (level == 0) {
                checkCount();
            }
            base.@namespace(prefix, namespaceUri, properties);
        }
    }

    public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties) {
        if (!hasFailed()) {
            if (level == 0) {
                checkCount();
            }
            base.attribute(attName, typeCode, value, location, properties);
        }
    }

    public override void endElement() {
        if (!hasFailed()) {
            // Leaving an element lowers the depth, so the next event back at depth 0 counts as a
            // new item.
            level--;
            base.endElement();
        }
    }

    public override void endDocument() {
        level--;
        base.endDocument();
    }

    /// <summary>
    /// Text, comments and processing instructions count as items only at depth 0; inside an element
    /// they are content.
    /// </summary>
    public override void characters(UnicodeString chars, Location locationId, int properties) {
        if (level == 0) {
            checkCount();
        }
        base.characters(chars, locationId, properties);
    }

    public override void processingInstruction(string target, UnicodeString data, Location locationId, int properties) {
        if (level == 0) {
            checkCount();
        }
        base.processingInstruction(target, data, locationId, properties);
    }

    public override void comment(UnicodeString chars, Location locationId, int properties) {
        if (level == 0) {
            checkCount();
        }
        base.comment(chars, locationId, properties);
    }

}
