/*
 * Reads the optional mixed flag of an xs:complexContent element and checks that its children form
 * an optional annotation followed by exactly one restriction or extension, using a three-state
 * table that checkContentModel walks.
 */
using Saxon.Ejava.util;
using Saxon.Hej.om;
using Saxon.Hej.pattern.nodetest;
using Saxon.Hej.type;



namespace Saxon.Eej.ee.schema.sdoc
{
    /**
    * This class represents an xs:complexContent element in the schema
    */
    public class XSDComplexContent : SchemaElement
    {
        /// <summary>
        /// Stays empty when the attribute is absent, so callers can tell an unset mixed flag apart
        /// from an explicit false.
        /// </summary>
        private Optional<bool> mixed = Optional<bool>.empty();

        public XSDComplexContent()
        {
        }

        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] attNames = new string[]
                    {"id", "mixed"};
            allowAttributes(atts, attNames);
            processId();

            string mixedAtt = atts.getValue(NamespaceUri.NULL, "mixed");
            if (mixedAtt != null)
            {
                mixed = Optional<bool>.of(parseBooleanAttribute("mixed", mixedAtt));
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);
        }

        /// <summary>
        /// Only state 1 is accepting, so ending with no children or just an annotation (states 0
        /// and 2) leaves the content model incomplete.
        /// </summary>
        protected internal override bool isFinalState(int state)
        {
            return state == 1;
        }

        public Optional<bool> getMixedAttribute()
        {
            return mixed;
        }

        /// <summary>
        /// State 0 moves to 1 on restriction or extension, or to 2 on annotation; state 2 then
        /// requires restriction or extension. For example, annotation then extension goes 0 to 2 to
        /// 1. State 1 has no transitions, so a second derivation child is rejected.
        /// </summary>
        private static readonly int[] state0terms = new int[] {StandardNames.XS_RESTRICTION, StandardNames.XS_EXTENSION, StandardNames.XS_ANNOTATION};
        private static readonly int[] state0targets = new int[] { 1, 1, 2};
        private static readonly int[] state1terms = new int[] {};
        private static readonly int[] state1targets = new int[] {};
        private static readonly int[] state2terms = new int[] {StandardNames.XS_RESTRICTION, StandardNames.XS_EXTENSION};
        private static readonly int[] state2targets = new int[] { 1, 1};
        private static readonly int[][] stateTerms = new int[][] { state0terms, state1terms, state2terms};
        private static readonly int[][] stateTargets = new int[][] { state0targets, state1targets, state2targets};
    }
}
