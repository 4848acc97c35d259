namespace Saxon.Hej.value
{
    using Saxon.Hej.expr;

    /// <summary>
    /// Algebra of cardinalities, held as the StaticProperty bits ALLOWS_ZERO (empty), ALLOWS_ONE (one item)
    /// and ALLOWS_MANY (two or more items).
    /// </summary>
    public static class Cardinality
    {
        private const int Z = StaticProperty.ALLOWS_ZERO, O = StaticProperty.ALLOWS_ONE, M = StaticProperty.ALLOWS_MANY;
        private static readonly int[] bits = { Z, O, M };

        public static bool allowsZero(int cardinality) => (cardinality & Z) != 0;

        public static bool allowsMany(int cardinality) => (cardinality & M) != 0;

        /// <summary>True if the expression's static cardinality admits more than one item.</summary>
        public static bool expectsMany(Expression expression) => allowsMany(expression.getCardinality());

        /// <summary>True if every sequence length allowed by <paramref name="c2"/> is allowed by <paramref name="c1"/>.</summary>
        public static bool subsumes(int c1, int c2) => (c1 | c2) == c1;

        /// <summary>The cardinality allowing every length that either operand allows.</summary>
        public static int union(int c1, int c2)
        {
            return normalize(c1 | c2);
        }

        /// <summary>The cardinality of the concatenation of two sequences.</summary>
        public static int sum(int c1, int c2) => combine(c1, c2, true);

        /// <summary>The cardinality of a sequence of <paramref name="c1"/> parts, each of cardinality <paramref name="c2"/>.</summary>
        public static int multiply(int c1, int c2) => combine(c1, c2, false);

        private static int combine(int c1, int c2, bool add)
        {
            int r = 0;
            foreach (int a in bits)
            {
                if ((c1 & a) == 0) continue;
                foreach (int b in bits)
                {
                    if ((c2 & b) == 0) continue;
                    if (add) r |= a == Z ? b : b == Z ? a : M;
                    else r |= a == Z || b == Z ? Z : a == O ? b : b == O ? a : M;
                }
            }
            return normalize(r);
        }

        /// <summary>Widens "two or more" (a length set no occurrence indicator expresses) to include one.</summary>
        private static int normalize(int c) => (c & M) != 0 ? c | O : c;

        /// <summary>The occurrence indicator of a sequence type with this cardinality: "", "?", "*", "+", or "0" for the empty sequence.</summary>
        public static string getOccurrenceIndicator(int cardinality)
        {
            switch (normalize(cardinality & StaticProperty.CARDINALITY_MASK))
            {
                case StaticProperty.ALLOWS_ZERO_OR_ONE: return "?";
                case StaticProperty.EXACTLY_ONE: return "";
                case StaticProperty.ALLOWS_ZERO_OR_MORE: return "*";
                case StaticProperty.ALLOWS_ONE_OR_MORE: return "+";
                case StaticProperty.EMPTY: return "0";
                default: return "*";
            }
        }
    }
}
