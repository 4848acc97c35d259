namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>A system function whose collation is known statically: the default collation of its static context.</summary>
    public abstract class CollatingFunctionFixed : SystemFunction
    {
        private StringCollator stringCollator;

        public StringCollator getStringCollator()
        {
            if (stringCollator == null)
            {
                RetainedStaticContext rsc = getRetainedStaticContext();
                string uri = rsc == null ? null : rsc.getDefaultCollationName();
                StringCollator collator = rsc == null ? expr.sort.CodepointCollator.getInstance() : rsc.getConfiguration().getCollation(uri);
                if (collator == null)
                {
                    throw new XPathException("Unknown collation " + uri, "FOCH0002");
                }
                stringCollator = collator;
            }
            return stringCollator;
        }

        /// <summary>The collation named by argument i if there is one and it is not empty, else the default collation.</summary>
        /// <exception cref="XPathException">FOCH0002 if the collation is unknown</exception>
        public StringCollator collatorArgument(Sequence[] arguments, int i, XPathContext context)
        {
            Item name = arguments.Length > i ? arguments[i].head() : null;
            return name == null ? getStringCollator() : context.getConfiguration().getCollation(name.getStringValue())
                ?? throw new XPathException("Unknown collation " + name.getStringValue(), "FOCH0002", context);
        }

        /// <summary>The collation as a substring matcher, for the functions that look for one string in another.</summary>
        /// <exception cref="XPathException">FOCH0004 if the collation cannot match substrings</exception>
        public SubstringMatcher getSubstringMatcher(XPathContext context)
        {
            if (!(getStringCollator() is SubstringMatcher matcher))
            {
                throw new XPathException("The collation requested for " + getFunctionName().getDisplayName() + "() does not support substring matching", "FOCH0004", context);
            }
            return matcher;
        }

        /// <summary>Fixes the collation, in place of the default collation of the static context.</summary>
        public void setStringCollator(StringCollator collator)
        {
            stringCollator = collator;
        }
    }
}
