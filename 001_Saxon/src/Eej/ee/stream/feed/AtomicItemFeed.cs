/*
 * Base for feeds that accept only items through append: every node-event method of the receiver
 * interface is overridden to throw an IllegalStateException, so a start or end of a document or
 * element, a namespace, an attribute, text, a comment or a processing instruction reaching such a
 * feed stops evaluation at once.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.feed;

public abstract class AtomicItemFeed : ItemFeed {

    public AtomicItemFeed(ItemFeed result, XPathContext context) : base(result, context) {
        
    }

    public AtomicItemFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context) {
        
    }

    
    /// <summary>
    /// Uses the runtime type name, so the message names the concrete subclass rather than this
    /// abstract class.
    /// </summary>
    private void notAllowed() {
        throw new IllegalStateException("Nodes cannot be passed to an instance of " + GetType().Name);
    }

    
    public override void startDocument(int properties) {notAllowed();}

    
    public override void endDocument() {notAllowed();}

    
    public override void setUnparsedEntity(string name, string systemID, string publicID) {notAllowed();}

    
    public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties) {notAllowed();}

    
    public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties) {notAllowed();}

    
    public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location, int properties) {notAllowed();}

    
    public override void startContent() {notAllowed();}

    
    public override void endElement() {notAllowed();}

    
    public override void characters(UnicodeString chars, Location location, int properties) {notAllowed();}

    
    public override void processingInstruction(string name, UnicodeString data, Location location, int properties) {notAllowed();}

    
    public override void comment(UnicodeString content, Location location, int properties) {notAllowed();}

    
    /// <summary>
    /// The overload that carries attributes and namespaces is rejected too, so neither form of
    /// element start gets through.
    /// </summary>
    public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes, NamespaceMap namespaces, Location location, int properties) {notAllowed();}



}
