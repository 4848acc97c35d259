/*
 * Compiles the saxon:change extension instruction, which gives the nodes chosen by select a new
 * value computed by the to expression. prepareAttributes turns both attributes into expressions,
 * falls back to the context item when select is absent, and reports a missing to. validate checks
 * the Enterprise XSLT license, type-checks both expressions and requires an enclosing saxon:update
 * through SaxonUpdate.checkContainment. compile then pairs the two checked expressions in a
 * ReplaceValueExpression.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.xtupdate
{
    public class SaxonChange : ExtensionInstruction
    {
        private Expression select;
        private Expression newValue;

        /// <summary>
        /// The new value comes only from the to attribute, so the element may not have child
        /// content.
        /// </summary>
        protected internal override bool mayContainSequenceConstructor()
        {
            return false;
        }

        protected internal override void prepareAttributes()
        {
            string selectAtt = null;
            string toAtt = null;

            var atts = attributes();
            foreach (AttributeInfo att in atts)
            {
                NodeName attQName = att.getNodeName();
                string attValue = att.getValue();
                var attName = attQName.getDisplayName();

                if (attName.Equals("select"))
                {
                    selectAtt = attValue;
                    select = makeExpression(selectAtt, att);

                }
                else if (attName.Equals("to"))
                {
                    toAtt = attValue;
                    newValue = makeExpression(toAtt, att);
                }

                else
                {
                    checkUnknownAttribute(attQName);
                }
            }

            // With no select the instruction targets the context item. A location is allocated so
            // that errors in this built-in expression still point at this element.
            if (selectAtt is null)
            {
                select = new ContextItemExpression();
                select.setLocation(allocateLocation());
            }

            if (toAtt is null)
            {
                reportAbsence("to");
            }
        }


        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.ENTERPRISE_XSLT, "saxon:change", getPackageData().getLocalLicenseId());

            // The checked expressions overwrite the fields, so compile always builds from the
            // type-checked forms.
            select = typeCheck("select", select);
            newValue = typeCheck("to", newValue);
            SaxonUpdate.checkContainment(this);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {

            var replace = new Saxon.Eej.ee.update.ReplaceValueExpression(select, newValue);
            return replace;
        }

    }
}
