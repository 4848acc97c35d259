using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Saxon.Eej.config;
using Saxon.Eej.ee.config;
using Saxon.Eej.ee.optim;
using Saxon.Eej.ee.trans;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.serialize;
using Saxon.Hej.style;
using Saxon.Hej.trace;
using Saxon.Hej.trans;

namespace Saxon.Tests.Licence
{
    /// <summary>
    /// Starts behind the licence check: a compilation whose style nodes come from StyleNodeFactoryEE and whose
    /// optimizer is OptimizerEE, with the package StylesheetPackageEE, each made as EnterpriseConfiguration makes them once licensed.
    /// </summary>
    internal static class Behind
    {
        internal static readonly EnterpriseConfiguration Config = new EnterpriseConfiguration();

        private class CompilationEE : Compilation
        {
            public CompilationEE(Configuration config, CompilerInfo info) : base(config, info)
            {
                // the package the licensed makeStylesheetPackage makes, set up as the Compilation constructor sets up its package
                StylesheetPackageEE p = new StylesheetPackageEE(config);
                p.setHostLanguage(Saxon.Api.HostLanguage.XSLT, info.getXsltVersion());
                p.setRuleManager(new RuleManager(p, info));
                p.setJustInTimeCompilation(info.isJustInTimeCompilation());
                p.setSchemaAware(info.isSchemaAware());
                typeof(Compilation).GetField("packageData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, p);
            }

            public override StyleNodeFactory makeStyleNodeFactory() => new StyleNodeFactoryEE(getConfiguration(), this);

            public override Optimizer obtainOptimizer()
            {
                OptimizerEE opt = new OptimizerEE(getConfiguration());
                opt.setOptimizerOptions(getCompilerInfo().getOptimizerOptions().intersect(OptimizerOptions.FULL_EE_OPTIMIZATION));
                return opt;
            }
        }

        /// <summary>A compilation; with a schema, schema-aware, the schema preloaded as CompilerInfo.preLoadSchema leaves it once licensed.</summary>
        internal static Compilation NewCompilation(int version = 40, OptimizerOptions options = null, Saxon.Hej.type.Schema schema = null)
        {
            CompilerInfo info = new CompilerInfo(Config);
            if (schema != null)
            {
                info.getPreLoadedSchemata()[""] = schema;
            }
            info.setOptimizerOptions(options ?? info.getOptimizerOptions());
            info.setXsltVersion(version);
            return new CompilationEE(Config, info);
        }

        internal static Compilation CompilePackage(string body, int version = 40, OptimizerOptions options = null, Saxon.Hej.type.Schema schema = null)
        {
            Compilation c = NewCompilation(version, options, schema);
            c.compilePackage(new StreamSource(new StringReader("<xsl:stylesheet version='" + version / 10 + ".0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' " +
                "xmlns:saxon='http://saxon.sf.net/' xmlns:array='http://www.w3.org/2005/xpath-functions/array' exclude-result-prefixes='#all'>" + body + "</xsl:stylesheet>"), "file:///s.xsl"));
            return c;
        }

        internal static PreparedStylesheet Link(Compilation c)
        {
            PreparedStylesheet pss = new PreparedStylesheet(c);
            c.getPackageData().updatePreparedStylesheet(pss);
            return pss;
        }

        internal static PreparedStylesheet Compile(string body, int version = 40, OptimizerOptions options = null) => Link(CompilePackage(body, version, options));

        /// <summary>Write a package as the licensed exporter's worker does past its licence checks (its top-level part reads the licence's features).</summary>
        internal static void Export(StylesheetPackage p, string path)
        {
            using FileStream fs = File.Create(path);
            ExpressionPresenter pr = new ExpressionPresenter(Config, new StreamResult(fs), true);
            pr.setDefaultNamespace(NamespaceUri.SAXON_XSLT_EXPORT);
            pr.getOptions().componentMap = new Dictionary<Component, int>();
            pr.getOptions().packageMap = new Dictionary<StylesheetPackage, int> { [p] = 0 };
            typeof(StylesheetPackageEE).GetMethod("export", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(ExpressionPresenter), typeof(bool) })
                .Invoke(p, new object[] { pr, false });
            pr.close();
        }

        /// <summary>Call the template named main and serialize its result without an XML declaration.</summary>
        internal static string Run(PreparedStylesheet pss)
        {
            StringWriter sw = new StringWriter();
            SerializationProperties sp = new SerializationProperties();
            sp.setProperty("omit-xml-declaration", "yes");
            ((XsltController)pss.newController()).callTemplate(pss.getNamedTemplate(new StructuredQName("", NamespaceUri.NULL, "main")),
                Config.getSerializerFactory().getReceiver(new StreamResult(sw), sp, Config.makePipelineConfiguration()));
            return sw.ToString();
        }
    }
}
