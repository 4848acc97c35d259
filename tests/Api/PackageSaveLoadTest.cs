using System;
using System.IO;
using System.Text;
using Saxon.Api;
using Saxon.Ejavax.xml.transform.stream;
using Xunit;
using static Saxon.Tests.Licence.Behind;
using Compilation = Saxon.Hej.style.Compilation;

namespace Saxon.Tests.Api
{
    /// <summary>
    /// Saving a package is licensed; behind the check, a package the licensed exporter writes loads (with the API) and runs as the
    /// compiled one does.
    /// </summary>
    public class PackageSaveLoadTest
    {
        private static Stream Text(string s) => new MemoryStream(Encoding.UTF8.GetBytes(s));

        /// <summary>
        /// With main set, runs the template named main with no source and no parameter. Otherwise
        /// runs on a fixed three-item document with p set to Q. The XML declaration is omitted so
        /// results compare as bare strings.
        /// </summary>
        private static string Run(Processor p, XsltExecutable exec, bool main = false)
        {
            XsltTransformer t = exec.Load();
            if (main)
            {
                t.InitialTemplate = new QName("", "main");
            }
            else
            {
                // The items are v=2, one with no v, and v=5 with a=1. The expected output in the
                // export test depends on exactly this shape.
                t.SetInputStream(Text("<doc> <item v='2'/><item/> <item v='5' a='1'/></doc>"), new Uri("file:///in.xml"));
                t.SetParameter(new QName("", "p"), new XdmAtomicValue("Q"));
            }
            StringWriter sw = new StringWriter();
            Serializer s = p.NewSerializer(sw);
            s.SetOutputProperty(new QName("", "omit-xml-declaration"), "yes");
            t.Run(s);
            return sw.ToString();
        }

        /// <summary>
        /// Compiles into c, or into NewCompilation(30) when none is given. The uri is passed as the
        /// system id, so relative references such as doc('data.xml') resolve against it.
        /// </summary>
        private static Compilation CompileBehind(string text, Uri uri, Compilation c = null)
        {
            c ??= NewCompilation(30);
            c.compilePackage(new StreamSource(new StringReader(text), uri.ToString()));
            return c;
        }

        [Fact]
        public void SaveIsRefusedWithoutLicence()
        {
            // A processor built with the licensed flag must refuse too, so the flag alone does not
            // allow saving.
            foreach (bool licensed in new[] { false, true })
            {
                Processor p = new Processor(licensed);
                XsltPackage pack = p.NewXsltCompiler().CompilePackage(Text("<xsl:stylesheet version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template name='main'><r/></xsl:template></xsl:stylesheet>"));
                MemoryStream ms = new MemoryStream();
                Assert.Contains("requires a license", Assert.Throws<SaxonApiException>(() => pack.Save(ms)).Message);
                // The refusal must come before any byte reaches the stream.
                Assert.Equal(0, ms.Length);
            }
        }

        [Fact]
        public void ExportedPackageLoadsAndRuns()
        {
            // data.xml sits beside the stylesheet's base URI, so doc('data.xml') still resolves
            // from the exported package.
            string dir = Directory.CreateTempSubdirectory().FullName, path = Path.Combine(dir, "saved.sef");
            File.WriteAllText(Path.Combine(dir, "data.xml"), "<d>D</d>");
            Compilation compiled = CompileBehind(
                "<xsl:stylesheet version='4.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:f='urn:f' xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:saxon='http://saxon.sf.net/' exclude-result-prefixes='#all'>" +
                "<xsl:param name='p' select=\"'P'\"/><xsl:variable name='g' select='count(//item)'/><xsl:key name='k' match='item' use='@v'/><xsl:mode name='s' on-no-match='shallow-copy'/>" +
                "<xsl:strip-space elements='*'/><xsl:global-context-item as='document-node()'/><xsl:output omit-xml-declaration='yes' use-character-maps='c'/><xsl:character-map name='c'><xsl:output-character character='§' string='SS'/></xsl:character-map><xsl:decimal-format name='d' decimal-separator=',' grouping-separator='.'/>" +
                "<xsl:function name='f:double' as='xs:double'><xsl:param name='x'/><xsl:sequence select='$x * 2'/></xsl:function>" +
                "<xsl:template match='/'><out n='{$g}' k='{count(key(\"k\", \"5\"))}'><xsl:apply-templates select='//item'/>" +
                "<xsl:call-template name='t'><xsl:with-param name='w' select='7'/></xsl:call-template>" +
                "<xsl:apply-templates select='doc' mode='m'/><xsl:apply-templates select='doc/item[3]' mode='s'/><xsl:value-of select=\"format-number(1.5, '0,0', 'd')\"/>§<xsl:value-of select=\"doc('data.xml'), namespace-uri-from-QName(xs:QName('f:x'))\"/>" +
                "<xsl:variable name='a' as='array(*)'><xsl:array for-each='1 to 3' select='. * 2'/></xsl:variable><xsl:for-each select='1 to 3' saxon:threads='2'><xsl:value-of select='$a(.)'/></xsl:for-each><xsl:value-of select=\"accumulator-after('c')\"/></out></xsl:template>" +
                "<xsl:accumulator name='c' initial-value='0'><xsl:accumulator-rule match='item' select='$value + 1'/></xsl:accumulator>" +
                "<xsl:template match='item[@v] | other'><i><xsl:value-of select='f:double(@v)'/></i></xsl:template>" +
                "<xsl:template match='doc/item' priority='-1'/>" +
                "<xsl:template match='doc' mode='m'><xsl:variable name='l' select='item[last()]'/><m><xsl:for-each select='$l/@*'>" +
                "<xsl:sort select='name()' order='descending'/><xsl:value-of select='name()'/></xsl:for-each></m></xsl:template>" +
                "<xsl:template name='t'><xsl:param name='w'/><xsl:for-each select='1 to 2'><xsl:if test='. = 2'><xsl:value-of select='$p, $w'/></xsl:if></xsl:for-each></xsl:template>" +
                "</xsl:stylesheet>", new Uri(Path.Combine(dir, "style.xsl")), NewCompilation());
            try
            {
                Export(compiled.getPackageData(), path);
                Processor p = new Processor(true);
                // n=3 counts the items, and k=1 is the single item with v=5. 4 and 10 are f:double
                // of 2 and 5; the item without v falls to the priority -1 rule and writes nothing.
                // Q 7 is p and w from the second loop pass. va is the last item's attribute names
                // sorted descending. 1,5 uses format d, and § maps to SS. 246 comes from the
                // array, and 3 is the accumulator after all items.
                Assert.Equal("<out n=\"3\" k=\"1\"><i>4</i><i>10</i>Q 7<m>va</m><item v=\"5\" a=\"1\"/>1,5SSD urn:f2463</out>", Run(p, p.NewXsltCompiler().LoadExecutablePackage(new Uri(path))));
                // The file is replaced by a minimal export, and loading it as a library must throw
                // instead of yielding a package.
                File.WriteAllText(path, "<package xmlns='http://ns.weldelia.com/xslt/export' version='30'><co id='0' vis='private'><nothing/></co></package>");
                Assert.Throws<SaxonApiException>(() => p.NewXsltCompiler().LoadLibraryPackage(new Uri(path)));
            }
            finally
            {
                // The recursive delete removes the export and data.xml even when an assertion
                // fails.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ExportedLibraryPackageIsUsedAndOverridesKept()
        {
            const string ns = "version='3.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'";
            // show refers to the public template, variable and mode, so overrides made by a using
            // package become visible through show.
            Compilation lib = CompileBehind("<xsl:package name='urn:lib' package-version='1.2' " + ns + ">" +
                "<xsl:template name='t' visibility='public'><lib-t/></xsl:template><xsl:variable name='v' visibility='public' select=\"'lib-v'\"/>" +
                "<xsl:mode name='m' visibility='public'/><xsl:template match='.' mode='m'>lib-m<xsl:value-of select='.'/></xsl:template>" +
                "<xsl:template name='show' visibility='public'><s v='{$v}'><xsl:call-template name='t'/><xsl:apply-templates select='1, 2' mode='m'/></s></xsl:template></xsl:package>", new Uri("file:///lib.xsl"));
            string top = "<xsl:package name='urn:top' " + ns + "><xsl:use-package name='urn:lib' package-version='1.2'><xsl:override>" +
                "<xsl:template name='t'><top-t/></xsl:template><xsl:variable name='v' select=\"'top-v'\"/><xsl:template match='.[. = 2]' mode='m'>top-m</xsl:template></xsl:override></xsl:use-package>" +
                "<xsl:template name='main' visibility='public'><r><xsl:call-template name='show'/><d v='{$v}'><xsl:call-template name='t'/></d></r></xsl:template></xsl:package>";
            // top-v and top-t show that overrides reach references inside the library. lib-m1
            // followed by top-m shows the overriding rule replaces only the match for 2.
            const string expected = "<r><s v=\"top-v\"><top-t/>lib-m1top-m</s><d v=\"top-v\"><top-t/></d></r>";
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // the library loaded is used (and overridden) by a package compiled with the API
                Export(lib.getPackageData(), Path.Combine(dir, "lib.sef"));
                Processor p = new Processor(true);
                XsltCompiler c = p.NewXsltCompiler();
                // Only the library is loaded from its export; the top package is compiled with the
                // API against it.
                c.ImportPackage(c.LoadLibraryPackage(new Uri(Path.Combine(dir, "lib.sef"))));
                Assert.Equal(expected, Run(p, c.CompilePackage(Text(top)).Link(), true));
                // the using package, exported with the library in it, keeps its overrides when loaded
                Compilation user = NewCompilation(30);
                // The library's compiled data goes into this compilation's package library, so
                // top's use-package resolves there.
                user.getCompilerInfo().getPackageLibrary().addPackage(lib.getPackageData());
                Export(CompileBehind(top, new Uri("file:///top.xsl"), user).getPackageData(), Path.Combine(dir, "top.sef"));
                Assert.Equal(expected, Run(p, p.NewXsltCompiler().LoadExecutablePackage(new Uri(Path.Combine(dir, "top.sef"))), true));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
