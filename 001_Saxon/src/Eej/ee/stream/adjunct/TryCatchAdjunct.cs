using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Hej.expr;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.@event;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Hej.expr.instruct;

namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// This TransmissionAdjunct class deals with TryCatch expressions in the case where
	/// the bulk of the processing can be handled
	/// using a stream of inputs.  The events from the operand are collected in raw form
	/// and evaluated only at the end of the input, and if no error occurs the events are
	/// then passed to the output.  If an error is detected, then either a catch clause
	/// is evaluated, or an error is thrown further up the expression tree.  At present
	/// we cannot cope with the catch clause appearing anywhere other than in the root
	/// expression (or to be more precise, in a position where it can never be altered
	/// by a setCurrent() call.
	/// </summary>
	public class TryCatchAdjunct : TransmissionAdjunct, FeedMaker
	{
    public override ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context) {
      return new TryCatchFeed(getExpression(), output, context);
    }

		public class TryCatchFeed : ItemFeed
		{
      private readonly ItemFeed originalResult;
      private bool done = false;
      private bool opened = false;

      /// <summary>
      /// Operand output is buffered in a SequenceCollector, so nothing reaches the real result
      /// until close shows that no error occurred.
      /// </summary>
      internal TryCatchFeed(Expression exp, ItemFeed output, XPathContext context): base(new ComplexContentOutputter(new SequenceCollector(output.getPipelineConfiguration())), context, true)
			{
        setExpression(exp);
        originalResult = output;
			}

      /// <summary>
      /// Opens both the real result and the buffer; the opened flag lets dynamicError avoid opening
      /// them a second time.
      /// </summary>
      public override void open(Terminator terminator)
    {
      originalResult.open(terminator);
      getNextOutputter().open();
      opened = true;
    }

      public override void append(Item item) {
        ((Receiver)getNextOutputter()).append(item);
      }

      /// <summary>
      /// Buffered items are released only at the end; an error raised while appending them is still
      /// routed through the catch clauses.
      /// </summary>
      public override void close() {
        if (done) {
          return;
        }
        SequenceCollector collector =
          (SequenceCollector)((ComplexContentOutputter)getNextOutputter()).getReceiver();
        collector.close();
        try {
          foreach (Item item in collector.getList()) {
            originalResult.append(item);
          }
        } catch (XPathException e) {
          dynamicError(e);
          return;
        }
        originalResult.close();
      }

      public override void dynamicError(XPathException err) {
        // A global error is turned into a local one and rethrown, so no catch clause here handles
        // it.
        if (err.isGlobalError()) {
          err.setIsGlobalError(false);
        } else if (done) {
          return;
        } else {
          if (!opened) {
            open(new Terminator());
          }
          done = true;
          StructuredQName errorCode = err.getErrorCodeQName();
          foreach (TryCatch.CatchClause clause in ((TryCatch)getExpression()).getCatchClauses()) {
            // An error without a code is matched as if it had the code saxon:XXXX9999.
            if (errorCode == null) {
              errorCode = new StructuredQName("saxon", Saxon.Hej.om.NamespaceUri.SAXON, "XXXX9999");
            }
            // The first matching clause wins. Its result goes to the real result, and the buffered
            // items are discarded.
            if (clause.nameTest.matches(errorCode)) {
              Expression catchExpr = clause.catchOp.getChildExpression();
              XPathContextMajor c2 = getContext().newContext();
              c2.setCurrentException(err);
              ItemFeed.processItems(catchExpr.iterate(c2), originalResult);
              originalResult.close();
              return;
            }
          }
        }
        // An error that no clause catches is rethrown with its reported flag cleared, so that
        // handlers further up will report it.
        err.setHasBeenReported(false);
        throw err;
      }
		}
  }
}
