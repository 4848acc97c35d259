namespace Saxon.Hej.trans
{
    using System.Collections.Generic;
    using System.Linq;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;
    using Saxon.Hej.value;

    /// <summary>
    /// The index of one key over one tree: for each key value, the nodes (in document order) that
    /// have it. It is built in one pass over the tree.
    /// </summary>
    public class KeyIndex
    {
        private readonly IDictionary<AtomicMatchKey, object> index;
        private readonly StringCollator collation;
        private readonly int implicitTimezone;
        private readonly bool composite;
        /// <summary>For a key made from a general comparison: the untyped key values, which compare as the type of a value sought (null otherwise).</summary>
        private readonly List<(AtomicValue value, NodeInfo node)> untypedEntries;
        private readonly type.BuiltInAtomicType indexedType;
        private readonly Dictionary<type.BuiltInAtomicType, IDictionary<AtomicMatchKey, object>> converted = new Dictionary<type.BuiltInAtomicType, IDictionary<AtomicMatchKey, object>>();
        private readonly type.ConversionRules rules;
        /// <summary>For a key made from "eq": one key value of each primitive type present (null otherwise).</summary>
        private readonly Dictionary<type.BuiltInAtomicType, AtomicValue> strictValues;

        public KeyIndex(KeyDefinitionSet keySet, TreeInfo tree, XPathContext context)
        {
            KeyDefinition first = keySet.getKeyDefinitions()[0];
            collation = first.getCollation() ?? CodepointCollator.getInstance();
            implicitTimezone = context.getImplicitTimezone();
            composite = keySet.isComposite();
            untypedEntries = first.isConvertUntypedToOther() ? new List<(AtomicValue, NodeInfo)>() : null;
            indexedType = first.getIndexedItemType();
            rules = context.getConfiguration().getConversionRules();
            strictValues = first.isStrictComparison() ? new Dictionary<type.BuiltInAtomicType, AtomicValue>() : null;
            index = keySet.isRangeKey()
                ? new SortedDictionary<AtomicMatchKey, object>(Comparer<AtomicMatchKey>.Create((a, b) =>
                    CodepointCollator.getInstance().compareStrings(a.asAtomic().getUnicodeStringValue(), b.asAtomic().getUnicodeStringValue())))
                : (IDictionary<AtomicMatchKey, object>)new Dictionary<AtomicMatchKey, object>();
            // a node-set pattern selects its nodes once, rather than being evaluated for each node
            List<HashSet<NodeInfo>> selected = keySet.getKeyDefinitions().ConvertAll(kd =>
                kd.getMatch() is pattern.NodeSetPattern p ? p.selectNodes(tree.getRootNode(), context) : null);
            System.Func<int, NodeInfo, bool> matches = (i, n) =>
                selected[i]?.Contains(n) ?? keySet.getKeyDefinitions()[i].getMatch().matches(n, context);
            SequenceIterator nodes = tree.getRootNode().iterateDescendantOrSelfAxis(null);
            for (NodeInfo node; (node = (NodeInfo)nodes.next()) != null;)
            {
                for (int i = 0; i < selected.Count; i++)
                {
                    KeyDefinition kd = keySet.getKeyDefinitions()[i];
                    if (matches(i, node))
                    {
                        addEntries(kd, node, context);
                    }
                    if (node.getNodeKind() == type.Type.ELEMENT)
                    {
                        SequenceIterator atts = node.iterateAttributeAxis(null);
                        for (NodeInfo att; (att = (NodeInfo)atts.next()) != null;)
                        {
                            if (matches(i, att))
                            {
                                addEntries(kd, att, context);
                            }
                        }
                    }
                }
            }
        }

        private void addEntries(KeyDefinition kd, NodeInfo node, XPathContext context)
        {
            XPathContextMajor c = context.newCleanContext();
            c.openStackFrame(kd.getStackFrameMap());
            c.setCurrentIterator(new ManualIterator(node));
            List<AtomicValue> values = new List<AtomicValue>();
            SequenceIterator iter = kd.getUse().iterate(c);
            for (Item item; (item = iter.next()) != null;)
            {
                values.AddRange(item.atomize());
            }
            if (composite)
            {
                add(index, new CompositeKey(values.ConvertAll(getMatchKey)), node);
            }
            else
            {
                foreach (AtomicValue v in values)
                {
                    add(index, getMatchKey(v), node);
                    strictValues?.TryAdd(v.getPrimitiveType(), v);
                    if (v.isUntypedAtomic())
                    {
                        untypedEntries?.Add((v, node));
                    }
                }
            }
        }

        private static void add(IDictionary<AtomicMatchKey, object> index, AtomicMatchKey key, NodeInfo node)
        {
            if (!index.TryGetValue(key, out object list))
            {
                index[key] = list = new List<NodeInfo>();
            }
            List<NodeInfo> nodes = (List<NodeInfo>)list;
            if (nodes.Count == 0 || !nodes[nodes.Count - 1].Equals(node))
            {
                nodes.Add(node);
            }
        }

        private AtomicMatchKey getMatchKey(AtomicValue v) => v.getXPathMatchKey(collation, implicitTimezone, 31);

        /// <summary>The map from key values to lists of nodes.</summary>
        public IDictionary<AtomicMatchKey, object> getUnderlyingMap() => index;

        /// <summary>The nodes having the given key value (all of the given values, for a composite key), in document order.</summary>
        public List<NodeInfo> get(IList<AtomicValue> soughtValues)
        {
            if (composite)
            {
                return index.TryGetValue(new CompositeKey(new List<AtomicValue>(soughtValues).ConvertAll(getMatchKey)), out object l) ? (List<NodeInfo>)l : new List<NodeInfo>();
            }
            List<NodeInfo> result = new List<NodeInfo>();
            int lists = 0;
            foreach (AtomicValue v in soughtValues)
            {
                foreach (object list in find(v))
                {
                    result.AddRange((List<NodeInfo>)list);
                    lists++;
                }
            }
            if (lists > 1)
            {
                result = new List<NodeInfo>(new HashSet<NodeInfo>(result));
                result.Sort((a, b) => a.compareOrder(b));
            }
            return result;
        }

        /// <summary>
        /// The node lists for one value sought. Where untyped key values convert to the other type, a typed value
        /// also finds the untyped values that convert to it, and an untyped value the typed keys it converts to.
        /// </summary>
        private IEnumerable<object> find(AtomicValue v)
        {
            AtomicValue k = strictValues?.Values.FirstOrDefault(x => !ValueComparison.comparable(x, v, true));
            if (k != null)
            {
                throw new XPathException("Cannot compare " + k.getItemType().getDisplayName() + " to " + v.getItemType().getDisplayName(), "XPTY0004").asTypeError();
            }
            if (index.TryGetValue(getMatchKey(v), out object list))
            {
                yield return list;
            }
            if (untypedEntries == null || v is StringValue && !v.isUntypedAtomic())
            {
                yield break;
            }
            AtomicValue c = null;
            IDictionary<AtomicMatchKey, object> map = index;
            if (!v.isUntypedAtomic())
            {
                if (!converted.TryGetValue(v.getPrimitiveType(), out map))
                {
                    converted[v.getPrimitiveType()] = map = new Dictionary<AtomicMatchKey, object>();
                    foreach ((AtomicValue u, NodeInfo node) in untypedEntries)
                    {
                        try
                        {
                            add(map, getMatchKey(GeneralComparison.convertUntyped(u, v, rules)), node);
                        }
                        catch (XPathException)
                        {
                            // a value that cannot be converted matches nothing
                        }
                    }
                }
                c = v;
            }
            else if (indexedType != null && !type.BuiltInAtomicType.isStringLike(indexedType) && !indexedType.Equals(type.BuiltInAtomicType.ANY_ATOMIC))
            {
                try
                {
                    c = type.Converter.convert(v, type.NumericType.isNumericType(indexedType) ? type.BuiltInAtomicType.DOUBLE : indexedType, rules);
                }
                catch (XPathException)
                {
                }
            }
            if (c != null && map.TryGetValue(getMatchKey(c), out list))
            {
                yield return list;
            }
        }

        /// <summary>The key of a composite key value: a CompositeAtomicKey that is also a match key.</summary>
        private sealed class CompositeKey : CompositeAtomicKey, AtomicMatchKey
        {
            private readonly List<AtomicMatchKey> parts;

            internal CompositeKey(List<AtomicMatchKey> parts) : base(parts)
            {
                this.parts = parts;
            }

            public AtomicValue asAtomic() => parts.Count == 0 ? StringValue.EMPTY_STRING : parts[0].asAtomic();
        }
    }
}
