using System;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;

using Saxon.Hej.trans;
using Saxon.Hej.trace;
using Saxon.Hej.tree.iter;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Eej.ee.stream;
using Saxon.Eej.xsltextn.instruct;

namespace Saxon.Eej.ee.optim {
/**
 * This class acts as a controller for extracting global variables from an expression tree
 */
    public class GlobalExtractor {

        /// <summary>
        /// Root of the tree being optimized; processTree rewrites it top-down, so the caller must
        /// use the returned expression in place of this one.
        /// </summary>
        private readonly Expression root;
        private readonly GlobalVariableManager globalVariableManager;
        private readonly ExpressionVisitor visitor;
        private readonly bool tracing;
        /// <summary>
        /// Subtrees whose highest node cost stays below this value are never extracted; the cost of
        /// a subtree is the maximum cost of its nodes, not their sum.
        /// </summary>
        public const int COST_THRESHOLD = 3;
        // Map any child expression eligible for extraction into that expression. Expressions
        // not in this map were rejected for extraction because they are non-lifting. The associated
        // value is one of:
        // - "all": the whole subexpression rooted at that point is ineligible (because it depends on a local
        //           or contextual variable)
        // - "this": the current subexpression itself is ineligible (because it depends on context)
        // - null: everything is OK
         private readonly IdentityHashMap<Expression, String> ineligibles = new IdentityHashMap<Expression, String>();

        public GlobalExtractor(Expression root, GlobalVariableManager globalVariableManager, ExpressionVisitor visitor) {

            this.root = root;
            this.globalVariableManager = globalVariableManager;
            this.visitor = visitor;
            tracing = visitor.getConfiguration().getBooleanProperty(Feature<bool>.TRACE_OPTIMIZER_DECISIONS);
        }

        public Expression extractGlobals() {
            // Marking must finish over the whole tree before any rewriting, because processTree
            // treats an expression that has no entry in the map as promotable.
            markIneligibleExpressions(root, visitor.isOptimizeForStreaming());
            return processTree(root);
        }

        private double markIneligibleExpressions(Expression expr, bool forStreaming) {
            // A let that needs lazy evaluation is excluded together with everything below it, and
            // reports cost 100 so that its ancestors stay above the cost threshold.
            if (expr is LetExpression && ((LetExpression)expr).isNeedsLazyEvaluation()) {
                markSubtreeIneligible(expr);
                return 100;
            }

            // This instruction shuts out its own subtree, but unlike the try/catch case its
            // operands are still visited, so its cost comes from its children.
            if (expr is Saxon.Eej.xsltextn.instruct.DoInstr) {
                markSubtreeIneligible(expr);
            } else if (!expr.isLiftable(forStreaming) || expr is StreamInstr) {
                // This expression can't be lifted out of the context in which it is now used.
                // For example, it might depend on the context item. So we remain ineligible
                // until we reach an ancestor that is eligible
                markAncestorsIneligible(expr);
            } else if ((expr.getDependencies() & ~1024) != 0) {
                // Something weird, that doesn't have a dependency on the context, but does depend
                // on local variables or the current template rule
                // This subexpression itself is ineligible, but there's no need to mark ancestors
                // ineligible recursively---they aren't marked already.
                MapUtils.Put(ineligibles, expr, "this");
            } else if (expr is TryCatch) {
                // Nothing inside a try/catch is extracted, so errors raised by its body stay
                // inside the catch scope rather than moving to a global; cost 100 keeps the
                // ancestors eligible by cost.
                markSubtreeIneligible(expr);
                return 100;
            }

            // Start from the node's own cost and raise it to the highest child cost. For example,
            // a node of cost 1 with children costing 2 and 5 reports 5, which is not below 3.
            double maxCost = expr.getCost();
            foreach (Operand o in expr.operands()) {
                double operandCost = markIneligibleExpressions(o.getChildExpression(), forStreaming);
                // Advance the cost for the parent if the cost was high for the child
                if (operandCost > maxCost) {
                    maxCost = operandCost;
                }
            }
            // If the cost of this expression is below a certain value then there's no point trying to extract it.
            if (maxCost < COST_THRESHOLD) {
                // None of these unwanted expressions are worth extracting
                markSubtreeIneligible(expr);
            }
            // The returned value is the maximum over the subtree, so one costly descendant can
            // make the whole chain of ancestors above it worth extracting.
            return maxCost;
        }

        private void markAncestorsIneligible(Expression expr) {
            Expression ancestor = expr;
            while (ancestor != null) {
                // The walk stops at the first ancestor that already has an entry. Its ancestors
                // were marked by the earlier walk, and an existing "all" entry is never weakened
                // to "this".
                if (MapUtils.PutIfAbsent(ineligibles, ancestor, "this") != null) {
                    // there was already a mapping: no need to change
                    return;
                }
                ancestor = ancestor.getParentExpression();
            }
        }

        private void markSubtreeIneligible(Expression expr) {
            // Put overwrites, so an "all" entry replaces a "this" entry that was set earlier by
            // markAncestorsIneligible or by the dependency check.
            MapUtils.Put(ineligibles, expr, "all");
        }

        private Expression processTree(Expression expr) {
            // No entry means the whole subtree can be lifted. It is promoted as a unit, and none
            // of its descendants are examined on their own.
            String category = MapUtils.Get(ineligibles, expr);
            if (category == null) {
                return promoteToGlobal(expr);
            } else if (category.Equals("all")) {
                return expr;
            } else if (category.Equals("this")) {
                // Only the children are considered, each under its own category; this node stays
                // where it is.
                foreach (Operand o in expr.operands()) {
                    o.setChildExpression(processTree(o.getChildExpression()));
                }
                return expr;
            } else {
                throw new IllegalStateException();
            }

        }

        /**
         * Promote an expression to be a global variable, or to reference an existing global variable
         * @param expr the expression to be promoted
         * @return an expression that can be used in the place of the extracted expression
         */
        private Expression promoteToGlobal(Expression expr) {
            // Equivalent expressions share one global, so the second occurrence of the same
            // expression costs only a reference.
            GlobalVariable finalVariable = globalVariableManager.getEquivalentVariable(expr);
            if (finalVariable != null) {
                // an equivalent variable was found
                GlobalVariableReference var = new GlobalVariableReference(finalVariable);
                SequenceType type = SequenceType.makeSequenceType(expr.getItemType(), expr.getCardinality());
                // The reference keeps the expression's type and special properties and adds one
                // extra property bit to them.
                var.setStaticType(type, null, expr.getSpecialProperties() | 8388608);
                var.setRetainedStaticContext(visitor.getStaticContext().makeRetainedStaticContext());
                return var;
            } else {
                RetainedStaticContext rsc = expr.getRetainedStaticContext();
                GlobalVariable var = new GlobalVariable();
                var.setPackageData(rsc.getPackageData());
                var.setSystemId(expr.getLocation().getSystemId());
                var.setLineNumber(expr.getLocation().getLineNumber());
                var.setColumnNumber(expr.getLocation().getColumnNumber());
                var.setRequiredType(SequenceType.makeSequenceType(expr.getItemType(), expr.getCardinality()));
                var.setBody(expr);
                // The same static context read above is set back on the body now that it belongs
                // to the global variable.
                expr.setRetainedStaticContext(rsc);

                // The name is made unique from the identity hash of the variable object, which is
                // not stable between runs.
                StructuredQName varName = new StructuredQName("vv", NamespaceUri.SAXON_GENERATED_VARIABLE, "gg" + var.GetHashCode().ToString());
                var.setVariableQName(varName);
                globalVariableManager.addGlobalVariable(var);
                GlobalVariableReference @ref = new GlobalVariableReference(var);
                // A reference to a global is grounded and motionless, so the streamability
                // analysis does not treat it as consuming the input.
                Streamability.setPostureAndSweep(@ref, PostureAndSweep.GROUNDED_AND_MOTIONLESS);
                @ref.setRetainedStaticContext(visitor.getStaticContext().makeRetainedStaticContext());
                var.registerReference(@ref);
                // Type checking and slot allocation run after the variable is registered and its
                // reference is attached.
                var.typeCheck(visitor);
                SlotManager stackFrameMap = visitor.getConfiguration().makeSlotManager();
                // Local variables inside the lifted body get frames numbered from slot 0; the slot
                // manager is attached only when at least one slot was used.
                if (ExpressionTool.allocateSlots(expr, 0, stackFrameMap) > 0) {
                    var.setContainsLocals(stackFrameMap);
                }
                var.init(expr, varName);
                if (tracing) {
                    Logger logger = visitor.getConfiguration().getLogger();
                    // Both trace lines read the location of the body, which is the original source
                    // position of the extracted code.
                    logger.info("OPT : At line " + expr.getLocation().getLineNumber().ToString() + " of " + expr.getLocation().getSystemId());
                    logger.info("OPT : Extracted global variable " + varName.getDisplayName() + " := " + expr.ToString());
                }
                return @ref;
            }
        }


    }
}
