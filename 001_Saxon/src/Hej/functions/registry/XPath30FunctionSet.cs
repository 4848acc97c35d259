namespace Saxon.Hej.functions.registry
{
    /// <summary>The functions of the XPath 3.0 function library in the fn: namespace: those of 3.1 less the ones 3.1 added.</summary>
    public class XPath30FunctionSet : BuiltInFunctionSet
    {
        private static readonly XPath30FunctionSet THE_INSTANCE = new XPath30FunctionSet();

        public static XPath30FunctionSet getInstance() => THE_INSTANCE;

        private XPath30FunctionSet()
        {
            importFunctionSet(XPath31FunctionSet.getInstance());
            removeFunctions("apply", "collation-key", "contains-token", "default-language", "json-doc", "json-to-xml", "load-xquery-module",
                "parse-ietf-date", "parse-json", "random-number-generator", "sort", "tokenize#1", "trace#1", "transform", "xml-to-json");
        }
    }
}
