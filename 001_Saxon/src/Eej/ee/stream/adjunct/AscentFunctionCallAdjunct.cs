/*
 * Works out the posture and sweep of a call to a user function whose result may be a node above
 * the streamed context. Operand 0 carries the streamed input and the other arguments take a usage
 * from their declared types, before the general rules run. Any sweep other than motionless, or a
 * roaming posture, fails with a reason. Grounded stays grounded. Otherwise the result is climbing
 * and motionless when the declared result type can hold nodes, and grounded when it cannot.
 */
using Saxon.Eej.ee.trans;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using System.Collections.Generic;
namespace Saxon.Eej.ee.stream.adjunct
{
	/// <summary>
	/// Streaming adjunct for a user function call that is capable of returning an ascendant
	/// </summary>
	public class AscentFunctionCallAdjunct : StreamingAdjunct
	{
		public override PostureAndSweep computeStreamability(ContextItemStaticInfoEE contextInfo, IList<string> reasons)
		{
			// A null reasons list is replaced by a local one so the later Add calls need no null
			// checks.
			if (reasons == null)
			{
				reasons = new List<string>();
			}
			var call = (UserFunctionCall)getExpression();
			var fn = call.getFunction();
			var args = call.getOperanda();
			args.getOperand(0).setUsage(OperandUsage.TRANSMISSION);
			// Starts at 1 because operand 0 has already been given the transmission usage.
			for (int i = 1; i < args.getNumberOfOperands(); i++)
			{
				args.getOperand(i).setUsage(Operand.typeDeterminedUsage(fn.getArgumentType(i).getPrimaryType()));
			}
			PostureAndSweep p0 = Streamability.generalStreamabilityRules(call, args, contextInfo, reasons);
			if (p0.getSweep() != Sweep.MOTIONLESS)
			{
				reasons.Add("The sweep of the function is not motionless");
				return PostureAndSweep.ROAMING_AND_FREE_RANGING;
			}
			if (p0.getPosture() == Posture.ROAMING)
			{
				reasons.Add("The posture of the function is roaming");
				return PostureAndSweep.ROAMING_AND_FREE_RANGING;
			}
			if (p0.getPosture() == Posture.GROUNDED)
			{
				return PostureAndSweep.GROUNDED_AND_MOTIONLESS;
			}
			// Any result type not disjoint from all node types may return a node, so the call is
			// treated as climbing.
			if (getConfiguration().getTypeHierarchy().relationship(fn.getResultType().getPrimaryType(), Hej.type.gnode.AnyXNodeType.getInstance()) != Hej.type.Affinity.DISJOINT)
			{
				return new PostureAndSweep(Posture.CLIMBING, Sweep.MOTIONLESS);
			}
			else
			{
				return PostureAndSweep.GROUNDED_AND_MOTIONLESS;

			}
		}
	}
}
