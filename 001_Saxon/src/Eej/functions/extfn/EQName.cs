using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.extfn
{
    /// <summary>
    /// Saxon extension function saxon:EQName(), parsing a QName
    /// </summary>
    public class EQName : SystemFunction
    {

        /// <summary>
        /// Call the function
        /// </summary>
        /// <param name="context">the evaluation context</param>
        /// <param name="arguments">the arguments</param>
        /// <returns>the argument as a QName (or an empty sequence)</returns>
        public override Sequence call(XPathContext context, Sequence[] arguments) {
            Item item = arguments[0].head();
            if (item == null) {
                return EmptySequence.INSTANCE;
            }
            // The name is read with the function's retained static context, so prefixes resolve
            // against namespaces in scope where the call appears. The arguments false and 2 are
            // passed unchanged to fromLexicalQName.
            return new QNameValue(
                    StructuredQName.fromLexicalQName(
                            item.getStringValue(), false, 2, getRetainedStaticContext()),
                    BuiltInAtomicType.QNAME);
        }


    }

}
