using System.Collections.Generic;
using System.Linq;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.parser;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// An copy-modify expression transforms trees, by copying nodes and changing the result
    /// </summary>
    public class CopyModifyExpression : Expression
    {
        private int validationMode;
        private readonly Operand updateOp;
        private readonly Operand returnOp;
        private readonly Operand copyBindingsOp;

        /// <summary>
        /// Create a copy-modify expression
        /// </summary>
        /// <param name="updateExp">the expression (as written) in the modify clause</param>
        /// <param name="returnExp">the expression (as written) in the return clause</param>
        /// <param name="validationMode">schema validation mode to be applied to both the modifications and the return clause</param>
        public CopyModifyExpression(Expression updateExp, Expression returnExp, int validationMode)
        {
            updateOp = new Operand(this, updateExp, OperandRole.SINGLE_ATOMIC);
            returnOp = new Operand(this, returnExp, OperandRole.SAME_FOCUS_ACTION);
            // The copy-bindings operand starts as the return expression and is expected to be
            // replaced through setCopyBindings.
            copyBindingsOp = new Operand(this, returnExp, OperandRole.SINGLE_ATOMIC);
            this.validationMode = validationMode;
        }

        public override IEnumerable<Operand> operands()
        {
            return operandList(updateOp, returnOp, copyBindingsOp);
        }

        public Expression getUpdateExp()
        {
            return updateOp.getChildExpression();
        }

        public void setUpdateExp(Expression updateExp)
        {
            updateOp.setChildExpression(updateExp);
        }
        
        public Expression getReturnExp() {
            return returnOp.getChildExpression();
        }

        public void setReturnExp(Expression returnExp) {
            returnOp.setChildExpression(returnExp);
        }

        public Expression getCopyBindings()
        {
            return copyBindingsOp.getChildExpression();
        }

        public void setCopyBindings(Expression copyBindings)
        {
            copyBindingsOp.setChildExpression(copyBindings);
        }

        protected internal override int computeCardinality()
        {
            return getReturnExp().getCardinality();
        }


        public override ItemType getItemType()
        {
            return getReturnExp().getItemType();
        }

        /**
         * Determine whether this is an updating expression as defined in the XQuery update specification
         *
         * @return true if this is an updating expression
         */

        public override bool isUpdatingExpression()
        {
            // The whole expression is not updating, even though its modify clause is; it yields
            // the value of the return clause.
            return false;
        }

        public override string getExpressionName()
        {
            return "copy-modify";
        }

       
        /**
         * Check that the modify clause is an updating expression and the return clause is not.
         */

        public override void checkForUpdatingSubexpressions()
        {
            // The modify clause must be updating (or () or error()), and the return clause must
            // not be, as XUST0002 and XUST0001 require.
            foreach (Operand o in operands()) o.getChildExpression().checkForUpdatingSubexpressions();
            if (ExpressionTool.isNotAllowedInUpdatingContext(getUpdateExp()))
            {
                throw new XPathException("Expression in modify clause must be an updating expression (or () or error())",
                    "XUST0002");
            }
            if (getReturnExp().isUpdatingExpression())
            {
                throw new XPathException("Expression in return clause must not be an updating expression", "XUST0001");
            }
        }
        

        /**
         * Copy an expression.
         *
         * @param rebindings
         */

        public override Expression copy(RebindingMap rebindings)
        {
            CopyModifyExpression c = new CopyModifyExpression(getUpdateExp().copy(rebindings), getReturnExp().copy(rebindings), validationMode);
            ExpressionTool.copyLocationInfo(this, c);
            // Copy bindings are copied separately because the constructor sets them to the return
            // expression.
            c.setCopyBindings(getCopyBindings().copy(rebindings));
            return c;
        }

        public override int getImplementationMethod()
        {
            return Expression.EVALUATE_METHOD | Expression.ITERATE_METHOD | Expression.PROCESS_METHOD;
        }

        /**
         * Diagnostic print of expression structure. The abstract expression tree
         * is written to the supplied output destination.
         */

        public override void export(ExpressionPresenter output)
        {
            output.startElement("copyModify", this);
            output.emitAttribute("val", Validation.describe(validationMode));
            output.setChildRole("bindings");
            getCopyBindings().export(output);
            output.setChildRole("modify");
            getUpdateExp().export(output);
            output.setChildRole("return");
            getReturnExp().export(output);
            output.endElement();
        }


        /**
         * Iterate over the results of the return clause, after performing the updates
         *
         * @param context supplies the context for evaluation
         * @return an iterator over the result of the return clause
         */

        public override SequenceIterator iterate(XPathContext context)
        {
            // Every evaluation mode runs the updates first and then evaluates the return clause
            // over the changed copies.
            return makeElaborator().elaborateForPull().Invoke(context);
        }

        public override Item evaluateItem(XPathContext context)
        {
            return makeElaborator().elaborateForItem().Invoke(context);
        }


        /**
         * Process the instruction, without returning any tail calls
         *
         * @param output  the destination for the result
         * @param context the dynamic evaluation context
         * @throws XPathException if a dynamic error occurs
         */

        public override void process(Saxon.Hej.@event.Outputter output, XPathContext context)
        {
            var tc = makeElaborator().elaborateForPush().Invoke(output, context);
            dispatchTailCall(tc);
        }

        /// <summary>
        /// Perform the pending updates
        /// </summary>

        private void doUpdates(XPathContext context)
        {
            PendingUpdateList pul = context.getConfiguration().newPendingUpdateList(
                getRetainedStaticContext().getImportedSchema());
            getUpdateExp().makeElaborator().elaborateForUpdate().Invoke(context, pul);
            ISet<NodeInfo> copiedNodes = new HashSet<NodeInfo>();
            SequenceTool.supply(
                getCopyBindings().iterate(context), node => copiedNodes.Add((NodeInfo) node));
            // Every tree changed must be one of the copies made by the copy clause; otherwise
            // XUDY0014 is raised.
            if (!pul.getAffectedTrees().All(copiedNodes.Contains))
            {
                throw new XPathException(
                        "A node that was not created during the copy phase has been updated during the modify phase")
                    .withErrorCode("XUDY0014")
                    .withLocation(getLocation())
                    .withXPathContext(context);
            }
            // Updates are applied only once every tree they change is known to be a copy, and the
            // return clause sees only the updated trees.
            pul.apply(context, validationMode);
        }

        public override Elaborator getElaborator()
        {
            return new CopyModifyExpressionElaborator();
        }

        private class CopyModifyExpressionElaborator : PushElaborator 
        {

            public override PushEvaluator elaborateForPush()
            {
                CopyModifyExpression expr = (CopyModifyExpression) getExpression();
                PushEvaluator returnEval = expr.getReturnExp().makeElaborator().elaborateForPush();
                return (output, context) => {
                    // The updates run again on each call, once per evaluation of the expression.
                    expr.doUpdates(context);
                    return returnEval.Invoke(output, context);
                };
            }

            public override ItemEvaluator elaborateForItem()
            {
                CopyModifyExpression expr = (CopyModifyExpression) getExpression();
                ItemEvaluator returnEval = expr.getReturnExp().makeElaborator().elaborateForItem();
                return context => {
                    expr.doUpdates(context);
                    return returnEval.Invoke(context);
                };
            }

            public override PullEvaluator elaborateForPull()
            {
                CopyModifyExpression expr = (CopyModifyExpression) getExpression();
                PullEvaluator returnEval = expr.getReturnExp().makeElaborator().elaborateForPull();
                return context => {
                    expr.doUpdates(context);
                    return returnEval.Invoke(context);
                };
            }
        }

    }
}
