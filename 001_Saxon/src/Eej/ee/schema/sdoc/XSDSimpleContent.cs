/*
 * Represents an xs:simpleContent element while a schema document is compiled. prepareAttributes
 * accepts only an id attribute, and validate passes the child sequence to checkContentModel with
 * two state tables that pair each state's allowed element names with the state each one leads to.
 * From state 0, an annotation leads to state 2, and an extension or restriction leads to state 1.
 * State 2 allows only extension or restriction, and state 1 allows nothing more.
 */
using Saxon.Hej.tree.linked;
using Saxon.Hej.om;
using Saxon.Hej.value;
using System;
using Saxon.Hej.type;
using Saxon.Hej.trans;
namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDSimpleContent : SchemaElement
    {

        public XSDSimpleContent()
        {
        }


        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            String[] permitted = {"id"};
            allowAttributes(atts, permitted);

            processId();
        }


        public override void validate(SchemaCompiler compiler)
        {
            // Content model: (annotation?, (restriction | extension))
            checkContentModel(stateTerms, stateTargets, false);
        }

        protected internal override bool isFinalState(int state)
        {
            // Only state 1 is an end state, so exactly one extension or restriction child is
            // required.
            return state == 1;
        }

        private static readonly int[] state0terms = { StandardNames.XS_EXTENSION, StandardNames.XS_RESTRICTION, StandardNames.XS_ANNOTATION };
        private static readonly int[] state0targets = { 1, 1, 2 };
        private static readonly int[] state1terms = { };
        private static readonly int[] state1targets = { };
        private static readonly int[] state2terms = { StandardNames.XS_EXTENSION, StandardNames.XS_RESTRICTION };
        private static readonly int[] state2targets = { 1, 1 };
        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets };

    }
}
