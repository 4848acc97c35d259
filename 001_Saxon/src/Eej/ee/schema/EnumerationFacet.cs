using Saxon.Ejava.lang;
using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.schema
{
    /// <summary>
    /// A facet containing a string representing one value in a range of permitted values.
    /// </summary>
    public class EnumerationFacet : Facet
    {
        /// <summary>
        /// Whitespace-tidied lexical form as written in the schema.
        /// </summary>
        private UnicodeString value;
        /// <summary>
        /// Cached on first conversion; later calls return it even if a different type is passed.
        /// </summary>
        private AtomicSequence typedValue;
        internal NamespaceResolver namespaceContext;

        public override string getName()
        {
            return "enumeration";
        }

        public override UnicodeString getValue()
        {
            return value;
        }

        public NamespaceResolver getNamespaceContext()
        {
            return namespaceContext;
        }

        public void setValue(string value)
        {
            // tidy() is a memory optimisation only; the characters of the value are kept as given.
            this.value = StringView.of(value).tidy();
        }

        /// <summary>
        /// Get the value of the enumeration facet as an atomic value
        /// </summary>
        /// <param name="type">the local atomic type to which the value should be converted (the "base" type)</param>
        /// <param name="rules">the conversion rules</param>
        /// <returns>the value of the enumeration facet as an atomic value</returns>
        /// <exception cref="SchemaException"> if the value cannot be validated against the base type</exception>
        public AtomicSequence getTypedValue(SimpleType type, ConversionRules rules)
        {
            if (typedValue != null)
            {
                return typedValue;
            }
            try
            {
                // namespaceContext is required for QName or NOTATION values, whose prefixes must
                // be resolved.
                typedValue = type.getTypedValue(getValue(), namespaceContext, rules);
                return typedValue;
            }
            catch (XPathException e)
            {
                throw new SchemaException(e);
            }
        }

        public override void checkFacetRestriction(UserSimpleType type, SimpleType @base,
                                                   SchemaCompiler compiler)
        {
            var rules = type.getConfiguration().getConversionRules();
            if (@base is UserAtomicType)
            {
                // For user atomic bases, the conversion alone is the check; a failure is raised as
                // SchemaException.
                getTypedValue(@base, rules);
            }
            else
            {
                // A namespace-sensitive value cannot be checked without prefix bindings, so this
                // fails up front rather than raising a null dereference later.
                if (namespaceContext == null && @base.isNamespaceSensitive())
                {
                    throw new SchemaException("No namespace context available for checking enumeration QName");
                }
                var failure = @base.validateContent(getValue(), namespaceContext, rules);
                if (failure != null)
                {
                    throw new SchemaException("Enumeration value " + Err.wrap(value) +
                                              " is not permitted by the base type " +
                                              @base.getDescription() + ": " + failure.getMessage());
                }
                // NOTATION values must also name a notation declared in the schema, not merely be
                // lexically valid QNames.
                if (@base == BuiltInAtomicType.NOTATION)
                {
                    try
                    {
                        // validateContent has already accepted the lexical QName, so a
                        // QNameException here is treated as impossible.
                        var parts = NameChecker.getQNameParts(Whitespace.trim(getValue().ToString()));
                        var uri = namespaceContext.getURIForPrefix(parts[0], true);
                        if (!compiler.getPreparedSchema().isDeclaredNotation(uri, parts[1]))
                        {
                            throw new SchemaException("Enumeration value " + Err.wrap(value) +
                                                      " is not declared in the schema as an xs:notation value");
                        }
                    }
                    catch (QNameException e)
                    {
                        throw new AssertionError(e);
                    }
                }
            }
        }

        /// <summary>
        /// Supply a namespace context to be used while evaluating the value of the facet
        /// </summary>
        /// <param name="map">the namespace context</param>
        public void setNamespaceContext(NamespaceResolver map)
        {
            namespaceContext = map;
        }

        /// <summary>
        /// Enumeration matching is done through EnumerationFacetSet, which holds all values
        /// together.
        /// </summary>
        public override bool testAtomicValue(AtomicValue value)
        {
            // unused for now; this facet is handled specially because there may be many values
            return true;
        }

        public override FunctionItem getFacetAsFunctionItem()
        {
            throw new UnsupportedOperationException();
        }
    }
}
