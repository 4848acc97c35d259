/*
 * Streams the filter() higher-order function. The general streamability rules are applied first. A
 * consuming, non-grounded result is kept only if the predicate function (argument 1) passes
 * checkPredicateFunction. That check requires either an inline function with a grounded,
 * motionless body or a named function declared with streamability inspection. At run time
 * makeFilter evaluates the function item once and calls it on each streamed item, skipping items
 * for which it returns false.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.functions;
using Saxon.Hej.functions.hof;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using System.Collections.Generic;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class FilterFnStreamer: FilteringAdjunct
    {

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
        {
            Expression e = getExpression();
            IEnumerable<Operand> o = e.operands();
            PostureAndSweep pas = Streamability.generalStreamabilityRules(e, o, contextInfo, reasons);
            // Only the consuming, non-grounded case needs the predicate check. Any other result
            // from the general rules is returned unchanged.
            if (pas.getSweep() == Sweep.CONSUMING && pas.getPosture() != Posture.GROUNDED)
            {
                if (checkPredicateFunction(((SystemFunctionCall)e).getArg(1), reasons))
                {
                    return pas;
                }
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
            }
            return pas;
        }

        /**
         * Check the predicate function of the filter. An inline predicate function must have a
         * grounded and motionless body; any other predicate function must be declared with
         * streamability="inspection"
         * @param fn the expression appearing in the predicate position, which should be a function call
         * @param reasons a list that collects diagnostic explanations
         * @return true if streaming looks worthwhile
         */
        public static bool checkPredicateFunction(Expression fn, IList<string> reasons)
        {
            // A coercion wrapper is stripped to reach the underlying function reference. Anything
            // other than a UserFunctionReference leaves f null, and the check fails.
            if (fn is FunctionSequenceCoercer)
            {
                fn = ((FunctionSequenceCoercer)fn).getBaseExpression();
            }
            UserFunction f = null;
            if (fn is UserFunctionReference)
            {
                f = (UserFunction)((UserFunctionReference)fn).getFixedTarget().getActor();
            }
            if (f == null)
            {
                reasons.Add("Call to " + fn.getParentExpression().toShortString() + " is not streamable, because the predicate function is not statically known");
                return false;
            }
            // A name in the anonymous namespace marks an inline function. Its first parameter is
            // set to inspection streamability and to an exactly-one cardinality with the same
            // primary type. Only then is the body analysed with an absent context item, and it
            // must come out grounded and motionless.
            if (f.getFunctionName().hasURI(NamespaceUri.ANONYMOUS))
            {
                // this is an inline predicate function written by the user - we need to ensure its body can be fully motionless
                UserFunctionParameter param = f.getParameterDefinitions()[0];
                param.setFunctionStreamability(FunctionStreamability.INSPECTION);
                param.setRequiredType(
                        new SequenceType(param.getRequiredType().getPrimaryType(), StaticProperty.ALLOWS_ONE));
                PostureAndSweep pas = Streamability.getStreamability(f.getBody(), ContextItemStaticInfoEE.ABSENT, reasons);
                if (pas.getPosture() != Posture.GROUNDED || pas.getSweep() != Sweep.MOTIONLESS)
                {
                    reasons.Add("The body of the predicate function must be grounded and motionless");
                    return false;
                }
            }
            else if (f.getDeclaredStreamability() != FunctionStreamability.INSPECTION)
            {
                reasons.Add("Call to " + fn.getParentExpression().toShortString() + " is not streamable, because the predicate function" +
                        " is not declared with streamability='inspection'");
                return false;
            }
            return true;
        }

        public override FilteringFeed.Filter makeFilter(XPathContext context, ItemFeed @out)
        {
            // The function item, the argument array and the new context are created once per
            // filter and reused for every item. args[0] is overwritten on each call.
            FunctionItem function = (FunctionItem)((SystemFunctionCall)getExpression()).getArg(1).evaluateItem(context);
            Sequence[] args = SequenceTool.makeSequenceArray(1);
            XPathContext c2 = function.makeNewContext(context, null);
            return new FilteringFeed.FilterLambda((item, position) => {
                args[0] = item;
                // The head of the result is cast to BooleanValue. A false value skips the item and
                // true keeps it. This filter never returns DONE, so every item in the stream is
                // tested.
                if (!((BooleanValue)function.call(c2, args).head()).getBooleanValue())
                {
                    return FilteringFeed.FilterResult.SKIP;
                }
                return FilteringFeed.FilterResult.MATCHES;
            });
        }
    }
}
