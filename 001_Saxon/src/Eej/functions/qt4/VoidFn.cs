/*
 * Implements fn:void: it evaluates its argument in full through materialize, discards the value
 * and always returns the empty sequence.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>fn:void function defined in XPath 4.0</summary>
    public class VoidFn : SystemFunction
    {
        /// <exception cref="XPathException"/>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            if (arguments.Length != 0)
            {
                arguments[0].materialize();
            }

            return EmptySequence.INSTANCE;
        }
    }
}
