/*
 * Carries the compile-time description of the context item for the streaming-aware compiler.
 * Besides the base class's type and optionality, it records a posture, a strict-streamability
 * flag, an accumulator phase and the owning container. getContextItemPosture returns the posture
 * set by the four-argument constructor or one of the two setters. When none was set, it infers a
 * posture from the context-setting expression or, failing that, from the container. DEFAULT and
 * ABSENT are shared instances preset to striding.
 */
using Saxon.Eej.ee.stream;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.trans {

    public class ContextItemStaticInfoEE : ContextItemStaticInfo {

        /// <summary>
        /// Only the four-argument constructor and the two setters assign this; otherwise it stays
        /// default(Posture). getContextItemPosture reads that value as 'not set', so assigning the
        /// enum's zero member explicitly also falls back to inference.
        /// </summary>
        private Posture explicitPosture;  // default value if not explicitly declared
        private bool strictStreamabilityRules;
        public static readonly ContextItemStaticInfoEE DEFAULT;

        public static readonly ContextItemStaticInfoEE ABSENT;

        private AccumulatorFn.Phase accumulatorPhase = AccumulatorFn.Phase.UNSPECIFIED;

        /// <summary>
        /// ABSENT takes ErrorType as its item type and DEFAULT takes any item. Both pass true for
        /// maybeUndefined, which gives Optionality.IN_SCOPE, and both are fixed at striding.
        /// </summary>
        static ContextItemStaticInfoEE() {
            ABSENT = new ContextItemStaticInfoEE(ErrorType.getInstance(), true, Posture.STRIDING);
            DEFAULT = new ContextItemStaticInfoEE(AnyItemType.getInstance(), true, Posture.STRIDING);
        }

        private Actor container;


        public ContextItemStaticInfoEE(ItemType itemType)
                : base(itemType) {
        }

        public ContextItemStaticInfoEE(ItemType itemType, Optionality status)
                : base(itemType, status) {
        }

        public ContextItemStaticInfoEE(SequenceType type, Optionality status)
                : base(type, status) {
        }

        /// <summary>
        /// A true maybeUndefined maps to Optionality.IN_SCOPE and a false one to
        /// Optionality.ABSENT.
        /// </summary>
        public ContextItemStaticInfoEE(ItemType itemType, bool maybeUndefined, Posture contextItemPosture)
                : base(itemType, maybeUndefined ? Optionality.IN_SCOPE : Optionality.ABSENT) {
            explicitPosture = contextItemPosture;
        }

        private ContextItemStaticInfoEE(SequenceType sequenceType, Optionality status, bool parentless)
                : base(sequenceType, status, parentless) {
        }

        public override void setContextPostureStriding() {
            explicitPosture = Posture.STRIDING;
        }

        public override void setContextPostureGrounded() {
            explicitPosture = Posture.GROUNDED;
        }

        public Actor getContainer() {
            return container;
        }

        public void setContainer(Actor container) {
            this.container = container;
        }

        public Posture getContextItemPosture() {
            // With no explicit posture, the posture of the expression that sets the context item
            // takes priority over anything the container suggests.
            if (explicitPosture == default(Posture)) {
                Expression contextSettingExpression = getContextSettingExpression();
                if (contextSettingExpression != null) {
                    return Streamability.getPosture(contextSettingExpression);
                }
                Actor container = getContainer();
                if (container is Saxon.Hej.expr.instruct.AttributeSet) {
                    // An attribute set that is not declared streamable gets ROAMING, as does any
                    // container that is not an attribute set, or no container at all.
                    if (!((Saxon.Hej.expr.instruct.AttributeSet)container).isDeclaredStreamable()) {
                        return Posture.ROAMING;
                    }
                    // The context item posture can't be inferred from the contents of an
                    // [xsl:]use-attribute-sets attribute, so we simply assume that
                    // we can't use a grounded context item.
                    return Posture.STRIDING;
                }
                return Posture.ROAMING;
            } else {
                return explicitPosture;
            }
        }

        public override bool isStrictStreamabilityRules() {
            return strictStreamabilityRules;
        }

        public void setStrictStreamabilityRules(bool strictStreamabilityRules) {
            this.strictStreamabilityRules = strictStreamabilityRules;
        }

        public void setAccumulatorPhase(AccumulatorFn.Phase phase) {
            accumulatorPhase = phase;
        }

        public AccumulatorFn.Phase getAccumulatorPhase() {
            return accumulatorPhase;
        }
    }
}
