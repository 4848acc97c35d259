using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.functions;
using Saxon.Hej.lib;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trace;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Saxon.Impl.Helpers;
using Saxon.Ejavax.xml.transform;

using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema
{
    public abstract partial class UserSimpleType : UserDefinedType, SimpleType
    {
        private IList<Facet> facetList = new List<Facet>(10);
        private IList<Facet> extendedFacetList;
        private SchemaComponent contextComponent;

        public UserSimpleType() { }

        /*@NotNull*/
        private static readonly StringValue SV_SIMPLE_TYPE_DEFINITION = new StringValue(Latin1.of("Simple Type Definition"));
        /*@NotNull*/
        private static readonly StringValue SV_RESTRICTION = new StringValue(Latin1.of("restriction"));
        /*@NotNull*/
        private static readonly StringValue SV_EXTENSION = new StringValue(Latin1.of("extension"));
        /*@NotNull*/
        private static readonly StringValue SV_LIST = new StringValue(Latin1.of("list"));
        /*@NotNull*/
        private static readonly StringValue SV_UNION = new StringValue(Latin1.of("union"));

        /**
         * Ask whether this Simple Type is a Simple Type or a Complex Type.
         * @return true, since this is a SimpleType.
         */
        public override bool isSimpleType()
        {
            return true;
        }


        /**
        * Ask whether this simple type is an atomic type
        * @return true if it is an atomic type, that is, it is not a list type or a union type
        */
        public override bool isAtomicType()
        {
            return false;
        }


        /**
        * Ask whether this Simple Type is an IDREF type or an IDREFS type
        * @return true if this type is an IDREF or IDREFS type (including types derived
        * by restriction from these); false if the Type is not an IDREF type.
        */
        public override bool isIdRefType()
        {
            return false;
        }

        /**
        * Ask whether this simple type is a list type
        * @return true if it is a list type
        */
        public virtual bool isListType()
        {
            return false;
        }

        public virtual bool isZeroLength() { return false; }

        /**
        * Ask whether this simple type is a union type 
        * @return true if it is a union type
        */
        public virtual bool isUnionType()
        {
            return false;
        }

        /**
        * Ask whether this Simple Type is an ID type
        * @return true if this type is ID type (including types derived
        * by restriction from ID); false if the Type is not of type ID.
        */
        public override bool isIdType()
        {
            return false;
        }

        /**
         * Get the schema component of which this component is a part
         * @return the containing schema component, if known. Return null if no containing component
         * is known.
         */

        public SchemaComponent getContextComponent()
        {
            return contextComponent;
        }

        /**
         * Set the component of which this component forms a part
         * @param contextComponent the component of which this component forms a part
         */

        public void setContextComponent(SchemaComponent contextComponent)
        {
            this.contextComponent = contextComponent;
        }

        public override void analyzeContentExpression(Expression expression, int kind, Schema schema)
        {
            BuiltInAtomicType.analyzeContentExpression(this, expression, kind);
        }

        /**
         * Get the typed value of a node that is annotated with this type
         *
         * @param node the node whose typed value is required
         * @return the typed value of the node
         */
        public override AtomicSequence atomize(NodeInfo node)
        {
            // A nilled element has an empty typed value, so it is not parsed against the type.
            if (node.isNilled())
            {
                return AtomicArray.EMPTY_ATOMIC_ARRAY;
            }
            try
            {
                NamespaceResolver resolver = null;
                if (isNamespaceSensitive())
                {
                    // Namespace-sensitive content takes its namespace bindings from the element
                    // itself; for an attribute or other node they come from the parent element.
                    resolver = node.getNodeKind() == Saxon.Hej.type.Type.ELEMENT
                        ? node.getAllNamespaces()
                        : ((NodeInfo)node.getParent()).getAllNamespaces();
                }
                return getTypedValue(node.getUnicodeStringValue(), resolver, getConfiguration().getConversionRules());
            }
            catch (ValidationException e)
            {
                // A node that already carries this annotation should always parse, so a failure
                // here is reported as an internal error rather than as a validation error.
                throw new XPathException("Internal error: value doesn't match its type annotation. " + e.Message);
            }
        }

        /// <summary>
        /// The extended list is computed once and cached. Facets added or merged after the first
        /// call are not seen unless the cache is rebuilt, so merging and conversion should come
        /// before the first use.
        /// </summary>
        public IList<Facet> getExtendedFacetList()
        {
            if (extendedFacetList != null)
            {
                return extendedFacetList;
            }
            else
            {
                extendedFacetList = addInheritedFacets(facetList);
                return extendedFacetList;
            }
        }

        /// <summary>
        /// Builds the effective facet list: local facets first, then inherited ones. An inherited
        /// facet is dropped when a local facet has the same name, except patterns and assertions,
        /// which accumulate because every one of them must hold at each level of derivation.
        /// </summary>
        protected internal virtual IList<Facet> addInheritedFacets(IList<Facet> localFacets)
        {
            SchemaType st = getBaseType();
            if (st is UserSimpleType)
            {
                IList<Facet> result = new List<Facet>(10);
                ISet<string> localFacetNames = new HashSet<string>();

                foreach (Facet lf in localFacets)
                {
                    result.Add(lf);
                    localFacetNames.Add(lf.getName());
                }

                foreach (Facet parentFacet in ((UserSimpleType)st).getExtendedFacetList())
                {
                    if (parentFacet is PatternFacet ||
                            parentFacet is AssertionFacet ||
                            !localFacetNames.Contains(parentFacet.getName()))
                    {
                        result.Add(parentFacet);
                        // Recording the inherited name too means a facet of the same name further
                        // up the chain is shadowed by the nearer ancestor.
                        localFacetNames.Add(parentFacet.getName());
                    }
                }
                return result;
            }
            else
            {
                // For a built-in or non-user base, only the local list is returned, as the same
                // list object rather than a copy.
                return localFacets;
            }
        }


        /**
         * Get the name of this type as an EQName, that is, a string in the format Q{uri}local.
         *
         * @return the name of the type as an EQName.
         */

        public override string getEQName()
        {
            // A null target namespace gives an empty URI part. For example, a type named foo with
            // no namespace yields "Q{}foo".
            return "Q{" + getTargetNamespace()?.ToString() + "}" + getName();
        }

        /**
        * Add a facet definition (constraining facet or fundamental facet) to the set of constraints defined in this simpleType
        * @param facet the facet to be added. This should agree with the existing facets, but this is not checked.
        */
        public void addFacet(Facet facet)
        {
            facetList.Add(facet);
        }

        /**
         * Merge separate enumeration and pattern facets in an {@link EnumerationFacetSet}
         * which can be used to check a supplied value against a set of enumerations
         * in a single operation
         *
         * @param compiler used to output warning messages if there are invalid enumerations
         */
        public void mergeEnumerationFacets(SchemaCompiler compiler)
        {

            bool enumerationsPresent = false;
            EnumerationFacetSet enumerationFacet = new EnumerationFacetSet();
            PatternFacet combinedPattern = null;
            ConversionRules rules = getConfiguration().getConversionRules();

            // Iterates from the end because matched enumeration facets and merged pattern facets
            // are removed in place with RemoveAt(i); walking backwards keeps the indexes of
            // unvisited entries valid. It also means the first pattern met is the last declared
            // one, and later patterns become branches of it.
            for (int i = facetList.Count - 1; i >= 0; i--)
            {
                if (facetList[i] is EnumerationFacet)
                {
                    EnumerationFacet f = (EnumerationFacet)facetList[i];
                    SchemaType st = getBaseType();
                    AtomicSequence primVal;
                    if (st is SimpleType)
                    {
                        try
                        {
                            primVal = f.getTypedValue((SimpleType)st, rules);
                        }
                        catch (SchemaException e)
                        {
                            // The first enumeration that fails to type against the base marks the
                            // whole type INVALID and stops merging, leaving facetList partly
                            // merged: some enumerations may already be removed while the set was
                            // never added.
                            compiler.error("Enumeration value does not match base type. " + e.Message, this);
                            setValidationStatus(SchemaValidationStatus.INVALID);
                            return;
                        }
                    }
                    else
                    {
                        primVal = new StringValue(f.getValue());
                    }
                    // Only single-item typed values are checked against the other facets; a value
                    // that types to a list of several items is added to the set unchecked.
                    if (primVal.getLength() == 1)
                    {
                        AtomicValue val = (AtomicValue)primVal.head();
                        foreach (Facet other in facetList)
                        {
                            // Other enumeration facets, the merged set, assertions and whitespace
                            // are skipped here; only range, length, pattern and similar facets are
                            // tested against each enumeration value.
                            if (!(other is EnumerationFacet ||
                                other is EnumerationFacetSet ||
                                other is AssertionFacet ||
                                other is WhitespaceFacet))
                            {

                                if (!other.testAtomicValue(val))
                                {
                                    UnicodeString avs = val.getUnicodeStringValue();
                                    string message = "Enumeration value " + Err.wrap(avs, Err.VALUE) +
                                            " is not a valid instance of the type: it contravenes the " +
                                            other.getName() + " facet";
                                    string explicitMessage = other.getMessage();
                                    if (explicitMessage != null)
                                    {
                                        message += ". " + explicitMessage;
                                    }
                                    // A mismatch is only a warning under SXSD1010, so the
                                    // enumeration value is still added to the set below.
                                    compiler.warning(message, "SXSD1010", this);  // effectively this allows the check to be suppressed
                                }
                            }
                        }
                    }

                    // The set keeps both the typed value and the original lexical form of each
                    // enumeration.
                    enumerationFacet.addEnumerationValue(primVal, f.getValue().ToString());
                    facetList.RemoveAt(i);
                    enumerationsPresent = true;
                }

                else if (facetList[i] is PatternFacet)
                {
                    if (!((PatternFacet)facetList[i]).isDoNotMerge())
                    {
                        // Facets flagged do-not-merge stay as separate facets and are tested on
                        // their own.
                        if (combinedPattern == null)
                        {
                            combinedPattern = (PatternFacet)facetList[i];
                        }
                        else
                        {
                            // Each further pattern is added as a branch of the kept facet and then
                            // removed, so all mergeable patterns of this type end up as one facet
                            // with alternatives; that is, the value has to match any one branch,
                            // not all of them.
                            UnicodeString branch = facetList[i].getValue();
                            combinedPattern.addBranch(branch);
                            facetList.RemoveAt(i);
                        }
                    }
                }
            }

            // The merged set is added only when at least one enumeration was found, so a type
            // without enumerations gets no empty set that would reject every value.
            if (enumerationsPresent)
            {
                facetList.Add(enumerationFacet);
            }

            // Recurses down the base chain of user types so that inherited facets are merged too.
            // Calling this a second time on a type is harmless for enumerations, since the
            // separate facets are already gone, but it adds a second set if the method runs again
            // after new enumerations are added.
            SchemaType base2 = getBaseType();
            if (base2 is UserSimpleType)
            {
                ((UserSimpleType)base2).mergeEnumerationFacets(compiler);
            }

        }

        /**
        * Get a facet definition (constraining facet or fundamental facet), given its name.
        * @param name the name of the facet required
        * @return the facet definition, or null if the type does not specify one for the
        * required facet. If the type is derived from another type by restriction, the method will
        * return the facet definition that applies to this type, either because it is defined here
        * or because it is inherited from some other type.
        */
        public Facet getFacet(System.Type name)
        {
            // The lookup compares exact runtime types, so a subclass of the requested facet class
            // does not match. Local facets come first in the extended list, so a local facet wins
            // over an inherited one.
            foreach (Facet f in getExtendedFacetList())
            {
                if (f.GetType() == name)
                {
                    return f;
                }
            }
            return null;
        }

        /**
         * Set the list of facets that apply to this simple type.
         *
         * @param facetList the list of facets
         */
        public void setFacetList(IList<Facet> facetList)
        {
            this.facetList = facetList;
        }


        /**
         * Get the list of facets that are locally defined on this type
         *
         * @return the list of facets defined on this type
         */
        public IList<Facet> getLocalFacetList()
        {
            return facetList;
        }

        /**
         * Converts the values of range facets, that is, MaxInclusive, MinInclusive etc, so that the
         * value matches the final primitive type of the type. This must only be done when this type and all
         * its base types have been fully validated. The method does not change the typedValue
         * property of the facet values; it only converts the typed value if this has already been
         * instantiated.
         */

        public void convertFacetValues()
        {
            foreach (Facet f in facetList)
            {
                if (f is ValueRangeFacet)
                {
                    ((ValueRangeFacet)f).convertToTargetType((SimpleType)getBaseType(), getConfiguration());
                }
            }
        }

        /**
        * Get the effective whitespace action for this simple type. This takes account of the fact
        * that for a type derived from a string or anyURI or NOTATION and ultimately derived from
        * a built-in type, if no whitespace facet is specified, we use the fundamental whitespace
        * facet of the built-in type.
        * @return one of {@link WhitespaceFacet#PRESERVE}, {@link WhitespaceFacet#REPLACE},
        * {@link WhitespaceFacet#COLLAPSE}
        */

        public int getWhitespaceAction()
        {
            // A value of -1 means no whiteSpace facet applies, and the default is then taken from
            // the kind of type.
            int ws = -1;
            Facet facet = getFacet(typeof(WhitespaceFacet));
            if (facet != null)
            {
                ws = facet.getWhitespaceAction();
            }
            if (ws == -1)
            {
                // Types whose primitive is xs:string take their default from the built-in type
                // they derive from. For example, a restriction of xs:token collapses, one of
                // xs:normalizedString replaces, and a plain string preserves.
                if (this is UserAtomicType && ((UserAtomicType)(this))
                        .getPrimitiveType() == StandardNames.XS_STRING)
                {
                    TypeHierarchy th = getConfiguration().getTypeHierarchy();
                    if (th.isSubType((UserAtomicType)this, BuiltInAtomicType.TOKEN))
                    {
                        return Whitespace.COLLAPSE;
                    }
                    else if (th.isSubType((UserAtomicType)this, BuiltInAtomicType.NORMALIZED_STRING))
                    {
                        return Whitespace.REPLACE;
                    }
                    else
                    {
                        return Whitespace.PRESERVE;
                    }
                }
                else if (isUnionType())
                {
                    return Whitespace.PRESERVE;
                }
                else
                {
                    return Whitespace.COLLAPSE;
                }
            }
            return ws;
        }

        /**
        * Apply whitespace normalization to a string, as defined in XML Schema.
        * <p>First step of validation is to normalize whitespace in the lexical representation.</p>
        * @param value contains the string to be normalized.
        * @return CharSequence The normalized value according to the attribute "whiteSpace" as defined
        * in XML Schema Part 2.
        */

        public UnicodeString applyWhitespaceNormalization(/*@Nullable*/ UnicodeString value)
        {
            return Whitespace.applyWhitespaceNormalization(getWhitespaceAction(), value);
        }

        /*@NotNull*/
        public SchemaType getBuiltInBaseType()
        {
            SchemaType sb = this;
            do
            {
                // Walks up the base chain until it reaches a fingerprint of 1023 or less, which is
                // taken as a built-in type. The loop always takes at least one step, so it returns
                // the base even when this type itself is built-in.
                sb = (SchemaType)sb.getBaseType();
            } while (sb.getFingerprint() > 1023);
            return sb;
        }

        /**
         * Check that this type is validly derived from a given type, following the rules for the Complex Type Definition
         * Validation Rules in the XSD specification. A type is validly derived from a base type if the base type can be
         * obtained by a series of derivations, each of which is allowed. The rules allow a derivation by extension, or a
         * derivation by restriction, provided that this is allowed by the relevant "block" attributes.
         *
         * @param type  the base type in the derivation
         * @param block the derivations that are not permitted, as a bit-fmap containing some combination of
         *              {@link net.sf.saxon.type.SchemaType#DERIVATION_RESTRICTION},
         *              {@link net.sf.saxon.type.SchemaType#DERIVATION_LIST},
         *              {@link net.sf.saxon.type.SchemaType#DERIVATION_EXTENSION},
         *              or {@link net.sf.saxon.type.SchemaType#DERIVATION_UNION}
         * @throws net.sf.saxon.type.SchemaException if validation fails
         */

        public override void checkTypeDerivationIsOK(/*@NotNull*/ SchemaType type, int block)
        {
            string message = isTypeDerivationOK(this, type, block);
            if (message != null)
            {
                throw new SchemaException(message);
            }
        }

        /**
        * Check that the facets defined on this SimpleType are consistent
        * @param compiler provides access to error reporting functions
        */

        public override bool validate(SchemaCompiler compiler)
        {
            if (!isValidationNeeded())
            {
                return true;
            }

            // Setting VALIDATING before the base type is validated means that a cycle through the
            // base chain reaches this type again while it is in progress, rather than recursing
            // forever.
            setValidationStatus(SchemaValidationStatus.VALIDATING);

            // Fingerprints below 1023 are treated as built-in types, which need no facet checks.
            if (getFingerprint() < 1023) {
                setValidationStatus(SchemaValidationStatus.VALIDATED);
                return true; // this is a built-in type
            }

            SchemaType baseType = getBaseType();
            if (baseType == null)
            {
                // This is a simpleType with no base type. Actually, it is not
                // possible in the current schema syntax to write a simpleType with
                // no base, so we model this case by setting the base temporarily to
                // xs:anySimpleType. In this case we bring the validation of simple
                // types up to date now, to avoid confusion later.

                TypeReference baseTypeReference = new TypeReference(StandardNames.XS_ANY_SIMPLE_TYPE, getConfiguration(), (SourceLocator)this);
                // The target is set directly so that the reference needs no later resolution
                // against the schema.
                baseTypeReference.setTarget(AnySimpleType.INSTANCE);
                setBaseTypeReference(baseTypeReference);
            }
            else if (baseType is UserSimpleType)
            {
                ((UserSimpleType)baseType).validate(compiler);
            }
            else if (!baseType.isSimpleType())
            {
                compiler.error("The base type of the simple type " + getDescription() + " is not a simple type", this);
                setValidationStatus(SchemaValidationStatus.INVALID);
                return false;
            }
            setValidationStatus(SchemaValidationStatus.VALIDATED);
            return true;
        }

        /**
         * Elaborate the schema component: this operation is performed after validation of all
         * top-level schema components, and before any components are optimized.
         * For a source schema this is typically used to perform any normalizations of the structure
         * that are needed to simplify the job of the optimizer.
         *
         * @param compiler used for reporting errors and warnings
         */

        public override void elaborate(SchemaCompiler compiler)
        {
            // A type is elaborated once. The base is elaborated first so that its facets
            // are converted and merged before this type's facets are compared against them.
            if (getValidationStatus() != SchemaValidationStatus.VALIDATED)
            {
                if (getBaseType() is UserSchemaComponent)
                {
                    ((UserSchemaComponent)getBaseType()).elaborate(compiler);
                }
                foreach (Facet f in facetList)
                {
                    if (f is ValueRangeFacet)
                    {
                        ((ValueRangeFacet)f).convertToTargetType((SimpleType)getBuiltInBaseType(), getConfiguration());
                    }
                }
                mergeEnumerationFacets(compiler);
                setValidationStatus(SchemaValidationStatus.VALIDATED);
            }
        }

        protected internal abstract void serializeVariety(SchemaModelSerializer serializer);

        public abstract bool isBuiltInType();

        public abstract bool isNamespaceSensitive();

        public abstract AtomicSequence getTypedValue(UnicodeString value, NamespaceResolver resolver, ConversionRules rules);

        public abstract ValidationFailure validateContent(UnicodeString value, NamespaceResolver nsResolver, ConversionRules rules);


        public virtual new void serialize(SchemaModelSerializer serializer)
        {
            string id = serializer.getId(this, true);
            serializer.startElement("simpleType");
            serializer.emitAttribute("id", id);
            if (!isAnonymousType())
            {
                serializer.emitAttribute("name", getName());
                if (!getTargetNamespace().isEmpty())
                {
                    serializer.emitAttribute("targetNamespace", getTargetNamespace().ToString());
                }
            }
            serializer.emitAttribute("base", serializer.getTypeLink(getBaseType()));
            // The bits tested here map to names as follows: bit 0 is restriction, bit 3 is list
            // and bit 2 is union. The words are joined by spaces in that order, for example
            // "restriction union".
            if (finalProhibitions != 0)
            {
                string f = "";
                if ((finalProhibitions & 1) != 0)
                {
                    f = "restriction";
                }
                if ((finalProhibitions & (1 << 3)) != 0)
                {
                    f += (f.Length == 0 ? "" : " ") + "list";
                }
                if ((finalProhibitions & (1 << 2)) != 0)
                {
                    f += (f.Length == 0 ? "" : " ") + "union";
                }
                serializer.emitAttribute("final", f);
            }

            serializeVariety(serializer);

            // Only the first enumeration set in the extended list is written. Sets inherited from
            // base types are skipped, so the serialized form carries just the nearest set of
            // enumerations.
            bool done = false;
            foreach (Facet facet in getExtendedFacetList())
            {
                if (facet is EnumerationFacetSet)
                {
                    if (done)
                    {
                        continue;
                    }
                    else
                    {
                        done = true;
                    }
                }
                facet.serializeFacet(serializer);
            }
            serializer.endElement();
        }


        /**
         * Get an object representing this component of the schema model as a function
         *
         * @return an XPath function that can be called to get properties of this component of the
         *         schema model, specifically one of the functions defined in Functions.xsd
         */

        public override FunctionItem getComponentAsFunction()
        {
            return getComponentAsFunction(this);
        }

        public static FunctionItem getComponentAsFunction(SimpleType type)
        {

            return new CallableFunction(new CallableDelegate.Lambda((context, arguments) => {
                // The first argument names the property to look up. A name that is not recognized
                // gives an empty sequence, the same as a property that does not apply.
                string prop = arguments[0].head().getStringValue();
                switch (prop)
                {
                    case "class":
                        return SV_SIMPLE_TYPE_DEFINITION;
                    case "implementation":
                        return new ObjectValue<SimpleType>(type);
                    case "name":
                        if (type.isAnonymousType())
                        {
                            return EmptySequence.INSTANCE;
                        }
                        return new StringValue(type.getName(), BuiltInAtomicType.NCNAME);
                    case "target namespace":
                        if (type.isAnonymousType())
                        {
                            return EmptySequence.INSTANCE;
                        }
                        return new AnyURIValue(type.getTargetNamespace().toUnicodeString());
                    case "final":
                        IList<AtomicValue> finals = new List<AtomicValue>();
                        int f = type.getFinalProhibitions();
                        if ((f & SchemaType.DERIVATION_RESTRICTION) != 0)
                        {
                            finals.Add(SV_RESTRICTION);
                        }
                        if ((f & SchemaType.DERIVATION_EXTENSION) != 0)
                        {
                            finals.Add(SV_EXTENSION);
                        }
                        if ((f & SchemaType.DERIVATION_LIST) != 0)
                        {
                            finals.Add(SV_LIST);
                        }
                        if ((f & SchemaType.DERIVATION_UNION) != 0)
                        {
                            finals.Add(SV_UNION);
                        }
                        return new AtomicArray(finals);
                    case "context":
                        if (type.isAnonymousType())
                        {
                            // The cast assumes that an anonymous type reaching here is a user
                            // type, since only user types hold a context component.
                            SchemaComponent contextComponent = ((UserSimpleType)type).getContextComponent();
                            if (contextComponent == null)
                            {
                                return EmptySequence.INSTANCE;
                            }
                            return contextComponent.getComponentAsFunction();
                        }
                        return EmptySequence.INSTANCE;
                    case "base type definition":
                        return type.getBaseType().getComponentAsFunction();
                    case "facets":
                        if (type is UserSimpleType)
                        {
                            IList<Item> items = new List<Item>();
                            foreach (Facet facet in ((UserSimpleType)type).getExtendedFacetList())
                            {
                                items.Add(facet.getFacetAsFunctionItem());
                            }
                            return SequenceExtent.makeSequenceExtent(items);
                        }
                        else if (type is BuiltInAtomicType)
                        {
                            // Built-in atomic types report facets that are synthesized here from
                            // their primitive type rather than stored facets.
                            IList<Facet> built = getExtendedFacetList((BuiltInAtomicType)type, context.getConfiguration());
                            IList<Item> items = new List<Item>();
                            foreach (Facet facet in built)
                            {
                                items.Add(facet.getFacetAsFunctionItem());
                            }
                            return SequenceExtent.makeSequenceExtent(items);
                        }
                        else
                        {
                            return EmptySequence.INSTANCE;
                        }

                    case "fundamental facets":
                        // We (Saxon) don't attempt to compute these
                        return EmptySequence.INSTANCE;
                    case "variety":
                        String v = "atomic";
                        if (type.isListType())
                        {
                            v = "list";
                        }
                        else if (type.isUnionType())
                        {
                            v = "union";
                        }
                        return new StringValue(v);
                    case "primitive type definition":
                        // xs:anyAtomicType and non-atomic types have no primitive type, so they
                        // give an empty result.
                        if (type == BuiltInAtomicType.ANY_ATOMIC || !type.isAtomicType())
                        {
                            return EmptySequence.INSTANCE;
                        }
                        return getComponentAsFunction((SimpleType)(((AtomicType)type).getPrimitiveItemType()));
                    case "item type definition":
                        if (type.isListType())
                        {
                            return ((ListType)type).getItemType().getComponentAsFunction();
                        }
                        return EmptySequence.INSTANCE;
                    case "member type definitions":
                        if (type.isUnionType())
                        {
                            IList<Item> items = new List<Item>();
                            foreach (TypeReference member in ((UserUnionType)type).getMemberTypeReferences())
                            {
                                items.Add(member.getTarget().getComponentAsFunction());
                            }
                            return SequenceExtent.makeSequenceExtent(items);
                        }
                        return EmptySequence.INSTANCE;
                    default:
                        return EmptySequence.INSTANCE;
                }
            }), SpecificFunctionType.COMPONENT_FUNCTION_TYPE);
        }

        /**
         * Check whether a type definition is a valid derivation from a given type
         *
         * @param d           the derived type definition
         * @param b           the base type definition
         * @param derivation the derivation method: a bit-significant integer containing some combination of
         *                   {@link net.sf.saxon.type.SchemaType#DERIVATION_RESTRICTION},
         *                   {@link net.sf.saxon.type.SchemaType#DERIVATION_LIST},
         *                   {@link net.sf.saxon.type.SchemaType#DERIVATION_EXTENSION},
         *                   or {@link net.sf.saxon.type.SchemaType#DERIVATION_UNION}
         * @return null if validation succeeds, or a message if it fails
         */
        public static string isTypeDerivationOK(SimpleType d, SchemaType b, int derivation)
        {
            // Derivation from itself is always allowed, whatever is blocked.
            if (d == b)
            {
                return null;
            }
            // Any simple type other than the type itself is derived by restriction, so a blocked
            // restriction rejects it at once.
            if ((derivation & SchemaType.DERIVATION_RESTRICTION) != 0)
            {
                return "Simple type derivation is not OK: 'restriction' is in the set of disallowed derivations";
            }
            SchemaType s = d.getBaseType();

            // A base that is final for restriction makes the derivation invalid even when b is
            // further up the chain.
            if (s != null && !s.allowsDerivation(SchemaType.DERIVATION_RESTRICTION))
            {
                return "Simple type derivation is not OK: the base type of type " + d.getDescription() +
                       " does not allow derivation by restriction";
            }

            // Matching fingerprints count as the same type, so two distinct objects for one named
            // type are accepted.
            if (s == b || s.getFingerprint() == b.getFingerprint())
            {
                return null;
            }

            string message = null;
            // The walk stops at xs:anyType. A simple base recurses up the chain, and a complex
            // base is delegated to the complex-type rules.
            if (s != AnyType.INSTANCE)
            {
                if (s is SimpleType)
                {
                    message = isTypeDerivationOK((SimpleType)s, b, derivation);
                    if (message == null)
                    {
                        return null;
                    }
                }
                else
                {
                    try
                    {
                        UserComplexType.checkTypeDerivation((ComplexType)s, b, derivation);
                        return null;
                    }
                    catch (SchemaException e)
                    {
                        message = e.Message;
                    }
                }
            }

            // check also that b is one of the members of the union type that D is derived from, if any
            if (d.isListType() || d.isUnionType())
            {
                // List and union types are accepted as derived from xs:anySimpleType even when the
                // base chain did not reach it.
                if (b == AnySimpleType.INSTANCE)
                {
                    return null;
                }
            }

            // A union that has no facets of its own (no facets of any kind) stands for the choice
            // of its members, so d counts as derived from the union if it derives from any one
            // member.
            if (b.isSimpleType() && ((SimpleType)b).isUnionType() && b != ErrorType.getInstance() &&
                    ((UserUnionType)b).getExtendedFacetList().Count == 0)
            {
                foreach (TypeReference m in ((UserUnionType)b).getMemberTypeReferences())
                {
                    SimpleType memberType = (SimpleType)m.getTarget();
                    message = isTypeDerivationOK(d, memberType, derivation);
                    if (message == null)
                    {
                        return null;
                    }
                }
            }

            // The nested message is appended only when it adds something new, so a chain of
            // recursive failures does not repeat the same phrase.
            return "The type " + d.getDescription() + " is not validly derived from the type " + b.getDescription()
               + (message == null || message.Contains(" is not validly derived from the type ") ? "" : ". " + message);
        }

        /**
         * Apply preprocessing that is notionally part of the context-free lexical space to a string value.
         * If no such preprocessing is defined, the input value is returned unchanged.
         *
         * @param input the supplied value
         * @return the value after removing any components of the lexical space that are defined as being out of
         * band.
         * @throws IllegalArgumentException if the supplied value is not in the lexical space of the data type
         */
        public UnicodeString preprocess(/*@NotNull*/ UnicodeString input)
        {
            // Preprocess facets run in the order of the extended list, local ones before inherited
            // ones, each taking the output of the one before.
            foreach (Facet facet in getExtendedFacetList())
            {
                if (facet is PreprocessFacet)
                {
                    input = ((PreprocessFacet)facet).preprocess(input);
                }
            }
            return input;
        }

        /**
         * Apply postprocessing that recognizes any value not in the context free lexical space.
         *
         * @param input the value before postprocessing, which must match the context-free lexical spece
         *              perhaps including any out-of-band values
         * @return the value after postprocessing, which will typically be an equivalent canonical representation
         * of the supplied value if such a representation exists
         */
        public UnicodeString postprocess(/*@NotNull*/ UnicodeString input)
        {
            foreach (Facet facet in getExtendedFacetList())
            {
                if (facet is PreprocessFacet)
                {
                    input = ((PreprocessFacet)facet).postprocess(input);
                }
            }
            return input;
        }

        /**
         * Check primitive constraints on a value in the value space.
         * @param primitiveValue the value to be validated (of the relevant primitive type)
         * @param lexicalValue  The value to be validated, in the form of a CharSequence.
         * @param facets the effective facets
         * @param rules  The ConversionRules for the configuration
         * @return ValidationFailure if validation fails, null otherwise.
         */
        /*@Nullable*/
        public ValidationFailure checkAgainstFacets(/*@NotNull*/ AtomicSequence primitiveValue, /*@Nullable*/ UnicodeString lexicalValue, /*@NotNull*/ IList<Facet> facets, /*@NotNull*/ ConversionRules rules)
        {
            // The lexical form for pattern tests is built lazily, once, on the first pattern
            // facet. With no lexical form, the canonical string of the typed value is used
            // instead.
            UnicodeString normalizedLexical = null;
            foreach (Facet facet in facets)
            {
                if (facet is PatternFacet)
                {
                    if (normalizedLexical == null)
                    {
                        if (lexicalValue == null)
                        {
                            normalizedLexical = primitiveValue.getUnicodeStringValue();
                        }
                        else
                        {
                            // Patterns are tested against the lexical form after whitespace
                            // normalization, as the schema rules require.
                            normalizedLexical = applyWhitespaceNormalization(lexicalValue);
                        }
                    }

                    if (!facet.testAtomicValue(new StringValue(normalizedLexical))) // slow
                    {
                        return makeValidationFailure(primitiveValue, this, facet);
                    }
                }
                else if (facet is AssertionFacet)
                {
                    // A single atomic value goes through the atomic test; any other sequence, such
                    // as a list value, goes through the list test.
                    if (primitiveValue is AtomicValue)
                    {
                        AtomicValue aValue = (AtomicValue)primitiveValue;
                        if (!((AssertionFacet)facet).testAtomicValue(aValue, rules))
                        {
                            return makeValidationFailure(aValue, this, facet);
                        }
                    }
                    else
                    {
                        if (!((AssertionFacet)facet).testListValue(primitiveValue, rules))
                        {
                            return makeValidationFailure(primitiveValue, this, facet);
                        }
                    }
                }
                else
                {
                    if (primitiveValue is AtomicValue)
                    {
                        AtomicValue aValue = (AtomicValue)primitiveValue;
                        if (!facet.testAtomicValue(aValue))
                        {
                            return makeValidationFailure(aValue, this, facet);
                        }
                    }
                    else
                    {
                        if (!facet.testListValue(primitiveValue))
                        {
                            return makeValidationFailure(primitiveValue, this, facet);
                        }
                    }

                }
            }
            // A null result means every facet passed. The first facet that fails decides the
            // failure, so the order of the list decides which message is reported.
            return null;
        }

        /**
    * Make a validation failure exception indicating that a value isn't in the value space.
    * @param primitiveValue The value that isn't in the value space.
    * @param type The type that the value isn't in.
    * @param f the facet that the value contravenes
    * @return A ValidationException detailing the failure. to be thrown or returned by 
    * the caller.
    */

        public static ValidationFailure makeValidationFailure(/*@NotNull*/ AtomicSequence primitiveValue, SimpleType type, Facet f)
        {
            String message = "Value " + Err.wrap(displayValue(primitiveValue), Err.VALUE) +
                    " contravenes the " + f.getName() + " facet " +
                    (f.getValue() == null ? "" : Err.wrap(f.getValue(), Err.VALUE) + " ") +
                    "of the type " + type.getDescription();
            String explicitMessage = f.getMessage();
            if (explicitMessage != null)
            {
                message += ". " + explicitMessage;
            }
            ValidationFailure failure = new ValidationFailure(message);
            // The failure is tied to clause 2 of the facet's constraint, with sub-clause "1", and
            // carries the standard cast error code FORG0001.
            failure.setConstraintReference(2, f.getConstraintName(), "1");
            failure.setErrorCode("FORG0001");
            return failure;
        }

        private static string displayValue(/*@NotNull*/ AtomicSequence primitiveValue)
        {
            // Long values are cut in messages. For example, a 40-character value shows its first
            // 30 characters followed by "...".
            String val = primitiveValue.getUnicodeStringValue().ToString();
            if (val.Length > 30)
            {
                val = val.Substring(0, 30) + "...";
            }
            return val;
        }

        public bool apparentlyEquals(Object obj) {
        if(obj is UserSimpleType) {
            UserSimpleType ust2 = (UserSimpleType)obj;
            // Anonymous types match any other anonymous type; named types must share a
            // fingerprint. Both must also have matching bases and the same atomic and list flags.
            // Union status is not compared.
            return (isAnonymousType() ? ust2.isAnonymousType() : getFingerprint()==ust2.getFingerprint()) &&
                    PreparedSchema.apparentlyEqual(getBaseType(), ust2.getBaseType()) &&
                    isAtomicType() == ust2.isAtomicType() &&
                    isListType() == ust2.isListType();
        } else {
            return false;
        }
    }
        /**
     * Modify the set of facets that apply to an atomic value to take account of its primitive type
     * @param type the built-in type
     * @param config the Saxon configuration
     * @return  the facets that apply to the built-in type, as a set of zero or more facets
     * applying to the primitive base type for derived types, or an empty array if none apply
     */
    /*@NotNull*/ private static IList<Facet> getExtendedFacetList(/*@NotNull*/ BuiltInAtomicType type, Configuration config) {
        IList<Facet> extended = new List<Facet>(4);
        int prim = type.getPrimitiveType();
        int fp = type.getFingerprint();
        // Integer-derived built-ins report their bounds as min and max inclusive facets. Either
        // bound is omitted when getMinInclusive or getMaxInclusive returns null for the type.
        if(prim == StandardNames.XS_INTEGER) {
            IntegerValue val = IntegerValue.getMinInclusive(type);
            if(val!=null) {
                MinInclusiveFacet facet = new MinInclusiveFacet();
                facet.setRequiredValue(val);
                extended.Add(facet);
            }
            val = IntegerValue.getMaxInclusive(type);
            if(val!=null) {
                MaxInclusiveFacet facet = new MaxInclusiveFacet();
                facet.setRequiredValue(val);
                extended.Add(facet);
            }
        } else if(prim == StandardNames.XS_STRING) {
            switch(fp) {
            case StandardNames.XS_NORMALIZED_STRING:
            case StandardNames.XS_TOKEN:
                break;
            case StandardNames.XS_LANGUAGE: {
                PatternFacet facet = new PatternFacet(config);
                facet.setValue("[a-zA-Z]{1,8}(-[a-zA-Z0-9]{1,8})*");
                extended.Add(facet);
                break;
            }
            case StandardNames.XS_NMTOKEN: {
                PatternFacet facet = new PatternFacet(config);
                facet.setValue("\\c+");
                extended.Add(facet);
                break;
            }
            case StandardNames.XS_NAME: {
                PatternFacet facet = new PatternFacet(config);
                facet.setValue("\\i\\c*");
                extended.Add(facet);
                break;
            }
            case StandardNames.XS_NCNAME:
            case StandardNames.XS_ENTITY:
            case StandardNames.XS_ID:
            // These name types report two patterns, since every pattern facet must hold: the
            // general name pattern and a second one that excludes colons.
            case StandardNames.XS_IDREF: {
                PatternFacet facet = new PatternFacet(config);
                facet.setValue("\\i\\c*");
                extended.Add(facet);
                facet = new PatternFacet(config);
                facet.setValue("[\\i-[:]][\\c-[:]]*");
                extended.Add(facet);
                break;
            }
            default:
                break;
            }
        } else if(fp == StandardNames.XS_DAY_TIME_DURATION) {
            PatternFacet facet = new PatternFacet(config);
            facet.setValue("[^YM]*(T.*)?");
            extended.Add(facet);
        } else if(fp == StandardNames.XS_YEAR_MONTH_DURATION) {
            PatternFacet facet = new PatternFacet(config);
            facet.setValue("[^DT]*");
            extended.Add(facet);
        } else if(fp == StandardNames.XS_DATE_TIME_STAMP) {
            ExplicitTimezoneFacet facet = new ExplicitTimezoneFacet();
            try {
                facet.setValue("required");
            } catch(SchemaException e){
                // Setting this fixed literal is not expected to fail, so a failure is raised as an
                // assertion error rather than a schema error.
                throw new AssertionError(e);
            }
            extended.Add(facet);
        }
        return extended;
    }
    }
}
