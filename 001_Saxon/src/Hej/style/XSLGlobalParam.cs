namespace Saxon.Hej.style
{
    /// <summary>A top-level xsl:param: a global parameter, whose value may be supplied for the transformation (or, if static, for the compilation).</summary>
    public class XSLGlobalParam : XSLGlobalVariable
    {
        protected override bool allowsAttribute(string name) => name == "required" || name == "static";

        public override void validate(ComponentDeclaration decl)
        {
            if (required && (select != null || hasChildNodes()))
            {
                compileError("A required parameter cannot have a default value", "XTSE0010");
            }
            base.validate(decl);
        }
    }
}
