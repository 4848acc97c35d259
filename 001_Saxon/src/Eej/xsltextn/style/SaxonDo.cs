using Saxon.Eej.xsltextn.instruct;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;

namespace Saxon.Eej.xsltextn.style
{
    /// <summary>saxon:do: evaluates its action attribute for the side effects, discarding the result.</summary>
    public class SaxonDo : ExtensionInstruction
    {
        private Expression action;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                // Only an unprefixed action attribute is accepted. Every other attribute is passed
                // to checkUnknownAttribute.
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "action")
                {
                    action = makeExpression(att.getValue(), att);
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
            if (action == null)
            {
                reportAbsence("action");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:do", getPackageData().getLocalLicenseId());
            // The element must have no content, because the action attribute is the only thing
            // evaluated.
            checkEmpty();
            action = typeCheck("action", action);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => new DoInstr(action);
    }
}
