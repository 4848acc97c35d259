namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// The arity-0 form of a function whose omitted argument is the context item (name(), string(),
    /// root(), ...): a call passes the context item to the same function with one argument.
    /// </summary>
    public class ContextItemAccessorFunction : SystemFunction
    {
        private SystemFunction getExplicitForm()
        {
            SystemFunction f = getDetails().functionSet.makeFunction(getFunctionName().getLocalPart(), 1);
            f.setRetainedStaticContext(getRetainedStaticContext());
            return f;
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            SystemFunction f = getExplicitForm();
            return f.call(context, new Sequence[] { getContextItem(context, f.getDetails().argumentTypes[0].getPrimaryType(), getDescription()) });
        }

        /// <summary>The equivalent call on the arity-1 function with the context item expression as its argument.</summary>
        public Expression makeContextItemExplicit() => getExplicitForm().makeFunctionCall(new ContextItemExpression());

        /// <summary>The context item, which must be of the required type, for the implicit argument of a function.</summary>
        /// <exception cref="XPathException">XPDY0002 if it is absent, XPTY0004 if it is of the wrong type</exception>
        public static Item getContextItem(XPathContext context, ItemType required, string function)
        {
            Item item = context.getContextItem();
            if (item == null)
            {
                throw new XPathException("The context item for " + function + " is absent", "XPDY0002", context);
            }
            if (!required.matches(item))
            {
                throw new XPathException("The context item for " + function + " is not of type " + required, "XPTY0004", context);
            }
            return item;
        }
    }
}
