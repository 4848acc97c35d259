/*
 * Streams a map-constructor call whose first argument is a block of map:entry calls or literals,
 * with duplicate keys forbidden. computeStreamability decides whether that block can be split
 * child by child. getWatchMaker caches one inversion per consuming child and builds a Trigger
 * whose NewMapForkingFeed does two things: it evaluates non-consuming children in full when
 * opened, and it registers a watch for each consuming child. Each of those watches delivers its
 * map through a SingleProngFeed into the forking feed's shared result map. makeItemFeed gives a
 * simpler NewMapSimpleFeed that merges whole map items as they arrive. Every path reports a
 * repeated key as XTDE3365.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.adjunct
{
    public class NewMapStreamer : StreamingAdjunct, FeedMaker
    {
        /// <summary>
        /// One slot per block child, in the same order as getChildren. A slot holds an inversion
        /// only for a consuming child and is null otherwise. The array is built on the first
        /// getWatchMaker call and reused after that.
        /// </summary>
        private Inversion[] actionInversions;

        public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons) {
            var sfc = (SystemFunctionCall)getExpression();
            var args = sfc.getArg(0);
            // A first argument that is not a block cannot be split into entries, so the general
            // rules apply.
            if (!(args is Block)) {
                return base.computeStreamability(contextInfo, reasons);
            }

            // Check that all the children are map:entry() calls or literals.
            var allChildrenAreMapEntryCalls = true;
            // A single child that is neither a map:entry call nor a literal sends the whole call
            // back to the general rules.
            foreach (var o in args.operands()) {
                if (!o.getChildExpression().isCallOn(typeof(MapFunctionSet.MapEntry)) &&
                    !(o.getChildExpression() is Literal)) {
                    allChildrenAreMapEntryCalls = false;
                    break;
                }
            }

            if (!allChildrenAreMapEntryCalls) {
                return base.computeStreamability(contextInfo, reasons);
            }

            // Duplicates count as forbidden in three cases: there is only one argument, the
            // options literal is an empty map, or the options set the Saxon allow-streaming key to
            // true. Options given as a non-literal leave the flag false.
            var duplicatesNotPermitted = false;
            if (sfc.getArity() == 1) {
                duplicatesNotPermitted = true;
            } else {
                var arg = sfc.getArg(1);
                if (arg is Literal) {
                    var options = (MapItem)((Literal)arg).getGroundedValue();
                    if (options.isEmpty()) {
                        duplicatesNotPermitted = true;
                    } else {
                        var allowStreaming = (BooleanValue)options.@get(new QNameValue("", NamespaceUri.SAXON,
                            "allow-streaming"));
                        if (allowStreaming != null && allowStreaming.getBooleanValue()) {
                            duplicatesNotPermitted = true;
                        }
                    }
                }
            }

            if (!duplicatesNotPermitted) {
                reasons.Add("The xsl:map instruction allows duplicate keys.");
                return base.computeStreamability(contextInfo, reasons);
            }

            var e = (Block)args;
            var operanda = e.getOperanda();
            // A block with no children builds an empty map, which needs no streamed input at all.
            if (operanda.Length == 0) {
                return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
            }

            var score = Sweep.MOTIONLESS;
            // The result takes the widest sweep of the children. For example, a motionless child
            // and a consuming child give a consuming sweep. A roaming or free-ranging child stops
            // the loop, marks the block roaming and free-ranging, and returns that.
            foreach (var child in operanda) {
                var childStreamability = Streamability.getStreamability(child.getChildExpression(), contextInfo, reasons);
                if (childStreamability.getPosture() == Posture.ROAMING ||
                    childStreamability.getSweep() == Sweep.FREE_RANGING) {
                    var forExp = PostureAndSweep.ROAMING_AND_FREE_RANGING;
                    Streamability.setPostureAndSweep(args, forExp);
                    return forExp;
                }

                score = Streamability.wider(score, childStreamability.getSweep());
            }

            // The posture is grounded because the result is a map value, not streamed nodes. The
            // computed value is also recorded on the block.
            var forFor = new PostureAndSweep(Posture.GROUNDED, score);
            Streamability.setPostureAndSweep(args, forFor);
            return forFor;
        }

        /// <summary>
        /// Assumes argument 0 is a Block. Callers check this first.
        /// </summary>
        private Operand[] getChildren() {
            return ((Block)((SystemFunctionCall)getExpression()).getArg(0)).getOperanda();
        }

        public override WatchMaker getWatchMaker(bool forGrouping) {
            if (!(((SystemFunctionCall)getExpression()).getArg(0) is Block)) {
                return base.getWatchMaker(forGrouping);
            }

            var args = getChildren();
            // Each consuming child is inverted once here. NewMapForkingFeed.open later reads these
            // inversions by the same index.
            if (actionInversions == null) {
                actionInversions = new Inversion[args.Length];
                for (var i = 0; i < args.Length; i++) {
                    Expression child = args[i].getChildExpression();
                    if (Streamability.getSweep(child) == Sweep.CONSUMING) {
                        actionInversions[i] = Inversion.invertExpression(child, forGrouping);
                    } else {
                        actionInversions[i] = null;
                    }
                }
            }

            // The trigger fires on the anchor pattern. Each firing creates a new forking feed that
            // registers its watches with the watch manager passed to the lambda.
            WatchMaker wm = (wm2, next, context) =>
                new Trigger(AnchorPattern.getInstance(), new NewMapForkingFeed(getExpression(), this, next, context, wm2), context);
            return wm;
        }

        public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context) {
            return new NewMapSimpleFeed(getExpression(), @out, context);
        }


        private class NewMapForkingFeed : ItemFeed
        {
            private readonly NewMapStreamer streamer;
            private readonly WatchManager watchManager;
            /// <summary>
            /// Replaced by each put, and reset to an empty map on every open. An entry counts as
            /// present when get returns non-null for its key.
            /// </summary>
            private MapItem resultMap;

            internal NewMapForkingFeed(Expression exp, NewMapStreamer streamer, ItemFeed result, XPathContext context, WatchManager watchManager) : base(exp, result, context) {
                this.streamer = streamer;
                this.watchManager = watchManager;
            }

            /// <summary>
            /// Non-consuming children are evaluated in the tree right away and merged first, so
            /// streamed entries that arrive later are checked against them. Each consuming child
            /// instead gets a watch whose output goes to its own SingleProngFeed.
            /// </summary>
            public override void open(Terminator terminator) {
                base.open(terminator);
                resultMap = EmptyMap.INSTANCE_40;
                var args = streamer.getChildren();
                for (var i = 0; i < args.Length; i++) {
                    var child = args[i].getChildExpression();
                    if (Streamability.getSweep(child) == Sweep.CONSUMING) {
                        // Handle the child by a forking streaming action
                        var childOut = new SingleProngFeed(getExpression(), getResultFeed(), getContext(), this);
                        watchManager.addWatch(streamer.actionInversions[i].getWatch(watchManager, childOut, getContext()), true);
                    } else {
                        // Handle the child by computing it fully in the tree
                        var map = (MapItem)child.evaluateItem(getContext());
                        foreach (var pair in map.keyValuePairs()) {
                            // On a duplicate key the error is reported and the map is left
                            // unchanged.
                            if (resultMap.@get(pair.key) != null) {
                                XPathException err = new XPathException("Duplicate key value in map: " + Err.depict(pair.key), "XTDE3365");
                                dynamicError(err);
                            } else {
                                resultMap = resultMap.put(pair.key, pair.value);
                            }
                        }
                    }
                }
            }

            public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
                return null;
            }

            public override void append(Item item) {
                // Maps reach this feed only through addEntry from the prongs, never through
                // append.
                throw new Saxon.Ejava.lang.UnsupportedOperationException();
            }

            /// <summary>
            /// The merged map is emitted once, and only if neither this feed nor any prong has
            /// failed. The reference is then cleared.
            /// </summary>
            public override void close() {
                if (!hasFailed()) {
                    var destination = (Receiver) getNextOutputter();
                    destination.append(resultMap);
                    destination.close();
                }

                resultMap = null;
            }

            /// <summary>
            /// The duplicate test that the prongs run before calling addEntry.
            /// </summary>
            public bool containsKey(AtomicValue key) {
                return resultMap.@get(key) != null;
            }

            public void addEntry(AtomicValue key, GroundedValue value) {
                resultMap = resultMap.put(key, value);
            }
        }

        /// <summary>
        /// Receives the output of one consuming child. open and close do nothing, because the
        /// forking feed controls when the merged map is emitted and when downstream is closed.
        /// </summary>
        private class SingleProngFeed : ItemFeed
        {
            private readonly NewMapForkingFeed forkingFeed;

            public SingleProngFeed(Expression expression, ItemFeed @out, XPathContext context, NewMapForkingFeed forkingFeed) : base(expression, @out, context) {
                this.forkingFeed = forkingFeed;
            }

            public override void open(Terminator terminator) {

            }


            /// <summary>
            /// Each map item from the child is merged key by key into the shared map. The duplicate
            /// check covers entries from every child merged so far.
            /// </summary>
            public override void append(Item item)
            {
                var map = ((MapItem) item);
                foreach (var pair in map.keyValuePairs())
                {
                    if (forkingFeed.containsKey(pair.key))
                    {
                        XPathException err = new XPathException("Duplicate key value in map: " + Err.depict(pair.key), "XTDE3365");
                        dynamicError(err);
                    }
                    else
                    {
                        forkingFeed.addEntry(pair.key, pair.value);
                    }
                }
            }

            public override void close()
            {
            }

            /// <summary>
            /// A failure is passed on to the forking feed, so its close emits no map.
            /// </summary>
            public override void setHasFailed()
            {
                forkingFeed.setHasFailed();
            }
        }

        /// <summary>
        /// Non-forking path: every item of the single input is expected to be a map, and the maps
        /// are merged in the order they arrive.
        /// </summary>
        private class NewMapSimpleFeed : ItemFeed
        {
            internal MapItem resultMap;

            internal NewMapSimpleFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context) {
            }

            public override void open(Terminator terminator) {
                base.open(terminator);
                resultMap = new ExtensibleMap(40);
            }

            public override void append(Item item) {
                if (item is MapItem)
                {
                    var map = (MapItem)item;
                    foreach (var pair in map.keyValuePairs())
                    {
                        if (resultMap.@get(pair.key) != null)
                        {
                            XPathException err = new XPathException("Duplicate key value in map: " + Err.depict(pair.key), "XTDE3365");
                            dynamicError(err);
                        }

                        resultMap = resultMap.put(pair.key, pair.value);
                    }
                } else
                {
                    // An item that is not a map is reported as an XPTY0004 type error and adds
                    // nothing.
                    var err = new XPathException("Argument to map constructor contains an item that is not a map", "XPTY0004");
                    err.setIsTypeError(true);
                    dynamicError(err);
                }
            }

            /// <summary>
            /// Emits the merged map only if nothing failed, and always clears the reference.
            /// </summary>
            public override void close() {
                if (!this.hasFailed()) {
                    var destination = (Receiver)getNextOutputter();
                    destination.append(resultMap);
                    destination.close();
                }
                resultMap = null;
            }
        }
    }
}
