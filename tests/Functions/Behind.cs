using System.Linq;
using Saxon.Eej.config;
using Saxon.Eej.ee.extfn;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Xunit;

namespace Saxon.Tests.Functions
{
    /// <summary>
    /// XPath on an EnterpriseConfiguration without a licence, with its own standard function library at a language level;
    /// with saxon: true, behind the licence check: the saxon: set that getVendorFunctionSet gives once licensed (VendorFunctionSetEE) comes first.
    /// </summary>
    internal static class Behind
    {
        internal static readonly EnterpriseConfiguration Config = new EnterpriseConfiguration();

        /// <summary>A schema (read from its component model, as the licensed schema compiler does) with a global element n of type small: xs:integer up to 9.</summary>
        internal static readonly Saxon.Hej.type.Schema SmallSchema = MakeSmallSchema(Config);

        /// <summary>That schema in the schema component model form.</summary>
        internal const string SmallScm = "<scm:schema xmlns:scm='http://ns.weldelia.com/schema-component-model' xsdVersion='1.1'><scm:simpleType id='S1' name='small' variety='atomic' base='#integer'>" +
            "<scm:maxInclusive value='9'/></scm:simpleType><scm:element id='E1' name='n' global='true' type='S1'/></scm:schema>";

        internal static Saxon.Hej.type.Schema MakeSmallSchema(EnterpriseConfiguration config) => new Saxon.Eej.ee.s9api.XsdCompilerEE(new Saxon.Hej.s9api.Processor(config)).importComponents(
            new Saxon.Ejavax.xml.transform.stream.StreamSource(new System.IO.StringReader(SmallScm), "file:///s.scm")).getUnderlyingSchema();

        internal static string X(string xpath, bool saxon = false, int level = 40, System.Action<IndependentContext> setup = null) =>
            string.Join("|", Items(xpath, saxon, level, setup).Select(i => i.getStringValue()));

        /// <summary>The result items; setup, if given, adjusts the static context (e.g. its package data).</summary>
        internal static System.Collections.Generic.IList<Item> Items(string xpath, bool saxon = false, int level = 40, System.Action<IndependentContext> setup = null)
        {
            FunctionLibraryList library = new FunctionLibraryList();
            if (saxon)
            {
                library.addFunctionLibrary(VendorFunctionSetEE.getInstance());
            }
            library.addFunctionLibrary(Config.makeStandardFunctionLibrary(level));
            IndependentContext env = new IndependentContext(Config);
            env.setXPathLanguageLevel(level);
            env.setFunctionLibrary(library);
            env.declareNamespace("saxon", NamespaceUri.SAXON);
            env.declareNamespace("file", NamespaceUri.EXPATH_FILE);
            env.declareNamespace("bin", NamespaceUri.EXPATH_BINARY);
            setup?.Invoke(env);
            XPathEvaluator xpe = new XPathEvaluator(Config);
            xpe.setStaticContext(env);
            XPathExpression exp = xpe.createExpression(xpath);
            return exp.evaluate(exp.createDynamicContext(null));
        }

        /// <summary>The error code of the XPathException that evaluating the expression throws.</summary>
        internal static string Err(string xpath, bool saxon = false, int level = 40, System.Action<IndependentContext> setup = null) =>
            Assert.ThrowsAny<XPathException>(() => X(xpath, saxon, level, setup)).getErrorCodeQName().getLocalPart();
    }
}
