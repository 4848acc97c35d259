namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;

    /// <summary>xsl:when within xsl:choose (or xsl:switch): a test, and the content evaluated if it is the first true (or matching) one.</summary>
    public class XSLWhen : StyleElement
    {
        private Expression test;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLChoose || parent is XSLSwitch;

        public Expression getCondition() => test;

        protected internal override void prepareAttributes()
        {
            test = XSLIf.prepareTestAttribute(this);
            if (test == null)
            {
                reportAbsence("test");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is XSLChoose || getParent() is XSLSwitch))
            {
                compileError("xsl:when must be a child of xsl:choose or xsl:switch", "XTSE0010");
            }
            test = typeCheck("test", test);
        }
    }
}
