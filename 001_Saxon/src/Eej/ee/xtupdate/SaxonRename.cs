/*
 * Compiles the saxon:rename extension instruction into a RenameExpression that renames the nodes
 * chosen by select to the name computed by the to expression. prepareAttributes defaults select to
 * the context item and reports a missing to. validate checks the license, type-checks both
 * expressions and requires an enclosing saxon:update, and compile builds the expression from the
 * checked fields.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.xtupdate
{
    public class SaxonRename : ExtensionInstruction
    {
        private Expression select;
        private Expression newName;
        /// <summary>
        /// The new name comes only from the to attribute, so child content is not allowed.
        /// </summary>
        protected internal override bool mayContainSequenceConstructor()
        {
            return false;
        }

        protected internal override void prepareAttributes() {
            string selectAtt = null;
            string toAtt = null;
            var atts = attributes();
            foreach (AttributeInfo att in atts) {
                NodeName attQName = att.getNodeName();
                var attName = attQName.getDisplayName();
                string attValue = att.getValue();
                if (attName.Equals("select")) {
                    selectAtt = attValue;
                    select = makeExpression(selectAtt, att);
                }
                else if (attName.Equals("to")) {
                    toAtt = attValue;
                    newName = makeExpression(toAtt, att);
                } else {
                    checkUnknownAttribute(attQName);
                }
            }

            // With no select, the context node is the one renamed.
            if (selectAtt is null)  {
                select = new ContextItemExpression();
                select.setLocation(allocateLocation());
            }

            // to is required, because nothing else supplies the new name.
            if (toAtt is null) {
                reportAbsence("to");
            }
        }

        public override void validate(ComponentDeclaration decl) {

            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.ENTERPRISE_XSLT, "saxon:rename", getPackageData().getLocalLicenseId());

            select = typeCheck("select", select);
            newName = typeCheck("to", newName);
            SaxonUpdate.checkContainment(this);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl) {
            

            // This element's in-scope namespaces and its default XPath namespace are passed along
            // with the two expressions, so the rename sees the namespace context of the stylesheet
            // element.
            var original = new Saxon.Eej.ee.update.RenameExpression(select, newName, getAllNamespaces(), getDefaultXPathNamespace(), true);
            return original;
        }

    }
}
