namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.tree.util;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;

    /// <summary>
    /// fn:key: the nodes, within the tree rooted at the third argument (by default, the root of the
    /// context node), that have one of the given values for the named key.
    /// </summary>
    public class KeyFn : SystemFunction
    {
        private KeyManager internalManager;
        private KeyDefinitionSet internalKeySet;

        /// <summary>
        /// A call of key(name, value, doc) bound to a given key definition set of the key manager, which need not
        /// be reachable by name (as a key the optimizer makes for a filter expression).
        /// </summary>
        public static Expression internalKeyCall(KeyManager km, KeyDefinitionSet keySet, string name, Expression value, Expression doc, RetainedStaticContext rsc)
        {
            KeyFn fn = (KeyFn)rsc.getConfiguration().getXSLTFunctionSet(30).makeFunction("key", 3);
            fn.setRetainedStaticContext(rsc);
            fn.internalManager = km;
            fn.internalKeySet = keySet;
            return fn.makeFunctionCall(Literal.makeLiteral(new StringValue(name)), value, doc);
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            string name = arguments[0].head().getStringValue();
            if (internalKeySet != null)
            {
                return select(internalManager, internalKeySet, (NodeInfo)arguments[2].head(), arguments[1], context);
            }
            StructuredQName qName = qNameArg(name, false, "key", "XTDE1260", context);
            KeyManager manager = getRetainedStaticContext().getPackageData().getKeyManager();
            KeyDefinitionSet keySet = manager.getKeyDefinitionSet(qName)
                ?? throw new XPathException("No key named " + name + " has been declared", "XTDE1260", context);
            return select(manager, keySet, arguments.Length > 2 ? (NodeInfo)arguments[2].head()
                : (context.getContextItem() as NodeInfo ?? throw new XPathException("The context item for key() must be a node",
                    context.getContextItem() == null ? "XTDE1270" : "XPTY0004", context)).getRoot(), arguments[1], context);
        }

        private static Sequence select(KeyManager manager, KeyDefinitionSet keySet, NodeInfo origin, Sequence values, XPathContext context)
        {
            NodeInfo root = origin.getRoot();
            if (root.getNodeKind() != Type.DOCUMENT)
            {
                throw new XPathException("The root of the tree searched by key() must be a document node", "XTDE1270", context);
            }
            List<AtomicValue> sought = new List<AtomicValue>();
            SequenceIterator iter = values.iterate();
            for (Item item; (item = iter.next()) != null;)
            {
                sought.AddRange(item.atomize());
            }
            SequenceIterator result = manager.selectByKey(keySet, root.getTreeInfo(), sought, context);
            if (origin.Equals(root))
            {
                return new LazySequence(result);
            }
            List<Item> within = new List<Item>();
            for (NodeInfo n; (n = (NodeInfo)result.next()) != null;)
            {
                if (Navigator.isAncestorOrSelf(origin, n))
                {
                    within.Add(n);
                }
            }
            return SequenceExtent.makeSequenceExtent(within);
        }
    }
}
