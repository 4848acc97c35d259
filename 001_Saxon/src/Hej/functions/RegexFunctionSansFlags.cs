namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.value;

    /// <summary>A regex function called without its flags argument: calls the function of the same name with one more argument, the empty flags.</summary>
    public class RegexFunctionSansFlags : SystemFunction
    {
        private SystemFunction withFlags;

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            if (withFlags == null)
            {
                SystemFunction f = getDetails().functionSet.makeFunction(getFunctionName().getLocalPart(), getArity() + 1);
                f.setRetainedStaticContext(getRetainedStaticContext());
                withFlags = f;
            }
            Sequence[] args = new Sequence[arguments.Length + 1];
            Array.Copy(arguments, args, arguments.Length);
            args[arguments.Length] = StringValue.EMPTY_STRING;
            return withFlags.call(context, args);
        }
    }
}
