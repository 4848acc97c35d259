using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Ejava.lang;
using Xunit;
using ApiFeature = Saxon.Api.Feature;

namespace Saxon.Tests.Lib
{
    public class ParseOptionsTest
    {
        [Fact]
        public void ChangesMakeCopiesAndConfigurationFeaturesSetTheDefaults()
        {
            ParseOptions a = new ParseOptions();
            // Each with... call returns a new object and leaves a unchanged.
            ParseOptions b = a.withSchemaValidationMode(Validation.STRICT).withExpandAttributeDefaults(false);
            Assert.Equal(Validation.DEFAULT, a.getSchemaValidationMode());
            Assert.True(a.isExpandAttributeDefaults());
            Assert.Equal(Validation.STRICT, b.getSchemaValidationMode());
            Assert.False(b.isExpandAttributeDefaults());

            Configuration config = new Configuration();
            ParseOptions d = config.getParseOptions();
            // The defaults are: schema validation STRIP, DTD validation SKIP, and ignorable
            // whitespace stripping.
            Assert.Equal(Validation.STRIP, d.getSchemaValidationMode());
            Assert.Equal(Validation.SKIP, d.getDTDValidationMode());
            Assert.Same(IgnorableSpaceStrippingRule.INSTANCE, d.getSpaceStrippingRule());

            // These properties take string names ("lax", "all"). DTD_VALIDATION takes a boolean,
            // and true maps to STRICT.
            config.setConfigurationProperty(Saxon.Api.FeatureKeys.SCHEMA_VALIDATION_MODE, "lax");
            config.setConfigurationProperty(Saxon.Api.FeatureKeys.STRIP_WHITESPACE, "all");
            config.setConfigurationProperty(Saxon.Api.FeatureKeys.DTD_VALIDATION, true);
            d = config.getParseOptions();
            Assert.Equal(Validation.LAX, d.getSchemaValidationMode());
            Assert.Same(AllElementsSpaceStrippingRule.INSTANCE, d.getSpaceStrippingRule());
            Assert.Equal(Validation.STRICT, d.getDTDValidationMode());

            // A pipeline starts with the configuration's options; its xsi:schemaLocation switch is one of them.
            var pipe = config.makePipelineConfiguration();
            Assert.Equal(Validation.LAX, pipe.getParseOptions().getSchemaValidationMode());
            // The pipeline holds its own copy, so this change does not reach the configuration.
            pipe.setUseXsiSchemaLocation(false);
            Assert.False(pipe.getParseOptions().isUseXsiSchemaLocation());
            Assert.True(config.getParseOptions().isUseXsiSchemaLocation());
            // Values outside the known names are rejected rather than ignored.
            Assert.Throws<IllegalArgumentException>(() => config.setConfigurationProperty(Saxon.Api.FeatureKeys.STRIP_WHITESPACE, "some"));
            Assert.Throws<IllegalArgumentException>(() => config.setConfigurationProperty(Saxon.Api.FeatureKeys.SCHEMA_VALIDATION_MODE, "loose"));
        }

        [Fact]
        public void ValidationModeNamesRoundTrip()
        {
            foreach (int mode in new[] { Validation.STRIP, Validation.STRICT, Validation.LAX, Validation.PRESERVE, Validation.DEFAULT, Validation.BY_TYPE })
            {
                // describe and getCode round-trip. getCode also accepts the decimal form of the
                // code.
                Assert.Equal(mode, Validation.getCode(Validation.describe(mode)));
                Assert.Equal(mode, Validation.getCode(mode.ToString()));
            }
            // "skip" is accepted as another name for STRIP.
            Assert.Equal(Validation.STRIP, Validation.getCode("skip"));
            // "7" is the code of no mode, so it is rejected like an unknown name.
            Assert.Throws<IllegalArgumentException>(() => Validation.getCode("7"));
            Assert.Throws<IllegalArgumentException>(() => Validation.describe(-1));
        }
    }
}
