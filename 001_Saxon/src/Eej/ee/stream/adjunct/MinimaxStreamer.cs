/*
 * Computes the minimum or maximum of a streamed sequence of atomic values while keeping only one
 * candidate value. getFeedMaker returns this object for the first argument, and makeItemFeed then
 * builds a MinimaxFeed for each evaluation. The feed's open resets its per-evaluation state.
 * append turns untyped values into doubles, rejects values of unordered types, and compares each
 * value with the current best. close settles NaN and numeric promotion, emits the single result,
 * and then closes downstream.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class MinimaxStreamer : StreamingAdjunct, FeedMaker
    {
        /// <summary>
        /// Only argument 0, the input sequence, is consumed by this feed. Any other argument
        /// position, such as a collation argument, gets the default feed maker.
        /// </summary>
        public override FeedMaker getFeedMaker(int arg) {
            if (arg != 0) {
                return getDefaultFeedMaker(arg);
            }

            return this;
        }

        public ItemFeed makeItemFeed(Eej.ee.stream.watch.WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new MinimaxFeed(getExpression(), @out, context);
        }

        private class MinimaxFeed : AtomicItemFeed
        {
            /// <summary>
            /// Holds the best value seen so far in both directions. For max the comparer is
            /// reversed, so this field holds the maximum even though it is called min.
            /// </summary>
            private AtomicValue min;
            /// <summary>
            /// Built lazily in append when a second accepted value arrives, so a sequence of one
            /// value never needs a comparer.
            /// </summary>
            private AtomicComparer atomicComparer;
            /// <summary>
            /// The numeric flags record whether any accepted value was a double or a float,
            /// including untyped values converted to double. close uses them to decide whether the
            /// result must be converted.
            /// </summary>
            private bool foundDouble;
            private bool foundFloat;
            private bool foundNaN;
            /// <summary>
            /// Union of the UTypes of every value that reached the comparison stage. close uses it
            /// to choose between double, float and decimal for the result.
            /// </summary>
            private UType typesEncountered;
            private bool ignoreNaN;

            public MinimaxFeed(Expression expr, ItemFeed result, XPathContext context) : base(expr, result, context) {
            }

            public override void open(Terminator terminator) {
                var sfc = (SystemFunctionCall)getExpression();
                var sf = sfc.getTargetFunction();
                // NaN values can be skipped only when the target function is a Minimax that
                // reports isIgnoreNaN. Any other target keeps NaN values.
                ignoreNaN = sf is Minimax && ((Minimax)sfc.getTargetFunction()).isIgnoreNaN();
                min = null;
                foundDouble = false;
                foundFloat = false;
                foundNaN = false;
                typesEncountered = UType.VOID;
                getResultFeed().open(terminator);
            }

            public override void append(Item item) {
                if (hasFailed()) return;
                var av = (AtomicValue) item;
                var th = getContext().getConfiguration().getTypeHierarchy();
                // An untyped value is parsed as xs:double. For example, untyped "2.5" becomes the
                // double 2.5 and sets foundDouble. A string that cannot be parsed raises FORG0001
                // and the item is dropped.
                if (av.isUntypedAtomic()) {
                    try {
                        av = new DoubleValue(getContext().getConfiguration().getConversionRules().getStringToDoubleConverter().stringToNumber(
                            av.getUnicodeStringValue()));
                        foundDouble = true;
                    } catch (Saxon.Ejava.lang.NumberFormatException) {
                        // this must be a grossly invalid number
                        dynamicError(new XPathException("Failure converting " + Err.wrap(av.getUnicodeStringValue()) +
                                                        " to a number").withErrorCode("FORG0001")
                                                        .withXPathContext(getContext()));
                        return;
                    }
                } else if (av is DoubleValue) {
                    foundDouble = true;
                } else if (av is FloatValue) {
                    foundFloat = true;
                }

                // A NaN is either skipped entirely or flagged in foundNaN. A flagged NaN still
                // goes through the comparison below, but close replaces the result with NaN
                // anyway.
                if (av.isNaN()) {
                    if (ignoreNaN) {
                        // ignore
                        return;
                    }
                    foundNaN = true;
                } else if (!av.getPrimitiveType().isOrdered(false)) {
                    var err = new XPathException("Type " + av.getPrimitiveType() + " is not an ordered type")
                        .withErrorCode("FORG0006").withXPathContext(getContext());
                    err.setIsTypeError(true);
                    dynamicError(err);

                    return;
                }

                // The first accepted value becomes the candidate and starts the type union without
                // any comparison.
                if (min == null) {
                    min = av;
                    typesEncountered = av.getUType();
                } else {
                    if (atomicComparer == null) {
                        var sfc = (SystemFunctionCall)getExpression();
                        var sf = sfc.getTargetFunction();
                        var isMax = false;
                        if (sf is Minimax) {
                            atomicComparer = ((Minimax) sf).getAtomicComparer(getContext());
                            isMax = sf is Minimax.Max;
                        } else {
                            // This branch handles a target that is not a Minimax. The collation
                            // URI is read at run time from the last argument, and the comparer is
                            // built from that collation and the host language version.
                            var uri = sfc.getArg(sfc.getArity() - 1).evaluateAsString(getContext()).ToString();
                            var collation = getContext().getConfiguration().getCollation(uri);
                            if (collation == null) {
                                dynamicError(new XPathException("Unknown collation " + uri, "FOCH0002"));
                            }
                            int hostlang = getExpression().getRetainedStaticContext().getPackageData().getHostLanguageVersion();
                            atomicComparer = new GenericAtomicComparer(collation, hostlang, getContext());
                            isMax = sf.getFunctionName().getLocalPart().Equals("max");
                        }

                        // Wrapping the comparer in DescendingComparer reverses it, so a negative
                        // sign always means "better". For max over (2, 5, 3), compare(5, 2) is
                        // negative and 5 replaces 2. compare(3, 5) is positive, so 5 stays.
                        if (isMax) {
                            atomicComparer = new DescendingComparer(atomicComparer);
                        }
                    }

                    typesEncountered = typesEncountered.union(av.getUType());
                    try {
                        var sign = atomicComparer.compareAtomicValues(av, min);
                        // Only a strictly better value replaces the candidate, so among equal
                        // values the first one is kept.
                        if (sign < 0) {
                            min = av;
                        }
                    } catch (InvalidCastException err) {
                        var err2 = new XPathException("Cannot compare " + min.getItemType() + " with " + av.getItemType()).withErrorCode("FORG0006").withXPathContext(getContext());
                        err2.setIsTypeError(true);
                        dynamicError(err2);
                    }
                }
            }

            public override void close() {
                if (hasFailed()) {
                    return;
                }

                // An empty input emits nothing: only the downstream close below happens. After a
                // failure, close returns early and downstream is not closed here.
                if (min != null) {
                    // Any NaN that was not ignored makes the result NaN. The NaN is then promoted
                    // to double if doubles were seen.
                    if (foundNaN) {
                        min = FloatValue.NaN;
                    }

                    var cr = getContext().getConfiguration().getConversionRules();
                    // The first promotion uses the flags. For example, with an integer 4 and an
                    // untyped "1", the candidate 4 is converted to double because foundDouble is
                    // set.
                    if (foundDouble) {
                        if (!(min is DoubleValue)) {
                            min = Converter.convert(min, BuiltInAtomicType.DOUBLE, cr);
                        }
                    } else if (foundFloat && !(min is FloatValue)) {
                        min = Converter.convert(min, BuiltInAtomicType.FLOAT, cr);
                    }

                    // The second promotion checks the accumulated UTypes in the order double,
                    // float, decimal. The first one that overlaps decides the type the result is
                    // converted to.
                    if (typesEncountered.overlaps(UType.DOUBLE)) {
                        min = Converter.convert(min, BuiltInAtomicType.DOUBLE, cr);
                    } else if (typesEncountered.overlaps(UType.FLOAT)) {
                        min = Converter.convert(min, BuiltInAtomicType.FLOAT, cr);
                    } else if (typesEncountered.overlaps(UType.DECIMAL)) {
                        min = Converter.convert(min, BuiltInAtomicType.DECIMAL, cr);
                    }

                    ((Receiver) getNextOutputter()).append(min);
                }

                getNextOutputter().close();
            }
        }
    }
}
