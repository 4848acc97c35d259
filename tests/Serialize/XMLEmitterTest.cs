using System;
using System.Collections.Generic;
using System.IO;
using Saxon.Ejava.util;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Xunit;

namespace Saxon.Tests.Serialize
{
    /// <summary>
    /// Tests for XML output, plus helpers that the other serialization tests share.
    /// </summary>
    public class XMLEmitterTest
    {
        internal static readonly NamespaceUri A = NamespaceUri.of("http://a");

        /// <summary>Serializes the events written by body, through a SerializerFactory pipeline with the given properties.</summary>
        internal static string serialize(string props, Action<Receiver> body, CharacterMapIndex maps = null) =>
            serialize(props, body, new SerializationProperties(new Properties(), maps));

        /// <summary>
        /// props holds "name=value" entries separated by '|', and empty entries are skipped. An
        /// entry without '=' throws, since IndexOf returns -1.
        /// </summary>
        internal static string serialize(string props, Action<Receiver> body, SerializationProperties sp)
        {
            Properties p = sp.getProperties();
            foreach (string kv in props.Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = kv.IndexOf('=');
                p.setProperty(kv.Substring(0, eq), kv.Substring(eq + 1));
            }
            StringWriter sw = new StringWriter();
            Configuration config = new Configuration();
            Receiver r = config.getSerializerFactory().getReceiver(new StreamResult(sw), sp, config.makePipelineConfiguration());
            r.open();
            // The body writes only element-level events; this wraps them in a document node.
            r.startDocument(0);
            body(r);
            r.endDocument();
            r.close();
            return sw.ToString();
        }

        /// <summary>
        /// atts is a flat name,value list, so an odd length throws on the last name. Every
        /// attribute is untyped and in no namespace.
        /// </summary>
        internal static void start(Receiver r, NodeName name, NamespaceMap ns, params string[] atts)
        {
            List<AttributeInfo> list = new List<AttributeInfo>();
            for (int i = 0; i < atts.Length; i += 2)
            {
                list.Add(new AttributeInfo(new NoNamespaceName(atts[i]), null, atts[i + 1], Loc.NONE, 0));
            }
            r.startElement(name, Untyped.INSTANCE, SmallAttributeMap.of(list), ns, Loc.NONE, 0);
        }

        internal static void start(Receiver r, string name, params string[] atts) => start(r, new NoNamespaceName(name), NamespaceMap.emptyMap(), atts);

        internal static void text(Receiver r, string s) => r.characters(StringView.of(s), Loc.NONE, 0);

        [Fact]
        public void EscapesTextAndAttributesAndDeclaresNamespaces()
        {
            string output = serialize("standalone=yes", r =>
            {
                // In attributes, quote, <, > and & are escaped, and newline, tab and CR become
                // character references so that attribute-value normalization keeps them.
                start(r, new FingerprintedQName("", A, "doc"), NamespaceMap.of("", A), "q", "a\"<>&\n\t\r");
                // This child is in no namespace under a default-namespace parent, so it needs
                // xmlns="".
                start(r, "e");
                // In text a quote is left alone, while CR and U+0085 become character references.
                text(r, "<&>\"\r\u0085");
                r.endElement();
                // Only "p" needs declaring here, because the default namespace is inherited from
                // doc.
                start(r, new FingerprintedQName("p", A, "f"), NamespaceMap.of("", A).put("p", A));
                r.endElement();
                r.characters(StringView.of("<raw/>"), Loc.NONE, ReceiverOption.DISABLE_ESCAPING);
                r.comment(StringView.of(" c "), Loc.NONE, 0);
                r.processingInstruction("pi", StringView.of("x"), Loc.NONE, 0);
                // A processing instruction with empty data is written without a trailing space.
                r.processingInstruction("pi", StringView.of(""), Loc.NONE, 0);
                r.endElement();
            });
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                + "<doc xmlns=\"http://a\" q=\"a&quot;&lt;&gt;&amp;&#xA;&#x9;&#xD;\">"
                + "<e xmlns=\"\">&lt;&amp;&gt;\"&#xD;&#x85;</e><p:f xmlns:p=\"http://a\"/><raw/><!-- c --><?pi x?><?pi?></doc>", output);
        }

        [Fact]
        public void AppliesDoctypeEncodingCdataAndCharacterMaps()
        {
            IntHashMap<string> m = new IntHashMap<string>();
            m.put('\u00A7', "<sect/>");
            CharacterMapIndex maps = new CharacterMapIndex();
            StructuredQName mapName = new StructuredQName("", NamespaceUri.NULL, "m");
            maps.putCharacterMap(mapName, new CharacterMap(mapName, m));
            // US-ASCII forces é into a character reference, even inside CDATA, which splits the
            // section. "]]>" is split across two sections. Character-map output is inserted
            // unescaped, even in attributes.
            string output = serialize("encoding=US-ASCII|doctype-system=d.dtd|doctype-public=-//P|cdata-section-elements=c Q{http://a}x|use-character-maps=m", r =>
            {
                start(r, "a", "t", "\u00A7\u00E9");
                text(r, "\u00E9\u00A7");
                start(r, "c");
                text(r, "x]]>y\u00E9");
                r.endElement();
                r.endElement();
            }, maps);
            Assert.Equal("<?xml version=\"1.0\" encoding=\"US-ASCII\"?><!DOCTYPE a PUBLIC \"-//P\" \"d.dtd\">\n"
                + "<a t=\"<sect/>&#xE9;\">&#xE9;<sect/><c><![CDATA[x]]]]><![CDATA[>y]]>&#xE9;<![CDATA[]]></c></a>", output);
        }

        [Fact]
        public void ReportsSerializationErrors()
        {
            // standalone together with omit-xml-declaration=yes gives SEPM0009.
            XPathException e = Assert.Throws<XPathException>(() => serialize("omit-xml-declaration=yes|standalone=no", r => start(r, "a")));
            Assert.Equal("SEPM0009", e.getErrorCodeQName().getLocalPart());
            // A comment cannot hold a character reference, so an unencodable character in one
            // gives SERE0008.
            e = Assert.Throws<XPathException>(() => serialize("encoding=ISO-8859-1", r => r.comment(StringView.of("\u20AC"), Loc.NONE, 0)));
            Assert.Equal("SERE0008", e.getErrorCodeQName().getLocalPart());
            // An unknown encoding fails even when nothing is written.
            e = Assert.Throws<XPathException>(() => serialize("encoding=no-such-encoding", r => { }));
            Assert.Equal("SESU0007", e.getErrorCodeQName().getLocalPart());
            // An empty document still gets its XML declaration; the text method writes no markup.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", serialize("", r => { }));
            // The text method joins atomic values with item-separator. It drops elements,
            // attributes and comments, and writes text unescaped.
            Assert.Equal("1;2", serialize("method=text|item-separator=;", r => { r.append(new Int64Value(1)); r.append(new Int64Value(2)); }));
            Assert.Equal("a<b>c", serialize("method=text", r => { start(r, "x", "y", "z"); text(r, "a<b>"); r.comment(StringView.of("no"), Loc.NONE, 0); r.endElement(); text(r, "c"); }));
        }
    }
}
