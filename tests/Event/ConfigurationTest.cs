using Saxon.Ejava.lang;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Event
{
    public class ConfigurationTest
    {
        [Fact]
        public void FeaturesAreTypedAndValidated()
        {
            Configuration config = new Configuration();
            // Values are checked against each feature's type and allowed values; unknown feature
            // names fail on both set and get.
            Assert.Throws<IllegalArgumentException>(() => config.setConfigurationProperty(Saxon.Api.FeatureKeys.XSD_VERSION, "2.0"));
            Assert.Throws<IllegalArgumentException>(() => config.setConfigurationProperty(Saxon.Api.FeatureKeys.TIMING, "maybe"));
            Assert.Throws<IllegalArgumentException>(() => config.setConfigurationProperty("http://example.com/no-such-feature", true));
            Assert.Throws<IllegalArgumentException>(() => config.getConfigurationProperty("http://example.com/no-such-feature"));

            // XML 1.0 forbids most control characters; XML 1.1 allows them.
            Assert.False(config.getValidCharacterChecker().test(0x1));
            config.setConfigurationProperty(Feature<string>.XML_VERSION, "1.1");
            Assert.True(config.getValidCharacterChecker().test(0x1));

            // Errors are written with their location and code.
            Assert.IsType<StandardErrorReporter>(config.makePipelineConfiguration().getErrorReporter());
            RecordingLogger log = new RecordingLogger();
            // Each logged line is prefixed with its severity: 2 for an error, 1 for a warning. The
            // quiet reporter omits the code, and Loc.NONE omits the location.
            new StandardErrorReporter(log).report(new XmlProcessingIncident("bad", "XTDE0410", new Loc("a.xml", 3, 5)));
            StandardErrorReporter quiet = new StandardErrorReporter(log);
            quiet.setOutputErrorCodes(false);
            quiet.report(new XmlProcessingIncident("odd", "XTDE0420", Loc.NONE).asWarning());
            Assert.Equal(new[] { "2:Error on line 3 column 5 of a.xml:\n  XTDE0410  bad", "1:Warning:\n  odd" }, log.lines);

            // The open edition licenses nothing.
            Assert.False(config.isLicensedFeature(Configuration.LicenseFeature.SCHEMA_VALIDATION));
            Assert.Throws<LicenseException>(() => config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT, "streaming", -1));
        }

        [Fact]
        public void FeaturesChangeWhatAStylesheetDoes()
        {
            Saxon.Api.Processor p = new Saxon.Api.Processor();
            // Primary strength ignores case, so compare('a', 'A') is 0.
            p.SetConfigurationProperty(Saxon.Api.Feature.DEFAULT_COLLATION, "http://www.w3.org/2013/collation/UCA?strength=primary");
            p.SetConfigurationProperty(Saxon.Api.Feature.DEFAULT_COLLECTION, "urn:c");
            // Every collection, including the default "urn:c", is empty, so count(collection()) is
            // 0.
            p.SetConfigurationProperty(Saxon.Api.Feature.COLLECTION_FINDER, (CollectionFinder)((context, uri) => Saxon.Hej.functions.CollectionFn.EMPTY_COLLECTION));
            // With xsl:evaluate disabled the fallback runs, giving "off".
            p.SetConfigurationProperty(Saxon.Api.Feature.DISABLE_XSL_EVALUATE, true);
            // Enabled assertions make the false test raise XTMM9001, which the catch returns.
            p.SetConfigurationProperty(Saxon.Api.Feature.XSLT_ENABLE_ASSERTIONS, true);
            Saxon.Api.XsltTransformer t = p.NewXsltCompiler().Compile(new MemoryStream(Encoding.UTF8.GetBytes(
                "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template name='main'>" +
                "<xsl:value-of select=\"compare('a', 'A'), count(collection())\"/>|<xsl:evaluate xpath=\"'on'\"><xsl:fallback>off</xsl:fallback></xsl:evaluate>|" +
                "<xsl:try><xsl:assert test='false()'/><xsl:catch select='local-name-from-QName($err:code)' xmlns:err='http://www.w3.org/2005/xqt-errors'/></xsl:try></xsl:template></xsl:stylesheet>")),
                new System.Uri("file:///s.xsl")).Load();
            t.InitialTemplate = new Saxon.Api.QName("", "main");
            Saxon.Api.XdmDestination result = new Saxon.Api.XdmDestination();
            t.Run(result);
            Assert.Equal("0 0|off|XTMM9001", result.XdmNode.StringValue);

            // Set after the transformer was loaded, yet it still applies to the source parsed for
            // the next run.
            p.SetConfigurationProperty(Saxon.Api.Feature.LINE_NUMBERING, true);
            // Cleared so this run starts from the source document.
            t.InitialTemplate = null;
            t.SetInputStream(new MemoryStream(Encoding.UTF8.GetBytes("<a>\n<b/></a>")), new System.Uri("file:///a.xml"));
            t.Run(new Saxon.Api.XdmDestination());
            Assert.Equal(2, t.InitialContextNode.Children().Single().Children().Last().Implementation.getLineNumber());
        }

        private class RecordingLogger : Logger
        {
            public readonly List<string> lines = new List<string>();

            public override void println(string message, int severity) => lines.Add(severity + ":" + message);
        }
    }
}
