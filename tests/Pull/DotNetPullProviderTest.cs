using System.IO;
using System.Text;
using System.Xml;
using Saxon.Ejavax.xml.transform;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pull;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Impl.Helpers;
using Xunit;

namespace Saxon.Tests.Pull
{
    using Type = Saxon.Hej.type.Type;

    public class DotNetPullProviderTest
    {
        private static readonly Configuration config = new Configuration();

        /// <summary>
        /// DTD processing is on so the internal subset's entity and attribute default take effect.
        /// The fixed system id is what base URIs and error locators report.
        /// </summary>
        private static XmlReader reader(string xml, ValidationType validation = ValidationType.None) =>
            XmlReader.Create(new StringReader(xml),
                new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, ValidationType = validation }, "file:///in.xml");

        private static NodeInfo build(DotNetPullProvider provider) => build(new PullSource(provider), "file:///in.xml");

        /// <summary>
        /// The system id is set before sending, so the built tree's base URI is systemId rather
        /// than one the source carried.
        /// </summary>
        private static NodeInfo build(Source source, string systemId)
        {
            source.setSystemId(systemId);
            TinyBuilder builder = new TinyBuilder(config.makePipelineConfiguration());
            Sender.send(source, builder, null);
            return builder.getCurrentRoot();
        }

        /// <summary>
        /// Renders a node compactly. Text shows as [..] so whitespace-only nodes are visible, and a
        /// defaulted attribute gets ! after its closing quote. The cast in the attribute loop holds
        /// only for tiny-tree nodes.
        /// </summary>
        private static string show(NodeInfo node)
        {
            StringBuilder sb = new StringBuilder();
            switch (node.getNodeKind())
            {
                case Type.ELEMENT:
                    sb.Append('<').Append(node.getDisplayName());
                    foreach (NamespaceBinding b in node.getDeclaredNamespaces(null))
                    {
                        sb.Append(" xmlns").Append(b.getPrefix().Length == 0 ? "" : ":" + b.getPrefix()).Append("='").Append(b.getNamespaceUri()).Append('\'');
                    }
                    for (SequenceIterator atts = node.iterateAttributeAxis(null); atts.next() is NodeInfo a;)
                    {
                        sb.Append(' ').Append(a.getDisplayName()).Append("='").Append(a.getStringValue()).Append(((TinyAttributeImpl)a).isDefaultedAttribute() ? "'!" : "'");
                    }
                    sb.Append('>');
                    for (SequenceIterator kids = node.iterateChildAxis(null); kids.next() is NodeInfo k;)
                    {
                        sb.Append(show(k));
                    }
                    return sb.Append("</").Append(node.getDisplayName()).Append('>').ToString();
                case Type.DOCUMENT:
                    for (SequenceIterator kids = node.iterateChildAxis(null); kids.next() is NodeInfo k;)
                    {
                        sb.Append(show(k));
                    }
                    return sb.ToString();
                case Type.COMMENT:
                    return "<!--" + node.getStringValue() + "-->";
                case Type.PROCESSING_INSTRUCTION:
                    return "<?" + node.getDisplayName() + " " + node.getStringValue() + "?>";
                default:
                    return "[" + node.getStringValue() + "]";
            }
        }

        [Fact]
        public void ParsedDocumentBecomesTinyTree()
        {
            // The entity literal is expanded once when declared, so &#38;#38; becomes &#38;. That
            // replacement text then expands to ent&ity on use. Attribute d is not written but
            // comes from the ATTLIST default.
            string xml = "<?xml version='1.0'?>\n<!DOCTYPE r [<!ENTITY e 'ent&#38;#38;ity'><!ATTLIST r d CDATA 'dflt'>]>\n<?top go?>\n"
                + "<r xmlns='urn:r' a='1'>\n <p:x xmlns:p='urn:p' p:b='&e;'>one&e;<![CDATA[<cd>]]>two<!--c--></p:x><y xmlns=''/>\n</r>\n<!--after-->\n";
            NodeInfo doc = build(new DotNetPullProvider(reader(xml)));
            // The DOCTYPE and whitespace outside the root leave no nodes. The CDATA section merges
            // with its neighbouring text into one node.
            Assert.Equal("<?top go?><r xmlns='urn:r' a='1' d='dflt'!>[\n ]<p:x xmlns:p='urn:p' p:b='ent&ity'>[oneent&ity<cd>two]<!--c--></p:x>"
                + "<y xmlns=''></y>[\n]</r><!--after-->", show(doc));
            NodeInfo r = (NodeInfo)doc.iterateChildAxis(NodePredicateLambda.of(n => n.getNodeKind() == Type.ELEMENT)).next();
            Assert.Equal(NamespaceUri.of("urn:r"), r.getNamespaceUri());
            Assert.Equal("file:///in.xml", r.getBaseURI());

            // a node sent as a source is copied with its namespaces
            Assert.Equal(show(doc).Replace("'!", "'"), show(build(doc, "file:///copy.xml")));
            NodeInfo x = (NodeInfo)r.iterateChildAxis(NodePredicateLambda.of(n => n.getNodeKind() == Type.ELEMENT)).next();
            // x is copied out of its tree, yet its in-scope namespaces, including the urn:r
            // default inherited from r, must match the original's.
            NodeInfo xCopy = build(x, "file:///copy.xml");
            Assert.Equal(x.getAllNamespaces(), xCopy.getAllNamespaces());
            Assert.Equal("file:///copy.xml", xCopy.getBaseURI());

            // a reader already on an element gives a document holding just that element
            XmlReader inner = reader(xml);
            // Moves the reader onto the x start tag; the provider starts from wherever the reader
            // stands.
            while (!(inner.NodeType == XmlNodeType.Element && inner.LocalName == "x"))
            {
                inner.Read();
            }
            // The default namespace x inherits from r is declared on the result, where x is now
            // the outermost element.
            Assert.Equal("<p:x xmlns='urn:r' xmlns:p='urn:p' p:b='ent&ity'>[oneent&ity<cd>two]<!--c--></p:x>",
                show(build(new DotNetPullProvider(inner))));
        }

        [Fact]
        public void IgnorableWhitespaceIsDroppedOnlyWhenAsked()
        {
            // The content model (x)* makes the whitespace inside r ignorable; x holds #PCDATA, so
            // its spaces always stay.
            string xml = "<!DOCTYPE r [<!ELEMENT r (x)*><!ELEMENT x (#PCDATA)>]><r>\n <x> a </x>\n</r>";
            DotNetPullProvider provider = new DotNetPullProvider(reader(xml, ValidationType.DTD)) { IgnoreIgnorableWhitespace = true };
            Assert.Equal("<r><x>[ a ]</x></r>", show(build(provider)));
            Assert.Equal("<r>[\n ]<x>[ a ]</x>[\n]</r>", show(build(new DotNetPullProvider(reader(xml, ValidationType.DTD)))));
        }

        [Fact]
        public void MalformedOrInvalidInputGivesSXXP0003()
        {
            XPathException e = Assert.Throws<XPathException>(() => build(new DotNetPullProvider(reader("<a>\n<b></a>"))));
            Assert.Equal("SXXP0003", e.getErrorCodeQName().getLocalPart());
            Assert.Equal(2, e.getLocator().getLineNumber());
            Assert.Equal("file:///in.xml", e.getLocator().getSystemId());

            // With DocTypeOk false, input without a DOCTYPE is refused, while the same element
            // behind a DOCTYPE builds.
            e = Assert.Throws<XPathException>(() => build(new DotNetPullProvider(reader("<a/>")) { DocTypeOk = false }));
            Assert.Equal("SXXP0003", e.getErrorCodeQName().getLocalPart());
            Assert.Equal("<a></a>", show(build(new DotNetPullProvider(reader("<!DOCTYPE a><a/>")) { DocTypeOk = false })));

            // A DTD validity error reports the same code as a well-formedness error.
            e = Assert.Throws<XPathException>(() => build(new DotNetPullProvider(reader("<!DOCTYPE r [<!ELEMENT r EMPTY>]><r>x</r>", ValidationType.DTD))));
            Assert.Equal("SXXP0003", e.getErrorCodeQName().getLocalPart());
        }
    }
}
