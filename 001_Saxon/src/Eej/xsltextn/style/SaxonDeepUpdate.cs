using Saxon.Eej.xsltextn.instruct;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;

namespace Saxon.Eej.xsltextn.style
{
    /// <summary>
    /// saxon:deep-update: a copy of the map or array given by root in which each map or array that select
    /// chooses within it is replaced by the value of action, evaluated with that map or array as context item.
    /// </summary>
    public class SaxonDeepUpdate : ExtensionInstruction
    {
        private Expression root;
        private Expression select;
        private Expression action;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                NodeName name = att.getNodeName();
                switch (name.hasURI(NamespaceUri.NULL) ? name.getLocalPart() : null)
                {
                    case "root": root = makeExpression(att.getValue(), att); break;
                    case "select": select = makeExpression(att.getValue(), att); break;
                    case "action": action = makeExpression(att.getValue(), att); break;
                    default: checkUnknownAttribute(name); break;
                }
            }
            if (root == null) reportAbsence("root");
            if (select == null) reportAbsence("select");
            if (action == null) reportAbsence("action");
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.ENTERPRISE_XSLT, "saxon:deep-update", getPackageData().getLocalLicenseId());
            checkEmpty();
            root = typeCheck("root", root);
            select = typeCheck("select", select);
            action = typeCheck("action", action);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => new DeepUpdate(root, select, action);
    }
}
