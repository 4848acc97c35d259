/*
 * Handles an XPath for-expression whose binding sequence may deliver streamed nodes. Streamability
 * analysis accepts it only when that sequence is grounded. The feed binds each incoming item to
 * the range variable and pushes the results of the return clause downstream.
 */
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.stream.adjunct;

public class ForExpressionAdjunct : StreamingAdjunct, FeedMaker
{

    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
    {
        ForExpression forExpr = (ForExpression)getExpression();
        // A grounded binding sequence falls back to the general rules; anything else is reported
        // as roaming.
        if (Streamability.getStreamability(forExpr.getSequence(), contextInfo, reasons).getPosture() == Posture.GROUNDED)
        {
            // no need for streamlining
            return base.computeStreamability(contextInfo, reasons);
        }
        if (reasons != null)
        {
            string bindingVariableDesc;    
            // Compiler-generated variable names are not meaningful to users, so the reason quotes
            // the sequence expression instead of the variable name.
            if (forExpr.getVariableQName().hasURI(NamespaceUri.SAXON_GENERATED_VARIABLE))
            {
                bindingVariableDesc = forExpr.getSequence().toShortString();
            }
            else
            {
                bindingVariableDesc = "bound to the variable $" + forExpr.getVariableName();
            }
            reasons.Add("The expression " + bindingVariableDesc + " is capable of delivering streamed nodes (line " +
                        getExpression().getLocation().getLineNumber() + ")");
        }
        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
    }

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
    {
        return new ForExpressionFeed(getExpression(), output, context);
    }

    public class ForExpressionFeed : ItemFeed
    {

        public ForExpressionFeed(Expression expr, ItemFeed output, XPathContext context) : base(expr, output, context)
        {
        }

        public override void append(Item item)
        {
            // The item goes into the variable's local slot before the action is iterated, so each
            // action evaluation sees one binding.
            getContext().setLocalVariable(((ForExpression)getExpression()).getLocalSlotNumber(), item);
            processItems(((ForExpression)getExpression()).getAction().iterate(getContext()), getNextOutputter());
        }

    }
}
