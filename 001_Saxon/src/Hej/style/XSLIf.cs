namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;
    using Saxon.Hej.om;

    /// <summary>xsl:if: the content is evaluated if the test is true.</summary>
    public class XSLIf : StyleElement
    {
        private Expression test;

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        /// <summary>Read the test attribute of an element (xsl:if, xsl:when, saxon:while), checking for others; null if it is absent.</summary>
        public static Expression prepareTestAttribute(StyleElement element)
        {
            // Returns null when test is absent. Each caller decides whether to report that.
            Expression test = null;
            foreach (AttributeInfo att in element.attributes())
            {
                // Any attribute other than an unprefixed test, including ones in a namespace, is
                // passed to checkUnknownAttribute.
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "test")
                {
                    test = element.makeExpression(att.getValue(), att);
                }
                else
                {
                    element.checkUnknownAttribute(att.getNodeName());
                }
            }
            return test;
        }

        protected internal override void prepareAttributes()
        {
            test = prepareTestAttribute(this);
            if (test == null)
            {
                reportAbsence("test");
            }
        }

        public override void validate(ComponentDeclaration decl)
        {
            test = typeCheck("test", test);
        }

        /// <summary>
        /// This is a one-branch Choose, so when the test is false the instruction yields an empty
        /// sequence.
        /// </summary>
        public override Expression compile(Compilation exec, ComponentDeclaration decl) =>
            new Choose(new[] { test }, new[] { compileSequenceConstructor(exec, decl, false) });
    }
}
