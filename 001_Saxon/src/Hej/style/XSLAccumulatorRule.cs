namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.accum;
    using Saxon.Hej.expr.parser;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern;
    using Saxon.Hej.value;

    /// <summary>xsl:accumulator-rule: for nodes matching its pattern, the new value of the accumulator, computed with $value holding the old one.</summary>
    public class XSLAccumulatorRule : StyleElement
    {
        private Pattern match;
        private Expression select;
        private bool postDescent;
        private LocalVariableBinding valueBinding;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLAccumulator;

        public Pattern getMatch() => match;

        public bool isPostDescent() => postDescent;

        /// <summary>The binding of $value, the accumulator's value before the rule applies (slot 0 of the rule's frame).</summary>
        public LocalVariableBinding getValueBinding() => valueBinding ??= new LocalVariableBinding(new StructuredQName("", NamespaceUri.NULL, "value"),
            (getParent() as XSLAccumulator)?.getDeclaredType() ?? SequenceType.ANY_SEQUENCE);

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                switch (n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "")
                {
                    case "match": match = makePattern(att.getValue(), "match"); break;
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "phase":
                        string phase = att.getValue().Trim();
                        // Only "end" selects post-descent. "start", and any invalid value (which
                        // is reported), leave the rule pre-descent.
                        postDescent = phase == "end";
                        if (phase != "start" && phase != "end")
                        {
                            invalidAttribute("phase", "start or end");
                        }
                        break;
                    case "capture": processBooleanAttribute("capture", att.getValue()); break;
                    default: checkUnknownAttribute(n); break;
                }
            }
            if (match == null)
            {
                reportAbsence("match");
                // After reporting the missing match, a pattern matching any item stands in so that
                // compileRule still has a pattern.
                match = new ItemTypePattern(type.AnyItemType.getInstance());
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // Having both select and content is XTSE3300.
            checkNoSelectAndContent(select, "XTSE3300");
            select = typeCheck("select", select);
        }

        /// <summary>The rule: its new-value expression, checked against the accumulator's type, with its frame ($value in slot 0).</summary>
        public AccumulatorRule compileRule(Compilation exec, ComponentDeclaration decl)
        {
            // Select takes precedence. The content is compiled only when there is no select.
            Expression value = select ?? compileSequenceConstructor(exec, decl, false);
            SequenceType type = ((XSLAccumulator)getParent()).getDeclaredType();
            // The cast relies on isPermittedChild, which admits only xsl:accumulator as parent.
            value = staticTypeCheck(value, type, () => new RoleDiagnostic(RoleDiagnostic.VARIABLE, "accumulator rule", 0, "XTTE3340"));
            // Slot 0 holds $value, the accumulator's previous value.
            getValueBinding().setSlotNumber(0);
            SlotManager frame = new SlotManager(1);
            // Locals of the expression start at slot 1 so they never overwrite $value in slot 0.
            allocateSlots(value, 1, frame);
            return new AccumulatorRule(value, frame, postDescent);
        }
    }
}
