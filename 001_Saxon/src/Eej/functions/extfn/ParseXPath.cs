/*
 * Stands for the saxon:parse-XPath extension in this build; every call reads its first argument
 * and then raises SXJS0001, so no expression is ever parsed or returned.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.tree.util;
using Saxon.Hej.value;
using Saxon.Hej.s9api;
using Saxon.Hej;
using Saxon.Ejavax.xml.transform.stream;
using Saxon.Hej.trans;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;

namespace Saxon.Eej.functions.extfn
{
    public class ParseXPath : SystemFunction {

        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            Configuration config = context.getController().getConfiguration();
            AtomicValue sourceText = (AtomicValue)arguments[0].head();
            // Default implementation throws an exception
            throw new XPathException("saxon:parse-XPath() is only supported in SaxonJS", "SXJS0001");
        }
    }
}
