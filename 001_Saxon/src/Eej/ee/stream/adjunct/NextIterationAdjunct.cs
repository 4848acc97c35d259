using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.stream.adjunct
{
    /**
*  Handling of iterate(), next-iteration(), and break() (iteration parameter settings
* are dealt with separately)
*/
    public class NextIterationAdjunct : StreamingAdjunct
    {
        /// <summary>
        /// A new NextIterationFeed is made for every request, and the operand index arg is passed
        /// through to it.
        /// </summary>
        public override FeedMaker getFeedMaker(int arg) {
            FeedMakerDelegate.Lambda lambda = (watchManager, @out, context) => new NextIterationFeed(getExpression(), @out, context, arg);
            return new FeedMakerDelegate(lambda);
        }
    }
}
