using System.Collections.Generic;
using System.Linq;
using Saxon.Hej.z;

namespace Saxon.Eej.ee.schema.fsa {
    /// <summary>
    /// A state of the deterministic machine, standing for a set of states of the nondeterministic
    /// machine it was built from.
    /// </summary>
    public class DeterminizedState : AutomatonState {

		/**
		 * The set of states making up this determinized state
		 */

		private IntSet provenance; // gets set after the DeterminizedState constructor is called

		/**
		 * Create a new state in the finite state machine
		 *
		 * @param machine the finite state machine to which this state belongs
		 */

		public DeterminizedState(FiniteStateMachine machine) : base(machine) {		}

		/**
		 * Set the provenance: the set of NFSA states from which this DFSA state was created
		 *
		 * @param provenance the set of contributing NFSA states
		 */

		public void setProvenance(IntSet provenance) {
			this.provenance = provenance;
		}

		/**
		 * Get the provenance: the set of NFSA states from which this DFSA state was created
		 *
		 * @return the set of contributing NFSA states
		 */

		public IntSet getProvenance() {
			return provenance;
		}

		/**
		 * Get the set of terms with which this state is associated
		 *
		 * @param nfsa the non-deterministic FSA from which this deterministic FSA was constructed
		 * @return the set of terms on the edges out of the contributing NFSA states
		 */

		internal ISet<Term> originalTerms(FiniteStateMachine nfsa) {
			// Collects terms from every contributing nondeterministic state; duplicates collapse
			// in the set.
			ISet<Term> set = new HashSet<Term>(10);
			IntIterator ii = provenance.iterator();
			while (ii.hasNext()) {
				NonDeterminizedState state = (NonDeterminizedState)nfsa.getState(ii.next());
				foreach (Edge edge  in state.getEdges()) {
					set.Add(edge.getTerm());
				}
			}
			return set;
		}

		/**
		 * Get the set of states that can be reached through a given particle and term
		 *
		 * @param pair the term/particle pair we are interested in
		 * @param nfsa the non-deterministic FSA from which this deterministic FSA was constructed
		 * @return all the possible states that can be reached through (a component of) this particle,
		 * When there is or was non-determinism, this is greater than one.
		 */
		internal ISet<AutomatonState> reachableStates(FiniteStateMachine.TermParticlePair pair, FiniteStateMachine nfsa) {
			// More than one result means the term and particle lead to several distinct
			// nondeterministic states.
			ISet<AutomatonState> result = new HashSet<AutomatonState>(5);
			IntIterator ii = provenance.iterator();
			while (ii.hasNext()) {
				NonDeterminizedState state = (NonDeterminizedState)nfsa.getState(ii.next());
				// The shared MaxOccursTerm has no ordinary edge, so it is looked up through the
				// after-maximum transition instead.
				if (pair.term is Edge.MaxOccursTerm) {
					Edge edge = state.getMaxTransition();
					if (edge != null) {
						result.Add(edge.getTargetState());
					}
				} else {
					Edge edge = state.getEdge(pair.term);
					// The particle must match too, since the same term can appear under several
					// particles.
					if (edge != null && edge.getParticle() == pair.particle) {
						result.Add(edge.getTargetState());
					}
				}
			}
			return result;
		}
	}

}
