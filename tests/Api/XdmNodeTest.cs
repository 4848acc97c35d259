using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Saxon.Api;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.pull;
using Saxon.Hej.tree.tiny;
using Saxon.Impl.Helpers;
using Xunit;

namespace Saxon.Tests.Api
{
    public class XdmNodeTest
    {
        internal static XdmNode build(string xml)
        {
            PullSource source = new PullSource(new DotNetPullProvider(XmlReader.Create(new StringReader(xml), new XmlReaderSettings(), "file:///in.xml")));
            source.setSystemId("file:///in.xml");
            TinyBuilder builder = new TinyBuilder(new Configuration().makePipelineConfiguration());
            Sender.send(source, builder, null);
            return (XdmNode)XdmValue.Wrap(builder.getCurrentRoot());
        }

        [Fact]
        public void NavigatesKindsNamesChildrenParentsAndAttributes()
        {
            XdmNode doc = build("<?xml-stylesheet href='s.xsl'?><x:a xmlns:x='urn:x' id='7'>t<!--c--><b/></x:a>");
            Assert.Equal(XdmNodeKind.Document, doc.NodeKind);
            Assert.Null(doc.NodeName);
            Assert.Null(doc.Parent);
            Assert.Equal(new Uri("file:///in.xml"), doc.BaseUri);

            List<XdmNode> top = doc.Children().ToList();
            Assert.Equal(XdmNodeKind.ProcessingInstruction, top[0].NodeKind);
            Assert.Equal(new QName("", "xml-stylesheet"), top[0].NodeName);
            // A processing instruction's string value is its content after the target, quotes
            // included.
            Assert.Equal("href='s.xsl'", top[0].StringValue);

            XdmNode a = doc.Children(n => n.NodeKind == XdmNodeKind.Element).Single();
            Assert.Equal("{urn:x}a", a.NodeName.ClarkName);
            Assert.Equal("x", a.NodeName.Prefix);
            Assert.Equal("7", a.GetAttributeValue(new QName("", "id")));
            // Attribute lookup matches on namespace too. id has none, so asking in urn:x yields
            // null.
            Assert.Null(a.GetAttributeValue(new QName("urn:x", "id")));
            // The string value joins text descendants only, so the comment and the empty b add
            // nothing.
            Assert.Equal("t", a.StringValue);
            Assert.Equal(new[] { XdmNodeKind.Text, XdmNodeKind.Comment, XdmNodeKind.Element }, a.Children().Select(n => n.NodeKind));
            XdmNode b = a.Children().Last();
            // Compared through Implementation, the underlying node, rather than through the
            // wrappers.
            Assert.Equal(a.Implementation, b.Parent.Implementation);
            Assert.Equal(doc.Implementation, (NodeInfo)b.Parent.Parent.Unwrap());
        }

        [Fact]
        public void OuterXmlSerializesWithInScopeNamespaces()
        {
            XdmNode doc = build("<x:a xmlns:x='urn:x' id='7'>t&lt;<!--c--><x:b/></x:a>");
            XdmNode a = doc.Children().Single();
            // Prefixes are kept, and the in-scope x declaration is written.
            Assert.Equal("<x:a xmlns:x=\"urn:x\" id=\"7\">t&lt;<!--c--><x:b/></x:a>", a.OuterXml);
            // A child serialized alone also declares x, because its output must stand on its own.
            Assert.Equal("<x:b xmlns:x=\"urn:x\"/>", a.Children().Last().OuterXml);
            // The document's OuterXml equals the element's, since the element is its only child.
            Assert.Equal(a.OuterXml, doc.OuterXml);
            // A text node escapes < again on output.
            Assert.Equal("t&lt;", a.Children().First().OuterXml);
        }
    }
}
