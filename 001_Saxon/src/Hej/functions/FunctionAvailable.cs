namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.style;
    using Saxon.Hej.sxpath;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>function-available($name, $arity?): whether a function of that name (and arity, if given) can be called here.</summary>
    public class FunctionAvailable : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string name = arguments[0].head().getStringValue();
            StructuredQName qName;
            try
            {
                // A name without a prefix and without "Q{" is taken in the fn namespace. Names
                // that fail to parse give XTDE1400.
                qName = name.Contains(":") || name.StartsWith("Q{") ? StructuredQName.fromLexicalQName(name, false, 1, getRetainedStaticContext())
                    : new StructuredQName("", NamespaceUri.FN, name);
            }
            catch (XPathException)
            {
                throw new XPathException("Invalid function name " + Err.wrap(name), "XTDE1400", context);
            }
            Configuration config = context.getConfiguration();
            // Outside a stylesheet package, the standard function library is used together with
            // the XSLT functions for the host language version.
            FunctionLibrary library = (getRetainedStaticContext().getPackageData() as StylesheetPackage)?.getFunctionLibrary();
            if (library == null)
            {
                // With no package data, the comparison with null is false, so the 3.1 and 3.0
                // libraries are chosen.
                bool v40 = getRetainedStaticContext().getPackageData()?.getHostLanguageVersion() >= 40;
                FunctionLibraryList list = config.makeStandardFunctionLibrary(v40 ? 40 : 31);
                list.addFunctionLibrary(config.getXSLTFunctionSet(v40 ? 40 : 30));
                library = list;
            }
            IndependentContext env = new IndependentContext(config);
            int min = arguments.Length > 1 ? (int)((IntegerValue)arguments[1].head()).longValue() : 0;
            // Without an arity argument, arities 0 to 20 are tried and any match gives true. With
            // one, only that arity is tried.
            int max = arguments.Length > 1 ? min : 20;
            for (int arity = min; arity <= max; arity++)
            {
                if (library.getFunctionItem(new SymbolicName.F(qName, arity), env) != null)
                {
                    return BooleanValue.TRUE;
                }
            }
            return BooleanValue.FALSE;
        }
    }
}
