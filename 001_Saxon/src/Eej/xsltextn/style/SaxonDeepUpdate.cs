using Saxon.Eej.xsltextn.instruct;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;

namespace Saxon.Eej.xsltextn.style
{
    /// <summary>
    /// saxon:deep-update root="R" select="S" action="A": the maps or arrays R with each item S selects (within R)
    /// replaced by the value of A (with that item as context item).
    /// </summary>
    public class SaxonDeepUpdate : ExtensionInstruction
    {
        private Expression root, select, action;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                string local = att.getNodeName().hasURI(NamespaceUri.NULL) ? att.getNodeName().getLocalPart() : null;
                switch (local)
                {
                    case "root": root = makeExpression(att.getValue(), att); break;
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "action": action = makeExpression(att.getValue(), att); break;
                    default: checkUnknownAttribute(att.getNodeName()); break;
                }
            }
            foreach ((string name, Expression exp) in new[] { ("root", root), ("select", select), ("action", action) })
            {
                if (exp == null)
                {
                    reportAbsence(name);
                }
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.PROFESSIONAL_EDITION, "saxon:deep-update", getPackageData().getLocalLicenseId());
            checkEmpty();
            root = typeCheck("root", root);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => new DeepUpdate(root, select, action);
    }
}
