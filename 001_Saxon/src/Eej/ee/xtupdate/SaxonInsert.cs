/*
 * Compiles the saxon:insert extension instruction, which inserts the nodes built by its child
 * content next to or inside the nodes chosen by select. prepareAttributes reads select, which
 * defaults to the context item, and position, which must be after, before, first or last and
 * defaults to last. validate checks the license, type-checks select and requires an enclosing
 * saxon:update. compile turns the child content and the position keyword into an InsertExpression.
 * The two static helpers convert between position keywords and InsertPosition values in both
 * directions.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;
using Saxon.Hej.value;

namespace Saxon.Eej.ee.xtupdate
{
    public class SaxonInsert : ExtensionInstruction
    {
        private Expression select;
        /// <summary>
        /// Holds the trimmed position keyword. After prepareAttributes it is after, before, first
        /// or last, with last used when the attribute is absent. compile maps it through
        /// interpretPosition.
        /// </summary>
        private string positionAtt;
        /// <summary>
        /// Unlike change, delete and rename, this instruction takes child content, because that
        /// content supplies the nodes to insert.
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
                string attValue = att.getValue();
                var attName = attQName.getDisplayName();
                switch (attName)
                {
                    case "select":
                        selectAtt = attValue;
                        select = makeExpression(selectAtt, att);
                        break;
                    case "position":
                        // Surrounding whitespace is trimmed before the check, so position=" first
                        // " is read as first. Case still matters, so First is rejected.
                        var position = Whitespace.trim(attValue);
                        if (!position.Equals("after") && !position.Equals("before") && !position.Equals("first") && !position.Equals("last")) {
                            invalidAttribute("position", "after|before|first|last");
                        }
                        positionAtt = position;
                        break;

                    default:
                        checkUnknownAttribute(attQName);
                        break;
                }

            }

            // Without select, nodes are inserted relative to the context item.
            if (selectAtt is null)
            {
                select = new ContextItemExpression();
                select.setLocation(allocateLocation());
            }

            if (positionAtt is null) {
                positionAtt = "last"; // as this is the proposed default value
            }


        }

        /**
         * Fail if the instruction is not contained in <code>saxon:update</code>
         *
         * @param decl the declaration being validated
         */

        public override void validate(ComponentDeclaration decl) {

            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.ENTERPRISE_XSLT, "saxon:insert", getPackageData().getLocalLicenseId());

            // The checked select replaces the field, and compile reads that field.
            select = typeCheck("select", select);
            SaxonUpdate.checkContainment(this);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
           
            
            // The child content is compiled here and becomes the inserted nodes. It is passed
            // together with the target, the position and Validation.PRESERVE.
            Expression content = compileSequenceConstructor(exec, decl, false);
            var p = interpretPosition(positionAtt);
            var exp = new Saxon.Eej.ee.update.InsertExpression(content, select, p, Saxon.Hej.lib.Validation.PRESERVE, true, true);
            return exp;
        }



        /// <summary>
        /// Maps the four keywords that prepareAttributes accepts. Any other string, into included,
        /// raises an XPathException, so this method is not the full inverse of encodePosition.
        /// </summary>
        public static Saxon.Eej.ee.update.InsertPosition interpretPosition(string p)
        {
            switch (p)
            {
                case "first":
                    return Saxon.Eej.ee.update.InsertPosition.FIRST;
                case "last":
                    return Saxon.Eej.ee.update.InsertPosition.LAST;
                case "before":
                    return Saxon.Eej.ee.update.InsertPosition.BEFORE;
                case "after":
                    return Saxon.Eej.ee.update.InsertPosition.AFTER;
                default:
                    throw new XPathException("Unknown insert position: " + p);
            }

        }

        /// <summary>
        /// Handles INTO as well as the four attribute keywords. A value that matches no case
        /// returns "??" instead of throwing.
        /// </summary>
        public static string encodePosition(Saxon.Eej.ee.update.InsertPosition p)
        {
            switch (p)
            {
                case Saxon.Eej.ee.update.InsertPosition.FIRST:
                    return "first";
                case Saxon.Eej.ee.update.InsertPosition.LAST:
                    return "last";
                case Saxon.Eej.ee.update.InsertPosition.BEFORE:
                    return "before";
                case Saxon.Eej.ee.update.InsertPosition.AFTER:
                    return "after";
                case Saxon.Eej.ee.update.InsertPosition.INTO:
                    return "into";
                default:
                    return "??";
            }

        }
    }
}
