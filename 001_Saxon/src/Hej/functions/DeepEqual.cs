namespace Saxon.Hej.functions
{
    using System.Collections.Generic;
    using Saxon.Hej.expr;
    using Saxon.Hej.expr.sort;
    using Saxon.Hej.lib;
    using Saxon.Hej.ma.arrays;
    using Saxon.Hej.ma.map;
    using Saxon.Hej.om;
    using Saxon.Hej.trans;
    using Saxon.Hej.type;
    using Saxon.Hej.value;
    using Type = Saxon.Hej.type.Type;
    using KeyValuePair = Saxon.Hej.ma.map.KeyValuePair;

    /// <summary>
    /// fn:deep-equal($input1, $input2): whether the sequences have the same length and their items are
    /// pairwise deep-equal, by the rules of XPath 3.1, strings being compared under the function's collation.
    /// </summary>
    public class DeepEqual : CollatingFunctionFixed
    {
        public override string getStreamerName() => "DeepEqual";

        /// <summary>How items are compared: the collation for strings.</summary>
        public class DeepEqualOptions
        {
            public readonly StringCollator collator;

            public DeepEqualOptions(StringCollator collator)
            {
                this.collator = collator;
            }
        }

        public override Sequence call(XPathContext context, Sequence[] arguments)
        {
            return BooleanValue.get(deepEqual(arguments[0].iterate(), arguments[1].iterate(), context, new DeepEqualOptions(getStringCollator())));
        }

        /// <summary>Whether the two sequences are deep-equal; FOTY0015 if either holds a function that is not a map or array.</summary>
        public static bool deepEqual(SequenceIterator op1, SequenceIterator op2, XPathContext context, DeepEqualOptions options)
        {
            GenericAtomicComparer comparer = new GenericAtomicComparer(options.collator, 31, context);
            while (true)
            {
                Item a = op1.next();
                Item b = op2.next();
                if (a == null || b == null)
                {
                    return a == null && b == null;
                }
                if (!itemsEqual(a, b, comparer))
                {
                    return false;
                }
            }
        }

        private static bool itemsEqual(Item a, Item b, GenericAtomicComparer comparer)
        {
            if (a is FunctionItem && !(a is MapItem || a is ArrayItem) || b is FunctionItem && !(b is MapItem || b is ArrayItem))
            {
                throw new XPathException("deep-equal() cannot compare function items", "FOTY0015");
            }
            if (a is AtomicValue va && b is AtomicValue vb)
            {
                return atomicEqual(va, vb, comparer);
            }
            if (a is MapItem ma && b is MapItem mb)
            {
                if (ma.size() != mb.size())
                {
                    return false;
                }
                foreach (KeyValuePair pair in ma.keyValuePairs())
                {
                    GroundedValue other = mb.get(pair.key);
                    if (other == null || !deepEqual(pair.value.iterate(), other.iterate(), comparer))
                    {
                        return false;
                    }
                }
                return true;
            }
            if (a is ArrayItem aa && b is ArrayItem ab)
            {
                if (aa.arrayLength() != ab.arrayLength())
                {
                    return false;
                }
                for (int i = 0; i < aa.arrayLength(); i++)
                {
                    if (!deepEqual(aa.get(i).iterate(), ab.get(i).iterate(), comparer))
                    {
                        return false;
                    }
                }
                return true;
            }
            return a is NodeInfo na && b is NodeInfo nb && nodesEqual(na, nb, comparer);
        }

        private static bool deepEqual(SequenceIterator op1, SequenceIterator op2, GenericAtomicComparer comparer)
        {
            for (Item a = op1.next(), b = op2.next(); a != null || b != null; a = op1.next(), b = op2.next())
            {
                if (a == null || b == null || !itemsEqual(a, b, comparer))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Atomic values are deep-equal if eq holds, or both are NaN; values that cannot be compared are not.</summary>
        private static bool atomicEqual(AtomicValue a, AtomicValue b, GenericAtomicComparer comparer)
        {
            if (a.isNaN() && b.isNaN())
            {
                return true;
            }
            try
            {
                return comparer.comparesEqual(a, b);
            }
            catch (XPathException)
            {
                return false;
            }
        }

        private static bool nodesEqual(NodeInfo a, NodeInfo b, GenericAtomicComparer comparer)
        {
            int kind = a.getNodeKind();
            if (kind != b.getNodeKind())
            {
                return false;
            }
            StringCollator collator = comparer.getCollator();
            switch (kind)
            {
                case Type.DOCUMENT:
                    return deepEqual(significantChildren(a).GetEnumerator(), significantChildren(b).GetEnumerator(), comparer);
                case Type.ELEMENT:
                    if (!sameName(a, b) || a.isNilled() != b.isNilled() || !attributesEqual(a, b, comparer))
                    {
                        return false;
                    }
                    SchemaType type = a.getSchemaType();
                    if (type.isSimpleType() || type is ComplexType ct && ct.isSimpleContent())
                    {
                        return deepEqual(a.atomize().iterate(), b.atomize().iterate(), comparer);
                    }
                    return deepEqual(significantChildren(a).GetEnumerator(), significantChildren(b).GetEnumerator(), comparer);
                case Type.ATTRIBUTE:
                    return sameName(a, b) && deepEqual(a.atomize().iterate(), b.atomize().iterate(), comparer);
                case Type.NAMESPACE:
                    return a.getLocalPart() == b.getLocalPart() && a.getStringValue() == b.getStringValue();
                case Type.PROCESSING_INSTRUCTION:
                    return a.getLocalPart() == b.getLocalPart() && collator.comparesEqual(a.getUnicodeStringValue(), b.getUnicodeStringValue());
                default:
                    return collator.comparesEqual(a.getUnicodeStringValue(), b.getUnicodeStringValue());
            }
        }

        private static bool deepEqual(IEnumerator<NodeInfo> a, IEnumerator<NodeInfo> b, GenericAtomicComparer comparer)
        {
            while (true)
            {
                bool moreA = a.MoveNext(), moreB = b.MoveNext();
                if (!moreA || !moreB)
                {
                    return moreA == moreB;
                }
                if (!nodesEqual(a.Current, b.Current, comparer))
                {
                    return false;
                }
            }
        }

        private static bool sameName(NodeInfo a, NodeInfo b) => a.getLocalPart() == b.getLocalPart() && a.getNamespaceUri().Equals(b.getNamespaceUri());

        private static bool attributesEqual(NodeInfo a, NodeInfo b, GenericAtomicComparer comparer)
        {
            AttributeMap atts = a.attributes();
            if (atts.size() != b.attributes().size())
            {
                return false;
            }
            SequenceIterator iter = a.iterateAttributeAxis(null);
            for (NodeInfo att; (att = (NodeInfo)iter.next()) != null;)
            {
                SequenceIterator match = b.iterateAttributeAxis(NodePredicateLambda.of(n => sameName((NodeInfo)n, att)));
                if (!(match.next() is NodeInfo other) || !nodesEqual(att, other, comparer))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The children that deep-equal compares: all but comments and processing instructions.</summary>
        private static IEnumerable<NodeInfo> significantChildren(NodeInfo parent)
        {
            foreach (NodeInfo child in parent.children())
            {
                if (child.getNodeKind() != Type.COMMENT && child.getNodeKind() != Type.PROCESSING_INSTRUCTION)
                {
                    yield return child;
                }
            }
        }
    }
}
