/*
 * Streams a document-node constructor. processLeft emits startDocument before the streamed
 * content, and processRight emits endDocument after it. When types are not preserved, the output
 * is first routed through a document validator from the imported schema. Errors are tagged with
 * the instruction's location and the dynamic context.
 */
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trans;


namespace Saxon.Eej.ee.stream.adjunct
{
	public class DocumentInstrAdjunct : ParentConstructorAdjunct, FeedMaker
	{


		public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed @out, XPathContext context)
		{
			return new DocumentInstrFeed(getExpression(), @out, context);
		}

		public class DocumentInstrFeed : ComplexNodeEventFeed
		{
			public DocumentInstrFeed(Expression exp, ItemFeed result, XPathContext context)
				: base(exp, result, context)
			{
			}


			protected internal override void processLeft(XPathContext context)
			{
				DocumentInstr instr = (DocumentInstr)getExpression();
				try
				{
					if (!instr.isPreservingTypes())
					{
						Receiver val = instr.getRetainedStaticContext().getImportedSchema()
						   .getDocumentValidator(next, instr.getStaticBaseURIString(), instr.getValidationOptions(), instr.getLocation());
						// Replacing next before startDocument means the document start and all its
						// content pass through validation.
						next = new ComplexContentOutputter(val);
					}
					next.startDocument(0);
				}
				catch (XPathException e)
				{
					dynamicError(e.maybeWithLocation(instr.getLocation()).maybeWithContext(context));
				}
			}

			protected internal override void processRight(XPathContext context)
			{
				next.endDocument();
			}
		}
	}
}
