using System;
using System.IO;
using Saxon.Api;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Licence
{
    /// <summary>The licensed edition (EnterpriseConfiguration) with no licence.</summary>
    public class LicensedProcessorTest
    {
        private static string Run(Processor p, string body)
        {
            StringWriter sw = new StringWriter();
            Serializer s = p.NewSerializer(sw);
            s.SetOutputProperty(new QName("", "omit-xml-declaration"), "yes");
            XsltTransformer t = LicenceGateTest.Compile(p, body).Load();
            t.InitialTemplate = new QName("", "main");
            t.Run(s);
            return sw.ToString();
        }

        [Fact]
        public void WithoutLicenceOpenJobsRunAndLicensedFeaturesAreRefused()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", dir);
            try
            {
                string plain = "<xsl:template name='main'><r><xsl:for-each select='1 to 3'><i n='{.}'/></xsl:for-each></r></xsl:template>";
                // With no licence, the licensed processor gives the open edition's output for
                // features the open edition has.
                Assert.Equal(Run(new Processor(false), plain), Run(new Processor(true), plain));
                Processor p = new Processor(true);
                LicenseException e = Assert.Throws<LicenseException>(() => p.NewXsltCompiler().SchemaAware = true);
                // Here the reason is 3. The messages are worded as "A license is needed to use",
                // unlike those of the open edition.
                Assert.Equal(3, e.getReason());
                Assert.Contains("A license is needed to use schema-aware XSLT", e.Message);
                XsltCompiler c = p.NewXsltCompiler();
                string message = null;
                c.ErrorReporter = err => message ??= err.Message;
                Assert.Throws<SaxonApiException>(() => c.Compile(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                    "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:import-schema namespace='urn:s'/></xsl:stylesheet>")), new Uri("file:///s.xsl")));
                Assert.Contains("A license is needed to use xsl:import-schema", message);
                // An extension function is refused at compile time, and the message gives its name
                // and arity.
                e = Assert.Throws<LicenseException>(() => LicenceGateTest.Compile(p, "<xsl:template name='main'><xsl:value-of select='saxon:current-mode-name()'/></xsl:template>"));
                Assert.Contains("A license is needed to use saxon:current-mode-name#0", e.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ElementAvailableAnswersAsInTheOpenEdition()
        {
            Assert.Equal("true false", Run(new Processor(true), "<xsl:template name='main'><xsl:value-of select=\"element-available('xsl:iterate'), element-available('xsl:nothing')\"/></xsl:template>"));
        }

        [Fact]
        public void WithoutLicenceQueriesRunAndUpdatesAreRefused()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", dir);
            try
            {
                Saxon.Hej.Configuration config = new Processor(true).JProcessor.getUnderlyingConfiguration();
                Saxon.Hej.query.StaticQueryContext sqc = config.newStaticQueryContext();
                Saxon.Hej.query.XQueryExpression q = sqc.compileQuery("string-join(for $i in 1 to 3 return $i * 2, ',')");
                // Plain queries need no licence.
                Assert.Equal("2,4,6", q.iterator(new Saxon.Hej.query.DynamicQueryContext(config)).next().getStringValue());
                sqc.setUpdatingEnabled(true);
                // With updating turned on, the compile is refused. Only the message is pinned, not
                // the exception type.
                Assert.Contains("XQuery Update requires", Assert.ThrowsAny<Exception>(() => sqc.compileQuery("delete node /a")).Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SAXON_LICENSE_DIR", null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LicenceFileWhoseSignatureDoesNotVerifyIsRefusedAsInvalid()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The file has the expected keys, but its signature does not verify. The failure
                // comes when the property is set, with reason 2.
                File.WriteAllText(file, "Serial=T1\nIssued=2026-08-01\nSignature2024=" + new string('0', 128) + "\n");
                Processor p = new Processor(true);
                Assert.Equal(2, Assert.Throws<LicenseException>(() => p.SetConfigurationProperty(Feature.LICENSE_FILE_LOCATION, file)).getReason());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
