using System.Collections.Generic;
using Saxon.Hej;
using Saxon.Hej.expr;
using Saxon.Hej.expr.instruct;
using Saxon.Hej.om;
using Saxon.Hej.trans;
using Saxon.Hej.value;
using Xunit;

namespace Saxon.Tests.Expr
{
    public class LetExpressionTest
    {
        /// <summary>
        /// A name in no namespace.
        /// </summary>
        internal static StructuredQName Name(string local) => new StructuredQName("", NamespaceUri.NULL, local);

        /// <summary>A context whose stack frame has the slots that allocateSlots gives the variables of the tree.</summary>
        internal static XPathContextMajor ContextFor(Expression exp)
        {
            SlotManager map = new SlotManager();
            // Slots are numbered from 0 in the map.
            ExpressionTool.allocateSlots(exp, 0, map);
            XPathContextMajor c = new Controller(new Configuration()).newXPathContext();
            // The frame is sized from the map, so every allocated slot exists.
            c.openStackFrame(map);
            return c;
        }

        /// <summary>
        /// A literal of the given integers; no arguments give the empty sequence.
        /// </summary>
        internal static Literal Ints(params long[] values)
        {
            List<Int64Value> list = new List<Int64Value>();
            foreach (long v in values)
            {
                list.Add(new Int64Value(v));
            }
            return Literal.makeLiteral(SequenceExtent.makeSequenceExtent(list));
        }

        internal static string Eval(Expression exp, XPathContext c)
        {
            List<string> items = new List<string>();
            SequenceIterator iter = exp.iterate(c);
            for (Item item; (item = iter.next()) != null;)
            {
                items.Add(item.getStringValue());
            }
            return string.Join(",", items);
        }

        [Fact]
        public void LetBindsASlotThatItsReferencesReadAndACopyRebindsThem()
        {
            LetExpression inner = new LetExpression();
            inner.setVariableQName(Name("b"));
            inner.setSequence(Ints(7));
            LetExpression let = new LetExpression();
            let.setVariableQName(Name("a"));
            let.setSequence(Ints(1, 2));
            inner.setAction(new Block(new Expression[] { new LocalVariableReference(let), new LocalVariableReference(inner) }));
            let.setAction(inner);
            XPathContextMajor c = ContextFor(let);
            // The outer variable is given its slot before the inner one.
            Assert.Equal(0, let.getLocalSlotNumber());
            Assert.Equal(1, inner.getLocalSlotNumber());
            Assert.Equal(2, c.getStackFrame().getStackFrameMap().getNumberOfVariables());
            Assert.Equal("1,2,7", Eval(let, c));

            // The copy must bind its references to the copied lets, not to the originals.
            LetExpression copy = (LetExpression)let.copy(new RebindingMap());
            Block body = (Block)((LetExpression)copy.getAction()).getAction();
            Assert.Same(copy, ((LocalVariableReference)body.getOperanda()[0].getChildExpression()).getBinding());
            Assert.Same(copy.getAction(), ((LocalVariableReference)body.getOperanda()[1].getChildExpression()).getBinding());
            // The copy has the same slot numbers, so the same frame serves it.
            Assert.Equal("1,2,7", Eval(copy, c));
        }

        [Fact]
        public void ALazyValueIsComputedOnlyIfUsedAndFromTheVariablesAsTheyWereWhenBound()
        {
            LetExpression let = new LetExpression();
            let.setVariableQName(Name("e"));
            let.setSequence(new ErrorExpression(new XmlProcessingIncident("boom", "FOER0000")));
            let.setAction(new Choose(new Expression[] { Literal.makeLiteral(BooleanValue.FALSE) }, new Expression[] { new LocalVariableReference(let) }));
            // Lazy: the error is raised only if the variable is read, and the false branch never
            // reads it.
            let.setNeedsLazyEvaluation(true);
            XPathContextMajor c = ContextFor(let);
            Assert.Equal("", Eval(let, c));
            // Eager evaluation overrides lazy, so the error is raised on binding.
            let.setNeedsEagerEvaluation(true);
            Assert.False(let.isNeedsLazyEvaluation());
            Assert.Throws<XPathException>(() => Eval(let, c));

            // let $a := 1 return let $y := $a (lazily) return ((let $b := 2 return $b), $y), with $b
            // reusing the slot of $a: $y still sees the 1 that $a held when $y was bound
            LetExpression a = new LetExpression();
            a.setVariableQName(Name("a"));
            a.setSequence(Ints(1));
            LetExpression y = new LetExpression();
            y.setVariableQName(Name("y"));
            y.setSequence(new LocalVariableReference(a));
            y.setNeedsLazyEvaluation(true);
            LetExpression b = new LetExpression();
            b.setVariableQName(Name("b"));
            b.setSequence(Ints(2));
            b.setAction(new LocalVariableReference(b));
            y.setAction(new Block(new Expression[] { b, new LocalVariableReference(y) }));
            a.setAction(y);
            c = ContextFor(a);
            // Forces $b into the slot of $a, so 2 overwrites 1 before $y is read; "2,1" shows $y
            // kept the 1.
            b.setSlotNumber(a.getLocalSlotNumber());
            Assert.Equal("2,1", Eval(a, c));
        }
    }
}
