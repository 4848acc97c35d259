namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// The base of the variable-binding elements: xsl:variable, xsl:param and xsl:with-param, local
    /// or global. It reads their attributes and works out the expression giving their value.
    /// </summary>
    public abstract class XSLGeneralVariable : StyleElement
    {
        protected SourceBinding sourceBinding;
        protected Expression select;
        protected bool required;
        protected bool tunnel;
        protected bool isStatic;
        protected Visibility? visibility;

        public SourceBinding getSourceBinding() => sourceBinding ??= new SourceBinding(this);

        public StructuredQName getVariableQName() => getSourceBinding().getVariableQName();

        /// <summary>True for a top-level declaration.</summary>
        public virtual bool isGlobal() => getParent() is XSLModuleRoot || getParent() is XSLOverride;

        /// <summary>True for a global variable with saxon:assignable="yes" (the target of saxon:assign).</summary>
        public bool isAssignable() => isGlobal() && getAttributeValue(NamespaceUri.SAXON, "assignable") is string a
            && Whitespace.trim(a) is "yes" or "true" or "1";

        protected internal override bool mayContainSequenceConstructor() => true;

        /// <summary>Which of required, tunnel, static and visibility the element may have.</summary>
        protected virtual bool allowsAttribute(string name) => false;

        /// <summary>Read just the name (for indexing before the other attributes are prepared).</summary>
        public void readName()
        {
            if (getVariableQName() == null)
            {
                string name = getAttributeValue(NamespaceUri.NULL, "name");
                getSourceBinding().setVariableQName(name == null ? null : makeQName(name, "XTSE0020", "name"));
            }
        }

        protected internal override void prepareAttributes()
        {
            readName();
            foreach (AttributeInfo att in attributes())
            {
                NodeName attName = att.getNodeName();
                string value = att.getValue();
                string f = attName.hasURI(NamespaceUri.NULL) ? attName.getLocalPart() : "";
                if (f == "name")
                {
                }
                else if (f == "select")
                {
                    select = makeExpression(value, att);
                }
                else if (f == "as")
                {
                    try
                    {
                        getSourceBinding().setDeclaredType(makeSequenceType(value));
                    }
                    catch (XPathException e)
                    {
                        compileErrorInAttribute(e, "as");
                    }
                }
                else if (f == "required" && allowsAttribute(f))
                {
                    required = processBooleanAttribute(f, value);
                }
                else if (f == "tunnel" && allowsAttribute(f))
                {
                    tunnel = processBooleanAttribute(f, value);
                }
                else if (f == "static" && allowsAttribute(f))
                {
                    isStatic = processBooleanAttribute(f, value);
                }
                else if (f == "visibility" && allowsAttribute(f))
                {
                    visibility = interpretVisibilityValue(value, false);
                }
                else
                {
                    checkUnknownAttribute(attName);
                }
            }
            if (getVariableQName() == null)
            {
                reportAbsence("name");
                getSourceBinding().setVariableQName(new StructuredQName("saxon", NamespaceUri.SAXON, "error-variable"));
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkNoSelectAndContent(select, "XTSE0620");
            select = typeCheck("select", select);
        }

        /// <summary>
        /// The expression giving the value: the select expression; else the content, as a
        /// temporary document (which keeps the type annotations of its content, as validation
        /// "preserve") if there is no as attribute; else a zero-length string (no as) or
        /// an empty sequence. It is checked against the declared type.
        /// </summary>
        protected Expression compileValue(Compilation exec, ComponentDeclaration decl, string errorCode)
        {
            SequenceType declared = getSourceBinding().getDeclaredType();
            Expression value = select;
            if (value == null)
            {
                if (hasChildNodes())
                {
                    Expression content = compileSequenceConstructor(exec, decl, false);
                    value = declared == null && !(getNumberOfChildren() == 1 && getChildAt(0) is AutoDocumentInhibitor)
                        ? new DocumentInstr(false, content) : content;
                    if (value != content)
                    {
                        ((DocumentInstr)value).setValidationAction(lib.Validation.PRESERVE, null);
                    }
                    value.setLocation(allocateLocation());
                    value.setRetainedStaticContext(makeRetainedStaticContext());
                }
                else
                {
                    value = declared == null ? new StringLiteral("") : Literal.makeEmptySequence();
                }
            }
            if (declared != null)
            {
                string name = getVariableQName().getDisplayName();
                value = staticTypeCheck(value, declared, () => new RoleDiagnostic(RoleDiagnostic.VARIABLE, name, 0, errorCode));
            }
            return value;
        }
    }
}
