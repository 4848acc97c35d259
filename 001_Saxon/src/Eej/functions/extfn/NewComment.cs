using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.tree.util;
using Saxon.Hej.type;

namespace Saxon.Eej.functions.extfn
{
    public class NewComment : SystemFunction
    {

        /**
          * Call the function to return an item
          *
          * @param context   the XPath dynamic context
          * @param arguments the actual arguments to be passed
          * @return the result of invoking the function
          * @throws XPathException if a dynamic error occurs within the function
          */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            Orphan o = new Orphan(context.getConfiguration());
            o.setNodeKind(Type.COMMENT);
            Item content = arguments[0].head();
            UnicodeString value = content == null ? EmptyUnicodeString.getInstance() : content.getUnicodeStringValue();
            // The content is checked against XSLT comment rules before it is stored, and the
            // checked value is the one that is kept.
            value = Comment.checkContentXSLT(value);
            o.setStringValue(value);
            return o;
        }
    }
}
