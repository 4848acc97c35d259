using Saxon.Ejava.io;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema {
    using Configuration = Saxon.Hej.Configuration;
    using Sequence = Saxon.Hej.om.Sequence;
    using StringCollator = Saxon.Hej.lib.StringCollator;
    using ValidationFailure = Saxon.Hej.type.ValidationFailure;
    using XPathContext = Saxon.Hej.expr.XPathContext;
    using SimpleTypeComparison = Saxon.Hej.expr.sort.SimpleTypeComparison;
    using BooleanValue = Saxon.Hej.value.BooleanValue;
    using EmptySequence = Saxon.Hej.value.EmptySequence;
    using Saxon.Hej.value;
    using StringValue = Saxon.Hej.value.StringValue;
    using FunctionItem = Saxon.Hej.om.FunctionItem;
    using SimpleUnaryFunction = Saxon.Hej.functions.SimpleUnaryFunction;
    using AtomicIterator = Saxon.Hej.om.AtomicIterator;
    using SchemaException = Saxon.Hej.type.SchemaException;
    using SimpleType = Saxon.Hej.type.SimpleType;
    using AtomicValue = Saxon.Hej.value.AtomicValue;
    using Latin1 = Saxon.Hej.str.Latin1;
    using StringView = Saxon.Hej.str.StringView;
    using UnicodeString = Saxon.Hej.str.UnicodeString;
    using RegularExpression = Saxon.Hej.regex.RegularExpression;
    using UncheckedXPathException = Saxon.Hej.trans.UncheckedXPathException;
    using XPathException = Saxon.Hej.trans.XPathException;
    using IList = System.Collections.Generic.IList<string>;
    /**
     * Schema Component representing a pattern facet in a Simple Type Declaration in the schema.
     *
     * <p>This is a schema component that has no XPath API. It can be inspected only by using the
     * method {@link SchemaType#getFacetList()} to retrieve the {@link Facet} objects making up
     * the facet list of a type, which in turn can be decomposed using a call on
     * {@link Facet#getFacetAsFunctionItem()} to get a function that allows the components of the facet
     * to be inspected using a string-keyed lookup. The names of the components that will be
     * found in this way and the meaning of the resulting value are defined in the class
     * {@link SchemaStructure}.</p>
     */

    public class PatternFacet : Facet {
        private readonly Configuration config;
        private string flags = "";
        private UnicodeString requiredValue;
        private RegularExpression regex;
        private bool noMerge = false;

        public PatternFacet(Configuration config) : base() {
            this.config = config;
        }

        /*@Override*/
        public override string getName() {
            return "pattern";
        }

        /*@Override*/
        public override UnicodeString getValue() {
            return requiredValue;
        }

        public RegularExpression getRegularExpression() {
            return regex;
        }

        public void setValue(string value) {
            // The value is stored tidied; it is not compiled until compile is called, so regex
            // stays null before then.
            requiredValue = StringView.of(value).tidy();
        }

        public void setFlags(string flags) {
            this.flags = flags;
        }

        public string getFlags() {
            return flags;
        }

        public void compile(IList warnings) {
            try {
                // The regex dialect follows the configured XSD version: 11 selects XSD 1.1 syntax,
                // anything else 1.0.
                string xsdVersion = (config.getXsdVersion() == 11 ? "XSD11" : "XSD10");
                regex = config.compileRegularExpression(requiredValue, flags, xsdVersion, warnings);
            } catch (XPathException err) {
                // Regex syntax errors are rethrown as schema errors carrying the same message.
                throw new SchemaException(err.Message);
            }
        }

        public void setDoNotMerge(bool dont) {
            noMerge = dont;
        }

        public bool isDoNotMerge() {
            return noMerge;
        }

        /**
         * Add a branch to the pattern
         *
         * @param pat the pattern to be added.
         */

        public void addBranch(UnicodeString pat) {
            try {
                // Both patterns are parenthesised before joining so the alternation cannot bind
                // into either side. For example "a|b" and "c" become "(a|b)|(c)".
                setValue("(" + getValue() + ")|(" + pat + ")");
                compile(null);
            } catch (SchemaException e) {
                // A branch that fails to compile is treated as an internal error, not a schema
                // error.
                throw new AssertionError(e);
            }
        }

        /*@Override*/
        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler) {
            // no check required
        }

        /*@Override*/
        public override bool testAtomicValue(AtomicValue value) {
            // Matching is against the canonical lexical form, not the original text, so a pattern
            // must accept the canonical spelling of the value. compile must have run first.
            return regex.matches(value.getCanonicalLexicalRepresentation());
        }

        /*@Override*/
        public override FunctionItem getFacetAsFunctionItem() {
            PatternFacet facet = this;
            return SchemaStructure.accessorFunction((arg) => {
                string key = arg.head().getStringValue();
                switch (key) {
                    case "class":
                        return new StringValue(getName());
                    case "implementation":
                        return new ObjectValue<PatternFacet>(facet);
                    case "value":
                        // Flags and the fixed property are not exposed through this accessor.
                        return new StringValue(requiredValue);
                    default:
                        return EmptySequence.INSTANCE;
                }
            });
        }
    }
}
