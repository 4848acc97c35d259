/*
 * Streams a call to a user function whose first argument carries the streamed input. Streamability
 * analysis marks operand 0 as transmission and every other operand by the usage its declared
 * argument type implies. When the feed is made, the remaining arguments are evaluated once and
 * grounded. Each streamed item or parent node then fills slot 0, the function is called in a fresh
 * clean context, and its results are passed to the result feed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Ejava.util;
using System.Collections.Generic;
using Arrays = Saxon.Ejava.util.Arrays;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class FilterFunctionCallAdjunct: TransmissionAdjunct
    {
        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            if (reasons == null)
            {
                // A local list lets generalStreamabilityRules add reasons even when the caller
                // collects none.
                reasons = new List<string>();
            }
            UserFunctionCall exp = (UserFunctionCall)getExpression();
            var target = exp.getFunction();

            // Usages are set on the copied operand array, with index 0 being the streamed
            // argument.
            var operands = exp.getOperanda().copy();
            operands[0].setUsage(OperandUsage.TRANSMISSION);
            for (int i = 1; i < operands.Length; i++)
            {
                operands[i].setUsage(Operand.typeDeterminedUsage(target.getArgumentType(i).getPrimaryType()));
            }

            return Streamability.generalStreamabilityRules(exp, Arrays.asList(operands), contextInfo, reasons);
        }

        public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed resultFeed, XPathContext context)
        {
            UserFunctionCall exp = (UserFunctionCall)getExpression();
            var targetComponent = exp.getTargetComponent(context);
            var target = exp.getTargetFunction(context);
            Sequence[] argValues = SequenceTool.makeSequenceArray(target.getArity());
            // The loop starts at 1 because slot 0 is left empty here and filled for each item by
            // the feed. An UncheckedXPathException raised while evaluating an argument is rethrown
            // as its XPathException.
            for (int i = 1; i < argValues.Length; i++)
            {
                try
                {
                    argValues[i] = SequenceTool.toGroundedValue(exp.getArg(i).iterate(context));
                }
                catch (UncheckedXPathException err)
                {
                    throw err.getXPathException();
                }
            }

            return new FunctionCallFeed(this, resultFeed, context, argValues, targetComponent, target);
        }

        private class FunctionCallFeed: ItemFeed
        {
            private readonly FilterFunctionCallAdjunct outerInstance;
            private Sequence[] argValues;
            private Component targetComponent;
            private UserFunction target;

            public FunctionCallFeed(FilterFunctionCallAdjunct outerInstance, ItemFeed resultFeed, XPathContext context,
                Sequence[] argValues, Component targetComponent, UserFunction target) : base(resultFeed, context)
            {
                this.outerInstance = outerInstance;
                this.argValues = argValues;
                this.targetComponent = targetComponent;
                this.target = target;
            }

            public override Receiver startSelectedParentNode(Eej.ee.stream.om.FleetingParentNode node, Hej.s9api.Location locationId)
            {
                argValues[0] = node;
                XPathContextMajor c2 = getContext().newCleanContext();
                c2.setCurrentComponent(targetComponent);
                // For a parent node, the function is taken from the target component's actor
                // rather than from the stored target. Result items that are themselves fleeting
                // parent nodes are forwarded as selected parent nodes, and other items are
                // appended. The method returns null rather than a receiver.
                var iter = ((UserFunction)targetComponent.getActor()).call(c2, argValues).iterate();
                Item item;
                while ((item = iter.next()) != null)
                {
                    if (item is Eej.ee.stream.om.FleetingParentNode)
                    {
                        getResultFeed().startSelectedParentNode((Eej.ee.stream.om.FleetingParentNode)item, locationId);
                    }
                    else
                    {
                        getResultFeed().append(item);
                    }
                }

                return null;
            }

            public override void append(Item item)
            {
                // A non-parent item goes into slot 0 and the stored target is called. processItems
                // sends each result item to the result feed. Every call reuses the same argValues
                // array.
                argValues[0] = item;
                XPathContextMajor c2 = getContext().newCleanContext();
                c2.setCurrentComponent(targetComponent);
                processItems(
                    target.call(c2, argValues).iterate(),
                    getResultFeed());
            }
        }
    }
}
