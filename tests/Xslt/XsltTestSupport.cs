using System.IO;
using System.Xml;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.pull;
using Saxon.Hej.serialize;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type.gnode;
using Saxon.Impl.Helpers;

namespace Saxon.Tests.Xslt
{
    using Type = Saxon.Hej.type.Type;

    /// <summary>Builders of hand-made instruction trees for the XSLT runtime tests, and a runner that serializes the result.</summary>
    internal static class XsltTestSupport
    {
        internal static readonly Configuration Config = new Configuration();

        internal static NodeInfo Doc(string xml)
        {
            PullSource source = new PullSource(new DotNetPullProvider(XmlReader.Create(new StringReader(xml), new XmlReaderSettings(), "file:///in.xml")));
            TinyBuilder builder = new TinyBuilder(Config.makePipelineConfiguration());
            Sender.send(source, builder, null);
            return builder.getCurrentRoot();
        }

        internal static StructuredQName QN(string local) => new StructuredQName("", NamespaceUri.NULL, local);

        internal static Pattern Elem(string name) => new NodeTestPattern(NamedXNodeType.make(Type.ELEMENT, NamespaceUri.NULL, name, Config));

        internal static Expression Text(string s) => new ValueOf(new StringLiteral(s), false, false);

        internal static Expression ValueOfDot() => new ValueOf(new ContextItemExpression(), false, false);

        internal static Expression Children() => new AxisExpression(AxisInfo.CHILD, AnyXNodeType.getInstance());

        internal static Expression Element(string name, params Expression[] content) =>
            new FixedElement(new NoNamespaceName(name), null, true, Block.makeBlock(content));

        internal static Expression Attr(string name) => new AxisExpression(AxisInfo.ATTRIBUTE, NamedXNodeType.make(Type.ATTRIBUTE, NamespaceUri.NULL, name, Config));

        internal static Expression ChildElements() => new AxisExpression(AxisInfo.CHILD, NodeKindType.ELEMENT);

        /// <summary>Evaluate a sequence constructor with the given context item (through an initial named template) and serialize the result.</summary>
        internal static string RunBody(Expression body, Item contextItem, int slots = 0, XsltController controller = null)
        {
            NamedTemplate t = new NamedTemplate(QN("main"));
            t.setBody(body);
            t.setStackFrameMap(new SlotManager(slots));
            return Transform((c, r) =>
            {
                c.setGlobalContextItem(contextItem);
                c.callTemplate(t, r);
            }, controller);
        }

        /// <summary>Run the transformation and serialize its principal result (without an XML declaration).</summary>
        internal static string Transform(System.Action<XsltController, Receiver> run, XsltController controller = null)
        {
            controller ??= new XsltController(Config, new Executable(Config));
            StringWriter sw = new StringWriter();
            SerializationProperties sp = new SerializationProperties();
            sp.setProperty("omit-xml-declaration", "yes");
            Receiver r = Config.getSerializerFactory().getReceiver(new StreamResult(sw), sp, Config.makePipelineConfiguration());
            run(controller, r);
            return sw.ToString();
        }
    }
}
