using System;
using System.Collections.Generic;
using System.Linq;

using Saxon.Hej.type;
using Saxon.Hej.expr.sort;
using Saxon.Hej.trans;
using Saxon.Hej.tree.jiter;

namespace Saxon.Eej.ee.schema.fsa
{
	/**
  * An Edge represents a transition in the finite state machine
  */

	public class Edge : IEnumerable<Edge> {

		/**
		 * A term that identifies maximum permitted repetition of a repeating group
		 */

		public class MaxOccursTerm : Term {

			/// <summary>
			/// The private constructor limits this to the single shared instance, so identity
			/// comparison against it is reliable.
			/// </summary>
			private MaxOccursTerm() {}

			private static readonly MaxOccursTerm THE_INSTANCE = new MaxOccursTerm();

			public static MaxOccursTerm getInstance() {
				return THE_INSTANCE;
			}
		}

		/**
		 * A single instance of a particle for uses as the (unused) Particle component of a MaxOccursTransition
		 */

		public class MaxOccursParticle : ModelGroupParticle {
			/**
			 * Create a new ModelGroupParticle
			 */
			public MaxOccursParticle() : base(null, null) {}

			private static readonly MaxOccursParticle THE_INSTANCE = new MaxOccursParticle();

			public static MaxOccursParticle getInstance() {
				return THE_INSTANCE;
			}

			public override Term getTerm() {
				return Edge.MaxOccursTerm.getInstance();
			}

		}

		/// <summary>
		/// This is a separate instance from the one returned by getInstance, so comparing the two
		/// by reference does not succeed.
		/// </summary>
		public static readonly MaxOccursParticle MAX_OCCURS_PARTICLE = new MaxOccursParticle();

		/**
		 * The term (ElementDecl or Wildcard) labelling the edge
		 */

		private Term term;

		/**
		 * The particle (in the original content model) to which this occurrence of the term corresponds.
		 */

		private Particle particle;

		/**
		 * The state to which the transition takes the automaton
		 */

		private AutomatonState targetState;

		/**
		 * Set the target, that is the state to which this edge leads
		 *
		 * @param targetState the target state
		 */

		public void setTargetState(AutomatonState targetState) {
			this.targetState = targetState;
		}

		/**
		 * Get the target of this transition
		 *
		 * @return the target state
		 */

		public AutomatonState getTargetState() {
			return targetState;
		}

		/**
		 * Execute a transition following a successful match of a particular child element. This creates
		 * a new state, possibly incrementing a counter that limits the number of occurrences of this
		 * transition within the current level of the stack.
		 *
		 * @param previousState the state prior to making the transition
		 * @return the state after making the transition
		 */

		public State makeTransition(State previousState) {
			if (previousState is CountingState) {
				if (((CountingState)previousState).getUnderlyingState() == targetState) {
					return ((CountingState)previousState).incrementCounter();
				} else {
					((CountingState)previousState).testMinimumReached();
				}
			}
			if (targetState.requiresCounter()) {
				return new CountingState(targetState, 1);
			} else {
				return targetState;
			}
		}

		/**
		 * Set the term associated with this edge.
		 *
		 * @param term the Term (with respect to the formal definition, the type parameter)
		 */

		public void setTerm(Term term) {
			this.term = term;
		}

		/**
		 * Get the term associated with this edge
		 *
		 * @return the term
		 */

		public Term getTerm() {
			return term;
		}

		/**
		 * Set the particle associated with this edge
		 *
		 * @param particle  the particle from the content model that corresponds to this occurrence of the term
		 */

		public void setParticle(Particle particle) {
			this.particle = particle;
		}

		/**
		 * Get the particle associated with this edge
		 *
		 * @return the particle from the content model belonging to which this occurrence of the term belongs
		 */

		public Particle getParticle() {
			return particle;
		}

		/**
		 * Test whether this edge matches another edge
		 *
		 * @param de       the other Edge, typically an Edge of the derived content model
		 * @param compiler the Compiler, used to get the context and to output warnings
		 * @return null if the match succeeds; otherwise a message explaining why it fails
		 */

		public String matches(Edge de, SchemaCompiler compiler) {
			// Identical term objects need no further checks.
			if (term == de.term) {
				return null;
			}
			if ((term is ElementDecl) && (de.term is ElementDecl) &&
					((ElementDecl) term).getFingerprint() == ((ElementDecl) de.term).getFingerprint()) {
				// Overriding element declaration in derived type must be same name, subset of block,
				// and type must be derived

				ElementDecl @base = (ElementDecl) term; // this particle
				ElementDecl derived = (ElementDecl) de.term;
				SchemaType baseType = @base.getType();
				SchemaType derivedType = derived.getType();
				if (derived.isNillable() && !@base.isNillable()) {
					return "The element in the derived type is nillable but the corresponding element " +
							"in the base type is not";
				}
				if (@base.getFixedValue() != null) {
					if (derived.getFixedValue() == null) {
						return "The element in the base type has a fixed value, but the corresponding " +
								"element in derived type does not";
					} else if (!SimpleTypeComparison.getInstance().equal(
							derived.getFixedValue(), @base.getFixedValue())) {
						return "The element in the derived type has a different fixed value from the " +
								"corresponding element in the base type";
					}
				}
				bool derivationOK = true;
				string errorDetail = null;
				if (derivedType.isSimpleType()) {
					errorDetail = UserSimpleType.isTypeDerivationOK((SimpleType)derivedType, baseType, 0);
					derivationOK = errorDetail == null;
				} else {
					// Walks up the derived type's base chain; any step not by restriction, or
					// running out of base types, fails the check.
					while (!baseType.isSameType(derivedType)) {
						if (derivedType.getDerivationMethod() != SchemaType.DERIVATION_RESTRICTION) {
							derivationOK = false;
							break;
						}
						derivedType = derivedType.getBaseType(); // gets the base type for a UserComplexType
						if (derivedType == null) {
							derivationOK = false;
							break;
						}
					}
				}
				if (!derivationOK) {
					return "The type of the element in the restricted content model is not validly derived from the type of " +
							"the corresponding element in the base content model" + (errorDetail == null ? "" : ". " + errorDetail);
				}
				if (@base.getFixedValue() != null &&
						!SimpleTypeComparison.getInstance().equal(@base.getFixedValue(), derived.getFixedValue())) {
					return "The fixed value of the element in the base content model is not reflected in the corresponding " +
							"element of the restricted content model";
				}
				int uniqueCountInBase = 0;
				int keyCountInBase = 0;
				int keyrefCountInBase = 0;
				int uniqueCountInDerived = 0;
				int keyCountInDerived = 0;
				int keyrefCountInDerived = 0;
				foreach (IdentityConstraintReference baseRef  in
					 @base.getIdentityConstraints()) {
					IdentityConstraint ic = (IdentityConstraint)baseRef.getTarget();
					if (ic is Unique) {
						uniqueCountInBase++;
					} else if (ic is Key) {
						keyCountInBase++;
					} else if (ic is KeyRef) {
						keyrefCountInBase++;
					}
				}
				foreach (IdentityConstraintReference derivedRef  in
					 derived.getIdentityConstraints()) {
					IdentityConstraint ic = (IdentityConstraint)derivedRef.getTarget();
					if (ic is Unique) {
						uniqueCountInDerived++;
					} else if (ic is Key) {
						keyCountInDerived++;
					} else if (ic is KeyRef) {
						keyrefCountInDerived++;
					}
				}
				// Rules as of the 2005 version of the W3C spec (no longer in the 2009 version of 3C XML Schema 1.1)
				if (uniqueCountInBase > uniqueCountInDerived) {
					return "Element in base content model has a uniqueness constraint that is not present in the corresponding " +
							"element of the restricted content model";
				}
				if (keyCountInBase > keyCountInDerived) {
					return "Element in base content model has a key constraint that is not present in the corresponding " +
							"element of the restricted content model";
				}
				if (keyrefCountInBase > keyrefCountInDerived) {
					return "Element in base content model has a keyref constraint that is not present in the corresponding " +
							"element of the restricted content model";
				}
				// Saxon doesn't actually carry out checks here (the equivalent checks on integrity constraints
				// are done using IdentityConstraintChecker.check), so the Rule is inapplicable.
				if (uniqueCountInBase > 0 || keyCountInBase > 0 || keyrefCountInBase > 0) {
					// Currently we make no attempt to check these constraints.
					compiler.warning("Saxon is not able to verify that the identity constraints defined on element " +
							@base.getDisplayName() + " are compatible between the base type and the derived type",
							"SXSD1009", derived);
				}
				// A restricted edge may not reach an end state where the base edge reaches one
				// that cannot end the content.
				if (de.getTargetState().isFinalState() &&
						!getTargetState().isFinalState() &&
						!getTargetState().isConditionallyFinalState()) {
					return "Not final";
				}
				// Any block bit present in the base but missing in the derived element fails.
				if ((@base.getBlock() & ~derived.getBlock()) != 0) {
					return "The disallowed substitutions of the element in the restricted content model (@block) must be " +
							"a superset of those in the base content model"; // XSTS Test starN036
				}
				if (!@base.hasSameTypeTable(derived)) {
					return "The type table of the element in the restricted content model must be the same as " +
							"the type table of the element in the base content model";
				}
				return null;

			} else if (term is Wildcard && de.term is ElementDecl &&
					((Wildcard) term).matches(((ElementDecl) de.term).getTargetNamespace())) {
				String processContents = ((Wildcard)term).getProcessContents();
				PreparedSchema thesch = compiler.getPreparedSchema();
				// A skip wildcard accepts any element from its namespaces, so no further check is
				// made.
				if (processContents.Equals("skip")) {
					return null;

				} else if (processContents.Equals("strict")) {
					// Three cases
					// 1 element in derived type with no element declaration
					// 2 element in derived type with an element declaration whose type is not derived from the element in the globals,
					//   aka derivedFromGlobal
					// 3 element is serivedType with an element delcaration whose type IS derived from the element in the global

					// case 1 and 2
					ElementDecl global = (ElementDecl)thesch.getElementDecl(((ElementDecl)de.term).getComponentName());
					if (global == null) {
						// there is no element declaration in the base schema for this element. Dangerous!
						compiler.warning("There is no global element declaration named " + Err.wrap(
								( (ElementDecl)de.term ).getDisplayName()) + ", so the strict wildcard in the base type " +
								"can never be satisfied", "SXSD1003", (ElementDecl)de.term);
						// The problems for strict and lax wildcards below are reported as
						// warnings; the restriction is still accepted.
						return null;
					}

					// Check if derived from
					SchemaType globalType = global.getType();
					// Follows base types only through restriction steps, looking for the global
					// element's type.
					for (SchemaType dt = ((ElementDecl)de.term).getType(); dt != null; dt = dt.getBaseType()) {
						if (dt == globalType) {
							return null;
						}
						if (dt.getDerivationMethod() != SchemaType.DERIVATION_RESTRICTION) {
							break;
						}
					}
					compiler.warning("The type of the local element declaration named " +
							Err.wrap(((ElementDecl)de.term).getDisplayName()) + " is not derived by restriction from that of the global element with the" +
							" same name, so the strict wildcard in the base type can never be satisfied", "SXSD1011", (ElementDecl)de.term);
					return null;
				} else if (processContents.Equals("lax")) {
					// 1 Element in derived model with no element declaration
					// 2 Element in derived model with an element declaration
					// 2.1 Global in Base exists and is derived from
					// 2.2 Global in Base does not exist - may match

					// All OK for 1, 2.2, 2.1. Only 2 gets a warning
					ElementDecl global = (ElementDecl)thesch.getElementDecl(((ElementDecl)de.term).getComponentName());
					if (global == null) {
						return null;
					}

					// Check if derived from
					SchemaType globalType = global.getType();
					for (SchemaType dt = ((ElementDecl)de.term).getType(); dt != null; dt = dt.getBaseType()) {
						if (dt == globalType) {
							return null;
						}
						if (dt.getDerivationMethod() != SchemaType.DERIVATION_RESTRICTION) {
							break;
						}
					}
					compiler.warning("The type of the local element declaration named " +
							Err.wrap(((ElementDecl)de.term).getDisplayName()) + " is not derived by restriction from that of the global element with the" +
												" same name, so the lax wildcard in the base type can never be satisfied", "SXSD1011", (ElementDecl)de.term);
					return null;
				} else {
					return null;
				}
			} else if (term is Wildcard && de.term is Wildcard) {
				// Wildcard namespace constraints are stricter, name constraint same, processContents stricter
				if (!((Wildcard)de.term).isSubset((Wildcard)term, compiler.getNamePool())) {
					return "The xs:any wildcard in the restricted type allows namespaces that are not permitted " +
							"by the wildcard in the base type";
				}
				// A positive result means the base wildcard is stricter than the derived one,
				// which a restriction may not be.
				if (((Wildcard)term).compareStrength((Wildcard)de.term) > 0) {
					return "The xs:any wildcard in the restricted type has a processContents that is less strict " +
							"than the processContents in the base type";
				}
				// Saxon allows the restricted type to allow excluded namespaces -- they won't be matched anyway.

				return null;
			} else {
				return "No match";
			}
		}

		public IEnumerator<Edge> GetEnumerator() {
			return new MonoIterator<Edge>(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/**
		 * Output diagnostic representation of the edge as XML
		 *
		 * @param serializer supplies a numbering system for schema components
		 */

		public void serialize(SchemaModelSerializer serializer) {
			serializer.startElement("edge");
			serializer.emitAttribute("term", serializer.getId((SchemaComponent)term, false));
			serializer.emitAttribute("to", "" + targetState.getStateNumber());
			serializer.endElement();
		}
	}
}
