namespace Saxon.Hej.functions.registry
{
    using Saxon.Hej.functions;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// The functions available in use-when expressions (and the values of static variables): the
    /// XPath functions, and those XSLT functions that need no dynamic context of a transformation
    /// (system-property, function-available, element-available, type-available, available-system-properties).
    /// </summary>
    public class UseWhen30FunctionSet : BuiltInFunctionSet
    {
        private static readonly UseWhen30FunctionSet THE_INSTANCE = new UseWhen30FunctionSet(31);

        public static UseWhen30FunctionSet getInstance() => THE_INSTANCE;

        protected internal UseWhen30FunctionSet(int version)
        {
            addXPathFunctions(version);
            registerStaticFunctions(this);
        }

        /// <summary>Import the XPath functions of the language level.</summary>
        protected internal virtual void addXPathFunctions(int version)
        {
            importFunctionSet(XPath31FunctionSet.getInstance());
        }

        /// <summary>Register the XSLT functions allowed in use-when in a function set.</summary>
        internal static void registerStaticFunctions(BuiltInFunctionSet set)
        {
            ItemType xsString = BuiltInAtomicType.STRING, xsBoolean = BuiltInAtomicType.BOOLEAN;
            set.register("system-property", 1, e => e.populate(() => new SystemProperty(), xsString, ONE, LATE).arg(0, xsString, ONE, null));
            set.register("function-available", 1, 2, e => e.populate(() => new FunctionAvailable(), xsBoolean, ONE, LATE)
                .arg(0, xsString, ONE, null).arg(1, BuiltInAtomicType.INTEGER, ONE, null));
            set.register("element-available", 1, e => e.populate(() => new ElementAvailable(), xsBoolean, ONE, LATE).arg(0, xsString, ONE, null));
            set.register("type-available", 1, e => e.populate(() => new TypeAvailable(), xsBoolean, ONE, LATE).arg(0, xsString, ONE, null));
            set.register("available-system-properties", 0, e => e.populate(() => new AvailableSystemProperties(), BuiltInAtomicType.QNAME, STAR, LATE));
        }
    }
}
