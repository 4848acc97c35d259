using System.Linq;
using Saxon.Hej.expr;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Static
{
    public class CardinalityTest
    {
        private const int E = StaticProperty.EMPTY, ONE = StaticProperty.EXACTLY_ONE, OPT = StaticProperty.ALLOWS_ZERO_OR_ONE,
            PLUS = StaticProperty.ALLOWS_ONE_OR_MORE, STAR = StaticProperty.ALLOWS_ZERO_OR_MORE;

        [Fact]
        public void AlgebraOfCardinalities()
        {
            Assert.Equal(OPT, Cardinality.union(E, ONE));
            Assert.Equal(STAR, Cardinality.union(E, PLUS));
            Assert.Equal(PLUS, Cardinality.sum(ONE, ONE));
            Assert.Equal(OPT, Cardinality.sum(E, OPT));
            Assert.Equal(STAR, Cardinality.sum(OPT, OPT));
            Assert.Equal(PLUS, Cardinality.sum(OPT, ONE));
            Assert.Equal(E, Cardinality.multiply(E, PLUS));
            Assert.Equal(OPT, Cardinality.multiply(ONE, OPT));
            Assert.Equal(STAR, Cardinality.multiply(PLUS, OPT));
            Assert.Equal(PLUS, Cardinality.multiply(PLUS, ONE));
            Assert.True(Cardinality.subsumes(STAR, OPT));
            Assert.False(Cardinality.subsumes(OPT, PLUS));
            Assert.Equal(new[] { "0", "", "?", "+", "*", "+" },
                new[] { E, ONE, OPT, PLUS, STAR, StaticProperty.ALLOWS_MANY }.Select(Cardinality.getOccurrenceIndicator));
        }
    }
}
