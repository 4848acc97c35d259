namespace Saxon.Hej.style
{
    using Saxon.Hej.om;
    using Type = Saxon.Hej.type.Type;

    /// <summary>The root element of a stylesheet module (xsl:stylesheet, xsl:transform or xsl:package): its children are declarations.</summary>
    public abstract class XSLModuleRoot : StyleElement
    {
        public override void validate(ComponentDeclaration decl)
        {
            // -1 means no version attribute was read.
            if (version == -1)
            {
                reportAbsence("version");
            }
            bool seenOther = false;
            foreach (NodeInfo child in children())
            {
                if (child.getNodeKind() == Type.TEXT)
                {
                    compileError("No character data is allowed between top-level elements", "XTSE0120");
                }
                else if (child is DataElement d && d.getNodeName().hasURI(NamespaceUri.NULL))
                {
                    // A top-level element in no namespace is an error; a data element in some
                    // namespace passes here unchecked.
                    d.compileError("Top-level element " + d.getDisplayName() + " must be in a namespace", "XTSE0130");
                }
                else if (child is XSLImport imp)
                {
                    // Imports must precede every other declaration. Data elements never set
                    // seenOther, so they may appear before an import.
                    if (seenOther)
                    {
                        imp.compileError("xsl:import elements must come before other declarations", "XTSE0200");
                    }
                }
                else if (child is StyleElement se && !(se is DataElement))
                {
                    seenOther = true;
                    // An element that already has a validation error is not reported a second
                    // time.
                    if ((se.isInXsltNamespace() || se.isInstruction()) && !se.isDeclaration() && se.validationError == null)
                    {
                        se.compileError("Element " + se.getDisplayName() + " must not appear at the top level of a stylesheet", "XTSE0010");
                    }
                }
            }
        }
    }
}
