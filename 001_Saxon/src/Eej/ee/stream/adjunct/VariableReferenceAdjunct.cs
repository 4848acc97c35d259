/*
 * Computes posture and sweep for a variable reference from what the variable is bound to, and
 * supplies one fixed streaming-function-argument pattern as its streaming pattern. A let bound to
 * the context item takes the context item's posture and sweep, unless the reference is evaluated
 * repeatedly somewhere between it and the let, which makes it climbing. A reference to a local
 * variable binding becomes climbing when, after passing a repeatedly evaluated operand, its
 * ancestor chain reaches a pattern that sets current for that binding. References to user-function
 * parameters are classed by the parameter's declared function streamability and whether its
 * required cardinality allows many items; all remaining cases are grounded and motionless.
 */
using System.Collections.Generic;
using Saxon.Eej.ee.stream;
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.flwor;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.pattern;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Saxon.Ejava.lang;
using Expression = Saxon.Hej.expr.Expression;

namespace Saxon.Eej.ee.stream.adjunct
{
  /// <summary>
  /// This class deals with VariableReference expressions in the case where the variable reference is to a streaming
  /// parameter, and therefore is a part of the consuming path of a streamable expression.
  /// </summary>
  public class VariableReferenceAdjunct : CopyOfAdjunct {

    /// <summary>
    /// The same shared pattern instance is returned whichever variable is referenced.
    /// </summary>
    public override Pattern toStreamingPattern(Saxon.Hej.Configuration config)
    {
      return StreamingFunctionArgumentPattern.getInstance();
    }

    public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
    {
      VariableReference var = (VariableReference)getExpression();
      if (var is LocalVariableReference)
      {
        Saxon.Hej.expr.LocalBinding binding = ((LocalVariableReference)var).getBinding();
        if (binding is LetExpression &&
            ((LetExpression)binding).getSequence() is ContextItemExpression)
        {
          ContextItemExpression cie = (ContextItemExpression)((LetExpression)binding).getSequence();
          // No recorded posture for the context item, or a grounded one, makes the reference
          // grounded and motionless.
          if (Streamability.getPostureAndSweepIfKnown(cie) == null ||
              Streamability.getPosture(cie) == Posture.GROUNDED)
          {
            // no information yet about the context item in the outer context, for example if the let
            // expression is declared as a global variable, evaluated before the context item has been
            // defined
            return new PostureAndSweep(Posture.GROUNDED, Sweep.MOTIONLESS);
          }
          else
          {
            Expression child = (Expression)var;
            Expression parent;
            // Walks from the reference up the parent chain to the let expression; if at any level
            // the child sits in an operand that is evaluated repeatedly, the result is climbing
            // and motionless.
            while (child != binding)
            {
              parent = child.getParentExpression();
              foreach (Operand op in parent.operands())
              {
                if (op.getChildExpression() == child && op.isEvaluatedRepeatedly())
                {
                  return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
                }
              }
              child = parent;
            }
          }
          // With no repeated evaluation on the path, the reference inherits the context item's
          // recorded posture and sweep.
          return Streamability.getPostureAndSweepIfKnown(cie);

        }
        else if (binding is LocalVariableBinding)
        {
          Expression child = (Expression)var;
          Expression parent = child.getParentExpression();
          // Set once the walk passes an operand that is evaluated repeatedly; from then on the
          // operand check is skipped and the flag stays set up to the root.
          bool inHigherOrderArgument = false;
          while (parent != null)
          {
            if (!inHigherOrderArgument)
            {
              foreach (Operand op in parent.operands())
              {
                if (op.getChildExpression() == child && op.isEvaluatedRepeatedly())
                {
                  inHigherOrderArgument = true;
                }
              }
            }
            // Climbing is returned only when the repeated evaluation lies below a pattern that
            // sets current whose current binding is this variable; reaching the root without that
            // falls through to grounded and motionless.
            if (inHigherOrderArgument && parent is PatternThatSetsCurrent &&
                ((PatternThatSetsCurrent)parent).getCurrentBinding() == binding)
            {
              return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
            }

            child = parent;
            parent = child.getParentExpression();
          }
        }
        else if (binding is UserFunctionParameter)
        {
          switch (((UserFunctionParameter)binding).getFunctionStreamability())
          {
            case Saxon.Hej.trans.FunctionStreamability.ABSORBING:
              // An absorbing parameter allowing many items consumes the stream, giving striding
              // and consuming, unless an operand on the path to the root is higher-order, which
              // gives roaming and free-ranging; a parameter allowing at most one item is striding
              // and motionless.
              if (Cardinality.allowsMany(binding.getRequiredType().getCardinality()))
              {
                // check that the move to absorbing context was legit
                Expression child0 = (Expression)var;
                Expression parent0 = child0.getParentExpression();
                while (parent0 != null)
                {
                  foreach (Operand op in parent0.operands())
                  {
                    // A reason is recorded only when a reasons list has been supplied.
                    if (op.getChildExpression() == child0 && op.isHigherOrder())
                    {
                      if (reasons != null)
                      {
                        reasons.Add("A reference to the streaming parameter $" + var.getDisplayName() +
                                  " appears in a higher-order context (that is, it needs to be evaluated repeatedly)");
                      }
                      return PostureAndSweep.ROAMING_AND_FREE_RANGING;
                    }
                  }
                  child0 = parent0;
                  parent0 = child0.getParentExpression();
                }
                return new PostureAndSweep(Posture.STRIDING, Sweep.CONSUMING);
              }
              else
              {
                return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
              }
            case Saxon.Hej.trans.FunctionStreamability.ASCENT:
              // For ascent, a parameter typed element()* is roaming and free-ranging, while one
              // typed element() is climbing and motionless.
              if (Cardinality.allowsMany(binding.getRequiredType().getCardinality()))
              {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
              }
              else
              {
                return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
              }
            case Saxon.Hej.trans.FunctionStreamability.FILTER:
              // Filter, inspection, shallow descent and deep descent share one rule: a cardinality
              // allowing many gives roaming and free-ranging, otherwise striding and motionless.
              if (Cardinality.allowsMany(binding.getRequiredType().getCardinality()))
              {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
              }
              else
              {
                return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
              }
            case Saxon.Hej.trans.FunctionStreamability.INSPECTION:
              if (Cardinality.allowsMany(binding.getRequiredType().getCardinality()))
              {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
              }
              else
              {
                return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
              }
            case Saxon.Hej.trans.FunctionStreamability.SHALLOW_DESCENT:
              if (Cardinality.allowsMany(binding.getRequiredType().getCardinality()))
              {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
              }
              else
              {
                return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
              }
            case Saxon.Hej.trans.FunctionStreamability.DEEP_DESCENT:
              if (Cardinality.allowsMany(binding.getRequiredType().getCardinality()))
              {
                return PostureAndSweep.ROAMING_AND_FREE_RANGING;
              }
              else
              {
                return new PostureAndSweep(Posture.STRIDING, Sweep.MOTIONLESS);
              }
            // Any other declared streamability, such as unclassified, leaves the reference
            // grounded and motionless.
            default:
              return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
          }
        }
      }
      // Reached by references that are not local variable references, by local bindings of other
      // kinds, and by local variable bindings whose walk reaches the root without returning.
      return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
    }
  }
}
