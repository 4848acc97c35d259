namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.type.gnode;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// fn:id($values, $node): the elements, in the document containing the node (by default the context
    /// node), that have an ID equal to one of the whitespace-separated tokens of the values. An element
    /// whose own typed content is the ID is itself selected.
    /// </summary>
    public class Id : SystemFunction
    {
        /// <summary>Whether an element whose content is an ID gives its parent (element-with-id) rather than itself.</summary>
        protected virtual bool selectParent() => false;

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            NodeInfo root = getDocument(this, context, arguments);
            List<NodeInfo> result = new List<NodeInfo>();
            foreach (string token in tokens(arguments[0]))
            {
                if (NameChecker.isValidNCName(token) && root.getTreeInfo().selectID(token, selectParent()) is NodeInfo e)
                {
                    result.Add(e);
                }
            }
            return SequenceExtent.from(new DocumentOrderIterator(new ListIterator.Of<NodeInfo>(result), LocalOrderComparer.getInstance()));
        }

        /// <summary>The whitespace-separated tokens of the strings.</summary>
        internal static IEnumerable<string> tokens(Sequence values)
        {
            SequenceIterator iter = values.iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                foreach (string t in Whitespace.trim(item.getStringValue()).Split(new[] { ' ', '\t', '\r', '\n' }, global::System.StringSplitOptions.RemoveEmptyEntries))
                {
                    yield return t;
                }
            }
        }

        /// <summary>The root of the node given as the last argument (or the context node); FODC0001 if it is not a document node.</summary>
        internal static NodeInfo getDocument(SystemFunction f, XPathContext context, Sequence[] arguments)
        {
            NodeInfo node = (NodeInfo)(f.getArity() == 2 ? arguments[1].head()
                : ContextItemAccessorFunction.getContextItem(context, AnyXNodeType.getInstance(), f.getDescription()));
            NodeInfo root = node.getRoot();
            if (root.getNodeKind() != Type.DOCUMENT)
            {
                throw new XPathException("In " + f.getDescription() + ", the root of the tree containing the node is not a document node", "FODC0001", context);
            }
            return root;
        }
    }
}
