using System.Collections.Generic;
using System.IO;
using System.Linq;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.type;
using Xunit;

namespace Saxon.Tests.Functions
{
    public class NodeFunctionsTest
    {
        /// <summary>
        /// This configuration is shared with other test classes through Parse and X.
        /// </summary>
        internal static readonly Configuration Config = new Configuration();

        internal static NodeInfo Parse(string xml, string systemId)
        {
            // Builds a tiny tree from the string. systemId becomes both the base URI and the
            // document URI, and may be null.
            TinyBuilder b = new TinyBuilder(Config.makePipelineConfiguration());
            Sender.send(new StreamSource(new StringReader(xml), systemId), b, null);
            return b.getCurrentRoot();
        }

        /// <summary>The result items joined by ","; a node other than a document node shown as name=value.</summary>
        internal static string X(string xpath, Item context = null, Controller controller = null)
        {
            XPathExpression exp = new XPathEvaluator(Config).createExpression(xpath);
            // The Controller overload is used only when a caller supplies one.
            XPathDynamicContext dc = controller == null ? exp.createDynamicContext(context) : exp.createDynamicContext(controller, context);
            return string.Join(",", exp.evaluate(dc).Select(i => i is NodeInfo n && n.getNodeKind() != Saxon.Hej.type.Type.DOCUMENT ? n.getDisplayName() + "=" + n.getStringValue() : i.getStringValue()));
        }

        internal static string Code(string xpath, Item context = null, Controller controller = null) =>
            Assert.ThrowsAny<XPathException>(() => X(xpath, context, controller)).getErrorCodeQName().getLocalPart();

        [Fact]
        public void NodeAccessorsFollowTheDataModel()
        {
            NodeInfo doc = Parse("<?pi x?><p:a xmlns:p='urn:p' p:b='1' c='2' xml:lang='en-GB'>t<!--c--><d xml:id='i1'/></p:a>", "file:///tmp/n.xml");
            Assert.Equal("p:a,a,urn:p,p:a", X("/*/(name(), local-name(), namespace-uri(), node-name())", doc));
            // A processing instruction's name is its target, and its namespace URI is the empty
            // string.
            Assert.Equal("p:b,pi,pi,", X("let $pi := /processing-instruction() return (name(/*/@*[1]), node-name($pi), local-name($pi), namespace-uri($pi))", doc));
            // A text node's name() is "" and its node-name() is empty, and name(()) is "", so the
            // result is two empty strings: ",".
            Assert.Equal(",", X("/*/text()/(name(), node-name()), name(())", doc));
            // nilled() of a text node or of () is empty, so only the element yields false.
            Assert.Equal("false", X("/*/(nilled(), nilled(text()), nilled(()))", doc));
            Assert.Equal("file:///tmp/n.xml,file:///tmp/n.xml", X("base-uri(/*/text()), document-uri(/), document-uri(/*)", doc));
            // has-children(//d) is false because d is an empty element.
            Assert.Equal("true,true,false,true,true", X("root(/*/text()) is /, /*/has-children(), has-children(//d), generate-id(/*) eq /*/generate-id(), generate-id(/*) ne generate-id(//d)", doc));
            Assert.Equal("1,5,t,", X("data((/*/@*[1], 5)), /*/string(), string(())", doc));
            Assert.Equal("/,/Q{urn:p}a[1]/@Q{urn:p}b,/Q{urn:p}a[1]/Q{}d[1],/processing-instruction(pi)[1]", X("path(/), path(/*/@*[1]), path(//d), path(/processing-instruction())", doc));
            // lang: the nearest xml:lang, a sublanguage matching, case ignored; arity 1 uses the context node.
            Assert.Equal("true,true,false", X("lang('en', //d), lang('EN-gb', //d), /*/lang('fr')", doc));
            // id: tokens of the values, invalid NCNames ignored
            Assert.Equal("d=,d=", X("/*/id(' i1 i2 !bad '), element-with-id('i1', /*/@*[1])", doc));
            Assert.Equal("XPDY0002", Code("name()"));
            // local-name() needs a node as context, so an atomic context item is a type error.
            Assert.Equal("XPTY0004", Code("'s' ! local-name()"));
            Assert.Equal("XPTY0004", Code("'s' ! id('i1')"));
            // The string value of a function item raises FOTY0014, while atomizing it raises
            // FOTY0013.
            Assert.Equal("FOTY0014", Code("string(name#1)"));
            Assert.Equal("FOTY0013", Code("data(name#1)"));
        }

        [Fact]
        public void IdAndIdrefFollowAttributesMarkedAsIdsAndReferences()
        {
            TinyBuilder b = new TinyBuilder(Config.makePipelineConfiguration());
            // Adds an empty element e with one attribute. Whether that attribute counts as ID or
            // IDREF comes only from the option flags, never from its name.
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
            // This attribute has value x but no ID flag, so id('x') finds just the first e.
            e("other", "x", 0);
            b.endElement();
            b.endDocument();
            b.close();
            NodeInfo root = b.getCurrentRoot();
            Assert.Equal("e=", X("id('x')", root));
            Assert.Equal("refs=y x", X("idref('x')", root));
            // ' z ' is trimmed to z. Results come back in document order with each node once.
            Assert.Equal("refs=y x,refs=z", X("idref((' z ', 'y'))", root));
            // 'y x' is not a single NCName, so it matches no token.
            Assert.Equal("", X("idref('y x')", root));
        }

        [Fact]
        public void InnermostOutermostPositionAndLast()
        {
            NodeInfo doc = Parse("<a><b><c/></b><d/></a>", null);
            // Duplicates are removed and the result is in document order.
            Assert.Equal("c=,d=", X("innermost((//d, //c, /a, //b, //c))", doc));
            Assert.Equal("a=", X("outermost((//d, //c, /a, //b, //c))", doc));
            // c is inside b, so only b and d remain.
            Assert.Equal("b=,d=", X("outermost((//d, //c, //b))", doc));
            Assert.Equal("6,9", X("(5 to 9)[position() = 2], (5 to 9)[last()]"));
            Assert.Equal("XPDY0002", Code("position()"));
            Assert.Equal("XPDY0002", Code("last()"));
        }
    }
}
