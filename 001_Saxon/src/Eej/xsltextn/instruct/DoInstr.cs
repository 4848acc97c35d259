using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.tree.iter;
using System.Collections.Generic;
using Saxon.Hej.expr.parser;

namespace Saxon.Eej.xsltextn.instruct
{
    /**
     * An instruction saxon:do. This instruction evaluates the supplied expression (also known as the
     * "action" expression) and discards the result; it is used for the side-effects of the action.
     */

    public class DoInstr : Instruction
    {
        /*@NotNull*/
        private readonly Operand actionOp;

        /**
         * Create a {@code saxon:do} instruction
         *
         * @param select the action expression
         */

        public DoInstr(Expression select)
        {
            // The NAVIGATE role means the action result is never copied, since it is thrown away.
            actionOp = new Operand(this, select, OperandRole.NAVIGATE);
        }

        /**
         * Get the action expression (expected to have side-effects)
         *
         * @return the action expression
         */
        public Expression getActionExpr()
        {
            return actionOp.getChildExpression();
        }

        /*@NotNull*/

        public override IEnumerable<Operand> operands()
        {
            return actionOp;
        }

        /**
         * Compute the dependencies of this instruction.
         *
         * @return the intrinsic dependencies of this instruction
         */
        public override int getIntrinsicDependencies()
        {
            // This dependency flag keeps the optimiser from dropping the instruction, even though
            // its result is never used.
            return 33554432;
        }

        /*@NotNull*/

        public override Expression copy(RebindingMap rebindings)
        {
            var d = new DoInstr(getActionExpr().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, d);
            return d;
        }

        public override int getInstructionNameCode()
        {
            return 262;
        }

        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("do", this);
            getActionExpr().export(@out);
            @out.endElement();
        }

        /*@NotNull*/

        public override Elaborator getElaborator()
        {
            return new DoInstructionElaborator();
        }

        /**
         * Elaborator for saxon:do instructions.
         */
        public class DoInstructionElaborator : PushElaborator
        {
            public override PushEvaluator elaborateForPush()
            {
                DoInstr expr = (DoInstr)getExpression();
                // The action is evaluated eagerly: a lazy result that is discarded would never
                // run, and its side effects would not happen.
                SequenceEvaluator puller = expr.getActionExpr().makeElaborator().eagerly();

                return (output, context) => {
                    // evaluate the action and discard the result
                    puller.evaluate(context);
                    return null;
                };
            }


            /// <summary>
            /// In pull mode the action still runs at once, before the empty iterator is returned.
            /// </summary>
            public override PullEvaluator elaborateForPull()
            {
                DoInstr expr = (DoInstr)getExpression();
                SequenceEvaluator puller = expr.getActionExpr().makeElaborator().eagerly();
                return (context) => {
                    // evaluate the action and discard the result
                    puller.evaluate(context);
                    // Then return the empty sequence
                    return EmptyIterator.INSTANCE;
                };
            }

            /*@NotNull*/

            public override ItemEvaluator elaborateForItem()
            {
                // In item mode the result is null, meaning no item, whatever the action returned.
                DoInstr expr = (DoInstr)getExpression();
                SequenceEvaluator puller = expr.getActionExpr().makeElaborator().eagerly();
                return (context) => {
                    // evaluate the action exactly once and discard the result
                    puller.evaluate(context);
                    return null;
                };
            }
        }
    }
}
