namespace Saxon.Hej.expr.instruct
{
    using System.Collections.Generic;
    using Saxon.Hej.@event;
    using Saxon.Hej.s9api;
    using Saxon.Hej.trace;
    using Saxon.Hej.trans;
    using Saxon.Hej.trans.rules;
    using Saxon.Hej.value;

    /// <summary>
    /// A template rule (an xsl:template with a match attribute) as the action of the rules of a
    /// mode: its match pattern, its body, the stack frame the body needs, and its declared
    /// result type.
    /// </summary>
    public class TemplateRule : RuleTarget, Location
    {
        protected pattern.Pattern matchPattern;
        protected Expression body;
        private Mode mode;
        private SlotManager stackFrameMap = new SlotManager();
        private SequenceType requiredType = SequenceType.ANY_SEQUENCE;
        private bool declaredStreamable;
        private Location location = parser.Loc.NONE;
        private readonly List<Rule> rules = new List<Rule>();

        public pattern.Pattern getMatchPattern() => matchPattern;

        public void setMatchPattern(pattern.Pattern pattern)
        {
            matchPattern = pattern;
        }

        public virtual Expression getBody() => body;

        public virtual void setBody(Expression body)
        {
            this.body = body;
        }

        /// <summary>The mode the template rule belongs to (one of them, if it has several).</summary>
        public Mode getMode() => mode;

        public void setMode(Mode mode)
        {
            this.mode = mode;
        }

        public SlotManager getStackFrameMap() => stackFrameMap;

        public void setStackFrameMap(SlotManager map)
        {
            stackFrameMap = map;
        }

        /// <summary>The type declared by the as attribute.</summary>
        public SequenceType getRequiredType() => requiredType;

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
        }

        public virtual bool isDeclaredStreamable() => declaredStreamable;

        public virtual void setDeclaredStreamable(bool streamable)
        {
            declaredStreamable = streamable;
        }

        /// <summary>Arrange for the body to be compiled when the rule is first used; this class compiles it at once, so there is nothing to arrange.</summary>
        public virtual void prepareInitializer(style.Compilation compilation, style.ComponentDeclaration decl)
        {
        }

        /// <summary>Finish any compilation left until first use; the body of this class is complete when it is set.</summary>
        public virtual void initialize()
        {
        }

        public void registerRule(Rule rule)
        {
            rules.Add(rule);
        }

        public void setLocation(Location location)
        {
            this.location = location;
        }

        /// <summary>Evaluate the body in a context the caller has prepared (stack frame, parameters, current rule).</summary>
        public void apply(Outputter output, XPathContextMajor context)
        {
            Expression.dispatchTailCall(applyLeavingTail(output, context));
        }

        /// <summary>
        /// Evaluate the body, returning any tail call left by its last instruction. It runs as its mode's component (the copy
        /// in the package of the calling component, if there is one), through whose bindings its references go.
        /// </summary>
        public TailCall applyLeavingTail(Outputter output, XPathContextMajor context)
        {
            context.setCurrentComponent(mode.getInvokedComponent(context));
            return Instruction.processLeavingTail(body, output, context);
        }

        public void export(ExpressionPresenter presenter)
        {
            presenter.startElement("template");
            presenter.emitAttribute("slots", stackFrameMap.getNumberOfVariables().ToString());
            body.export(presenter);
            presenter.endElement();
        }

        public string getSystemId() => location.getSystemId();

        public string getPublicId() => location.getPublicId();

        public int getLineNumber() => location.getLineNumber();

        public int getColumnNumber() => location.getColumnNumber();

        public Location saveLocation() => this;
    }
}
