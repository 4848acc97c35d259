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

namespace Saxon.Eej.ee.stream.adjunct
{
  /// <summary>
  /// This class deals with UseAttributeSet expressions when used in a streamed context
  /// (the attribute sets concerned must be declared as streamable, which imposes certain
  /// additional constraints).
  /// </summary>
  public class UseAttributeSetAdjunct : StreamingAdjunct {

    /// <summary>
    /// An attribute set that is not declared streamable is rejected as roaming and free-ranging;
    /// only declared sets get the general analysis.
    /// </summary>
    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
    {
      UseAttributeSet expr = (UseAttributeSet)getExpression();
      if (!expr.isDeclaredStreamable())
      {
        if (reasons != null)
        {
          reasons.Add("Attribute set " + expr.getTargetAttributeSetName().getDisplayName() + " is not declared streamable");
        }
        return PostureAndSweep.ROAMING_AND_FREE_RANGING;
      }
     return base.computeStreamability(contextInfo, reasons);
    }
  }
}
