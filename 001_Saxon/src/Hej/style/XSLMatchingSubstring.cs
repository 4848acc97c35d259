namespace Saxon.Hej.style
{
    /// <summary>xsl:matching-substring and xsl:non-matching-substring within xsl:analyze-string: the content evaluated for each such substring.</summary>
    public class XSLMatchingSubstring : StyleElement
    {
        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLAnalyzeString;

        public override void validate(ComponentDeclaration decl)
        {
            // Anywhere but directly under xsl:analyze-string this is a static error; the message
            // uses the display name, so it names whichever of the two elements was misplaced.
            if (!(getParent() is XSLAnalyzeString))
            {
                compileError(getDisplayName() + " must be a child of xsl:analyze-string", "XTSE0010");
            }
        }
    }
}
