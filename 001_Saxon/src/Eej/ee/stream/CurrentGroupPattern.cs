/*
 * A single shared pattern that matches a node exactly when the node belongs to the current group
 * of the grouping in progress.
 */
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trace;

namespace Saxon.Eej.ee.stream
{
    public class CurrentGroupPattern : AnchorPattern {
        private static readonly CurrentGroupPattern THE_INSTANCE = new CurrentGroupPattern();

        public static CurrentGroupPattern getInstance() {
            return THE_INSTANCE;
        }

        protected internal CurrentGroupPattern() {
        }

        public override bool matchesCurrentGroup() {
            return true;
        }

        public override bool matchesBeneathAnchor(NodeInfo node, NodeInfo anchor, XPathContext context) {
            // The context's current group iterator must be a ManualGroupIterator, or the cast
            // fails; the anchor is not consulted.
            return ((ManualGroupIterator) context.getCurrentGroupIterator()).currentGroupContains(node);
        }

        public override void export(ExpressionPresenter presenter)  {
            presenter.startElement("p.currentGroup");
            presenter.endElement();
        }
    }
}
