using Saxon.Eej.ee.trans;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.type;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class LiteralTest
    {
        /// <summary>
        /// One context serves every test here, and no test sets a focus on it, so nothing evaluated
        /// may need a context item.
        /// </summary>
        private static readonly XPathContext Context = new Controller(new Configuration()).newXPathContext();

        [Fact]
        public void LiteralsEvaluateToTheirValueAndHaveItsTypeAndCardinality()
        {
            Literal s = Literal.makeLiteral(new StringValue("abc"));
            Assert.IsType<StringLiteral>(s);
            Assert.Equal("abc", s.evaluateAsString(Context).ToString());
            Assert.Equal(StaticProperty.EXACTLY_ONE, s.getCardinality());
            Assert.Same(BuiltInAtomicType.STRING, s.getItemType());

            // An integer and a string give two items, hence one-or-more, and their only common
            // item type is xs:anyAtomicType.
            Literal mixed = Literal.makeLiteral(SequenceTool.fromItems(new Int64Value(1), new StringValue("x")));
            Assert.Equal(StaticProperty.ALLOWS_ONE_OR_MORE, mixed.getCardinality());
            Assert.Same(BuiltInAtomicType.ANY_ATOMIC, mixed.getItemType());
            SequenceIterator it = mixed.iterate(Context);
            Assert.Equal("1", it.next().getStringValue());
            Assert.Equal("x", it.next().getStringValue());
            Assert.Null(it.next());

            Literal empty = Literal.makeEmptySequence();
            Assert.Equal(StaticProperty.EMPTY, empty.getCardinality());
            Assert.True(Literal.isEmptySequence(empty) && empty.isVacuousExpression());
            // The empty literal yields no item, yet the zero-length string when asked for a
            // string.
            Assert.Null(empty.evaluateItem(Context));
            Assert.Equal("", empty.evaluateAsString(Context).ToString());
        }

        [Fact]
        public void EffectiveBooleanValueFollowsTheRulesAndFailsWithForg0006()
        {
            Assert.False(Literal.makeEmptySequence().effectiveBooleanValue(Context));
            Assert.True(Literal.makeLiteral(new StringValue("a")).effectiveBooleanValue(Context));
            // A single numeric zero has effective boolean value false, like the empty sequence.
            Assert.False(Literal.makeLiteral(new Int64Value(0)).effectiveBooleanValue(Context));
            Assert.True(Literal.hasEffectiveBooleanValue(Literal.makeLiteral(BooleanValue.TRUE), true));

            Literal two = Literal.makeLiteral(SequenceTool.fromItems(new Int64Value(1), new Int64Value(2)));
            // With two numbers there is no effective boolean value, so the check is false
            // whichever value is asked about.
            Assert.False(Literal.hasEffectiveBooleanValue(two, true) || Literal.hasEffectiveBooleanValue(two, false));
            XPathException e = Assert.Throws<XPathException>(() => two.effectiveBooleanValue(Context));
            Assert.Equal("FORG0006", e.getErrorCodeQName().getLocalPart());
            // The iterator-based rule used by other expressions stops at the second atomic value.
            e = Assert.Throws<XPathException>(() => ExpressionTool.effectiveBooleanValue(two.getGroundedValue().iterate()));
            Assert.Equal("FORG0006", e.getErrorCodeQName().getLocalPart());
            Assert.True(e.isTypeError());
        }

        [Fact]
        public void LiteralsAreEqualOnlyForIdenticalTypedValues()
        {
            Assert.True(Literal.makeLiteral(new StringValue("a")).isEqual(Literal.makeLiteral(new StringValue("a"))));
            // 1 and 1.0 compare equal as values but are different literals.
            Assert.False(Literal.makeLiteral(new Int64Value(1)).isEqual(Literal.makeLiteral(new BigDecimalValue(1))));
            // The content is equal but the type differs (xs:untypedAtomic against xs:string), and
            // the type counts in literal equality.
            Assert.False(Literal.makeLiteral(new StringValue("a")).isEqual(
                Literal.makeLiteral(new StringValue("a", BuiltInAtomicType.UNTYPED_ATOMIC))));

            // NumericComparisonOperand, a characteristic keyed on an expression: equal when the expressions are.
            NumericComparisonOperand n1 = new NumericComparisonOperand(Literal.makeLiteral(new Int64Value(3)));
            NumericComparisonOperand n2 = new NumericComparisonOperand(Literal.makeLiteral(new Int64Value(3)));
            Assert.Equal(n1, n2);
            Assert.Equal(n1.GetHashCode(), n2.GetHashCode());
            // The characteristic evaluates to its operand's value.
            Assert.Equal("3", n1.evaluate(Context).getStringValue());
        }
    }
}
