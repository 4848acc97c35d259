namespace Saxon.Hej.style
{
    /// <summary>xsl:expose: the visibility of the package's own components of the kinds and names listed, where their declarations do not say.</summary>
    public class XSLExpose : XSLAccept
    {
        public override bool isDeclaration() => true;

        public override void index(ComponentDeclaration decl, PrincipalStylesheetModule top)
        {
            processAttributes();
            top.addExpose(this);
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkEmpty();
        }
    }
}
