/*
 * A state of the nondeterministic machine that, besides its edges, can move to other states
 * through lambda transitions without consuming input.
 */
using System.Collections.Generic;

namespace Saxon.Eej.ee.schema.fsa
{
	
	public class NonDeterminizedState : AutomatonState
	{
		
		private IList<AutomatonState> lambdaTransitions;
		
		
		public NonDeterminizedState(FiniteStateMachine machine) : base(machine)
		{
		}
		
		
		public void addLambdaTransition(AutomatonState newState)
		{
			// Finality propagates backwards: a state that reaches a final state by lambda becomes
			// final too, so the target's finality must be settled when linked.
			if (newState.isFinalState()) {
				setFinalState(true);
			}
			if (lambdaTransitions == null)
			{
				lambdaTransitions = new List<AutomatonState>(3);
			}
			// Adding the same target twice keeps a single entry.
			if (!lambdaTransitions.Contains(newState))
			{
				lambdaTransitions.Add(newState);
			}
		}
		
		
		public IList<AutomatonState> getLambdaTransitions()
		{
			return lambdaTransitions;
		}
		

		/// <summary>
		/// Writes to standard error, not to a logger.
		/// </summary>
		public override void displayLambdaTransitions()
		{
			if (lambdaTransitions != null)
			{
				var buff = new Saxon.Ejava.lang.StringBuilder(64);
				buff.append("   lambda transitions -> ");
				for (int j = 0; j < lambdaTransitions.Count; j++) {
					buff.append(lambdaTransitions[j].stateNumber + (j < lambdaTransitions.Count - 1 ? ", " : ""));
				}
				System.Console.Error.WriteLine(buff);
			}
		}
	}
}
