using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
namespace Saxon.Eej.ee.stream.feed {
    /// <summary>
    /// Push-mode implementation of the GeneralComparison algorithm, when the
    /// operator is !=
    /// </summary>
    public class GeneralComparisonInequalityFeed : AtomicItemFeed {

        private WatchManager watchManager;
        private readonly StringCollator collator;
        /// <summary>
        /// The key of the first streamed item; the answer is true as soon as any value differs from
        /// it.
        /// </summary>
        private AtomicMatchKey firstStreamed;
        private StringValue firstUntypedStreamed;
        private bool done;
        private bool closed;
        private readonly Expression pullOperand;
        private readonly int implicitTimezone;

        /// <summary>
        /// Create a feed to evaluate a general comparison
        /// </summary>
        /// <param name="watchManager">The watchManager that is handling closure</param>
        /// <param name="expr">The comparison expression (contains details of the comparison to be performed</param>
        /// <param name="pushedArg">0 or 1, indicating which operand is supplied in pushed mode</param>
        /// <param name="result">Receiver of this feed to which results of the comparison will be sent</param>
        /// <param name="context">XPath evaluation context</param>
        public GeneralComparisonInequalityFeed(WatchManager watchManager, Expression expr, int pushedArg, ItemFeed result, XPathContext context)
            : base(expr, result, context) {
            this.watchManager = watchManager;
            GeneralComparison gc = (GeneralComparison)getExpression();
            collator = gc.getStringCollator();
            pullOperand = pushedArg == 0 ? gc.getRhsExpression() : gc.getLhsExpression();
            implicitTimezone = context.getImplicitTimezone();
        }

        /// <summary>
        /// Open the feed - prepare to receive a sequence of calls on methods that supply input.
        /// Calls must be well-formed, e.g. there must be a call of <c>endElement</c> for every
        /// call of <c>startElement</c>, and matching start-stop calls on <c>startDocument()</c>
        /// and <c>endDocument()</c>.
        /// </summary>
        /// <param name="terminator">Callback to be invoked if it is possible
        /// to terminate the writing of the document</param>
        public override void open(Terminator terminator) {
            base.open(terminator);
            done = false;
            closed = false;
            firstStreamed = null;
            firstUntypedStreamed = null;
        }

        /// <summary>
        /// Deliver an atomic value: that is, supply a zero-length array of XML events
        /// representing a sequence containing a single atomic value
        /// </summary>
        /// <param name="item">The atomic value to be appended</param>
        public override void append(Item item) {
            if (done) {
                return;
            }

            XPathContext context = getContext();
            ConversionRules rules = context.getConfiguration().getConversionRules();
            AtomicValue a = (AtomicValue)item;
            AtomicMatchKey k = a.getXPathMatchKey(collator, implicitTimezone);
            BuiltInAtomicType pa;
            if (a is NumericValue) {
                pa = BuiltInAtomicType.DOUBLE;
            } else {
                pa = ((AtomicValue)item).getPrimitiveType();
            }

            // The pulled operand is evaluated once, on the first streamed item only. Each pulled
            // value is compared with that item, so with first item 3 and pulled values (3, 4), the
            // value 4 gives true immediately.
            if (firstStreamed == null) {
                firstStreamed = k;
                if (a.isUntypedAtomic()) {
                    firstUntypedStreamed = (StringValue)a;
                }

                // process the non-streamed operand
                SequenceIterator iter = pullOperand.iterate(context);
                AtomicValue av;
                bool neverExecuted = true;
                while ((av = (AtomicValue)iter.next()) != null) {
                    neverExecuted = false;
                    // Incomparable types raise XPTY0004 before any conversion is tried.
                    if (!Type.isGenerallyComparable(pa, av.getPrimitiveType(), false)) {
                        throw new XPathException("Comparison between " + pa + " and " + av.getPrimitiveType() + " is not allowed",
                            "XPTY0004", getExpression().getLocation());
                    }
                    if (av.isUntypedAtomic()) {
                        // An untyped pulled value is cast to the streamed item's type, so a cast
                        // failure surfaces as an error.
                        AtomicValue newValue = Converter.convert(av, pa, rules);
                        AtomicMatchKey newKey = newValue.getXPathMatchKey(collator, implicitTimezone);
                        if (!newKey.Equals(k)) {
                            reportDone(true);
                            break;
                        }
                    } else {
                        AtomicMatchKey k2 = av.getXPathMatchKey(collator, implicitTimezone);
                        if (firstUntypedStreamed == null && !k.Equals(k2)) {
                            reportDone(true);
                            break;
                        }
                        // When the first streamed item is untyped, it is instead cast to the type
                        // of the pulled value and compared with the typed pulled value.
                        if (firstUntypedStreamed != null) {
                            // we test whether the untyped atomic value, converted to the type of the non-streamed value, is equal
                            AtomicValue newValue = Converter.convert(firstUntypedStreamed, av is NumericValue ? BuiltInAtomicType.DOUBLE : av.getPrimitiveType(), rules);
                            AtomicMatchKey newKey = newValue.getXPathMatchKey(collator, implicitTimezone);
                            if (!k2.Equals(newKey)) {
                                reportDone(true);
                                break;
                            }
                        }
                    }
                }
                // With an empty pulled operand no pair of values can exist, so the result is
                // false.
                if (neverExecuted) {
                    // operand to the cached value is empty
                    reportDone(false);
                    return;
                }
            } else {
                // Later streamed items are compared only with the first streamed key, not with the
                // pulled values. If every pulled value equals the first item, then any different
                // streamed item necessarily differs from a pulled value.
                if (!k.Equals(firstStreamed)) {
                    reportDone(true);
                }
            }
        }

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
            if (!closed) {
                base.close();
                firstStreamed = null;
                firstUntypedStreamed = null;
            }
       }

    }
}
