using Saxon.Hej.expr;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.LetExpressionTest;

namespace Saxon.Tests.Expr
{
    public class QuantifiedExpressionTest
    {
        private static QuantifiedExpression Make(int op, Expression seq)
        {
            QuantifiedExpression q = new QuantifiedExpression();
            q.setOperator(op);
            q.setVariableQName(Name("x"));
            q.setSequence(seq);
            // The action is the range variable itself, so each item is judged by its own effective
            // boolean value.
            q.setAction(new LocalVariableReference(q));
            return q;
        }

        [Fact]
        public void SomeAndEveryOverEmptyFullAndMixedInputsStoppingAtTheFirstDecidingItem()
        {
            int some = QuantifiedExpression.Qualifier.SOME, every = QuantifiedExpression.Qualifier.EVERY;
            Literal empty = Literal.makeEmptySequence();
            // some over an empty sequence is false, every over it is true.
            Assert.False(Make(some, empty).effectiveBooleanValue(ContextFor(Make(some, empty))));
            Assert.True(Make(every, empty).effectiveBooleanValue(ContextFor(Make(every, empty))));

            // the third item has no effective boolean value, so it raises FORG0006 if reached
            Literal mixed = Literal.makeLiteral(SequenceExtent.makeSequenceExtent(new Item[] { BooleanValue.FALSE, BooleanValue.TRUE, new QNameValue("", NamespaceUri.NULL, "q") }));
            QuantifiedExpression s = Make(some, mixed);
            // some stops at the second item, true, before reaching the QName.
            Assert.Same(BooleanValue.TRUE, s.evaluateItem(ContextFor(s)));
            QuantifiedExpression e = Make(every, mixed.copy(new RebindingMap()));
            // every stops at the first item, false.
            Assert.False(e.effectiveBooleanValue(ContextFor(e)));
            // Here the first item is true, so every goes on to the QName and fails.
            QuantifiedExpression bad = Make(every, Literal.makeLiteral(SequenceExtent.makeSequenceExtent(new Item[] { BooleanValue.TRUE, new QNameValue("", NamespaceUri.NULL, "q") })));
            Assert.Equal("FORG0006", Assert.Throws<XPathException>(() => bad.effectiveBooleanValue(ContextFor(bad))).getErrorCodeQName().getLocalPart());
        }
    }
}
