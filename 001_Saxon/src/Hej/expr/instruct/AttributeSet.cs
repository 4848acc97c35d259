namespace Saxon.Hej.expr.instruct
{
    using Saxon.Hej.@event;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;

    /// <summary>An xsl:attribute-set: a named body of attribute instructions (and uses of other attribute sets), expanded by use-attribute-sets.</summary>
    public class AttributeSet : Actor
    {
        private StructuredQName attributeSetName;
        private bool declaredStreamable;

        public override SymbolicName getSymbolicName() => new SymbolicName(StandardNames.XSL_ATTRIBUTE_SET, attributeSetName);

        public StructuredQName getObjectName() => attributeSetName;

        public void setName(StructuredQName name)
        {
            attributeSetName = name;
        }

        public bool isDeclaredStreamable() => declaredStreamable;

        public void setDeclaredStreamable(bool streamable)
        {
            declaredStreamable = streamable;
        }

        /// <summary>Write the attributes to the element being started: the body is evaluated with the caller's focus and a stack frame of its own.</summary>
        public void expand(Outputter output, XPathContext context)
        {
            XPathContextMajor c2 = context.newContext();
            c2.openStackFrame(getStackFrameMap());
            c2.setCurrentComponent(getInvokedComponent(context));
            body?.process(output, c2);
        }
    }
}
