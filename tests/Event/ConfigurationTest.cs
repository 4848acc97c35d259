using Saxon.Ejava.lang;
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
            Assert.True(config.getBooleanProperty(Feature<bool>.ALLOW_EXTERNAL_FUNCTIONS));
            Assert.False(config.getBooleanProperty(Feature<bool>.LINE_NUMBERING));

            config.setConfigurationProperty(Feature<bool>.LINE_NUMBERING, true);
            Assert.True(config.getBooleanProperty(Feature<bool>.LINE_NUMBERING));
            // By URI, a boolean feature also takes the strings "false"/"no"...
            config.setConfigurationProperty(Saxon.Api.FeatureKeys.LINE_NUMBERING, "no");
            Assert.Equal(false, config.getConfigurationProperty(Saxon.Api.FeatureKeys.LINE_NUMBERING));
            // ...and an integer feature a numeric string.
            config.setConfigurationProperty(Saxon.Api.FeatureKeys.XPATH_VERSION_FOR_XSD, "31");
            Assert.Equal(31, config.getConfigurationProperty(Feature<int>.XPATH_VERSION_FOR_XSD));

            Assert.Equal(Configuration.XSD11, config.getXsdVersion());
            config.setConfigurationProperty(Feature<string>.XSD_VERSION, "1.0");
            Assert.Equal(Configuration.XSD10, config.getXsdVersion());

            Assert.Throws<IllegalArgumentException>(() => config.setConfigurationProperty(Saxon.Api.FeatureKeys.XSD_VERSION, "2.0"));
            Assert.Throws<IllegalArgumentException>(() => config.setConfigurationProperty(Saxon.Api.FeatureKeys.TIMING, "maybe"));
            Assert.Throws<IllegalArgumentException>(() => config.setConfigurationProperty("http://example.com/no-such-feature", true));
            Assert.Throws<IllegalArgumentException>(() => config.getConfigurationProperty("http://example.com/no-such-feature"));

            // XML 1.0 forbids most control characters; XML 1.1 allows them.
            Assert.False(config.getValidCharacterChecker().test(0x1));
            config.setConfigurationProperty(Feature<string>.XML_VERSION, "1.1");
            Assert.True(config.getValidCharacterChecker().test(0x1));

            // Errors go, with their location and code, to the configuration's logger.
            RecordingLogger log = new RecordingLogger();
            config.setLogger(log);
            config.makePipelineConfiguration().getErrorReporter().report(new XmlProcessingIncident("bad", "XTDE0410", new Loc("a.xml", 3, 5)));
            StandardErrorReporter quiet = (StandardErrorReporter)config.makeErrorReporter();
            quiet.setOutputErrorCodes(false);
            quiet.report(new XmlProcessingIncident("odd", "XTDE0420", Loc.NONE).asWarning());
            Assert.Equal(new[] { "2:Error on line 3 column 5 of a.xml:\n  XTDE0410  bad", "1:Warning:\n  odd" }, log.lines);

            // The open edition licenses nothing.
            Assert.False(config.isLicensedFeature(Configuration.LicenseFeature.SCHEMA_VALIDATION));
            Assert.Throws<LicenseException>(() => config.checkLicensedFeature(Configuration.LicenseFeature.ENTERPRISE_XSLT, "streaming", -1));
        }

        private class RecordingLogger : Logger
        {
            public readonly List<string> lines = new List<string>();

            public override void println(string message, int severity) => lines.Add(severity + ":" + message);
        }
    }
}
