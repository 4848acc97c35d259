/*
 * Provides the abstract base for schema particles: a term together with minOccurs and maxOccurs
 * bounds, plus a vulnerable flag. Both bounds default to 1, and UNBOUNDED (-1) stands for an
 * unlimited maxOccurs. Subclasses supply the term and the model-specific operations: fixup,
 * validate, compile, element lookup and serialization. computeParticleCardinality maps a pair of
 * bounds to a StaticProperty cardinality code. getComponentAsFunction exposes the particle through
 * string-keyed lookup and passes the "term" key on to the term's own accessor function.
 */
using Saxon.Ejava.io;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema {
    using StaticProperty = Saxon.Hej.expr.StaticProperty;
    using BigInteger = Saxon.Ejava.math.BigInteger;
    using FunctionItem = Saxon.Hej.om.FunctionItem;
    using SimpleUnaryFunction = Saxon.Hej.functions.SimpleUnaryFunction;
    using BuiltInAtomicType = Saxon.Hej.type.BuiltInAtomicType;
    using Schema = Saxon.Hej.type.Schema;
    using SchemaComponent = Saxon.Hej.type.SchemaComponent;
    using SchemaType = Saxon.Hej.type.SchemaType;
    using Int64Value = Saxon.Hej.value.Int64Value;
    using NumericValue = Saxon.Hej.value.NumericValue;
    using StringValue = Saxon.Hej.value.StringValue;
    using Saxon.Hej.value;
    using EmptySequence = Saxon.Hej.value.EmptySequence;


    using Latin1 = Saxon.Hej.str.Latin1;
    using UnicodeString = Saxon.Hej.str.UnicodeString;
    using Ref = Saxon.Ejava.lang.Ref;
    using IntHashSet = Saxon.Hej.z.IntHashSet;
    /**
     * A Compiled Particle in a Schema, as defined by http://www.w3.org/TR/xmlschema-1/#cParticle_Schema_Component:
     * Generally, a term with cardinality.
     */

    public abstract class Particle : SimpleComponentReference, UserSchemaComponent, SchemaComponent {
        private static readonly StringValue SV_PARTICLE = new StringValue(Latin1.of("Particle"));
        private static readonly StringValue SV_UNBOUNDED = new StringValue(Latin1.of("unbounded"));

        /// <summary>
        /// A negative maxOccurs other than this value is not recognised by
        /// computeParticleCardinality or the accessor function.
        /// </summary>
        public const int UNBOUNDED = -1;
        private int maxOccurs = 1;
        private int minOccurs = 1;
        /// <summary>
        /// Only stored and read back here; subclasses may set it through
        /// markVulnerableSubParticles.
        /// </summary>
        private bool vulnerable = false;

        /**
         * Get the schema component referenced by this particle
         *
         * @return the schema component referenced by this particle
         */

        //@NotNull 
        public abstract Term getTerm();

        public abstract bool containsElementWildcard();

        public abstract void gatherAllPermittedElements(Schema schema, IntHashSet result, bool ignoreWildcards);

        public abstract int getElementParticleCardinality(int elementName, Schema schema);

        public abstract bool isEmptiable();

        /*@Nullable*/
        public abstract SchemaType getElementParticleType(int fingerprint, Schema schema);

        public abstract override bool fixup(SchemaCompiler compiler);

        public abstract override bool validate(SchemaCompiler compiler);

        public abstract void compile(SchemaCompiler compiler);

        public abstract bool isPointless(/*@Nullable*/ ModelGroup container);

        public abstract void serializeParticle(/*@NotNull*/ SchemaModelSerializer serializer);

        public int getMaxOccurs() {
            return maxOccurs;
        }

        public int getMinOccurs() {
            return minOccurs;
        }

        /// <summary>
        /// No range check is made, so callers must pass UNBOUNDED or a non-negative count.
        /// </summary>
        public void setMaxOccurs(int maxOccurs) {
            this.maxOccurs = maxOccurs;
        }

        public void setMinOccurs(int minOccurs) {
            this.minOccurs = minOccurs;
        }

        public void setVulnerable(bool vulnerable) {
            this.vulnerable = vulnerable;
        }

        /// <summary>
        /// The default does nothing; subclasses can override it to flag their children.
        /// </summary>
        public virtual void markVulnerableSubParticles() { }

        public bool isVulnerable() {
            return this.vulnerable;
        }

        /// <summary>
        /// Checks the upper bound first. For example, min 0 and max UNBOUNDED give
        /// ALLOWS_ZERO_OR_MORE, and min 1 and max 3 give ALLOWS_ONE_OR_MORE.
        /// </summary>
        public static int computeParticleCardinality(int minOccurs, int maxOccurs) {
            if (maxOccurs == UNBOUNDED || maxOccurs > 1) {
                // Only a minOccurs of exactly 1 gives one-or-more; every other minOccurs value
                // gives zero-or-more.
                if (minOccurs == 1) {
                    return StaticProperty.ALLOWS_ONE_OR_MORE;
                } else {
                    return StaticProperty.ALLOWS_ZERO_OR_MORE;
                }
            }
            // For example, min 0 and max 1 give ALLOWS_ZERO_OR_ONE, and min 1 and max 1 give
            // EXACTLY_ONE.
            if (maxOccurs == 1) {
                if (minOccurs == 0) {
                    return StaticProperty.ALLOWS_ZERO_OR_ONE;
                } else {
                    return StaticProperty.EXACTLY_ONE;
                }
            }
            // Reached when maxOccurs is 0, or negative but not UNBOUNDED. No cardinality bits are
            // set in this case.
            return 0;
        }

        public override FunctionItem getComponentAsFunction() {

            // The lambda returns this captured reference under the "implementation" key.
            Particle thisParticle = this;
            return accessorFunction((arg) => {
                string key = arg.head().getStringValue();

                switch (key) {
                    case "class":
                        return SV_PARTICLE;
                    case "implementation":
                        return new ObjectValue<Particle>(thisParticle);
                    case "min occurs":
                        return new Int64Value(getMinOccurs(), BuiltInAtomicType.NON_NEGATIVE_INTEGER, false);
                    case "max occurs":
                        // UNBOUNDED (-1) fails this test and is reported as the string "unbounded"
                        // instead of an integer.
                        return getMaxOccurs() >= 0
                                ? new Int64Value(getMaxOccurs(), BuiltInAtomicType.NON_NEGATIVE_INTEGER, false)
                                : SV_UNBOUNDED;
                    case "term":
                        // Returns the term's own accessor function, not a value, so a caller can
                        // chain lookups into the term's properties.
                        return ((SchemaComponent)getTerm()).getComponentAsFunction();
                    default:
                        return EmptySequence.INSTANCE;
                }
            });
        }
    }
}
