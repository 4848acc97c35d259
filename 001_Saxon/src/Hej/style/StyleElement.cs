namespace Saxon.Hej.style
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Ejava.util.function;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.s9api;
    using Saxon.Hej.str;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.linked;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// An element of a stylesheet module, as built into the linked tree by the StyleNodeFactory.
    /// Each XSLT element class checks its own attributes (prepareAttributes), its place and content
    /// (validate), and compiles itself into an instruction (compile) or a component
    /// (compileDeclaration). This base holds the standard attributes and what the subclasses share:
    /// making expressions, patterns, attribute value templates and sequence types, binding
    /// variables, compiling sequence constructors, and reporting static errors.
    /// </summary>
    public abstract class StyleElement : ElementImpl
    {
        /// <summary>When an error recorded by setValidationError is to be reported.</summary>
        public enum OnFailure
        {
            REPORT_ALWAYS, REPORT_UNLESS_FORWARDS_COMPATIBLE, REPORT_IF_INSTANTIATED,
            REPORT_STATICALLY_UNLESS_FALLBACK_AVAILABLE, REPORT_DYNAMICALLY_UNLESS_FALLBACK_AVAILABLE, IGNORED_INSTRUCTION
        }

        protected Compilation compilation;
        protected internal XmlProcessingIncident validationError;
        protected internal OnFailure reportingCircumstances = OnFailure.REPORT_ALWAYS;
        protected NamespaceUri[] extensionNamespaces;
        private NamespaceUri[] excludedNamespaces;
        private bool excludeAll;
        protected int version = -1;
        protected NamespaceUri defaultXPathNamespace;
        protected string defaultCollationName;
        private string defaultValidation;
        private int expandText = -1;
        protected StructuredQName defaultMode;
        private ExpressionContext staticContext;
        private RetainedStaticContext retainedStaticContext;
        private bool attributesPrepared;

        public virtual void setCompilation(Compilation compilation)
        {
            this.compilation = compilation;
        }

        public Compilation getCompilation() => compilation;

        public override Configuration getConfiguration() => compilation.getConfiguration();

        public StylesheetPackage getPackageData() => compilation.getPackageData();

        public PrincipalStylesheetModule getPrincipalStylesheetModule() => compilation.getPrincipalStylesheetModule();

        /// <summary>Record an error found while building the element, to be reported when (and if) the circumstances say.</summary>
        public void setValidationError(XmlProcessingIncident reason, OnFailure circumstances)
        {
            validationError = reason;
            reportingCircumstances = circumstances;
        }

        /// <summary>True for instructions (elements allowed in a sequence constructor).</summary>
        public virtual bool isInstruction() => false;

        /// <summary>True for declarations (elements allowed at the top level).</summary>
        public virtual bool isDeclaration() => false;

        public virtual bool isInXsltNamespace() => getNodeName().hasURI(NamespaceUri.XSLT);

        protected internal virtual bool mayContainSequenceConstructor() => false;

        protected internal virtual bool mayContainFallback() => mayContainSequenceConstructor();

        protected internal virtual bool mayContainParam() => false;

        /// <summary>The location of the element, as kept by the expressions compiled from it.</summary>
        public Location allocateLocation() => new Loc(getSystemId(), getLineNumber(), getColumnNumber());

        // ---- standard attributes ----

        /// <summary>
        /// Read the standard attributes (version, exclude-result-prefixes, extension-element-prefixes,
        /// xpath-default-namespace, default-collation, default-validation, expand-text, default-mode): unprefixed on XSLT
        /// elements, in the XSLT namespace (the argument) on others.
        /// </summary>
        public void processStandardAttributes(NamespaceUri ns)
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                if (!name.hasURI(ns))
                {
                    continue;
                }
                string value = att.getValue();
                try
                {
                    switch (name.getLocalPart())
                    {
                        case "version":
                            version = parseVersion(value);
                            break;
                        case "extension-element-prefixes":
                            extensionNamespaces = prefixesToUris(value, "XTSE1430", false);
                            break;
                        case "exclude-result-prefixes":
                            excludeAll = Whitespace.trim(value) == "#all";
                            excludedNamespaces = excludeAll ? new NamespaceUri[0] : prefixesToUris(value, "XTSE0808", true);
                            break;
                        case "xpath-default-namespace":
                            defaultXPathNamespace = NamespaceUri.of(Whitespace.trim(value));
                            break;
                        case "default-collation":
                            defaultCollationName = chooseCollation(value);
                            break;
                        case "default-validation":
                            defaultValidation = Whitespace.trim(value);
                            if (defaultValidation is not ("preserve" or "strip"))
                            {
                                invalidAttribute(name.getDisplayName(), "preserve or strip");
                            }
                            break;
                        case "expand-text":
                            expandText = processBooleanAttribute(name.getDisplayName(), value) ? 1 : 0;
                            break;
                        case "default-mode":
                            string mode = Whitespace.trim(value);
                            defaultMode = mode == "#unnamed" ? Mode.UNNAMED_MODE_NAME : makeQName(mode, "XTSE0020", name.getDisplayName());
                            break;
                    }
                }
                catch (XPathException e)
                {
                    compileError(e);
                }
            }
        }

        private int parseVersion(string value)
        {
            string v = Whitespace.trim(value);
            if (!decimal.TryParse(v, global::System.Globalization.NumberStyles.AllowDecimalPoint, global::System.Globalization.CultureInfo.InvariantCulture, out decimal d))
            {
                compileError("The version attribute must be a decimal number", "XTSE0110");
                return 30;
            }
            return (int)Math.Min(d * 10, 1000);
        }

        private NamespaceUri[] prefixesToUris(string value, string errorCode, bool allowDefault)
        {
            List<NamespaceUri> uris = new List<NamespaceUri>();
            foreach (string p in Whitespace.trim(value).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                NamespaceUri uri = getURIForPrefix(p == "#default" ? "" : p, true);
                if (uri == null || (p == "#default" && uri.isEmpty()))
                {
                    compileError("Namespace prefix " + p + " is not declared", errorCode);
                    continue;
                }
                uris.Add(uri);
            }
            return uris.ToArray();
        }

        private string chooseCollation(string value)
        {
            foreach (string uri in Whitespace.trim(value).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                string abs = Saxon.Callbacks.DirectResourceResolver.makeAbsolute(uri, getBaseURI())?.ToString() ?? uri;
                if (getConfiguration().getCollation(abs) != null)
                {
                    return abs;
                }
            }
            compileError("No recognized collation in the default-collation attribute", "XTSE0125");
            return null;
        }

        private IEnumerable<StyleElement> ancestorsOrSelf()
        {
            for (NodeInfo n = this; n is StyleElement s; n = n.getParent() as NodeInfo)
            {
                yield return s;
            }
        }

        /// <summary>The effective version of the element (10 times the number: 30 for 3.0), from the nearest version attribute.</summary>
        public int getEffectiveVersion() =>
            ancestorsOrSelf().Select(s => s.version).Where(v => v != -1).DefaultIfEmpty(30).First();

        public bool forwardsCompatibleModeIsEnabled() => getEffectiveVersion() > 30;

        public bool xPath10ModeIsEnabled() => getEffectiveVersion() < 20;

        /// <summary>The xpath-default-namespace in force: the default namespace for element names in expressions.</summary>
        public NamespaceUri getDefaultXPathNamespace() =>
            ancestorsOrSelf().Select(s => s.defaultXPathNamespace).FirstOrDefault(v => v != null) ?? NamespaceUri.NULL;

        /// <summary>The default-validation in force (preserve or strip) for instructions with neither validation nor type.</summary>
        public string getDefaultValidation() =>
            ancestorsOrSelf().Select(s => s.defaultValidation).FirstOrDefault(v => v != null) ?? "strip";

        public string getDefaultCollationName() =>
            ancestorsOrSelf().Select(s => s.defaultCollationName).FirstOrDefault(v => v != null) ?? getCompilation().getCompilerInfo().getDefaultCollation() ?? lib.NamespaceConstant.CODEPOINT_COLLATION_URI;

        /// <summary>True if text value templates are enabled (expand-text="yes" on the nearest ancestor that says).</summary>
        public bool isExpandingText() =>
            ancestorsOrSelf().Select(s => s.expandText).Where(v => v != -1).Select(v => v == 1).DefaultIfEmpty(false).First();

        /// <summary>The default mode of apply-templates and template declarations here (default-mode attribute), or the unnamed mode.</summary>
        public StructuredQName getDefaultMode() =>
            ancestorsOrSelf().Select(s => s.defaultMode).FirstOrDefault(v => v != null) ?? Mode.UNNAMED_MODE_NAME;

        /// <summary>True if the namespace is an extension namespace here (extension-element-prefixes of this element or an ancestor).</summary>
        public bool isExtensionNamespace(NamespaceUri uri) =>
            ancestorsOrSelf().Any(s => s.extensionNamespaces != null && Array.IndexOf(s.extensionNamespaces, uri) >= 0);

        /// <summary>True if the namespace is excluded from literal result elements here (by exclude-result-prefixes, or as the XSLT or an extension namespace).</summary>
        public bool isExcludedNamespace(NamespaceUri uri) =>
            uri.Equals(NamespaceUri.XSLT) || isExtensionNamespace(uri) || ancestorsOrSelf().Any(s =>
                (s.excludeAll && s.getAllNamespaces().Any(b => b.getNamespaceUri().Equals(uri)))
                || (s.excludedNamespaces != null && Array.IndexOf(s.excludedNamespaces, uri) >= 0));

        // ---- attributes ----

        /// <summary>Read and check the element's own attributes; by default it has none but the standard ones.</summary>
        protected internal virtual void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                checkUnknownAttribute(att.getNodeName());
            }
        }

        /// <summary>Prepare the attributes once, reporting any error found as a compile error.</summary>
        public void processAttributes()
        {
            if (attributesPrepared)
            {
                return;
            }
            attributesPrepared = true;
            try
            {
                prepareAttributes();
            }
            catch (XPathException e)
            {
                compileError(e);
            }
        }

        /// <summary>
        /// Check an attribute the element does not define: standard attributes and attributes in
        /// other namespaces are allowed; an unknown unprefixed or XSLT attribute is XTSE0090
        /// (unless in forwards-compatible mode).
        /// </summary>
        protected internal void checkUnknownAttribute(NodeName nc)
        {
            NamespaceUri uri = nc.getNamespaceUri();
            string local = nc.getLocalPart();
            if (isInXsltNamespace() ? uri.isEmpty() : uri.Equals(NamespaceUri.XSLT))
            {
                if (isStandardAttribute(local) || forwardsCompatibleModeIsEnabled() || local.StartsWith("_"))
                {
                    return;
                }
                compileErrorInAttribute("Attribute " + Err.wrap(nc.getDisplayName(), Err.ATTRIBUTE) + " is not allowed on element " + Err.wrap(getDisplayName(), Err.ELEMENT), "XTSE0090", nc.getDisplayName());
            }
            else if (isInXsltNamespace() && uri.Equals(NamespaceUri.XSLT))
            {
                compileErrorInAttribute("An XSLT element may not have attributes in the XSLT namespace", "XTSE0090", nc.getDisplayName());
            }
        }

        private static bool isStandardAttribute(string local) => local switch
        {
            "version" or "exclude-result-prefixes" or "extension-element-prefixes" or "xpath-default-namespace"
                or "default-collation" or "use-when" or "expand-text" or "default-mode" or "default-validation" => true,
            _ => false
        };

        /// <summary>Report a required attribute that is missing (XTSE0010).</summary>
        protected internal void reportAbsence(string attributeName)
        {
            compileError("Element " + getDisplayName() + " must have a " + Err.wrap(attributeName, Err.ATTRIBUTE) + " attribute", "XTSE0010");
        }

        /// <summary>Report an attribute value that is not one of those allowed (XTSE0020).</summary>
        protected internal void invalidAttribute(string attributeName, string allowed)
        {
            compileErrorInAttribute("Attribute " + getDisplayName() + "/@" + attributeName + " must be " + allowed, "XTSE0020", attributeName);
        }

        /// <summary>The value of a yes/no attribute (also true/false/1/0), XTSE0020 otherwise.</summary>
        protected internal bool processBooleanAttribute(string name, string value)
        {
            switch (Whitespace.trim(value))
            {
                case "yes": case "true": case "1": return true;
                case "no": case "false": case "0": return false;
            }
            invalidAttribute(name, "yes or no");
            return false;
        }

        /// <summary>Resolve a lexical QName or EQName, unprefixed names being in no namespace.</summary>
        public StructuredQName makeQName(string lexicalQName, string errorCode, string attributeName)
        {
            try
            {
                return StructuredQName.fromLexicalQName(lexicalQName, false, 1, getAllNamespaces());
            }
            catch (XPathException e)
            {
                compileErrorInAttribute("Invalid QName " + Err.wrap(lexicalQName) + ": " + e.Message,
                    e.getErrorCodeQName()?.getLocalPart() == "FONS0004" ? "XTSE0280" : errorCode ?? "XTSE0020", attributeName);
                return new StructuredQName("saxon", NamespaceUri.SAXON, "error-name");
            }
        }

        /// <summary>The value of a visibility attribute (public, private, final, abstract, hidden as allowed).</summary>
        protected internal Visibility interpretVisibilityValue(string value, bool allowHidden)
        {
            switch (Whitespace.trim(value))
            {
                case "public": return Visibility.PUBLIC;
                case "private": return Visibility.PRIVATE;
                case "final": return Visibility.FINAL;
                case "abstract": return Visibility.ABSTRACT;
                case "hidden" when allowHidden: return Visibility.HIDDEN;
            }
            invalidAttribute("visibility", "public, private, final or abstract");
            return Visibility.PRIVATE;
        }

        // ---- expressions ----

        /// <summary>The static context for expressions in an attribute of this element.</summary>
        public ExpressionContext getStaticContext(StructuredQName attributeName) => new ExpressionContext(this, attributeName);

        public ExpressionContext getStaticContext() => staticContext ??= new ExpressionContext(this, null);

        public RetainedStaticContext makeRetainedStaticContext() => retainedStaticContext ??= new RetainedStaticContext(getStaticContext());

        public ExpressionVisitor makeExpressionVisitor()
        {
            ExpressionVisitor visitor = ExpressionVisitor.make(getStaticContext());
            visitor.setOptimizer(compilation?.obtainOptimizer());
            return visitor;
        }

        /// <summary>Parse an XPath expression written in an attribute (or text) of this element.</summary>
        public Expression makeExpression(string expression, AttributeInfo att)
        {
            try
            {
                StructuredQName attName = att?.getNodeName().getStructuredQName();
                Expression exp = ExpressionTool.make(expression, getStaticContext(attName), 0, Tokenizer.END_OF_INPUT, null);
                exp.setRetainedStaticContext(makeRetainedStaticContext());
                return bindCurrentItem(exp);
            }
            catch (XPathException e)
            {
                compileErrorInAttribute(e, att?.getNodeName().getDisplayName());
                return new ErrorExpression(new XmlProcessingException(e));
            }
        }

        /// <summary>Parse a match pattern written in an attribute of this element.</summary>
        public Pattern makePattern(string pattern, string attributeName)
        {
            try
            {
                ExpressionContext env = getStaticContext(new StructuredQName("", NamespaceUri.NULL, attributeName));
                Pattern p = (Pattern)getConfiguration().newExpressionParser("PATTERN", false, env).parse(pattern, 0, Tokenizer.END_OF_INPUT, env);
                ExpressionTool.setDeepRetainedStaticContext(p, makeRetainedStaticContext());
                List<Operand> calls = findCurrentCalls(p);
                if (calls.Count > 0)
                {
                    LocalVariableBinding current = new LocalVariableBinding(new StructuredQName("saxon", NamespaceUri.SAXON, "current"), SequenceType.SINGLE_ITEM);
                    calls.ForEach(o => o.setChildExpression(new LocalVariableReference(current)));
                    p = new PatternThatSetsCurrent(p, current);
                }
                p.setLocation(allocateLocation());
                return p;
            }
            catch (XPathException e)
            {
                compileErrorInAttribute(e.replacingErrorCode("XPST0003", "XTSE0340"), attributeName);
                return new ItemTypePattern(AnyItemType.INSTANCE);
            }
        }

        /// <summary>The expression with its calls on current() bound to a variable holding the context item outside it.</summary>
        private Expression bindCurrentItem(Expression exp)
        {
            if (exp.isCallOn(typeof(Saxon.Hej.functions.Current)))
            {
                return new ContextItemExpression();
            }
            List<Operand> calls = findCurrentCalls(exp);
            if (calls.Count == 0)
            {
                return exp;
            }
            LetExpression let = new LetExpression();
            let.setVariableQName(new StructuredQName("saxon", NamespaceUri.SAXON, "current"));
            let.setRequiredType(SequenceType.SINGLE_ITEM);
            let.setSequence(new ContextItemExpression());
            calls.ForEach(o => o.setChildExpression(new LocalVariableReference(let)));
            let.setAction(exp);
            let.setRetainedStaticContext(makeRetainedStaticContext());
            return let;
        }

        /// <summary>The operands within the expression whose child is a call on current().</summary>
        private static List<Operand> findCurrentCalls(Expression exp)
        {
            List<Operand> calls = new List<Operand>();
            foreach (Operand o in exp.operands())
            {
                if (o.getChildExpression().isCallOn(typeof(Saxon.Hej.functions.Current)))
                {
                    calls.Add(o);
                }
                else
                {
                    calls.AddRange(findCurrentCalls(o.getChildExpression()));
                }
            }
            return calls;
        }

        /// <summary>Make the expression for an attribute value template.</summary>
        public Expression makeAttributeValueTemplate(string avt, AttributeInfo att)
        {
            try
            {
                return bindCurrentItem(AttributeValueTemplate.make(avt, getStaticContext(att.getNodeName().getStructuredQName())));
            }
            catch (XPathException e)
            {
                compileErrorInAttribute(e, att.getNodeName().getDisplayName());
                return new StringLiteral(avt);
            }
        }

        /// <summary>Parse a sequence type (an as attribute).</summary>
        public SequenceType makeSequenceType(string sequenceType)
        {
            return getConfiguration().newExpressionParser("XP", false, getStaticContext()).parseSequenceType(sequenceType, getStaticContext());
        }

        /// <summary>Type-check an expression compiled from an attribute, reporting any static error it shows.</summary>
        public Expression typeCheck(string name, Expression exp)
        {
            if (exp == null)
            {
                return null;
            }
            try
            {
                return exp.simplify().typeCheck(makeExpressionVisitor(), getConfiguration().getDefaultContextItemStaticInfo());
            }
            catch (XPathException e)
            {
                compileErrorInAttribute(e, name);
                return exp;
            }
        }

        /// <summary>Optimize the type-checked body of a template, function or global variable with the compilation's optimizer, reporting any static error it shows.</summary>
        public Expression optimizeBody(Expression body)
        {
            try
            {
                return ExpressionTool.optimizeComponentBody(body, compilation, makeExpressionVisitor(), getConfiguration().getDefaultContextItemStaticInfo(), true);
            }
            catch (XPathException e)
            {
                compileError(e);
                return body;
            }
        }

        /// <summary>Type-check an expression against a required type, the role naming it in error messages.</summary>
        public Expression staticTypeCheck(Expression exp, SequenceType required, Supplier<RoleDiagnostic> role)
        {
            try
            {
                return new TypeChecker().staticTypeCheck(exp, required, role, makeExpressionVisitor());
            }
            catch (XPathException e)
            {
                compileError(e);
                return exp;
            }
        }

        // ---- variables ----

        /// <summary>The declaration a variable reference here binds to: a local xsl:variable or xsl:param in scope, or else a global variable; null if none.</summary>
        public SourceBinding bindVariable(StructuredQName qName) => bindLocalVariable(qName, this) ?? getPrincipalStylesheetModule()?.getGlobalVariableBinding(qName);

        /// <summary>
        /// The local xsl:variable or xsl:param with this name in scope at a node (this element, or
        /// a text node child): a preceding sibling of the node or of an ancestor; null if none.
        /// </summary>
        public SourceBinding bindLocalVariable(StructuredQName qName, NodeImpl scope)
        {
            for (NodeImpl n = scope; n != null && !(n is XSLModuleRoot); n = n.rawParent)
            {
                if (n.rawParent is XSLModuleRoot)
                {
                    break;
                }
                for (NodeImpl sib = n.getPreviousSibling(); sib != null; sib = sib.getPreviousSibling())
                {
                    if (sib is XSLGeneralVariable v && !(sib is XSLWithParam) && qName.Equals(v.getVariableQName()))
                    {
                        return v.getSourceBinding();
                    }
                }
            }
            return null;
        }

        /// <summary>A reference to a variable an enclosing element declares implicitly ($value in xsl:accumulator-rule), or null.</summary>
        public Expression bindImplicitVariable(StructuredQName qName)
        {
            foreach (StyleElement s in ancestorsOrSelf())
            {
                if (s is XSLAccumulatorRule r && qName.hasURI(NamespaceUri.NULL) && qName.getLocalPart() == "value")
                {
                    return new LocalVariableReference(r.getValueBinding());
                }
                if (s is XSLCatch && System.Array.IndexOf(StandardNames.errorVariables, qName) is int i && i >= 0 && i < 6)
                {
                    return new CatchErrorVariable(qName.getLocalPart());
                }
            }
            return null;
        }

        // ---- validation ----

        /// <summary>Check the element's position and content; the default checks the content model only.</summary>
        public virtual void validate(ComponentDeclaration decl)
        {
        }

        /// <summary>Checks made after the whole subtree has been validated.</summary>
        public virtual void postValidate()
        {
        }

        /// <summary>Prepare the attributes and validate this element and all its descendants.</summary>
        public virtual void validateSubtree(ComponentDeclaration decl, bool excludeStylesheet)
        {
            processAttributes();
            if (validationError != null)
            {
                if (reportingCircumstances == OnFailure.REPORT_ALWAYS
                    || (reportingCircumstances == OnFailure.REPORT_UNLESS_FORWARDS_COMPATIBLE && !forwardsCompatibleModeIsEnabled())
                    || (reportingCircumstances == OnFailure.REPORT_STATICALLY_UNLESS_FALLBACK_AVAILABLE && !hasFallbackChildren()))
                {
                    compileError(XPathException.fromXmlProcessingError(validationError));
                }
            }
            else
            {
                try
                {
                    checkContent();
                    validate(decl);
                }
                catch (XPathException e)
                {
                    compileError(e);
                }
            }
            foreach (NodeInfo child in children())
            {
                if (child is StyleElement se && !(excludeStylesheet && se is XSLModuleRoot))
                {
                    se.validateSubtree(decl, excludeStylesheet);
                }
            }
            try
            {
                postValidate();
            }
            catch (XPathException e)
            {
                compileError(e);
            }
        }

        /// <summary>Check the children against what the element may contain: a sequence constructor or nothing, as the subclass says.</summary>
        private void checkContent()
        {
            if (this is XSLModuleRoot || this is DataElement)
            {
                return;
            }
            foreach (NodeInfo child in children())
            {
                if (child.getNodeKind() == Type.TEXT)
                {
                    if (!mayContainSequenceConstructor() && !(this is XSLText || this is XSLSelect))
                    {
                        compileError("No character data is allowed within " + getDisplayName(), "XTSE0010");
                    }
                }
                else if (child is StyleElement se && !mayContainSequenceConstructor() && !se.isPermittedChild(this))
                {
                    se.compileError("Element " + se.getDisplayName() + " is not allowed as a child of " + getDisplayName(), "XTSE0010");
                }
                else if (child is StyleElement se2 && mayContainSequenceConstructor() && !se2.isInstruction()
                    && !se2.isPermittedChild(this) && !(se2 is XSLFallback))
                {
                    se2.compileError("Element " + se2.getDisplayName() + " is not allowed within a sequence constructor", "XTSE0010");
                }
            }
        }

        /// <summary>True if this element may appear as a child of the given parent other than as an instruction; by default only xsl:fallback may, where the parent allows it.</summary>
        protected internal virtual bool isPermittedChild(StyleElement parent) => this is XSLFallback && parent.mayContainFallback();

        public bool hasFallbackChildren() => children().Any(child => child is XSLFallback);

        /// <summary>Report XTSE0010, with the message, for each child that is not allowed.</summary>
        protected internal void checkChildren(Func<NodeInfo, bool> allowed, string message)
        {
            foreach (NodeInfo child in children())
            {
                if (!allowed(child))
                {
                    compileError(message, "XTSE0010");
                }
            }
        }

        /// <summary>Check that the element is a top-level declaration (a child of the module root), reporting the error code otherwise.</summary>
        public void checkTopLevel(string errorCode, bool allowOverride)
        {
            if (!(getParent() is XSLModuleRoot) && !(allowOverride && getParent() is XSLOverride))
            {
                compileError("Element " + getDisplayName() + " must be top-level (a child of xsl:stylesheet, xsl:transform or xsl:package)", errorCode);
            }
        }

        /// <summary>Check that the element has no children (other than whitespace, already stripped).</summary>
        public void checkEmpty()
        {
            if (hasChildNodes())
            {
                compileError("Element must be empty", "XTSE0260");
            }
        }

        /// <summary>Check that the element has no sequence constructor when it has a select attribute.</summary>
        protected internal void checkNoSelectAndContent(Expression select, string errorCode)
        {
            if (select != null && children().Any(child => !(child is XSLFallback)))
            {
                compileError("An " + getDisplayName() + " element with a select attribute must be empty", errorCode);
            }
        }

        /// <summary>Require an XSLT 4.0 element: an error unless the compiler is set to XSLT 4.0.</summary>
        protected internal void requireXslt40Element()
        {
            if (getCompilation().getCompilerInfo().getXsltVersion() < 40)
            {
                compileError("Element " + getDisplayName() + " requires XSLT 4.0 to be enabled", "XTSE0010");
            }
        }

        /// <summary>True if XSLT 4.0 is enabled; otherwise the attribute is reported (XTSE0090) and false is returned.</summary>
        protected internal bool requireXslt40Attribute(string attributeName)
        {
            if (getCompilation().getCompilerInfo().getXsltVersion() >= 40)
            {
                return true;
            }
            compileErrorInAttribute("Attribute " + attributeName + " requires XSLT 4.0 to be enabled", "XTSE0090", attributeName);
            return false;
        }

        /// <summary>The accumulators named in a use-accumulators attribute (#all for all of them); XTSE3300 for an unknown name.</summary>
        protected internal ISet<expr.accum.Accumulator> getAccumulators(string names)
        {
            expr.accum.AccumulatorRegistry registry = getPackageData().getAccumulatorRegistry();
            HashSet<expr.accum.Accumulator> set = new HashSet<expr.accum.Accumulator>();
            foreach (string name in Whitespace.trim(names).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (name == "#all")
                {
                    set.UnionWith(registry.getAllAccumulators());
                }
                else if (registry.getAccumulator(makeQName(name, "XTSE3300", "use-accumulators")) is expr.accum.Accumulator a)
                {
                    set.Add(a);
                }
                else
                {
                    compileError("Unknown accumulator " + name, "XTSE3300");
                }
            }
            return set;
        }

        // ---- indexing and compiling ----

        /// <summary>Register a declaration with the principal stylesheet module (named templates, variables, functions, ...).</summary>
        public virtual void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
        }

        /// <summary>Compile an instruction into an expression; null if it produces nothing at run time.</summary>
        public virtual Expression compile(Compilation exec, ComponentDeclaration decl) => null;

        /// <summary>Compile a declaration into the component(s) of the package.</summary>
        public virtual void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
        }

        /// <summary>
        /// Compile the children as a sequence constructor: instructions, literal result elements and
        /// text, with each local xsl:variable scoping over the siblings that follow it. xsl:param
        /// children are included only when includeParams is set.
        /// </summary>
        public Expression compileSequenceConstructor(Compilation exec, ComponentDeclaration decl, bool includeParams)
        {
            return compileSequenceConstructor(exec, decl, children().Cast<NodeImpl>().ToList(), 0, includeParams);
        }

        private Expression compileSequenceConstructor(Compilation exec, ComponentDeclaration decl, List<NodeImpl> kids, int start, bool includeParams)
        {
            List<Expression> list = new List<Expression>();
            for (int i = start; i < kids.Count; i++)
            {
                NodeImpl node = kids[i];
                Expression e = null;
                if (node is XSLLocalVariable v)
                {
                    Expression rest = compileSequenceConstructor(exec, decl, kids, i + 1, includeParams);
                    e = v.compileLocalVariable(exec, decl, rest);
                    i = kids.Count;
                }
                else if (node.getNodeKind() == Type.TEXT)
                {
                    e = compileText(node);
                }
                else if (node is StyleElement se && !(se is XSLFallback) && (includeParams || !(se is XSLLocalParam)))
                {
                    if (se.validationError != null && se.reportingCircumstances != OnFailure.IGNORED_INSTRUCTION)
                    {
                        e = se.fallbackProcessing(exec, decl);
                    }
                    else if (se.reportingCircumstances != OnFailure.IGNORED_INSTRUCTION)
                    {
                        try
                        {
                            e = se.compile(exec, decl);
                        }
                        catch (XPathException err)
                        {
                            se.compileError(err);
                        }
                    }
                    if (e != null && Loc.isUnknown(e.getLocation()))
                    {
                        e.setLocation(se.allocateLocation());
                    }
                }
                if (e != null)
                {
                    e.setRetainedStaticContext(e.getLocalRetainedStaticContext() ?? makeRetainedStaticContext());
                    list.Add(e);
                }
            }
            if (list.Exists(e => e is OnEmptyExpr || e is OnNonEmptyExpr))
            {
                return new ConditionalBlock(list.ToArray());
            }
            return list.Count == 0 ? Literal.makeEmptySequence() : list.Count == 1 ? list[0] : new Block(list.ToArray());
        }

        /// <summary>
        /// The string content of a simple node constructor (value-of, attribute, comment, ...): the
        /// atomized select expression, or else content, the items joined by the separator (by
        /// default a space with select and nothing with content).
        /// </summary>
        protected internal Expression makeSimpleContent(Expression select, Expression separator, Compilation exec, ComponentDeclaration decl)
        {
            Expression content = select ?? compileSequenceConstructor(exec, decl, false);
            return makeSystemCall(getConfiguration().getXPathFunctionSet(31), "string-join",
                Atomizer.makeAtomizer(content, null), separator ?? new StringLiteral(select == null ? "" : " "));
        }

        /// <summary>A call on a built-in function of the set, bound to the static context of this element.</summary>
        protected internal Expression makeSystemCall(Saxon.Hej.functions.registry.BuiltInFunctionSet set, string name, params Expression[] args)
        {
            Saxon.Hej.functions.SystemFunction f = set.makeFunction(name, args.Length);
            f.setRetainedStaticContext(makeRetainedStaticContext());
            Expression call = f.makeFunctionCall(args);
            call.setRetainedStaticContext(makeRetainedStaticContext());
            return call;
        }

        /// <summary>Give the local variables of a compiled body their slots in the frame (from start), and the parameters of xsl:next-iteration the slots of theirs.</summary>
        public static void allocateSlots(Expression body, int start, SlotManager frame)
        {
            ExpressionTool.allocateSlots(body, start, frame);
            ExpressionTool.processExpressionTree(body, null, (e, r) =>
            {
                if (e is NextIteration next)
                {
                    Expression p = next.getParentExpression();
                    while (p != null && !(p is IterateInstr))
                    {
                        p = p.getParentExpression();
                    }
                    foreach (WithParam w in next.getParameters())
                    {
                        ExpressionTool.processExpressionTree(((IterateInstr)p).getInitiallyExp(), null, (e2, r2) =>
                        {
                            if (e2 is LocalParam lp && lp.getVariableQName().Equals(w.getVariableQName()))
                            {
                                w.setSlotNumber(lp.getLocalSlotNumber());
                            }
                            return false;
                        });
                    }
                }
                return false;
            });
        }

        /// <summary>The instruction for a text node of a sequence constructor: fixed text, or a text value template.</summary>
        private Expression compileText(NodeImpl textNode)
        {
            string text = textNode.getUnicodeStringValue().ToString();
            Expression content = isExpandingText() && !(this is XSLText) ? makeTextValueTemplate(text, textNode) : new StringLiteral(text);
            ValueOf v = new ValueOf(content, false, true);
            v.setLocation(allocateLocation());
            return v;
        }

        protected internal Expression makeTextValueTemplate(string text, NodeImpl textNode)
        {
            try
            {
                return bindCurrentItem(AttributeValueTemplate.make(text, new ExpressionContext(this, null, textNode)));
            }
            catch (XPathException e)
            {
                compileError(e);
                return new StringLiteral(text);
            }
        }

        /// <summary>
        /// Compile an element that could not be processed (an unknown or disabled instruction): its
        /// xsl:fallback children if it has any, else an instruction raising the recorded error at run time.
        /// </summary>
        protected internal Expression fallbackProcessing(Compilation exec, ComponentDeclaration decl)
        {
            List<Expression> list = children().OfType<XSLFallback>().Select(f => f.compileSequenceConstructor(exec, decl, false)).ToList();
            if (list.Count > 0)
            {
                return list.Count == 1 ? list[0] : new Block(list.ToArray());
            }
            XPathException err = XPathException.fromXmlProcessingError(validationError);
            err.setLocator(allocateLocation());
            err.setIsStaticError(false);
            return new ErrorExpression(new XmlProcessingException(err));
        }

        // ---- errors ----

        /// <summary>Report a static error in this element to the compilation (which counts it), with the element's location.</summary>
        public void compileError(XPathException error)
        {
            error.setIsStaticError(true);
            if (error.getLocator() == null || Loc.isUnknown(error.getLocator()))
            {
                error.setLocator(allocateLocation());
            }
            compilation.reportError(error);
        }

        public void compileError(string message, string errorCode)
        {
            compileError(new XPathException(message, errorCode, allocateLocation()));
        }

        public void compileError(string message)
        {
            compileError(message, "XTSE0010");
        }

        protected internal void compileErrorInAttribute(string message, string errorCode, string attributeName) => compileError(message, errorCode);

        protected internal void compileErrorInAttribute(XPathException error, string attributeName)
        {
            compileError(error);
        }

        public void issueWarning(string message, string errorCode) => compileWarning(message, errorCode);

        /// <summary>Report a warning (with its code) about this element.</summary>
        public void compileWarning(string message, string errorCode)
        {
            compilation.reportWarning(new XmlProcessingIncident(message, errorCode, allocateLocation()).asWarning());
        }

        public void issueWarning(string message, Location location)
        {
            compilation.reportWarning(new XmlProcessingIncident(message, "SXWN9000", location ?? allocateLocation()).asWarning());
        }
    }
}
