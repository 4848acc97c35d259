namespace Saxon.Hej.style
{
    /// <summary>A user-defined data element at the top level of a stylesheet (or an element within one): ignored by the compiler.</summary>
    public class DataElement : StyleElement
    {
        public override bool isDeclaration() => true;

        public override bool isInXsltNamespace() => false;

        protected internal override void prepareAttributes()
        {
        }

        public override void validateSubtree(ComponentDeclaration decl, bool excludeStylesheet)
        {
        }
    }
}
