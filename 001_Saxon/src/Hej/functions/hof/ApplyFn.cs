namespace Saxon.Hej.functions.hof
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>fn:apply($function, $array): a call on $function with the members of $array as its arguments.</summary>
    public class ApplyFn : SystemFunction
    {
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            FunctionItem f = (FunctionItem)arguments[0].head();
            ArrayItem args = (ArrayItem)arguments[1].head();
            // The array length must equal the arity exactly; a mismatch raises FOAP0001 before any
            // call.
            if (f.getArity() != args.arrayLength())
            {
                throw new XPathException("fn:apply: the array has " + args.arrayLength() + " members but " + f.getDescription() + " has arity " + f.getArity(), "FOAP0001");
            }
            // Each array member is one argument, so a member that is itself a sequence is passed
            // whole.
            return SystemFunction.dynamicCall(f, context, new List<GroundedValue>(args.members()).ToArray());
        }
    }
}
