using System;
using System.IO;
using System.Text;
using Saxon.Api;
using Xunit;

namespace Saxon.Tests.Api
{
    /// <summary>A package saved in exported form and loaded again runs as the compiled one does.</summary>
    public class PackageSaveLoadTest
    {
        private static Stream Text(string s) => new MemoryStream(Encoding.UTF8.GetBytes(s));

        private static string Run(Processor p, XsltExecutable exec)
        {
            XsltTransformer t = exec.Load();
            t.SetInputStream(Text("<doc> <item v='2'/><item/> <item v='5' a='1'/></doc>"), new Uri("file:///in.xml"));
            t.SetParameter(new QName("", "p"), new XdmAtomicValue("Q"));
            StringWriter sw = new StringWriter();
            t.Run(p.NewSerializer(sw));
            return sw.ToString();
        }

        [Fact]
        public void SavedPackageLoadsAndRuns()
        {
            Processor p = new Processor();
            string dir = Path.Combine(Path.GetTempPath(), "saved-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "data.xml"), "<d>D</d>");
            XsltPackage pack = p.NewXsltCompiler().CompilePackage(Text(
                "<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:f='urn:f' xmlns:xs='http://www.w3.org/2001/XMLSchema' exclude-result-prefixes='f xs'>" +
                "<xsl:param name='p' select=\"'P'\"/><xsl:variable name='g' select='count(//item)'/><xsl:key name='k' match='item' use='@v'/><xsl:mode name='s' on-no-match='shallow-copy'/>" +
                "<xsl:strip-space elements='*'/><xsl:global-context-item as='document-node()'/><xsl:output omit-xml-declaration='yes' use-character-maps='c'/><xsl:character-map name='c'><xsl:output-character character='§' string='SS'/></xsl:character-map><xsl:decimal-format name='d' decimal-separator=',' grouping-separator='.'/>" +
                "<xsl:function name='f:double' as='xs:double'><xsl:param name='x'/><xsl:sequence select='$x * 2'/></xsl:function>" +
                "<xsl:template match='/'><out n='{$g}' k='{count(key(\"k\", \"5\"))}'><xsl:apply-templates select='//item'/>" +
                "<xsl:call-template name='t'><xsl:with-param name='w' select='7'/></xsl:call-template>" +
                "<xsl:apply-templates select='doc' mode='m'/><xsl:apply-templates select='doc/item[3]' mode='s'/><xsl:value-of select=\"format-number(1.5, '0,0', 'd')\"/>§<xsl:value-of select=\"doc('data.xml'), namespace-uri-from-QName(xs:QName('f:x'))\"/></out></xsl:template>" +
                "<xsl:template match='item[@v] | other'><i><xsl:value-of select='f:double(@v)'/></i></xsl:template>" +
                "<xsl:template match='doc/item' priority='-1'/>" +
                "<xsl:template match='doc' mode='m'><xsl:variable name='l' select='item[last()]'/><m><xsl:for-each select='$l/@*'>" +
                "<xsl:sort select='name()' order='descending'/><xsl:value-of select='name()'/></xsl:for-each></m></xsl:template>" +
                "<xsl:template name='t'><xsl:param name='w'/><xsl:for-each select='1 to 2'><xsl:if test='. = 2'><xsl:value-of select='$p, $w'/></xsl:if></xsl:for-each></xsl:template>" +
                "</xsl:stylesheet>"), new Uri(Path.Combine(dir, "style.xsl")));
            string path = Path.Combine(dir, "saved.sef");
            try
            {
                using (FileStream fs = File.Create(path))
                {
                    pack.Save(fs);
                }
                string expected = "<out n=\"3\" k=\"1\"><i>4</i><i>10</i>Q 7<m>va</m><item v=\"5\" a=\"1\"/>1,5SSD urn:f</out>";
                Assert.Equal(expected, Run(p, pack.Link()));
                Assert.Equal(expected, Run(p, p.NewXsltCompiler().LoadExecutablePackage(new Uri(path))));
                File.WriteAllText(path, "<package xmlns='http://ns.weldelia.com/xslt/export' version='30'><co id='0' vis='private'><nothing/></co></package>");
                Assert.Throws<SaxonApiException>(() => p.NewXsltCompiler().LoadLibraryPackage(new Uri(path)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LoadedLibraryPackageIsUsedByAnotherPackage()
        {
            Processor p = new Processor();
            const string ns = "version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:l='urn:l'";
            XsltPackage lib = p.NewXsltCompiler().CompilePackage(Text("<xsl:package name='urn:lib' package-version='1.2' " + ns + ">" +
                "<xsl:function name='l:twice' visibility='public'><xsl:param name='x'/><xsl:sequence select='$x * 2'/></xsl:function>" +
                "<xsl:template name='l:hello' visibility='public'>hi</xsl:template></xsl:package>"));
            string path = Path.Combine(Path.GetTempPath(), "lib-" + Guid.NewGuid() + ".sef");
            try
            {
                using (FileStream fs = File.Create(path))
                {
                    lib.Save(fs);
                }
                XsltCompiler c = p.NewXsltCompiler();
                c.ImportPackage(c.LoadLibraryPackage(new Uri(path)));
                XsltPackage main = c.CompilePackage(Text("<xsl:stylesheet exclude-result-prefixes='l' " + ns + "><xsl:use-package name='urn:lib' package-version='1.2'/>" +
                    "<xsl:template name='main'><r><xsl:value-of select='l:twice(21)'/><xsl:call-template name='l:hello'/></r></xsl:template></xsl:stylesheet>"));
                Assert.Equal("<r>42hi</r>", RunMain(p, main.Link()));
                using (FileStream fs = File.Create(path))
                {
                    main.Save(fs);
                }
                Assert.Equal("<r>42hi</r>", RunMain(p, p.NewXsltCompiler().LoadExecutablePackage(new Uri(path))));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LoadedLibraryPackageIsOverridden()
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            XsltPackage lib = c.CompilePackage(Text("<xsl:package name='urn:o' package-version='1.0' version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:template name='t' visibility='public'>lib-t</xsl:template><xsl:mode name='m' visibility='public'/><xsl:template match='.' mode='m'>L<xsl:value-of select='.'/></xsl:template>" +
                "<xsl:template name='go' visibility='public'><xsl:call-template name='t'/><xsl:apply-templates select='1, 2' mode='m'/></xsl:template></xsl:package>"));
            string path = Path.Combine(Path.GetTempPath(), "lib-" + Guid.NewGuid() + ".sef");
            try
            {
                using (FileStream fs = File.Create(path))
                {
                    lib.Save(fs);
                }
                c.ImportPackage(c.LoadLibraryPackage(new Uri(path)));
                XsltPackage main = c.CompilePackage(Text("<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:use-package name='urn:o'><xsl:override>" +
                    "<xsl:template name='t'>over-t</xsl:template><xsl:template match='.[. = 2]' mode='m'>O</xsl:template></xsl:override></xsl:use-package>" +
                    "<xsl:template name='main'><xsl:call-template name='go'/></xsl:template></xsl:stylesheet>"));
                Assert.Equal("over-tL1O", RunMain(p, main.Link()));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SavedPackageKeepsItsOverridesOfTheUsedPackage()
        {
            Processor p = new Processor();
            XsltCompiler c = p.NewXsltCompiler();
            const string ns = "version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:f='urn:f' exclude-result-prefixes='f'";
            c.ImportPackage(c.CompilePackage(Text("<xsl:package name='urn:lib' " + ns + "><xsl:function name='f:g' visibility='public'><xsl:param name='x'/><xsl:sequence select=\"'lib-g:' || $x\"/></xsl:function>" +
                "<xsl:template name='t' visibility='public'><lib-t/></xsl:template><xsl:variable name='v' visibility='public' select=\"'lib-v'\"/>" +
                "<xsl:mode name='m' visibility='public'/><xsl:template match='.' mode='m'>lib-m</xsl:template>" +
                "<xsl:template name='show' visibility='public'><s g='{f:g(1)}' v='{$v}'><xsl:call-template name='t'/><xsl:apply-templates select='1' mode='m'/></s></xsl:template></xsl:package>")));
            XsltPackage top = c.CompilePackage(Text("<xsl:package name='urn:top' " + ns + "><xsl:use-package name='urn:lib'><xsl:override><xsl:function name='f:g'><xsl:param name='x'/><xsl:sequence select=\"'top-g:' || $x\"/></xsl:function>" +
                "<xsl:template name='t'><top-t/></xsl:template><xsl:variable name='v' select=\"'top-v'\"/><xsl:template match='.' mode='m'>top-m</xsl:template></xsl:override></xsl:use-package>" +
                "<xsl:template name='main' visibility='public'><r><xsl:call-template name='show'/><d g='{f:g(2)}' v='{$v}'><xsl:call-template name='t'/></d></r></xsl:template></xsl:package>"));
            string path = Path.Combine(Path.GetTempPath(), "top-" + Guid.NewGuid() + ".sef");
            try
            {
                using (FileStream fs = File.Create(path))
                {
                    top.Save(fs);
                }
                string expected = "<r><s g=\"top-g:1\" v=\"top-v\"><top-t/>top-m</s><d g=\"top-g:2\" v=\"top-v\"><top-t/></d></r>";
                Assert.Equal(expected, RunMain(p, top.Link()));
                Assert.Equal(expected, RunMain(p, p.NewXsltCompiler().LoadExecutablePackage(new Uri(path))));
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static string RunMain(Processor p, XsltExecutable exec)
        {
            XsltTransformer t = exec.Load();
            t.InitialTemplate = new QName("", "main");
            StringWriter sw = new StringWriter();
            Serializer s = p.NewSerializer(sw);
            s.SetOutputProperty(new QName("", "omit-xml-declaration"), "yes");
            t.Run(s);
            return sw.ToString();
        }
    }
}
