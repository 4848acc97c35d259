/*
 * Compiles the saxon:replace extension instruction. Each node chosen by select, which defaults to
 * the context item, is replaced by the nodes built from the instruction's child content through a
 * ReplaceNodeExpression. prepareAttributes accepts only select. validate checks the license,
 * type-checks select and requires an enclosing saxon:update, and compile assembles the expression.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.xtupdate
{
    public class SaxonReplace : ExtensionInstruction
    {
        private Expression select;
        /// <summary>
        /// The child content is what replaces the selected nodes, so content is allowed.
        /// </summary>
        protected internal override bool mayContainSequenceConstructor()
        {
            return true;
        }

        protected internal override void prepareAttributes()
        {


            string selectAtt = null;
            var atts = attributes();
            foreach (AttributeInfo att in atts)
            {
                NodeName attQName = att.getNodeName();
                var attName = attQName.getDisplayName();
                string attValue = att.getValue();
                if (attName.Equals("select"))
                {
                    selectAtt = attValue;
                    select = makeExpression(selectAtt, att);

                }else
                {
                    checkUnknownAttribute(attQName);
                }
            }

            // Without select, the context node is the one replaced. The allocated location keeps
            // error reporting tied to this element.
            if (selectAtt is null)
            {
                select = new ContextItemExpression();
                select.setLocation(allocateLocation());
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.ENTERPRISE_XSLT, "saxon:replace", getPackageData().getLocalLicenseId());

            select = typeCheck("select", select);
            SaxonUpdate.checkContainment(this);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
           

            // The compiled child content becomes the replacement. It is passed with
            // Validation.PRESERVE, so the replacement nodes keep their type annotations.
            Expression content = compileSequenceConstructor(exec, decl, false);
           
            var exp = new Saxon.Eej.ee.update.ReplaceNodeExpression(select, content, Saxon.Hej.lib.Validation.PRESERVE, true);
            return exp;
        }

    }
}
