using Saxon.Hej.@event;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.value;
using Xunit;
using static Saxon.Tests.Expr.LetExpressionTest;

namespace Saxon.Tests.Expr
{
    public class ForExpressionTest
    {
        [Fact]
        public void ForMapsEachItemThroughTheActionWhenPulledAndWhenPushed()
        {
            ForExpression f = new ForExpression();
            f.setVariableQName(Name("x"));
            f.setSequence(Ints(1, 2, 3));
            // The action returns $x twice per item.
            f.setAction(new Block(new Expression[] { new LocalVariableReference(f), new LocalVariableReference(f) }));
            XPathContextMajor c = ContextFor(f);
            Assert.Equal("1,1,2,2,3,3", Eval(f, c));
            // A non-empty input and a non-empty action give one or more items.
            Assert.Equal(StaticProperty.ALLOWS_ONE_OR_MORE, f.getCardinality());

            SequenceCollector seq = new SequenceCollector(c.getController().makePipelineConfiguration());
            ComplexContentOutputter output = new ComplexContentOutputter(seq);
            output.open();
            // Pushing must give the same six items as pulling.
            f.process(output, c);
            output.close();
            Assert.Equal(6, seq.getSequence().getLength());
        }

        [Fact]
        public void AReferenceToAnOuterVariableInsideTheActionIsInALoop()
        {
            LetExpression let = new LetExpression();
            let.setVariableQName(Name("a"));
            let.setSequence(Ints(5));
            ForExpression f = new ForExpression();
            f.setVariableQName(Name("x"));
            LocalVariableReference inSequence = new LocalVariableReference(let);
            LocalVariableReference inAction = new LocalVariableReference(let);
            f.setSequence(inSequence);
            f.setAction(inAction);
            let.setAction(f);
            // Marks each reference by whether it runs once per item of the for.
            let.rebuildReferenceList(true);
            Assert.False(inSequence.isInLoop());
            // The action runs per item of the for sequence, so that reference is in a loop.
            Assert.True(inAction.isInLoop());
            Assert.True(ExpressionTool.dependsOnVariable(let, new Binding[] { let }));
            // Only references to variables bound outside the expression count.
            Assert.False(ExpressionTool.containsLocalVariableReference(let));
            Assert.True(ExpressionTool.containsLocalVariableReference(f));
            Assert.Equal("5", Eval(let, ContextFor(let)));
        }
    }
}
