/*
 * Supplies the declarations for fn:xsd-validator: the allowed options with their types and
 * defaults, and the record and function types its result uses. call proceeds only when the
 * configuration is licensed for schema validation. It then obtains the validator function from the
 * configuration for the same details and arity, gives it this function's retained static context,
 * and passes the call straight through.
 */
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;

namespace Saxon.Eej.functions.qt4
{
    /// <summary>This is a dummy implementation of XsdValidator to support compilation of code under XPath 4.0. It is
    ///     replaced at run-time.</summary>
    public class XsdValidator : SystemFunction
    {
        /// <summary>Create the definition of the $options parameter for this function</summary>
        /// <returns>the Option Parameter</returns>
        public static OptionsParameter makeOptionsParameter()
        {
            // Most options are declared with a default value, such as use-imported-schema (true)
            // and use-xsi-schema-location (false). validation-mode and type are declared without
            // one.
            var op = new OptionsParameter(40);
            op.addAllowedOption("use-imported-schema", SequenceType
                .SINGLE_BOOLEAN, BooleanValue.TRUE);
            op.addAllowedOption("schema", SequenceType.NODE_SEQUENCE, EmptySequence.INSTANCE);
            op.addAllowedOption("target-namespace", SequenceType.ANY_URI_SEQUENCE, EmptySequence.INSTANCE);
            op.addAllowedOption("schema-location", SequenceType.ANY_URI_SEQUENCE, EmptySequence.INSTANCE);
            op.addAllowedOption("use-xsi-schema-location", SequenceType
                .SINGLE_BOOLEAN, BooleanValue.FALSE);
            op.addAllowedOption("xsd-version", SequenceType
                .OPTIONAL_DECIMAL, EmptySequence.INSTANCE);
            op.addAllowedOption("validation-mode", SequenceType.SINGLE_STRING);
            op.addAllowedOption("type", SequenceType.SINGLE_QNAME);
            op.addAllowedOption("return-typed-node", SequenceType
                .SINGLE_BOOLEAN, BooleanValue.TRUE);
            op.addAllowedOption("return-error-details", SequenceType.SINGLE_BOOLEAN, BooleanValue.TRUE);
            return op;
        }

        /// <summary>Create a small List out of some strings</summary>
        /// <param name="strings">the strings</param>
        /// <returns>the list of strings</returns>
        private static IList<string> listOfStrings(params string[] strings)
        {
            // Used by the static field initializers below to build the record type's name lists.
            return strings.ToList();
        }

        /// <summary>Create a small List out of some SequenceTypes</summary>
        /// <param name="types">the sequence types</param>
        /// <returns>the list of sequence types</returns>
        private static IList<SequenceType> listOfSequenceTypes(params SequenceType[] types)
        {
            return types.ToList();
        }

        /// <exception cref="XPathException"/>
        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            Configuration config = context.getConfiguration();
            // Without the license the call fails with an XPathException and no validation is
            // attempted.
            if (config.isLicensedFeature(Configuration.LicenseFeature.SCHEMA_VALIDATION))
            {
                SystemFunction validator = config.getXsdValidatorFunction(getDetails(), getArity());
                // The fetched validator is given this function's retained static context before it
                // is called.
                validator.setRetainedStaticContext(getRetainedStaticContext());
                return validator.call(context, arguments);
            }

            throw new XPathException("fn:xsd-validator requires Saxon-EE");
        }

        /// <summary>
        /// Shape listing the three result keys in the same order as the fields of
        /// validateReturnType.
        /// </summary>
        protected internal static readonly Shape validateResult =
            new Shape(new UnicodeString[]{new Twine8("is-valid"), new Twine8("typed-node"), new Twine8("error-details")});

        /// <summary>
        /// Record with is-valid (one boolean), typed-node (one node) and error-details (zero or
        /// more maps). The third list names typed-node and error-details again, and the final
        /// argument is false.
        /// </summary>
        public static RecordType validateReturnType = new RecordType(listOfStrings("is-valid", "typed-node", "error-details"),
            listOfSequenceTypes(SequenceType.SINGLE_BOOLEAN,
                SequenceType.SINGLE_NODE,
                SequenceType.zeroOrMore(MapType.ANY_MAP_TYPE)), listOfStrings("typed-node", "error-details"), false);

        /// <summary>
        /// Function type built from two sequence types. The first is an optional node that is a
        /// document node containing an element, an element, or an attribute. The second is exactly
        /// one validateReturnType record.
        /// </summary>
        public static readonly SpecificFunctionType RETURN_TYPE = new SpecificFunctionType(new SequenceType[]{SequenceType.optional(ChoiceItemType.of(new ItemType[]{new DocumentNodeType(NodeKindType.ELEMENT), NodeKindType.ELEMENT, NodeKindType.ATTRIBUTE})), SequenceType.one(validateReturnType)});
    }
}
