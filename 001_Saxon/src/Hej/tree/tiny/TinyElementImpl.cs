namespace Saxon.Hej.tree.tiny
{
    using System.Collections.Generic;
    using Saxon.Hej.om;
    using Saxon.Hej.tree.iter;

    /// <summary>An element node of a tiny tree.</summary>
    public sealed class TinyElementImpl : TinyParentNodeImpl
    {
        public TinyElementImpl(TinyTree tree, int nodeNr) : base(tree, nodeNr)
        {
        }

        /// <summary>
        /// An element's attributes are contiguous, starting at alpha. The run ends at the first
        /// attribute whose parent differs, and -1 ends the iteration.
        /// </summary>
        private int nextAttributeOfThis(int a) => a + 1 < tree.numberOfAttributes && tree.attParent[a + 1] == nodeNr ? a + 1 : -1;

        public override bool isNilled() => tree.isNilled(nodeNr);

        public override string getAttributeValue(NamespaceUri uri, string local)
        {
            int fp = tree.getNamePool().getFingerprint(uri, local);
            // A name that is not in the pool cannot belong to any attribute.
            if (fp < 0)
            {
                return null;
            }
            for (int a = tree.alpha[nodeNr]; a >= 0; a = nextAttributeOfThis(a))
            {
                // Only the fingerprint bits are compared, so the prefix does not matter.
                if ((tree.attCode[a] & NamePool.FP_MASK) == fp)
                {
                    return tree.attValue[a];
                }
            }
            return null;
        }

        public override SequenceIterator iterateAttributeAxis(NodePredicate predicate)
        {
            int first = tree.alpha[nodeNr];
            return first < 0 ? EmptyIterator.INSTANCE : new TinyAxisIterator(tree, first, nextAttributeOfThis, predicate, tree.getAttributeNode);
        }

        /// <summary>
        /// For an element, beta holds the index of its namespace map.
        /// </summary>
        public override NamespaceMap getAllNamespaces() => tree.namespaceMaps[tree.beta[nodeNr]];

        /// <summary>The bindings that differ from those of the parent element, undeclarations (to the empty URI) included.</summary>
        public override NamespaceBinding[] getDeclaredNamespaces(NamespaceBinding[] buffer)
        {
            NamespaceMap own = getAllNamespaces();
            NamespaceMap inherited = getParent() is TinyElementImpl parent ? parent.getAllNamespaces() : NamespaceMap.emptyMap();
            // This is reference equality. The builder reuses the parent's map when the two are
            // equal, so the same object means nothing is declared here.
            if (own == inherited)
            {
                return new NamespaceBinding[0];
            }
            List<NamespaceBinding> declared = new List<NamespaceBinding>();
            foreach (NamespaceBinding b in own)
            {
                if (!b.getNamespaceUri().Equals(inherited.getNamespaceUri(b.getPrefix())))
                {
                    declared.Add(b);
                }
            }
            // A prefix bound on the parent but not here is reported as undeclared.
            foreach (NamespaceBinding b in inherited)
            {
                if (own.getNamespaceUri(b.getPrefix()) == null)
                {
                    declared.Add(new NamespaceBinding(b.getPrefix(), NamespaceUri.NULL));
                }
            }
            return declared.ToArray();
        }
    }
}
