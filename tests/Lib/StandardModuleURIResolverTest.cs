using System.IO;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.lib;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Lib
{
    public class StandardModuleURIResolverTest
    {
        [Fact]
        public void HintsResolveAgainstTheBaseUriAndFailuresAreXqst0059()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                File.WriteAllText(Path.Combine(dir, "m.xq"), "module namespace m='urn:m';");
                string baseUri = new System.Uri(Path.Combine(dir, "main.xq")).AbsoluteUri;
                var resolver = new StandardModuleURIResolver(new Configuration());
                // The relative hint resolves against the directory of main.xq.
                StreamSource[] found = resolver.resolve("urn:m", baseUri, new[] { "m.xq" });
                Assert.EndsWith("/m.xq", found[0].getSystemId());
                using (var r = new StreamReader(found[0].getInputStream()))
                    Assert.StartsWith("module", r.ReadToEnd());
                // Three failures: no hints, a hint naming no file, and a relative hint with no
                // base URI. Each must raise XQST0059.
                foreach (string[] hints in new[] { new string[0], new[] { "absent.xq" }, new[] { "no-base-to-resolve-against" } })
                {
                    // Only the third case drops the base URI.
                    string b = hints.Length == 1 && hints[0].StartsWith("no") ? null : baseUri;
                    var e = Assert.Throws<XPathException>(() => resolver.resolve("urn:m", b, hints));
                    Assert.Equal("XQST0059", e.getErrorCodeQName().getLocalPart());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
