namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trace;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;

    /// <summary>
    /// A named template (an xsl:template with a name attribute), invoked by xsl:call-template: its
    /// body, its declared result type, and what it requires of the context item (xsl:context-item).
    /// </summary>
    public class NamedTemplate : Actor
    {
        private StructuredQName templateName;
        private SequenceType requiredType = SequenceType.ANY_SEQUENCE;
        private ItemType requiredContextItemType = AnyItemType.getInstance();
        private Optionality contextItemOptionality = Optionality.OPTIONAL;

        public NamedTemplate(StructuredQName templateName)
        {
            this.templateName = templateName;
        }

        public override SymbolicName getSymbolicName() => new SymbolicName(StandardNames.XSL_TEMPLATE, templateName);

        public StructuredQName getTemplateName() => templateName;

        public SequenceType getRequiredType() => requiredType;

        public void setRequiredType(SequenceType type)
        {
            requiredType = type;
        }

        public ItemType getRequiredContextItemType() => requiredContextItemType;

        /// <summary>Whether the context item is required, optional, or prohibited (made absent) in the template.</summary>
        public Optionality getContextItemOptionality() => contextItemOptionality;

        /// <summary>Set the requirements of xsl:context-item: the type of the context item, and whether it is required, optional or prohibited.</summary>
        public void setContextItemRequirements(ItemType type, Optionality optionality)
        {
            requiredContextItemType = type;
            contextItemOptionality = optionality;
        }

        /// <summary>
        /// Evaluate the template with the given parameters in a new context made from the caller's,
        /// returning any tail call left by the body.
        /// </summary>
        public TailCall expand(Outputter output, XPathContext context, ParameterSet parameters, ParameterSet tunnelParameters)
        {
            XPathContextMajor c2 = context.newContext();
            Item item = context.getContextItem();
            if (contextItemOptionality == Optionality.PROHIBITED)
            {
                c2.setCurrentIterator(null);
            }
            else if (item == null)
            {
                if (contextItemOptionality == Optionality.REQUIRED)
                {
                    throw new XPathException("The template " + templateName.getDisplayName() + " requires a context item, but none is supplied", "XTDE3490", this);
                }
            }
            else if (!requiredContextItemType.matches(item))
            {
                throw new XPathException("The context item for template " + templateName.getDisplayName()
                    + " does not match the required type " + requiredContextItemType, "XTTE3090", this);
            }
            c2.openStackFrame(getStackFrameMap());
            c2.setLocalParameters(parameters);
            c2.setTunnelParameters(tunnelParameters);
            c2.setCurrentComponent(getInvokedComponent(context));
            return Instruction.processLeavingTail(body, output, c2);
        }

        public override void export(ExpressionPresenter presenter)
        {
            presenter.startElement("template");
            presenter.emitAttribute("name", templateName);
            presenter.emitAttribute("as", requiredType?.toExportString());
            presenter.emitAttribute("slots", getStackFrameMap().getNumberOfVariables().ToString());
            body.export(presenter);
            presenter.endElement();
        }
    }
}
