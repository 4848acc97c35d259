/*
 * Compiles the saxon:delete extension instruction into a DeleteExpression over the nodes chosen by
 * select. prepareAttributes accepts only select and uses the context item when it is absent.
 * validate checks the license, type-checks select and requires an enclosing saxon:update through
 * SaxonUpdate.checkContainment, and compile then wraps the checked expression.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.xtupdate
{
    public class SaxonDelete : ExtensionInstruction
    {
        private Expression select;

        /// <summary>
        /// Deletion needs no content, so the element must be empty.
        /// </summary>
        protected internal override bool mayContainSequenceConstructor()
        {
            return false;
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

                }
                else
                {
                    checkUnknownAttribute(attQName);
                }
            }

            // Without select, the context node itself is the one deleted. The allocated location
            // lets errors report this element.
            if (selectAtt is null)
            {
                select = new ContextItemExpression();
                select.setLocation(allocateLocation());
            }
        }

        public override void validate(ComponentDeclaration decl) {

            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.ENTERPRISE_XSLT, "saxon:modify", getPackageData().getLocalLicenseId());

            // compile reads the field, so it uses the type-checked expression stored here.
            select = typeCheck("select", select);
            SaxonUpdate.checkContainment(this);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {

            var exp = new Saxon.Eej.ee.update.DeleteExpression(select);


            return exp;
        }

    }
}
