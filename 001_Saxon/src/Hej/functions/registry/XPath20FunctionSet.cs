namespace Saxon.Hej.functions.registry
{
    /// <summary>The functions of the XPath 2.0 function library in the fn: namespace: those of 3.0 less the ones 3.0 added.</summary>
    public class XPath20FunctionSet : BuiltInFunctionSet
    {
        private static readonly XPath20FunctionSet THE_INSTANCE = new XPath20FunctionSet();

        public static XPath20FunctionSet getInstance() => THE_INSTANCE;

        private XPath20FunctionSet()
        {
            // Start from the full 3.0 set, then take away what 2.0 lacks.
            importFunctionSet(XPath30FunctionSet.getInstance());
            // A name with "#n" removes only that arity; e.g. "round#2" leaves round#1 and "data#0"
            // leaves data#1, while a bare name removes every arity.
            removeFunctions("analyze-string", "available-environment-variables", "data#0", "document-uri#0", "element-with-id",
                "environment-variable", "filter", "fold-left", "fold-right", "for-each", "for-each-pair", "format-date", "format-dateTime",
                "format-integer", "format-number", "format-time", "function-arity", "function-lookup", "function-name", "generate-id",
                "has-children", "head", "innermost", "nilled#0", "node-name#0", "outermost", "parse-xml", "parse-xml-fragment", "path",
                "round#2", "serialize", "string-join#1", "tail", "unparsed-text", "unparsed-text-available", "unparsed-text-lines", "uri-collection");
        }
    }
}
