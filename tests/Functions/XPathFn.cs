using System.IO;
using System.Linq;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.tree.tiny;
using Xunit;

namespace Saxon.Tests.Functions
{
    /// <summary>Evaluates XPath expressions with a small document as context item, in a static context with a base URI and the prefix p.</summary>
    internal static class XPathFn
    {
        private static readonly Configuration Config = new Configuration();

        internal static readonly NodeInfo Doc = Parse("<a xmlns:p='urn:p' xmlns='urn:d'><b>x</b></a>");

        private static NodeInfo Parse(string xml)
        {
            TinyBuilder builder = new TinyBuilder(Config.makePipelineConfiguration());
            Sender.send(new StreamSource(new StringReader(xml), "file:///doc.xml"), builder, null);
            return builder.getCurrentRoot();
        }

        /// <summary>The string values of the result items joined by "|"; "()" for an empty result.</summary>
        internal static string X(string xpath, Saxon.Hej.functions.FunctionLibrary library = null)
        {
            XPathEvaluator xpe = new XPathEvaluator(Config);
            if (library != null)
            {
                xpe.getStaticContext().setFunctionLibrary(library);
            }
            xpe.getStaticContext().setBaseURI("http://example.com/dir/doc.xml");
            xpe.getStaticContext().declareNamespace("p", NamespaceUri.of("urn:p"));
            XPathExpression exp = xpe.createExpression(xpath);
            string[] items = exp.evaluate(exp.createDynamicContext(Doc)).Select(i => i.getStringValue()).ToArray();
            return items.Length == 0 ? "()" : string.Join("|", items);
        }

        /// <summary>The error code of the XPathException that evaluating the expression throws.</summary>
        internal static string Err(string xpath, Saxon.Hej.functions.FunctionLibrary library = null) =>
            Assert.ThrowsAny<XPathException>(() => X(xpath, library)).getErrorCodeQName().getLocalPart();

        /// <summary>The standard functions with another function set added.</summary>
        internal static Saxon.Hej.functions.FunctionLibrary With(Saxon.Hej.functions.FunctionLibrary set)
        {
            Saxon.Hej.functions.FunctionLibraryList list = Config.makeStandardFunctionLibrary(31);
            list.addFunctionLibrary(set);
            return list;
        }
    }
}
