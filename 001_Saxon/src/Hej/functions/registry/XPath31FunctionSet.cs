namespace Saxon.Hej.functions.registry
{
    using Saxon.Hej.functions;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The functions of the XPath 3.1 function library in the fn: namespace. One shared instance,
    /// built once; later sets import it and add or replace entries.
    /// </summary>
    public class XPath31FunctionSet : BuiltInFunctionSet
    {
        private static readonly XPath31FunctionSet THE_INSTANCE = new XPath31FunctionSet();

        public static XPath31FunctionSet getInstance() => THE_INSTANCE;

        private XPath31FunctionSet()
        {
            init();
        }

        private void init()
        {
            // == strings, regular expressions, QNames, URIs, booleans ==

            // == numbers, aggregates, dates, times, durations, formatting ==

            // == nodes, documents, resources, context, diagnostics ==

            // == higher-order functions, maps, arrays, JSON ==

            // == sequences ==
        }
    }
}
