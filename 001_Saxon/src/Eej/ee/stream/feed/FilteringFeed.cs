using System;
using System.Collections.Generic;
using Saxon.Eej.ee.stream.om;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.s9api;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.stream.feed {
    /// <summary>
    /// An <c>ItemFeed</c> that filters a sequence of items, returning only those items that
    /// satisfy a predicate.
    /// </summary>
    public class FilteringFeed : GroundedItemFeed {

        /// <summary>
        /// Consulted only when a filter reports DONE, to decide whether the whole input stream may
        /// be abandoned early.
        /// </summary>
        private WatchManager watchManager;
        private readonly FilteringFeed.Filter filter;
        private int position;
        private bool terminated;
        private bool closed;
        /// <summary>
        /// One entry per selected parent node whose start was seen while not terminated, recording
        /// whether it was passed on, so the matching end event is forwarded only when its start
        /// was.
        /// </summary>
        private readonly Stack<bool> matchStack = new Stack<bool>();

        /// <summary>
        /// Create feed that filters the output of an input stream
        /// </summary>
        /// <param name="watchManager">grounding manager</param>
        /// <param name="nextFeed">recipient of filtered input</param>
        /// <param name="context">the XPath dynamic context</param>
        /// <param name="filter">predicate to select which items are output</param>
        public FilteringFeed(WatchManager watchManager, ItemFeed nextFeed, XPathContext context, FilteringFeed.Filter filter)
            : base(nextFeed, context) {
            this.watchManager = watchManager;
            this.filter = filter;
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
            getResultFeed().open(terminator);
            // Positions restart at 1 for each opening, so a reused feed gives the filter the same
            // numbering each time.
            position = 0;
            terminated = false;
        }

        public override Receiver startSelectedParentNode(FleetingParentNode node, Location locationId) {
            if (!terminated) {
                // The position is incremented before the test, so the first item is tested at
                // position 1.
                FilterResult match = filter.matches(node, ++position);
                // The push happens whether or not the item matches, keeping the stack balanced
                // with endSelectedParentNode.
                matchStack.Push(match == FilterResult.MATCHES);
                if (match == FilterResult.MATCHES) {
                    return getResultFeed().startSelectedParentNode(node, locationId);
                } else if (match == FilterResult.DONE && getTerminator() != null) {
                    // Once terminated, every later event is ignored, including end events whose
                    // starts were pushed.
                    terminated = true;
                    if (watchManager.allowsEarlyExit()) {
                        // Recording the close here stops close() from closing the next outputter a
                        // second time.
                        closed = true;
                        getNextOutputter().close();
                        getTerminator().terminate();
                    }
                }
            }
            // A null receiver tells the caller that the content of this node is not wanted.
            return null;
        }

        public override void endSelectedParentNode(Location locationId) {
            // The pop is skipped after termination, so entries pushed earlier stay on the stack;
            // open does not clear it.
            if (!terminated && matchStack.Pop()) {
                getResultFeed().endSelectedParentNode(locationId);
            }
        }

        /// <summary>
        /// Deliver an item to the output destination
        /// </summary>
        /// <param name="item">the item to be appended</param>
        public override void append(Item item) {
            if (!terminated && !hasFailed()) {
                try {
                    // Position counts every item tested, not only those that match, so with items
                    // A, B, C where B is skipped, C is tested at position 3.
                    FilterResult match = filter.matches(item, ++position);
                    if (match == FilterResult.MATCHES) {
                        ((Receiver)getNextOutputter()).append(item);
                    } else if (match == FilterResult.DONE && getTerminator() != null) {
                        terminated = true;
                        if (watchManager.allowsEarlyExit()) {
                            closed = true;
                            getNextOutputter().close();
                            getTerminator().terminate();
                        }
                    }
                }
                catch (XPathException e) {
                    dynamicError(e);
                }
            }
        }

        /// <summary>
        /// Notify the end of the event stream
        /// </summary>
        public override void close() {
            // The downstream outputter is closed here unless it was already closed during an early
            // exit.
            if (!(terminated || hasFailed()) || !closed) {
                getNextOutputter().close();
            }
        }

        /// <summary>
        /// Accepts every item and never stops.
        /// </summary>
        public static FilterLambda TransparentFilter = new FilterLambda((item, position) => FilterResult.MATCHES);

        /// <summary>
        /// Reports DONE on the first item tested; with a terminator present no item is ever passed
        /// on.
        /// </summary>
        public static FilterLambda OpaqueFilter = new FilterLambda((item, position) => FilterResult.DONE);


        /// <summary>
        /// A <c>Filter</c> is a predicate than can be applied to the output of a FilteringFeed to select
        /// which items are accepted.
        /// </summary>
        public interface Filter {
            /// <summary>
            /// Determine if an item is accepted
            /// </summary>
            /// <param name="item">the item to be tested</param>
            /// <param name="position">the position of the item, starting at 1</param>
            /// <returns>SKIP if the item is not accepted, MATCHES if it is accepted,
            /// and DONE if it is accepted but means that we can stop testing after this
            /// item because there will be no further matches</returns>
            FilterResult matches(Item item, int position);
        }

        /// <summary>
        /// Enumeration representing three possible results obtained by applying a predicate
        /// to a potential feed event (such as an item or node event)
        /// </summary>
        public enum FilterResult {
            /// <summary>
            /// the item is not accepted by the predicate
            /// </summary>
            SKIP,
            /// <summary>
            /// The item is accepted by the predicate, and there may be further matching items
            /// </summary>
            MATCHES,
            /// <summary>
            /// The item is accepted, and it is known that there will be no further matching items
            /// </summary>
            DONE
        }

        /// <summary>
        /// A Filter implemented as a delegate, typically a lambda expression
        /// </summary>

        public class FilterLambda : Filter {

            private readonly FilterDelegate @delegate;

            public FilterLambda(FilterDelegate @delegate) {
                this.@delegate = @delegate;
            }

            public FilterResult matches(Item item, int position) {
                return @delegate.Invoke(item, position);
            }
        }

        /// <summary>
        /// Delegate for applying a predicate (using a C# delegate, e.g. a lambda expression)
        /// </summary>
        /// <param name="item">the item to be tested</param>
        /// <param name="position">the position of the item, starting at 1</param>
        /// <returns>the result of the test</returns>

        public delegate FilterResult FilterDelegate(Item item, int position);
    }
}
