using System;
using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.optim
{

    // Class extended by Saxon-EE to support hash joins

    public class GeneralEqualityEE : GeneralComparison
    {

        public GeneralEqualityEE(Expression p0, OperatorSymbol op, Expression p1)
            : base(p0, op, p1)
        {
        }

        /// <summary>
        /// Optimize an expression.
        /// </summary>
        /// <param name="visitor">an expression visitor</param>
        /// <returns>the optimized expression</returns>
        /// <param name="contextItemType">the static type of "." at the point where this expression is invoked.
        /// The parameter is set to null if it is known statically that the context item will be undefined.
        /// If the type of the context item is not known statically, the argument is set to
        /// <see cref="Saxon.Hej.type.Type.ITEM_TYPE"/></param>
        /// <exception cref="XPathException">if an error is discovered during expression
        /// rewriting</exception>
        public override Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType)
        {
            // Recognize E1[@att = $var] as an indexed value
            if (singletonOperator == OperatorSymbol.FEQ && !(getParentExpression() is FilterExpression))
            {
                // Try it this way round
                Expression lhs = getLhsExpression();
                Expression rhs = getRhsExpression();
                Expression result = tryIndexedComparison(lhs, rhs);
                if (result != null)
                {
                    return result.typeCheck(visitor, contextItemType).optimize(visitor, contextItemType);
                }
                else
                {
                    // Alternatively, try it the other way round
                    result = tryIndexedComparison(rhs, lhs);
                    if (result != null)
                    {
                        return result.typeCheck(visitor, contextItemType).optimize(visitor, contextItemType);
                    }
                }
            }
            return base.optimize(visitor, contextItemType);
        }

        private Expression tryIndexedComparison(Expression lhs, Expression rhs)
        {
            // Only a multi-valued variable compared against a focus-independent expression
            // qualifies, so the rhs keeps one value while it becomes a filter predicate over the
            // variable's items.
            if (lhs is VariableReference &&
                    Cardinality.allowsMany(lhs.getCardinality()) &&
                    (rhs.getDependencies() & StaticProperty.DEPENDS_ON_FOCUS) == 0)
            {
                // Builds exists($var[. = rhs]), which is true exactly when some item of the
                // variable equals some item of rhs.
                Expression pred = new GeneralEqualityEE(
                        new ContextItemExpression(), OperatorSymbol.EQUALS, rhs);
                Expression filex = new FilterExpression(lhs, pred);
                return SystemFunction.makeCall("exists", getRetainedStaticContext(), filex);
            }
            else
            {
                return null;
            }
        }

        public override Expression copy(RebindingMap rebindings)
        {
            GeneralEqualityEE c2 = new GeneralEqualityEE(
                    getLhsExpression().copy(rebindings), @operator, getRhsExpression().copy(rebindings));
            ExpressionTool.copyLocationInfo(this, c2);
            c2.setRetainedStaticContext(getRetainedStaticContext());
            // The copy needs the comparer and the flags computed during type checking; a copy
            // without them would behave as an unchecked comparison.
            c2.comparer = comparer;
            c2.singletonOperator = singletonOperator;
            c2.runtimeCheckNeeded = runtimeCheckNeeded;
            c2.comparisonCardinality = comparisonCardinality;
            return c2;
        }

        /// <summary>
        /// Get the effective boolean value of this expression (in a given context)
        /// </summary>
        /// <param name="context">the XPath dynamic evaluation context</param>
        /// <returns>the effective boolean value</returns>
        /// <exception cref="XPathException">if a failure occurs evaluating the expression</exception>
        public override bool effectiveBooleanValue(XPathContext context) => makeElaborator().elaborateForBoolean().Invoke(context);

        /// <summary>
        /// Puts back the two items already read ahead of the unread rest of the sequence, so the
        /// hash join still sees each sequence complete and in order.
        /// </summary>
        private static SequenceIterator prependTwo(Item first, Item second, SequenceIterator rest) => new Hej.functions.InsertBefore.InsertIterator(rest, new TwoItemIterator(first, second), 1);

        /// <summary>
        /// Determine the comparison operator to use when the operands are swapped
        /// </summary>
        /// <returns>a comparison expression for the reverse comparison</returns>
        protected internal override GeneralComparison getInverseComparison()
        {
            GeneralEqualityEE inverse = new Saxon.Eej.ee.optim.GeneralEqualityEE(
                    getRhsExpression(), OperatorInfo.inverse(@operator), getLhsExpression());
            inverse.setRetainedStaticContext(getRetainedStaticContext());
            return inverse;
        }

        protected internal override string tag() => "gcEE";

        public override Elaborator getElaborator() => new GeneralEqualityElaboratorEE();

        public class GeneralEqualityElaboratorEE : GeneralComparisonElaborator
        {

            /// <summary>
            /// Perform optimized comparison of general equality when neither operand is known to be
            /// a singleton. Called only when singletonOperator = FEQ.
            /// </summary>
            /// <param name="lhsIter">first input sequence</param>
            /// <param name="rhsIter">second input sequence</param>
            /// <param name="singletonOperator">equality operator to use</param>
            /// <param name="comparer">comparer to use</param>
            /// <param name="runTimeCheckNeeded">false if we know that no runtime check is needed</param>
            /// <param name="staticContext">static context</param>
            /// <param name="loc">location for diagnostics</param>
            /// <param name="context">dynamic XPath evaluation context</param>
            /// <returns>the result of the expression, true or false.</returns>
            /// <exception cref="XPathException">if evaluation fails</exception>
            public override bool evaluateManyToMany(SequenceIterator lhsIter, SequenceIterator rhsIter,
                                                           OperatorSymbol singletonOperator, AtomicComparer comparer,
                                                           bool runTimeCheckNeeded, RetainedStaticContext
                                                                                 staticContext, Saxon.Hej.s9api.Location loc,
                                                           XPathContext context)
            {
                // The first items from each side are tried directly; the hash join is reached only
                // when both sides have at least two items.
                Item ii = lhsIter.next();
                if (ii == null)
                {
                    return false;
                }
                Item jj = rhsIter.next();
                if (jj == null)
                {
                    // An empty right side makes the result false, and the unread left side is
                    // closed.
                    lhsIter.close();
                    return false;
                }
                if (compareOneToOne((AtomicValue)ii, (AtomicValue)jj,
                        comparer, runTimeCheckNeeded, loc, staticContext, context))
                {
                    lhsIter.close();
                    rhsIter.close();
                    return true;
                }

                // If either sequence has more than one non-NaN item, then either result=true if an
                // item is found in both sequences, or error if an incomparable pair is encountered
                // Get the next item from iter2 to see if there is one.
                Item kk = rhsIter.next();
                // The right side held exactly one item, so scanning the rest of the left side
                // against it is enough.
                if (kk == null)
                {
                    return compareManyToOne(lhsIter, (AtomicValue)jj, comparer,
                            runTimeCheckNeeded, loc, staticContext, context);
                }
                // Get the next item from iter1 to see if there is one.
                Item mm = lhsIter.next();
                // The left side held exactly one item; ii is tested against kk here because kk has
                // already been read from the iterator and would otherwise be skipped.
                if (mm == null)
                {
                    if (compareOneToOne((AtomicValue)ii, (AtomicValue)kk, comparer, runTimeCheckNeeded, loc, staticContext, context))
                    {
                        lhsIter.close();
                        rhsIter.close();
                        return true;
                    }
                    return compareOneToMany((AtomicValue)ii, rhsIter, comparer, runTimeCheckNeeded, loc, staticContext, context);
                }
                // Neither sequence is a singleton; hash join time!
                return hashJoin(prependTwo(ii, mm, lhsIter), prependTwo(jj, kk, rhsIter), staticContext, context, comparer, loc);
            }

            /// <summary>
            /// Compare two atomic values
            /// </summary>
            /// <param name="lhsValue">atomic value from the left sequence</param>
            /// <param name="rhsValue">atomic value from the right sequence</param>
            /// <param name="comparer">comparer to handle the ordering rules</param>
            /// <param name="needsRunTimeCheck">if true, a dynamic type check is needed to ensure
            /// that the comparison is possible</param>
            /// <param name="loc">location for diagnostics</param>
            /// <param name="staticContext">static context</param>
            /// <param name="context">the dynamic evaluation context</param>
            private bool compareOneToOne(AtomicValue lhsValue, AtomicValue rhsValue,
                                         AtomicComparer comparer, bool needsRunTimeCheck,
                                         Saxon.Hej.s9api.Location loc, RetainedStaticContext staticContext,
                                         XPathContext context)
            {
                // When a runtime check is needed, an incomparable pair raises XPTY0004 instead of
                // quietly comparing as false.
                if (needsRunTimeCheck && !UType.isGenerallyComparable(lhsValue.getUType(), rhsValue.getUType()))
                {
                    throw new XPathException("Cannot compare " + Saxon.Hej.type.Type.displayTypeName(lhsValue) + " to " + Saxon.Hej.type.Type.displayTypeName(rhsValue))
                            .withErrorCode("XPTY0004").withLocation(loc).asTypeError();
                }
                return GeneralComparison.compare(lhsValue, OperatorSymbol.FEQ, rhsValue, comparer.provideContext(context), false, context, staticContext);
            }

            private bool compareManyToOne(SequenceIterator lhsIter, AtomicValue rhsValue,
                                          AtomicComparer comparer, bool needsRunTimeCheck,
                                          Saxon.Hej.s9api.Location loc, RetainedStaticContext staticContext,
                                          XPathContext context)
            {
                AtomicValue avi;
                while ((avi = (AtomicValue)lhsIter.next()) != null)
                {
                    if (compareOneToOne(avi, rhsValue, comparer, needsRunTimeCheck, loc, staticContext, context))
                    {
                        lhsIter.close();
                        return true;
                    }
                }
                return false;
            }

            private bool compareOneToMany(AtomicValue lhsValue, SequenceIterator rhsIter,
                                          AtomicComparer comparer, bool needsRunTimeCheck,
                                          Saxon.Hej.s9api.Location loc, RetainedStaticContext staticContext,
                                          XPathContext context)
            {
                AtomicValue avi;
                while ((avi = (AtomicValue)rhsIter.next()) != null)
                {
                    if (compareOneToOne(lhsValue, avi, comparer, needsRunTimeCheck, loc, staticContext, context))
                    {
                        rhsIter.close();
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Perform a hash join under the assumption that both sequences are expected to
            /// have more than one item
            /// </summary>
            /// <param name="context">dynamic context</param>
            /// <returns>the result of the hash join: true or false</returns>
            /// <exception cref="XPathException">if a comparison error occurs</exception>
            private bool hashJoin(SequenceIterator iter1, SequenceIterator iter2,
            RetainedStaticContext staticContext,
            XPathContext context,
            AtomicComparer comparer,
            Saxon.Hej.s9api.Location loc)
            {
                // The host language version changes how match keys are formed, so it is read once
                // before any keys are computed.
                int lang = staticContext.getPackageData().getHostLanguageVersion();
                AtomicValue first = (AtomicValue)iter1.next();
                if (first == null)
                {
                    iter2.close();
                    return false;
                }
                AtomicValue firstp = (AtomicValue)iter2.next();
                if (firstp == null)
                {
                    iter1.close();
                    return false;
                }
                ConversionRules rules = context.getConfiguration().getConversionRules();
                AtomicComparer comp2 = comparer.provideContext(context);

                // The type of the first item determines the strategy. We are attempting
                // a join between untyped atomic values and values of some other type
                // T, where T is a type whose ordering is defined on the value spaces rather
                // than the lexical spaces.

                UType t1 = first.getItemType().getUType();
                // All numeric types fold into one category, so an integer and a double can match
                // by key.
                if (UType.NUMERIC.subsumes(t1))
                {
                    t1 = UType.NUMERIC;
                }
                UType t2 = firstp.getItemType().getUType();
                if (UType.NUMERIC.subsumes(t2))
                {
                    t2 = UType.NUMERIC;
                }

                // Determine the common type
                UType target;
                // The common type comes from the first item on each side; an untypedAtomic side
                // takes the other side's type. For example, untypedAtomic against an integer gives
                // NUMERIC, and the strings are converted to double.
                if (t1.Equals(t2))
                {
                    target = t1;
                }
                else if (t1.Equals(UType.UNTYPED_ATOMIC))
                {
                    target = t2;
                }
                else
                {
                    target = t1;
                }

                StringConverter converter;
                // Numeric targets convert through double, so untyped "1" and integer 1 yield the
                // same key.
                if (target.Equals(UType.NUMERIC))
                {
                    converter = rules.getStringToDoubleConverter();
                }
                else
                {
                    converter = ((BuiltInAtomicType)target.toItemType()).getStringConverter(rules);
                }

                StringCollator collation = comparer.getCollator();
                int implicitTimezone = context.getImplicitTimezone();
                // The left side's keys are stored while the right side still has items; the right
                // side's keys are stored while the left still has items. Whichever side runs out
                // first stops adding keys.
                HashSet<AtomicMatchKey> leftKeys = new HashSet<AtomicMatchKey>(20);
                HashSet<AtomicMatchKey> rightKeys = null;

                // If unsuccessful, we keep a list of the values that failed, because we still need
                // to handle these through one-to-many matching even if we find a match through the
                // join. We keep two lists, one from each input.
                IList<AtomicValue> processLater1 = null;
                IList<AtomicValue> processLater2 = null;

                // populateLeft is true while items remain on the left side;
                // populateRight becomes true once the right side is exhausted
                bool populateLeft = true;
                bool populateRight = false;
                // The two sides are read alternately, one item each per pass, and every new key is
                // probed against the other side's set. A match can therefore be found without
                // reading either input in full.
                do
                {
                    if (populateLeft)
                    {
                        UType t11 = t1;
                        AtomicValue firstv = first;
                        // Untyped values are cast to the target type before keying; a failed cast
                        // raises FORG0001, as a direct comparison would.
                        if (t11 == UType.UNTYPED_ATOMIC && target != UType.UNTYPED_ATOMIC)
                        {
                            t11 = target;
                            ConversionResult result = converter.convertString(firstv.getUnicodeStringValue());
                            if (result is ValidationFailure)
                            {
                                throw new XPathException("Failure converting untypedAtomic value to " + target +
                                        " during comparison operation. " + ((ValidationFailure)result).getMessage(), "FORG0001", context).withLocation(loc);
                            }
                            firstv = (AtomicValue)result;
                        }
                        if (t11 == target)
                        {
                            AtomicMatchKey key1 = firstv.getXPathMatchKey(collation, implicitTimezone, lang);
                            // Probes the right side's keys before storing the new left key, so one
                            // item is never matched against itself.
                            if (rightKeys != null && rightKeys.Contains(key1))
                            {
                                iter1.close();
                                iter2.close();
                                return true;
                            }
                            if (!populateRight)
                            {
                                leftKeys.Add(key1);
                            }

                        }
                        else if (!target.Equals(UType.UNTYPED_ATOMIC) && !UType.isPossiblyComparable(t11, target, false))
                        {
                            throw new XPathException("Cannot compare " + t11 + " to " + target, "XPTY0004", context).withLocation(loc);
                        }

                        // Non-keyable items from the right side are compared one at a time with
                        // this left item in its unconverted form. Any failure is reported as
                        // FORG0001 or XPTY0004, according to which operand is untypedAtomic.
                        if (t1 != target && processLater2 != null)
                        {
                            // There are items on the right hand side that cannot be matched by key,
                            // we must test these explicitly, without this item on the left being
                            // converted.
                            foreach (AtomicValue otherJ in processLater2)
                            {
                                try
                                {
                                    if (compare(first, OperatorSymbol.FEQ, otherJ, comp2, true, context, staticContext))
                                    {
                                        return true;
                                    }
                                }
                                catch (XPathException )
                                {
                                    BuiltInAtomicType pt1 = first.getPrimitiveType();
                                    BuiltInAtomicType pt2 = otherJ.getPrimitiveType();
                                    XPathException de;
                                    if (pt1.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
                                    {
                                        de = new XPathException("Cannot convert untypedAtomic value to type of second operand (" + pt2 + ")")
                                                .withErrorCode("FORG0001");
                                    }
                                    else if (pt2.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
                                    {
                                        de = new XPathException("Cannot convert untypedAtomic value to type of first operand (" + pt1 + ")")
                                                .withErrorCode("FORG0001");
                                    }
                                    else
                                    {
                                        de = new XPathException("Cannot compare " + pt1 + " to " + pt2)
                                                .withErrorCode("XPTY0004");
                                    }
                                    throw de.withXPathContext(context).withLocation(loc);
                                }
                            }
                        }

                        // Items that cannot be keyed, and all untyped left items, are kept for the
                        // later direct comparisons against right items. Nothing is kept once the
                        // right side is exhausted, because no right items are left to compare
                        // with.
                        if ((t1 != target || t1 == UType.UNTYPED_ATOMIC) && !populateRight)
                        {
                            if (processLater1 == null)
                            {
                                processLater1 = new List<AtomicValue>(10);
                            }
                            processLater1.Add(first);
                        }

                        first = (AtomicValue)iter1.next();
                        if (first == null)
                        {
                            populateLeft = false;
                        }
                        else
                        {
                            // The type is worked out again for each item, because a sequence may
                            // hold items of mixed types.
                            t1 = first.getItemType().getUType();
                            if (UType.NUMERIC.subsumes(t1))
                            {
                                t1 = UType.NUMERIC;
                            }
                        }
                    }

                    // Process the second in exactly the same way, with the same loop repeated

                    if (!populateRight)
                    {
                        UType t22 = t2;
                        AtomicValue secondv = firstp;
                        if (t22 == UType.UNTYPED_ATOMIC && target != UType.UNTYPED_ATOMIC)
                        {
                            t22 = target;
                            ConversionResult result = converter.convertString(secondv.getUnicodeStringValue());
                            if (result is ValidationFailure)
                            {
                                throw new XPathException("Failure converting untypedAtomic value to " + target
                                        + " during comparison operation. " + ((ValidationFailure)result).getMessage(), "FORG0001", context).withLocation(loc);
                            }
                            secondv = (AtomicValue)result;
                        }
                        if (t22 == target)
                        {
                            AtomicMatchKey key2 = secondv.getXPathMatchKey(collation, implicitTimezone, lang);
                            // The left key set is always probed, even after the left side is
                            // exhausted, because it then holds every keyed left item.
                            if (leftKeys.Contains(key2))
                            {
                                iter1.close();
                                iter2.close();
                                return true;
                            }
                            if (populateLeft)
                            {
                                if (rightKeys == null)
                                {
                                    rightKeys = new HashSet<AtomicMatchKey>(20);
                                }
                                rightKeys.Add(key2);
                            }
                        }
                        else if (!target.Equals(UType.UNTYPED_ATOMIC) && !UType.isPossiblyComparable(t22, target, false))
                        {
                            throw new XPathException("Cannot compare " + t22 + " to " + target, "XPTY0004", context).withLocation(loc);
                        }

                        // This mirrors the left-side step: stored non-keyable left items are
                        // compared directly with this right item.
                        if (t2 != target && processLater1 != null)
                        {
                            // There are items on the left hand side that cannot be matched by key,
                            // we must test these explicitly, without this item on the right being
                            // converted.
                            foreach (AtomicValue otherI in processLater1)
                            {
                                try
                                {
                                    if (compare(firstp, OperatorSymbol.FEQ, otherI, comp2, true, context, staticContext))
                                    {
                                        return true;
                                    }
                                }
                                catch (XPathException )
                                {
                                    BuiltInAtomicType pt2 = firstp.getPrimitiveType();
                                    BuiltInAtomicType pt1 = otherI.getPrimitiveType();
                                    XPathException de;
                                    if (pt1.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
                                    {
                                        de = new XPathException("Cannot convert untypedAtomic value to type of second operand (" + pt2 + ")")
                                                .withErrorCode("FORG0001");
                                    }
                                    else if (pt2.Equals(BuiltInAtomicType.UNTYPED_ATOMIC))
                                    {
                                        de = new XPathException("Cannot convert untypedAtomic value to type of first operand (" + pt1 + ")")
                                                .withErrorCode("FORG0001");
                                    }
                                    else
                                    {
                                        de = new XPathException("Cannot compare " + pt1 + " to " + pt2)
                                                .withErrorCode("XPTY0004");
                                    }
                                    throw de.withXPathContext(context).withLocation(loc);
                                }
                            }
                        }

                        if ((t2 != target || t2 == UType.UNTYPED_ATOMIC) && populateLeft)
                        {
                            if (processLater2 == null)
                            {
                                processLater2 = new List<AtomicValue>(10);
                            }
                            processLater2.Add(firstp);
                        }
                        firstp = (AtomicValue)iter2.next();
                        if (firstp == null)
                        {
                            populateRight = true;
                        }
                        else
                        {
                            t2 = firstp.getItemType().getUType();
                            if (UType.NUMERIC.subsumes(t2))
                            {
                                t2 = UType.NUMERIC;
                            }
                        }
                    }
                } while (!(populateLeft == false && populateRight == true));

                // No matches found via keys. Also no items found that couldn't be matched via keys
                return false;
            }
        }
    }
}
