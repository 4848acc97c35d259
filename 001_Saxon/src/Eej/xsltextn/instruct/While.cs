/*
 * Represents saxon:while, which repeatedly evaluates a test and, while it is true, pushes the
 * action's output to the current receiver. The test and the action are given the same context on
 * every pass, so the loop ends only when evaluating the action changes something the test depends
 * on. The result type, and whether the loop may create new nodes, are both taken from the action.
 */
using System.Collections.Generic;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trace;
using Saxon.Hej.type;
using Saxon.Hej.expr.parser;

namespace Saxon.Eej.xsltextn.instruct
{
    /**
     * (Extension element) saxon:while instruction.
     */

    public class While : Instruction
    {
        private readonly Operand conditionOp;
        private readonly Operand actionOp;

        public While(Expression test, Expression action)
        {
            conditionOp = new Operand(this, test, OperandRole.INSPECT);
            // The test only inspects its value, while the action's evaluation is controlled by
            // this instruction and runs zero or more times.
            actionOp = new Operand(this, action, OperandRole.FOCUS_CONTROLLED_ACTION);
        }

        public Expression getTest()
        {
            return conditionOp.getChildExpression();
        }

        public void setTest(Expression test)
        {
            conditionOp.setChildExpression(test);
        }

        public Expression getAction()
        {
            return actionOp.getChildExpression();
        }

        public void setAction(Expression action)
        {
            actionOp.setChildExpression(action);
        }

        /*@NotNull*/

        public override IEnumerable<Operand> operands()
        {
            return operandList(conditionOp, actionOp);
        }

        public override int getInstructionNameCode()
        {
            return 271;
        }

        /// <summary>
        /// Returns the same expression as getAction.
        /// </summary>
        public Expression getActionExpression()
        {
            return getAction();
        }

        /*@NotNull*/

        public override Expression copy(RebindingMap rebindings)
        {
            var loop = new While(
                      getTest().copy(rebindings),
                      getAction().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, loop);
            return loop;
        }

        /*@NotNull*/

        public override ItemType getItemType()
        {
            return getAction().getItemType();
        }

        public override bool mayCreateNewNodes()
        {
            // Reports that no new nodes are created only when the action has the special property
            // tested here; otherwise it assumes it may create them.
            return !getAction().hasSpecialProperty(8388608);
        }

        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("while", this);
            getTest().export(@out);
            getAction().export(@out);
            @out.endElement();
        }

        /*@NotNull*/

        public override Elaborator getElaborator()
        {
            return new WhileElaborator();
        }

        /**
         * Elaborator for a saxon:while instruction. The action is evaluated
         * repeatedly for as long as the test is true.
         */

        public class WhileElaborator : PushElaborator
        {
            public override PushEvaluator elaborateForPush()
            {
                While expr = (While)getExpression();

                // Both children are compiled once when the instruction is elaborated; the closure
                // below only invokes them.
                BooleanEvaluator test = expr.getTest().makeElaborator().elaborateForBoolean();
                PushEvaluator action = expr.getAction().makeElaborator().elaborateForPush();

                return (output, context) => {
                    // The test is re-evaluated before each pass; if it is false at the start, the
                    // action never runs and nothing is written.
                    while (test.Invoke(context))
                    {
                        // This recursive call is treated as a tail-call
                        Expression.dispatchTailCall(action.Invoke(output, context));
                    }
                    // Return null to indicate that no tail call is available
                    return null;
                };
            }
        }
    }
}
