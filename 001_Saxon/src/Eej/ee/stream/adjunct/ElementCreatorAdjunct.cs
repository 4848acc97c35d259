/*
 * Chooses the streaming feed for an element constructor. It uses ElementCreatorFeed when the
 * consuming operand is the element's content expression, and the default feed maker otherwise.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;

namespace Saxon.Eej.ee.stream.adjunct
{
	public class ElementCreatorAdjunct : ParentConstructorAdjunct, FeedMaker
	{

		public override FeedMaker getFeedMaker(int arg)
		{
			ElementCreator parent = (ElementCreator)getExpression();
			// For example, when a computed element name rather than the content is consumed, the
			// default feed is used.
			if (Streamability.getConsumingOperand(parent).getChildExpression() == parent.getContentExpression())
			{
				return this;
			}
			else
			{
				return getDefaultFeedMaker(arg);
			}
		}


		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			return new ElementCreatorFeed(getExpression(), @out, context);
		}
	}
}
