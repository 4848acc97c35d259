/*
 * Streams codepoints-to-string by adding each incoming integer code point to a buffer and emitting
 * one string when the input closes. Example: 72 then 105 give "Hi". An empty input gives a
 * zero-length string.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for a codepoints-to-string expression
	/// </summary>
	public class CodepointsToStringStreamer : StreamingAdjunct, FeedMaker
	{
		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
		{
			return new ItemFeedImpl(this, getExpression(), output, context);
		}

		private class ItemFeedImpl : ItemFeed
		{
			CodepointsToStringStreamer outerInstance;
			StringBuilder buffer;
			IntPredicateProxy checker;

			public ItemFeedImpl(CodepointsToStringStreamer outerInstance, Expression arg1, ItemFeed arg2, XPathContext arg3) : base(arg1, arg2, arg3) {

				this.outerInstance = outerInstance;
				buffer = new StringBuilder(64);
				checker = getConfiguration().getValidCharacterChecker();
			}

			public override void append(Item item)
			{
				if (!hasFailed())
				{
					long code = ((IntegerValue)item).longValue();
					// Codes that are negative, above int.MaxValue or not valid XML characters
					// under the configuration's checker raise FOCH0001, and later items are
					// skipped once the feed has failed.
					if (code < 0 || code > int.MaxValue || !checker.test((int)code))
					{
						dynamicError(new XPathException("Invalid XML character [x " + Utils.intToHexString((int)code) + "]", "FOCH0001"));
						return;
					}
					buffer.appendCodePoint((int)((IntegerValue)item).longValue());
				}
			}

			public override void close()
			{
				if (!hasFailed())
				{
					getNextOutputter().append(new StringValue(buffer.ToString()));
					base.close();
				}

				// The buffer is cleared whether or not the feed failed, so nothing carries over if
				// it is used again.
				buffer.setLength(0);
			}
		}
	}
}
