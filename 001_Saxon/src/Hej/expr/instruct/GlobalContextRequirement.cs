namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.type;

    /// <summary>
    /// What a query (declare context item) or stylesheet requires of the global context item: its type, whether
    /// the caller may supply it, and the expression giving it when none is supplied.
    /// </summary>
    public class GlobalContextRequirement
    {
        private ItemType requiredItemType = AnyItemType.INSTANCE;
        private bool external = true;
        private Expression defaultValue;

        public ItemType getRequiredItemType() => requiredItemType;

        public void setRequiredItemType(ItemType type)
        {
            requiredItemType = type;
        }

        /// <summary>True if the caller may supply the context item; otherwise it is always the default value.</summary>
        public bool isExternal() => external;

        public void setExternal(bool external)
        {
            this.external = external;
        }

        /// <summary>The expression computing the context item when none is supplied, or null.</summary>
        public Expression getDefaultValue() => defaultValue;

        public void setDefaultValue(Expression value)
        {
            defaultValue = value;
        }

        /// <summary>Export as a glob element: the required item type, and flag a if no context item may be supplied.</summary>
        public void export(trace.ExpressionPresenter presenter)
        {
            presenter.startElement("glob");
            presenter.emitAttribute("type", requiredItemType.toExportString());
            presenter.emitAttribute("flags", external ? "" : "a");
            defaultValue?.export(presenter);
            presenter.endElement();
        }
    }
}
