/*
 * Models a schema-defined atomic type that is derived by restriction. It answers type-hierarchy
 * questions by delegating to its base type, its built-in base type or its primitive type. Lexical
 * input goes through getStringConverter, which picks a converter based on the primitive type and
 * caches it, and from there into validateContent and getTypedValue. Namespace-sensitive types also
 * need a resolver attached to that converter. At schema compile time, validate first runs the
 * inherited checks, then rebinds the base reference to the working type, then rejects any facet
 * that the static facet sets do not allow for the primitive type. Two lazily filled fields, the
 * converter and the namespace-sensitivity flag, keep their results across calls.
 */
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.sdoc;
using Saxon.Eej.ee.validate;
using Saxon.Ejava.lang;
using Saxon.Ejava.util;
using Saxon.Hej.lib;
using Saxon.Hej.ma.map;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.coercion;
using Saxon.Hej.value;
using System;
using System.Collections.Generic;
using Type = System.Type;

// An atomic type that is not a built-in type.

namespace Saxon.Eej.ee.schema;

public class UserAtomicType : UserSimpleType,
    AtomicType,
    PlainType
{
    /// <summary>
    /// Holds the converter built by the first getStringConverter call whose rules carry no
    /// validation parameters; it is null until then.
    /// </summary>
    private StringConverter? stringConverter;

    /// <summary>
    /// These sets list the facet classes allowed for each family of primitive types. The validate
    /// method tests membership by a facet's exact runtime type, so a subclass of a listed facet
    /// class is not accepted.
    /// </summary>
    private static readonly ISet<Type> STRING_FACETS;
    private static readonly ISet<Type> BOOLEAN_FACETS;
    private static readonly ISet<Type> ORDERED_FACETS;
    private static readonly ISet<Type> CALENDAR_FACETS;
    private static readonly ISet<Type> DECIMAL_FACETS;

    /// <summary>
    /// Each set starts with capacity 16, which covers the largest list, the twelve decimal facets,
    /// without resizing.
    /// </summary>
    private static ISet<Type> newFacetSet() => new HashSet<Type>(16);


    /// <summary>
    /// Only the decimal family gets the digit facets, only the calendar family gets the
    /// explicit-timezone facet, and only the string family gets the length facets; boolean allows
    /// just pattern, whitespace, assertion and preprocess.
    /// </summary>
    static UserAtomicType()
    {
        STRING_FACETS = newFacetSet();
        BOOLEAN_FACETS = newFacetSet();
        ORDERED_FACETS = newFacetSet();
        CALENDAR_FACETS = newFacetSet();
        DECIMAL_FACETS = newFacetSet();


        STRING_FACETS.Add(typeof(LengthFacet));
        STRING_FACETS.Add(typeof(MinLengthFacet));
        STRING_FACETS.Add(typeof(MaxLengthFacet));
        STRING_FACETS.Add(typeof(PatternFacet));
        STRING_FACETS.Add(typeof(EnumerationFacet));
        STRING_FACETS.Add(typeof(EnumerationFacetSet));
        STRING_FACETS.Add(typeof(WhitespaceFacet));
        STRING_FACETS.Add(typeof(AssertionFacet));
        STRING_FACETS.Add(typeof(PreprocessFacet));

        BOOLEAN_FACETS.Add(typeof(PatternFacet));
        BOOLEAN_FACETS.Add(typeof(WhitespaceFacet));
        BOOLEAN_FACETS.Add(typeof(AssertionFacet));
        BOOLEAN_FACETS.Add(typeof(PreprocessFacet));

        ORDERED_FACETS.Add(typeof(PatternFacet));
        ORDERED_FACETS.Add(typeof(EnumerationFacet));
        ORDERED_FACETS.Add(typeof(EnumerationFacetSet));
        ORDERED_FACETS.Add(typeof(WhitespaceFacet));
        ORDERED_FACETS.Add(typeof(MinInclusiveFacet));
        ORDERED_FACETS.Add(typeof(MaxInclusiveFacet));
        ORDERED_FACETS.Add(typeof(MinExclusiveFacet));
        ORDERED_FACETS.Add(typeof(MaxExclusiveFacet));
        ORDERED_FACETS.Add(typeof(AssertionFacet));
        ORDERED_FACETS.Add(typeof(PreprocessFacet));

        CALENDAR_FACETS.Add(typeof(PatternFacet));
        CALENDAR_FACETS.Add(typeof(EnumerationFacet));
        CALENDAR_FACETS.Add(typeof(EnumerationFacetSet));
        CALENDAR_FACETS.Add(typeof(WhitespaceFacet));
        CALENDAR_FACETS.Add(typeof(MinInclusiveFacet));
        CALENDAR_FACETS.Add(typeof(MaxInclusiveFacet));
        CALENDAR_FACETS.Add(typeof(MinExclusiveFacet));
        CALENDAR_FACETS.Add(typeof(MaxExclusiveFacet));
        CALENDAR_FACETS.Add(typeof(ExplicitTimezoneFacet));
        CALENDAR_FACETS.Add(typeof(AssertionFacet));
        CALENDAR_FACETS.Add(typeof(PreprocessFacet));

        DECIMAL_FACETS.Add(typeof(TotalDigitsFacet));
        DECIMAL_FACETS.Add(typeof(FractionDigitsFacet));
        DECIMAL_FACETS.Add(typeof(PatternFacet));
        DECIMAL_FACETS.Add(typeof(EnumerationFacet));
        DECIMAL_FACETS.Add(typeof(EnumerationFacetSet));
        DECIMAL_FACETS.Add(typeof(WhitespaceFacet));
        DECIMAL_FACETS.Add(typeof(MinInclusiveFacet));
        DECIMAL_FACETS.Add(typeof(MaxInclusiveFacet));
        DECIMAL_FACETS.Add(typeof(MinExclusiveFacet));
        DECIMAL_FACETS.Add(typeof(MaxExclusiveFacet));
        DECIMAL_FACETS.Add(typeof(AssertionFacet));
        DECIMAL_FACETS.Add(typeof(PreprocessFacet));
    }

    ///
    /// Create an atomic type that isn't one of the built-in types
    /// 
    /// <param name="config">The Saxon configuration</param>
    ///
    public UserAtomicType(EnterpriseConfiguration config) => setConfiguration(config);

    ///
    /// Test whether this type is an atomic type 
    /// 
    /// <returns>true, since this is an atomic type</returns>
    ///
    public override bool isAtomicType() => true;

    ///
    /// Ask whether this is a plain type, that is, a type that does not have element-only content
    /// 
    /// <returns>true, since atomic types cannot have element-only content</returns>
    ///
    public bool isPlainType() => true;

    public override bool isIdType()
    {
        return getBuiltInBaseType().isIdType();
    }

    public override bool isIdRefType()
    {
        return getBaseType().isIdRefType();
    }

    public override bool isBuiltInType()
    {
        return false;
    }

    public CoercionPlan getCoercionPlan(int version)
    {
        // Namespace sensitivity is checked before the version, so QName and NOTATION derivatives
        // get the QName plan for every version; other types use the plain atomic plan for versions
        // below 40 and the derived plan otherwise.
        if (isNamespaceSensitive())
        {
            return QNameCoercionPlan.getInstance();
        }

        return version < 40 ? AtomicCoercionPlan.getInstance() : DerivedAtomicCoercionPlan.getInstance();
    }

    public string getBasicAlphaCode() => getBuiltInBaseType().getBasicAlphaCode();

    public bool isPrimitiveType() => false;

    public UType getUType() => ((AtomicType)getPrimitiveItemType()).getUType();

    public bool isOrdered(bool optimistic) => ((AtomicType)getPrimitiveItemType()).isOrdered(false);

    public bool isAbstract() => false;

    /// <summary>
    /// Supplies the converter that validateContent and getTypedValue both start from.
    /// </summary>
    public StringConverter getStringConverter(ConversionRules rules)
    {
        if (stringConverter == null)
        {
            StringConverter converter;
            // Types whose primitive is xs:string convert directly: a type whose built-in base is
            // xs:string itself gets the simple subtype converter, and any other string-derived
            // type gets the derived variant. All other types parse with the primitive type's own
            // converter and then pass the result through a down-casting converter that targets
            // this type.
            if (((AtomicType)getPrimitiveItemType()).getFingerprint() == StandardNames.XS_STRING)
            {
                converter = getBuiltInBaseType() == BuiltInAtomicType.STRING
                    ? new StringConverter.StringToStringSubtype(rules, this)
                    : new StringConverter.StringToDerivedStringSubtype(rules, this);
            }
            else
            {
                StringConverter baseConverter = ((AtomicType)getPrimitiveItemType()).getStringConverter(rules);
                var downCaster = new Converter.DownCastingConverter(this, rules);
                converter = new StringConverter.StringToNonStringDerivedType(baseConverter, downCaster);
            }

            // When the rules are a ValidationContext carrying validation parameters, the converter
            // is built fresh and returned without being stored. In every other case the first
            // converter built is stored and returned on later calls, whatever rules those calls
            // pass.
            if (rules is ValidationContext context && context.hasValidationParams())
            {
                return converter;
            }
            stringConverter = converter;
        }

        return stringConverter;
    }

    public override bool validate(SchemaCompiler compiler)
    {
        if (!base.validate(compiler))
        {
            return false;
        }

        // Points the base reference at the base definition's working type, so that later calls
        // such as getPrimitiveItemType and the facet check below see that working type.
        if (getBaseType() is SimpleTypeDefinition simpleTypeDefinition)
        {
            SimpleType retypedBase = simpleTypeDefinition.getWorkingType();
            getBaseTypeReference().setTarget(retypedBase);
        }

        var primitiveType = (AtomicType)getPrimitiveItemType();
        ISet<Type>? permittedFacets = null;
        // Primitive types not listed here leave permittedFacets null, so any facet at all on such
        // a type is an error. For example, a maxInclusive facet on a type derived from xs:string
        // is not in STRING_FACETS, so compilation reports it and stops at that first offending
        // facet.
        switch (primitiveType.getFingerprint())
        {
            case StandardNames.XS_STRING:
            case StandardNames.XS_HEX_BINARY:
            case StandardNames.XS_BASE64_BINARY:
            case StandardNames.XS_ANY_URI:
            case StandardNames.XS_QNAME:
            case StandardNames.XS_NOTATION:
                permittedFacets = STRING_FACETS;
                break;
            case StandardNames.XS_BOOLEAN:
                permittedFacets = BOOLEAN_FACETS;
                break;
            case StandardNames.XS_FLOAT:
            case StandardNames.XS_DOUBLE:
            case StandardNames.XS_DURATION:
            case StandardNames.XS_YEAR_MONTH_DURATION:
            case StandardNames.XS_DAY_TIME_DURATION:
                permittedFacets = ORDERED_FACETS;
                break;
            case StandardNames.XS_DATE_TIME:
            case StandardNames.XS_TIME:
            case StandardNames.XS_DATE:
            case StandardNames.XS_G_YEAR_MONTH:
            case StandardNames.XS_G_YEAR:
            case StandardNames.XS_G_MONTH_DAY:
            case StandardNames.XS_G_DAY:
            case StandardNames.XS_G_MONTH:
                permittedFacets = CALENDAR_FACETS;
                break;
            case StandardNames.XS_DECIMAL:
            case StandardNames.XS_INTEGER:
                permittedFacets = DECIMAL_FACETS;
                break;
        }
        foreach (var f in getExtendedFacetList())
        {
            if (permittedFacets == null || !permittedFacets.Contains(f.GetType()))
            {
                compiler.error("The " + f.getName() + " facet is not applicable to types derived from " + primitiveType.getDisplayName(), this);
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Matches only atomic values whose own item type is a subtype of this type; a value labelled
    /// with the base type does not match, whatever its content.
    /// </summary>
    public bool matches(Item item) => item is AtomicValue value && Saxon.Hej.type.Type.isSubType(value.getItemType(), this);

    public override ValidationFailure? validateContent(UnicodeString value, NamespaceResolver? nsResolver, ConversionRules rules)
    {
        StringConverter converter = getStringConverter(rules);
        // QName and NOTATION derivatives need prefixes in scope, so a missing resolver raises an
        // exception here rather than producing a validation failure.
        if (isNamespaceSensitive())
        {
            if (nsResolver == null)
            {
                throw new UnsupportedOperationException("Cannot validate a QName without a namespace resolver");
            }
            converter = converter.setNamespaceResolver(nsResolver);
        }
        return converter.validate(value);
    }

    public override AtomicValue getTypedValue(UnicodeString value, NamespaceResolver? resolver, ConversionRules rules)
    {
        // Follows the same conversion path as validateContent, but returns the converted atomic
        // value instead of a failure report.
        StringConverter stringConverter = getStringConverter(rules);
        if (isNamespaceSensitive())
        {
            stringConverter = stringConverter.setNamespaceResolver(resolver);
        }
        return stringConverter.convertString(value).asAtomic();
    }

    public ItemType getPrimitiveItemType()
    {
        try
        {
            // For a plain base, climbs to that base's primitive type; a base that is not plain
            // yields this type itself.
            ItemType baseType = (ItemType)getBaseType();
            return baseType.isPlainType() ? (AtomicType)baseType.getPrimitiveItemType() : this;
        }
        catch (InvalidCastException)
        {
            // Reached when the base is not an ItemType. This type counts as its own primitive if
            // its base is xs:anySimpleType or its own fingerprint names a primitive atomic type;
            // any other case is logged and the cast failure is rethrown.
            if (getBaseType() == AnySimpleType.INSTANCE)
            {
                return this;
            }
            if (Saxon.Hej.type.Type.isPrimitiveAtomicType(getFingerprint()))
            {
                return this;
            }
            getConfiguration().getLogger().info("Internal failure on type " + getDescription());
            throw;
        }
    }

    public int getPrimitiveType()
    {
        // Unlike getPrimitiveItemType, this returns a fingerprint and treats any non-atomic base
        // as making this type its own primitive.
        SchemaType baseType = getBaseType();
        if (baseType.isAtomicType())
        {
            return ((AtomicType)baseType).getPrimitiveType();
        }

        return getFingerprint();
    }


    /// <summary>
    /// Stays empty until isNamespaceSensitive first completes its walk, and holds that answer
    /// afterwards.
    /// </summary>
    private Optional<bool> namespaceSensitive = Optional<bool>.empty();

    public override bool isNamespaceSensitive()
    {
        if (!namespaceSensitive.isPresent())
        {
            // Walks up the base chain, passing through the simple content type of any complex
            // parent, until the fingerprint is no longer above 1023, then tests that final
            // fingerprint.
            SimpleType st = this;
            int fp = st.getFingerprint();
            while (fp > 1023)
            {
                SchemaType parent = st.getBaseType();
                if (parent is ComplexType ct)
                {
                    try
                    {
                        st = ct.getSimpleContentType();
                    }
                    catch (MissingComponentException)
                    {
                        // A simple content type that cannot be resolved is treated as
                        // namespace-sensitive, and this answer is not cached, so a later call
                        // walks the chain again.
                        return true;
                    }
                }
                else
                {
                    st = (SimpleType)parent;
                }
                fp = st.getFingerprint();
            }

            // Only xs:QName or xs:NOTATION at the top of the walk make the type sensitive, and the
            // result is memoized for later calls.
            bool sensitive = fp == StandardNames.XS_QNAME || fp == StandardNames.XS_NOTATION;
            namespaceSensitive = Optional<bool>.of(sensitive);
            return sensitive;
        }
        else
        {
            return namespaceSensitive.get();
        }
    }

    public override bool isZeroLength()
    {
        // Returns true when length is 0, maxLength is 0, the enumeration values are all empty, or
        // a pattern facet has an empty value; the checks run in that order.
        Facet? lengthFacet = getFacet(typeof(LengthFacet));
        if (lengthFacet != null && lengthFacet.toLong() == 0)
        {
            return true;
        }

        Facet? maxLengthFacet = getFacet(typeof(MaxLengthFacet));
        if (maxLengthFacet != null && maxLengthFacet.toLong() == 0)
        {
            return true;
        }

        // For example, enumeration values "" and "" leave nonEmptyString false and return true,
        // while "" and "x" set it at "x" and fall through to the pattern test. An enumeration with
        // no values at all also returns true.
        var enumFacet = (EnumerationFacetSet?)getFacet(typeof(EnumerationFacetSet));
        bool nonEmptyString = false;
        if (enumFacet != null)
        {
            foreach (string s in enumFacet.getStringValues())
            {
                if (s.Length != 0)
                {
                    nonEmptyString = true;
                    break;
                }
            }
            if (!nonEmptyString)
            {
                return true;
            }
        }

        Facet? patternFacet = getFacet(typeof(PatternFacet));
        return patternFacet != null && patternFacet.getValue().isEmpty();
    }

    public PlainType getAtomizedItemType() => this;

    public bool isAtomizable(TypeHierarchy th) => true;

    public string getSharedInstance(string value)
    {
        EnumerationFacetSet? enumerationFacetSet = (EnumerationFacetSet?)getFacet(typeof(EnumerationFacet));
        return enumerationFacetSet == null ? value : enumerationFacetSet.getSharedInstance(value);
    }

    public override string ToString() => getTypeName().getEQName();

    ///
    /// Get a string representation of the type suitable for use in export files
    /// 
    /// <returns>The result of <seealso cref="#toString"/> for named types; for anonymous types,
    /// the "nearest named type"</returns>
    ///
    public string toExportString()
    {
        // Anonymous types have no name to export, so the export string of the nearest named type
        // is used instead.
        if (isAnonymousType())
        {
            return ((AtomicType)TypeHierarchy.getNearestNamedType(this)).toExportString();
        }
        else
        {
            return ToString();
        }
    }

    /// <summary>
    /// Types that share a fingerprint hash alike.
    /// </summary>
    public override int GetHashCode() => getFingerprint();

    public ValidationFailure? validate(AtomicValue primValue, UnicodeString lexicalValue, ConversionRules rules)
    {
        // Checks a value that has already been converted, in two stages. If the built-in base is
        // not primitive, such as xs:int, it is checked first and its failure is returned.
        // Otherwise, or if it passes, this type's own extended facet list is applied.
        var builtInType = (BuiltInAtomicType)getBuiltInBaseType();
        if (!builtInType.isPrimitiveType())
        {
            ValidationFailure? failure = builtInType.validate(primValue, lexicalValue, rules);
            if (failure != null)
            {
                return failure;
            }
        }
        return checkAgainstFacets(primValue, lexicalValue, this.getExtendedFacetList(), rules);
    }

    protected internal override void serializeVariety(SchemaModelSerializer serializer)
    {
        serializer.emitAttribute("variety", "atomic");
        serializer.emitAttribute("primitiveType", "#" + ((AtomicType)getPrimitiveItemType()).getName());
    }

    public IList<PlainType> getPlainMemberTypes() => Collections.singletonList<PlainType>(this);

    ///
    /// Get the type of the content of an item
    /// 
    /// <returns>EMPTY_SEQUENCE if the item has no content; otherwise the item type of
    /// the content. If the item has element-only content, this is UNTYPED_ATOMIC.</returns>
    ///
    public AtomicType getType() => this;

    public virtual Genre getGenre() => Genre.ATOMIC;

    public virtual BuiltInAtomicType getPrimitiveAtomicType() => (BuiltInAtomicType)((AtomicType)getPrimitiveItemType());

    public virtual Optional<string> explainMismatch(Item item, TypeHierarchy th)
    {
        // Always returns an explanation: the actual item type for an atomic value, or the item's
        // genre for anything else.
        return item is AtomicValue atomicValue ?
            Optional<string>.of("The supplied value is of type " + atomicValue.getItemType()) :
            Optional<string>.of("The supplied value is " + Err.describeGenre(item.getGenre()));
    }

    public virtual double getDefaultPriority()
    {
        // Types whose built-in base has alpha code "A" get -0.5. Otherwise each derivation step
        // below ANY_ATOMIC halves d, giving 0.5 minus 0.5 to the power of the depth. For example,
        // a type whose base's base is ANY_ATOMIC loops twice, so d = 0.25 and the priority is
        // 0.25; one more level gives 0.375. The loop relies on the chain reaching ANY_ATOMIC.
        if (getBasicAlphaCode().Equals("A"))
        {
            return -0.5;
        }

        double d = 1.0;
        SchemaType target = this;
        do
        {
            d *= 0.5;
            target = target.getBaseType();
        } while (target != BuiltInAtomicType.ANY_ATOMIC);
        return 0.5 - d;
    }

    public virtual MapItem? getLabel() => null;

    /// <summary>
    /// Maps priorities from the range -1 to 1 onto 0 to 1: the 0.25 priority above becomes 0.625,
    /// and -0.5 becomes 0.25.
    /// </summary>
    public virtual double getNormalizedDefaultPriority() => (getDefaultPriority() + 1.0) / 2.0;

    public virtual ItemType normalizeItemType() => this;

    public virtual ChoiceItemType asChoiceItemType() => ChoiceItemType.of(this);

}
