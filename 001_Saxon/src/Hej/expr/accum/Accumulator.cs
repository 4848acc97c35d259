namespace Saxon.Hej.expr.accum
{
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;
    using Saxon.Hej.trace;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;

    /// <summary>
    /// An xsl:accumulator: a value computed for every node of a document by rules applied in a
    /// walk of the tree, one set applied before a node's children are visited (pre-descent), the
    /// other after (post-descent), starting from an initial value.
    /// </summary>
    public class Accumulator : Actor
    {
        private StructuredQName accumulatorName;
        private SimpleMode preDescentRules;
        private SimpleMode postDescentRules;
        private Expression initialValueExpression;
        private SlotManager slotManagerForInitialValueExpression = new SlotManager();
        private SequenceType type = SequenceType.ANY_SEQUENCE;
        private bool declaredStreamable;
        private bool universallyApplicable;
        private bool tracing;

        public Accumulator()
        {
            preDescentRules = new SimpleMode(new StructuredQName("saxon", NamespaceUri.SAXON, "preDescent"));
            postDescentRules = new SimpleMode(new StructuredQName("saxon", NamespaceUri.SAXON, "postDescent"));
        }

        public override SymbolicName getSymbolicName() => new SymbolicName(StandardNames.XSL_ACCUMULATOR, accumulatorName);

        public StructuredQName getAccumulatorName() => accumulatorName;

        public void setAccumulatorName(StructuredQName name)
        {
            accumulatorName = name;
        }

        /// <summary>The rules applied on reaching a node (phase="start").</summary>
        public SimpleMode getPreDescentRules() => preDescentRules;

        public void setPreDescentRules(SimpleMode rules)
        {
            preDescentRules = rules;
        }

        /// <summary>The rules applied on leaving a node (phase="end").</summary>
        public SimpleMode getPostDescentRules() => postDescentRules;

        public void setPostDescentRules(SimpleMode rules)
        {
            postDescentRules = rules;
        }

        public Expression getInitialValueExpression() => initialValueExpression;

        public void setInitialValueExpression(Expression exp)
        {
            initialValueExpression = exp;
        }

        public SlotManager getSlotManagerForInitialValueExpression() => slotManagerForInitialValueExpression;

        public void setSlotManagerForInitialValueExpression(SlotManager map)
        {
            slotManagerForInitialValueExpression = map;
        }

        /// <summary>The declared type (as attribute) of the accumulator's values.</summary>
        public SequenceType getType() => type;

        public void setType(SequenceType type)
        {
            this.type = type;
        }

        public bool isDeclaredStreamable() => declaredStreamable;

        public void setDeclaredStreamable(bool streamable)
        {
            declaredStreamable = streamable;
        }

        /// <summary>True if the accumulator applies to every document, whatever use-accumulators says.</summary>
        public bool isUniversallyApplicable() => universallyApplicable;

        public void setUniversallyApplicable(bool universal)
        {
            universallyApplicable = universal;
        }

        /// <summary>True if the values computed are to be written to the log (saxon:trace).</summary>
        public bool isTracing() => tracing;

        /// <summary>Export the accumulator as part of a package (the component numbers are not needed to read it back).</summary>
        public void export(ExpressionPresenter @out, System.Collections.Generic.IDictionary<Component, int> componentIdMap) => export(@out);

        public override void export(ExpressionPresenter @out)
        {
            @out.startElement("accumulator");
            @out.emitAttribute("name", accumulatorName);
            @out.emitAttribute("as", type.toExportString());
            @out.emitAttribute("slots", slotManagerForInitialValueExpression.getNumberOfVariables().ToString());
            @out.emitAttribute("flags", (universallyApplicable ? "u" : "") + (declaredStreamable ? "s" : ""));
            @out.setChildRole("init");
            initialValueExpression.export(@out);
            @out.startElement("pre");
            preDescentRules.explainTemplateRules(@out);
            @out.endElement();
            @out.startElement("post");
            postDescentRules.explainTemplateRules(@out);
            @out.endElement();
            @out.endElement();
        }
    }
}
