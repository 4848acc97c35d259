namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.type;

    /// <summary>xsl:attribute: an attribute node, with a fixed name (resolved now) or a computed one (name and namespace attribute value templates).</summary>
    public class XSLAttribute : StyleElement
    {
        private string validationAtt, typeAtt;
        private int validation;
        private SimpleType schemaType;

        private string nameText;
        private Expression name, ns, select, separator;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        /// <summary>
        /// Besides the usual places, it is also allowed directly inside xsl:attribute-set.
        /// </summary>
        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLAttributeSet || base.isPermittedChild(parent);

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "name": nameText = att.getValue(); name = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "namespace": ns = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "separator": separator = makeAttributeValueTemplate(att.getValue(), att); break;
                    case "validation": validationAtt = att.getValue(); break;
                    case "type": typeAtt = att.getValue(); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            // Validation and type are resolved together. A type that is not simple is XTSE1530.
            validation = XSLElement.validationAction(this, validationAtt, typeAtt, out SchemaType t);
            schemaType = t as SimpleType;
            if (t != null && schemaType == null)
            {
                compileError("The type of an attribute must be a simple type", "XTSE1530");
            }
            if (name == null)
            {
                reportAbsence("name");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkNoSelectAndContent(select, "XTSE0840");
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // The value comes from select or the content, joined with the separator.
            Expression value = makeSimpleContent(select, separator, exec, decl);
            // The name is fixed only with no namespace attribute and a name without braces. It is
            // then resolved now against the in-scope namespaces.
            if (ns == null && name is StringLiteral)
            {
                string lexical = nameText.Trim();
                // "xmlns" is rejected even as a literal name (XTDE0855).
                if (lexical == "xmlns")
                {
                    compileError("An attribute cannot be named xmlns", "XTDE0855");
                }
                // An invalid lexical QName, or an undeclared prefix, is reported as XTDE0850.
                StructuredQName qn = makeQName(lexical, "XTDE0850", "name");
                FixedAttribute fa = new FixedAttribute(new FingerprintedQName(qn.getPrefix(), qn.getNamespaceUri(), qn.getLocalPart()), value);
                fa.setValidationAction(validation, schemaType);
                return fa;
            }
            // A computed name is evaluated at run time. The retained static context keeps the
            // namespaces needed to resolve its prefix.
            ComputedAttribute ca = new ComputedAttribute(name, ns, value);
            ca.setValidationAction(validation, schemaType);
            ca.setRetainedStaticContext(makeRetainedStaticContext());
            return ca;
        }
    }
}
