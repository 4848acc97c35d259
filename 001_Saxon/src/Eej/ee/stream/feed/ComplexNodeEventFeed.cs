using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.@event;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.feed;

/**
 * An {@code ComplexNodeEventFeed} is a low-level code where the mega-feed
 * has generated a sequence of events corresponding to a node: startElement,
 * attribute, namespace, other child elements, endElement. This class allows
 * the contents to be processed as a unit, with a call on {@link #open(Terminator)}
 * when the startElement is seen, and {@link #close()} when the endElement is seen.
*/

public abstract class ComplexNodeEventFeed : ItemFeed {

    // Receiver option passed with the separator written between adjacent atomic values
    private const int SEPARATOR_OPTION = 1 << 20;

    /// <summary>
    /// Guards against repeated open calls; processLeft runs only once per open and close pair.
    /// </summary>
    private bool opened = false;
    /// <summary>
    /// True when the last item written was atomic, so the next atomic value needs a separating
    /// space.
    /// </summary>
    private bool previousAtomic;
    protected internal Outputter next;


    protected internal abstract void processLeft(XPathContext context);

    protected internal abstract void processRight(XPathContext context);


    public ComplexNodeEventFeed(Expression exp, ItemFeed parentExpressionFeed, XPathContext context) 
        : base(exp, parentExpressionFeed, context) {
        // Events go directly to the parent feed, which also serves as the outputter.
        next = parentExpressionFeed;
    }

    /**
     * Hook to allow the derived class to do its processing of the part of the stream
     * before the child nodes
     */

    
    public override void open(Terminator terminator) {
        if (!opened) {
            base.open(terminator);
            try {
                processLeft(getContext());
            } catch (XPathException e) {
                dynamicError(e);
            }
            // opened is set even if processLeft failed, though later appends and close still do
            // nothing after a failure.
            opened = true;
        }
    }


    /**
     * Process a fleeting subtree node which appears as the target of an attribute, comment,
     * PI, or text node instruction (or xsl:copy/xsl:copy.of). The general approach at present
     * is to relabel the subtree events as if they were child nodes, so that they can be consumed
     * directly by the downstream attribute(), comment(), PI(), or char() event, rather than being
     * wrapped in a new document. This is in some respects consistent with the way they are handled
     * by the tree builder, which makes no copies, but it may be inconsistent with the constructor
     * instruction semantics.
     */

    public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
        // Returning null means no gatherer is offered for a streamed parent node.
        return null;
    }

    /**
     * Process one item appended to the sequence.
     */


    public override void append(Item item) {
        // Fleeting streamed nodes are rejected before the open and failure checks, so this error
        // is thrown even when the feed is closed.
        if (item is FleetingParentNode) {
            throw new XPathException("Internal streaming error: streamed node cannot be used directly to construct output node", "SXST0067", getExpression().getLocation());
        }

        if (opened && !hasFailed()) {
            try {
                Outputter receiver = next;
                if (item is NodeInfo) {
                    // We don't make a copy of the node. Instead, we allow the downstream attribute(), comment(), or PI event
                    // to consume the subtree event stream directly, as if it had come from a tree.
                    // A consequence of this is that the node being copied can't have namespace undeclarations
                    // on its children, which is guaranteed by the streamability analysis, but also that
                    // the subtree will appear to have a document node as its parent.

                    NodeInfo node = (NodeInfo) item;
                    // Attributes cannot be copied as a subtree into content, so they are emitted
                    // as a single attribute event instead.
                    if (node.getNodeKind() == Type.ATTRIBUTE) {
                        receiver.attribute(NameOfNode.makeName(node),
                                           (SimpleType) node.getSchemaType(),
                                           node.getStringValue(),
                                           getExpression().getLocation(),
                                           0);
                    } else {
                        ((NodeInfo) item).copy(receiver, CopyOptions.TYPE_ANNOTATIONS | CopyOptions.ALL_NAMESPACES, getExpression().getLocation());
                    }
                    previousAtomic = false;
                } else if (item is AtomicValue) {
                    if (previousAtomic) {
                        // Adjacent atomic values are separated by one space, so the values 1 and 2
                        // produce the text "1 2".
                        receiver.characters(StringConstants.SINGLE_SPACE, Loc.NONE, SEPARATOR_OPTION);
                        // We rely on the serializer to perform the space separation logic
                    }
                    receiver.characters(item.getUnicodeStringValue(), getExpression().getLocation(), ReceiverOption.NONE);
                    previousAtomic = true;
                } else if (item is ArrayItem) {
                    // Array members are flattened and each item is appended in turn, so nested
                    // atomics follow the same spacing rule.
                    foreach (GroundedValue gv in ((ArrayItem) item).members()) {
                        foreach (Item it in gv.asIterable()) {
                            append(it);
                        }
                    }
                } else {
                    // Function and map items have no representation in node content and raise
                    // XTDE0450.
                    throw new XPathException("Cannot write a function item to the content of an XDM tree", "XTDE0450");
                }
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
    }

    public override void endSelectedParentNode(Location locationId) {
        // No-op
    }

    /**
     * Hook to allow the derived class to do its processing of the part of the stream after the child elements
     */

    public override void close() {
        if (opened && !hasFailed()) {
            try {
                // processRight runs before base.close so the closing part of the output comes
                // before downstream close.
                processRight(getContext());
            } catch (XPathException e) {
                dynamicError(e);
                return;
            }
            base.close();
            // opened is reset only on success, so the feed can be reopened for the next node.
            opened = false;
        }
    }

    // Implement the Outputter interface

    protected internal void setComplexContentOutputter(ComplexContentOutputter outer) {
    }

    public override void startDocument(int properties) {
        if (!hasFailed()) {
            try {
                next.startDocument(properties);
            } catch (XPathException e) {
                dynamicError(e);
            }
        }

        // Any node event breaks a run of atomic values, so the next atomic value starts with no
        // leading space.
        previousAtomic = false;
    }

    public override void endDocument() {
        if (!hasFailed()) {
            try {
                next.endDocument();
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) {
        if (!hasFailed()) {
            try {
                next.startElement(elemName, typeCode, location, properties);
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {
        if (!hasFailed()) {
            try {
                next.startElement(elemName, type, attributes, namespaces, location, properties);
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties) {
        if (!hasFailed()) {
            try {
                next.@namespace(prefix, namespaceUri, properties);
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties) {
        if (!hasFailed()) {
            try {
                next.attribute(attName, typeCode, value, location, properties);
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void startContent() {
        if (!hasFailed()) {
            try {
                next.startContent();
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void endElement() {
        if (!hasFailed()) {
            try {
                next.endElement();
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void characters(UnicodeString chars, Location location, int properties) {
        if (!hasFailed()) {
            try {
                next.characters(chars, location, properties);
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void processingInstruction(string name, UnicodeString data, Location location, int properties) {
        if (!hasFailed()) {
            try {
                next.processingInstruction(name, data, location, properties);
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }

    public override void comment(UnicodeString content, Location location, int properties) {
        if (!hasFailed()) {
            try {
                next.comment(content, location, properties);
            } catch (XPathException e) {
                dynamicError(e);
            }
        }
        previousAtomic = false;
    }
}
