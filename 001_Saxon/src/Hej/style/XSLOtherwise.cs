namespace Saxon.Hej.style
{
    /// <summary>xsl:otherwise within xsl:choose: the content evaluated if no xsl:when test is true.</summary>
    public class XSLOtherwise : StyleElement
    {
        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLChoose || parent is XSLSwitch;

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is XSLChoose || getParent() is XSLSwitch))
            {
                compileError("xsl:otherwise must be a child of xsl:choose or xsl:switch", "XTSE0010");
            }
            else if (getNextSibling() != null)
            {
                compileError("xsl:otherwise must be the last child of " + ((StyleElement)getParent()).getDisplayName(), "XTSE0010");
            }
        }
    }
}
