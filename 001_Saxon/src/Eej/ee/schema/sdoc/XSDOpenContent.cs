/*
 * Reads the mode of an xs:openContent element and its optional xs:any wildcard. The state tables
 * describe the allowed children for checkContentModel, and validate then ties the wildcard to the
 * mode.
 */
using Saxon.Hej.om;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema.sdoc
{
    public class XSDOpenContent : AnnotationParent
    {
        private ElementWildcard wildcard;
        private string mode = "interleave";

        /// <summary>
        /// State 0 is the start: an annotation moves to state 1 and xs:any moves to state 2. From
        /// state 1 only xs:any is allowed, and state 2 accepts nothing further, so the children are
        /// at most one annotation followed by at most one xs:any.
        /// </summary>
        private static readonly int[] state0terms = { StandardNames.XSD_ANNOTATION, StandardNames.XSD_ANY };
        private static readonly int[] state0targets = { 1, 2 };
        private static readonly int[] state1terms = { StandardNames.XSD_ANY };
        private static readonly int[] state1targets = { 2 };
        private static readonly int[] state2terms = { };
        private static readonly int[] state2targets = { };

        private static readonly int[][] stateTerms = { state0terms, state1terms, state2terms };
        private static readonly int[][] stateTargets = { state0targets, state1targets, state2targets };

        public XSDOpenContent() {}


        protected internal override void prepareAttributes()
        {
            AttributeMap atts = attributes();
            string[] permitted = { "id", "mode"};
            allowAttributes(atts, permitted);
            
            processId();

            // The mode is trimmed first, so surrounding whitespace is accepted; an invalid value
            // is reported and the default interleave is kept.
            string modeAtt = Whitespace.trim(atts.getValue(NamespaceUri.NULL, "mode"));
            if (modeAtt != null) {
                if (modeAtt.Equals("interleave") || modeAtt.Equals("suffix") || modeAtt.Equals("none")) {
                    mode = modeAtt;
                } else {
                    invalidAttributeValue("mode", modeAtt, "Must be 'interleave' or 'suffix' or 'none");
                }
            }
        }

        public override void validate(SchemaCompiler compiler)
        {
            checkContentModel(stateTerms, stateTargets, false);

            foreach (NodeInfo child in children()) {
                if (child.getFingerprint() == StandardNames.XSD_ANY) {
                    if ("none".Equals(mode)) {
                        error("When mode='none', the <xs:openContent> element must not have an <xs:any> child element");
                    } else {
                        wildcard = ((XSDAny) child).getElementWildcard();
                    }

                }
            }
            // After the error the mode is forced to none, so getMode agrees with
            // getElementWildcard returning null.
            if (wildcard == null && !"none".Equals(mode)) {
                error("Except when mode='none', the <xs:openContent> element must have an <xs:any> child element");
                mode = "none";
            }

        }

        /// <summary>
        /// Every state is accepting, so an empty element passes checkContentModel; a missing xs:any
        /// is caught in validate instead.
        /// </summary>
        protected internal override bool isFinalState(int state) {
            return state == 0 || state == 1 || state == 2;
        }

        public string getMode() {
            return mode;
        }

        public ElementWildcard getElementWildcard() {
            return wildcard;
        }

    }
}
