namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;

    /// <summary>xsl:where-populated: the result of the content, less the items deemed empty (childless documents and elements, zero-length strings and nodes, empty maps and arrays).</summary>
    public class XSLWherePopulated : StyleElement
    {
        private const string NotDeemedEmpty =
            "not(if (. instance of document-node() or . instance of element()) then empty(node())" +
            " else if (. instance of node() or . instance of Q{http://www.w3.org/2001/XMLSchema}string" +
            " or . instance of Q{http://www.w3.org/2001/XMLSchema}untypedAtomic or . instance of Q{http://www.w3.org/2001/XMLSchema}anyURI) then string(.) = ''" +
            " else deep-equal(., map{}) or deep-equal(., []))";

        public override bool isInstruction() => true;

        protected internal override bool mayContainSequenceConstructor() => true;

        public override Expression compile(Compilation exec, ComponentDeclaration decl) =>
            new FilterExpression(compileSequenceConstructor(exec, decl, false), makeExpression(NotDeemedEmpty, null));
    }
}
