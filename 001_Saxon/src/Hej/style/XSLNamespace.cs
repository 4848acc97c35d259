namespace Saxon.Hej.style
{
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.instruct;

    /// <summary>xsl:namespace: a namespace node with the prefix given and the URI as its content.</summary>
    public class XSLNamespace : XSLComment
    {
        protected override bool hasName() => true;

        public override Expression compile(Compilation exec, ComponentDeclaration decl) => new NamespaceConstructor(name, makeSimpleContent(select, null, exec, decl));
    }
}
