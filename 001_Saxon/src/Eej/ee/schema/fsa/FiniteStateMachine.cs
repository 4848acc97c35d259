/*
 * Builds and works with the finite-state automata used to check element content against a complex
 * type's content model. compileParticle and compileTerm build a nondeterministic machine backwards
 * from an end state. They add edges for element declarations, their substitution group members and
 * wildcards, lambda transitions for choices and optional parts, and counting states for repeated
 * elements, recording every term in the alphabet. determinize then runs a subset construction over
 * that alphabet to produce a deterministic machine. subsumesMachine walks two machines in step to
 * test whether a derived type's content is a valid restriction of a base type's. States are kept
 * in a numbered array so that sets of state numbers can stand for sets of states.
 */
using System.Collections.Generic;
using Saxon.Ejava.util;
using Saxon.Hej.tree.jiter;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;

namespace Saxon.Eej.ee.schema.fsa
{
	
	public class FiniteStateMachine
	{
		
		/// <summary>
		/// Count of filled slots in states; it is also the number the next allocated state
		/// receives.
		/// </summary>
		private int statesUsed = 0;
		
		/// <summary>
		/// Indexed by state number, and grown by doubling as states are allocated.
		/// </summary>
		private AutomatonState[] states = new AutomatonState[20];
		
		private AutomatonState initialState;
		
        private Wildcard openContentWildcard = null;
		
		private bool openContentInterleaved = false;

		/// <summary>
		/// Every distinct term/particle pair that labels an edge. determinize tries each pair from
		/// every new state, so a term missing here would get no transitions in the deterministic
		/// machine.
		/// </summary>
		private readonly ISet<TermParticlePair> alphabet = new HashSet<TermParticlePair>(20);
		
		private readonly UserComplexType complexType;

        /// <summary>
        /// Alphabet entry whose equality compares term and particle with ==, so the same
        /// declaration used by two particles gives two entries.
        /// </summary>
        protected internal class TermParticlePair {

            public Term term;
            public Particle particle;

            internal TermParticlePair(Term t, Particle p) {
                this.term = t;
                this.particle = p;
            }

            public override bool Equals(object obj) => obj is TermParticlePair && this.term == ((TermParticlePair)obj).term && this.particle == ((TermParticlePair)obj).particle;

			public override int GetHashCode() => term.GetHashCode() ^ particle.GetHashCode();
		}

		
		public FiniteStateMachine(UserComplexType type, bool determinized) 
		{
			complexType = type;
			// The constructor creates the machine's initial state of the matching kind.
			if (determinized) {
				initialState = new DeterminizedState(this);
			}
			else {
				initialState = new NonDeterminizedState(this);
			}
		}
		
		
		internal void allocateStateNumber(AutomatonState state)
		{
			// Test if insufficient free positions and, if so, double the array length
			if (statesUsed > states.Length - 1) {
				// Example: with all 20 slots filled, statesUsed is 20, so the array is copied to a
				// length of 40 before the new state goes into slot 20.
				states = Arrays.copyOf(states, statesUsed * 2);
			}
			states[statesUsed] = state;
			// The number stored on the state is its index here, which getState and the IntSet
			// closures rely on.
			state.stateNumber = statesUsed;
			statesUsed++;
		}
		
		
		public UserComplexType getComplexType()
		{
			return complexType;
		}
		
        
        public int getNumberOfStates() => statesUsed;

        
        public AutomatonState getInitialState() => initialState;

        
        public void setInitialState(AutomatonState initialState) => this.initialState = initialState;
		
        
        public AutomatonState getState(int number) => states[number];


        public void setOpenContentWildcard(Wildcard wildcard, bool interleaved)
		{
			openContentWildcard = wildcard;
			openContentInterleaved = interleaved;
		}


        /// <summary>
        /// Returns the entry state of a fragment that accepts the particle's occurrences and then
        /// continues into endState. Fragments are built from the end backwards, so endState must
        /// already exist. Example: min 1 and max 3 on a choice gives two optional copies, each with
        /// a lambda exit to endState, preceded by one required copy.
        /// </summary>
        public static NonDeterminizedState compileParticle(SchemaCompiler compiler, Particle particle, NonDeterminizedState endState, UserComplexType subjectType, FiniteStateMachine machine) {
			NonDeterminizedState state = endState;
			int max = particle.getMaxOccurs();
			int min = particle.getMinOccurs();

            // Counting states apply only to a single element or wildcard term repeated more than
            // once. For a range they also require the particle not to be vulnerable; everything
            // else is unrolled below.
            if ((particle.getTerm() is ElementDecl || particle.getTerm() is Wildcard) && (min > 1 || max > 1) && (min == max || !particle.isVulnerable())) {
                // The counting state loops on the term and records min and max, so maxOccurs 1000
                // costs one state instead of 1000 copies.
                NonDeterminizedState countingState = new NonDeterminizedState(machine);
                if (min == max) {
                    compileCountingTerm(particle, countingState, min, max, subjectType, compiler, machine);
                    Edge maxOccursEdge = new Edge();
                    // For a fixed count, leaving the counting state goes through a special
                    // max-occurs edge rather than a lambda. That pseudo-term is added to the
                    // alphabet so determinize carries it over.
                    maxOccursEdge.setTerm(Edge.MaxOccursTerm.getInstance());
                    maxOccursEdge.setTargetState(state);
                    countingState.setMaxTransition(maxOccursEdge);
                    // The counting state is final exactly when the state after it is.
                    countingState.setFinalState(state.isFinalState());
                    machine.alphabet.Add(new TermParticlePair(Edge.MaxOccursTerm.getInstance(), Edge.MAX_OCCURS_PARTICLE));
                } else {
                    compileCountingTerm(particle, countingState, min, max, subjectType, compiler, machine);
                    // With a range the exit is a plain lambda, and the limits set on the counting
                    // state decide when leaving is allowed.
                    countingState.addLambdaTransition(state);
                }
                // One more copy of the term in front leads into the counting state, so the first
                // occurrence is consumed on entry.
                NonDeterminizedState result = compileTerm(compiler, particle, countingState, subjectType, machine);
                if (min == 0) {
                    // A minOccurs of 0 lets the whole fragment be skipped.
                    result.addLambdaTransition(state);
                }
                return result;

            } else {

                // Bounds above the compiler's limits are coerced with a warning: a large maxOccurs
                // becomes unbounded (-1), and a large minOccurs is cut to limit[0].
                int[] limit = compiler.getOccurrenceLimits();
                if (max > limit[1]) {
                    compiler.warning("maxOccurs value of " + max + " treated as unbounded", "SXSD1012", subjectType);
                    max = -1;
                }
                if (min > limit[0]) {
                    compiler.warning("minOccurs value of " + min + " treated as " + limit[0], "SXSD1012", subjectType);
                    min = limit[0];
                }

                // Unbounded case: latest accepts the term and goes to repeatLoop, which has a
                // lambda back to latest, and latest can also exit to state. The term can therefore
                // repeat any number of times, including zero, before the required copies are added
                // in front.
                if (max == -1) {
                    // deal with the unbounded part of the range
                    NonDeterminizedState repeatLoop = new NonDeterminizedState(machine);
                    NonDeterminizedState latest = compileTerm(compiler, particle, repeatLoop, subjectType, machine);
                    latest.addLambdaTransition(state);
                    repeatLoop.addLambdaTransition(latest);
                    state = latest;
                } else if (!(particle.getTerm() is AllModelGroup)) {
                    // deal with the limited part of the range

                    // create an optional sequence of particles (not required for the "all" group)
                    int optionalCount = max - min;
                    // Each optional copy has a lambda straight to endState. With max - min = 2,
                    // the entry can exit at once, after one occurrence, or after two.
                    for (int i = 0; i < optionalCount; i++) {
                        NonDeterminizedState latest = compileTerm(compiler, particle, state, subjectType, machine);
                        latest.addLambdaTransition(endState);
                        state = latest;
                    }
                }
                // create a required sequence of particles
                for (int i = 0; i < min; i++) {
                    // Required copies are chained in front of what has been built so far, so they
                    // are matched first.
                    state = compileTerm(compiler, particle, state, subjectType, machine);
                }
                return state;
            }
        }


        /// <summary>
        /// Returns a fresh entry state for one occurrence of the particle's term, ending in
        /// endState; model groups recurse through compileParticle.
        /// </summary>
        private static NonDeterminizedState compileTerm(SchemaCompiler compiler, Particle particle, NonDeterminizedState endState, UserComplexType subjectType, FiniteStateMachine machine) {
            PreparedSchema schema = compiler.getPreparedSchema();
            Term term = particle.getTerm();
            if (term is Wildcard) {
                machine.alphabet.Add(new TermParticlePair(term, particle));
                NonDeterminizedState state = new NonDeterminizedState(machine);
                Edge edge = new Edge();
                edge.setTerm(term);
                edge.setParticle(particle);
                edge.setTargetState(endState);
                state.addWildcardTransition(compiler, edge);
                return state;
            } else if (term is ElementDecl) {
                machine.alphabet.Add(new TermParticlePair(term, particle));
                NonDeterminizedState state = new NonDeterminizedState(machine);
                Edge edge = new Edge();
                edge.setTerm(term);
                edge.setParticle(particle);
                edge.setTargetState(endState);
                state.addSpecificTransition(edge, compiler);
                // Substitution group members get extra edges to the same target, except a member
                // whose fingerprint equals the head's, which already has its edge.
                int fingerprint = ((ElementDecl)term).getFingerprint();

                foreach (ElementDecl sub in schema.getSubstitutionGroupMembers((ElementDecl)term)) {
                    if (sub.getFingerprint() != fingerprint) {
                        edge = new Edge();
                        edge.setTerm(sub);
                        machine.alphabet.Add(new TermParticlePair(sub, particle));
                        edge.setParticle(particle);
                        edge.setTargetState(endState);
                        state.addSpecificTransition(edge, compiler);
                    }
                    // Every member returned, including one matching the head, records that this
                    // complex type uses it.
                    sub.registerComplexTypeUsingThisElement(subjectType);
                }
                return state;
            } else if (term is ChoiceModelGroup || term is AllModelGroup) {
                // A choice or all group gets a new entry state with one lambda transition per
                // alternative, and each alternative is compiled to end in endState.
                NonDeterminizedState state = new NonDeterminizedState(machine);
                foreach (Particle p in ((ModelGroup)term).getParticles()) {
                    NonDeterminizedState compilations = compileParticle(compiler, p, endState, subjectType, machine);
                    state.addLambdaTransition(compilations);
                }
                return state;
            } else if (term is SequenceModelGroup || term is ModelGroupDefinition) {
                NonDeterminizedState state = endState;
                // Particles are reversed so the last is compiled first, and each earlier particle
                // ends in the entry of the one after it.
                IList<Particle> particles = new List<Particle>(10);
                foreach (Particle p in ((ModelGroup)term).getParticles()) {
                    particles.Insert(0, p);
                }
                foreach (Particle p in particles) {
                    state = compileParticle(compiler, p, state, subjectType, machine);
                }
                return state;
            } else {
                throw new Saxon.Ejava.lang.IllegalStateException("Unknown type of term " + term.GetType());
            }
        }


        /// <summary>
        /// Puts the term's self-loop on the counting state, so each match stays in that state, and
        /// stores the min and max it must count to. Element terms also loop on their substitution
        /// group members; other terms become a wildcard loop.
        /// </summary>
        private static void compileCountingTerm(Particle particle, NonDeterminizedState countingState, int min, int max, UserComplexType subjectType, SchemaCompiler compiler, FiniteStateMachine machine) {
            PreparedSchema schema = compiler.getPreparedSchema();
            Term term = particle.getTerm();
            machine.alphabet.Add(new TermParticlePair(term, particle));
            Edge edge = new Edge();
            edge.setTerm(term);
            edge.setParticle(particle);
            edge.setTargetState(countingState);
            countingState.setLimits(min, max);
            if (term is ElementDecl) {
                countingState.addSpecificTransition(edge, compiler);
                int fingerprint = ((ElementDecl)term).getFingerprint();
                foreach (ElementDecl sub in schema.getSubstitutionGroupMembers((ElementDecl)term)) {
                    if (sub.getFingerprint() != fingerprint) {
                        machine.alphabet.Add(new TermParticlePair(sub, particle));
                        edge = new Edge();
                        edge.setParticle(particle);
                        edge.setTerm(sub);
                        edge.setTargetState(countingState);
                        countingState.addSpecificTransition(edge, compiler);
                    }
                    sub.registerComplexTypeUsingThisElement(subjectType);
                }
            } else {
                countingState.addWildcardTransition(compiler, edge);
            }
        }


        public void display(Saxon.Hej.lib.Logger err) {
            err.info("Initial state: " + initialState.stateNumber);
            // States are listed from the highest number down.
            for (int i = statesUsed - 1; i >= 0; i--) {
                states[i].displayState(err);
            }
        }

		
		public static string subsumesMachine(FiniteStateMachine @base, FiniteStateMachine sub, SchemaCompiler compiler)
		{
			IList<State[]> uncheckedPairs = new List<State[]>(30);
			IList<State[]> checkedPairs = new List<State[]>(30);
			ISet<State> restrictionFinal = new HashSet<State>(30);
			
			// A derived initial state that is final with minOccurs at most 0 means the derived
			// type accepts empty content. The check below rejects that unless the base initial
			// state is final too.
			if (sub.initialState.isFinalState() && sub.initialState.getMinOccurs() <= 0)
			{
				restrictionFinal.Add(sub.initialState);
				if (!(@base.initialState.isFinalState() && sub.initialState.getMinOccurs() <= 0))
				{
					return "The derived type permits empty content, but the base type does not";
				}
			}

			State[] initialPair = {@base.getInitialState(), sub.getInitialState()};
			uncheckedPairs.Add(initialPair);

			// Worklist loop: the head pair is expanded and then moved to checkedPairs. A new pair
			// is queued only if it is in neither list, so each pair is expanded once and the loop
			// ends.
			while (uncheckedPairs.Count != 0) {
				State[] pair = uncheckedPairs[0];
                State baseState = pair[0];
                State supState = pair[1];
                foreach (Edge supEdge in supState.getEdges()) {
					State supTarget;
					try {
						// A derived edge that cannot be taken from its own state is treated as an
						// internal error, not as a validation result.
						supTarget = supEdge.makeTransition(supState);
					} catch (Saxon.Hej.type.ValidationException) {
						throw new Saxon.Ejava.lang.AssertionError("Invalid derived transition");
					}
					// Final derived states are collected for the final-state check after the loop.
					if (supTarget.isFinalState()) {
						restrictionFinal.Add(supTarget);
					}
					Edge baseEdge = null;
					string issue;
					if (supEdge.getTerm() is ElementDecl) {
						// Element edges are matched by fingerprint against the base state's
						// transitions. matches() returns null for compatible edges or a message,
						// and "No match" and "Not final" are turned into specific wording.
						baseEdge = baseState.getTransition(((ElementDecl)supEdge.getTerm()).getFingerprint(), @base.complexType, compiler.getPreparedSchema());
						if (baseEdge == null) {
                            issue = "No match";
                        } else {
                            try {
                                issue = baseEdge.matches(supEdge, compiler);
                            } catch (Saxon.Hej.type.MissingComponentException e) {
                                return "Cannot prove the restriction is valid, because there are missing schema components. " + e.Message;
                            }
						}
						if (issue == null) {
							// all ok
						} else if (issue.Equals("No match")) {
							return "The restricted type allows element " + ((ElementDecl)supEdge.getTerm()).getDisplayName() + " where the base type does not";
						} else if (issue.Equals("Not final")) {
							return "The restricted type allows the content to finish after element " + ((ElementDecl)supEdge.getTerm()).getDisplayName() + " where the base type does not";
						} else {
							return "The definition of element " + ((ElementDecl)supEdge.getTerm()).getDisplayName() + " differs between the restricted type and the base type. " + issue;
						}
					} else {
						// A wildcard edge needs one compatible base wildcard edge; if none fits,
						// the message from the last one tried is reported.
						Edge[] wildEdges = baseState.getWildcardEdges();
						bool found = false;
						string lastIssue = null;
                        foreach (Edge wild in wildEdges) {
							baseEdge = wild;
							try {
								lastIssue = baseEdge.matches(supEdge, compiler);
							} catch (Saxon.Hej.type.MissingComponentException e) {
								return "Cannot prove the restriction is valid, because there are missing schema components. " + e.Message;
							}
							if (lastIssue == null) {
								found = true;
								break;
							}
						}
						if (!found) {
							return "The restricted type allows xs:any content that is not allowed by the base type. " + lastIssue;
						}
					}

                    bool contains = false;
					State[] newPair;
					try {
						// Following the base edge can fail on occurrence limits, for example when
						// a derived counting state allows more repeats than the base one.
						newPair = [baseEdge.makeTransition(baseState), supTarget];
                    } catch (Saxon.Hej.type.ValidationException) {
						return "Occurrence limits on the restricted type exceed those on base type";
					}
					foreach (State[] pair2h in uncheckedPairs) {
						if (pair2h[0].Equals(newPair[0]) && pair2h[1].Equals(newPair[1])) {
							contains = true;
							break;
						}
					}
					foreach (State[] pair2h in checkedPairs) {
						if (pair2h[0].Equals(newPair[0]) && pair2h[1].Equals(newPair[1])) {
							contains = true;
							break;
						}
					}
					if (!contains) {
						uncheckedPairs.Add(newPair);
					}
				}
				uncheckedPairs.RemoveAt(0);
				checkedPairs.Add(pair);
			}

            // Every final derived state must be paired only with final base states; a single
            // pairing with a non-final base state rejects the restriction.
            foreach (var subFinal in restrictionFinal) {
                bool matched = false;
                foreach (State[] pair in checkedPairs) {
                    if (pair[1].Equals(subFinal) && !pair[0].isFinalState()) {
                        matched = true;
                        break;
                    }
                }
                if (matched) {
                    return "The restricted type allows a final state that is not allowed by the base type";
                }
            }

            return null;
		}


        /// <summary>
        /// Subset construction: each deterministic state stands for the lambda closure of a set of
        /// nondeterministic state numbers, its provenance. dirtyStates maps each such set to its
        /// state, so equal sets share one state.
        /// </summary>
        public static FiniteStateMachine determinize(SchemaCompiler compiler, FiniteStateMachine nfsa) {
            FiniteStateMachine determinized = new FiniteStateMachine(nfsa.complexType, true);
            determinized.setOpenContentWildcard(nfsa.openContentWildcard, nfsa.openContentInterleaved);
            var continuationList = new LinkedList<AutomatonState>();
            var dirtyStates = new Dictionary<IntSet, AutomatonState>(20);

            DeterminizedState initialState = (DeterminizedState)determinized.getInitialState();
            // The start set is the closure of the nondeterministic initial state, whose limits are
            // also copied.
            initialState.setProvenance(lambdaClosure(new MonoIterator<AutomatonState>(nfsa.getInitialState())));
            initialState.setFinalState(containsFinalState(nfsa, initialState.getProvenance()));
            initialState.setLimits(nfsa.getInitialState().getMinOccurs(), nfsa.getInitialState().getMaxOccurs());
            continuationList.AddLast(initialState);
            MapUtils.Put(dirtyStates, initialState.getProvenance(), initialState);

            while (continuationList.Count != 0) {
                // States are processed first in, first out, and each is expanded once because new
                // states are queued only when first created.
                DeterminizedState dirty = (DeterminizedState)LinkedListUtils.PollFirst(continuationList);
                foreach (TermParticlePair pair in nfsa.alphabet) {
                    Particle particle = pair.particle;
                    Term term = pair.term;
                    // The states reachable from this set on this alphabet entry, before closure.
                    ISet<AutomatonState> reachables = dirty.reachableStates(pair, nfsa);
                    if (reachables.Count == 0) {
                        // No need to create a new state, nothing is reachable anyway.
                        continue;
                    }
                    IntSet reachable_lambda_closured = lambdaClosure(reachables.GetEnumerator());

                    DeterminizedState targetState = (DeterminizedState)MapUtils.Get(dirtyStates, reachable_lambda_closured);
                    if (targetState == null) {
                        targetState = new DeterminizedState(determinized);
                        targetState.setProvenance(reachable_lambda_closured);
                        targetState.setFinalState(containsFinalState(nfsa, reachable_lambda_closured));
                        // The new state is final if any member is conditionally final, and takes
                        // its limits from the first member that has them.
                        int[] limits = getOccurrenceLimits(nfsa, reachable_lambda_closured);
                        targetState.setLimits(limits[0], limits[1]);
                        continuationList.AddLast(targetState);
                        MapUtils.Put(dirtyStates, reachable_lambda_closured, targetState);
                    }
                    dirty.addEdge(compiler, term, particle, targetState);

                }
            }
            // Provenance sets are only needed during construction and are cleared before
            // returning.
            for (int i = determinized.getNumberOfStates() - 1; i >= 0; i--) {
                ((DeterminizedState)determinized.getState(i)).setProvenance(null);
            }
            return determinized;
        }


        /// <summary>
        /// True when any state number in the set names a conditionally final state of the machine.
        /// </summary>
        private static bool containsFinalState(FiniteStateMachine machine, IntSet states) {
            var iterator = states.iterator();
            while (iterator.hasNext()) {
                int nextState = iterator.next();
                if (machine.getState(nextState).isConditionallyFinalState()) {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Returns min and max of the first state, in iteration order, whose minOccurs is not -1,
        /// or [-1, -1] when none has limits; any other counting states in the set are ignored.
        /// </summary>
        private static int[] getOccurrenceLimits(FiniteStateMachine machine, IntSet states) {
            var iterator = states.iterator();
            while (iterator.hasNext()) {
                int nextState = iterator.next();
                AutomatonState machineState = machine.getState(nextState);
                if (machineState.getMinOccurs() != -1) {
                    return [machineState.getMinOccurs(), machineState.getMaxOccurs()];
                }
            }
            return [-1, -1];
        }



		public Wildcard getOpenContentWildcard()
		{
			return openContentWildcard;
		}
		
		public bool isOpenContentInterleaved()
		{
			return openContentInterleaved;
		}


		/// <summary>
		/// Depth-first closure over lambda transitions that returns state numbers, and every input
		/// must be a nondeterministic state. A state is pushed only when add reports its number as
		/// new, so cycles such as the unbounded repeat loop end.
		/// </summary>
		private static IntSet lambdaClosure(IEnumerator<AutomatonState> T_iter) {
			var stateStack = new Stack<AutomatonState>();
			var lambdaClosure = new IntRangeSet();
			while (T_iter.MoveNext()) {
				var state = (NonDeterminizedState)T_iter.Current;
				lambdaClosure.add(state.stateNumber);
				stateStack.Push(state);
			}
            while (stateStack.Count != 0) {
				var lambdas = ((NonDeterminizedState)stateStack.Pop()).getLambdaTransitions();
                if (lambdas != null) {
                    foreach (var lambdaTransition in lambdas) {
                        if (lambdaClosure.add(lambdaTransition.stateNumber)) {
                            stateStack.Push(lambdaTransition);
                        }
                    }
                }
            }
			return lambdaClosure;
		}

        /// <summary>
        /// Writes the initial state number, then every state in ascending number order.
        /// </summary>
        public void serialize(SchemaModelSerializer serializer) {
            serializer.startElement("finiteStateMachine");
            serializer.emitAttribute("initialState", initialState.getStateNumber() + "");
            for (int i = 0; i < statesUsed; i++) {
                states[i].serialize(serializer);
            }
            serializer.endElement();
        }
    }
}
