using System.Linq;
using System.Xml;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.value;
using Saxon.Impl.Dom;
using Xunit;

namespace Saxon.Tests.Impl
{
    public class DomNodeWrapperTest
    {
        private static readonly Configuration Config = new Configuration();

        private static string Eval(string xpath, NodeInfo context)
        {
            XPathExpression exp = new XPathEvaluator(Config).createExpression(xpath);
            return string.Join(",", exp.evaluate(exp.createDynamicContext(context)).Select(i => i.getStringValue()));
        }

        [Fact]
        public void XPathOverADomDocument()
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            // PreserveWhitespace keeps the newline before the root element, and the DOCTYPE adds a
            // node. The count(/node()) check below shows that neither is exposed as a child of the
            // document.
            doc.LoadXml("<?xml version='1.0'?><!DOCTYPE a []>\n<a xmlns:p='u' p:q='1' r='2'><b>x<![CDATA[y]]></b><!--c--><d>z</d></a>");
            NodeInfo root = new DomDocumentTree(doc, "file:///d.xml", Config).getRootNode();
            // The CDATA section counts as text, so the string value is "x" + "y" + "z". The
            // comment "c" adds nothing.
            Assert.Equal("xyz", Eval("string(/)", root));
            Assert.Equal("1", Eval("count(/node())", root));
            // The xmlns:p declaration is not an attribute, so only p:q (1) and r (2) are returned.
            Assert.Equal("1,2", Eval("/a/@*", root));
            Assert.Equal("u", Eval("namespace-uri-for-prefix('p', /a)", root));
            // The comment sibling is included, shown by its text "c".
            Assert.Equal("c,z", Eval("/a/b/following-sibling::node()", root));
            Assert.Equal("z", Eval("(//node())[last()]", root));
            // Attributes come before the element's children in document order, so @r precedes b.
            Assert.Equal("true", Eval("/a/b << /a/d and /a/@r << /a/b", root));
        }

        [Fact]
        public void SequenceBuiltIntoADom()
        {
            DomBuilder builder = new DomBuilder();
            Receiver r = new DomDestinationImpl(builder).getReceiver(Config.makePipelineConfiguration(), new SerializationProperties());
            NodeInfo src = new DomDocumentTree(Doc("<x xmlns='v'><y xmlns=''/></x>"), null, Config).getRootNode();
            r.open();
            r.append(src);
            r.close();
            // The inner xmlns="" undeclaration must survive the copy, or y would land in namespace
            // v.
            Assert.Equal("<x xmlns=\"v\"><y xmlns=\"\" /></x>", builder.getDocumentNode().InnerXml);
            TinyBuilder tb = new TinyBuilder(Config.makePipelineConfiguration());
            SerializationProperties props = new SerializationProperties();
            props.setProperty("item-separator", "|");
            Receiver n = props.makeSequenceNormalizer(tb);
            n.open();
            n.append(Int64Value.makeIntegerValue(1));
            n.append(new StringValue("a"));
            n.append(src);
            n.close();
            // The atomic values are joined by the separator. The separator also comes before the
            // document node, whose string value is empty because <x><y/></x> has no text.
            Assert.Equal("1|a|", tb.getCurrentRoot().getStringValue());
            r = new DomDestinationImpl(new DomBuilder()).getReceiver(Config.makePipelineConfiguration(), new SerializationProperties());
            r.open();
            // A map cannot become DOM content. This fails with SENR0001.
            XPathException e = Assert.ThrowsAny<XPathException>(() => r.append(Saxon.Hej.ma.map.EmptyMap.INSTANCE_40));
            Assert.Equal("SENR0001", e.getErrorCodeQName().getLocalPart());
        }

        private static XmlDocument Doc(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }
    }
}
