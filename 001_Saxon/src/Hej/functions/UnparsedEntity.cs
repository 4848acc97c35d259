namespace Saxon.Hej.functions
{
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>unparsed-entity-uri() and unparsed-entity-public-id(): the system or public identifier of an unparsed entity of a document.</summary>
    public abstract class UnparsedEntity : SystemFunction
    {
        /// <summary>
        /// 0 selects the system identifier and 1 the public identifier from the entity's identifier
        /// array; it also picks the error code.
        /// </summary>
        protected abstract int getIdentifierIndex();

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string name = arguments[0].head().getStringValue();
            // With one argument the context item supplies the node; a non-node context item raises
            // XTDE1370 for the URI form and XTDE1380 for the public-id form.
            NodeInfo node = arguments.Length > 1 ? (NodeInfo)arguments[1].head()
                : context.getContextItem() as NodeInfo ?? throw new XPathException("The context item for " + getFunctionName().getLocalPart() + "() is not a node",
                    getIdentifierIndex() == 0 ? "XTDE1370" : "XTDE1380", context);
            NodeInfo root = node.getRoot();
            // A node in a tree rooted at, say, an element has no document to hold entities, so it
            // is an error.
            if (root.getNodeKind() != Type.DOCUMENT)
            {
                throw new XPathException("The root of the tree is not a document node", getIdentifierIndex() == 0 ? "XTDE1370" : "XTDE1380", context);
            }
            string[] ids = root.getTreeInfo().getUnparsedEntity(name);
            // An unknown entity gives a null array, and the result is then the zero-length string,
            // not an error.
            return new StringValue(ids?[getIdentifierIndex()] ?? "");
        }

        /// <summary>unparsed-entity-uri().</summary>
        public class UnparsedEntityUri : UnparsedEntity
        {
            protected override int getIdentifierIndex() => 0;
        }

        /// <summary>unparsed-entity-public-id().</summary>
        public class UnparsedEntityPublicId : UnparsedEntity
        {
            protected override int getIdentifierIndex() => 1;
        }
    }
}
