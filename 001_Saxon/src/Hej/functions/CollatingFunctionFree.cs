namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.expr;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>
    /// A system function whose last argument names the collation. A call binds that collation to the
    /// function of the same name with one argument fewer (a <see cref="CollatingFunctionFixed"/>) and calls it
    /// with the other arguments; an empty collation argument means the default collation.
    /// </summary>
    public class CollatingFunctionFree : SystemFunction
    {
        /// <summary>The function of one argument fewer, fixed to the named collation.</summary>
        /// <exception cref="XPathException">FOCH0002 if the collation is unknown</exception>
        public CollatingFunctionFixed bindCollation(string collationName, Configuration config)
        {
            RetainedStaticContext rsc = getRetainedStaticContext();
            string baseUri = rsc?.getStaticBaseUriString();
            if (collationName != null && baseUri != null && !Uri.IsWellFormedUriString(collationName, UriKind.Absolute)
                && Uri.TryCreate(baseUri, UriKind.Absolute, out Uri baseAbs) && Uri.TryCreate(baseAbs, collationName, out Uri resolved))
            {
                collationName = resolved.ToString();
            }
            StringCollator collator = config.getCollation(collationName);
            if (collator == null)
            {
                throw new XPathException("Unknown collation " + collationName, "FOCH0002");
            }
            CollatingFunctionFixed f = (CollatingFunctionFixed)getDetails().functionSet.makeFunction(getFunctionName().getLocalPart(), getArity() - 1);
            f.setRetainedStaticContext(rsc);
            f.setStringCollator(collator);
            return f;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            int last = arguments.Length - 1;
            Item collation = arguments[last].head();
            RetainedStaticContext rsc = getRetainedStaticContext();
            string name = collation != null ? collation.getStringValue() : rsc?.getDefaultCollationName();
            Sequence[] rest = new Sequence[last];
            Array.Copy(arguments, rest, last);
            return bindCollation(name, context.getConfiguration()).call(context, rest);
        }
    }
}
