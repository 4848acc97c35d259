/*
 * Compiles the saxon:update extension instruction, which copies the nodes chosen by select and
 * applies the update instructions in its body to each copy. The result is a ForEach over a CopyOf
 * of select that is marked for update. Its action is a CopyModifyExpression that runs the body
 * against the context item, which is the current copy. checkContainment is the shared test that
 * the other update instructions call from validate to require a saxon:update ancestor.
 */
using System;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.style;
using Saxon.Hej.trans;

namespace Saxon.Eej.ee.xtupdate
{
    /// <summary>
    /// Handler for saxon:update elements in stylesheet.
    /// </summary>

    public class SaxonUpdate : ExtensionInstruction
    {
        private Expression select;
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
                }
                else
                {
                    checkUnknownAttribute(attQName);
                }
            }

            if (selectAtt is null)
            {
                select = new ContextItemExpression();
                select.setLocation(allocateLocation());
            }


        }

        public override void validate(ComponentDeclaration decl)
        {
            getConfiguration().checkLicensedFeature(
                Configuration.LicenseFeature.ENTERPRISE_XSLT, "saxon:modify", getPackageData().getLocalLicenseId());

            // Unlike its children, this instruction does not call checkContainment, because it is
            // the container.
            select = typeCheck("select", select);

        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // An empty body can compile to null. It is replaced by an empty sequence literal, so
            // the copies come back unmodified.
            Expression content = compileSequenceConstructor(exec, decl, true);
            if (content == null) {
                content = Literal.makeEmptySequence();
            }
            // The modify target is the context item. Inside the ForEach below, that is each copied
            // node in turn.
            var copyModify = new Saxon.Eej.ee.update.CopyModifyExpression(content, new Saxon.Hej.expr.ContextItemExpression(), Saxon.Hej.lib.Validation.STRIP);

           // Each selected node is copied with validation STRIP, and the copy is flagged for
           // update before the body runs against it.
           var copyOf = new Saxon.Hej.expr.instruct.CopyOf(select, true, Saxon.Hej.lib.Validation.STRIP, null, false);
            copyOf.setCopyForUpdate(true);
            Expression exp = new Saxon.Hej.expr.instruct.ForEach(copyOf, copyModify);
            
            return exp;
        }

        /// <summary>
        /// Walks up from child, one parent at a time, and returns as soon as a SaxonUpdate is
        /// found. Only xsl:if, xsl:choose, xsl:when, xsl:otherwise and xsl:for-each may be passed
        /// through; any other ancestor stops the walk and raises the compile error. For example,
        /// saxon:delete inside xsl:if inside saxon:update passes, but inside an xsl:variable it
        /// fails.
        /// </summary>
        public static void checkContainment(StyleElement child)
        {
            NodeInfo parent = child;

            do
            {
                parent = (NodeInfo)parent.getParent();
               
                if (parent is SaxonUpdate) {
                    return;
                }
            } while (parent is Saxon.Hej.style.XSLIf || parent is Saxon.Hej.style.XSLChoose || parent is Saxon.Hej.style.XSLWhen || parent is Saxon.Hej.style.XSLOtherwise || parent is Saxon.Hej.style.XSLForEach);

            child.compileError("The " + child.getDisplayName() + " instruction must be contained within saxon:update; only xsl:if, xsl:choose, and xsl:for-each may intervene");

        }
    }

}
