/*
 * Implements fn:while-do as a loop. The predicate is applied to the current value, and while it
 * returns true the action replaces that value with its result. Both the predicate and the action
 * may take zero, one or two parameters; the second parameter receives the 1-based round number.
 */
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>This class implemented the fn:while-do() function, a function defined as part of XPath 4.0</summary>
    public class WhileDoFn : SystemFunction
    {
        /// <exception cref="XPathException"/>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            GroundedValue v = arguments[0].materialize();
            FunctionItem predicate = (FunctionItem)arguments[1].head();
            int predArity = predicate.getArity();
            var predArgs = new Sequence[predArity];
            FunctionItem action = (FunctionItem)arguments[2].head();
            int actionArity = action.getArity();
            var actionArgs = new Sequence[actionArity];
            int i = 0;
            do
            {
                i++;
                if (predArity > 0)
                {
                    predArgs[0] = v;
                    if (predArity > 1)
                    {
                        predArgs[1] = new Int64Value(i);
                    }
                }

                var b = (BooleanValue)SystemFunction.dynamicCall(predicate, context, predArgs).head();
                // An empty or false predicate result ends the loop. With input 1, predicate $x lt
                // 4 and action $x * 2, the value goes 1, 2, 4 and 4 is returned. If the predicate
                // is false at once, the input is returned unchanged.
                if (!(b != null && b.getBooleanValue()))
                {
                    break;
                }

                if (actionArity > 0)
                {
                    actionArgs[0] = v;
                    if (actionArity > 1)
                    {
                        actionArgs[1] = new Int64Value(i);
                    }
                }

                v = SystemFunction.dynamicCall(action, context, actionArgs).materialize();
            } while (true);

            return v;
        }
    }
}
