using System;
using System.IO;
using Xunit;

namespace Saxon.Tests.Functions
{
    /// <summary>The EXPath file and binary modules, in the standard function library of a configuration that offers them.</summary>
    public class ExpathFunctionsTest
    {
        /// <summary>
        /// Every helper call evaluates at level 31. Err gives the error code, which is what the
        /// asserts compare against.
        /// </summary>
        private static string X(string xpath) => Behind.X(xpath, level: 31);

        private static string Err(string xpath) => Behind.Err(xpath, level: 31);

        [Fact]
        public void FileFunctionsWriteReadListAndDelete()
        {
            // A unique directory name keeps repeated or parallel runs apart. The finally block
            // removes the directory whatever happens.
            string dir = Path.Combine(Path.GetTempPath(), "extfn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // This is an XPath string literal for the directory with a trailing separator, so
                // each path is built as d || 'name'.
                string d = "'" + dir + Path.DirectorySeparatorChar + "'";
                // The write, append and create-dir functions all return the empty sequence, so the
                // combined result is "".
                Assert.Equal("", X("file:write-text(" + d + " || 'a.txt', 'hello'), file:append-text(" + d + " || 'a.txt', ' world'), " +
                    "file:write-text-lines(" + d + " || 'b.txt', ('x', 'y')), file:create-dir(" + d + " || 'sub')"));
                Assert.Equal("hello world", File.ReadAllText(Path.Combine(dir, "a.txt")));
                // A size of 11 is the byte length of "hello world" after the append.
                Assert.Equal("hello world|x|y|11|true|false|true", X("file:read-text(" + d + " || 'a.txt'), file:read-text-lines(" + d + " || 'b.txt'), " +
                    "file:size(" + d + " || 'a.txt'), file:exists(" + d + " || 'a.txt'), file:is-dir(" + d + " || 'a.txt'), file:is-dir(" + d + " || 'sub')"));
                // file:list marks a directory with a trailing separator. sort makes the result
                // independent of the file system's listing order.
                Assert.Equal("a.txt|b.txt|sub" + Path.DirectorySeparatorChar, X("sort(file:list(" + d + "))"));
                // The third argument is a name pattern and false() means not recursive, so b.txt
                // and sub are left out.
                Assert.Equal("a.txt", X("file:list(" + d + ", false(), 'a*')"));
                string uri = "'" + new Uri(Path.Combine(dir, "a.txt")) + "'";
                // Reading the same file through the Saxon URI function and through
                // file:read-binary must give equal binary values.
                Assert.Equal("true", Behind.X("saxon:read-binary-resource(" + uri + ") eq file:read-binary(" + d + " || 'a.txt')", true, 31));
                Assert.Equal("false", X("file:delete(" + d + " || 'a.txt'), file:exists(" + d + " || 'a.txt')"));
                Assert.Equal("not-found", Err("file:read-text(" + d + " || 'a.txt')"));
                // Once the file is deleted, the Saxon function reports its own code, not the
                // EXPath not-found.
                Assert.Equal("SXJE0053", Behind.Err("saxon:read-binary-resource(" + uri + ")", true, 31));
                // A missing source is reported as not-found even though the target is fine.
                Assert.Equal("not-found", Err("file:copy(" + d + " || 'a.txt', " + d + " || 'c.txt')"));
                // The target's parent directory is not created, so the copy fails with no-dir.
                Assert.Equal("no-dir", Err("file:copy(" + d + " || 'b.txt', " + d + " || 'no/c.txt')"));
            }
            finally
            {
                // Deleting recursively also removes sub and any files left behind when an
                // assertion fails part way.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WriteBinaryAtOffsetZeroKeepsTheRestOfTheFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "extfn-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                File.WriteAllText(path, "hello");
                // Writing at offset 0 overwrites only as many bytes as are given. The rest of
                // "hello" stays, which gives "Hillo".
                Assert.Equal("", X("file:write-binary('" + path + "', xs:base64Binary('SGk='), 0)"));
                Assert.Equal("Hillo", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileFunctionsOnlyWhereExternalFunctionsAreAllowed()
        {
            // Each call builds a fresh configuration, so the property applies only to that
            // evaluator.
            string Exists(bool allowed)
            {
                var config = new Saxon.Eej.config.EnterpriseConfiguration();
                // When external functions are not allowed, the file functions are unknown at
                // compile time. The result is then XPST0017 rather than a runtime error.
                config.setConfigurationProperty(Saxon.Hej.lib.Feature<bool>.ALLOW_EXTERNAL_FUNCTIONS, allowed);
                var xpe = new Saxon.Hej.sxpath.XPathEvaluator(config);
                xpe.getStaticContext().declareNamespace("file", Saxon.Hej.om.NamespaceUri.EXPATH_FILE);
                try
                {
                    var exp = xpe.createExpression("file:exists('.')");
                    return exp.evaluate(exp.createDynamicContext(null))[0].getStringValue();
                }
                catch (Saxon.Hej.trans.XPathException e)
                {
                    // The XPST0017 comes from createExpression and is caught here.
                    return e.getErrorCodeQName().getLocalPart();
                }
            }
            Assert.Equal("XPST0017|true", Exists(false) + "|" + Exists(true));
        }

        [Fact]
        public void BinaryFunctionsOnBytes()
        {
            // Hex output is upper case whatever the input case. bin:part without a length takes
            // everything from offset 1 on. bin:find gives a zero-based offset. 258 packed into 2
            // bytes unpacks back to 258.
            Assert.Equal("0AFF|10|255|3|0AFF01|FF|0AF0|1|258|Hé|C3A9",
                X("let $h := function($b) { string(xs:hexBinary($b)) } return ($h(bin:hex('0aFF')), bin:to-octets(bin:hex('0aFF')), " +
                  "bin:length(bin:join((bin:hex('0aFF'), bin:hex('01')))), $h(bin:join((bin:hex('0aFF'), bin:from-octets(1)))), " +
                  "$h(bin:part(bin:hex('0aFF'), 1)), $h(bin:and(bin:hex('0aFF'), bin:hex('FFF0'))), bin:find(bin:hex('0aFF01'), 0, bin:hex('FF')), " +
                  "bin:unpack-unsigned-integer(bin:pack-integer(258, 2), 0, 2), bin:decode-string(bin:hex('48C3A9')), $h(bin:encode-string('é')))"));
            // Offset 3 lies beyond the two bytes of the value.
            Assert.Equal("index-out-of-range", Err("bin:part(bin:hex('0aFF'), 3)"));
        }

        [Fact]
        public void PartWithoutLengthTakesHexBinary()
        {
            // The two-argument bin:part accepts an xs:hexBinary argument, not only base64Binary.
            Assert.Equal("FF", X("string(xs:hexBinary(bin:part(xs:hexBinary('0aFF'), 1)))"));
        }
    }
}
