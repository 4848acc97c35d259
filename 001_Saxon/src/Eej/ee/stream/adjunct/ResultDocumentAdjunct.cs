/*
 * Chooses how a result-document instruction is fed during streaming. When its content expression
 * is consuming, the feed maker yields a ResultDocumentFeed. That feed's processLeft stores the
 * receiver returned by the instruction in next, and its processRight ends and closes that
 * document, so the left step must run before the right one. Otherwise the inherited
 * parent-constructor feed maker is used.
 */
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;

namespace Saxon.Eej.ee.stream.adjunct {
    public class ResultDocumentAdjunct : ParentConstructorAdjunct {

        public override FeedMaker getFeedMaker(int arg) {
            if (Streamability.getSweep(((ResultDocument) getExpression()).getContentExpression()) == Sweep.CONSUMING) {
                return new FeedMakerDelegate((watchManager, @out, context) => new ResultDocumentFeed(getExpression(), @out, context));
            } else {
                return base.getFeedMaker(arg);
            }
        }

        public class ResultDocumentFeed : ComplexNodeEventFeed {

            public ResultDocumentFeed(Expression exp, ItemFeed result, XPathContext context) : base(exp, result, context) {
            }

            protected internal override void processLeft(XPathContext context) {
                ResultDocument ri = (ResultDocument) getExpression();
                next = ri.processLeft(context);
            }

            protected internal override void processRight(XPathContext context) {
                try {
                    next.endDocument();
                }
                catch (XPathException e) {
                    // The dynamic context is attached to the error, and the close call below is
                    // then not reached.
                    throw e.withXPathContext(context);
                }
                next.close();
            }
        }
    }
}
