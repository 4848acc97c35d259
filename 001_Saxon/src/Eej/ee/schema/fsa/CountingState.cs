using System;
using System.Collections.Generic;

using Saxon.Ejava.util;
using Saxon.Hej.lib;

using Saxon.Hej.type;
using Saxon.Hej.om;

namespace Saxon.Eej.ee.schema.fsa
{
	/// <summary>
	/// Pairs an automaton state with an occurrence count, so that one state can stand for many
	/// repetitions. Instances are never changed; each increment returns a new state.
	/// </summary>
	public class CountingState : State {
		private readonly AutomatonState automatonState;
		private readonly int counter;

		/**
		 * Create a CountingState
		 *
		 * @param as        The automaton state that this wraps
		 * @param startFrom the current value of the counter associated with the state
		 */
		public CountingState(AutomatonState @as, int startFrom)   {
			this.automatonState = @as;
			this.counter = startFrom;
		}

		/**
		 * Increment the counter.
		 *
		 * @return If the level is (now) excessive, returns the "maximum state", otherwise the "before maximum"
		 * state
		 */

		public State incrementCounter() {
			int max = automatonState.getMaxOccurs();
			// For example, with max 3 and counter 2, the third occurrence takes the after-maximum
			// edge if one exists; otherwise a counter of 3 is kept, and a further occurrence is
			// then rejected.
			if (max != -1 && counter + 1 == max) {
				Edge edge = automatonState.getMaxTransition();
				if (edge != null) {
					// We know the next state is final...
					return edge.getTargetState();
				}
			} else if (max != -1 && counter == max) {
				ValidationFailure vf = new ValidationFailure("Too many occurrences of repeating element: " +
						"found " + (counter + 1) + " occurrences but maxOccurs is " + max);
				vf.setConstraintReference(1, "cvc-particle", "2.2");
				throw vf.makeException();
			}
			return new CountingState(automatonState, counter + 1);
		}


		/**
		 * On reaching the final state, check that the minimum has been reached
		 */

		public void testMinimumReached() {
			int min = automatonState.getMinOccurs();
			if (counter < min) {
				ValidationFailure vf = new ValidationFailure("Too few occurrences of repeating element: " +
						"found " + counter + " occurrences but minOccurs is " + min);
				vf.setConstraintReference(1, "cvc-particle", "2.1");
				throw vf.makeException();
			}
		}

		public Edge getTransition(int token, UserComplexType type, PreparedSchema schema) {
			return automatonState.getTransition(token, type, schema);
		}

		/**
		 * On end of element or end of document, determine whether evaluation is permitted to end in this state
		 *
		 * @return true if ending is permitted
		 */

		public bool isFinalState() {
			// Unlike AutomatonState.isFinalState, this compares the actual count against min
			// rather than requiring min below 1.
			return automatonState.isConditionallyFinalState() && !(counter < automatonState.getMinOccurs());
		}

        /**
        * Get the underlying automaton state
        *
        * @return the wrapped automaton state
        */

        public AutomatonState getUnderlyingState() {
			return automatonState;
		}

		/**
		 * Helper method to produce a list of the elements allowed when an unmatched element is found.
		 * <p/>
		 * <p>This is used only to generate user-displayable error message, so it does not have to be
		 * blindingly fast.</p>
		 *
		 * @return a string containing a list of the element names acceptable in this context
		 */

		public string listAllowedElements() {
			return automatonState.listAllowedElements();
		}

		/**
		 * Get the wildcard transitions out of this state that are permitted by the current counter value
		 *
		 * @return an array containing the permitted wildcard transitions
		 */

		public Edge[] getWildcardEdges() {
			Edge[] wild = automatonState.getWildcardEdges();
			if (counter < automatonState.getMinOccurs()) {
				// we must keep incrementing the count, exiting the loop is not possible until minimum has been
				// reached
				int outwards = 0;
				foreach (Edge edge  in wild) {
					if (edge.getTargetState() == automatonState) {
						outwards++;
					}
				}
				// Returns the original array when nothing would be removed, avoiding a copy.
				if (outwards == wild.Length) {
					return wild;
				} else {
					Edge[] filtered = new Edge[outwards];
					int i = 0;
					foreach (Edge edge  in wild) {
						if (edge.getTargetState() == automatonState) {
							filtered[i++] = edge;
						}
					}
					return filtered;
				}
			} else if (automatonState.getMaxOccurs() != -1 && (counter >= automatonState.getMaxOccurs())) {
				// we must exit this state, no more iteration is allowed
				int outwards = 0;
				foreach (Edge edge  in wild) {
					if (edge.getTargetState() != automatonState) {
						outwards++;
					}
				}
				if (outwards == wild.Length) {
					return wild;
				} else {
					Edge[] filtered = new Edge[outwards];
					int i = 0;
					foreach (Edge edge  in wild) {
						if (edge.getTargetState() != automatonState) {
							filtered[i++] = edge;
						}
					}
					return filtered;
				}
			} else {
				// There is no problem in both going round the loop or in exiting it
				return wild;
			}
		}

		/// <summary>
		/// Same filtering as getWildcardEdges, but looping edges are kept only while the maximum is
		/// finite, below 1000 and not yet reached, so unbounded or very large loops are left out.
		/// </summary>
		public IEnumerable<Edge> getEdges() {
			IEnumerable<Edge> transitions = automatonState.getEdges();
			IList<Edge> filtered = new List<Edge>();
			foreach (Edge edge  in transitions) {
				if (edge.getTargetState() == automatonState) {
					if (automatonState.getMaxOccurs() != -1 && automatonState.getMaxOccurs() < 1000 &&
							counter < automatonState.getMaxOccurs()) {
						filtered.Add(edge);
					}
				} else if (counter >= automatonState.getMinOccurs()) {
					filtered.Add(edge);
				}
			}
			return filtered;
		}

		/// <summary>
		/// Equality by wrapped state and count lets states be compared by value, for example in
		/// hashed sets.
		/// </summary>
		public override bool Equals(Object obj) {
			return obj is CountingState &&
					((CountingState)obj).automatonState == automatonState &&
					((CountingState)obj).counter == counter;
		}

		public override int GetHashCode() {
			return automatonState.GetHashCode() ^ counter;
		}
	}
}
