/*
 * Evaluates an XPath general comparison with <, <=, > or >= in push mode. The pulled operand is
 * read in full on the first streamed value, and each streamed value is then compared with it until
 * some pair satisfies the operator. Numeric streamed values are compared only with the smallest or
 * largest pulled numeric; other values are compared with every pulled value through the
 * expression's atomic comparer. The first success emits true, an empty pulled operand emits false
 * at once, and close emits false if nothing succeeded.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Saxon.Eej.ee.stream.watch;
using Saxon.Ejava.lang;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.value;
using Saxon.Hej.type;

namespace Saxon.Eej.ee.stream.feed {

    public class GeneralComparisonMinimaxFeed : AtomicItemFeed {

        private WatchManager watchManager;
        private readonly AtomicComparer comparer;
        /// <summary>
        /// Every pulled value as read, with untyped values left unconverted. It is null until the
        /// first append.
        /// </summary>
        private IList<AtomicValue> unstreamedValues;
        /// <summary>
        /// Least and greatest of the pulled values that are numeric or are untyped strings parsing
        /// as numbers; both stay null when there are none.
        /// </summary>
        private NumericValue minUnstreamedNumeric;
        private NumericValue maxUnstreamedNumeric;
        /// <summary>
        /// Always oriented as streamed value against pulled value.
        /// </summary>
        private OperatorSymbol @operator;
        private bool done;
        private bool closed;
        private readonly Expression pullOperand;
        private System.Predicate<int> predicate;

        public GeneralComparisonMinimaxFeed(WatchManager watchManager, Expression expr, int pushedArg, ItemFeed result, XPathContext context)
            : base(expr, result, context) {
            this.watchManager = watchManager;
            GeneralComparison gc = (GeneralComparison)getExpression();
            comparer = gc.getAtomicComparer();
            @operator = gc.getSingletonOperator();
            if (pushedArg == 1) {
                // When the right operand streams, swapping sides needs the inverse operator, so a
                // pulled-left "3 < x" becomes streamed "x > 3".
                @operator = OperatorInfo.inverse(@operator);
            }
            pullOperand = pushedArg == 0 ? gc.getRhsExpression() : gc.getLhsExpression();
            // The test receives the comparer's result for streamed against pulled; with FLT, a
            // result below zero means the streamed value is less, so the pair succeeds.
            predicate = makeTest(@operator);
        }

        public override void open(Terminator terminator) {
            base.open(terminator);
            done = false;
            closed = false;
        }

        /// <summary>
        /// Deliver an atomic value: that is, supply a zero-length array of XML events
        /// representing a sequence containing a single atomic value
        /// </summary>
        /// <param name="item">The atomic value to be appended</param>
        public override void append(Item item) {
            if (!done) {
                XPathContext context = getContext();
                // unstreamedValues is cleared by a normal close, so the pulled operand is
                // evaluated once per use of the feed.
                if (unstreamedValues == null) {
                    unstreamedValues = new System.Collections.Generic.List<AtomicValue>();
                    SequenceIterator iter = pullOperand.iterate(context);
                    Item it;
                    while ((it = iter.next()) != null) {
                        AtomicValue av = (AtomicValue)it;
                        unstreamedValues.Add(av);
                        if (av.isUntypedAtomic()) {
                            string s = Whitespace.trim(av.getStringValue());
                            // Only strings made of digits, signs, dots and exponent markers are
                            // tried as numbers, so for example "1e3" is counted among the pulled numbers.
                            if (Regex.IsMatch(s, "^[-+0-9\\.eE]*$")) {
                                NumericValue n = NumericValue.parseNumber(s);
                                // NaN is returned if the string is not a valid number
                                if (!n.isNaN()) {
                                    av = n;
                                }
                            }
                        }
                        if (av is NumericValue) {
                            // The first numeric seeds both bounds, and later numerics widen them
                            // using NumericComparer11.
                            if (minUnstreamedNumeric == null) {
                                minUnstreamedNumeric = (NumericValue)av;
                                maxUnstreamedNumeric = (NumericValue)av;
                            }
                            var ncomp = NumericComparer11.getInstance();
                            if (ncomp.compareAtomicValues(av, minUnstreamedNumeric) < 0) {
                                minUnstreamedNumeric = (NumericValue)av;
                            }
                            if (ncomp.compareAtomicValues(av, maxUnstreamedNumeric) > 0) {
                                maxUnstreamedNumeric = (NumericValue)av;
                            }
                        }
                    }
                    // With nothing pulled, no pair can satisfy the comparison, so false is emitted
                    // before the streamed value is examined.
                    if (unstreamedValues.Count == 0) {
                        reportDone(false);
                        return;
                    }
                }

                AtomicValue av2 = (AtomicValue)item;
                // An untyped streamed value is treated as a double only when the pulled side has a
                // numeric; otherwise it goes to the general comparer below.
                if (av2.isUntypedAtomic() && minUnstreamedNumeric != null) {
                    av2 = new DoubleValue(StringToDouble11.getInstance().stringToNumber(av2.getUnicodeStringValue()));
                }
                if (av2 is NumericValue) {
                    var ncomp = NumericComparer11.getInstance();
                    // One bound decides the existential test. Against pulled (2, 7), streamed 5
                    // succeeds with FLT because it is below the maximum 7, and with FGT because it
                    // is above the minimum 2.
                    switch (@operator) {
                        case OperatorSymbol.FLE:
                            if (ncomp.compareAtomicValues(av2, maxUnstreamedNumeric) <= 0) {
                                reportDone(true);
                            }
                            break;
                        case OperatorSymbol.FLT:
                            if (ncomp.compareAtomicValues(av2, maxUnstreamedNumeric) < 0) {
                                reportDone(true);
                            }
                            break;
                        case OperatorSymbol.FGE:
                            if (ncomp.compareAtomicValues(av2, minUnstreamedNumeric) >= 0) {
                                reportDone(true);
                            }
                            break;
                        case OperatorSymbol.FGT:
                            if (ncomp.compareAtomicValues(av2, minUnstreamedNumeric) > 0) {
                                reportDone(true);
                            }
                            break;
                        default:
                            throw new IllegalStateException();
                    }
                } else {
                    // A non-numeric streamed value is compared with each pulled value in turn
                    // until the predicate holds; if none succeeds, the feed waits for the next
                    // item.
                    foreach (AtomicValue av in unstreamedValues) {
                        int c = comparer.compareAtomicValues(av2, av);
                        if (predicate(c)) {
                            reportDone(true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emits the single boolean result and, when early exit is allowed, closes the output and
        /// asks the terminator to stop the stream; closed then keeps close from doing this again.
        /// </summary>
        private void reportDone(bool result) {
            Outputter receiver = getNextOutputter();
            done = true;
            ((Receiver)receiver).append(BooleanValue.get(result));
            if (watchManager.allowsEarlyExit()) {
                closed = true;
                receiver.close();
                getTerminator().terminate();
            }
        }

        public override void close() {
            if (!done) {
                ((Receiver)getNextOutputter()).append(BooleanValue.FALSE);
            }
            // Resets the bounds and done as well, so nothing from this use carries into the next
            // one.
            if (!closed) {
                base.close();
                unstreamedValues = null;
                minUnstreamedNumeric = null;
                maxUnstreamedNumeric = null;
                done = false;
            }
       }

        /// <summary>
        /// Maps each of the four ordering operators to a test on the sign of the comparer's result;
        /// any other operator is rejected when the constructor calls this.
        /// </summary>
        private static System.Predicate<int> makeTest(OperatorSymbol @operator) {
            switch (@operator) {
                case OperatorSymbol.FLT:
                    return i => i < 0;
                case OperatorSymbol.FLE:
                    return i => i <= 0;
                case OperatorSymbol.FGT:
                    return i => i > 0;
                case OperatorSymbol.FGE:
                    return i => i >= 0;
                default:
                    throw new IllegalArgumentException();
            }
        }

    }
}
