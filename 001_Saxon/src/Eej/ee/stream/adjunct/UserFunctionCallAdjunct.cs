/*
 * Decides static streamability for a call to a user-defined function from the function's declared
 * streamability, and refuses to build a streamed feed for such calls at run time.
 * computeStreamability assigns usages to the operands returned by copy(), later arguments from
 * their declared types and the first argument from the streamability category, then applies the
 * general streamability rules to that array. No watch maker is offered, and makeItemFeed throws
 * SXST0062 for every category except unclassified, which raises an assertion error.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.stream.feed;
using Saxon.Eej.ee.stream.watch;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.trans;
using Saxon.Ejava;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;

namespace Saxon.Eej.ee.stream.adjunct
{
  /**
   * This class deals with user-defined functions in the case where
   * they contribute a streamable subset of the input stream.
   */

  public class UserFunctionCallAdjunct : StreamingAdjunct, FeedMaker
  {
    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
    {
      // A scratch list replaces a null reasons argument, so the default branch can record its
      // reason without a null check.
      if (reasons == null)
      {
        reasons = new List<string>();
      }
      UserFunctionCall call = (UserFunctionCall)getExpression();
      UserFunction fn = call.getFunction();
      FunctionStreamability fs = fn.getDeclaredStreamability();
      Operand[] ops2 = call.getOperanda().copy();
      // The loop starts at 1: each later argument's usage follows its declared primary type, while
      // the first argument's usage is set by the switch below.
      for (int i = 1; i < ops2.Length; i++)
      {
        ops2[i].setUsage(Operand.typeDeterminedUsage(fn.getArgumentType(i).getPrimaryType()));
      }
      switch (fs)
      {
        case Hej.trans.FunctionStreamability.UNCLASSIFIED:
          throw new AssertionError();
        case Hej.trans.FunctionStreamability.ABSORBING:
          throw new AssertionError();
        case Hej.trans.FunctionStreamability.ASCENT:
          ops2[0].setUsage(OperandUsage.INSPECTION);
          PostureAndSweep pass3 = Streamability.generalStreamabilityRules(
                  call, Arrays.asList(ops2), contextInfo, reasons);
          // Ascent maps the general result: roaming or any sweep other than motionless gives
          // roaming and free-ranging, grounded stays grounded and motionless, and anything else,
          // for example striding and motionless, becomes climbing and motionless.
          if (pass3.getPosture() == Posture.ROAMING || pass3.getSweep() != Sweep.MOTIONLESS)
          {
            return PostureAndSweep.ROAMING_AND_FREE_RANGING;
          }
          else if (pass3.getPosture() == Posture.GROUNDED)
          {
            return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
          }
          else
          {
            return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
          }
        case Hej.trans.FunctionStreamability.FILTER:
          // Filter marks the first argument as transmission and returns the general rules' result
          // unchanged; inspection does the same with inspection usage.
          ops2[0].setUsage(OperandUsage.TRANSMISSION);
          return Streamability.generalStreamabilityRules(
                  call, Arrays.asList(ops2), contextInfo, reasons);
        case Hej.trans.FunctionStreamability.INSPECTION:
          ops2[0].setUsage(OperandUsage.INSPECTION);
          return Streamability.generalStreamabilityRules(
                  call, Arrays.asList(ops2), contextInfo, reasons);
        case Hej.trans.FunctionStreamability.SHALLOW_DESCENT:
          throw new AssertionError();
        default:
          // Any category without its own branch is recorded as a reason and classed as roaming and
          // free-ranging.
          reasons.Add("Saxon 9.8 does not implement streamability = " + fs);
          return PostureAndSweep.ROAMING_AND_FREE_RANGING;
      }
    }

    public override WatchMaker getWatchMaker(bool forGrouping)
    {
      return null;
    }

    public ItemFeed makeItemFeed(WatchManager watchManager, ItemFeed output, XPathContext context)
    {
      // The target function is resolved against the run-time context before its streamability is
      // read.
      FunctionStreamability fs = ((UserFunctionCall)getExpression()).getTargetFunction(context)
        .getDeclaredStreamability();
      switch (fs)
      {
        case Hej.trans.FunctionStreamability.UNCLASSIFIED:
          throw new AssertionError();
        default:
          throw new XPathException("Streamed calls on functions with streamability = " + fs +
                                   " are currently not supported", "SXST0062");
      }
    }
  }
}
