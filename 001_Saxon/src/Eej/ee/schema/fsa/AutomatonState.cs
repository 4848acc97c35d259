/*
 * Represents one state of a finite state machine that validates element children against a schema
 * content model. Outgoing edges are split into specific transitions, keyed by element fingerprint,
 * and wildcard edges held in an array. An optional max transition and min/max limits support
 * counted repetition. Edges are added through addEdge, which enforces the ambiguity checks, and
 * are later read by getTransition during validation and by the display and serialize routines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Ejava.util;

using Saxon.Ejava.lang;

using Saxon.Impl.Helpers;

using Saxon.Hej.z;
using Saxon.Hej.om;
using Saxon.Hej.type;
using Saxon.Hej.trans;
using Saxon.Hej.lib;
using Saxon.Hej.tree.jiter;

namespace Saxon.Eej.ee.schema.fsa
{


	public abstract class AutomatonState : State {

		/// <summary>
		/// Read by display, displayState and serialize; the constructor registers the state with
		/// its machine through allocateStateNumber.
		/// </summary>
		internal int stateNumber;
		/// <summary>
		/// Stored in the cheapest form that fits: null when empty, a single Edge (an Edge
		/// enumerates itself), a List of Edge, and an IndexedEdgeList once the list grows past 20.
		/// </summary>
		private IEnumerable<Edge> specificTransitions;
		/// <summary>
		/// Null means no wildcard has been added; addWildcardTransition first turns it into an
		/// empty array and then grows it by one for each edge.
		/// </summary>
		protected internal Edge[] wildcardEdges;
        public static readonly Edge[] EMPTY_EDGE_ARRAY = new Edge[0];
        private Edge maxTransition;
		private bool _isFinalState;
		/// <summary>
		/// Both stay -1 unless setLimits is called, so requiresCounter is true exactly when min has
		/// been set.
		/// </summary>
		private int min = -1, max = -1;  // set if a counter is needed

		/**
		 * Create an automaton state
		 * @param machine the machine to which this state belongs
		 */
		public AutomatonState(FiniteStateMachine machine)  {
			machine.allocateStateNumber(this);
		}

		public bool isFinalState()  {
			// A state that requires a counter with min of 1 or more is only conditionally final,
			// because the count decides; for example min=2 gives false here while
			// isConditionallyFinalState gives true.
			return _isFinalState && min<1;
		}

		public bool isConditionallyFinalState()  {
			return _isFinalState;
		}

		public void setFinalState(bool finalState)  {
			this._isFinalState = finalState;
		}

		public int getStateNumber()  {
			return stateNumber;
		}

		/// <summary>
		/// Rejects a second edge for the same name if it belongs to a different declaration, or to
		/// the same declaration reached through a different particle. After that check, the edge is
		/// stored in the representation that fits the current size.
		/// </summary>
		public void addSpecificTransition(Edge edge, SchemaCompiler compiler) {
			ElementDecl element = (ElementDecl)edge.getTerm();
			int fingerprint = element.getFingerprint();
			// If there is already a transition for this fingerprint, it must be either for the same element
			// UPA constraint or for a partner element in a substitution group
			Edge existing = getSpecificTransition(fingerprint);
			if (existing != null) {
				if (existing.getTerm() == element) {
					if (existing.getParticle() != null && edge.getParticle() != null &&
							existing.getParticle() != edge.getParticle()) {
						String message = "Ambiguous content model: element particle " + Err.wrap(element.getDisplayName(), Err.ELEMENT) +
								" appears in more than one place in the content model";
						String existingMessage = termParticleMessage(element, existing.getParticle());
						String thisMessage = termParticleMessage(element, edge.getParticle());
						if (!existingMessage.Equals(thisMessage)) {
							message += ", once " + existingMessage + ", and once " + thisMessage;
						}
						throw new SchemaException(message);
					}
				} else {
					throw new SchemaException("Ambiguous content model, element " + Err.wrap(
							element.getDisplayName(), Err.ELEMENT) + " appears more than once");
				}
			}

			// Version 10 selects the XSD 1.0 rule that an element may not match both a specific
			// edge and a wildcard edge.
			if (wildcardEdges != null && compiler.getLanguageVersion() == 10) {
				// UPA constraint: no specific transition may also match a wildcard transition
				// Not done in 1.1
				NamespaceUri uri = element.getTargetNamespace();
				foreach (Edge w  in wildcardEdges) {
					if (((Wildcard)w.getTerm()).matches(uri)) {
						throw new SchemaException("Ambiguous content model, element " + Err.wrap(
								element.getDisplayName(), Err.ELEMENT) +
								" appears in its own right, and also matches an <xs:any> wildcard");
					}
				}
			}

			// Growth trace: the first edge is stored bare, the second creates a 2-entry list, and
			// the 21st makes the count 21, so the list becomes a map keyed by fingerprint.
			if (specificTransitions == null) {
				specificTransitions = edge;
			} else if (specificTransitions is Edge) {
				IList<Edge> list = new List<Edge>(4);
				list.Add((Edge)specificTransitions);
				list.Add(edge);
				specificTransitions = list;

			} else if (specificTransitionsIsList()) {
				IList<Edge> list = (IList<Edge>) specificTransitions;
				list.Add(edge);
				if (list.Count > 20) {
					// if it gets long, convert to a map for better performance
					specificTransitions = new IndexedEdgeList(list);
				}
			} else {
				// replacing an existing entry
				((IndexedEdgeList)specificTransitions).getMap().put(
						fingerprint, edge);
			}
		}

		/// <summary>
		/// Builds the phrase used in ambiguity messages. It separates a particle whose own term is
		/// this element from one that reaches it through a substitution group. If the term cannot
		/// be resolved, the exception text is used instead.
		/// </summary>
		private string termParticleMessage(ElementDecl term, Particle particle) {
			try {
				if (((ElementDecl)particle.getTerm()).getFingerprint() == term.getFingerprint()) {
					return "in its own right";
				}
				return "as a member of the substitution group of element " + Err.wrap(
						((ElementDecl)particle.getTerm()).getDisplayName(), Err.ELEMENT);
			} catch (MissingComponentException e) {
				return "indeterminably (" + e.Message + ")";
			}
		}

		public void addWildcardTransition(SchemaCompiler compiler, Edge transition)  {
			// On the first wildcard there is nothing to compare against, so the overlap check runs
			// only from the second wildcard onward.
			if (wildcardEdges == null) {
				wildcardEdges = EMPTY_EDGE_ARRAY;
			} else {
				Wildcard t0 = (Wildcard)transition.getTerm();
				foreach (Edge edge  in wildcardEdges) {
					if (t0.overlaps((Wildcard)edge.getTerm())) {
						throw new SchemaException("Ambiguous content model, there are two <xs:any>" +
								" wildcards that match overlapping sets of namespaces");
					}
				}
			}

			Wildcard wildcard = (Wildcard)transition.getTerm();
			if (specificTransitions != null && compiler.getLanguageVersion() == 10) {
				// UPA constraint: no specific transition may also match a wildcard transition
				// Not done in 1.1
				foreach (Edge edge  in iterateSpecificTransitions()) {
					if (wildcard.matches(((ElementDecl)edge.getTerm()).getTargetNamespace())) {
						throw new SchemaException("Ambiguous content model, element " + Err.wrap(
								((ElementDecl)edge.getTerm()).getDisplayName(), Err.ELEMENT) +
								" appears in its own right, and also matches an <xs:any> wildcard");
					}
				}
			}
			// The array is copied to a new one that is one slot longer and the edge is appended,
			// so wildcard edges keep the order in which they were added.
			wildcardEdges = Arrays.copyOf(wildcardEdges, wildcardEdges.Length + 1);
			wildcardEdges[wildcardEdges.Length-1] = transition;
		}

		public void setLimits(int min, int max)   {
			this.min = min;
			this.max = max;
		}

		internal int getMinOccurs()  {
			return min;
		}

		internal int getMaxOccurs() {
			return max;
		}

		public bool requiresCounter()  {
			return min != -1;
		}

		/// <summary>
		/// Specific transitions take priority. Otherwise the wildcards are tried in array order and
		/// the first match wins. The token is the element's name fingerprint, wrapped as a NodeName
		/// with an empty prefix so the wildcard can test it. The result is null when nothing
		/// matches.
		/// </summary>
		public Edge getTransition(int token, UserComplexType type, PreparedSchema schema) {
			Edge specific = getSpecificTransition(token);
			if (specific != null) {
				return specific;
			}
			var config = type.getConfiguration();
			if (wildcardEdges != null && wildcardEdges.Length != 0) {
				NodeName nn = new CodedName(token, "", config.getNamePool());
				foreach (Edge wild  in wildcardEdges) {
					if (((Wildcard)wild.getTerm()).matches(nn, true, schema, type)) {
						return wild;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Uses a direct map lookup after conversion to IndexedEdgeList. Otherwise it scans the
		/// edge or list in order and returns the first edge whose fingerprint equals the token.
		/// </summary>
		private Edge getSpecificTransition(int token) {
			if (specificTransitions != null) {
				if (specificTransitions is IndexedEdgeList) {
					return ((IndexedEdgeList)specificTransitions).getMap().get(token);
				} else {
					foreach (Edge edge  in specificTransitions) {
						if (((ElementDecl)edge.getTerm()).getFingerprint() == token) {
							return edge;
						}
					}
				}
			}
			return null;
		}

		/**
		 * Get the edge corresponding to a given term
		 *
		 * @param t the term
		 * @return the edge, if there is one; otherwise null.
		 */
		internal Edge getEdge(Term t) {
			if (t is ElementDecl && specificTransitions != null) {
				Edge edge = getSpecificTransition(((ElementDecl)t).getFingerprint());
				// A fingerprint match alone is not enough: the edge's term must be this exact
				// declaration object, so another declaration with the same name yields null.
				if (edge != null && edge.getTerm() == t) {
					return edge;
				} else {
					return null;
				}
			} else if (t is Wildcard && wildcardEdges != null) {
				foreach (Edge edge  in wildcardEdges) {
					if (edge.getTerm() == t) {
						return edge;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the edge and routes it by term type; a MaxOccursTerm edge becomes the state's max
		/// transition rather than an ordinary edge.
		/// </summary>
		internal void addEdge(SchemaCompiler compiler, Term t, Particle p, AutomatonState s) {
			Edge edge = new Edge();
			edge.setTerm(t);
			edge.setParticle(p);
			edge.setTargetState(s);
			if (t is ElementDecl) {
				addSpecificTransition(edge, compiler);
			} else if (t is Wildcard) {
				addWildcardTransition(compiler, edge);
			} else if (t is Edge.MaxOccursTerm) {
				setMaxTransition(edge);
			} else {
				throw new IllegalArgumentException("Term must be an ElementDecl or Wildcard");
			}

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

			IList<string> list = new List<string>(10);
			getAllowedElements(list);
			// Examples: no entries gives the "No further elements" text, one entry "a" gives
			// "Expected: a", and two give "Expected one of: a, b".
			if (list.Count == 0) {
				return "No further elements are allowed at this position";
			} else {
				StringBuilder sb = new StringBuilder(list.Count * 30);
				sb.append("Expected");
				if (list.Count > 1) {
                    sb.append(" one of");
                }
                sb.append(": ");
				for (int i = 0; i < list.Count; i++) {
					if (i > 0) {
                        sb.append(", ");
                    }
                    sb.append(list[i]);
				}
				return sb.ToString();
			}
		}

		private void getAllowedElements(IList<string> list) {
			if (specificTransitions != null) {
				foreach (Edge edge  in iterateSpecificTransitions()) {
					// Elements are listed by Clark name, and wildcards by their ToString text.
					String displayName = ((ElementDecl)edge.getTerm()).getComponentName().getClarkName();
					list.Add(displayName);
				}
			}
			if (wildcardEdges != null) {
				foreach (Edge edge  in wildcardEdges) {
					Wildcard wild = (Wildcard)edge.getTerm();
					list.Add(wild.ToString());
				}
			}
		}

		private IEnumerable<Edge> iterateSpecificTransitions() {
			if (specificTransitions == null) {
				return new List<Edge>();
			} else if (specificTransitions is Edge) {
				// A single Edge is returned as is, because Edge enumerates itself as a one-item
				// sequence.
				return specificTransitions;
			} else if (specificTransitions is IndexedEdgeList) {
				return specificTransitions;
			} else if (specificTransitionsIsList()) {
				return (IList<Edge>) specificTransitions;
			} else {
				return ((IntHashMap<Edge>) specificTransitions).valueSet();
			}
		}

		private bool specificTransitionsIsList() {
			return specificTransitions is List<Edge>;
		}

		/**
		 * Get the wildcard transitions as an array
		 *
		 * @return the transitions out of this state that match elements selected by a wildcard.
		 * The array may be empty but it will not be null
		 */
		public Edge[] getWildcardEdges()  {
			return wildcardEdges ?? EMPTY_EDGE_ARRAY;
		}

		/**
		 * Get all the transitions (edges) out of this state
		 *
		 * @return all the transitions
		 */

		public IEnumerable<Edge> getEdges() {
			// Specific transitions come first and wildcard edges after them, matching the order of
			// lookup in getTransition.
			if (specificTransitions == null) {
				if (wildcardEdges == null) {
					return new List<Edge>();
				} else {
					return Arrays.asList(wildcardEdges);
				}
			} else if (wildcardEdges == null) {
				return iterateSpecificTransitions();
			} else {
				return new ConcatenatingIterable<Edge>(iterateSpecificTransitions(), Arrays.asList(wildcardEdges));
			}
		}

		/// <summary>
		/// Prints the machine depth-first, starting from this state. The map numbers states in the
		/// order they are first visited and starts empty, which is when the header is printed.
		/// </summary>
		public void display(Dictionary<AutomatonState, Int32> map) {
			if (map.Count == 0) {
				Console.Error.WriteLine("====== FINITE STATE MACHINE ======");
			}
			int from = map.Count;
			map.Put(this, from);
			foreach (Edge next  in getEdges()) {
				String label;
				if (next.getTerm() is ElementDecl) {
					label = ((ElementDecl)next.getTerm()).getDisplayName();
				} else {
					label = ((Wildcard)next.getTerm()).ToString();
				}
				AutomatonState nextState = next.getTargetState();
				// Int32.MinValue marks a state not yet numbered.
				int to = map.GetOrDefault(nextState, Int32.MinValue);
				if (to == Int32.MinValue) {
					// The recursive call stores nextState under the current map.Count, so the
					// number printed here is the one it will receive.
					to = map.Count;
					Console.Error.WriteLine(from + " " + label + " -> " + to + finalMarker(nextState));
					nextState.display(map);
				} else {
					Console.Error.WriteLine(from + " " + label + " -> " + to + finalMarker(nextState));
				}
			}
		}

		private static String finalMarker(AutomatonState state) {
			String m = "";
			// (F) marks an unconditionally final state, and (F?) marks one that is final only once
			// its minimum count is reached.
			if (state.isFinalState()) {
				m = "(F)";
			} else if (state.isConditionallyFinalState()) {
				m = "(F?)";
			}
			return m;
		}

		public void displayState(Logger err) {
			err.info("State " + stateNumber + finalMarker(this));
			displayLambdaTransitions();
			foreach (Edge edge  in getEdges()) {
				String label;
				if (edge.getTerm() is ElementDecl) {
					label = ((ElementDecl)edge.getTerm()).getDisplayName();
				} else {
					label = ((Wildcard)edge.getTerm()).ToString();
				}
				AutomatonState nextState = edge.getTargetState();
				// Limits are shown only on self-loop edges, since only re-entering this state
				// advances its counter.
				String countSpec = (requiresCounter() && nextState == (object)this) ?
						" (min=" + getMinOccurs() + ", max=" + getMaxOccurs() + ")" : "";
				err.info("    " + label + countSpec + " -> " + nextState.stateNumber + finalMarker(nextState));
			}
			if (maxTransition != null) {
				AutomatonState nextState = maxTransition.getTargetState();
				err.info("    onMax -> " + nextState.getStateNumber() + finalMarker(nextState));
			}
		}

		public virtual void displayLambdaTransitions() {
		}

		public void setMaxTransition(Edge edge) {
			maxTransition = edge;
		}

		public Edge getMaxTransition() {
			return maxTransition;
		}

		public void serialize(SchemaModelSerializer serializer) {
			serializer.startElement("state");
			serializer.emitAttribute("nr", ""+stateNumber);
			if (_isFinalState) {
				serializer.emitAttribute("final", "true");
			}
			if (requiresCounter()) {
				serializer.emitAttribute("minOccurs", "" + getMinOccurs());
				// An unset max of -1 is written as "unbounded", and afterMax appears only on
				// states with a counter.
				serializer.emitAttribute("maxOccurs", getMaxOccurs()!=-1 ? "" + getMaxOccurs() : "unbounded");
				if (maxTransition != null) {
					serializer.emitAttribute("afterMax", "" + maxTransition.getTargetState().getStateNumber());
				}
			}
			foreach (Edge edge  in iterateSpecificTransitions()) {
                edge.serialize(serializer);
			}
			if (wildcardEdges != null) {
				foreach (Edge edge  in wildcardEdges) {
                    edge.serialize(serializer);
				}
			}
			serializer.endElement();
		}

		/// <summary>
		/// Maps element fingerprints to edges so lookup does not scan the list. When built from a
		/// list, a later edge with the same fingerprint replaces an earlier one.
		/// </summary>
		public class IndexedEdgeList : IEnumerable<Edge> {

			private readonly IntHashMap<Edge> map;

			public IndexedEdgeList(IEnumerable<Edge> existing) {
				this.map = new IntHashMap<Edge>();
				foreach (Edge edge  in existing) {
					map.put(((ElementDecl) edge.getTerm()).getFingerprint(), edge);
				}
			}

			public IntHashMap<Edge> getMap() {
				return map;
			}

			public IEnumerator<Edge> GetEnumerator() {
				return map.valueIterator();
			}

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }
        }
	}
}
