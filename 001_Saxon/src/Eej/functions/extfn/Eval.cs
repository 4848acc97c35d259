using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.sxpath;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using static Saxon.Eej.functions.extfn.Evaluate;

namespace Saxon.Eej.functions.extfn {
    /// <summary>
    /// Saxon extension function saxon:eval()
    /// </summary>
    public class Eval : Evaluate {

        /// <summary>
        /// call method as described by interface Callable. The supplied XPathContext will not be used,
        /// a clean one will be created using getConfiguration() on the context
        /// </summary>
        public override Sequence call(XPathContext context, Sequence[] arguments) {

            // Create a new context for evaluating the expression
            XPathContextMajor cleanContext = context.newCleanContext();

            // The first argument must hold a PreparedExpression wrapped in an ObjectValue; any
            // other item fails the cast.
            ObjectValue<PreparedExpression> data = (ObjectValue<PreparedExpression>)arguments[0].head();
            PreparedExpression pexp = data.getObject();
            cleanContext.setOrigin(pexp);
            // The frame is sized from the prepared expression, not from the caller's frame, so
            // expressions cannot see the caller's local variables.
            cleanContext.openStackFrame(pexp.stackFrameMap);
            // Extra arguments bind to p1, p2 and so on, in order; at most nine are usable.
            for (int v = 1; v < arguments.Length; v++) {
                int slot = pexp.variables[v - 1].getLocalSlotNumber();
                cleanContext.setLocalVariable(slot, arguments[v].materialize());
            }
            cleanContext.setCurrentIterator(context.getCurrentIterator());

            // The result is lazy, so evaluation errors may surface only when the result is read.
            Sequence result = SequenceTool.toLazySequence(pexp.expression.iterate(cleanContext));
            return result;
        }
    }

}
