namespace Saxon.Hej.functions.hof
{
    using Saxon.Hej.expr;
    using Saxon.Hej.functions.registry;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>
    /// fn:function-lookup($name, $arity): the built-in function (fn:, map: or array:) with that name and
    /// arity, bound to the static context of the call, or the empty sequence if there is none.
    /// </summary>
    public class FunctionLookup : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            StructuredQName name = ((QNameValue)arguments[0].head()).getStructuredQName();
            long arity = ((IntegerValue)arguments[1].head()).longValue();
            BuiltInFunctionSet[] sets = { context.getConfiguration().getXPathFunctionSet(31), MapFunctionSet.getInstance(31), ArrayFunctionSet.getInstance(31) };
            foreach (BuiltInFunctionSet set in sets)
            {
                if (arity >= 0 && arity <= int.MaxValue && name.getNamespaceUri().Equals(set.getNamespace())
                    && set.getFunctionDetails(name.getLocalPart(), (int)arity) != null)
                {
                    SystemFunction f = set.makeFunction(name.getLocalPart(), (int)arity);
                    f.setRetainedStaticContext(getRetainedStaticContext());
                    return f;
                }
            }
            return EmptySequence.INSTANCE;
        }
    }
}
