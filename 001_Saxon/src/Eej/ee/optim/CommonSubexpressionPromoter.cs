/*
 * Finds a subexpression that occurs as a direct operand in several places inside an expression
 * tree and hoists it into a lazily evaluated let binding wrapped around the whole tree.
 * promoteCommonSubexpressions first calls gatherEligibles, which walks the tree and records, for
 * each child expression, every operand slot that holds it. Where a slot cannot be recorded, the
 * walk calls promoteCommonSubexpressions on that subtree and writes the result back into the slot.
 * The best-scoring entry is then bound to a new variable, and each of its slots is replaced by a
 * reference to that variable.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

using MapCollection = System.Collections.Generic.IDictionary<Saxon.Hej.expr.Expression, System.Collections.Generic.IList<Saxon.Hej.expr.Operand>>;

namespace Saxon.Eej.ee.optim
{
    // This class identifies a common subexpression and promotes it to a LET expression outside the
    // containing expression.
    public class CommonSubexpressionPromoter
    {
        // Attributes
        private readonly OptimizerEE optimizer;

        // Constructor
        public CommonSubexpressionPromoter(OptimizerEE opt)
        {
            optimizer = opt;
        }

        // Promote a common subexpression from this expression. Returns the expression unchanged if there is no
        // common subexpression
        public Expression promoteCommonSubexpressions(Expression @in)
        {
            // Keys are grouped by the dictionary's key equality for Expression, so separate but
            // equal child expressions share one list of operand slots.
            MapCollection eligibles = new Dictionary<Expression, IList<Operand>>();
            gatherEligibles(@in, eligibles);
            double best = 0;
            Expression candidate = null;
            foreach (KeyValuePair<Expression, IList<Operand>> entry in eligibles)
            {
                int parentCount = entry.Value.Count;
                if (parentCount > 1)
                {
                    // The score is the number of occurrences times the cost of one evaluation; for
                    // example, cost 5 used in 3 slots scores 15, while an expression used only
                    // once is never scored.
                    double cost = parentCount * entry.Key.getCost();
                    if (cost > best)
                    {
                        best = cost;
                        candidate = entry.Key;
                    }
                }
            }
            // best starts at 0, so when no entry occurs more than once candidate stays null and
            // this branch is not taken; a score of exactly 10 is also rejected.
            if (best > 10)
            {
                IList<Operand> others = MapUtils.Get(eligibles, candidate);
                optimizer.trace("Identified commmon subexpression", candidate);
                // Cardinality and type start empty and are unioned over every occurrence, so the
                // variable's declared type covers all the places it replaces.
                int card = 0;
                UType t = UType.VOID;
                foreach (Operand o in others)
                {
                    Expression child = o.getChildExpression();
                    card = Cardinality.union(card, child.getCardinality());
                    t = t.union(child.getItemType().getUType());
                }
                SequenceType seqType = SequenceType.makeSequenceType(t.toItemType(), card);

                LetExpression let = new LetExpression();
                let.setSequence(candidate);
                let.setVariableQName(new StructuredQName("vv", NamespaceUri.SAXON_GENERATED_VARIABLE, "cc" + candidate.GetHashCode()));
                let.setRequiredType(seqType);
                let.setNeedsLazyEvaluation(true);
                foreach (Operand r in others)
                {
                    // Each slot gets its own new reference object, all bound to the same let.
                    r.setChildExpression(new LocalVariableReference(let));
                }
                // The original tree becomes the action only after its slots are rewritten; its
                // cached properties are then reset and the let's reference list rebuilt so the
                // binding sees the new references.
                let.setAction(@in);
                ExpressionTool.resetPropertiesWithinSubtree(@in);
                let.rebuildReferenceList(true);
                return let;
            }
            else
            {
                return @in;
            }
        }

        /// <summary>
        /// Tests identity by reference rather than Equals.
        /// </summary>
        private static bool containsExact(IList<Expression> list, Expression exp)
        {
            foreach (Expression e in list)
            {
                if ((object)e == (object)exp)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds an entry only for an operand that has the same focus as its parent and whose role
        /// is not a constrained class; each recorded child is then searched recursively.
        /// </summary>
        private void gatherEligibles(Expression in_, IDictionary<Expression, IList<Operand>> eligibles)
        {
            // Cheap subtrees are neither recorded nor searched further.
            if (in_.getCost() < 2)
            {
                // it's not worth the effort
                return;
            }
            // A StreamInstr subtree, or one that is not liftable, is left untouched: nothing is
            // gathered from it and nothing inside it is rewritten.
            if (!(in_ is StreamInstr))
            {
                if (in_.isLiftable(false))
                {
                    // In these three cases nothing is shared across siblings; each child is
                    // promoted on its own.
                    if (!in_.allowExtractingCommonSubexpressions())
                    {
                        processChildren(in_);
                    }
                    else if (in_ is LocalBinding)
                    {
                        processChildren(in_);
                    }
                    else if (isBlockWithLocalParams(in_))
                    {
                        processChildren(in_);
                    }
                    else
                    {
                        foreach (Operand o in in_.operands())
                        {
                            Expression child = o.getChildExpression();
                            // Extract a common subexpression only if the item type isn't a node test,
                            // otherwise the search for common subexpressions can get out of hand
                            if (o.hasSameFocus() && !o.getOperandRole().isConstrainedClass())
                            {
                                if (eligibles.ContainsKey(child))
                                {
                                    MapUtils.Get(eligibles, child).Add(o);
                                }
                                else
                                {
                                    IList<Operand> list = new List<Operand>(2);
                                    list.Add(o);
                                    MapUtils.Put(eligibles, child, list);
                                }
                                // Recursing here also records duplicates nested deeper in the same
                                // tree, so they compete with the top-level ones.
                                gatherEligibles(child, eligibles);
                            }
                            else
                            {
                                // if we can't extract it, try a subordinate common expression
                                o.setChildExpression(promoteCommonSubexpressions(child));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for a Block whose first operand is a LocalParam; an empty Block gives false.
        /// </summary>
        private static bool isBlockWithLocalParams(Expression in_)
        {
            if (in_ is Block)
            {
                Operand[] children = ((Block)in_).getOperanda();
                if (children.Length > 0)
                {
                    Expression first = children[0].getChildExpression();
                    return first is LocalParam;
                }
            }
            return false;
        }

        /// <summary>
        /// Rewrites each operand slot in place with the result of promoting within that child
        /// alone.
        /// </summary>
        private void processChildren(Expression in_)
        {
            foreach (Operand o in in_.operands())
            {
                Expression child = o.getChildExpression();
                o.setChildExpression(promoteCommonSubexpressions(child));
            }
        }

    }
}
