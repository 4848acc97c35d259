using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Expression = Saxon.Hej.expr.Expression;
using XPathContext = Saxon.Hej.expr.XPathContext;

namespace Saxon.Eej.ee.stream.adjunct
{

  /**
   * This class is an abstract superclass for streaming adjuncts representing
   * a path-expression style expression in which the last part of the expression
   * under consideration recruits an adjunct as its source of streamed input.
   * Examples (in which consuming(A) represents the input that is recruited
   * while A itself may or may not be streamable) are:
   * - consuming(A)/B
   * - consuming(A)//B
   * - consuming(A)[B]
   * - consuming(A) treat as element()
   * - consuming(A) cast as xs:string
   * - consuming(A) instance of element()
   * - copy of consuming(A)           (a TransmissionAdjunct because of the streaming of attributes)
   * - tail of consuming(A)?
   * - for $x in consuming(A) return B
   * */
  public abstract class TransmissionAdjunct : StreamingAdjunct, FeedMaker
  {
  /// <summary>
  /// A transmission flow is offered only when the expression's posture is incremental; otherwise no
  /// watch maker exists and the caller must handle null.
  /// </summary>
  public override WatchMaker getWatchMaker(bool forGrouping){
    return Streamability.isIncrementalPosture(Streamability.getPosture(getExpression()))
      ? new WatchMaker((WatchManager watchManager, ItemFeed @out, XPathContext context) => {
          return makeTransmissionFlow(watchManager, getExpression(), @out, context);
        })
          : null;
    }

    /// <summary>
    /// Find the transmission WatchMaker from this expression
    /// </summary>
    /// <param name="watchManager">the watch manager {@link WatchManager} Not @Nullable</param>
    /// <param name="exp">the Expression within which to find a transmission WatchMaker</param>
    /// <param name="out">the feed to which the results are to be written</param>
    /// <param name="context">the XPath context</param>
    /// <returns>the root of a flow of trigger objects which operate on the stream of data</returns>
    /// <exception cref="XPathException">if this expression cannot be used for transmission because it is not streamable</exception>
    public virtual Trigger makeTransmissionFlow(WatchManager watchManager, Expression exp, ItemFeed @out, XPathContext context)
  {
    // Prefer a consuming operand that shares the parent's focus, since that operand is the one
    // that actually reads the stream.
    Expression firstConsumingOperand = null;
    foreach (Operand o in exp.operands()) {
      if (Streamability.getSweep(o.getChildExpression()) == Sweep.CONSUMING && o.hasSameFocus()) {
        firstConsumingOperand = o.getChildExpression();
        break;
      }
    }
    // Failing that, accept a same-focus operand that is used for transmission, even if it is not
    // itself consuming.
    if (firstConsumingOperand == null) {
      foreach (Operand o in exp.operands()) {
        if (o.hasSameFocus() && o.getUsage() == OperandUsage.TRANSMISSION) {
          firstConsumingOperand = o.getChildExpression();
          break;
        }
      }
    }
    // With no such operand, a child or descendant step from a function parameter is matched
    // directly by a pattern anchored at the streamed parameter.
    Pattern memoPattern = null;
    if (firstConsumingOperand == null) {
      if (exp is SimpleStepExpression) {
        Expression start = ((SimpleStepExpression)exp).getLhsExpression();
        if (start is LocalVariableReference && ((LocalVariableReference)start).getBinding() is Saxon.Hej.expr.instruct.UserFunctionParameter) {
          AxisExpression axisExp = (AxisExpression)((SimpleStepExpression)exp).getRhsExpression();
          int axis = axisExp.getAxis();
          if (axis == AxisInfo.CHILD) {
              // A child step from the parameter matches elements whose parent is a document, so
              // the test is qualified by document ancestry.
              memoPattern = new AncestorQualifiedPattern(
                new NodeTestPattern(axisExp.getNodeTest()),
                AnchorPattern.getInstance(),
                Saxon.Hej.type.Type.DOCUMENT);
          } else if (axis == AxisInfo.DESCENDANT) {
              // A descendant step allows any ancestor node kind between the anchor and the match.
              memoPattern = new AncestorQualifiedPattern(
                new NodeTestPattern(axisExp.getNodeTest()),
                AnchorPattern.getInstance(),
                Saxon.Hej.type.Type.NODE);
          }
        }
      }
    }
    if (firstConsumingOperand == null && memoPattern == null) {
      throw new XPathException("No transmission watch for " + exp.toShortString(), "SXST0067", exp.getLocation());
    }
    // A consuming operand's own streaming pattern overrides any pattern built from the parameter
    // step above.
    if (firstConsumingOperand != null) {
      memoPattern = Streamability.toStreamingPattern(firstConsumingOperand, context.getConfiguration());
    }
    // This expression's feed is built before the trigger, so the trigger or any nested flow writes
    // into it and not directly into the caller's output.
    ItemFeed out2 = makeItemFeed(watchManager, @out, context);
    if (memoPattern != null) {
      return new Trigger(memoPattern, out2, context);
    } else {
      // When no pattern can be formed, the operand's own adjunct must be a transmission adjunct so
      // that the flow can be built recursively; any other adjunct is an error.
      StreamingAdjunct filterAdjunct = StreamingAdjunct.makeStreamingAdjunct(getConfiguration(), firstConsumingOperand);
      if (filterAdjunct is TransmissionAdjunct) {
        return ((TransmissionAdjunct)filterAdjunct).makeTransmissionFlow(watchManager, firstConsumingOperand, out2, context);
      } else {
        throw new XPathException("No transmission filter available for " + firstConsumingOperand.toShortString(), "SXST0067", exp.getLocation());
      }
    }
  }

  /// <summary>
  /// Instantiate a stream filter.
  /// </summary>
  /// <param name="watchManager">Information about open watches, needed to create new watches</param>
  /// <param name="out">The feed to which events are to be written</param>
  /// <param name="context">the dynamic execution context</param>
  /// <returns>an ItemFeed to which the items in the stream should be sent</returns>
  /// <exception cref="XPathException">if unable to create the feed</exception>
  public abstract ItemFeed makeItemFeed(WatchManager arg1, ItemFeed arg2, XPathContext arg3);

}
}
