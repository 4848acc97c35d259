namespace Saxon.Hej.style
{
    /// <summary>
    /// An unknown XSLT element, or an extension instruction this processor does not implement: its
    /// xsl:fallback children are used in its place, and without them it is an error (reported
    /// statically or when evaluated, as the validation error recorded for it says).
    /// </summary>
    public class AbsentExtensionElement : StyleElement
    {
        public override bool isInstruction() => true;

        public override bool isDeclaration() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
        }

        public override void validateSubtree(ComponentDeclaration decl, bool excludeStylesheet)
        {
            if (getParent() is XSLModuleRoot && reportingCircumstances != OnFailure.REPORT_ALWAYS)
            {
                return;
            }
            base.validateSubtree(decl, excludeStylesheet);
        }
    }
}
