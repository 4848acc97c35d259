namespace Saxon.Hej.functions
{
    using System;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.elab;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;

    /// <summary>
    /// fn:put($node, $uri) of XQuery Update: an updating function that adds to the pending update list
    /// the storing of a document or element node at the URI (resolved against the static base URI),
    /// done once the other updates have been applied.
    /// </summary>
    public class Put : SystemFunction
    {
        /// <summary>An updating function has no value, so it cannot be called as a function item.</summary>
        public override Sequence call(XPathContext context, Sequence[] arguments) =>
            throw new XPathException("The updating function fn:put cannot be called dynamically", "XUDY0038", context);

        public override Elaborator getElaborator() => new PutElaborator();

        private sealed class PutElaborator : UpdateElaborator
        {
            public override UpdateEvaluator elaborateForUpdate()
            {
                SystemFunctionCall call = (SystemFunctionCall)getExpression();
                ItemEvaluator nodeArg = call.getArg(0).makeElaborator().elaborateForItem();
                ItemEvaluator uriArg = call.getArg(1).makeElaborator().elaborateForItem();
                return (context, pul) =>
                {
                    NodeInfo node = (NodeInfo)nodeArg(context);
                    if (node.getNodeKind() != type.Type.DOCUMENT && node.getNodeKind() != type.Type.ELEMENT)
                    {
                        throw new XPathException("The node supplied to fn:put must be a document or element node", "FOUP0001", context);
                    }
                    string uri = uriArg(context).getStringValue();
                    try
                    {
                        uri = ResolveURI.makeAbsolute(uri, call.getRetainedStaticContext().getStaticBaseUriString()).ToString();
                    }
                    catch (UriFormatException e)
                    {
                        throw new XPathException("Invalid URI supplied to fn:put: " + e.Message, "FOUP0002", context);
                    }
                    pul.addPutAction(node, uri, call);
                };
            }
        }
    }
}
