namespace Saxon.Hej.expr.sort
{
    using Saxon.Hej.lib;
    using Saxon.Hej.value;

    /// <summary>Reverses the order of another comparer; equality is unchanged.</summary>
    public class DescendingComparer : AtomicComparer
    {
        private readonly AtomicComparer baseComparer;

        public DescendingComparer(AtomicComparer baseComparer)
        {
            this.baseComparer = baseComparer;
        }

        public StringCollator getCollator()
        {
            return baseComparer.getCollator();
        }

        public int compareAtomicValues(AtomicValue a, AtomicValue b)
        {
            // The arguments are swapped: where the base gives -1 for (1, 2), this gives +1.
            return baseComparer.compareAtomicValues(b, a);
        }

        public bool comparesEqual(AtomicValue a, AtomicValue b)
        {
            // Equality is symmetric, so the base answer is kept as it is.
            return baseComparer.comparesEqual(a, b);
        }

        public string save()
        {
            // The "DESC|" prefix marks the reversal in the saved form, ahead of the base
            // comparer's own form.
            return "DESC|" + baseComparer.save();
        }

        public AtomicComparer provideContext(Saxon.Hej.expr.XPathContext context)
        {
            // A comparer bound to the context keeps the reversal.
            return new DescendingComparer(baseComparer.provideContext(context));
        }
    }
}
