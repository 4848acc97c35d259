namespace Saxon.Hej.style
{
    /// <summary>xsl:otherwise within xsl:choose: the content evaluated if no xsl:when test is true.</summary>
    public class XSLOtherwise : StyleElement
    {
        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLChoose;

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is XSLChoose))
            {
                compileError("xsl:otherwise must be a child of xsl:choose", "XTSE0010");
            }
            else if (getNextSibling() != null)
            {
                compileError("xsl:otherwise must be the last child of xsl:choose", "XTSE0010");
            }
        }
    }
}
