namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// An xsl:template declaration: a template rule (match), a named template (name), or both.
    /// It is compiled into a TemplateRule registered with the rules of each of its modes, and/or
    /// a NamedTemplate component.
    /// </summary>
    public class XSLTemplate : StyleElement
    {
        private StructuredQName templateName;
        private List<StructuredQName> modeNames;
        private bool allModes;
        private string matchText;
        private Pattern match;
        private double priority;
        private bool hasPriority;
        private SequenceType requiredType;
        private Visibility? visibility;
        private NamedTemplate compiledNamedTemplate;
        private TemplateRule compiledTemplateRule;

        public override bool isDeclaration() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool mayContainParam() => true;

        public Pattern getMatch() => match;

        public NamedTemplate getCompiledNamedTemplate() => compiledNamedTemplate;

        /// <summary>
        /// The rule is created on first request, so jitCompile and compileDeclaration work on the
        /// same instance.
        /// </summary>
        public TemplateRule getCompiledTemplateRule() => compiledTemplateRule ??= getConfiguration().makeTemplateRule();

        /// <summary>The name or match pattern, identifying the template in messages.</summary>
        public string getDiagnosticId() => templateName?.getDisplayName() ?? "match=\"" + matchText + "\"";

        /// <summary>The type of the context item in the body of the template rule: the type the match pattern matches.</summary>
        public ItemType getContextItemTypeForTemplateRule(TemplateRule rule) => rule.getMatchPattern().getItemType();

        /// <summary>Compile the body of a template rule whose compilation was left until first use; the rule checks and optimizes it.</summary>
        public void jitCompile(Compilation compilation, ComponentDeclaration decl)
        {
            Expression body = compileSequenceConstructor(compilation, decl, true);
            // The body keeps its own static context if it has one. Only otherwise is a new one
            // made from this element.
            body.setRetainedStaticContext(body.getLocalRetainedStaticContext() ?? makeRetainedStaticContext());
            getCompiledTemplateRule().setBody(body);
            getCompiledTemplateRule().setStackFrameMap(new SlotManager());
        }

        /// <summary>Read the name and modes, so that the template can be indexed before its other attributes are prepared.</summary>
        private void readNameAndModes()
        {
            // This is called from both index and prepareAttributes. A non-null modeNames marks it
            // as done, so names and mode errors are handled only once.
            if (modeNames != null)
            {
                return;
            }
            string name = getAttributeValue(NamespaceUri.NULL, "name");
            if (name != null)
            {
                templateName = makeQName(name, "XTSE0280", "name");
                compiledNamedTemplate = new NamedTemplate(templateName);
            }
            matchText = getAttributeValue(NamespaceUri.NULL, "match");
            modeNames = new List<StructuredQName>();
            string modes = getAttributeValue(NamespaceUri.NULL, "mode");
            // With no mode attribute, the template belongs to the default mode only.
            if (modes == null)
            {
                modeNames.Add(getDefaultMode());
                return;
            }
            // A null separator splits on whitespace, and RemoveEmptyEntries drops the empty pieces
            // that runs of spaces would produce.
            foreach (string m in Whitespace.trim(modes).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
            {
                // "#all" yields null. It is recorded in allModes rather than added to the list.
                StructuredQName mn = m == "#default" ? getDefaultMode() : m == "#unnamed" ? Mode.UNNAMED_MODE_NAME
                    : m == "#all" ? null : makeQName(m, "XTSE0550", "mode");
                if (mn == null)
                {
                    allModes = true;
                }
                else if (modeNames.Contains(mn))
                {
                    compileError("The mode " + m + " is listed more than once", "XTSE0550");
                }
                else
                {
                    modeNames.Add(mn);
                }
            }
            // "#all" must stand alone. A mode attribute that yields no tokens at all, such as
            // mode=" ", is also an error.
            if (allModes && modeNames.Count > 0 || modeNames.Count == 0 && !allModes)
            {
                compileError("mode='#all' cannot be combined with other modes, and the list of modes may not be empty", "XTSE0550");
            }
        }

        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            readNameAndModes();
            if (templateName != null)
            {
                top.indexNamedTemplate(decl, templateName);
            }
            // Modes are created during indexing only for template rules. A template with only a
            // name registers no modes.
            if (matchText != null)
            {
                foreach (StructuredQName m in modeNames)
                {
                    top.getRuleManager().obtainMode(m, true);
                }
            }
        }

        protected internal override void prepareAttributes()
        {
            readNameAndModes();
            foreach (AttributeInfo att in attributes())
            {
                NodeName attName = att.getNodeName();
                string value = att.getValue();
                switch (attName.hasURI(NamespaceUri.NULL) ? attName.getLocalPart() : "")
                {
                    // name and mode were already read by readNameAndModes, so they are skipped
                    // here.
                    case "name":
                    case "mode":
                        break;
                    case "match":
                        match = makePattern(value, "match");
                        break;
                    case "priority":
                        hasPriority = true;
                        // Only a sign and a decimal point are accepted, in the invariant culture:
                        // "1.5" and "-2" parse, but "1e2" and "1,5" fail. Surrounding whitespace
                        // is trimmed first because leading white is not allowed.
                        if (!double.TryParse(Whitespace.trim(value), global::System.Globalization.NumberStyles.AllowLeadingSign | global::System.Globalization.NumberStyles.AllowDecimalPoint,
                            global::System.Globalization.CultureInfo.InvariantCulture, out priority))
                        {
                            compileErrorInAttribute("Invalid numeric value for priority (" + value + ")", "XTSE0530", "priority");
                        }
                        break;
                    case "as":
                        try
                        {
                            requiredType = makeSequenceType(value);
                        }
                        catch (XPathException e)
                        {
                            compileErrorInAttribute(e, "as");
                        }
                        break;
                    case "visibility":
                        visibility = interpretVisibilityValue(value, false);
                        break;
                    default:
                        checkUnknownAttribute(attName);
                        break;
                }
            }
            if (matchText == null)
            {
                if (templateName == null)
                {
                    compileError("xsl:template must have a name or match attribute (or both)", "XTSE0500");
                }
                // mode and priority apply only to template rules, so a template without match may
                // not have them.
                if (getAttributeValue(NamespaceUri.NULL, "mode") != null || hasPriority)
                {
                    compileError("An xsl:template with no match attribute must have no mode or priority attribute", "XTSE0500");
                }
            }
            // visibility applies only to named templates.
            if (visibility != null && templateName == null)
            {
                compileError("An xsl:template with no name must have no visibility attribute", "XTSE0020");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", true);
            match = (Pattern)typeCheck("match", match);
        }

        /// <summary>
        /// Make the call-template and apply-templates instructions in a tail position of the body
        /// (its last instruction, through blocks, choices and local variables) leave their call
        /// to the caller, so that recursion does not deepen the stack.
        /// </summary>
        private Expression markTailCalls(Expression exp)
        {
            switch (exp)
            {
                // A call-template is rewritten only when its target is found in the principal
                // module. Any other call is left unchanged.
                case CallTemplate ct when getPrincipalStylesheetModule().getNamedTemplate(ct.getSymbolicName().getComponentName()) is ComponentDeclaration d:
                    CallTemplate tail = new CallTemplate(((XSLTemplate)d.getSourceElement()).getCompiledNamedTemplate(), true);
                    tail.setActualParameters(ct.getActualParams(), ct.getTunnelParams());
                    ExpressionTool.copyLocationInfo(ct, tail);
                    return tail;
                case ApplyTemplates at:
                    // The rewrite keeps the select, current-mode use, fixed target and parameters,
                    // and adds only the tail-call flag.
                    ApplyTemplates tailApply = new ApplyTemplates(at.getSelectExpression(), at.usesCurrentMode(), true, (Component.M)at.getFixedTarget());
                    tailApply.setActualParams(at.getActualParams());
                    tailApply.setTunnelParams(at.getTunnelParams());
                    ExpressionTool.copyLocationInfo(at, tailApply);
                    return tailApply;
                case Block b:
                    // Only the last operand of a block is in tail position.
                    Operand last = b.getOperanda()[b.getOperanda().Length - 1];
                    last.setChildExpression(markTailCalls(last.getChildExpression()));
                    return b;
                case Choose c:
                    // Every branch of a choice is in tail position.
                    for (int i = 0; i < c.size(); i++)
                    {
                        ExpressionTool.findOperand(c, c.getAction(i)).setChildExpression(markTailCalls(c.getAction(i)));
                    }
                    return c;
                case LetExpression let:
                    // Only the action of a let is in tail position. The bound value is not.
                    let.setAction(markTailCalls(let.getAction()));
                    return let;
                default:
                    return exp;
            }
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // A template with only a name that is not the declaration registered under that name
            // is skipped entirely.
            if (match == null && templateName != null && getPrincipalStylesheetModule().getNamedTemplate(templateName)?.getSourceElement() != this)
            {
                return;
            }
            // Body compilation is deferred only for a pure template rule when just-in-time
            // compilation is on. A named template always needs its body now. The empty sequence is
            // a placeholder until jitCompile runs.
            bool deferred = match != null && compiledNamedTemplate == null && getPackageData().isJustInTimeCompilation();
            Expression body = deferred ? Literal.makeEmptySequence() : compileSequenceConstructor(compilation, decl, true);
            body.setRetainedStaticContext(body.getLocalRetainedStaticContext() ?? makeRetainedStaticContext());
            // The result type check is skipped when compilation is deferred, because the
            // placeholder body is not the real result.
            if (requiredType != null && !deferred)
            {
                string name = getDiagnosticId();
                body = staticTypeCheck(body, requiredType, () => new RoleDiagnostic(RoleDiagnostic.TEMPLATE_RESULT, name, 0, "XTTE0505"));
            }
            // Tail calls are marked first, so the rewritten calls go through type checking and
            // optimization with the rest of the body.
            body = optimizeBody(typeCheck("body", markTailCalls(body)));
            SlotManager frame = new SlotManager();
            // Slots are numbered from 0 in a fresh frame, which the named template and the
            // template rule share because they share the body.
            allocateSlots(body, 0, frame);
            // Only the declaration registered under the name becomes the named template component.
            if (compiledNamedTemplate != null && getPrincipalStylesheetModule().getNamedTemplate(templateName)?.getSourceElement() == this)
            {
                NamedTemplate nt = compiledNamedTemplate;
                nt.setBody(body);
                nt.setStackFrameMap(frame);
                nt.setRequiredType(requiredType ?? SequenceType.ANY_SEQUENCE);
                nt.setPackageData(getPackageData());
                nt.setSystemId(getSystemId());
                nt.setLineNumber(getLineNumber());
                nt.setColumnNumber(getColumnNumber());
                // If there are several xsl:context-item children, the last one processed sets the
                // requirements.
                foreach (NodeInfo child in children())
                {
                    if (child is XSLContextItem ci)
                    {
                        nt.setContextItemRequirements(ci.getRequiredItemType(), ci.getOptionality());
                    }
                }
                getPackageData().addComponent(nt.makeDeclaringComponent(getPrincipalStylesheetModule().getVisibility(StandardNames.XSL_TEMPLATE, templateName, visibility), getPackageData()));
            }
            if (match != null)
            {
                TemplateRule tr = getCompiledTemplateRule();
                tr.setMatchPattern(match);
                tr.setBody(body);
                tr.setStackFrameMap(frame);
                tr.setRequiredType(requiredType ?? SequenceType.ANY_SEQUENCE);
                tr.setLocation(allocateLocation());
                RuleManager rm = getPrincipalStylesheetModule().getRuleManager();
                StylesheetModule module = decl.getModule();
                if (allModes)
                {
                    // A rule for mode="#all" is registered through registerRuleForAllModes. In
                    // that case modeNames holds no entries, or an error has already been raised.
                    rm.registerRuleForAllModes(match, tr, module.getPrecedence(), module.getMinImportPrecedence(), hasPriority ? priority : (double?)null);
                }
                foreach (StructuredQName m in modeNames)
                {
                    Mode mode = rm.obtainMode(m, true).getActor();
                    tr.setMode(mode);
                    // The rule is streamable if it is declared so or if any of its modes is.
                    tr.setDeclaredStreamable(tr.isDeclaredStreamable() || mode.isDeclaredStreamable());
                    rm.registerRule(match, tr, (SimpleMode)mode, module.getPrecedence(), module.getMinImportPrecedence(), hasPriority ? priority : (double?)null);
                }
                // A deferred rule gets an initializer that compiles the body on first use.
                // Streamability is checked only on a body that has actually been compiled.
                if (deferred)
                {
                    tr.prepareInitializer(compilation, decl);
                }
                else
                {
                    compilation.obtainOptimizer().checkStreamability(this, tr);
                    // The strict streamability check runs only for a declared-streamable rule when
                    // STRICT_STREAMABILITY is on.
                    if (tr.isDeclaredStreamable() && compilation.getConfiguration().getBooleanProperty(lib.Feature<bool>.STRICT_STREAMABILITY))
                    {
                        compilation.getConfiguration().checkStrictStreamability(this, body);
                    }
                }
            }
        }
    }
}
