namespace Saxon.Hej.style
{
    /// <summary>A top-level declaration of a stylesheet: the element, with the module (and so the import precedence) it comes from.</summary>
    public class ComponentDeclaration
    {
        private readonly StylesheetModule module;
        private readonly StyleElement sourceElement;

        public ComponentDeclaration(StylesheetModule module, StyleElement source)
        {
            this.module = module;
            sourceElement = source;
        }

        public StylesheetModule getModule() => module;

        public StyleElement getSourceElement() => sourceElement;

        public int getPrecedence() => module.getPrecedence();
    }
}
