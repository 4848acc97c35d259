namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>xsl:accumulator: a value computed for each node of a document by rules applied in document order, read by accumulator-before/after.</summary>
    public class XSLAccumulator : StyleElement
    {
        private Accumulator accumulator;
        private Expression initialValue;
        private SequenceType type = SequenceType.ANY_SEQUENCE;

        public override bool isDeclaration() => true;

        public SequenceType getDeclaredType() => type;

        /// <summary>
        /// Registers the accumulator while indexing. A missing name or a duplicate (XTSE3350)
        /// returns early and leaves the field null, and then compileDeclaration does nothing.
        /// </summary>
        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            string name = getAttributeValue(NamespaceUri.NULL, "name");
            if (name == null)
            {
                reportAbsence("name");
                return;
            }
            StructuredQName qn = makeQName(name, "XTSE0280", "name");
            if (getPackageData().getAccumulatorRegistry().getAccumulator(qn) != null)
            {
                compileError("Duplicate accumulator " + qn.getDisplayName(), "XTSE3350");
                return;
            }
            accumulator = new Accumulator();
            accumulator.setAccumulatorName(qn);
            accumulator.setPackageData(getPackageData());
            // There are two rule sets: one for phase="start" rules, applied before a node's
            // descendants, and one for phase="end" rules, applied after them.
            accumulator.setPreDescentRules(new SimpleMode(qn));
            accumulator.setPostDescentRules(new SimpleMode(qn));
            getPackageData().getAccumulatorRegistry().addAccumulator(accumulator);
        }

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "name": break;
                    case "initial-value": initialValue = makeExpression(att.getValue(), att); break;
                    case "as":
                        try
                        {
                            type = makeSequenceType(att.getValue());
                        }
                        catch (XPathException e)
                        {
                            compileErrorInAttribute(e, "as");
                        }
                        break;
                    // The accumulator is null when indexing failed, and then the streamable value
                    // is not recorded.
                    case "streamable": accumulator?.setDeclaredStreamable(processBooleanAttribute("streamable", att.getValue())); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (initialValue == null)
            {
                reportAbsence("initial-value");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkChildren(child => child is XSLAccumulatorRule, "Only xsl:accumulator-rule is allowed within xsl:accumulator");
            initialValue = typeCheck("initial-value", initialValue);
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // Null only when indexing already reported an error.
            if (accumulator == null)
            {
                return;
            }
            string name = accumulator.getAccumulatorName().getDisplayName();
            // The initial value must conform to the declared type (default item()*), otherwise
            // XTTE3340.
            Expression init = staticTypeCheck(initialValue, type, () => new expr.parser.RoleDiagnostic(expr.parser.RoleDiagnostic.VARIABLE, name, 0, "XTTE3340"));
            SlotManager frame = new SlotManager();
            // The initial value gets a frame of its own starting at slot 0, with no $value
            // binding.
            allocateSlots(init, 0, frame);
            accumulator.setInitialValueExpression(init);
            accumulator.setSlotManagerForInitialValueExpression(frame);
            accumulator.setType(type);
            accumulator.setSystemId(getSystemId());
            accumulator.setLineNumber(getLineNumber());
            // Sequence numbers follow the order of the rules within this declaration, across both
            // phases.
            int sequence = 0;
            foreach (NodeInfo child in children())
            {
                if (child is XSLAccumulatorRule rule)
                {
                    SimpleMode mode = rule.isPostDescent() ? accumulator.getPostDescentRules() : accumulator.getPreDescentRules();
                    // Each rule uses the default priority of its match pattern and is placed in
                    // the mode for its phase.
                    mode.addRule(rule.getMatch(), rule.compileRule(compilation, decl), 0, 0, rule.getMatch().getDefaultPriority(), sequence++, 0);
                }
            }
            // Pattern slots are allocated only once every rule has been added to the two modes.
            accumulator.getPreDescentRules().allocateAllPatternSlots();
            accumulator.getPostDescentRules().allocateAllPatternSlots();
            // The accumulator is added to the package as a private component.
            getPackageData().addComponent(accumulator.makeDeclaringComponent(Visibility.PRIVATE, getPackageData()));
        }
    }
}
