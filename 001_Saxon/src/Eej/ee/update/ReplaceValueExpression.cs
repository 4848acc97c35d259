/*
 * Implements "replace value of node T with R" from XQuery Update. During type checking the
 * replacement is turned into a single string-valued expression and the target is constrained to
 * exactly one node. Elaboration builds an evaluator that runs the replacement first, then the
 * target. It rejects immutable trees and node kinds or values that cannot take the new value. For
 * a valid target it only queues a ReplaceValueAction on the pending update list, so the node is
 * not changed while the expression runs.
 */
using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.query;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.update
{

    public class ReplaceValueExpression : BasicUpdatingExpression {

        /// <summary>
        /// Target operand, used with the INSPECT role, so the node itself is needed rather than its
        /// atomized value.
        /// </summary>
        private readonly Operand targetOp;
        /// <summary>
        /// Replacement operand, declared as a single atomic value; typeCheck later rewrites it into
        /// a string-producing expression.
        /// </summary>
        private readonly Operand replacementOp;

        public ReplaceValueExpression(Expression target, Expression replacement) {
            targetOp = new Operand(this, target, OperandRole.INSPECT);
            replacementOp = new Operand(this, replacement, OperandRole.SINGLE_ATOMIC);
        }

        public Expression getTargetExp() => targetOp.getChildExpression();

        public void setTargetExp(Expression targetExpression) {
            targetOp.setChildExpression(targetExpression);
        }

        public Expression getReplacementExp() => replacementOp.getChildExpression();

        public void setReplacementExp(Expression replacement) {
            replacementOp.setChildExpression(replacement);
        }

        public override IEnumerable<Operand> operands() {
            return operandList(targetOp, replacementOp);
        }

        /// <summary>
        /// Children are type-checked first so that the rewrites below operate on checked operands.
        /// </summary>
        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo) {
            typeCheckChildren(visitor, contextInfo);
            // The replacement is first converted to string form and then wrapped in ValueOf; this
            // order means the evaluator later gets one item whose string value is the new content.
            setReplacementExp(XQueryParser.stringify(getReplacementExp(), true, visitor.getStaticContext()));
            setReplacementExp(new ValueOf(getReplacementExp(), false, true));
            TypeChecker tc = visitor.getConfiguration().getTypeChecker(false);
            // Two checks run in sequence: the first rejects an empty target with XUDY0027, the
            // second rejects more than one item or a non-node with XUTY0008. Together they require
            // exactly one node, and an empty target is reported as XUDY0027 rather than XUTY0008.
            setTargetExp(tc.staticTypeCheck(
                    getTargetExp(), SequenceType.NON_EMPTY_SEQUENCE, () => {
                        RoleDiagnostic role0 = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "replace", 0);
                        role0.setErrorCode("XUDY0027");
                        return role0;
                    }, visitor));
            setTargetExp(tc.staticTypeCheck(
                    getTargetExp(), SequenceType.OPTIONAL_NODE, () => {
                        RoleDiagnostic role1 = new RoleDiagnostic(RoleDiagnostic.UPDATING_EXPR, "replace", 0);
                        role1.setErrorCode("XUTY0008");
                        return role1;
                    }, visitor));
            return this;
        }

        /// <summary>
        /// Both operands are copied through the same rebinding map, and location info is copied so
        /// errors from the copy report the same position.
        /// </summary>
        public override Expression copy(RebindingMap rebindings) {
            ReplaceValueExpression rve =
                    new ReplaceValueExpression(getTargetExp().copy(rebindings),
                            getReplacementExp().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, rve);
            return rve;
        }

        /// <summary>
        /// Exports an element with two children, target first and then replacement, matching the
        /// constructor's argument order.
        /// </summary>
        public override void export(ExpressionPresenter @out) {
            @out.startElement("replaceValue", this);

            getTargetExp().export(@out);
            getReplacementExp().export(@out);

            @out.endElement();
        }


        public override string getExpressionName()
        {
            return "replaceValue";
        }

        public override Elaborator getElaborator() {
            return new ReplaceValueExpressionElaborator();
        }

        private class ReplaceValueExpressionElaborator : UpdateElaborator {


            /// <summary>
            /// Both operands are elaborated once here; the returned lambda reuses those evaluators
            /// on every execution.
            /// </summary>
            public override UpdateEvaluator elaborateForUpdate() {
                ReplaceValueExpression expr = (ReplaceValueExpression)getExpression();
                ItemEvaluator targetEval = expr.getTargetExp().makeElaborator().elaborateForItem();
                ItemEvaluator replacementEval = expr.getReplacementExp().makeElaborator().elaborateForItem();

                return (XPathContext context, PendingUpdateList pul) => {
                    // The replacement is evaluated before the target. An empty replacement gives
                    // null, which becomes a zero-length string.
                    Item value = (Item)replacementEval(context);
                    String valStr = value == null ? "" : value.getStringValue();
                    NodeInfo target = (NodeInfo)targetEval(context);
                    // The mutability check comes before the node-kind checks, so a read-only tree
                    // gives SXUP0081 even for a comment or document node.
                    if (!target.getTreeInfo().isMutable()) {
                        throw new XPathException(
                                "Target of replace value expression is not updatable", "SXUP0081");
                    }
                    XPathException err = null;
                    // Only these four kinds can fail; other kinds, such as element, attribute and
                    // text nodes, pass with any string. Example: a comment value "a--b" or "abc-"
                    // gives XQDY0072, and a processing-instruction value "x?>y" gives XQDY0026.
                    switch (target.getNodeKind()) {
                        case Saxon.Hej.type.Type.COMMENT:
                            if (valStr.Contains("--")) {
                                err = new XPathException(
                                        "Replacement comment value cannot contain two adjacent hyphens", "XQDY0072");
                            } else if (valStr.EndsWith("-")) {
                                err = new XPathException(
                                        "Replacement comment value cannot end with a hyphen", "XQDY0072");
                            }
                            break;
                        case Saxon.Hej.type.Type.PROCESSING_INSTRUCTION:
                            if (valStr.Contains("?>")) {
                                err = new XPathException(
                                        "Replacement processing instruction value cannot contain '?>'", "XQDY0026");
                            }
                            break;
                        case Saxon.Hej.type.Type.DOCUMENT:
                            err = new XPathException(
                                    "Cannot replace the value of a document node", "XUTY0008");
                            break;
                        case Saxon.Hej.type.Type.NAMESPACE:
                            err = new XPathException(
                                    "Cannot replace the value of a namespace node", "XUTY0008");
                            break;
                    }
                    // The kind error is only thrown here, after the switch, so that location and
                    // dynamic context are attached to it in one place.
                    if (err != null) {
                        throw err.withLocation(expr.getLocation()).withXPathContext(
                                context);
                    }

                    // A tree reported as mutable must still yield a MutableNodeInfo, because
                    // ReplaceValueAction needs that type.
                    if (!(target is MutableNodeInfo mutableNode)) {
                        throw new XPathException(
                                "Target node of replace value expression is not updatable", "SXUP0081")
                                .withLocation(expr.getLocation());
                    }
                    // The action records this expression as its originator and is added to the
                    // pending list rather than applied. Errors raised while building it get the
                    // expression's location and context only if they lack them.
                    try {
                        ReplaceValueAction action = new ReplaceValueAction(
                                StringView.tidy(valStr), mutableNode);
                        action.setOriginator(expr);
                        ((PendingUpdateListImpl)pul).add(action);
                    } catch (XPathException e) {
                        throw e.maybeWithLocation(expr.getLocation())
                                .maybeWithContext(context);
                    }
                };
            }


        }
    }
}
