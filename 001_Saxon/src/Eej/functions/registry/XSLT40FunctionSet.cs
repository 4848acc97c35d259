using Saxon.Hej.functions.registry;

namespace Saxon.Eej.functions.registry
{
    /// <summary>
    /// The functions XSLT 4.0 adds to XPath in the fn: namespace for stylesheet expressions: those of XSLT 3.0
    /// (current, key, document, current-group, accumulator-before, ...), unchanged in 4.0.
    /// </summary>
    public class XSLT40FunctionSet : BuiltInFunctionSet
    {
        private static readonly XSLT40FunctionSet THE_INSTANCE = new XSLT40FunctionSet();

        public static XSLT40FunctionSet getInstance() => THE_INSTANCE;

        protected XSLT40FunctionSet()
        {
            importFunctionSet(XSLT30FunctionSet.getInstance());
        }
    }
}
