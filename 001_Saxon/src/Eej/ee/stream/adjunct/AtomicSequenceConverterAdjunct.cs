/*
 * Streams an atomic conversion: each incoming item goes through a mapping function that carries
 * the expression's converter, inside an ItemMappingFeed that passes the converted items on to the
 * output feed.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using static Saxon.Hej.expr.AtomicSequenceConverter;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for an AtomicSequenceConverter
	/// </summary>
	public class AtomicSequenceConverterAdjunct : StreamingAdjunct, FeedMaker
	{
		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
		{
			var function = new AtomicSequenceMappingFunction();
			function.setConverter(((AtomicSequenceConverter)getExpression()).getConverter());
			return new ItemMappingFeed(getExpression(), output, context, function);
		}
	}
}
