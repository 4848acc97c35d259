using System;
using System.IO;
using System.Text;
using Saxon.Api;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Licence
{
    public class LicenceGateTest
    {
        private const string Head = "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:saxon='http://saxon.sf.net/'>";

        internal static XsltExecutable Compile(Processor p, string body) =>
            p.NewXsltCompiler().Compile(new MemoryStream(Encoding.UTF8.GetBytes(Head + body + "</xsl:stylesheet>")), new Uri("file:///style.xsl"));

        [Fact]
        public void OpenEditionRefusesLicensedFeaturesWithTheLicenceMessage()
        {
            // Processor(false) is the open edition, which refuses schema awareness as soon as it
            // is set.
            Processor p = new Processor(false);
            LicenseException e = Assert.Throws<LicenseException>(() => p.NewXsltCompiler().SchemaAware = true);
            Assert.Contains("(schema-aware XSLT) requires a licensed edition", e.Message);
            XsltCompiler c = p.NewXsltCompiler();
            string message = null;
            // ??= keeps only the first reported error, since one compile may report several.
            c.ErrorReporter = err => message ??= err.Message;
            // The refusal of xsl:import-schema goes through the error reporter, and Compile then
            // throws.
            Assert.Throws<SaxonApiException>(() => c.Compile(new MemoryStream(Encoding.UTF8.GetBytes(Head + "<xsl:import-schema namespace='urn:s'/></xsl:stylesheet>")), new Uri("file:///s.xsl")));
            Assert.Contains("(xsl:import-schema) requires a licensed edition", message);
        }

        [Fact]
        public void ConfigurationFileSetsGlobalFeatures()
        {
            Configuration config = new Configuration();
            config.readConfigurationFile(new StreamSource(new StringReader(
                "<configuration xmlns='http://saxon.sf.net/ns/configuration'><global timing='true' xsd-version='1.0'/></configuration>")));
            Assert.True(config.getBooleanProperty(Feature<bool>.TIMING));
            Assert.Equal(Configuration.XSD10, config.getXsdVersion());
            // A value that is not a boolean is rejected.
            Assert.Throws<XPathException>(() => config.readConfigurationFile(new StreamSource(new StringReader(
                "<configuration xmlns='http://saxon.sf.net/ns/configuration'><global timing='maybe'/></configuration>"))));
            // An extension element declared in the configuration file is refused.
            Assert.Throws<XPathException>(() => config.readConfigurationFile(new StreamSource(new StringReader(
                "<configuration xmlns='http://saxon.sf.net/ns/configuration'><xslt><extensionElement namespace='urn:x' factory='F'/></xslt></configuration>"))));
            // A root outside the configuration namespace is rejected.
            Assert.Throws<XPathException>(() => config.readConfigurationFile(new StreamSource(new StringReader("<config/>"))));
        }
    }
}
