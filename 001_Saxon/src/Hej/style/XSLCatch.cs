namespace Saxon.Hej.style
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.pattern.qname;
    using Saxon.Hej.value;

    /// <summary>xsl:catch within xsl:try: the errors it catches (a list of name tests), and the result to deliver instead.</summary>
    public class XSLCatch : XSLSequence
    {
        /// <summary>
        /// Without an errors attribute, the clause catches every error.
        /// </summary>
        private QNameTest errorTest = AnyQNameTest.getInstance();

        /// <summary>
        /// xsl:catch is not an instruction in its own right. xsl:try compiles it.
        /// </summary>
        public override bool isInstruction() => false;

        protected internal override bool isPermittedChild(StyleElement parent) => parent is XSLTry;

        public QNameTest getErrorTest() => errorTest;

        /// <summary>Nothing in the sequence constructor of xsl:try: the try compiles its catch clauses itself (compileCatch).</summary>
        public override expr.Expression compile(Compilation exec, ComponentDeclaration decl) => null;

        /// <summary>The result to deliver when the error is caught: the select expression or the content.</summary>
        public expr.Expression compileCatch(Compilation exec, ComponentDeclaration decl) => getSelectExpression() ?? compileSequenceConstructor(exec, decl, false);

        protected internal override void prepareAttributes()
        {
            foreach (AttributeInfo att in attributes())
            {
                if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "errors")
                {
                    List<QNameTest> tests = new List<QNameTest>();
                    // Name tests are separated by whitespace. An empty value yields a union of no
                    // tests.
                    foreach (string t in Whitespace.trim(att.getValue()).Split((char[])null, global::System.StringSplitOptions.RemoveEmptyEntries))
                    {
                        tests.Add(makeNameTest(t));
                    }
                    // A single test is used directly. Several tests are combined in a union.
                    errorTest = tests.Count == 1 ? tests[0] : new UnionQNameTest(tests);
                }
                else if (att.getNodeName().hasURI(NamespaceUri.NULL) && att.getNodeName().getLocalPart() == "select")
                {
                    setSelectExpression(makeExpression(att.getValue(), att));
                }
                else
                {
                    checkUnknownAttribute(att.getNodeName());
                }
            }
        }

        /// <summary>A name test of the errors attribute: *, prefix:*, *:local, Q{uri}*, or a QName.</summary>
        private QNameTest makeNameTest(string t)
        {
            if (t == "*")
            {
                return AnyQNameTest.getInstance();
            }
            if (t.StartsWith("*:"))
            {
                return new LocalQNameTest(t.Substring(2));
            }
            // && binds tighter than ||, so this reads as "ends with :*" or as "Q{...}*".
            if (t.EndsWith(":*") || t.StartsWith("Q{") && t.EndsWith("}*"))
            {
                // For example, "err:*" gives the prefix "err".
                string prefix = t.Substring(0, t.Length - 2);
                // The substring strips "Q{" and "}*". For example, "Q{abc}*" (length 7) gives
                // Substring(2, 3) = "abc".
                NamespaceUri uri = t.StartsWith("Q{") ? NamespaceUri.of(t.Substring(2, t.Length - 4)) : getURIForPrefix(prefix, false);
                if (uri == null)
                {
                    compileError("Namespace prefix " + prefix + " is not declared", "XTSE0280");
                    // After the error, a test matching any name stands in so that compilation
                    // continues.
                    return AnyQNameTest.getInstance();
                }
                return new NamespaceQNameTest(uri);
            }
            // Anything else must be a lexical QName (XTSE0020).
            return new SpecificQNameTest(makeQName(t, "XTSE0020", "errors"), getConfiguration().getNamePool());
        }

        public override void validate(ComponentDeclaration decl)
        {
            if (!(getParent() is XSLTry))
            {
                compileError("xsl:catch must be a child of xsl:try", "XTSE0010");
            }
            // Only after the parent check are the inherited checks run.
            base.validate(decl);
        }
    }
}
