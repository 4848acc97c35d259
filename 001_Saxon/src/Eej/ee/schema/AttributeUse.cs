using System;
using Saxon.Eej.config;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.expr.sort;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.str;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;


namespace Saxon.Eej.ee.schema{

/// <summary>
/// An attribute use wraps a reference to an attribute declaration and adds what is local to the
/// reference: the use status, a fixed or default value constraint, an inheritable override and a
/// namespace resolver.
/// </summary>
public sealed class AttributeUse: SimpleComponentReference, ComponentWithValueConstraint, UserSchemaComponent
{

    private Optionality useFlag = Optionality.OPTIONAL;
    private ValueConstraint valueConstraint;
    private NamespaceResolver namespaceResolver;
    private AttributeGroupDecl containingAttributeGroupDecl;

    /// <summary>
    /// Tri-state rather than bool so that -1 can defer to the declaration; isInheritable reads it
    /// that way.
    /// </summary>
    int inheritable = -1;      // 1=inheritable, 0=non-inheritable, -1=default from schema

    /// <summary>
    /// Create an attribute use within a particular schema.
    /// </summary>
    /// <param name="config">The Saxon configuration</param>
    public AttributeUse(EnterpriseConfiguration config)
    {
        setConfiguration(config);
        // Both constructors set the same symbol space, so a use created empty and one created from
        // a declaration resolve names in the same space.
        symbolSpace = 802;
    }

    /// <summary>
    /// Create an attribute use within a particular schema.
    /// </summary>
    /// <param name="config">The Saxon configuration</param>
    /// <param name="declaration">The attribute declaration being wrapped</param>
    public AttributeUse(EnterpriseConfiguration config, AttributeDecl declaration)
    {
        setConfiguration(config);
        symbolSpace = 802;
        this.setTargetComponentName(declaration.getComponentName());
        this.setTarget(declaration);
    }

    /**
     * Attempt to resolve the attribute use against the schema
     * @param compiler the schema compiler
     */

    public override void tryToResolve(SchemaCompiler compiler, bool fatal)
    {
        base.tryToResolve(compiler, fatal);
        if (isResolved())
        {
            // The cast relies on the symbol space set in the constructors, which makes a resolved
            // target always an AttributeDecl.
            AttributeDecl ref0 = (AttributeDecl)target;
            if (!ref0.isGlobal())
            {
                // A local declaration is told which attribute group holds this use; global
                // declarations are left alone because they can be shared.
                ref0.setContainingAttributeGroup(getContainingAttributeGroupDecl());
            }
        }
        else
        {
            string eqName = getTargetComponentName().getEQName();
            // A dangling reference is tolerated only when the compiler allows it and this is not
            // the fatal pass; otherwise it is an error.
            if (compiler.isAllowDanglingReferences() && !fatal)
            {
                compiler.warning("Unknown attribute declaration " + eqName +
                        " (substituting dummy declaration)", "SXSD1001", this);
                // treat a reference to an attribute declaration as defining an "anonymous" one which is then denoted by this element.
                AttributeDecl dummy = new AttributeDecl(compiler.getConfiguration(), false);
                dummy.setAttributeName(getTargetComponentName());
                // The dummy is typed as xs:string so that later validation of the use still has a
                // type to work with.
                dummy.setSimpleType(BuiltInAtomicType.STRING);
                target = dummy;
            }
            else
            {
                throw new SchemaException("Unknown attribute declaration " + eqName, this);
            }
        }
    }

    public AttributeDecl getAttributeDeclaration()
    {
        return (AttributeDecl)getTarget();
    }

    public AttributeGroupDecl getContainingAttributeGroupDecl()
    {
        return containingAttributeGroupDecl;
    }

    public void setContainingAttributeGroupDecl(AttributeGroupDecl containingAttributeGroupDecl)
    {
        this.containingAttributeGroupDecl = containingAttributeGroupDecl;
    }

    /**
     * Get the name of the attribute, for diagnostics
     *
     * @return the display name of the attribute reference
    */


    public string getDisplayName()
    {
        return getTargetComponentName().getDisplayName();
    }

    /**
     * Determine the namespace resolver. This is the resolver of namespace prefixes
     * to namespace URIs to be used where the attribute has a simpleType that is a
     * QName or NOTATION and no fixed attribute value is defined. In this case the
     * namespaces to be used are those that are in-scope for the attribute use element
     * rather than those in-scope where the attribute declaration is defined.
     *
     * @return the namespace resolver, or null if no special namespace resolution is required
    */

    public NamespaceResolver getNamespaceResolver()
    {
        return namespaceResolver;
    }

    /**
     * Determine the "use" status (required, prohibited, or optional)
     * @return the use status
    */

    public String getUse()
    {
        switch (useFlag)
        {
            case Optionality.REQUIRED:
                return "required";
            case Optionality.PROHIBITED:
                return "prohibited";
            default:
                return "optional";
        }
    }

    /**
     * Get the cardinality (MANDATORY, OPTIONAL, or PROHIBITED)
     * This is the "use" attribute of the AttributeUse
     * @return the cardinality
    */

    public int getCardinality()
    {
        switch (useFlag)
        {
            case Optionality.REQUIRED:
                return StaticProperty.EXACTLY_ONE;
            case Optionality.PROHIBITED:
                return StaticProperty.EMPTY;
            default:
                return StaticProperty.ALLOWS_ZERO_OR_ONE;
        }
    }


    /*@Nullable*/

    public ValueConstraint getValueConstraint()
    {
        return valueConstraint;
    }

    /**
     * Get the underlying lexical default value defined on this reference
     * @return the value as a {@link UnicodeString} holding the default value, or null if
     * there is no default
    */

    public UnicodeString getUnderlyingDefaultValue()
    {
        UnicodeString unc = getDefaultValueLexicalForm();
        if (unc == null)
        {
            AttributeDecl ref0 = getAttributeDeclaration();
            // A local default takes precedence over the declaration's default; the declaration is
            // consulted only when the use has none.
            return ref0 == null ? null : ref0.getDefaultValueLexicalForm();
        }
        else
        {
            return unc;
        }
    }

    /**
     * Get the underlying fixed value defined on this reference
     * @return the value as an Atomic Sequence, or null if there is no fixed value
    */

    public AtomicSequence getUnderlyingFixedValue()
    {
        AtomicSequence val = getFixedValue();
        if (val == null)
        {
            AttributeDecl ref0 = getAttributeDeclaration();
            // Same precedence as the default: the use's own fixed value first, then the
            // declaration's.
            return ref0 == null ? null : ref0.getFixedValue();
        }
        else
        {
            return val;
        }
    }

    /**
     * Set the namespace resolver.
     * <p>This is the resolver of namespace prefixes
     * to namespace URIs to be used where the attribute has a simpleType that is a
     * QName or NOTATION and no fixed attribute value is defined. In this case the
     * namespaces to be used are those that are in-scope for the attribute use element
     * rather than those in-scope where the attribute declaration is defined.
     * @param resolver  the namespace resolver, or null if no special namespace resolution is required
     * */

    public void setNamespaceResolver(NamespaceResolver resolver)
    {
        this.namespaceResolver = resolver;
    }

    /**
     * Ask whether the attribute is optional
     * @return true if the attribute is optional
    */

    public bool isOptional()
    {
        return useFlag == Optionality.OPTIONAL;
    }

    /**
     * Ask whether the attribute is prohibited
     * @return true if the attribute is prohibited
    */

    public bool isProhibited()
    {
        return useFlag == Optionality.PROHIBITED;
    }

    /**
     * Ask whether the attribute is required to be present
     * @return true if the attribute is required
    */

    public bool isRequired()
    {
        return useFlag == Optionality.REQUIRED;
    }


    /**
     * Say whether the attribute use is optional, required, or prohibited
     *
     * @param value the use status of the attribute
    */

    public void setUse(Optionality value)
    {
        useFlag = value;
    }

    /**
     * Set the value constraint (that is, a fixed or default value) to be applied to the attribute
     * @param vc the value constraint
     */

    public void setValueConstraint(ValueConstraint vc)
    {
        this.valueConstraint = vc;
    }

    /**
     * Set whether an attribute is inheritable, that is, whether validation is applied to all
     * occurrences of the attribute, or only those appearing directly on an element declared
     * in this schema. A value of -1 means the value defined in the underlying
     * {@link AttributeDecl attribute declaration} should be used, otherwise explicit values
     * 1 (inheritable) or 0 (not-inheritable) may be supplied.
     * @param inherit 1 if the attribute is inheritable, 0 if not, -1 for the default
     */

    public void setInheritable(int inherit)
    {
        this.inheritable = inherit;
    }

    /**
     * Ask whether the attribute is inheritable, that is, whether validation is applied to all
     * occurrences of the attribute, or only those appearing directly on an element declared
     * in this schema
     * @return true if the attribute is inheritable
    */

    public bool isInheritable()
    {
        // Explicit 0 or 1 wins; any other value, including the default -1, defers to the
        // declaration, which must already be set.
        return inheritable == 0 ? false : inheritable == 1 ? true : getAttributeDeclaration().isInheritable();
    }

    /**
     * Fix up this attribute reference
     *
     * @param compiler the schema compiler
     * @return true if fixup was successful
    */

    public override bool fixup(SchemaCompiler compiler)
    {
        // Fixup always reports success and marks the use validated; any reference problem is
        // reported through validateReference.
        PreparedSchema.validateReference(this, compiler, false);
        setValidationStatus(SchemaValidationStatus.VALIDATED);
        return true;
    }

    public override bool validate(SchemaCompiler compiler)
    {
        // Resolution has to come first because every later check reads the declaration and its
        // type.
        tryToResolve(compiler, false);
        if (!isResolved())
        {
            return false;
        }

        AttributeDecl declaration = getAttributeDeclaration();
        if (!declaration.validate(compiler))
        {
            return false;
        }

        SimpleType actualType = declaration.getType();

        // Check that the constraints in Schema.dtd are adhered to

        Configuration config = compiler.getConfiguration();
        // The xs:ID restriction is enforced only when the compiler's language version is 10.
        if (compiler.getLanguageVersion() == 10)
        {
            if ((getFixedValue() != null || getDefaultValueLexicalForm() != null) &&
                    actualType.getBuiltInBaseType().getFingerprint() == StandardNames.XS_ID)
            {
                compiler.error("An attribute of type xs:ID must have no fixed or default value", this);
                return false;
            }
        }

        if (valueConstraint != null)
        {
            // The value constraint is typed against the declaration's type using the use's own
            // namespace resolver, so QName or NOTATION values take the prefixes in scope at the
            // reference.
            if (!valueConstraint.makeTypedValue(compiler, actualType, namespaceResolver, this))
            {
                return false;
            }
        }

        AtomicSequence declFixedValue = declaration.getFixedValue();
        // When the declaration is fixed, the reference may not add a default, and any fixed value
        // it gives must equal the declared one under schema type comparison.
        if (declFixedValue != null)
        {
            if (getDefaultValueLexicalForm() != null)
            {
                String msg = "An attribute reference " + Err.wrap(getDisplayName(), Err.ATTRIBUTE) +
                        " cannot have a default value if the attribute declaration has a fixed value";
                compiler.error(msg, this);
                return false;
            }
            AtomicSequence localFixed = getFixedValue();
            if (localFixed != null)
            {
                if (!SimpleTypeComparison.getInstance().equal(localFixed, declFixedValue))
                {
                    String msg = "The attribute reference " + Err.wrap(getDisplayName(), Err.ATTRIBUTE) +
                        " and the corresponding declaration have different fixed values";
                    compiler.error(msg, this);
                    return false;
                }
            }
        }
        return true;
    }

    /**
     * Create an XML representation of the schema component, for use in stylesheet export,
     * diagnostics, and XML-based interchange of schemas.
     * @param serializer the serializer to use to output the representation
     */

    public void serialize(SchemaModelSerializer serializer)
    {
        // A prohibited use writes nothing at all, so serialized output lists only attributes that
        // may appear.
        if (!isProhibited())
        {
            serializer.startElement("attributeUse");
            serializer.emitAttribute("required", isRequired() ? "true" : "false");
            serializer.emitAttribute("inheritable", isInheritable() ? "true" : "false");

            // The declaration is written as an id reference, so it is expected to be serialized
            // elsewhere under that id.
            String decl = serializer.getId(getAttributeDeclaration(), false);
            serializer.emitAttribute("ref", decl);
            if (getDefaultValueLexicalForm() != null)
            {
                // The default is written both as an attribute here and again by the value
                // constraint that follows.
                serializer.emitAttribute("default", getDefaultValueLexicalForm().ToString());
            }
            if (getValueConstraint() != null)
            {
                getValueConstraint().serialize(serializer);
            }
            serializer.endElement();
        }
    }

    private static readonly StringValue SV_ATTRIBUTE_USE = new StringValue(Latin1.of("Attribute Use"));

    public override FunctionItem getComponentAsFunction()
    {
        // The local copy gives the accessor lambda a fixed reference to this component.
        AttributeUse thisAttributeUse = this;
        return accessorFunction(arg => {
            String propertyName = arg.head().getStringValue();
            switch (propertyName)
            {
                case "class":
                    return SV_ATTRIBUTE_USE;
                case "implementation":
                    return new ObjectValue<AttributeUse>(thisAttributeUse);
                case "required":
                    return BooleanValue.get(isRequired());
                case "attribute declaration":
                    return getAttributeDeclaration().getComponentAsFunction();
                case "value constraint":
                    return getValueConstraintAsFunction(this);
                case "inheritable":
                    return BooleanValue.get(isInheritable());
                default:
                    // Unknown property names yield an empty sequence rather than an error.
                    return EmptySequence.INSTANCE;
            }
        });
    }

    public ValueConstraint getFixedValueConstraint()
    {
        ValueConstraint vc = getValueConstraint();
        // There is a single value constraint slot, so the fixed and default getters split it by
        // variety and never both return non-null.
        return vc != null && vc.getVariety() == ValueConstraint.Variety.FIXED ? vc : null;
    }

    public ValueConstraint getDefaultValueConstraint()
    {
        ValueConstraint vc = getValueConstraint();
        return vc != null && vc.getVariety() == ValueConstraint.Variety.DEFAULT ? vc : null;
    }

    /// <summary>
    /// The att argument is not read; the answer always comes from this use.
    /// </summary>
    public Sequence getValueConstraintAsFunction(ComponentWithValueConstraint att)
    {
        if (this.getValueConstraint() != null)
        {
            return this.getValueConstraint().asFunction();
        }
        else
        {
            return EmptySequence.INSTANCE;
        }
    }

    public UnicodeString getFixedValueLexicalForm()
    {
        ValueConstraint vc = getFixedValueConstraint();
        return vc == null ? null : vc.getLexicalForm();
    }

    public AtomicSequence getFixedValue()
    {
        ValueConstraint vc = getFixedValueConstraint();
        return vc == null ? null : vc.getValue();
    }

    public UnicodeString getDefaultValueLexicalForm()
    {
        ValueConstraint vc = getDefaultValueConstraint();
        return vc == null ? null : vc.getLexicalForm();
    }

    public AtomicSequence getDefaultValue()
    {
        ValueConstraint vc = getDefaultValueConstraint();
        return vc == null ? null : vc.getValue();
    }
}
}
