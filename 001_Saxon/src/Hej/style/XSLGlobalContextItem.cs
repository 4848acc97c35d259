namespace Saxon.Hej.style
{
    using Saxon.Hej.om;

    /// <summary>xsl:global-context-item: the type of the global context item and whether it must be supplied (checked here for form only).</summary>
    public class XSLGlobalContextItem : StyleElement
    {
        private readonly expr.instruct.GlobalContextRequirement requirement = new expr.instruct.GlobalContextRequirement();

        public override bool isDeclaration() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName n = att.getNodeName();
                string f = n.hasURI(NamespaceUri.NULL) ? n.getLocalPart() : "";
                if (f == "as")
                {
                    try
                    {
                        // Only the primary item type is kept; any occurrence indicator in the as
                        // value is dropped.
                        requirement.setRequiredItemType(makeSequenceType(att.getValue()).getPrimaryType());
                    }
                    catch (trans.XPathException e)
                    {
                        compileErrorInAttribute(e, "as");
                    }
                }
                else if (f == "use")
                {
                    // The value is trimmed before it is compared. An invalid value is reported,
                    // yet the line below still runs, and because the value is not "absent" it
                    // treats the item as external.
                    if (att.getValue().Trim() is not ("required" or "optional" or "absent"))
                    {
                        invalidAttribute("use", "required, optional or absent");
                    }
                    requirement.setExternal(att.getValue().Trim() != "absent");
                }
                else
                {
                    checkUnknownAttribute(n);
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            checkTopLevel("XTSE0010", false);
            checkEmpty();
        }

        public override void compileDeclaration(Compilation compilation, ComponentDeclaration decl)
        {
            // The package holds a single global context requirement, and this call sets it.
            getPackageData().setGlobalContextRequirement(requirement);
        }
    }
}
