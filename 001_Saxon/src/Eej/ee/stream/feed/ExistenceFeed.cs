using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.feed;

/// <summary>
/// This feed takes a sequence of zero or more events and performs some action
/// on the first one, without modifying the event stream. The action is defined
/// in a subclass.
/// </summary>
public abstract class ExistenceFeed : ItemFeed
{

    /// <summary>
    /// An action to be taken on the first event at the outermost level
    /// </summary>
    public abstract void action();

    public abstract override void close();

    /// <summary>
    /// Create a wrapping feed which takes an action on the first event in the
    /// sequence
    /// </summary>
    /// <param name="exp">the expression being evaluated using this feed</param>
    /// <param name="result">the next feed to which the instruction is to write</param>
    /// <param name="context">Saxon dynamic evaluation context</param>
    protected internal ExistenceFeed(Expression exp, ItemFeed result, XPathContext context)
        : base(exp, result, context)
    {
    }

    /// <summary>
    /// Level counts if we're interested in atomic items only,
    /// it identifies those that are outside element and document nodes
    /// </summary>
    private int level;

    /// <summary>
    /// DocumentFeed - identify when we're outside a document node.
    /// </summary>
    public override void startDocument(int properties)
    {
        if (level == 0)
        {
            action();
        }

        // The action may run more than once, once for each top-level item; a subclass that wants a
        // single action must guard against repeats itself.
        level++;
    }

    /// <summary>
    /// DocumentFeed - identify when we're outside a document node.
    /// </summary>
    public override void endDocument()
    {
        level--;
    }


    /// <summary>
    /// Handle a startElement event.
    /// </summary>
    public override void startElement(NodeName elemName, SchemaType typeCode, Location location, int properties)
    {
        if (level == 0)
        {
            action();
        }

        level++;
    }

    /// <summary>
    /// Handle a startElement event.
    /// </summary>
    public override void startElement(NodeName elemName, SchemaType type, AttributeMap attributes,
        NamespaceMap namespaces, Location location, int properties)
    {
        if (level == 0)
        {
            action();
        }

        level++;
    }

    /// <summary>
    /// Namespace and attribute events do not change the level, because they are not containers.
    /// </summary>
    public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties)
    {
        if (level == 0)
        {
            action();
        }
    }

    /// <summary>
    /// Handle an endElement event.
    /// </summary>
    public override void endElement()
    {
        level--;
    }

    public override void characters(UnicodeString chars, Location location, int properties)
    {
        if (level == 0)
        {
            action();
        }
    }

    /// <summary>
    /// Handle a comment node.
    /// </summary>
    public override void comment(UnicodeString content, Location location, int properties)
    {
        if (level == 0)
        {
            action();
        }
    }

    public override void attribute(NodeName attName, SimpleType typeCode, string value, Location location,
        int properties)
    {
        if (level == 0)
        {
            action();
        }
    }

    public override void append(Item item)
    {
        if (level == 0)
        {
            action();
        }
    }
}
