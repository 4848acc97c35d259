namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:iterate: processes the selected items in turn, with parameters carried from one item to the next.</summary>
    public class XSLIterate : StyleElement
    {
        private Expression select;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        protected internal override bool mayContainParam() => true;

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "select")
                {
                    select = makeExpression(att.getValue(), att);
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
            bool content = false;
            foreach (NodeInfo child in children())
            {
                // xsl:param and xsl:on-completion may appear in any order among themselves. Once
                // any other child has been seen, either of them is reported.
                if (child is XSLOnCompletion && content || child is XSLLocalParam && content)
                {
                    compileError(child.getDisplayName() + " must come before the other content of xsl:iterate", "XTSE0010");
                }
                content |= !(child is XSLLocalParam || child is XSLOnCompletion);
            }
            select = typeCheck("select", select);
        }

        public override Expression compile(Compilation exec, ComponentDeclaration decl)
        {
            // The parameters are compiled in document order and wrapped in a single Block.
            List<Expression> parameters = new List<Expression>();
            Expression onCompletion = null;
            foreach (NodeInfo child in children())
            {
                if (child is XSLLocalParam p)
                {
                    parameters.Add(p.compile(exec, decl));
                }
                else if (child is XSLOnCompletion c)
                {
                    onCompletion = c.compileContent(exec, decl);
                }
            }
            return new IterateInstr(select, Block.makeBlock(parameters), compileSequenceConstructor(exec, decl, false), onCompletion);
        }
    }
}
