using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Saxon.Tests.Example
{
    public class TransformExampleTest
    {
        /// <summary>
        /// The example runs as a separate dotnet process; the result is exit code, stdout and
        /// stderr.
        /// </summary>
        private static (int code, string output, string error) Transform(params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // A new, empty directory each run, so the result does not depend on files in a shared
            // licence location.
            psi.Environment["SAXON_LICENSE_DIR"] = Directory.CreateTempSubdirectory().FullName;
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Transform.dll"));
            foreach (string a in args)
            {
                psi.ArgumentList.Add(a);
            }
            using Process p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd(), error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output, error);
        }

        /// <summary>
        /// Sample files are expected beside the test assembly, in a "sample" folder.
        /// </summary>
        private static string Sample(string name) => Path.Combine(AppContext.BaseDirectory, "sample", name);

        [Fact]
        public void TheExampleTransformsTheSampleWithParametersAndReportsStaticErrors()
        {
            (int code, string output, string error) = Transform(Sample("books.xsl"), Sample("books.xml"), "title=Shelf");
            Assert.Equal(0, code);
            Assert.Equal("<?xml version=\"1.0\" encoding=\"UTF-8\"?><catalogue title=\"Shelf\" books=\"3\"><book n=\"1\">Emma</book><book n=\"2\">Ulysses</book>on loan" +
                "<book n=\"3\">Persuasion</book><toc><entry>EMMA</entry><entry>PERSUASION</entry><entry>ULYSSES</entry></toc><sum>6.5</sum>" +
                "<author name=\"Joyce\" books=\"1\"/><author name=\"Austen\" books=\"2\"/><austen>Emma, Persuasion</austen><running>6.5</running><caught/><seen>3</seen></catalogue>", output);
            Assert.Equal("", error);
            // With -licensed the run must give the same output and exit code, and nothing on
            // stderr.
            Assert.Equal((0, output, ""), Transform("-licensed", Sample("books.xsl"), Sample("books.xml"), "title=Shelf"));
            string dir = Directory.CreateTempSubdirectory().FullName;
            string head = "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>\n<xsl:template name='xsl:initial-template'>\n";
            File.WriteAllText(Path.Combine(dir, "syntax.xsl"), head + "<xsl:value-of select='1 +'/></xsl:template></xsl:stylesheet>");
            File.WriteAllText(Path.Combine(dir, "undeclared.xsl"), head + "\n<xsl:value-of select='$nobody'/></xsl:template></xsl:stylesheet>");
            (code, output, error) = Transform(Path.Combine(dir, "syntax.xsl"));
            Assert.Equal(1, code);
            Assert.StartsWith("Error XPST0003 at line 3 of file:", error);
            (code, output, error) = Transform(Path.Combine(dir, "undeclared.xsl"));
            Assert.Equal(1, code);
            Assert.StartsWith("Error XPST0008 at line 4 of file:", error);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void DynamicErrorsAreReportedWithTheLineOfTheirInstruction()
        {
            string dir = Directory.CreateTempSubdirectory().FullName, xsl = Path.Combine(dir, "dynamic.xsl");
            // Line layout: 2 params, 4 replace, 6 attribute after a child, 7 sort, 8 template t.
            // The error lines below depend on this.
            File.WriteAllText(xsl, "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:xs='http://www.w3.org/2001/XMLSchema'>\n" +
                "<xsl:param name='n' as='xs:integer' select='0'/><xsl:param name='w'/>\n" +
                "<xsl:template name='xsl:initial-template'><xsl:value-of select='$n'/>\n" +
                "<xsl:if test=\"$w = '('\"><xsl:value-of select=\"replace('a', $w, 'b')\"/></xsl:if>\n" +
                "<xsl:if test=\"$w = 'p'\"><xsl:call-template name='t'><xsl:with-param name='p' select=\"'x'\"/></xsl:call-template></xsl:if>\n" +
                "<xsl:if test=\"$w = 'a'\"><r><c/><xsl:attribute name='a'/></r></xsl:if>\n" +
                "<xsl:if test=\"$w = 's'\"><xsl:for-each select='1 to 2'><xsl:sort select='.' collation='http://unknown/'/></xsl:for-each></xsl:if></xsl:template>\n" +
                "<xsl:template name='t'><xsl:param name='p' as='xs:integer'/></xsl:template></xsl:stylesheet>");
            foreach ((string arg, string expected) in new[] { ("w=(", "FORX0002 at line 4"), ("w=p", "XTTE0590 at line 8"), ("w=a", "XTDE0410 at line 6"), ("w=s", "XTDE1035 at line 7"), ("n=abc", "FORG0001 at line 2") })
            {
                Assert.StartsWith("Error " + expected + " of file:", Transform(xsl, arg).error);
            }
            File.WriteAllText(xsl, "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>\n<xsl:param name='p' required='yes'/>\n<xsl:template name='main'/></xsl:stylesheet>");
            Assert.StartsWith("Error XTDE0050 at line 2 of file:", Transform("-it:main", xsl).error);
            Directory.Delete(dir, true);
        }
    }
}
