using Saxon.Hej.expr.parser;
using Saxon.Hej.functions;
using Saxon.Hej.om;
using Saxon.Hej.pattern.qname;
using Saxon.Hej.s9api;
using Saxon.Hej.str;
using Saxon.Hej.sxpath;
using Saxon.Hej.type;
using Saxon.Hej.type.gnode;
using Saxon.Hej.value;
using System.Collections.Generic;
using Configuration = Saxon.Eej.config.EnterpriseConfiguration;

namespace Saxon.Eej.ee.schema;

/// <summary>
/// Abstraction of an Identity Constraint in a schema. This can be either a key, or a unique constraint.
/// </summary>
public abstract class IdentityConstraint : SchemaStructure, UserSchemaComponent, SerializableSchemaComponent
{
    private static readonly StringValue SV_IDENTITY_CONSTRAINT_DEFINITION = new StringValue("Identity-Constraint Definition");

    private IdentitySelector selector;
    private IList<IdentityField> fields;
    private StructuredQName constraintName;
    private bool ordered;

    /// <summary>
    /// Default constructor for IdentityConstraint
    /// </summary>
    protected internal IdentityConstraint()
    {
        // note that the selector is compulsory, but we can start by creating an identity constraint without it
        fields = new List<IdentityField>(3);
    }

    /// <summary>
    /// Add a field to this constraint
    /// </summary>
    /// <param name="field">the field to be added</param>
    public void addField(IdentityField field)
    {
        if (field != null)
        {
            fields.Add(field);
        }
    }

    /// <summary>
    /// Get the fields of this constraint
    /// </summary>
    /// <returns>the list of fields</returns>
    public IList<IdentityField> getFields()
    {
        return fields;
    }

    /// <summary>
    /// Get the local name of the constraint - either the xs:key or xs:keyref
    /// </summary>
    /// <returns> the name</returns>
    public string getName()
    {
        return constraintName.getLocalPart();
    }

    /// <summary>
    /// Get the target namespace name
    /// </summary>
    /// <returns>the target namespace</returns>
    public NamespaceUri getTargetNamespace()
    {
        return constraintName.getNamespaceUri();
    }

    /// <summary>
    /// Get the selector XPath expression
    /// </summary>
    /// <returns> the selector</returns>
    public IdentitySelector getSelector()
    {
        return selector;
    }

    /// <summary>
    /// Set the selector XPath expression
    /// </summary>
    /// <param name="selector"> the selector</param>
    public void setSelector(IdentitySelector selector)
    {
        this.selector = selector;
    }

    /// <summary>
    /// Set the name of this identity constraint
    /// </summary>
    /// <param name="nc">the name of this key</param>
    public void setConstraintName(StructuredQName nc)
    {
        constraintName = nc;
    }

    /// <summary>
    /// Get the name of this constraint
    /// </summary>
    /// <returns> the name of this key</returns>
    public StructuredQName getConstraintName()
    {
        return constraintName;
    }

    /// <summary>
    /// Set whether the key sequences are sorted
    /// </summary>
    /// <param name="ordered">true if the element of the key sequence must be sorted in document order</param>
    /// <since>9.7.0.3</since>
    public void setOrdered(bool ordered)
    {
        this.ordered = ordered;
    }

    /// <summary>
    /// Ask whether the key sequences are required to be sorted
    /// </summary>
    /// <returns>true if the element of the key sequence must be sorted in document order</returns>
    public bool isOrdered()
    {
        return ordered;
    }

    /// <summary>
    /// Identity constraints have nothing to resolve at fixup, so they are marked validated at once
    /// and fixup always succeeds. KeyRef overrides this to resolve its target.
    /// </summary>
    public override bool fixup(SchemaCompiler compiler)
    {
        setFixupStatus(SchemaValidationStatus.VALIDATED);
        return true;
    }

    /// <summary>
    /// Reports at most one problem, checking in order: an NCName name, then a selector, then at
    /// least one field. A constraint with no name set fails at getName before any of these checks.
    /// </summary>
    public override bool validate(SchemaCompiler compiler)
    {
        string err = null;
        if (!NameChecker.isValidNCName(StringTool.codePoints(getName())))
        {
            err = "The name of an IdentityConstraint must be an NCName.";
        }
        else if (selector == null)
        {
            err = "Selector for IdentityConstraint cannot be null.";
        }
        else if (fields.Count < 1)
        {
            err = "There must be at least one field in an identity constraint.";
        }
        if (err != null)
        {
            compiler.error(err, this);
            return false;
        }
        return true;
    }

    /**
     * Check the types of the XPath expressions making up this identity constraint
     *
     * @throws SchemaException if static errors are found in the expressions
     */
    public void typeCheck(SchemaCompiler compiler, SchemaType contextType)
    {
        Configuration config = compiler.getConfiguration();
        IndependentContext staticContext = new IndependentContext(config);
        staticContext.setWarningHandler(new AbstractStaticContext.WarningHandler(
            (string message, string code, Location loc) =>
            {
                compiler.warning(message, code, this);
            }));
        staticContext.setSchemaAware(true);
        ExpressionVisitor visitor = ExpressionVisitor.make(staticContext);
        visitor.setSchemaForTypeChecking(compiler.getPreparedSchema());
        ItemType contextItemType = new NamedXNodeType(
            Type.ELEMENT, AnyQNameTest.getInstance(), contextType, false, config);
        ContextItemStaticInfo cit = config.makeContextItemStaticInfo(contextItemType, Optionality.OPTIONAL);

        // Type check the selector with respect to the context item type
        selector.setSelectExpression(selector.getSelectExpression().typeCheck(visitor, cit));
        ItemType selectedItem = selector.getSelectExpression().getItemType();

        // If no errors were found, try type checking the fields with respect to the item type
        // selected by the selector
        if (selectedItem is XNodeType && ((XNodeType)selectedItem).getContentType() != AnyType.INSTANCE)
        {
            ContextItemStaticInfo cit2;

            cit2 = config.makeContextItemStaticInfo(selectedItem);
            foreach (var field in fields)
            {
                field.setSelectExpression(field.getSelectExpression().typeCheck(visitor, cit2));
                // getCardinality simplifies, type-checks and optimizes the field expression again
                // and stores the result back into the field.
                int card = field.getCardinality(visitor, cit2);
                // A field selecting several nodes is a warning for every constraint kind.
                // Selecting none is a warning only for a key, since unique and keyref allow an
                // absent field.
                if (Cardinality.allowsMany(card))
                {
                    compiler.warning("The field expression (" + field.getXPath() +
                        ") may select multiple nodes, which would make the instance document invalid", "SXSD1004", field);
                }
                else if (this is Key && Cardinality.allowsZero(card))
                {
                    compiler.warning("The field expression (" + field.getXPath() + ") may select no nodes, which " +
                        "would make the instance document invalid", "SXSD1004", field);
                }
                // The cast assumes a field expression always yields a node type. A non-node item
                // type would throw here.
                XNodeType fieldType = (XNodeType)field.getSelectExpression().getItemType();
                PlainType? atomic = (PlainType)fieldType.getAtomizedItemType();
                if (atomic == null)
                {
                    compiler.warning("The node selected by the field expression cannot be atomized", "SXSD1005", field);
                }

                SchemaType contentType = fieldType.getContentType();
                if (contentType != AnyType.INSTANCE && !(contentType.isSimpleType() ||
                        (contentType.isComplexType() && ((ComplexType)contentType).isSimpleContent())))
                {
                    compiler.warning("The node selected by the field expression must have a simple type, " +
                        "or a complex type with simple content", "SXSD1005", field);
                }
                // When the content is a list type, the field is recorded as list-valued, and
                // serialization marks its type with a trailing "*".
                bool listValued = contentType.isSimpleType() && ((SimpleType)contentType).isListType();

                // A built-in base type is recorded only for a known atomic type whose content is
                // not xs:anyAtomicType. Otherwise the field's type stays null and no "type"
                // attribute is serialized.
                if (atomic != null && atomic.isAtomicType() && (object)contentType != BuiltInAtomicType.ANY_ATOMIC)
                {
                    field.setBuiltInBaseType((BuiltInAtomicType)((AtomicType)atomic).getBuiltInBaseType(), listValued);
                }
            }
        }
    }

    /// <summary>
    /// Test if the other identity constraint is equal to this
    /// </summary>
    /// <param name="other">the identity constraint to compare against</param>
    /// <returns>true if these constraints are the same</returns>
    public bool isSameDeclaration(IdentityConstraint other)
    {
        // Two distinct objects count as the same declaration when they have the same name and the
        // same location. This happens when one schema document is loaded more than once.
        return this == other || getConstraintName().Equals(other.getConstraintName()) && hasSameLocation(other);
    }

    public override void elaborate(SchemaCompiler compiler)
    {
    }

    public void serialize(SchemaModelSerializer serializer)
    {
        // The constraint is marked serialized before its content is written. A keyref written
        // afterwards then refers to this constraint by id.
        serializer.setIsSerialized(this);
        string category = getConstraintCategory();
        serializer.startElement(category);
        serializer.emitAttribute("id", serializer.getId(this, false));
        serializer.emitAttribute("name", getName());
        if (getTargetNamespace() != null)
        {
            serializer.emitAttribute("targetNamespace", getTargetNamespace().ToString());
        }
        if (this is KeyRef)
        {
            // getTarget throws if the keyref was never resolved, so only resolved keyrefs can be
            // serialized.
            IdentityConstraint target = (IdentityConstraint)((KeyRef)this).getTarget();
            serializer.emitAttribute("key", serializer.getId(target, false));
        }

        serializer.startElement("selector");
        serializer.emitNamespaceContext(selector.getNamespaceContext());
        serializer.emitAttribute("xpath", selector.getXPath());
        serializer.emitAttribute("defaultNamespace", selector.getXPathDefaultNamespace().ToString());
        serializer.endElement();
        foreach (var field in fields)
        {
            serializer.startElement("field");
            serializer.emitNamespaceContext(field.getNamespaceContext());
            serializer.emitAttribute("xpath", field.getXPath());
            serializer.emitAttribute("defaultNamespace", field.getXPathDefaultNamespace().ToString());
            BuiltInAtomicType? type = field.getBuiltInBaseType();
            if (type != null)
            {
                serializer.emitAttribute("type", "#" + type.getName() + (field.isListValued() ? "*" : ""));
            }
            serializer.endElement();
        }

        serializer.endElement();
    }

    public abstract string getConstraintCategory();

    /// <summary>
    /// Exposes the component's properties by name. Any property name not listed returns the empty
    /// sequence rather than an error.
    /// </summary>
    public override FunctionItem getComponentAsFunction()
    {
        return accessorFunction(arg => {
            var function = arg.head().getStringValue();
            switch (function) {
                case "class":
                    return SV_IDENTITY_CONSTRAINT_DEFINITION;
                case "implementation":
                    return new ObjectValue<IdentityConstraint>(this);
                case "name":
                    return new StringValue(getName(), BuiltInAtomicType.NCNAME);
                case "target namespace":
                    // toUnicodeString is called without a null check, so this property assumes the
                    // constraint has a target namespace. Serialization does test that namespace
                    // for null.
                    return new AnyURIValue(getTargetNamespace().toUnicodeString());
                case "identity-constraint category":
                    return new StringValue(getConstraintCategory());
                case "selector": {
                    IdentitySelector selector = getSelector();
                    return makeXPathExpressionPropertyRecord(
                        selector.getXPath(), selector.getNamespaceContext(), selector.getSchemaDocumentURI());
                }
                case "fields": {
                    var fields = new List<Item>();
                    foreach (var field in getFields()) {
                        fields.Add(makeXPathExpressionPropertyRecord(
                        field.getXPath(), field.getNamespaceContext(), field.getSchemaDocumentURI()));
                    }
                    return SequenceExtent.makeSequenceExtent(fields);
                }
                case "referenced key": {
                    if (this is KeyRef refer) {
                        // Only a keyref has a referenced key. For key and unique this gives the
                        // empty sequence.
                        return refer.getTarget().getComponentAsFunction();
                    }
                    return EmptySequence.INSTANCE;
                }
                default:
                    return EmptySequence.INSTANCE;
            }
        });
    }
}
