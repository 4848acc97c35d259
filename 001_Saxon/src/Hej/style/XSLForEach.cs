namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>
    /// xsl:for-each: the content is evaluated for each selected item (sorted by any xsl:sort children).
    /// saxon:threads asks the optimizer for a multithreaded for-each (the base optimizer keeps it single-threaded).
    /// </summary>
    public class XSLForEach : StyleElement
    {
        private Expression select;
        private Expression separator;
        private Expression threads;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "select")
                {
                    select = makeExpression(att.getValue(), att);
                }
                else if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "separator")
                {
                    // separator is kept only when requireXslt40Attribute returns true.
                    if (requireXslt40Attribute("separator"))
                    {
                        separator = makeAttributeValueTemplate(att.getValue(), att);
                    }
                }
                else if (att.getNodeName().hasURI(NamespaceUri.SAXON) && att.getNodeName().getLocalPart() == "threads")
                {
                    threads = makeAttributeValueTemplate(att.getValue(), att);
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
            if (select == null)
            {
                reportAbsence("select");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            // Any xsl:sort children must come before the other content.
            XSLForEachGroup.checkSortComesFirst(this);
            select = typeCheck("select", select);
            separator = typeCheck("separator", separator);
            threads = typeCheck("threads", threads);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // The selected sequence is wrapped in any sorts before iteration.
            ForEach forEach = new ForEach(XSLSort.makeSortedSequence(this, select, exec, decl), compileSequenceConstructor(exec, decl, false), false, threads);
            forEach.setSeparatorExpression(separator);
            // Without saxon:threads the plain ForEach is returned. With it, the optimizer decides
            // on the instruction returned.
            return threads == null ? forEach : exec.obtainOptimizer().generateMultithreadedInstruction(forEach);
        }
    }
}
