using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.style;

namespace Saxon.Eej.xsltextn.style
{
    /// <summary>saxon:entity-ref name="n": writes the entity reference &amp;n; to the serialized output (output escaping disabled).</summary>
    public class SaxonEntityRef : ExtensionInstruction
    {
        private string name;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "name")
                {
                    // Surrounding whitespace is trimmed before the name is checked.
                    name = att.getValue().Trim();
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
            if (name == null)
            {
                reportAbsence("name");
            }
            else if (!NameChecker.isValidNCName(name))
            {
                compileErrorInAttribute("The entity name must be a valid NCName", "XTSE0020", "name");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:entity-ref", getPackageData().getLocalLicenseId());
            checkEmpty();
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl) =>
            new ValueOf(new StringLiteral("&" + name + ";"), true, false);
    }
}
