/*
 * Computes an effective boolean value from a stream of items and node events without buffering
 * them. An empty input gives the default result set at open. A node at the top level gives the
 * answer at once and, when the watch manager allows it, stops the stream early. A single atomic
 * item is converted in the usual way, and a second item after an atomic one is a dynamic error.
 * Positive yields the value itself and Negative yields its inverse.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.value;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Maps a value wherever possible to a boolean value: atomic singletons are converted in
	/// the normal way; nodes are converted to true; sequences starting with a node are converted to
	/// true without reading any further; empty sequences are converted to false without reading anything.
	/// </summary>
	public abstract class BooleanFnFeed : ItemFeed
	{

		private WatchManager watchManager;
		/// <summary>
		/// Number of top-level items seen, counting nodes and other items alike.
		/// </summary>
		private int count;
		/// <summary>
		/// Depth of open document and element events, so that only nodes starting at depth 0 count
		/// as new items.
		/// </summary>
		private int level;
		private bool foundAtomic;
		/// <summary>
		/// Default result for an empty input, replaced once the first non-node item is converted.
		/// </summary>
		private bool result;
		/// <summary>
		/// True once the boolean has been sent downstream, so close does not send a second one.
		/// </summary>
		private bool done;
		/// <summary>
		/// True once the output has been closed, so close does not close it twice after an early
		/// exit.
		/// </summary>
		private bool closed;

		internal BooleanFnFeed(WatchManager watchManager, Expression exp, ItemFeed result, XPathContext context)
			: base(exp, result, context)
		{
			this.watchManager = watchManager;
		}

		protected internal abstract bool isPositive();

		public override void open(Terminator terminator)
		{
			base.open(terminator);
			count = 0;
			level = 0;
			// For an empty sequence the effective boolean value is false, so Positive starts at
			// false and Negative at true.
			if (isPositive())
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}

		private void testNode()
		{
			// Nested content at depth greater than 0 belongs to a node already counted and is
			// ignored.
			if (level == 0 && !hasFailed())
			{
				if (++count == 1)
				{
					// A first item that is a node makes the effective boolean value true, so the
					// answer is sent at once without reading further.
					done = true;
					getNextOutputter().append((Item)BooleanValue.get(isPositive()));
					if (watchManager.allowsEarlyExit())
					{
						closed = true;
						getNextOutputter().close();
						// The output is closed before terminating so that close, which later sees
						// closed set, does not close it again.
						getTerminator().terminate();  // to prevent further events being delivered
					}
				}
				else if (foundAtomic)
				{
					try
					{
						ExpressionTool.ebvError("a sequence of two or more items starting with an atomic value", getExpression());
					}
					catch (XPathException e)
					{
						dynamicError(e);
					}
				}
			}
		}

		public override void append(Item item)
		{
			if (!hasFailed())
			{
				if (item is NodeInfo)
				{
					testNode();
				}
				else if (++count == 1)
				{
					try
					{
						// The XOR inverts the value for Negative. Example: with the integer 0 the
						// effective boolean value is false, so Positive gives false and Negative
						// gives true.
						result = ExpressionTool.effectiveBooleanValue(item) ^ !isPositive();
					}
					catch (XPathException e)
					{
						dynamicError(e);
						return;
					}
					// Only atomic values make a following item an error; after a node first item,
					// later items are ignored.
					foundAtomic = item is AtomicValue;
				}
				else
				{
					if (foundAtomic)
					{
						try
						{
							ExpressionTool.ebvError("a sequence of two or more items starting with an atomic value", getExpression());
						}
						catch (XPathException e)
						{
							dynamicError(e);
						}
					}
				}
			}
		}


		/// <summary>
		/// Node start events count as items at the top level before the depth increases, so their
		/// children are not counted.
		/// </summary>
		public override void startDocument(int properties)
		{
			testNode();
			level++;
		}

		public override void endDocument()
		{
			level--;
		}

		public override void startElement(NodeName elemName, Hej.type.SchemaType typeCode, Hej.s9api.Location location, int properties)
		{
			testNode();
			level++;
		}
	
		public override void @namespace(string prefix, NamespaceUri namespaceUri, int properties)
		{
			testNode();
		}
		
		public override void endElement()
		{
			level--;
		}

		public override void characters(UnicodeString chars, Hej.s9api.Location location, int properties)
		{
			testNode();
		}

		public override void comment(UnicodeString content, Hej.s9api.Location location, int properties)
		{
			testNode();
		}

		public override void attribute(NodeName attName, Hej.type.SimpleType typeCode, string value, Hej.s9api.Location location, int properties)
		{
			testNode();
		}

		public override void close()
		{
			// Sends the pending result if no earlier node produced one, for example false from
			// Positive for an empty input.
			if (!hasFailed() && !done)
			{
				getNextOutputter().append((Item)BooleanValue.get(result));
				done = true;
			}
			if (!hasFailed() && !closed)
			{
				closed = true;
				base.close();
			}
		}

		public class Positive : BooleanFnFeed
		{
			public Positive(WatchManager watchManager, Expression exp, ItemFeed result, XPathContext context)
				: base(watchManager, exp, result, context)
			{
			}
			protected internal override bool isPositive()
			{
				return true;
			}
		}

		public class Negative : BooleanFnFeed
		{
			public Negative(WatchManager watchManager, Expression exp, ItemFeed result, XPathContext context)
				: base(watchManager, exp, result, context)
			{
			}
			protected internal override bool isPositive()
			{
				return false;
			}
		}
	}
}
