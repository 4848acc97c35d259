using System.Collections.Generic;
using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.functions.registry;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.value;
using Saxon.Hej.type;
using Saxon.Hej.expr.parser;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class NodeFunctionsTest
    {
        internal static readonly Configuration Config = new Configuration();

        internal static NodeInfo Parse(string xml, string systemId)
        {
            TinyBuilder b = new TinyBuilder(Config.makePipelineConfiguration());
            Sender.send(new StreamSource(new StringReader(xml), systemId), b, null);
            return b.getCurrentRoot();
        }

        internal static XPathContext Focus(Item item)
        {
            XPathContextMajor c = new Controller(Config).newXPathContext();
            if (item != null)
            {
                c.setCurrentIterator(new ManualIterator(item));
            }
            return c;
        }

        internal static string Fn(XPathContext c, string name, params Sequence[] args)
        {
            List<string> parts = new List<string>();
            SequenceIterator iter = XPath31FunctionSet.getInstance().makeFunction(name, args.Length).call(c, args).iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                parts.Add(item is NodeInfo n && n.getNodeKind() != 9 ? n.getDisplayName() + "=" + n.getStringValue() : item.getStringValue());
            }
            return string.Join(",", parts);
        }

        internal static string ErrorCode(System.Action a) => Assert.Throws<XPathException>(a).getErrorCodeQName().getLocalPart();

        private static NodeInfo Child(NodeInfo n, int i)
        {
            SequenceIterator iter = n.iterateChildAxis(null);
            for (int k = 0; k < i; k++)
            {
                iter.next();
            }
            return (NodeInfo)iter.next();
        }

        [Fact]
        public void NodeAccessorsFollowTheDataModel()
        {
            NodeInfo doc = Parse("<?pi x?><p:a xmlns:p='urn:p' p:b='1' c='2' xml:lang='en-GB'>t<!--c--><d xml:id='i1'/></p:a>", "file:///tmp/n.xml");
            NodeInfo pi = Child(doc, 0), a = Child(doc, 1), text = Child(a, 0), d = Child(a, 2);
            NodeInfo b = (NodeInfo)a.iterateAttributeAxis(null).next();
            XPathContext c = Focus(a);
            Assert.Equal("p:a|a|urn:p|p:a", Fn(c, "name") + "|" + Fn(c, "local-name") + "|" + Fn(c, "namespace-uri") + "|" + Fn(c, "node-name"));
            Assert.Equal("p:b|pi|pi|", Fn(c, "name", b) + "|" + Fn(c, "node-name", pi) + "|" + Fn(c, "local-name", pi) + "|" + Fn(c, "namespace-uri", pi));
            Assert.Equal("||", Fn(c, "name", text) + "|" + Fn(c, "node-name", text) + "|" + Fn(c, "name", EmptySequence.getInstance()));
            Assert.Equal("false||", Fn(c, "nilled") + "|" + Fn(c, "nilled", text) + "|" + Fn(c, "nilled", EmptySequence.getInstance()));
            Assert.Equal("file:///tmp/n.xml|file:///tmp/n.xml|", Fn(c, "base-uri", text) + "|" + Fn(c, "document-uri", doc) + "|" + Fn(c, "document-uri", a));
            Assert.Equal("t|true|false", Fn(c, "root", text).Trim() + "|" + Fn(c, "has-children") + "|" + Fn(c, "has-children", d));
            Assert.Equal(Fn(c, "generate-id"), Fn(c, "generate-id", a));
            Assert.NotEqual(Fn(c, "generate-id", a), Fn(c, "generate-id", d));
            Assert.Equal("1,5|t|", Fn(c, "data", SequenceExtent.makeSequenceExtent(new List<Item> { b, Int64Value.makeIntegerValue(5) }))
                + "|" + Fn(c, "string") + "|" + Fn(c, "string", EmptySequence.getInstance()));
            Assert.Equal("/|/Q{urn:p}a[1]/@Q{urn:p}b|/Q{urn:p}a[1]/Q{}d[1]|/processing-instruction(pi)[1]", Fn(c, "path", doc) + "|" + Fn(c, "path", b) + "|" + Fn(c, "path", d) + "|" + Fn(c, "path", pi));

            // lang: the nearest xml:lang, a sublanguage matching, case ignored; arity 1 uses the context node.
            Assert.Equal("true,true,false", Fn(c, "lang", new StringValue("en"), d) + "," + Fn(c, "lang", new StringValue("EN-gb"), d) + "," + Fn(c, "lang", new StringValue("fr")));

            // id: tokens of the values, invalid NCNames ignored; the tree must have a document root.
            Assert.Equal("d=", Fn(c, "id", new StringValue(" i1 i2 !bad ")));
            Assert.Equal("d=", Fn(c, "element-with-id", new StringValue("i1"), b));
            NodeInfo orphan = (NodeInfo)Parse("<r/>", null).iterateChildAxis(null).next();
            Assert.Equal("XPDY0002", ErrorCode(() => Fn(Focus(null), "name")));
            Assert.Equal("XPTY0004", ErrorCode(() => Fn(Focus(new StringValue("s")), "local-name")));
            Assert.Equal("XPTY0004", ErrorCode(() => Fn(Focus(new StringValue("s")), "id", new StringValue("i1"))));
            Assert.Equal("FOTY0014", ErrorCode(() => Fn(c, "string", XPath31FunctionSet.getInstance().makeFunction("name", 1))));
            Assert.Equal("FOTY0013", ErrorCode(() => Fn(c, "data", XPath31FunctionSet.getInstance().makeFunction("name", 1))));
        }

        [Fact]
        public void IdAndIdrefFollowAttributesMarkedAsIdsAndReferences()
        {
            TinyBuilder b = new TinyBuilder(Config.makePipelineConfiguration());
            void e(string att, string value, int option)
            {
                AttributeMap atts = SmallAttributeMap.of(new List<AttributeInfo> { new AttributeInfo(new NoNamespaceName(att), BuiltInAtomicType.UNTYPED_ATOMIC, value, Loc.NONE, option) });
                b.startElement(new NoNamespaceName("e"), Untyped.INSTANCE, atts, NamespaceMap.emptyMap(), Loc.NONE, 0);
                b.endElement();
            }
            b.open();
            b.startDocument(0);
            b.startElement(new NoNamespaceName("r"), Untyped.INSTANCE, EmptyAttributeMap.INSTANCE, NamespaceMap.emptyMap(), Loc.NONE, 0);
            e("id", "x", ReceiverOption.IS_ID);
            e("refs", "y x", ReceiverOption.IS_IDREF);
            e("refs", "z", ReceiverOption.IS_IDREF);
            e("other", "x", 0);
            b.endElement();
            b.endDocument();
            b.close();
            XPathContext c = Focus(b.getCurrentRoot());
            Assert.Equal("e=", Fn(c, "id", new StringValue("x")));
            Assert.Equal("refs=y x", Fn(c, "idref", new StringValue("x")));
            Assert.Equal("refs=y x,refs=z", Fn(c, "idref", SequenceExtent.makeSequenceExtent(new List<Item> { new StringValue(" z "), new StringValue("y") })));
            Assert.Equal("", Fn(c, "idref", new StringValue("y x")));
        }

        [Fact]
        public void InnermostOutermostPositionAndLast()
        {
            NodeInfo doc = Parse("<a><b><c/></b><d/></a>", null);
            NodeInfo a = Child(doc, 0), b = Child(a, 0), c = Child(b, 0), d = Child(a, 1);
            Sequence nodes = SequenceExtent.makeSequenceExtent(new List<NodeInfo> { d, c, a, b, c });
            XPathContext ctx = Focus(null);
            Assert.Equal("c=,d=", Fn(ctx, "innermost", nodes));
            Assert.Equal("a=", Fn(ctx, "outermost", nodes));
            Assert.Equal("b=,d=", Fn(ctx, "outermost", SequenceExtent.makeSequenceExtent(new List<NodeInfo> { d, c, b })));

            Assert.Equal("XPDY0002", ErrorCode(() => Fn(ctx, "position")));
            Assert.Equal("XPDY0002", ErrorCode(() => Fn(ctx, "last")));
            ctx.trackFocus(nodes.iterate());
            ctx.getCurrentIterator().next();
            ctx.getCurrentIterator().next();
            Assert.Equal("2 of 5", Fn(ctx, "position") + " of " + Fn(ctx, "last"));
        }
    }
}
