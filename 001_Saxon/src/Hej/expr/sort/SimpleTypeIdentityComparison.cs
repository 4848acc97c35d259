namespace Saxon.Hej.expr.sort
{
    using System.Collections.Generic;
    using Saxon.Hej.om;

    /// <summary>Matches typed values of simple types when they are equal or identical by XML Schema rules
    /// (so NaN matches NaN), as enumeration facets require.</summary>
    public class SimpleTypeIdentityComparison : IEqualityComparer<AtomicSequence>
    {
        private static readonly SimpleTypeIdentityComparison instance = new SimpleTypeIdentityComparison();

        public static SimpleTypeIdentityComparison getInstance() => instance;

        public bool Equals(AtomicSequence a, AtomicSequence b) => SimpleTypeComparison.getInstance().equalOrIdentical(a, b);

        public int GetHashCode(AtomicSequence a) => SimpleTypeComparison.getInstance().hash(a);
    }
}
