/*
 * Evaluates an XPath general "=" comparison in push mode. Atomic values of one operand stream in
 * through append. The other operand is pulled in full when the first value arrives and indexed as
 * match-key sets, keyed by the fingerprint of each value's primitive type, with all numeric types
 * counted as double. Each streamed value is looked up in the set for its own type, or, if untyped,
 * converted to each key's type and looked up in every set. The first hit emits true; otherwise
 * close emits false, so exactly one boolean reaches the next outputter.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.stream.feed {
    public class GeneralComparisonEqualityFeed : AtomicItemFeed {

        private WatchManager watchManager;
        private readonly StringCollator collator;
        /// <summary>
        /// Built lazily on the first streamed value and dropped once a result is known. It is null
        /// between open and the first append, which is how append tells the first value from later
        /// ones.
        /// </summary>
        private IntHashMap<ISet<AtomicMatchKey>> lookupTable;
        /// <summary>
        /// Untyped atomic values of the pulled operand. They are kept so that a set created later
        /// for a new streamed type can be filled with their converted forms.
        /// </summary>
        private IList<StringValue> untypedValues;
        /// <summary>
        /// Set once a boolean has been emitted; later appends return at once and close emits
        /// nothing more.
        /// </summary>
        private bool done;
        private readonly Expression pullOperand;
        private readonly int implicitTimezone;
        /// <summary>
        /// True when this feed has already closed the next outputter on early exit, so close must
        /// not close it again.
        /// </summary>
        private bool closed;

        public GeneralComparisonEqualityFeed(WatchManager watchManager, Expression expr, int pushedArg, ItemFeed result, XPathContext context)
            : base(expr, result, context) {
            this.watchManager = watchManager;
            GeneralComparison gc = (GeneralComparison)getExpression();
            collator = gc.getStringCollator();
            // The operand that is not pushed is evaluated by pulling: pushedArg 0 means the left
            // side streams and the right side is pulled.
            pullOperand = pushedArg == 0 ? gc.getRhsExpression() : gc.getLhsExpression();
            implicitTimezone = context.getImplicitTimezone();
        }

        public override void open(Terminator terminator) {
            base.open(terminator);
            done = false;
            closed = false;
            lookupTable = null;
        }

        public override void append(Item item) {
            if (done) {
                return;
            }

            XPathContext context = getContext();
            ConversionRules rules = context.getConfiguration().getConversionRules();
            AtomicValue a = (AtomicValue)item;
            // The match key is built with the comparison's collator and the implicit timezone, so
            // string and date-time equality follow those rules.
            AtomicMatchKey k = a.getXPathMatchKey(collator, implicitTimezone);
            BuiltInAtomicType pa;
            // All numeric types share the double bucket, so values of different numeric types are
            // looked up through the same set.
            if (a is NumericValue) {
                pa = BuiltInAtomicType.DOUBLE;
            } else {
                pa = ((AtomicValue)item).getPrimitiveType();
            }
            if (lookupTable == null) {
                lookupTable = new IntHashMap<ISet<AtomicMatchKey>>(4);
                untypedValues = new List<StringValue>(4);
                ISet<AtomicMatchKey> set4 = new HashSet<AtomicMatchKey>(10);
                // The set under key 631 is always created and receives the match keys of untyped
                // pulled values.
                lookupTable.put(631, set4);
                ISet<AtomicMatchKey> set0 = null;
                // A typed first value gets a set for its own type at once, so untyped pulled
                // values can be converted into it as they are read.
                if (!a.isUntypedAtomic()) {
                    set0 = new HashSet<AtomicMatchKey>(10);
                    lookupTable.put(pa.getFingerprint(), set0);
                }
                SequenceIterator iter2 = pullOperand.iterate(context);
                AtomicValue av;
                while ((av = (AtomicValue)iter2.next()) != null) {
                    if (av.isUntypedAtomic()) {
                        untypedValues.Add((StringValue)av);
                        set4.Add(((StringValue)av).getXPathMatchKey(collator, implicitTimezone));
                        if (set0 != null) {
                            // then we have to allow for converting a typed atomic value to untyped atomic
                            AtomicValue v = Converter.convert(av, pa, rules);
                            set0.Add(v.getXPathMatchKey(collator, implicitTimezone));
                            if (pa != BuiltInAtomicType.UNTYPED_ATOMIC) {
                                set4.Add(av.getXPathMatchKey(collator, implicitTimezone));
                            }
                        }

                    } else {
                        BuiltInAtomicType tau;
                        if (av is NumericValue) {
                            tau = BuiltInAtomicType.DOUBLE;
                        } else {
                            tau = av.getPrimitiveType();
                        }
                        // Typed pulled values go into the set for their primitive type, which is
                        // created the first time it is needed.
                        ISet<AtomicMatchKey> set = lookupTable.get(tau.getFingerprint());
                        if (set == null) {
                            set = new HashSet<AtomicMatchKey>(10);
                            lookupTable.put(tau.getFingerprint(), set);
                        }
                        set.Add(av.getXPathMatchKey(collator, implicitTimezone));
                    }
                }
                // After the pull, every untyped value is converted into each type present in the
                // table, so a typed streamed value need only look in its own set.
                foreach (StringValue value in untypedValues) {
                    IntIterator iterator = lookupTable.keyIterator();
                    while (iterator.hasNext()) {
                        int key = iterator.next();
                        ISet<AtomicMatchKey> set2 = lookupTable.get(key);
                        BuiltInAtomicType type = (BuiltInAtomicType)BuiltInType.getSchemaType(key);
                        set2.Add(Converter.convert(value, type, rules).getXPathMatchKey(collator, implicitTimezone));
                    }
                }
                if (lookupTable.size() == 0 && untypedValues.Count == 0) { // only possible on the first item
                    Receiver receiver = getNextOutputter();
                    done = true;
                    receiver.append(BooleanValue.FALSE);
                    lookupTable = null;
                    if (watchManager.allowsEarlyExit()) {
                        closed = true;
                        receiver.close();
                        getTerminator().terminate();
                    }
                    return;
                }
            } else {
                // A later streamed value of a type not met before gets a new set, filled from the
                // untyped pulled values converted to that type; typed pulled values of other types
                // are not added to it.
                ISet<AtomicMatchKey> set3 = 
                lookupTable.get(pa.getFingerprint());
                if (set3 == null) {
                    set3 = new HashSet<AtomicMatchKey>(10);
                    lookupTable.put(pa.getFingerprint(), set3);
                    foreach (StringValue value2 in untypedValues) {
                        AtomicValue value3 = Converter.convert(value2, pa, rules);
                        set3.Add(value3.getXPathMatchKey(collator, implicitTimezone));
                    }
                }
            }
            ISet<AtomicMatchKey> lookup = lookupTable.get(pa.getFingerprint());
            // An untyped streamed value is converted to the type of each key in turn and tested
            // against that key's set, stopping as soon as testValue reports a hit. For example,
            // streamed untyped "5" with a pulled xs:double 5 is converted to double and found in
            // the double set.
            if (a.isUntypedAtomic()) {
                IntIterator iterator2 = lookupTable.keyIterator();
                while (iterator2.hasNext() && !done) {
                    int num3 = iterator2.next();
                    AtomicValue value4 = Converter.convert(a, (BuiltInAtomicType)BuiltInType.getSchemaType(num3), rules);
                    lookup = lookupTable.get(num3);
                    if (lookup != null) {
                        testValue(lookup, value4.getXPathMatchKey(collator, implicitTimezone));
                    }
                }
            } else {
                // A typed streamed value is first checked against every typed key in the table. A
                // type that is neither its own nor guaranteed comparable with it raises XPTY0004,
                // even if no match would be found.
                IntIterator iterator3 = lookupTable.keyIterator();
                while (iterator3.hasNext() && !done) {
                    int key = iterator3.next();
                    if (key != 631) {
                        BuiltInAtomicType get = (BuiltInAtomicType)BuiltInType.getSchemaType(key);
                        if (pa != get && !Type.isGuaranteedComparable(pa, get, false)) {
                            throw new XPathException("Comparison between " + 
                                pa.getDisplayName() + " and " +
                                get.getDisplayName() + " is not allowed", "XPTY0004", getExpression().getLocation());
                        }
                    }
                }
                // Only the set for the streamed value's own type is then consulted.
                testValue(lookup, k);
            }
        }

        /// <summary>
        /// On a hit, emits true, marks the feed done and frees the table; when early exit is
        /// allowed, it also closes the output and asks the terminator to stop the stream. A miss
        /// does nothing and leaves the decision to later values or to close.
        /// </summary>
        private void testValue(ISet<AtomicMatchKey> lookup, AtomicMatchKey k) {
            Outputter receiver = getNextOutputter();
            if (lookup.Contains(k)) {
                done = true;
                ((Receiver)receiver).append(BooleanValue.TRUE);
                lookupTable = null;
                if (watchManager.allowsEarlyExit()) {
                    closed = true;
                    receiver.close();
                    getTerminator().terminate();
                }
            }
        }

        public override void close() {
            // If no streamed value produced a hit, including when the stream was empty, the result
            // is false.
            if (!done) {
                ((Receiver)getNextOutputter()).append(BooleanValue.FALSE);
            }
            if (!closed) {
                base.close();
                lookupTable = null;
            }
        }

    }
}
