using System;

using Saxon.Hej.style;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.@event;
using Saxon.Hej.trace;
using Saxon.Ejava.lang;
using Saxon.Hej.type;

namespace Saxon.Api
{
    /**
     * Indicates how whitespace text nodes are to be treated when loading a source document,
     * typically specified within the {@link Configuration} for loading source documents using the XSLT
     * {@code strip-space} and {@code preserve-space} declarations appropriate to that stylesheet
     * (if any).
     *
     * <p>Note that the enumeration values are no longer used (since Saxon 10), since
     * whitespace policies are now represented by calls on the underlying implementation.</p>
     *
     * <p>Note: when whitespace stripping is applied by a stylesheet, it is done using standard XSLT 3.0
     * rules: specifically, a single space character is stripped if the elements and all their ancestors
     * up to the root of the document are either specified using {@code strip-space}, and not specified
     * using {@code preserve-space}. This applies even if the whitespace text node was specified using
     * a character reference such as {@code &amp;#x9;}: Saxon does not distinguish this from the corresponding
     * literal text. The behaviour of XSLT 1.0 and 2.0 stylesheets, where stripping behaves slightly differently,
     * is applied when processing those stylesheets with a 3.0 processor: Saxon tracks the version attribute
     * on each stylesheet module in the logical package, and applies the XSLT 3.0 rules only if none of the
     * modules are earlier than version 3.0.</p>
     */

    
    [Serializable]
    public class WhitespacePolicy
    {
        /// <summary>
        /// These values are the codes returned by Ordinal(). StripperRule_NONE marks a policy
        /// defined entirely by its stripping rule.
        /// </summary>
        private const int StripperRule_NEVER_STRIP = 0;
        private const int StripperRule_IGNORABLE = 1;
        private const int StripperRule_ALWAYS_STRIP = 2;
        private const int StripperRule_UNSPECIFIED = 3;
        private const int StripperRule_NONE = 4;
    
        public static WhitespacePolicy StripAll = new WhitespacePolicy(StripperRule_ALWAYS_STRIP,
            AllElementsSpaceStrippingRule.INSTANCE);
        public static WhitespacePolicy StripIgnorable = new WhitespacePolicy(StripperRule_IGNORABLE,
            IgnorableSpaceStrippingRule.INSTANCE);
        public static WhitespacePolicy PreserveAll = new WhitespacePolicy(StripperRule_NEVER_STRIP,
            NoElementsSpaceStrippingRule.INSTANCE);
        /// <summary>
        /// This policy has a null Implementation, so callers must not assume a rule is present.
        /// </summary>
        public static WhitespacePolicy Unspecified = new WhitespacePolicy(StripperRule_UNSPECIFIED, null);

        private int policy;

        private WhitespacePolicy(int policy, SpaceStrippingRule stripperRules) {
            this.policy = policy;
            this.stripperRules = stripperRules;
        }

        /// <summary>
        /// Declared after the constructor that assigns it. The initializer runs before the
        /// constructor body, so the assignment there is not overwritten.
        /// </summary>
        private SpaceStrippingRule stripperRules = null;
        /// <summary>
        ///         Construct a whitespace policy by making reference to a package (prepared stylesheet).
        ///     </summary>
        ///     <param name="pack">the XSLT package or stylesheet (earlier than 3.0)</param>
        public WhitespacePolicy(XsltPackage pack) {
            policy = StripperRule_NONE;
            // Uses the strip-space and preserve-space rules of the prepared package, not a fixed
            // rule.
            stripperRules = pack.getUnderlyingPreparedPackage().getStripperRules();
        }

        internal WhitespacePolicy(StylesheetPackage pack) {
            policy = StripperRule_NONE;
            stripperRules = pack.getStripperRules();
        }

        internal int Ordinal() {
            return policy;
        }
        /// <summary>
        /// elementTest returns true for elements whose whitespace is to be preserved. Any element
        /// for which it returns false has its whitespace-only text stripped.
        /// </summary>
        public static WhitespacePolicy MakeCustomPolicy(Predicate<QName> elementTest) {
            SpaceStrippingRule rule = new CustomSpaceStrippingRule(elementTest);
            return new WhitespacePolicy(StripperRule_NONE, rule);
        }
        public SpaceStrippingRule Implementation => stripperRules;
    }
    
    internal class CustomSpaceStrippingRule : SpaceStrippingRule {
        
        private readonly Predicate<QName> preserveTest;
        
        public CustomSpaceStrippingRule(Predicate<QName> preserveTest) {
            this.preserveTest = preserveTest;
        }
        
        public int isSpacePreserving(NodeName nodeName, SchemaType schemaType) {
            // A false result maps to 1 and a true result maps to 2. These are the codes the
            // underlying Stripper interprets, so they must not be swapped.
            if (!preserveTest(new QName(nodeName.getStructuredQName()))) {
                return 1;
            } else {
                return 2;
            }
        }
        
        public ProxyReceiver makeStripper(Receiver next) {
            return new Stripper( this, next );
        }
        
        public void export(ExpressionPresenter presenter) {
            // A custom predicate cannot be serialized, so exporting a compiled package that uses
            // this rule fails.
            throw new UnsupportedOperationException();
        }
    }
}
