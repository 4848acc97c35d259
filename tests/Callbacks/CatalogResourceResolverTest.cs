using System.IO;
using System.Xml;
using Saxon.Callbacks;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Xunit;
using ResolverFeature = XmlResolver.Features.ResolverFeature;

namespace Saxon.Tests.Callbacks
{
    public class CatalogResourceResolverTest
    {
        private static string Read(StreamSource s)
        {
            using var r = new StreamReader(s.getInputStream());
            return r.ReadToEnd();
        }

        [Fact]
        public void ResolversMapThroughCatalogsThenFallBackToDirectAccess()
        {
            // A fresh temporary directory, removed in the finally block whatever the outcome.
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                File.WriteAllText(Path.Combine(dir, "mapped.txt"), "from catalog");
                File.WriteAllText(Path.Combine(dir, "local.txt"), "direct");
                File.WriteAllText(Path.Combine(dir, "ent.txt"), "entity text");
                // Catalog targets are relative names, resolved against the catalog file's
                // directory.
                File.WriteAllText(Path.Combine(dir, "catalog.xml"),
                    "<catalog xmlns='urn:oasis:names:tc:entity:xmlns:xml:catalog'>" +
                    "<uri name='http://example.com/a.txt' uri='mapped.txt'/>" +
                    "<system systemId='http://example.com/ent.txt' uri='ent.txt'/></catalog>");
                Configuration config = new Configuration();
                // The cast holds because the configuration's default resolver is a
                // CatalogResourceResolver.
                var catalog = (CatalogResourceResolver)config.getResourceResolver();
                catalog.setFeature(ResolverFeature.CATALOG_FILES, new[] { Path.Combine(dir, "catalog.xml") });
                var direct = new DirectResourceResolver(config);
                // File URI of a doc.xml that does not exist; only its directory matters for
                // resolving relative names.
                string baseUri = new System.Uri(Path.Combine(dir, "doc.xml")).AbsoluteUri;

                // A mapped URI is read from the catalog's target.
                var mapped = (StreamSource)new JJ_ResourceRequest { uri = "http://example.com/a.txt" }.resolve(catalog, direct);
                Assert.Equal("from catalog", Read(mapped));
                // The system id is that of the mapped target, not the requested URI.
                Assert.EndsWith("/mapped.txt", mapped.getSystemId());

                // An unmapped relative URI: the catalog declines, direct access resolves it against the base URI.
                var request = new JJ_ResourceRequest { uri = "local.txt", baseUri = baseUri };
                Assert.Null(catalog.resolve(request));
                Assert.Equal("direct", Read((StreamSource)request.resolve(catalog, direct)));

                // Nothing to resolve: a relative URI without base gives null; a missing file is an error.
                Assert.Null(new JJ_ResourceRequest { uri = "local.txt" }.resolve(null, catalog, direct));
                var e = Assert.Throws<XPathException>(() => new JJ_ResourceRequest { uri = "missing.txt", baseUri = baseUri }.resolve(catalog, direct));
                // A missing file raises an error that carries no error code.
                Assert.Null(e.getErrorCodeQName());

                // XmlReader fetches an external entity through the configuration's resolver.
                string xml = "<!DOCTYPE d [<!ENTITY e SYSTEM 'http://example.com/ent.txt'>]><d>&e;</d>";
                // DtdProcessing.Parse lets the entity declaration be read. The wrapper sends the
                // entity's system id through the catalog, which maps it to ent.txt.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = new XmlResolverWrappingResourceResolver(config.getResourceResolver()) };
                using XmlReader reader = XmlReader.Create(new StringReader(xml), settings, baseUri);
                var doc = new XmlDocument();
                doc.Load(reader);
                Assert.Equal("entity text", doc.DocumentElement.InnerText);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
