/*
 * Turns an operator name into a two-argument function item. call checks the name against a fixed
 * list, compiles an inline XPath function around it using the retained default collation, and
 * caches the result in the controller's user data. Each operator is therefore compiled at most
 * once per collation per controller.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.@value;
using Saxon.Hej.functions;
using Saxon.Impl.Helpers;
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.expr.parser;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;

namespace Saxon.Eej.functions.qt4;

    public class OpFn : SystemFunction {

    /// <summary>
    /// Operator spellings this function accepts; any other name fails with XPTY0004 before any
    /// expression text is built.
    /// </summary>
    private static readonly HashSet<string> allowedOperators;
    static OpFn() {
        allowedOperators = new HashSet<string>();
        string[] operatorArray = {",", "and", "or", "+", "-", "*", "div", "idiv", "mod", "=", "<", "<=", ">", ">=", "!=", "eq", "lt",
        "le", "gt", "ge", "ne", "<<", ">>", "follows", "follows-or-is", "precedes", "precedes-or-is", "is", "is-not", "||", "|", "union",
        "except", "intersect", "to", "otherwise"};
        SetUtils.AddAll(allowedOperators, Arrays.asList(operatorArray));
    }

    public override Sequence call(XPathContext context, Sequence[] arguments) {
        string op = arguments[0].head().getStringValue();
        string collation = getRetainedStaticContext().getDefaultCollationName();
        // The cache key includes the collation because the same operator compiled under different
        // collations gives different functions; the operator is the second part of the lookup.
        string key = "fn:op~" + collation;
        FunctionItem fn = (FunctionItem) context.getController().getUserData(key, op);
        if (fn == null) {
            validateOperator(op);
            // For op "+" this builds "function($x, $y) {$x + $y}", which is evaluated once against
            // a fresh static context to get the function item.
            string operation = "function($x, $y) {$x " + op + " $y}";
            XPathEvaluator evaluator = new XPathEvaluator(context.getConfiguration());
            IndependentContext sc = new IndependentContext(context.getConfiguration());
            sc.setDefaultCollationName(collation);
            sc.setXPathLanguageLevel(40);
            evaluator.setStaticContext(sc);
            XPathExpression exp = evaluator.createExpression(operation);
            XPathDynamicContext dc = exp.createDynamicContext();
            fn = (FunctionItem) exp.evaluateSingle(dc);
            context.getController().setUserData(key, op, fn);
        }
        return fn;
    }

    private static void validateOperator(string op) {
        if (!allowedOperators.Contains(op)) {
            throw new XPathException("Unsupported operator '" + op + "'", "XPTY0004");
        }
    }
}
