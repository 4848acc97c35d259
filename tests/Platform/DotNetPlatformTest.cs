using System;
using System.IO;
using System.Linq;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Saxon.Impl.Helpers;
using Xunit;

namespace Saxon.Tests.Platform
{
    public class DotNetPlatformTest
    {
        private static readonly Configuration config = new Configuration();

        private static NodeInfo parse(Saxon.Ejavax.xml.transform.Source source, ParseOptions options = null)
        {
            TinyBuilder builder = new TinyBuilder(config.makePipelineConfiguration());
            Sender.send(source, builder, options);
            return builder.getCurrentRoot();
        }

        private static NodeInfo firstChild(NodeInfo node) => (NodeInfo)node.iterateChildAxis(null).next();

        [Fact]
        public void StreamSourceFromReaderIsParsedIntoTinyTree()
        {
            // The entity declared in the internal subset expands to "ent", giving string value "t"
            // + "ent" = "tent". The attribute adds nothing, and the system id comes from the
            // second argument.
            NodeInfo doc = parse(new StreamSource(new StringReader("<!DOCTYPE a [<!ENTITY e 'ent'>]><a x='1'>t&e;<b/></a>"), "file:///r.xml"));
            Assert.IsType<TinyDocumentImpl>(doc);
            NodeInfo a = firstChild(doc);
            Assert.Equal("a", a.getDisplayName());
            Assert.Equal("tent", a.getStringValue());
            Assert.Equal("file:///r.xml", doc.getSystemId());
        }

        [Fact]
        public void StreamSourceFromFilePathIsReadThroughItsUri()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<doc><p>hello</p></doc>");
                NodeInfo doc = parse(new StreamSource(new Saxon.Ejava.io.File(path)));
                Assert.Equal("doc", firstChild(doc).getDisplayName());
                Assert.Equal("hello", doc.getStringValue());
                // When no system id is given, the base URI is the file's absolute URI.
                Assert.Equal(new Uri(path).AbsoluteUri, doc.getBaseURI());
            }
            finally
            {
                // The temp file is removed even when an assertion fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void StrictDtdValidationDropsIgnorableSpaceAndRejectsInvalidDocuments()
        {
            const string dtd = "<!DOCTYPE a [<!ELEMENT a (b)><!ELEMENT b EMPTY>]>";
            ParseOptions strict = config.getParseOptions().withDTDValidationMode(Validation.STRICT);
            // Under strict DTD validation the spaces in a's element-only content are dropped, so b
            // is the first child and not a text node.
            NodeInfo a = firstChild(parse(new StreamSource(new StringReader(dtd + "<a> <b/> </a>")), strict));
            Assert.Equal("b", firstChild(a).getDisplayName());
            // c is not declared in the DTD, so strict validation rejects it with SXXP0003.
            XPathException e = Assert.Throws<XPathException>(() => parse(new StreamSource(new StringReader(dtd + "<a><c/></a>")), strict));
            Assert.Equal("SXXP0003", e.getErrorCodeQName().getLocalPart());
        }

        [Fact]
        public void UnreadableOrUnsupportedSourcesAreErrors()
        {
            // A fresh Guid name makes sure the file does not exist; the error message must name
            // the URI.
            string missing = new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml")).AbsoluteUri;
            XPathException e = Assert.Throws<XPathException>(() => parse(new StreamSource(missing)));
            Assert.Contains(missing, e.Message);
            XPathException x = Assert.Throws<XPathException>(() =>
                parse(new StreamSource(new StringReader("<a/>")), config.getParseOptions().withXIncludeAware(true)));
            Assert.Equal("FODC0013", x.getErrorCodeQName().getLocalPart());
            // A null reader is rejected as an argument error, not an XPathException.
            Assert.Throws<Saxon.Ejava.lang.IllegalArgumentException>(() => parse(new StreamSource((TextReader)null)));
        }

        [Fact]
        public void RegexEngineFollowsFlagsThenTheConfiguredDefault()
        {
            UnicodeString re = StringView.tidy("a+");
            // With no engine flag the default engine is used. In "i;j" the text after the
            // semicolon selects the other engine, while "i" makes "AA" match a+ case-blind.
            Assert.IsType<ARegularExpression>(config.compileRegularExpression(re, "", "XP", null));
            RegularExpression j = config.compileRegularExpression(re, "i;j", "XP", null);
            Assert.IsType<JavaRegularExpression>(j);
            Assert.True(j.matches(StringView.tidy("AA")));
            Configuration c = new Configuration();
            c.setConfigurationProperty(Saxon.Api.FeatureKeys.DEFAULT_REGEX_ENGINE, "J");
            Assert.IsType<JavaRegularExpression>(c.compileRegularExpression(re, "", "XP", null));
            // A flag after the semicolon overrides the configured default engine.
            Assert.IsType<ARegularExpression>(c.compileRegularExpression(re, ";s", "XP", null));
        }

        [Fact]
        public void CollationUrisResolveThroughThePlatform()
        {
            // A null URI and the codepoint URI both give the codepoint collator.
            Assert.Same(CodepointCollator.getInstance(), config.getCollation(null));
            Assert.Same(CodepointCollator.getInstance(), config.getCollation(NamespaceConstant.CODEPOINT_COLLATION_URI));
            StringCollator blind = config.getCollation("http://saxon.sf.net/collation?lang=en;ignore-case=yes");
            Assert.True(blind.comparesEqual(StringView.tidy("abc"), StringView.tidy("ABC")));
            // The same URI returns the same instance.
            Assert.Same(blind, config.getCollation("http://saxon.sf.net/collation?lang=en;ignore-case=yes"));
            StringCollator alpha = config.getCollation("http://saxon.sf.net/collation?lang=en&alphanumeric=yes");
            // Alphanumeric collation compares digit runs as numbers, so 9 sorts before 10,
            // although "1" sorts before "9" by codepoint.
            Assert.True(alpha.compareStrings(StringView.tidy("A-9"), StringView.tidy("A-10")) < 0);
            StringCollator uca = config.getCollation("http://www.w3.org/2013/collation/UCA?strength=primary");
            // Primary strength ignores case and accents.
            Assert.True(uca.comparesEqual(StringView.tidy("resume"), StringView.tidy("Résumé")));
            // An unknown collation URI gives null, but a known URI with a bad parameter value
            // throws.
            Assert.Null(config.getCollation("http://example.com/no-such-collation"));
            Assert.Throws<XPathException>(() => config.getCollation("http://saxon.sf.net/collation?ignore-case=maybe"));
        }

        [Fact]
        public void InitializedConfigurationFindsDirectoryCollections()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                File.WriteAllText(Path.Combine(dir, "b.xml"), "<b/>");
                File.WriteAllText(Path.Combine(dir, "a.xml"), "<a/>");
                string uri = new Uri(dir).AbsoluteUri;
                ResourceCollection coll = config.getCollectionFinder()(null, uri);
                Assert.Equal(uri, coll.getCollectionURI());
                // Names come back sorted, although b.xml was written first.
                Assert.Equal(new[] { "a.xml", "b.xml" }, coll.getResourceURIs(null).Select(u => u.Substring(u.LastIndexOf('/') + 1)));
                // A file URI is not a directory collection, so it fails with FODC0002.
                XPathException e = Assert.Throws<XPathException>(() => config.getCollectionFinder()(null, uri + "/a.xml"));
                Assert.Equal("FODC0002", e.getErrorCodeQName().getLocalPart());
                Assert.IsType<Saxon.Impl.Overrides.DotNetLocalizerFactory>(config.getLocalizerFactory());
            }
            finally
            {
                // Recursive delete, because the directory still holds the two files.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DynamicLoaderMakesOnlyTheTypesItKnows()
        {
            IDynamicLoader loader = Saxon.Hej.Version.platform.getDefaultDynamicLoader();
            Assert.IsType<Saxon.Hej.serialize.MessageEmitter>(loader.getInstance("Saxon.Hej.serialize.MessageEmitter", null, null));
            // getInstance can make a type it knows, but getClass is not implemented.
            Assert.Throws<NotImplementedException>(() => loader.getClass("Saxon.Hej.serialize.XMLEmitter", null, null));
        }
    }
}
