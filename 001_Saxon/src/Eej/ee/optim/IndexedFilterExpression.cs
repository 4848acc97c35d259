using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.sort;
using Saxon.Hej.om;
using Saxon.Hej.trace;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.expr.flwor;

namespace Saxon.Eej.ee.optim {
/**
 * This class represents a FilterExpression E1[E2] that has been analyzed: specifically,
 * a filter expression that can be evaluated by an indexed lookup. The class is based
 * on FilterExpression.
 */
    public sealed class IndexedFilterExpression : Expression {

        private readonly Operand baseOp;
        private readonly Operand useOp;
        private readonly Operand searchOp;
        private readonly AtomicComparer comparer;
        private readonly bool convertUntypedToOther;
        /**
         * Create an indexed filter expression. For example, in X[@year=1876], the start is "X", the filter
         * is "@year=1876".
         *
         * @param start    base expression that is to be filtered
         * @param filter   the filter to be applied
         * @param indexFirstOperand if true, all the nodes within start having an @year attribute are to be indexed,
         *                          which involves computing the atomized value of the attribute; the atomized values
         *                          are then on the right-hand side of the expression. Conversely if this flag is
         *                          false, all the candidate values of the lookup (the 1876) are to be atomized
         */

        public IndexedFilterExpression(VariableReference start,
                                      ComparisonExpression filter,
                                      bool indexFirstOperand) {
            // The base operand sets the focus in which the use expression is evaluated.
            baseOp = new Operand(
                this, start, OperandRole.FOCUS_CONTROLLING_SELECT);

            // Whichever side of the comparison is indexed becomes the use expression, and the
            // other side is the search expression. For X[@year=1876] with the flag true, use is
            // @year and search is 1876.
            if (indexFirstOperand) {
                useOp = new Operand(
                    this, filter.getLhsExpression(), FilterExpression.FILTER_PREDICATE);
                searchOp = new Operand(
                    this, filter.getRhsExpression(), OperandRole.ATOMIC_SEQUENCE);
            } else {
                useOp = new Operand(
                    this, filter.getRhsExpression(), FilterExpression.FILTER_PREDICATE);
                searchOp = new Operand(
                    this, filter.getLhsExpression(), OperandRole.ATOMIC_SEQUENCE);
            }
            comparer = filter.getAtomicComparer();
            convertUntypedToOther = filter.convertsUntypedToOther();
            Binding binding = start.getBinding();
            // This flags the bound global variable as indexed the first time an indexed filter is
            // built over it.
            if (binding is GlobalVariable && !((GlobalVariable)binding).isIndexedVariable()) {
                ((GlobalVariable)binding).setIndexedVariable();
            }
        }

    /**
     * Create an indexed filter expression. For example, in X[@year=1876], the start is "X", the filter
     * is "@year=1876".
     *
     * @param base    base expression that is to be filtered
     * @param use     the expression to be indexed, for example, @year where the start is an element node
     *                         or E1 where the start is a map entry
     * @param search  the expression used to search the index, for example 1876
     * @param comparer  the comparer used for comparing atomic to atomic values
     * @param convertUntypedToOther boolean indicating how untyped atomic values are to be converted when
     *                              comparing with other atomic values
     */

        public IndexedFilterExpression(Expression @base, Expression use, Expression search, AtomicComparer comparer, bool convertUntypedToOther) {

            baseOp = new Operand(
                this, @base, OperandRole.FOCUS_CONTROLLING_SELECT);
            useOp = new Operand(
                this, use, FilterExpression.FILTER_PREDICATE);
            searchOp = new Operand(
                this, search, OperandRole.ATOMIC_SEQUENCE);
            this.comparer = comparer;
            this.convertUntypedToOther = convertUntypedToOther;
        }

        public override IEnumerable<Operand> operands() {
            return operandList(baseOp, useOp, searchOp);
        }

/**
     * Get the item type of the value returned by this expression
     *
     * @return the item type
     */

        public override ItemType getItemType() {
            return getBaseExpression().getItemType();
        }

        /**
         * Get the base expression, that is, the select expression of the filter
         *
         * @return the base expression
         */

        public Expression getBaseExpression() {
            return baseOp.getChildExpression();
        }

        /**
         * Get the use expression (the left-hand operand of the comparison)
         *
         * @return the use expression
         */

        public Expression getUseExpression() {
            return useOp.getChildExpression();
        }

        /**
         * Get the search expression (the right-hand operand of the comparison)
         *
         * @return the search expression
         */

        public Expression getSearchExpression() {
            return searchOp.getChildExpression();
        }

        public bool isConvertUntypedToOther() {
            return convertUntypedToOther;
        }

        public AtomicComparer getComparer() {
            return comparer;
        }


        /**
         * Type-check the expression.
         */

        public override Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextInfo) {
            // The base is type-checked first because its item type becomes the context item type
            // for the use expression.
            baseOp.typeCheck(visitor, contextInfo);
            ItemType BaseExpressionItemType = getBaseExpression().getItemType();
            ContextItemStaticInfo tradcontext = visitor.getConfiguration().makeContextItemStaticInfo(BaseExpressionItemType);
            useOp.typeCheck(visitor, tradcontext);
            // The search expression is evaluated outside the filter, so it is checked with the
            // outer context and not the base item type.
            searchOp.typeCheck(visitor, contextInfo);
            return this;
        }

        /**
         * Perform optimisation of an expression and its subexpressions.
         *
         * <p>This method is called after all references to functions and variables have been resolved
         * to the declaration of the function or variable, and after all type checking has been done.</p>
         *
         * @param visitor         an expression visitor
         * @param contextItemType the static type of "." at the point where this expression is invoked.
         *                        The parameter is set to null if it is known statically that the context item will be undefined.
         *                        If the type of the context item is not known statically, the argument is set to
         *                        {@link com.weldelia.ee.om.Type#ITEM_TYPE}
         * @return the original expression, rewritten if appropriate to optimize execution
         */

        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType) {
            // Fall back if a special situation comes to light

            if (!(getBaseExpression() is VariableReference)) {
                // When the base is not a variable, the index could not be cached, so the
                // expression falls back to an ordinary filter.
                if (ExpressionTool.dependsOnFocus(getSearchExpression())) {
                    // A search expression that depends on the focus must be evaluated in the outer
                    // focus, so it is bound to a let variable outside the filter before the
                    // predicate refers to it.
                    LetExpression let = new LetExpression();
                    // The generated name comes from this expression's hash code, so two equal
                    // indexed filters get the same let name.
                    let.setVariableQName(new StructuredQName("vv", NamespaceUri.SAXON_GENERATED_VARIABLE, "vv" + computeHashCode().ToString()));
                    let.setSequence(getSearchExpression());
                    let.setRequiredType(getSearchExpression().getStaticType());
                    Expression eq = new GeneralEqualityEE(
                        getUseExpression(), OperatorSymbol.EQUALS, new LocalVariableReference(let));
                    ItemType BaseExpressionItemType = getBaseExpression().getItemType();
                    ContextItemStaticInfo tradcontext = visitor.getConfiguration().makeContextItemStaticInfo(BaseExpressionItemType);
                    eq = eq.typeCheck(visitor, tradcontext);
                    let.setAction(new FilterExpression(getBaseExpression(), eq));
                    ExpressionTool.copyLocationInfo(this, let);
                    return let.optimize(visitor, contextItemType);
                } else {
                    Expression eq = new GeneralEqualityEE(
                        getUseExpression(), OperatorSymbol.EQUALS, getSearchExpression());
                    ItemType BaseExpressionItemType = getBaseExpression().getItemType();
                    ContextItemStaticInfo tradcontext = visitor.getConfiguration().makeContextItemStaticInfo(BaseExpressionItemType);
                    // The predicate is type-checked with the base item type as its context,
                    // because it is evaluated once for each item of the base.
                    eq = eq.typeCheck(visitor, tradcontext);
                    return new FilterExpression(getBaseExpression(), eq).optimize(visitor, contextItemType);
                }
            }

            return this;
        }

        /**
         * Determine the method of evaluation (implementation methodsMask)
         */

        public override int getImplementationMethod() {
            return ITERATE_METHOD;
        }

        /**
         * Create a copy of this expression
         *
         * @param rebindings variables that need to be re-bound
         * @return the copy of the original expression
         */

        public override Expression copy(RebindingMap rebindings) {
            IndexedFilterExpression f2 = new IndexedFilterExpression(
                getBaseExpression().copy(rebindings),
                getUseExpression().copy(rebindings),
                getSearchExpression().copy(rebindings),
                comparer,
                convertUntypedToOther);
            ExpressionTool.copyLocationInfo(this, f2);
            return f2;
        }


        /**
         * Compute the static cardinality of this expression
         *
         * @return the computed cardinality
         */

        protected internal override int computeCardinality() {
            // Any number of items from the base can match, including none at all.
            return StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        /**
         * Compute the special properties of this expression. If the base sequence contains nodes that
         * are ordered by position, then the result will also be ordered by position.
         *
         * @return the static properties of this expression (other than its type). The result is
         *         bits set within an integer.
         */

        protected internal override int computeSpecialProperties() {
            return getBaseExpression().getSpecialProperties();
        }

        public override Boolean Equals(Object other) {
            if (other is IndexedFilterExpression) {
                IndexedFilterExpression f2 = (IndexedFilterExpression)other;
                return getBaseExpression().isEqual(f2.getBaseExpression()) &&
                       getUseExpression().isEqual(f2.getUseExpression()) &&
                       getSearchExpression().isEqual(f2.getSearchExpression()) &&
                       comparer.Equals(f2.comparer) &&
                       convertUntypedToOther == f2.convertUntypedToOther;
            }
            return false;
        }

        /**
         * get HashCode for comparing two expressions
         */

        protected internal override int computeHashCode() {
            // The + binds tighter than ^, so the type-name hash is first added to the base hash,
            // and that sum is then XORed with the other two hashes.
            return "IndexedFilterExpression".GetHashCode() +
                getBaseExpression().GetHashCode() ^
                getUseExpression().GetHashCode() ^
                getSearchExpression().GetHashCode();
        }

        /**
         * Return an iteration over the result of the expression
         */
        public override SequenceIterator iterate(XPathContext context) {
            return makeElaborator().elaborateForPull()(context);
        }

        public override int computeDependencies() {
            int baseDependencies = getBaseExpression().getDependencies()
                                    | getSearchExpression().getDependencies();
            int useDependencies = getUseExpression().getDependencies();
            // The use expression runs with each base item as its focus, so only the masked subset
            // of its dependency bits is passed up to this expression.
            return (baseDependencies | (useDependencies & 993));
        }

        public override String getExpressionName() {
            return "indexedFilter";
        }

        public override void export(ExpressionPresenter @out) {
            // The element name written on export differs from the name that getExpressionName
            // returns.
            @out.startElement("indexedFilter2", this);
            @out.emitAttribute("comp", comparer.save());
            if (convertUntypedToOther) {
                @out.emitAttribute("flags", "u");
            }
            @out.setChildRole("base");
            getBaseExpression().export(@out);
            @out.setChildRole("use");
            getUseExpression().export(@out);
            @out.setChildRole("search");
            getSearchExpression().export(@out);
            @out.endElement();
        }

        public override string toShortString() {
            return getBaseExpression().toShortString() +
                   "[(:indexed:)" + getUseExpression().toShortString() +
                   "=" + getSearchExpression().toShortString() + "]";
        }

        private class IndexedFilterExpressionElaborator : PullElaborator {

            public override PullEvaluator elaborateForPull() {
                IndexedFilterExpression expr = (IndexedFilterExpression)getExpression();
                Expression baseExp = expr.getBaseExpression();
                PullEvaluator basePullEvaluator = baseExp.makeElaborator().elaborateForPull();
                PullEvaluator searchPullEvaluator = expr.getSearchExpression().makeElaborator().elaborateForPull();
                int specVersion = expr.getRetainedStaticContext().getPackageData().getHostLanguageVersion();

                return context => {
                    SearchableValue value;
                    // For a variable base, the searchable form is stored back into the local slot
                    // or global bindery, so later evaluations reuse the index instead of building
                    // it again.
                    if (baseExp is VariableReference) {
                        // Optimization to save re-evaluating the variable repeatedly
                        Sequence seq = ((VariableReference)baseExp).evaluateVariable(context);
                        // An empty variable returns at once, without building a searchable value.
                        if (seq is EmptySequence) {
                            return EmptyIterator.INSTANCE;
                        } else if (seq is SearchableValue) {
                            value = (SearchableValue)seq;
                        } else {
                            value = SearchableValue.makeSearchableValue(seq.iterate());
                            Binding binding = ((VariableReference)baseExp).getBinding();
                            if (binding is LocalBinding) {
                                context.setLocalVariable(((LocalBinding)binding).getLocalSlotNumber(), value);
                            }
                            else if (binding is GlobalVariable) {
                                context.getController().getBindery(((GlobalVariable)binding).getPackageData()).setGlobalVariable((GlobalVariable)binding, value);
                            }
                        }
                    } else {
                        value = SearchableValue.makeSearchableValue(basePullEvaluator(context));
                    }
                    // An empty base cannot match anything, so the search expression is never
                    // evaluated in that case.
                    if (value.getLength() == 0) {
                        return EmptyIterator.INSTANCE;
                    }
                    // The comparer is bound to the dynamic context on each evaluation, because
                    // collation can depend on it.
                    AtomicComparer comp = expr.comparer.provideContext(context);
                    SequenceIterator searchIter = searchPullEvaluator(context);
                    return value.findItems(expr.getUseExpression(), searchIter, expr.convertUntypedToOther, comp, context, specVersion);
                };
            }
        }
        public override Elaborator getElaborator() {
            return new IndexedFilterExpressionElaborator();
        }
    }
}
