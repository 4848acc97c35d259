using System;
using System.Collections.Generic;
using Saxon.Ejava.lang;
using Numeric = Saxon.Ejava.lang.Long;

using Saxon.Hej.expr;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.regex;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.tree.iter;
using Saxon.Hej.type;
using Saxon.Hej.value;

using Err=Saxon.Hej.trans.Err;
using Whitespace=Saxon.Hej.value.Whitespace;

using Saxon.Eej.config;

namespace Saxon.Eej.ee.schema
{

    /**
     * A UserListType represents a user-defined list type.
     */

    public class UserListType : UserSimpleType, ListType
    {
        /**
         * Factory used to split the string value of a list into its items
         */

        System.Func<UnicodeString, AtomicIterator> tokenizerFactory = (a) => new Whitespace.Tokenizer(a);

        /// <summary>
        /// Resolved lazily through getItemType; the target is cast to SimpleType, and resolution
        /// may throw MissingComponentException.
        /// </summary>
        private TypeReference itemType;    // schema object is SimpleType

        /**
         * Create a list type
         *
         * @param config the Saxon Configuration object
         */
        public UserListType(EnterpriseConfiguration config)
        {
            setConfiguration(config);
        }

        /// <summary>
        /// A list type is never atomic, even when its item type is atomic.
        /// </summary>
        public override /*@NotNull*/ bool isAtomicType()
        {
            return false;
        }

        public override bool isIdType()
        {
            // A list counts as an ID or IDREF type exactly when its item type does.
            return getItemType().isIdType();
        }

        public override bool isIdRefType()
        {
            return getItemType().isIdRefType();
        }

        /**
         * Ask whether this type is a built-in type or a user-defined type
         *
         * @return true if this is a built-in type
         */

        public override bool isBuiltInType()
        {
            return false;
        }

        public override bool isListType()
        {
            return true;
        }

        /**
         * Add inherited length-related facets. A list needs an implicit minLength=1 unless overridden.
         * Called before the facets are compiled
         *
         * @param localFacets the list of facets explicitly defined on this type
         */

        protected internal override IList<Facet> addInheritedFacets(IList<Facet> localFacets)
        {
            // Inherited facets come first, so a length or minLength facet set on a base type also
            // suppresses the implicit minLength.
            localFacets = base.addInheritedFacets(localFacets);
            foreach (var f in localFacets)
            {
                if (f is LengthFacet || f is MinLengthFacet)
                {
                    return localFacets;
                }
            }
            // The search follows the base chain upward; the implicit minLength=1 is added only
            // when a built-in list type is found somewhere in that chain.
            SchemaType st = this;
            while (st != null)
            {
                st = st.getBaseType();
                if (st is BuiltInListType)
                {
                    // we've reached the base of the inheritance tree
                    localFacets = new List<Facet>(localFacets);
                    MinLengthFacet mlf = new MinLengthFacet();
                    mlf.setNumericValue(1);
                    localFacets.Add(mlf);
                    break;
                }
            }
            return localFacets;
        }

        /**
         * Perform mandatory validation of a component. This is a null operation except for a union type
         *
         * @param compiler compiler used to compile schemas
         */

        public override void elaborate(SchemaCompiler compiler)
        {
            // The item type is elaborated before this list type, so its facets are ready when the
            // list is elaborated. Resolving the reference may throw MissingComponentException.
            SimpleType itemType = (SimpleType)this.itemType.getTarget();
            if (itemType is UserSimpleType)
            {
                ((UserSimpleType)itemType).elaborate(compiler);
            }
            base.elaborate(compiler);
        }

        /**
         * Get the reference to the item type
         *
         * @return a TypeReference that resolves to the simple type of the items in this list
         */

        public TypeReference getItemTypeReference()
        {
            return itemType;
        }

        /**
         * Get the item type
         *
         * @return the simple type of the items in this list
         */

        public SimpleType getItemType()
        {
            return (SimpleType)itemType.getTarget();
        }

        /**
         * Set the item type
         *
         * @param type the simple type of the items in this list
         */

        public void setItemTypeReference(TypeReference type)
        {
            itemType = type;
        }


        /**
         * Set the tokenizer regex to split a user list type
         */

        public void setTokenSeparator(RegularExpression regex)
        {
            if (regex != null)
            {
                // A null regex leaves the current tokenizer unchanged, so any inherited separator
                // or the whitespace default still applies.
                tokenizerFactory = (value) => regex.tokenize(value);
            }
        }

        public void inheritSeparator(UserListType @base)
        {
            // The list shares the base type's factory. A separator set on this type later replaces
            // it only for this type.
            tokenizerFactory = @base.tokenizerFactory;
        }

        /**
         * Check whether a string is valid
         *
         * @param value     The supplied value
         * @param nsResolver context for namespace resolution
         * @param rules     the conversion rules
         * @return null if validation is successful, or a {@link ValidationFailure}
         *         describing the validation failure if validation fails.
         */
        /*@Nullable*/
        public override ValidationFailure validateContent(/*@NotNull*/ UnicodeString value, NamespaceResolver nsResolver,
                                                 ConversionRules rules)
        {
            // An empty string is a list with zero items. It is checked against the facets with
            // count 0, so length and minLength still apply, and the item type is never resolved.
            if (value.isEmpty())
            {
                return checkAgainstListFacets(value, nsResolver, rules, 0);
            }

            SimpleType it = null;
            try
            {
                it = getItemType();
            }
            catch (MissingComponentException err)
            {
                // An unresolved item type is reported as a validation failure instead of being
                // thrown.
                return new ValidationFailure(err.Message);
            }

            AtomicIterator tokens = tokenizerFactory(value);
            int count = 0;
            while (true)
            {
                StringValue s = (StringValue) tokens.next();
                if (s == null)
                {
                    break;
                }
                // The first invalid item stops validation, and the list facets are then not
                // checked.
                ValidationFailure ve = it.validateContent(s.getUnicodeStringValue(), nsResolver, rules);
                if (ve != null)
                {
                    return ve;
                }
                count++;
            }

            // The facets are checked against the whole string, with count set to the number of
            // valid items. For example, "1 2 3" with whitespace splitting gives count 3.
            return checkAgainstListFacets(value, nsResolver, rules, count);
        }

        /*@Nullable*/
        public ValidationFailure checkAgainstListFacets(/*@NotNull*/ UnicodeString value,
                                                        NamespaceResolver nsResolver,
                                                        ConversionRules rules, int count)
        {
            // The typed value is built from the base type, at most once, and only when a facet
            // that needs it is reached. Later facets reuse it.
            AtomicSequence av = null;
            foreach (Facet f in this.getExtendedFacetList())
            {
                if (f is PatternFacet)
                {
                    // spec bug 4667

                    if (!f.testAtomicValue(new StringValue(Whitespace.collapseWhitespace(value))))
                    {
                        ValidationFailure failure = new ValidationFailure(
                                "List " + Err.wrap(value) + " contravenes the pattern facet " + Err.wrap(f.getValue()));
                        failure.setConstraintReference(2, "cvc-pattern-valid", "1");
                        return failure;
                    }
                }
                else if (f is EnumerationFacetSet)
                {
                    try
                    {
                        if (av == null)
                        {
                            av = ((SimpleType)getBaseType()).getTypedValue(value, nsResolver, rules);
                        }
                        if (!f.testListValue(av))
                        {
                            String message = "List " + Err.wrap(value) +
                                    " does not match any of the values in the enumeration facet " +
                                    Err.wrap(f.getValue());
                            if (f.getMessage() != null)
                            {
                                message += ". " + f.getMessage();
                            }
                            ValidationFailure failure = new ValidationFailure(message);
                            failure.setConstraintReference(2, "cvc-enumeration-valid", "1");
                            return failure;
                        }
                    }
                    catch (XPathException err)
                    {
                        ValidationFailure failure = new ValidationFailure(
                                "List " + Err.wrap(value) + " cannot be compared against the enumeration facet " +
                                        Err.wrap(f.getValue()) + ": " + err.Message);
                        failure.setConstraintReference(2, "cvc-enumeration-valid", "1");
                        return failure;
                    }
                }
                else if (f is DistinctFacet || f is OrderFacet)
                {
                    try
                    {
                        if (av == null)
                        {
                            // Only ValidationException is caught here. Any other XPathException
                            // thrown while building the typed value passes out of this method.
                            av = ((SimpleType)getBaseType()).getTypedValue(value, nsResolver, rules);
                        }
                    }
                    catch (ValidationException err)
                    {
                        ValidationFailure failure = new ValidationFailure(
                                "List " + Err.wrap(value) + " cannot be compared against the " + f.getName() + " facet " +
                                        Err.wrap(f.getValue()) + ": " + err.Message);
                        failure.setConstraintReference(2, "cvc-facet-valid", "1");
                        return failure;
                    }
                    if (!f.testListValue(av))
                    {
                        ValidationFailure failure = new ValidationFailure(
                                "List " + Err.wrap(value) + " does not satisfy the saxon:" + f.getName() + " facet");
                        failure.setConstraintReference(2, "cvc-facet-valid", "1");
                        return failure;
                    }
                }
                else if (f is AssertionFacet)
                {
                    try
                    {
                        if (av == null)
                        {
                            av = ((SimpleType)getBaseType()).getTypedValue(value, nsResolver, rules);
                        }
                        if (!((AssertionFacet)f).testListValue(av, rules))
                        {
                            String message = f.getMessage();
                            if (message == null)
                            {
                                message =  "List " + Err.wrap(value) +
                                        " does not satisfy the assertion " + Err.wrap(f.getValue());
                            }
                            ValidationFailure failure = new ValidationFailure(message);
                            failure.setConstraintReference(2, "cvc-assertions-valid", "1");
                            return failure;
                        }
                    }
                    catch (XPathException err)
                    {
                        ValidationFailure failure = new ValidationFailure(
                                "List " + Err.wrap(value) + " cannot be compared against the assertion facet " +
                                        Err.wrap(f.getValue()) + ": " + err.Message);
                        failure.setConstraintReference(2, "cvc-assertions-valid", "1");
                        return failure;
                    }
                }

                // Every facet, including the ones handled above, is also tested against the item
                // count. Length-type facets do their checking here.
                if (!f.testLength(count))
                {
                    ValidationFailure failure = new ValidationFailure(
                            "Length of list " + Err.wrap(count + "") +
                                    " contravenes the " + f.getName() + " facet " + Err.wrap(f.getValue()));
                    failure.setConstraintReference(2, f.getConstraintName(), "1");
                    return failure;
                }
            }
            return null;
        }

        /**
         * Get the typed value of a string, as a sequence of atomic values of the item type
         *
         * @param value   the string value
         * @param resolver namespace resolver, needed for conversion to QName or NOTATION where the prefix needs
         *                to be resolved in order to determine the namespace
         * @param rules   the conversion rules
         * @return the typed value
         */
        /*@NotNull*/
        public override AtomicSequence getTypedValue(/*@NotNull*/ UnicodeString value,
                                                     NamespaceResolver resolver,
                                                     ConversionRules rules)
        {
            // An empty string gives an empty sequence, without the item type being resolved.
            if (value.isEmpty())
            {
                return AtomicArray.EMPTY_ATOMIC_ARRAY;
            }
            AtomicIterator tokens = tokenizerFactory(value);
            var itemType = getItemType();
            try
            {
                // Each token is converted by the item type, and the results are joined into one
                // flat sequence. A conversion error is rethrown as ValidationException.
                return new AtomicArray(
                        MappingIterator.map(tokens, new SequenceMapper.Lambda(item => itemType.getTypedValue(item.getUnicodeStringValue(), resolver, rules).iterate()))
                        );
            }
            catch (XPathException e)
            {
                throw new ValidationException(e);
            }
        }

        /**
         * Ask whether this type is namespace-sensitive, that is, if the
         * value requires namespace context for its interpretation. See the
         * XDM specification for details.
         *
         * @return true if the type is namespace sensitive
         */

        public override bool isNamespaceSensitive()
        {
            try
            {
                return getItemType().isNamespaceSensitive();
            }
            catch (MissingComponentException)
            {
                // If the item type cannot be resolved, the list is treated as namespace-sensitive.
                // This is the cautious answer, since namespace context is then kept.
                return true;
            }
        }

        /**
         * Determine whether the type is always empty (contains no list items)
         *
         * @return true if the type always contains an empty list
         */

        public override bool isZeroLength()
        {
            // Only length=0 or maxLength=0 makes a list always empty. Other facets are not taken
            // into account.
            if (getFacet(typeof(LengthFacet)) is Facet f && f.toLong() == 0L)
            {
                return true;
            }
            if (getFacet(typeof(MaxLengthFacet)) is Facet g && g.toLong() == 0L)
            {
                return true;
            }
            return false;
        }

        protected internal override void serializeVariety(SchemaModelSerializer serializer)
        {
            serializer.emitAttribute("variety", "list");
            // The item type must be resolvable here, or serialization throws.
            serializer.emitAttribute("itemType", serializer.getTypeLink(getItemType()));
        }

        public override /*@NotNull*/ String ToString()
        {
            return getTypeName().getEQName();
        }
    }
}
