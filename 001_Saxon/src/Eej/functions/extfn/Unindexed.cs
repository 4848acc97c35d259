/*
 * Marks a path or filter expression so the optimizer does not build an index for it; the call is
 * removed during optimization and otherwise returns its argument unchanged.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;

namespace Saxon.Eej.functions.extfn
{
    public class Unindexed : SystemFunction {

        public override Expression makeOptimizedFunctionCall(
                ExpressionVisitor visitor, ContextItemStaticInfo contextInfo, params Expression[] arguments) {

            Expression arg = arguments[0];
            // Checker and sorter wrappers are peeled off to reach the expression underneath; any
            // other unary wrapper stops the search and leaves indexing as it is.
            while (arg is UnaryExpression) {
                if (arg is ItemChecker || arg is CardinalityChecker || arg is Saxon.Hej.expr.sort.DocumentSorter ||
                        arg is HomogeneityChecker) {
                    arg = ((UnaryExpression) arg).getBaseExpression();
                } else {
                    break;
                }
            }
            if (arg is FilterExpression) {
                ((FilterExpression) arg).disableIndexing();
            } else if (arg is SlashExpression) {
                ((SlashExpression) arg).disableIndexing();
            }
            return arguments[0];
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)  {
            return arguments[0];
        }
    }
}
