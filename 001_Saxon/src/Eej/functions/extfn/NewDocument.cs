using Saxon.Api;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.@event;
using Saxon.Hej.om;

namespace Saxon.Eej.functions.extfn
{
    public class NewDocument : SystemFunction
    {

        /**
         * Call the function to return an item
         *
         * @param context    the XPath dynamic context
         * @param arguments the actual arguments to be passed
         * @return the result of invoking the function
         * @throws XPathException if a dynamic error occurs within the function
         */

        public override NodeInfo call(XPathContext context, Sequence[] arguments)
        {
            // The document is built as a fresh tree by the controller's builder, with the static
            // base URI as both base and system ID.
            Builder builder = context.getController().makeBuilder();
            builder.setBaseURI(getStaticBaseUriString());
            ComplexContentOutputter c = new ComplexContentOutputter(builder);
            c.setSystemId(getStaticBaseUriString());
            c.setHostLanguage(HostLanguage.XSLT);
            c.open();
            // The outputter must be opened and the document started before any content is
            // appended; the order of these calls matters.
            c.startDocument(0);
            // Each item of the argument is appended as document content; atomic values are turned
            // into text by the outputter.
            SequenceTool.supply(arguments[0].iterate(), c.append);
            c.endDocument();
            c.close();
            // The root can be read only after close, once the builder has finished the tree.
            NodeInfo root = builder.getCurrentRoot();
            return root;
        }


    }
}
