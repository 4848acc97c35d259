/*
 * Chooses and builds the streaming helper (adjunct) that works out streamability, watches and
 * feeds for one compiled expression. makeStreamingAdjunct is the entry point:
 * createStreamingAdjunct first tests the expression's concrete kind (document sorter, integrated
 * or system or user function call, let, stream instruction) and otherwise looks up a factory by
 * the expression's streamer name in a static table filled once by the static constructor. The
 * chosen adjunct then receives the configuration and expression, which the other methods read back
 * through getExpression. The base class also supplies defaults used by subclasses: general
 * streamability rules, a watch maker that rejects striding or crawling expressions, and a
 * buffering or function-calling feed maker.
 */
using System;
using Saxon.Ejava.util.function;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class StreamingAdjunct {

        /// <summary>
        /// Maps a streamer name to a factory that makes a new adjunct for each lookup. The field
        /// initializer runs before the static constructor body, so the dictionary exists when the
        /// constructor's map calls fill it.
        /// </summary>
        private static readonly System.Collections.Generic.IDictionary<string, Supplier<StreamingAdjunct>> adjunctMap = emptyAdjunctMap();

        private Configuration config;
        private Expression expression;

        /// <summary>
        /// Registers every name-keyed adjunct; a name that is not registered makes
        /// createStreamingAdjunct throw when an expression reports it.
        /// </summary>
        static StreamingAdjunct()
        {
            // Add all the bundled streaming adjuncts

            map("AdjacentTextNodeMerger", () => new AdjacentTextNodeMergerAdjunct());
            map("ApplyImports", () => new ApplyImportsAdjunct());
            map("ApplyTemplates", () => new ApplyTemplatesAdjunct());
            map("ArrayBlock", () => new ArrayBlockAdjunct());
            map("AtomicSequenceConverter", () => new AtomicSequenceConverterAdjunct());
            map("Atomizer", () => new AtomizerAdjunct());
            map("AxisExpression", () => new AxisExpressionAdjunct());
            map("Block", () => new BlockAdjunct());
            map("CallTemplate", () => new CallTemplateAdjunct());
            map("CardinalityChecker", () => new CardinalityCheckerAdjunct());
            map("Choose", () => new ChooseAdjunct());
            map("Coercer", () => new CoercerAdjunct());
            map("ConditionalBlock", () => new ConditionalBlockAdjunct());
            map("ContextItemExpr", () => new ContextItemExprAdjunct());
            map("Copy", () => new CopyAdjunct());
            map("CopyOf", () => new CopyOfAdjunct());
            map("CurrentGroup", () => new CurrentGroupStreamer());
            map("DocumentInstr", () => new DocumentInstrAdjunct());
            map("DocumentSorterAdjunct", () => new DocumentSorterAdjunct());
            map("ElementCreator", () => new ElementCreatorAdjunct());
            map("EmptyTextNodeRemover", () => new EmptyTextNodeRemoverAdjunct());
            map("FilterExpression", () => new FilterExpressionAdjunct());
            map("FirstItemExpression", () => new FirstItemExpressionAdjunct());
            map("ForEach", () => new ForEachAdjunct());
            map("ForEachGroup", () => new ForEachGroupAdjunct());
            map("ForExpression", () => new ForExpressionAdjunct());
            map("Fork", () => new ForkAdjunct());
            map("GeneralComparison", () => new GeneralComparisonAdjunct());
            map("GNodeCoercer", () => new GNodeCoercerAdjunct());
            map("InstanceOf", () => new InstanceOfAdjunct());
            map("IsLastExpr", () => new IsLastExprAdjunct());
            map("ItemChecker", () => new ItemCheckerAdjunct());
            map("Iterate", () => new IterateAdjunct());
            map("Literal", () => new LiteralAdjunct());
            map("MergeInstr", () => new MergeInstrAdjunct());
            map("NextIteration", () => new NextIterationAdjunct());
            map("NextMatch", () => new NextMatchAdjunct());
            map("OnEmpty", () => new OnEmptyAdjunct());
            map("OnNonEmpty", () => new OnNonEmptyAdjunct());
            map("RootExpression", () => new RootExpressionAdjunct());
            map("ResultDocument", () => new ResultDocumentAdjunct());
            map("SequenceInstr", () => new SequenceInstrAdjunct());
            map("SimpleNodeConstructor", () => new SimpleNodeConstructorAdjunct());
            map("SingletonAtomizer", () => new SingletonAtomizerAdjunct());
            // A path expression is streamed by the same adjunct as xsl:for-each, rather than one
            // of its own.
            map("SlashExpression", () => new ForEachAdjunct());
            map("SortExpression", () => new SortExpressionAdjunct());
            map("SubscriptExpression", () => new SubscriptExpressionAdjunct());
            map("SwitchExpression", () => new SwitchAdjunct());
            map("TailExpression", () => new TailExpressionAdjunct());
            map("TraceExpr", () => new TraceExprAdjunct());
            map("TryCatch", () => new TryCatchAdjunct());
            map("UseAttributeSet", () => new UseAttributeSetAdjunct());
            map("VariableReference", () => new VariableReferenceAdjunct());
            map("VennExpression", () => new VennExpressionAdjunct());
            map("WherePopulated", () => new WherePopulatedAdjunct());
        }

        public static System.Collections.Generic.IDictionary<string, Supplier<StreamingAdjunct>> emptyAdjunctMap() => new System.Collections.Generic.Dictionary<string, Supplier<StreamingAdjunct>>();

        /// <summary>
        /// Adds or replaces the factory for a name, so a repeated name keeps the last registration.
        /// </summary>
        private static void map(String s, Supplier<StreamingAdjunct> a) =>
            MapUtils.Put(adjunctMap, s, a);

        /// <summary>
        /// The configuration and expression are set after creation, so the adjunct's constructor
        /// cannot use them; callers should go through this method rather than calling
        /// createStreamingAdjunct directly.
        /// </summary>
        public static StreamingAdjunct makeStreamingAdjunct(Configuration config, Expression exp)
        {
            StreamingAdjunct streamingAdjunct = createStreamingAdjunct(config, exp);
            streamingAdjunct.setConfiguration(config);
            streamingAdjunct.setExpression(exp);
            return streamingAdjunct;
        }

        private static StreamingAdjunct createStreamingAdjunct(Configuration config, Expression exp)
        {
            // Tested before any other case: a document sorter always gets DocumentSorterAdjunct,
            // whatever it wraps.
            if (exp is DocumentSorter) {
                Expression exp2 = ((DocumentSorter)exp).getBaseExpression();
                // Because the sorter puts its result back into document order, a reverse() around
                // the path's step makes no difference, so the step is replaced by reverse's
                // argument; this changes the expression tree in place.
                if(exp2 is SlashExpression && ((SlashExpression)exp2).getActionExpression().isCallOn(typeof(Reverse))) {
                    ((SlashExpression)exp2).setStep(((SystemFunctionCall)((SlashExpression)exp2).getActionExpression()).getArg(0));
                }
                return new DocumentSorterAdjunct();
            }
            // An integrated (extension) function may supply its own adjunct; if it does not,
            // control falls through to the streamer-name lookup below.
            if (exp is IntegratedFunctionCall) {
                var sa = ((IntegratedFunctionCall)exp).getFunction().getStreamingImplementation();
                if (sa is StreamingAdjunct) {
                    return (StreamingAdjunct)sa;
                }
            } else if (exp is LetExpression) {
                Expression val = ((LetExpression) exp).getAction();
                // A let whose return clause is known to be consuming needs the B variant, which binds
                // the value at open; an unknown or non-consuming sweep gets the plain one.
                if (Streamability.getPostureAndSweepIfKnown(val) != null && Streamability.getSweep(val) == Sweep.CONSUMING) {
                    return new LetExpressionAdjunctB();
                } else {
                    return new LetExpressionAdjunct();
                }
            } else if (exp is StreamInstr) {
                return adjunctForStreamInstr((StreamInstr)exp);
            } else if (exp is SystemFunctionCall) {
                SystemFunctionCall sfc = (SystemFunctionCall)exp;

                // System functions are looked up by streamer name in StreamerMap first; a non-null
                // result is returned as it stands.
                StreamingAdjunct adjunct = StreamerMap.getStreamingAdjunct(((SystemFunction)sfc.getTargetFunction()).getStreamerName());
                if (adjunct != null) {
                    return adjunct;
                } else if (sfc.getTargetFunction() is ContextItemAccessorFunction) {
                    // A function that reads the context item implicitly is rewritten with the
                    // context item as an explicit argument, and the adjunct is chosen for that
                    // rewritten call.
                    Expression e2 = ((ContextItemAccessorFunction)sfc.getTargetFunction()).makeContextItemExplicit();
                    return makeStreamingAdjunct(config, e2);
                } else {
                    // A system function with no registered streamer and no implicit context item
                    // gets the base adjunct and its general rules.
                    return new StreamingAdjunct();
                }
            } else if (exp is UserFunctionCall) {
                UserFunctionCall ufc = (UserFunctionCall)exp;
                FunctionStreamability ufcStreamability = ufc.getFunction().getDeclaredStreamability();
                // An unclassified user function skips this block and is handled by the
                // streamer-name lookup below.
                if (ufcStreamability != FunctionStreamability.UNCLASSIFIED) {
                    if (ufcStreamability == FunctionStreamability.FILTER) {
                        return new FilterFunctionCallAdjunct();
                    } else if (ufcStreamability == FunctionStreamability.ABSORBING) {
                        // If the first argument is known to be grounded, nothing is streamed
                        // through it, so the base adjunct is enough; an unknown posture counts as
                        // not grounded and gets the specialised adjunct. The same test repeats for
                        // the descent and ascent categories.
                        if (Streamability.getPostureAndSweepIfKnown(ufc.getArg(0)) != null && Streamability.getPosture(ufc.getArg(0)) == Posture.GROUNDED) {
                            return new StreamingAdjunct();
                        } else {
                            return new AbsorbingFunctionCallAdjunct();
                        }
                    } else if (ufcStreamability == FunctionStreamability.SHALLOW_DESCENT) {
                        if (Streamability.getPostureAndSweepIfKnown(ufc.getArg(0)) != null && Streamability.getPosture(ufc.getArg(0)) == Posture.GROUNDED) {
                            return new StreamingAdjunct();
                        } else {
                            return new ShallowDescentFunctionCallAdjunct();
                        }
                    } else if (ufcStreamability == FunctionStreamability.DEEP_DESCENT) {
                        if (Streamability.getPostureAndSweepIfKnown(ufc.getArg(0)) != null && Streamability.getPosture(ufc.getArg(0)) == Posture.GROUNDED) {
                            return new StreamingAdjunct();
                        } else {
                            return new DeepDescentFunctionCallAdjunct();
                        }
                    } else if (ufcStreamability == FunctionStreamability.ASCENT) {
                        if (Streamability.getPostureAndSweepIfKnown(ufc.getArg(0)) != null && Streamability.getPosture(ufc.getArg(0)) == Posture.GROUNDED) {
                            return new StreamingAdjunct();
                        } else {
                            return new AscentFunctionCallAdjunct();
                        }
                    } else {
                        // Any other declared category gets the general user-function adjunct.
                        return new UserFunctionCallAdjunct();
                    }
                }
            }

            // An expression that names a streamer must have a registered factory, or this throws a
            // "No streaming support" error; a factory that throws is wrapped in an assertion
            // error.
            if (exp.getStreamerName() != null) {
                Supplier<StreamingAdjunct> a = MapUtils.Get(adjunctMap, exp.getStreamerName());
                if (a == null) {
                    throw new UncheckedXPathException(new XPathException("No streaming support for " + exp.getStreamerName()));
                }
                try {
                    return a.Invoke();
                } catch (System.Exception e) {
                    throw new Saxon.Ejava.lang.AssertionError(e);
                }
            }

            // Expressions with no streamer name and no special case get the base adjunct.
            return new StreamingAdjunct();
        }

        private static StreamingAdjunct adjunctForStreamInstr(StreamInstr stream) => new StreamHrefAdjunct(stream);

        public void setConfiguration(Configuration config) => this.config = config;

        public Configuration getConfiguration() => this.config;

        public virtual void setExpression(Expression expression) => this.expression = expression;

        public Expression getExpression() => expression;

        /// <summary>
        /// Default analysis: applies the general streamability rules to the expression and all its
        /// operands; reasons collects explanations when the result is not streamable.
        /// </summary>
        public virtual PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, System.Collections.Generic.IList<string> reasons)
        {
            Expression exp = getExpression();
            System.Collections.Generic.IEnumerable<Operand> operands = exp.operands();
            return Streamability.generalStreamabilityRules(exp, operands, contextInfo, reasons);
        }

        /// <summary>
        /// With -1 the operands are scanned in order and the index of the last one whose sweep is
        /// consuming is returned; any other value is returned unchanged. For example, with operands
        /// of sweep motionless, consuming, consuming the result is 2.
        /// </summary>
        public static int findConsumingArg(Expression expression, int knownConsumingArg)
        {
            if (knownConsumingArg == -1) {
                int idx = 0, consumingOperand = 0;
                foreach (Operand o in expression.operands()) {
                    if (Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING) {
                        consumingOperand = idx;
                    }
                    idx++;
                }
                if (consumingOperand == -1) {
                    throw new XPathException("No consuming subexpression found");
                }
                return consumingOperand;
            } else {
                return knownConsumingArg;
            }
        }

        /// <summary>
        /// Null means this adjunct supplies no pattern for matching streamed nodes; subclasses
        /// override to provide one.
        /// </summary>
        public virtual Pattern toStreamingPattern(Configuration config) => null;

        /// <summary>
        /// Default watch support: a striding or crawling expression cannot be streamed here and
        /// raises SXST0067 at the expression's location; any other posture returns null, meaning no
        /// watch is needed.
        /// </summary>
        public virtual WatchMaker getWatchMaker(bool forGrouping)
        {
            Posture posture = Streamability.getPosture(getExpression());
            if (posture == Posture.STRIDING || posture == Posture.CRAWLING) {
                throw new XPathException("No watch implemented for " + getExpression().getExpressionName(), "SXST0067", getExpression().getLocation());
            }
            return null;
        }

        /// <summary>
        /// An adjunct that itself implements FeedMaker is returned for every argument index;
        /// otherwise the default feed for that argument is built.
        /// </summary>
        public virtual FeedMaker getFeedMaker(int arg)
        {
            if (this is FeedMaker)
            {
                return (FeedMaker) this;
            }
            return getDefaultFeedMaker(arg);
        }

        /// <summary>
        /// Finds the operand at position arg and whether its required cardinality allows more than
        /// one item.
        /// </summary>
        protected internal FeedMaker getDefaultFeedMaker(int arg)
        {
            bool many = false;
            int i = 0;
            Operand op = null;
            foreach (Operand o in getExpression().operands()) {
                if (i++ == arg) {
                    many = Cardinality.allowsMany(o.getRequiredType().getCardinality());
                    op = o;
                    break;
                }
            }
            // A static function call whose chosen parameter takes at most one item is fed by
            // calling the function with its argument expressions, so no buffering is needed.
            if (getExpression() is StaticFunctionCall && !many) {
                FunctionItem fn = ((StaticFunctionCall)getExpression()).getTargetFunction();
                Expression[] args = ((StaticFunctionCall)getExpression()).getArguments();
                return new FeedMakerDelegate((watchManager, @out, context) => new CallableFeed(fn, @out, context, args));
            }

            Expression oc = op.getChildExpression();
            // Locked so that two threads cannot both wrap the same operand. The check makes
            // repeated calls wrap the child only once, and copying the posture and sweep keeps
            // later streamability queries on the wrapper the same as on the original child.
            lock (op)
            {
                if (!(oc is ConsumingOperand)) {
                    ConsumingOperand cop = new ConsumingOperand(oc);
                    op.setChildExpression(cop);
                    cop.getOperand().setOperandRole(new OperandRole(0, op.getUsage()));
                    Streamability.setPostureAndSweep(cop, Streamability.getPostureAndSweepIfKnown(oc));
                }
            }
            // Otherwise the whole expression is evaluated over items buffered from the streamed
            // input.
            return new FeedMakerDelegate((watchManager, @out, context) => new BufferingFeed(getExpression(), @out, context));
        }

        /// <summary>
        /// Returns the node's generated id as a string, as written by the node's own generateId.
        /// </summary>
        public static String genId(NodeInfo node)
        {
            var id = new Saxon.Ejava.lang.StringBuilder(16);
            node.generateId(id);
            return id.ToString();
        }

        /// <summary>
        /// Adjunct for a stream instruction, whose input document comes from its href expression.
        /// </summary>
        private class StreamHrefAdjunct : StreamingAdjunct
        {
            private StreamInstr stream;

            public StreamHrefAdjunct(StreamInstr stream)
            {
                this.stream = stream;
            }

            /// <summary>
            /// The href is analysed so that its reasons are recorded, but the instruction reports a
            /// grounded posture, keeping only the href's sweep.
            /// </summary>
            public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, System.Collections.Generic.IList<string> reasons)
            {
                Streamability.getStreamability(stream.getHref(), contextInfo, reasons);
                return new PostureAndSweep(Posture.GROUNDED, Streamability.getSweep(stream.getHref()));
            }
        }
    }
}
