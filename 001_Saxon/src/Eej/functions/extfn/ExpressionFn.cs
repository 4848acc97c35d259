/*
 * Compiles an expression string supplied at run time and returns the compiled PreparedExpression
 * wrapped as an ObjectValue item. The first argument's string value and an optional node from the
 * second argument go to the inherited prepareExpression, together with the static base URI and the
 * name saxon:expression.
 */
using System;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.@event;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.ma.arrays;
using Saxon.Hej.ma.map;
using Saxon.Hej.ma.zeno;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.tree.iter;
using Saxon.Hej.tree.tiny;
using Saxon.Hej.tree.util;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Evaluate = Saxon.Eej.functions.extfn.Evaluate;

namespace Saxon.Eej.functions.extfn
{
    public class ExpressionFn : Evaluate
    {

        public override ObjectValue<PreparedExpression> call(XPathContext context, Sequence[] arguments)
        {

            // A fresh context from newCleanContext is given to prepareExpression instead of the
            // caller's own context.
            var evaluator = context.newCleanContext();

            String expression = arguments[0].head().getStringValue();
            NodeInfo contextNode = null;
            if (arguments.Length > 1)
            {
                // If only one argument is supplied, contextNode stays null. An empty second
                // argument has the same effect, because its head is null.
                contextNode = (NodeInfo)arguments[1].head();
            }

            var exp = prepareExpression(expression, contextNode, getStaticBaseUriString(), "saxon:expression", evaluator);
            var val = new ObjectValue<PreparedExpression>(exp, typeof(PreparedExpression));
            return val;

        }

    }
}
