/*
 * Implements the delete expression as an updating expression. typeCheck requires the target to be
 * a sequence of nodes, and the elaborator builds an UpdateEvaluator that walks the selected nodes
 * and adds one DeleteAction for each node to the pending update list. Nothing is removed here:
 * deletion happens only when that list is applied and each DeleteAction runs.
 */
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Saxon.Ejava.util.function;
using Saxon.Eej.ee.update;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update
{
    /// <summary>
    /// An expression using the "delete" syntax
    /// </summary>
    public class DeleteExpression : BasicUpdatingExpression {
        /// <summary>
        /// The single operand selecting the nodes to delete, registered with the INSPECT role.
        /// </summary>
        private readonly Operand operand;
        public DeleteExpression(Expression target)
        {
            operand = new Operand(this, target, OperandRole.INSPECT);
        }
        
        public override IEnumerable<Operand> operands()
        {
            return operandList(operand);
        }

        /**
         * Get the target expression, which selects the nodes to be deleted.
         *
         * @return the subexpression selecting the nodes to be deleted
         */
        public Expression getTargetExp() {
            return operand.getChildExpression();
        }

        public void setTargetExp(Expression targetExp)
        {
            operand.setChildExpression(targetExp);
        }

        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo)
        {
            typeCheckChildren(visitor, contextInfo);
            // The diagnostic sits in a supplier so it is built only when the type checker asks for
            // it, and a type mismatch then carries error code XUTY0007.
            Supplier<RoleDiagnostic> role = () => {
                var r = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "delete", 0);
                r.setErrorCode("XUTY0007");
                return r;
            };

            // The checked expression replaces the target, so whatever the checker returns is what
            // gets evaluated.
            setTargetExp(visitor.getConfiguration().getTypeChecker(false)
                .staticTypeCheck(getTargetExp(), SequenceType.NODE_SEQUENCE, role, visitor));
                
            return this;
        }

        /**
         * Copy an expression.
         *
         * @param rebindings
         */

        public override Expression copy(RebindingMap rebindings)
        {
            // The target is copied through the same rebindings, and the source location is carried
            // over so errors from the copy point to the same place.
            DeleteExpression d = new DeleteExpression(getTargetExp().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, d);
            return d;
        }

        /**
         * Diagnostic print of expression structure. The abstract expression tree
         * is written to the supplied output destination.
         */

        public override void export(ExpressionPresenter output)
        {
            output.startElement("delete", this);
            getTargetExp().export(output);
            output.endElement();
        }


        public override string getExpressionName()
        {
            return "delete";
        }

        public override Elaborator getElaborator()
        {
            return new DeleteExpressionElaborator();
        }

        private class DeleteExpressionElaborator : UpdateElaborator
        {

            public override UpdateEvaluator elaborateForUpdate()
            {
                DeleteExpression expr = (DeleteExpression) getExpression();
                // The pull evaluator for the target is built once at elaboration and reused by
                // every invocation of the returned lambda.
                PullEvaluator targetPull = expr.getTargetExp().makeElaborator().elaborateForPull();
                
                return (context, pul) => {
                    try {
                        SequenceIterator iter = targetPull.Invoke(context);
                        NodeInfo target;
                        // The iterator signals the end of the sequence by returning null.
                        while ((target = (NodeInfo) iter.next()) != null) {
                            // Every selected node must belong to a mutable tree, even one that is
                            // later skipped for having no parent.
                            if (!target.getTreeInfo().isMutable()) {
                                throw new XPathException("Node to be deleted is not an updatable node", "SXUP0081")
                                    .withLocation(expr.getLocation());
                            }
                            // Nodes without a parent, such as a tree's root, are passed over
                            // silently and produce no action.
                            if (target.getParent() != null) {
                                try {
                                   DeleteAction action = new DeleteAction(target);
                                   // The action records this expression as its originator.
                                   action.setOriginator(expr);
                                   ((PendingUpdateListImpl)pul).add(action);
                                } catch (XPathException err) {
                                    // Errors raised while building or adding the action get this
                                    // expression's location and the dynamic context only if they
                                    // lack them.
                                    throw err.maybeWithLocation(expr.getLocation())
                                        .maybeWithContext(context);
                                }
                                   
                            }
                        }
                    } catch (UncheckedXPathException e) {
                        // Unchecked errors thrown while iterating the target are unwrapped so
                        // callers see an ordinary XPathException.
                        throw e.getXPathException();
                    }
                };
            }
        }

    }
}
