namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// An xsl:function declaration: a stylesheet function, callable from XPath by name and arity.
    /// The function object (with its parameters and result type) is made when the declaration is
    /// indexed, so that calls compiled before its body bind to it.
    /// </summary>
    public class XSLFunction : StyleElement
    {
        private StructuredQName functionName;
        private SequenceType resultType;
        private Visibility? visibility;
        private UserFunction compiledFunction;
        private bool memoFunction;
        private UserFunction.Determinism determinism = UserFunction.Determinism.ELIDABLE;
        private FunctionStreamability streamability = FunctionStreamability.UNCLASSIFIED;

        public override bool isDeclaration() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool mayContainParam() => true;

        public StructuredQName getFunctionName() => functionName;

        public UserFunction getCompiledFunction() => compiledFunction;

        public Visibility getVisibility() => getPrincipalStylesheetModule().getVisibility(StandardNames.XSL_FUNCTION, functionName, visibility);

        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            // The name is read here, during indexing, not in prepareAttributes. If it is absent,
            // no function object is made, and compileDeclaration later skips this element because
            // compiledFunction is null.
            string name = getAttributeValue(NamespaceUri.NULL, "name");
            if (name == null)
            {
                reportAbsence("name");
                return;
            }
            functionName = makeQName(name, "XTSE0740", "name");
            // A name with no namespace raises XTSE0740. Names in the fn, xsl, schema or math
            // function namespaces raise XTSE0080. The math namespace is matched by comparing its
            // URI string.
            if (functionName.hasURI(NamespaceUri.NULL))
            {
                compileError("The name of a stylesheet function must be in a namespace", "XTSE0740");
            }
            else if (functionName.hasURI(NamespaceUri.FN) || functionName.hasURI(NamespaceUri.XSLT) || functionName.hasURI(NamespaceUri.SCHEMA)
                || functionName.getNamespaceUri().ToString() == "http://www.w3.org/2005/xpath-functions/math")
            {
                compileError("The name of a stylesheet function must not be in a reserved namespace", "XTSE0080");
            }
            // Must run before the function object is made, because cache, new-each-time and
            // streamability set memoFunction, determinism and streamability.
            processAttributes();
            List<UserFunctionParameter> parameters = new List<UserFunctionParameter>();
            foreach (NodeInfo child in children())
            {
                // Only xsl:param children become parameters. Each slot number is the parameter's
                // position among them, so the third xsl:param gets slot 2.
                if (child is XSLLocalParam p)
                {
                    p.readName();
                    UserFunctionParameter ufp = new UserFunctionParameter();
                    ufp.setVariableQName(p.getVariableQName());
                    ufp.setSlotNumber(parameters.Count);
                    // Only the first parameter is given the declared streamability.
                    if (parameters.Count == 0)
                    {
                        ufp.setFunctionStreamability(streamability);
                    }
                    string asType = p.getAttributeValue(NamespaceUri.NULL, "as");
                    if (asType != null)
                    {
                        // A bad as type is reported on that xsl:param. The parameter is then left
                        // without a required type, and indexing continues.
                        try
                        {
                            SequenceType t = makeSequenceType(asType);
                            ufp.setRequiredType(t);
                            p.getSourceBinding().setDeclaredType(t);
                        }
                        catch (XPathException e)
                        {
                            p.compileError(e);
                        }
                    }
                    // References to the parameter inside the body are bound to this
                    // UserFunctionParameter object.
                    p.getSourceBinding().fixupReferences(ufp);
                    parameters.Add(ufp);
                }
            }
            compiledFunction = getConfiguration().newUserFunction(memoFunction, streamability);
            compiledFunction.setFunctionName(functionName);
            compiledFunction.setDeterminism(determinism);
            compiledFunction.setDeclaredStreamability(streamability);
            compiledFunction.setParameterDefinitions(parameters.ToArray());
            // With no as attribute, or one that fails to parse, the result type is item()*.
            // resultType is therefore never null when the body is type-checked.
            string result = getAttributeValue(NamespaceUri.NULL, "as");
            try
            {
                resultType = result == null ? SequenceType.ANY_SEQUENCE : makeSequenceType(result);
            }
            catch (XPathException e)
            {
                compileErrorInAttribute(e, "as");
                resultType = SequenceType.ANY_SEQUENCE;
            }
            compiledFunction.setResultType(resultType);
            // The function is indexed by name and arity, so f with one argument and f with two
            // arguments are separate entries.
            top.indexFunction(decl, new SymbolicName.F(functionName, parameters.Count));
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                string value = Whitespace.trim(att.getValue());
                switch (name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : "")
                {
                    // Both name and as are read in index, not here.
                    case "name":
                    case "as":
                        break;
                    case "visibility":
                        visibility = interpretVisibilityValue(value, false);
                        break;
                    case "override-extension-function":
                    case "override":
                    case "identity-sensitive":
                        // These values are only checked for form; the result is discarded.
                        processBooleanAttribute(name.getLocalPart(), value);
                        break;
                    case "new-each-time":
                        // Any other value is reported. It then falls through to DETERMINISTIC, as
                        // no and false do. Only yes or true give PROACTIVE, and maybe keeps
                        // ELIDABLE, which is also the default when the attribute is absent.
                        if (value != "yes" && value != "no" && value != "maybe" && value != "true" && value != "false")
                        {
                            invalidAttribute("new-each-time", "yes, no or maybe");
                        }
                        determinism = value == "yes" || value == "true" ? UserFunction.Determinism.PROACTIVE
                            : value == "maybe" ? UserFunction.Determinism.ELIDABLE : UserFunction.Determinism.DETERMINISTIC;
                        break;
                    case "streamability":
                        // Hyphens become underscores and case is ignored before the enum names are
                        // matched. If parsing fails, TryParse leaves the enum's default value in
                        // the field.
                        if (!global::System.Enum.TryParse(value.Replace('-', '_'), true, out streamability))
                        {
                            invalidAttribute("streamability", "unclassified, absorbing, inspection, filter, shallow-descent, deep-descent or ascent");
                        }
                        break;
                    case "cache":
                        // Only yes, true or 1 turn caching on. Any other value turns it off
                        // without an error.
                        memoFunction = value == "yes" || value == "true" || value == "1";
                        break;
                    default:
                        checkUnknownAttribute(name);
                        break;
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", true);
            foreach (NodeInfo child in children())
            {
                // A default value, whether given by select or by content, is an error for a
                // function parameter.
                if (child is XSLLocalParam p && (p.getAttributeValue(NamespaceUri.NULL, "select") != null || p.hasChildNodes()))
                {
                    p.compileError("A parameter of xsl:function cannot have a default value", "XTSE0760");
                }
            }
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // The body is compiled only if this element is the declaration the principal module
            // holds for this name and arity. Any other declaration with the same name and arity is
            // skipped.
            if (compiledFunction == null || getPrincipalStylesheetModule().getFunction(new SymbolicName.F(functionName, compiledFunction.getArity())) != this)
            {
                return;
            }
            Expression body = compileSequenceConstructor(compilation, decl, false);
            body.setRetainedStaticContext(body.getLocalRetainedStaticContext() ?? makeRetainedStaticContext());
            string name = functionName.getDisplayName();
            // The name is copied into a local so the diagnostic lambda captures a string. A result
            // that does not match the declared type raises XTTE0780.
            body = staticTypeCheck(body, resultType, () => new RoleDiagnostic(RoleDiagnostic.FUNCTION_RESULT, name, 0, "XTTE0780"));
            body = optimizeBody(typeCheck("body", body));
            int arity = compiledFunction.getArity();
            // The first arity slots belong to the parameters, so locals are numbered after them.
            // For example, with arity 2 the parameters use slots 0 and 1 and the first local uses
            // slot 2.
            SlotManager frame = new SlotManager(arity);
            allocateSlots(body, arity, frame);
            compiledFunction.setBody(body);
            compiledFunction.setStackFrameMap(frame);
            compiledFunction.setPackageData(getPackageData());
            // Streamability is assessed only after the body and the stack frame have been set.
            compilation.obtainOptimizer().assessFunctionStreamability(this, compiledFunction);
            // The component is registered last, with the effective visibility resolved by the
            // principal module.
            getPackageData().addComponent(compiledFunction.makeDeclaringComponent(getVisibility(), getPackageData()));
        }
    }
}
