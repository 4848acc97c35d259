using System;
using System.Collections.Generic;
using System.Linq;
using Saxon.Eej.config;
using Saxon.Eej.ee.schema.fsa;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using Saxon.Hej.z;
using Saxon.Impl.Helpers;
using Saxon.Ejava.lang;

namespace Saxon.Eej.ee.schema;

///
/// A CompiledComplexType represents a complex type definition that has been compiled
/// into the form required for validation.
///
public class CompiledComplexType
{
    private readonly UserComplexType type;
    private readonly PreparedSchema schema;

    private const bool debug = false;

    private FiniteStateMachine machine;
    private bool built;

    // Map containing the element and attribute declarations contained in this complex
    // type (by this we mean here: those explicitly defined in the type, not those
    // in the base type or in extensions or restrictions of this type). The keys are
    // element or attribute names, and the values are the types associated with
    // each element or attribute. The map also includes declarations appearing
    // in this or any base type: if for some name there are mutually-contradictory
    // declarations, the value is recorded as null. Note, the usage here disregards
    // any wildcard appearing in the type. This map is built on demand and then
    // cached. It is used in static type analysis on XPath expressions, but not
    // in validation.

    private IDictionary<StructuredQName, SchemaType> contextDeterminedTypesForElements;
    private IDictionary<StructuredQName, SimpleType> contextDeterminedTypesForAttributes;

    ///
    /// Create a CompiledComplexType corresponding to a given complex type (incomplete version)
    ///
    /// the schema to which this complex type belongs
    /// the UserComplexType that this object represents
    public CompiledComplexType(PreparedSchema schema, UserComplexType type)
    {
        this.schema = schema;
        this.type = type;
        machine = new FiniteStateMachine(type, false);
    }

    ///
    /// Create a CompiledComplexType corresponding to a given complex type
    ///
    /// the schema to which this complex type belongs
    /// the UserComplexType that this object represents
    /// the finite state machine that validates instances of this type
    /// typically this is non-null when the complex type is a simpleton
    public CompiledComplexType(PreparedSchema schema, UserComplexType type, FiniteStateMachine fsm)
    {
        this.schema = schema;
        this.type = type;
        machine = fsm;
    }

    ///
    /// Get the configuration of the schema to which this compiled complex type belongs
    ///
    public EnterpriseConfiguration getConfiguration()
    {
        return (EnterpriseConfiguration)schema.getConfiguration();
    }

    ///
    /// Get the complex type that this object is compiled from
    ///
    /// the underlying complex type
    public UserComplexType getType()
    {
        return type;
    }

    ///
    /// Get the schema to which this compiled complex type originally belonged
    ///
    /// the schema (prepared schema) that originally contained this complex type; but note
    /// that the view of types available through this schema is the schema post compilation,
    /// which may differ from the view available during compilation.
    public PreparedSchema getSchema()
    {
        return schema;
    }

    ///
    /// Ask whether a given element is among the permitted children according to
    /// the content model. Note that the content model may contain element wildcards,
    /// so this is more a containment check than an equality check
    ///
    /// the fingerprint of the element name
    /// the name code
    /// the schema: required if the parent's content model contains named types that
    /// might be extensions of base types in the current content model.
    /// If true, look for the declaration in any extensions of this type
    /// the type annotation of the element within this content model, or null if the element
    /// is not found. This could be the wildcard xs:anyType
    public SchemaType getElementParticleType(int elementName, PreparedSchema schema, bool considerExtensions)
    {
        // The particle's own declaration wins outright; extensions and the open content wildcard
        // are consulted only when the particle does not declare the name.
        SchemaType result = type.getParticle()?.getElementParticleType(elementName, schema);
        if (result != null)
        {
            return result;
        }

        // Without considerExtensions a name the particle does not declare gives null, even if the
        // open content wildcard would accept it.
        if (considerExtensions)
        {
            // check whether the open content wildcard allows the element
            Wildcard o = type.getOpenContentWildcard();
            // A name accepted by the open content wildcard yields xs:anyType, since the wildcard
            // gives no declared type to report.
            if (o != null && o.matches(elementName, true, schema, type))
            {
                return AnyType.INSTANCE;
            }

            // check whether the extended versions of this type allow the element
            foreach (UserComplexType extension in schema.getExtensionsOfType(type))
            {
                SchemaType extensionResult = extension.getElementParticleType(elementName, schema, false);
                if (extensionResult != null)
                {
                    if (result == null)
                    {
                        result = extensionResult;
                    }
                    else if (result != extensionResult)
                    {
                        return AnyType.INSTANCE;
                    }
                }
            }

            return result;
        }
        else
        {
            return null;
        }
    }



    /// 
    /// Ask for the occurrence count of an element particle within the content model of this complex type
    /// 
    /// the fingerprint of the element name
    /// the name code
    /// the schema (including any prepared schema, for a new complex type)
    /// true if we should consider the types derived by extension from this type
    /// the cardinality of the element within this content model 
    /// EMPTY if the type has no particle
    public int getElementParticleCardinality(int elementName, PreparedSchema schema, bool considerExtensions)
    {
        // EMPTY when there is no particle lets Cardinality.union below widen it with whatever the
        // extensions allow.
        int c;
        Particle p = type.getParticle();
        if (p == null)
        {
            c = StaticProperty.EMPTY;
        }
        else
        {
            c = p.getElementParticleCardinality(elementName, schema);
        }

        // check whether the open content wildcard allows the element
        Wildcard o = type.getOpenContentWildcard();
        // The open content wildcard test runs whether or not considerExtensions is set, and a
        // match overrides any count taken from the particle.
        if (o != null && o.matches(elementName, true, schema, type))
        {
            return StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        // take account of all the particles defined in extensions of this type.

        if (considerExtensions)
        {
            foreach (UserComplexType extension in schema.getExtensionsOfType(type))
            {
                // ALLOWS_ZERO_OR_MORE is the widest cardinality, so no union with a further
                // extension can change it.
                if (c == StaticProperty.ALLOWS_ZERO_OR_MORE)
                {
                    return c; // no point looking any more
                }

                int extCard = extension.getElementParticleCardinality(elementName, schema, false);
                // Union, not sum: an instance has either this type or one extension, never both at
                // once. For example, exactly-one here and zero-or-one in an extension gives
                // zero-or-one.
                c = Cardinality.union(c, extCard);
            }
        }

        return c;
    }

    /// 
    /// Gather all the element particles in the content model of this complex type into a set
    /// 
    /// the schema
    /// the set which represents the output
    /// true if wildcards in the particle map should be ignored, and reported as -1,
    /// false if element wildcards should be expanded based on information in the schema
    public void gatherAllPermittedChildren(PreparedSchema schema, IntHashSet children, bool ignoreWildcards)
    {
        Particle p = type.getParticle();
        if (p == null)
        {
            // A type with no particle returns before its extensions are visited, so elements added
            // only by extensions of such a type are not gathered.
            return;
        }

        p.gatherAllPermittedElements(schema, children, ignoreWildcards);

        foreach (UserComplexType extension in schema.getExtensionsOfType(type))
        {
            extension.gatherAllPermittedChildren(schema, children, ignoreWildcards);
        }
    }

    /// 
    /// Gather all the descendant element particles in the content model of this complex type into a set,
    /// chasing through element declarations that refer to named complex types
    /// 
    /// the schema
    /// the set which represents the output
    public void gatherAllPermittedDescendants(PreparedSchema schema, IntHashSet descendants)
    {
        if (type.getParticle() == null)
        {
            return;
        }
        IntHashSet children = new IntHashSet(16);
        gatherAllPermittedChildren(schema, children, false);

        // A -1 entry stands for a wildcard, which can admit any name at any depth, so the exact
        // set is replaced by that single marker.
        if (children.contains(-1))
        {
            descendants.add(-1);
            return;
        }

        IntIterator iter = children.iterator();
        while (iter.hasNext())
        {
            int child = iter.next();
            // add returns false for a name already present, so each child is expanded only once;
            // this also keeps recursive content models from looping.
            if (descendants.add(child))
            {
                SchemaType t = getElementParticleType(child, schema, true);
                if (t == null)
                {
                    throw new AssertionError("Child particle " + child + " not found");
                }

                if (t is ComplexType)
                {
                    if (t is UserComplexType)
                    {
                        ((UserComplexType)t).gatherAllPermittedDescendants(schema, descendants);
                    }
                    else
                    {
                        // A complex type that is not user-defined gives no content model to walk,
                        // so the result degrades to the wildcard marker.
                        descendants.add(-1);
                        return;
                    }
                }
            }
        }
    }

    /// 
    /// Get the type name of an element appearing anywhere within this content model
    /// 
    /// the name code of a child element name
    /// the prepared schema
    /// the schema type that this element can have, if known, or xs:anyType otherwise.
    /// Return xs:anyType if the element is allowed with two or more different types, or
    /// if its type is not known.
    public SchemaType getDescendantElementType(PreparedSchema schema, int elementName)
    {
        // parentsConsidered is shared across the whole recursive walk so that each complex type is
        // expanded once, even when types refer to each other cyclically.
        var parentsConsidered = new HashSet<SchemaType>();
        ISet<SchemaType> foundTypes = new HashSet<SchemaType>();
        getDescendantElementTypes(schema, elementName, parentsConsidered, foundTypes);
        if (foundTypes.Count == 0)
        {
            return null;
        }

        // A single distinct type is the answer; two or more distinct types, or none found below,
        // fall through to xs:anyType or null as described above.
        if (foundTypes.Count == 1)
        {
            using IEnumerator<SchemaType> iterator = foundTypes.GetEnumerator();
            if (iterator.MoveNext())
            {
                return iterator.Current;
            }
        }

        return AnyType.INSTANCE;
    }

    private void getDescendantElementTypes(PreparedSchema schema, int elementName,
                                            ISet<SchemaType> parentsConsidered,
                                            ISet<SchemaType> foundTypes)
    {
        if (type.getParticle() == null)
        {
            return;
        }

        SchemaType type0 = getElementParticleType(elementName, schema, true);
        if (type0 != null)
        {
            foundTypes.Add(type0);
            // Once xs:anyType is found the overall answer is already fixed as xs:anyType, so
            // deeper levels need not be searched.
            if (type0 == AnyType.INSTANCE)
            {
                return;
            }
        }

        var children = new IntHashSet(16);
        gatherAllPermittedChildren(schema, children, false);

        if (children.contains(-1))
        {
            // A wildcard child could be any element, including the one sought, so its type cannot
            // be known.
            foundTypes.Add(AnyType.INSTANCE);
            return;
        }

        IntIterator iter = children.iterator();
        while (iter.hasNext())
        {
            int child = iter.next();
            SchemaType t = getElementParticleType(child, schema, true);
            if (t == null)
            {
                throw new AssertionError("Child particle " + child + " not found");
            }

            if (!parentsConsidered.Contains(t))
            {
                parentsConsidered.Add(t);
                if (t is ComplexType)
                {
                    if (t is UserComplexType)
                    {
                        getSchema().getCompiledComplexType((UserComplexType)t).getDescendantElementTypes(schema, elementName, parentsConsidered, foundTypes);
                    }
                    else
                    {
                        // A built-in complex type such as xs:anyType has no content model to
                        // descend into, so the type itself is recorded as a possible type.
                        foundTypes.Add(t);
                    }
                }
            }
        }
    }

    /// 
    /// Get the cardinality of a descendant element within the content model
    /// 
    /// the fingerprint of the element name
    /// the name code of a child element name
    /// the schema
    /// the cardinality of the element anywhere within the content model
    public int getDescendantElementCardinality(PreparedSchema schema, int elementFingerprint)
    {
        int c = StaticProperty.EMPTY;
        IntHashSet children = new IntHashSet();
        gatherAllPermittedChildren(schema, children, false);
        if (children.contains(-1))
        {
            return StaticProperty.ALLOWS_ZERO_OR_MORE;
        }

        IntIterator iter = children.iterator();
        while (iter.hasNext())
        {
            int child = iter.next();
            int c0 = getElementParticleCardinality(child, schema, true);
            // Sum rather than union: the sought element can appear both directly and again inside
            // other children of the same instance.
            if (child == elementFingerprint)
            {
                c = Cardinality.sum(c, c0);
                // Once the count allows many, further additions cannot narrow it, so the search
                // stops early.
                if (Cardinality.allowsMany(c))
                {
                    return c;
                }
            }

            SchemaType type = getElementParticleType(child, schema, true);
            if (type != null && type.isComplexType())
            {
                IntHashSet descendants = new IntHashSet();
                ((ComplexType)type).gatherAllPermittedDescendants(schema, descendants);
                // -1 marks a wildcard or an xs:anyType child somewhere below, so the count cannot
                // be bounded.
                if (descendants.contains(-1))
                {
                    return StaticProperty.ALLOWS_ZERO_OR_MORE;
                    // This indicates the presence of a wildcard or a complexType="xs:anyType"
                }

                if (descendants.contains(elementFingerprint))
                {
                    // A child that can contain itself can nest to any depth, so the count cannot
                    // be bounded.
                    if (descendants.contains(child))
                    {
                        return StaticProperty.ALLOWS_ZERO_OR_MORE;
                    }

                    // Each occurrence of the child can hold the descendant, so the counts
                    // multiply. For example, a child occurring zero-or-more times holding exactly
                    // one descendant gives zero-or-more for that path.
                    c = Cardinality.sum(c, Cardinality.multiply(c0, ((ComplexType)type).getDescendantElementCardinality(schema, elementFingerprint)));
                    if (c == StaticProperty.ALLOWS_ZERO_OR_MORE)
                    {
                        return c;
                    }

                    // note the potential for early exit is weak here because we need
                    // to consider all the elements permitted per element en route to the
                    // one we are after
                }
            }
        }

        return c;
    }

    ///
    /// Get the SimpleType of an attribute within the content of this complex type, given its name
    ///
    /// the name of the attribute
    /// the schema (including any prepared schema reference for a new complex type)
    /// the simple type of the attribute, or null if no attribute with that name is found.
    /// The result can also be AnySimpleType (a conventional non-null value)
    /// if the content model allows this name but the schema does not declare the corresponding attribute.
    /// The result can also be null if the content model allows instances of the attribute name to have two
    /// different declarations.
    public SimpleType getAttributeUseType(StructuredQName attributeName, PreparedSchema schema)
    {
        AttributeGroupDecl agd = type.getCombinedAttributeGroup();

        AttributeUse au = agd.getAttributeUse(attributeName);
        // A prohibited use falls through to the extension and wildcard checks rather than being
        // reported as absent at once.
        if (au != null && !au.isProhibited())
        {
            return ((AttributeDecl)au.getTarget()).getType();
        }

        // Check whether the declaration is found in an extension of the base type
        SimpleType result = null;

        foreach (UserComplexType extension in schema.getExtensionsOfType(type))
        {
            SimpleType extensionResult = extension.getAttributeUseType(attributeName, schema);
            if (extensionResult != null)
            {
                if (result == null)
                {
                    result = extensionResult;
                }
                else if (result != extensionResult)
                {
                    return AnySimpleType.INSTANCE;
                }
            }
        }

        if (result != null)
        {
            return result;
        }

        // The wildcard is consulted only when neither this type nor any extension declares the
        // name.
        AttributeWildcard aw = agd.getAttributeWildcard(new Stack<AttributeGroupDecl>());
        if (aw == null)
        {
            return null;
        }
        else
        {
            Wildcard wc = aw.getWildcard();
            if (wc.matches(attributeName, false, schema, null))
            {
                switch (wc.getProcessContents())
                {
                    case "skip":
                        return AnySimpleType.INSTANCE;
                    // Strict processing needs a global declaration; without one the name cannot
                    // validly occur, so null is returned.
                    case "strict":
                        AttributeDecl ad = (AttributeDecl)schema.getAttributeDecl(attributeName);
                        if (ad == null)
                        {
                            return null;
                        }
                        else
                        {
                            return ad.getType();
                        }

                    // Lax processing (the default case) uses a global declaration when one exists,
                    // and xs:anySimpleType otherwise.
                    default:
                        AttributeDecl ad2 = (AttributeDecl)schema.getAttributeDecl(attributeName);
                        return ad2 == null ? AnySimpleType.INSTANCE : ad2.getType();
                }
            }
        }

        return null;
    }

    ///
    /// Ask for the cardinality of attribute uses defined in or applicable to this complex type
    /// for a specific attribute name
    ///
    /// the resolved name of the attribute
    /// the schema (including any prepared schema, for a new complex type)
    /// the cardinality: ALLOWS_ONE if the attribute must be present (NOT yet supported);
    /// ALLOWS_ZERO_OR_ONE if it is permitted but optional; ALLOWS_ZERO if it is prohibited;
    /// ALLOWS_ZERO_OR_ONE if an attribute wildcard is present that allows the name.
    public int getAttributeUseCardinality(StructuredQName attributeName, PreparedSchema schema)
    {
        AttributeGroupDecl agd = type.getCombinedAttributeGroup();
        AttributeUse au = agd.getAttributeUse(attributeName);
        if (au != null)
        {
            // A declared use, including a prohibited one, settles the cardinality here without
            // consulting extensions.
            return au.getCardinality();
        }

        // Check whether the declaration is found in an extension of the base type
        int result = 0;

        foreach (UserComplexType extension in schema.getExtensionsOfType(type))
        {
            int extensionCard = extension.getAttributeUseCardinality(attributeName, schema);
            // Cardinality values are bit flags, so OR-ing them combines what the extensions allow;
            // 0 means no extension declares the attribute.
            result |= extensionCard;
        }

        if (result != 0)
        {
            return result;
        }

        AttributeWildcard aw = agd.getAttributeWildcard();
        if (aw == null)
        {
            return StaticProperty.ALLOWS_ZERO;
        }
        else
        {
            Wildcard wc = aw.getWildcard();
            if (wc.matches(attributeName, false, schema, null))
            {
                return StaticProperty.ALLOWS_ZERO_OR_ONE;
            }
        }

        return StaticProperty.ALLOWS_ZERO;
    }

    ///
    /// Determine whether this complex type has any attribute uses (including prohibited ones)
    /// or attribute wildcards
    ///
    /// true if attributes are permitted
    public bool allowsAttributes()
    {
        AttributeGroupDecl agd = type.getCombinedAttributeGroup();

        if (agd.getAttributeUses().Count != 0)
        {
            return true;
        }

        if (agd.getAttributeWildcard() != null)
        {
            return true;
        }

        foreach (UserComplexType extension in schema.getExtensionsOfType(type))
        {
            if (extension.allowsAttributes(schema))
            {
                return true;
            }
        }

        return false;
    }

    ///
    /// Determine whether the content model contains any element wildcards
    ///
    /// true if an element wildcard is present
    public bool containsElementWildcard()
    {
        if (type.getParticle() != null && type.getParticle().containsElementWildcard())
        {
            return true;
        }

        foreach (UserComplexType extension in schema.getExtensionsOfType(type))
        {
            if (extension.containsElementWildcard(schema))
            {
                return true;
            }
        }

        return false;
    }

    /// 
    /// Build and store a map containing the element declarations contained in the content model
    /// 
    public void makeContextDeterminedTypeMapForElements(PreparedSchema schema)
    {
        // The map is built at most once; later calls leave the cached map unchanged even if the
        // schema has since changed.
        if (contextDeterminedTypesForElements != null)
        {
            return;
        }

        contextDeterminedTypesForElements = new Dictionary<StructuredQName, SchemaType>();
        gatherContextDeterminedTypesForElements(contextDeterminedTypesForElements, schema);

    }

    private void gatherContextDeterminedTypesForElements(IDictionary<StructuredQName, SchemaType> map,
                                                          PreparedSchema schema)
    {
        // Base type entries go in first, so a name redeclared here is then handled by MapUtils.Put
        // against the base type's value.
        SchemaType bt = type.getBaseType();
        if (bt is UserComplexType)
        {
            schema.getCompiledComplexType((UserComplexType)bt).gatherContextDeterminedTypesForElements(map, schema);
        }

        Particle p = type.getParticle();
        if (p != null)
        {
            IntHashSet allowed = new IntHashSet();
            // Wildcards are ignored here, so names admitted only by a wildcard get no entry in the
            // map.
            p.gatherAllPermittedElements(schema, allowed, true);
            IntIterator iter = allowed.iterator();
            while (iter.hasNext())
            {
                int fp = iter.next();
                SchemaType type = getElementParticleType(fp, schema, false);
                MapUtils.Put(map, getConfiguration().getNamePool().getStructuredQName(fp), type);
            }
        }
    }

    ///
    /// Return the type of element permitted in this content model. The context
    /// of the call implies that the element is known to exist, so the declaration
    /// must be present somewhere in this content model. The implementation
    /// returns xs:anyType if the element is defined
    /// with two mutually-inconsistent definitions in different branches of
    /// the content model; if the element is not present in this compiled content
    /// model, it returns null.
    ///
    /// the name code of the element name
    /// the schema type of elements with this name, in the absence of any type
    /// substitutions within this instance
    public SchemaType getContextDeterminedTypeForElement(StructuredQName fp)
    {
        // Null is returned both when the map has not been built yet and when the name is not in
        // it.
        if (contextDeterminedTypesForElements == null)
        {
            return null;
        }

        return MapUtils.Get(contextDeterminedTypesForElements, fp);
    }

    /// 
    /// Build and store a map containing the attribute uses contained in the content model
    /// 
    public void makeContextDeterminedTypeMapForAttributes(PreparedSchema schema)
    {
        if (contextDeterminedTypesForAttributes != null)
        {
            return;
        }

        contextDeterminedTypesForAttributes = new Dictionary<StructuredQName, SimpleType>();
        gatherContextDeterminedTypesForAttributes(contextDeterminedTypesForAttributes, schema);

    }

    private void gatherContextDeterminedTypesForAttributes(
        IDictionary<StructuredQName, SimpleType> map, PreparedSchema schema)
    {
        SchemaType bt = type.getBaseType();

        if (bt is UserComplexType)
        {
            schema.getCompiledComplexType((UserComplexType)bt).gatherContextDeterminedTypesForAttributes(map, schema);

        }

        // Only this type's own attribute group is walked here; inherited uses come from the base
        // type call above.
        foreach (AttributeUse au in type.getAttributeGroup().getAttributeUses())
        {
            if (!au.isProhibited())
            {
                StructuredQName fp = au.getTargetComponentName();
                // note, the next call ignores wildcards in the content model, though the schema may take wildcards into account
                SimpleType ast = getAttributeUseType(fp, schema);
                MapUtils.Put(map, fp, ast);
            }
        }
    }

    ///
    /// Return the type of attribute permitted in this content model. The context
    /// of the call implies that the attribute is known to exist, so the declaration
    /// must be present somewhere in this content model. The implementation
    /// returns xs:anySimpleType if the attribute is defined
    /// with two mutually-inconsistent definitions in different branches of
    /// the content model; if the attribute is not present in this compiled content
    /// model, it returns null.
    ///
    /// the name code of the attribute name
    /// the schema type of this attribute, in the absence of any type
    /// substitutions within this instance
    public SimpleType getContextDeterminedTypeForAttribute(StructuredQName fp)
    {
        if (contextDeterminedTypesForAttributes == null)
        {
            return null;
        }

        return MapUtils.Get(contextDeterminedTypesForAttributes, fp);
    }

    // The code below relates to static type checking. The general idea is that
    // static type checking is concerned with applying the content type of a type
    // annotation, and the aim is that obvious errors should be detected statically.
    // The other more important aim is that where validation is needed, obvious
    // errors are reported with appropriate error messages.

    ///
    /// Perform static analysis of an expression used to supply the content of an element or document node
    /// defined using this element or document type. This is an optional static check, which can only give
    /// positive results if the content of the element is written using XSLT instructions such as
    /// literal result elements or explicit xsl:element instructions
    ///
    /// the content expression
    /// the kind of node being constructed
    /// the schema. (Although redundant, this is required to avoid a cyclic dependency)
    public void analyzeContentExpression(Expression expression, int kind, Schema schema)
    {
        TypeHierarchy th = getConfiguration().getTypeHierarchy();

        // For every attribute particle present in the complex type, verify that the
        // expression delivers an attribute value with that name and with a suitable type

        foreach (AttributeUse au in type.getAttributeGroup().getAttributeUses())
        {
            if (au.isRequired())
            {
                // Content whose item type cannot include attribute nodes can never supply the
                // required attribute, whatever form the expression takes.
                if (th.relationship(expression.getItemType(), NodeKindType.ATTRIBUTE) == Affinity.DISJOINT)
                {
                    throw new XPathException("Type " + type.getDescription() + " defines a mandatory attribute " +
                        au.getTargetComponentName().getDisplayName() + ", but there is no instruction to create such an attribute")
                    .withLocation(expression.getLocation()).asStaticError();
                }
                if (expression is Block block)
                {
                    Operand[] children = block.getOperanda();
                    bool found = false;
                    if (children != null)
                    {
                        foreach (Operand o in children)
                        {
                            Expression child = o.getChildExpression();
                            if (child is FixedAttribute fa)
                            {
                                if (fa.getAttributeFingerprint() != au.getAttributeDeclaration().getFingerprint())
                                {
                                    continue;
                                }

                                found = true;
                                break;
                            }

                            // An operand that might yield attributes, such as a computed
                            // attribute, is taken as possibly supplying the required one, since
                            // its name cannot be checked statically.
                            if (th.relationship(child.getItemType(), NodeKindType.ATTRIBUTE) != Affinity.DISJOINT)
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (!found)
                    {
                        throw new XPathException("Type " + type.getDescription() + " defines a mandatory attribute " +
                            au.getTargetComponentName().getDisplayName() + ", but there is no instruction to create such an attribute")
                        .withLocation(expression.getLocation()).asStaticError();
                    }
                }
            }
        }

        if (expression is Block block2)
        {

            // Exit if the children of this node are just attributes and namespaces, as there
            // is nothing to check in this case: we rely on late validation if the result
            // happens to be an element

            Operand[] children = block2.getOperanda();
            if (children == null)
            {
                return;
            }

            // Check any literal child elements found in the content. This is in turn checked
            // against the element type found in the content model, if there is one.

            foreach (Operand o in children)
            {
                o.getChildExpression().checkPermittedContents(type, false);
            }

            // If the content model is defined in terms of a state machine, check that the expression
            // generates a sequence of child elements that makes the state machine reach the final state

            if (getFiniteStateMachine() != null && !type.isAllContent())
            {
                State state = getInitialState();
                foreach (Operand o in children)
                {
                    Expression child = o.getChildExpression();
                    if (child is FixedElement)
                    {
                        NodeName childName = ((FixedElement)child).getFixedElementName();
                        int pool = ((FixedElement)child).getFixedElementName().getFingerprint();
                        Edge edge = state.getTransition(pool, type, (PreparedSchema)schema);
                        if (edge == null)
                        {
                            // check for matching open content wildcard
                            FiniteStateMachine m = getFiniteStateMachine();
                            Wildcard oc = m.getOpenContentWildcard();
                            if (oc != null && oc.matches(childName, true, schema, type))
                            {
                                // Interleaved open content may appear between any two elements, so
                                // the state is left unchanged.
                                if (m.isOpenContentInterleaved())
                                {
                                    // element can appear anywhere between transitions in the content
                                    continue;
                                }

                                // Suffix open content is accepted only after the content model has
                                // reached a final state; from then on every remaining element must
                                // match the wildcard.
                                if (state.isFinalState())
                                {
                                    // we can introduce a suffix automaton: once we reach the final state of the
                                    // actual content model, the remainder of the element content must match the
                                    // open content model wildcard
                                    state = SuffixState.getInstance();
                                    continue;
                                }
                            }

                            // An extension may add elements after the base content, so once the
                            // base model is satisfied, further checking is abandoned instead of
                            // reporting an error.
                            if (state.isFinalState() && ((PreparedSchema)schema).getExtensionsOfType(type).Count != 0)
                            {
                                // this element definition might be acceptable in an extension of the type
                                break;
                            }

                            string s = state.listAllowedElements();
                            string message;
                            if (state is SuffixState)
                            {
                                message = "The content model does not allow element " +
                                          Err.wrap(childName.getDisplayName(), Err.ELEMENT) +
                                          " to appear after an element that matches the suffix open content wildcard. ";
                            }
                            else
                            {
                                message = "The content model does not allow element " +
                                          Err.wrap(childName.getDisplayName(), Err.ELEMENT) +
                                          " to appear here" +
                                          (oc == null ? "" : " (it does not match the open content wildcard)") +
                                          ". " + s;
                            }
                            throw new XPathException(message, "XPTY0004")
                                .withLocation(child.getLocation());
                        }
                        else
                        {
                            try
                            {
                                state = edge.makeTransition(state);
                            }
                            catch (ValidationException e)
                            {
                                throw new XPathException(e.Message, "XPTY0004")
                                    .withLocation(expression.getLocation());
                            }
                        }
                    }
                    else
                    {
                        ItemType type = child.getItemType();
                        // A child that might yield elements whose names are not known statically
                        // makes the rest of the sequence uncheckable, so analysis stops without an
                        // error.
                        if (th.relationship(type, NodeKindType.ELEMENT) != Affinity.DISJOINT)
                        {
                            // the expression might deliver some element nodes, so we can't check statically
                            return;
                        }
                    }
                }

                // Reached only when every child was checked statically, or a break left the loop
                // early; the machine must then be in a final state.
                if (!state.isFinalState())
                {
                    int n = children.Length;
                    if (n == 0)
                    {
                        throw new XPathException("The generated content is empty: the schema requires at least one child element")
                            .withErrorCode("XPTY0004")
                            .withLocation(expression.getLocation());
                    }

                    throw new XPathException("The generated content is incomplete: the schema requires further child elements")
                        .withErrorCode("XPTY0004")
                        .withLocation(children[n - 1].getChildExpression().getLocation());
                }
            }
        }
        else
        {
            // check the permitted content of only the child expression
            // If the expression might create multiple child elements, such as
            // concat('<a/>','<b/>'), checkPermittedContents() must take this
            // into account

            expression.checkPermittedContents(type, true);
        }
    }

    ///
    /// Set the finite state machine representing the content model of this complex type
    ///
    /// the finite state machine
    public void setFiniteStateMachine(FiniteStateMachine machine)
    {
        this.machine = machine;
    }

    ///
    /// Build the validation code (finite state machines etc)
    ///
    public void buildValidationMachinery(SchemaCompiler compiler, PreparedSchema schema)
    {
        // The built flag stops repeated or recursive builds; an invalid type never gets machinery.
        if (built || type.getValidationStatus() == SchemaValidationStatus.INVALID)
        {
            return;
        }

        SchemaType bt = type.getBaseType();
        if (bt is UserComplexType)
        {
            // The base type is compiled first because the extended particle and inherited
            // attributes depend on its machinery.
            schema.compileComplexType(compiler, (UserComplexType)bt);
        }

        // Set before the particle is compiled so that recursive references back to this type
        // return early instead of recursing again.
        built = true;

        if (type.isSimpleContent() || type.isEmptyContent())
        {
            // if simple content, the machine (created in the constructor)
            // is a simple one-state FSA that accepts character data; if empty
            // content, we create one that accepts nothing
            machine.getInitialState().setFinalState(true);

        }
        else if (type.isAllContent())
        {
            type.makeExtendedParticle(compiler);
        }
        else if (type.makeExtendedParticle(compiler) == null)
        {
            machine.getInitialState().setFinalState(true);
            machine.setOpenContentWildcard(type.getOpenContentWildcard(),
                                          type.getOpenContentMode() == OpenContentVariety.INTERLEAVE);
        }
        else
        {
            // The automaton is built later through makeAutomaton, once particles have been
            // compiled, rather than immediately.
            compiler.scheduleAutomaton(this);
            if (type.getParticle() != null)
            {
                type.getParticle().compile(compiler);
            }
        }

        // The combined attribute group must exist before the attribute map is built, because
        // getAttributeUseType reads it.
        type.makeCombinedAttributeGroup();
        makeContextDeterminedTypeMapForAttributes(schema);
        makeContextDeterminedTypeMapForElements(schema);
    }

    /// 
    /// Build the finite state machine from the particle structure
    /// 
    protected internal void makeAutomaton(SchemaCompiler compiler)
    {
        Particle particle = type.getParticle();

        var nfsaInitialState = new NonDeterminizedState(machine);
        // The start state of the Thompson-style build is the end of the content, so an empty
        // particle accepts an empty sequence.
        nfsaInitialState.setFinalState(true);

        try
        {
            AutomatonState originalStartState = FiniteStateMachine.compileParticle(compiler, particle, nfsaInitialState, type, machine);
            machine.setInitialState(originalStartState);

            // determinize returns a new machine, so the open content wildcard is set on the
            // result; setting it earlier would lose it.
            machine = FiniteStateMachine.determinize(compiler, machine);
            machine.setOpenContentWildcard(type.getOpenContentWildcard(),
                                          type.getOpenContentMode() == OpenContentVariety.INTERLEAVE);
        }
        catch (SchemaException err)
        {
            compiler.error("Error in complex type " + type.getDescription() + ": " + err.Message, type);
            // The error is reported to the compiler and also rethrown so the caller sees the
            // failure.
            throw;
        }
    }

    /// 
    /// Recompile the schema component (during post-compilation fixup)
    /// 
    public void recompile(SchemaCompiler compiler)
    {
        // Clearing built is what makes the next buildValidationMachinery call run again instead of
        // returning at once.
        built = false;
        buildValidationMachinery(compiler, this.schema);
    }

    /// 
    /// For use when abandoning validation of a schema because of errors (as used, for example,
    /// to suppress subsequent validation of literal results constructed against a schema)
    /// 
    public void cancelValidation()
    {
        built = false;
    }

    ///
    /// Get the finite state machine
    ///
    /// the FSM
    public FiniteStateMachine getFiniteStateMachine()
    {
        return machine;
    }

    ///
    /// Get the initial state (of an absolutely new counter set,
    /// some of which may need to be reset)
    ///
    public State getInitialState()
    {
        AutomatonState fsmStart = machine.getInitialState();
        if (fsmStart.requiresCounter())
        {
            // Machines with counted repetitions need fresh counters for each element instance, so
            // a new CountingState starting at zero is returned each time.
            return new CountingState(fsmStart, 0);
        }

        return fsmStart;
    }
}
