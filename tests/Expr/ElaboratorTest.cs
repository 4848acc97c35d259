using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.elab;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.expr.parser;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class ElaboratorTest
    {
        /// <summary>
        /// Joins the string values with commas; an empty sequence gives "".
        /// </summary>
        private static string Str(SequenceIterator iter)
        {
            List<string> items = new List<string>();
            for (Item item; (item = iter.next()) != null;)
            {
                items.Add(item.getStringValue());
            }
            return string.Join(",", items);
        }

        private static string Pushed(PushEvaluator push, XPathContext c)
        {
            // Collects the pushed items so they can be read back as a sequence.
            SequenceCollector seq = new SequenceCollector(c.getController().makePipelineConfiguration());
            ComplexContentOutputter output = new ComplexContentOutputter(seq);
            // The outputter must be opened before and closed after the push.
            output.open();
            // The push may hand back a tail call; it is run to completion here.
            Expression.dispatchTailCall(push(output, c));
            output.close();
            return Str(seq.getSequence().iterate());
        }

        /// <summary>An elaborator that only knows how to push: the items of its Literal, pushed twice.</summary>
        private class TwicePusher : PushElaborator
        {
            public override PushEvaluator elaborateForPush()
            {
                // Reuses the pull evaluator of the Literal; the expression must be a Literal or
                // the cast fails.
                PullEvaluator pull = ((Literal)getExpression()).makeElaborator().elaborateForPull();
                return (output, context) =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        // A new iterator each pass, so the second pass starts again at the first
                        // item.
                        SequenceIterator iter = pull(context);
                        for (Item item; (item = iter.next()) != null;)
                        {
                            output.append(item);
                        }
                    }
                    // Null means no tail call is left to run.
                    return (TailCall)null;
                };
            }
        }

        [Fact]
        public void EveryModeAgreesWithDirectEvaluation()
        {
            LetExpression let = new LetExpression();
            let.setVariableQName(LetExpressionTest.Name("x"));
            let.setSequence(LetExpressionTest.Ints(4));
            let.setAction(new ArithmeticExpression(new LocalVariableReference(let), OperatorSymbol.PLUS, LetExpressionTest.Ints(3)));
            XPathContextMajor c = LetExpressionTest.ContextFor(let);
            // A single-item let, a two-item sequence, the empty sequence and a false boolean.
            foreach (Expression e in new Expression[] { let, LetExpressionTest.Ints(5, 6), Literal.makeEmptySequence(), Literal.makeLiteral(BooleanValue.FALSE) })
            {
                Elaborator elab = e.makeElaborator();
                Assert.Same(e, elab.getExpression());
                string direct = LetExpressionTest.Eval(e, c);
                Assert.Equal(direct, Str(elab.elaborateForPull()(c)));
                Assert.Equal(direct, Pushed(elab.elaborateForPush(), c));
                Assert.Equal(direct, Str(((GroundedValue)elab.eagerly().evaluate(c)).iterate()));
                // The item, string and boolean modes see at most one item, so multi-item
                // expressions are left out.
                if (e.getCardinality() != StaticProperty.ALLOWS_ONE_OR_MORE)
                {
                    // An empty result comes back as null and maps to "", matching the joined
                    // direct result.
                    Assert.Equal(direct, elab.elaborateForItem()(c)?.getStringValue() ?? "");
                    Assert.Equal(direct, elab.elaborateForString(true)(c));
                    Assert.Equal(e.effectiveBooleanValue(c), elab.elaborateForBoolean()(c));
                }
            }
            Assert.Equal("7", LetExpressionTest.Eval(let, c));
            // With false an empty sequence yields null rather than the "" that true gave.
            Assert.Null(Literal.makeEmptySequence().makeElaborator().elaborateForString(false)(c));
        }

        [Fact]
        public void DerivedEvaluatorsFollowTheOneTheElaboratorSupplies()
        {
            XPathContextMajor c = new Controller(new Configuration()).newXPathContext();
            TwicePusher twice = new TwicePusher();
            twice.setExpression(LetExpressionTest.Ints(1, 2));
            Assert.Equal("1,2,1,2", Str(twice.elaborateForPull()(c)));
            // Item mode keeps only the first item pushed.
            Assert.Equal("1", twice.elaborateForItem()(c).getStringValue());
            Assert.Equal("1,2,1,2", Str(((GroundedValue)twice.eagerly().evaluate(c)).iterate()));
            // Four items starting with a number have no effective boolean value.
            Assert.Equal("FORG0006", Assert.Throws<XPathException>(() => twice.elaborateForBoolean()(c)).getErrorCodeQName().getLocalPart());

            // a non-updating expression in an updating context only runs for its errors
            LetExpressionTest.Ints(1).makeElaborator().elaborateForUpdate()(c, null);
            Expression failing = new ErrorExpression(new XmlProcessingIncident("boom", "FOER0000"));
            // The error still propagates even though the value is discarded.
            Assert.Throws<XPathException>(() => failing.makeElaborator().elaborateForUpdate()(c, null));
        }
    }
}
