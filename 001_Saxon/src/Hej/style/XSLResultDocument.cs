namespace Saxon.Hej.style
{
    using Saxon.Ejava.util;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.serialize;
    using Saxon.Hej.type;

    /// <summary>xsl:result-document: a secondary result document, with the serialization properties of its output definition (format) and attributes.</summary>
    public class XSLResultDocument : StyleElement
    {
        private Expression href;
        private StructuredQName format;
        private readonly Properties localProperties = new Properties();
        private string validationAtt, typeAtt;
        private int validation;
        private SchemaType schemaType;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                // An attribute in any namespace maps to "", so it never matches a known name and
                // goes to checkUnknownAttribute instead.
                string f = n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "";
                if (f == "href")
                {
                    href = makeAttributeValueTemplate(att.getValue(), att);
                }
                else if (f == "format")
                {
                    format = makeQName(att.getValue(), "XTSE1460", "format");
                }
                else if (f == "validation")
                {
                    validationAtt = att.getValue();
                }
                else if (f == "type")
                {
                    typeAtt = att.getValue();
                }
                else if (XSLOutput.isSerializationProperty(f))
                {
                    // Serialization attributes are stored as fixed values in localProperties, so a
                    // value containing a brace is rejected rather than treated as a template.
                    if (att.getValue().Contains("{"))
                    {
                        compileError("Attribute value templates in serialization attributes of xsl:result-document are not supported", "XTSE0020");
                    }
                    XSLOutput.readProperties(this, att, localProperties);
                }
                else
                {
                    checkUnknownAttribute(n);
                }
            }
            // Validation and type are resolved only after the loop, because either attribute may
            // come before the other.
            validation = XSLElement.validationAction(this, validationAtt, typeAtt, out schemaType);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            Properties props = new Properties();

            // The named output definition is copied in first and the local attributes after it, so
            // a local attribute overrides the definition's value for the same property.
            Properties defined = getPackageData().getNamedOutputProperties(format);
            if (defined == null)
            {
                compileError("Unknown output definition " + format.getDisplayName(), "XTDE1460");
            }
            else
            {
                props.putAll(defined);
            }
            props.putAll(localProperties);
            // This marks the whole package as producing secondary results, not just this
            // instruction.
            getPackageData().setCreatesSecondaryResultDocuments(true);
            // With no href attribute, an empty string literal is passed as the href.
            ResultDocument rd = new ResultDocument(href ?? new StringLiteral(""), compileSequenceConstructor(exec, decl, false),
                new SerializationProperties(props, getPackageData().getCharacterMapIndex()));
            rd.setValidationAction(validation, schemaType);
            return rd;
        }
    }
}
